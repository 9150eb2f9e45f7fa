/*
 * Draws a starmap version of models by creating, per model, a starmap renderer that wraps the
 * space renderer GameMain.ssgpuiManager holds for the same model, each with a 100-entry slice of a
 * shared argument buffer. Init builds per-model tables, including a starmap type derived from the
 * prefab's enemy and craft flags and whether the prefab has a starmap mesh. Render derives the
 * camera position from the starmap UI, publishes the viewed star's position as a global shader
 * vector, and draws renderers allowed by the observe level and sectorModel's render mask.
 */
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.Rendering;
public class StarmapGPUInstancingManager
{
	public int rendererArrayLength { get; private set; }

	public void Init()
	{
        ModelProto[] modelArray = LDB.models.modelArray;
        int num = modelArray.Length;
        this.rendererArrayLength = num;
        this.prefabDescs = new PrefabDesc[num];
        this.objectTypes = new EStarmapObjectType[num];
        this.renderFlags = new bool[num];
        this.rendererTypes = new int[num];
        for (int i = 0; i < num; i++)
        {
            if (modelArray[i] != null)
            {
                this.prefabDescs[i] = modelArray[i].prefabDesc;
                this.objectTypes[i] = this.ObtainStarmapObjecType(modelArray[i].prefabDesc);
                this.renderFlags[i] = (modelArray[i].prefabDesc.starmapMesh != null);
                this.rendererTypes[i] = modelArray[i].RendererType;
            }
            else
            {
                this.prefabDescs[i] = null;
                this.objectTypes[i] = (EStarmapObjectType)0;
                this.renderFlags[i] = false;
                this.rendererTypes[i] = 0;
            }
        }
        this.objectRenderers = new StarmapObjectRenderer[num];
        this.argBuffer = new ComputeBuffer(num * kModelArgLength * 2, 4, ComputeBufferType.IndirectArguments);
        this._tmpArgArray = new uint[num * kModelArgLength];
        this.argBuffer.SetData(_tmpArgArray);
	}

	public void Free()
	{
		if (this.objectRenderers != null)
		{
			this.argBuffer.Release();
			for (int i = 0; i < this.objectRenderers.Length; i++)
			{
				if (this.objectRenderers[i] != null)
				{
					this.objectRenderers[i].Free();
					this.objectRenderers[i] = null;
				}
			}
			this.argBuffer = null;
			this.objectRenderers = null;
		}
	}

	public void Reset()
	{
	}

	/// <summary>
	/// Hive parts are tested first, so a prefab flagged as both hive part and unit counts as
	/// EnemyHive; prefabs with none of the flags get type 0.
	/// </summary>
	public EStarmapObjectType ObtainStarmapObjecType(PrefabDesc desc)
	{
		if (desc.isDFSpaceCore || desc.isDFSpaceConnector || desc.isDFSpaceConnectorVertical || desc.isDFSpaceNode || desc.isDFSpaceReplicator || desc.isDFSpaceGammaReceiver || desc.isDFSpaceTurret)
		{
			return EStarmapObjectType.EnemyHive;
		}
        else if (desc.isDFTinder || desc.isDFRelay || desc.isEnemyUnit)
        {
            return EStarmapObjectType.EnemyUnit;
        }
        else if (desc.isCraftUnit)
        {
            return EStarmapObjectType.Craft;
        }
        return (EStarmapObjectType)0;
	}

	/// <summary>
	/// Forces lazy creation of the renderer; the result is discarded.
	/// </summary>
	public void RegisterModelIndex(int modelIndex)
	{
		this.GetObjectRenderer(modelIndex);
	}

	/// <summary>
	/// Builds a renderer only for models with a starmap mesh whose space renderer exists, so the
	/// space manager may create that renderer as a side effect; when either is missing, null is
	/// returned and nothing is cached, so the check repeats on the next call.
	/// </summary>
	public StarmapObjectRenderer GetObjectRenderer(int modelIndex)
	{
		if (modelIndex == 0)
		{
			return null;
		}
		if (modelIndex < 0 || modelIndex >= this.objectRenderers.Length)
		{
			return null;
		}
		if (this.objectRenderers[modelIndex] == null)
		{
            if (this.renderFlags[modelIndex])
            {
                SpaceObjectRenderer objRenderer = GameMain.ssgpuiManager.GetObjectRenderer(modelIndex);
                if (objRenderer != null)
                {
                    if (this.rendererTypes[modelIndex] == 0)
                    {
                        this.objectRenderers[modelIndex] = new StarmapObjectRenderer();
                    }
                    else
                    {
                        this.objectRenderers[modelIndex] = new StarmapObjectRenderer();
                    }
                    // The wrapped space renderer and this model's argument slice offset are handed
                    // to the new renderer.
                    this.objectRenderers[modelIndex].Init(this, objRenderer, argBuffer, modelIndex * kModelArgLength);
                    return this.objectRenderers[modelIndex];
                }
                return null;
            }
            return null;
		}
		else
		{
			return this.objectRenderers[modelIndex];
		}
	}

    public bool IsObjectRender(EStarmapObjectType type)
    {
        // One mask bit per type value: type 3 tests bit value 8.
        int num = 1 << (int)type;
        return (this.sectorModel.starmapRenderMask & num) > 0;
    }

    public void Render(UIStarmap uiStarmap)
    {
      if (this.sectorModel == null)
      {
            return;
      }
      Camera screenCamera = uiStarmap.screenCamera;
      VectorLF3 viewPos = gameData.starmapViewPos;
      // The camera sits behind the view target at dist / 0.00025 along -Z, rotated by the view
      // rotation; dist 1 puts it 4000 units away.
      Vector3 cameraPos = Maths.QRotateLF(uiStarmap.viewTargetURot, new VectorLF3(0.0, 0.0, -uiStarmap.screenCameraController.dist / 0.00025));
      Vector3 cameraFwd = screenCamera.transform.forward;
      // Same horizontal culling cone as the space view, widened by 20 percent instead of 5.
      float cullingDot = Mathf.Cos(Mathf.Atan(Mathf.Tan(screenCamera.fieldOfView * Mathf.Deg2Rad * 0.5f) * screenCamera.aspect * 1.2f));
      ComputeBuffer astroBuffer = this.sectorModel.starmapAstroBuffer;
      StarData viewStar = uiStarmap.viewStarSystem;
      // xyz is the viewed star relative to the starmap view position, cast down from double; w is
      // 1 when a star is viewed and -1 when none is, with xyz zeroed.
      Vector4 starPosition = viewStar != null ? new Vector4((float)(viewStar.uPosition.x - viewPos.x), (float)(viewStar.uPosition.y - viewPos.y), (float)(viewStar.uPosition.z - viewPos.z), 1f) : new Vector4(0f, 0f, 0f, -1f);
      Shader.SetGlobalVector("_Global_Starmap_StarPos", starPosition);
      int observeLevel = this.gameData.history.universeObserveLevel;
      for (int mi = MIN_MODELINDEX; mi < this.objectRenderers.Length; mi++)
      {
        var kv = this.objectRenderers[mi];
          // Renderers whose observeLevel exceeds the universe observe level in the history are
          // skipped, as are types whose mask bit is clear.
          if (kv != null && observeLevel >= kv.observeLevel && this.IsObjectRender(this.objectTypes[mi]))
          {
              ComputeBuffer astroAniamtionBuffer = null;
              // Type values with bit 1 or 2 set take the enemy animation buffer, bit 8 the craft
              // buffer, and others none.
              if (((int)this.objectTypes[mi] & 3) > 0)
              {
                  astroAniamtionBuffer = this.sectorModel.enemyAnimBuffer;
              }
              else if (((int)this.objectTypes[mi] & 8) > 0)
              {
                  astroAniamtionBuffer = this.sectorModel.craftAnimBuffer;
              }
              else
              {
                  astroAniamtionBuffer = null;
              }
              kv.Render(cameraPos, cameraFwd, cullingDot, astroAniamtionBuffer, astroBuffer, this.sectorModel.starmapGalaxyAstroBuffer);
          }
      }
	}

    public int[] rendererTypes;

    public EStarmapObjectType[] objectTypes;

    public PrefabDesc[] prefabDescs;

    public StarmapObjectRenderer[] objectRenderers;

    public bool[] renderFlags;

    public GameData gameData;

    public SectorModel sectorModel;

	private ComputeBuffer argBuffer;

	private uint[] _tmpArgArray;

	private const int kModelArgLength = 100;
    private const int MIN_MODELINDEX = 273;
}
