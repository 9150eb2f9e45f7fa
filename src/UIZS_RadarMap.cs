/*
 * Drives a radar minimap display by passing its lifecycle calls to a 3D radar control and showing
 * that control's render texture in two raw images. It shows a planet group while a local planet
 * exists and a space group otherwise. On each late update it finds enemy bases on the loaded local
 * planet, or enemy hives around the local star, and places pooled guide entries at their scaled
 * positions. Entries are reused by index, and those past this frame's count are closed, not
 * destroyed, until the panel is freed.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIZS_RadarMap : ManualBehaviour
{
	[System.NonSerialized]
	public GameData gameData;

	[System.NonSerialized]
	public SpaceSector sector;

	[SerializeField]
	public RectTransform rectTrans;

	[SerializeField]
	public RectTransform planetGroup;

	[SerializeField]
	public RectTransform spaceGroup;

	[SerializeField]
	public RawImage minimap;

	[SerializeField]
	public RawImage spaceMinimap;

	[SerializeField]
	public Image spaceGeoImage;

	[SerializeField]
	public GameObject spaceCover;

	[SerializeField]
	public UIRadarMapGuideEntry entryPrefab;

	public Transform radarMapTrans;

	public Transform radarMapCamTrans;

	public UIRadarMap3DControl radarMapControl;

	public Button buttonGlobe;

	/// <summary>
	/// Cached relative position and rotation, copied from gameData at the start of every late
	/// update and used to bring hive positions into the local frame.
	/// </summary>
	private VectorLF3 relPos = VectorLF3.zero;

	private Quaternion relRot = Quaternion.identity;



	/// <summary>
	/// Entries at indices below entryOpenedCount are the ones currently open; the rest stay closed
	/// for later reuse.
	/// </summary>
	private System.Collections.Generic.List<UIRadarMapGuideEntry> entryPool;

	private int entryOpenedCount;

	protected override void _OnCreate()
	{
		radarMapControl._Create();
		minimap.enabled = false;
	}

	protected override void _OnDestroy()
	{
		radarMapControl._Destroy();
	}

	protected override bool _OnInit()
	{
		gameData = data as GameData;
		sector = gameData.spaceSector;
		radarMapControl._Init(gameData);
		buttonGlobe.onClick.AddListener(OnButtonGlobeClick);
		entryPool = new System.Collections.Generic.List<UIRadarMapGuideEntry>();
		return true;
	}

	protected override void _OnFree()
	{
		gameData = null;
		sector = null;
		radarMapControl._Free();
		buttonGlobe.onClick.RemoveListener(OnButtonGlobeClick);
		// This must run before entryPool is cleared, because an empty list would leave nothing for
		// the loop to destroy.
		DestroyAllEntries();
		entryPool.Clear();
		entryPool = null;
	}

	protected override void _OnOpen()
	{
		radarMapControl._Open();
		minimap.texture = radarMapControl.renderTexture;
		minimap.enabled = true;
		
		spaceMinimap.texture = radarMapControl.renderTexture;
		spaceMinimap.enabled = true;
	}

	protected override void _OnClose()
	{
		radarMapControl._Close();
		minimap.texture = null;
		minimap.enabled = false;

		spaceMinimap.texture = null;
		spaceMinimap.enabled = false;
	}

	protected override void _OnRegEvent()
	{
	}

	protected override void _OnUnregEvent()
	{
	}

	protected override void _OnUpdate()
	{
		// The 3D control's _Update runs only on a planet, but its _LateUpdate runs in both cases.
		if (GameMain.localPlanet != null)
		{
			radarMapControl._Update();

			planetGroup.gameObject.SetActive(true);

			spaceGroup.gameObject.SetActive(false);
			spaceMinimap.gameObject.SetActive(false);
		}
		else
		{
			planetGroup.gameObject.SetActive(false);
			
			spaceGroup.gameObject.SetActive(true);
			spaceMinimap.gameObject.SetActive(true);
			
			spaceCover.gameObject.SetActive(true);
			spaceGeoImage.enabled = true;
		}
	}

	protected override void _OnLateUpdate()
	{
		radarMapControl._LateUpdate();
		
		// guidecnt counts the entries placed this frame. If combat mode is off or the guide is
		// incomplete, it stays 0 and ClipEntryPool closes every open entry.
		int guidecnt = 0;
		this.relPos = gameData.relativePos;
		this.relRot = gameData.relativeRot;
		float num = (float)radarMapControl.scaleRatio;
		if (gameData.gameDesc.isCombatMode && gameData.guideComplete)
		{
			if (gameData.localPlanet != null && gameData.localPlanet.factoryLoaded)
			{
				PlanetFactory factory = gameData.localPlanet.factory;
				DFGBaseComponent[] buffer = factory.enemySystem.bases.buffer;
				// Slot 0 is skipped and the scan stops at the cursor. A slot counts only when its
				// stored id equals its index.
				for (int i = factory.enemySystem.bases.cursor, j = 1; j < i; j++)
				{
					DFGBaseComponent dFGBaseComponent = buffer[j];
					if (dFGBaseComponent != null && dFGBaseComponent.id == j)
					{
						EnemyData enemy = factory.enemyPool[dFGBaseComponent.enemyId];
						Vector3 vector = (Vector3)enemy.pos * num;
						if (!enemy.isInvincible && this.CheckVisible(vector, this.radarMapCamTrans.localPosition))
						{
							SetEntry(ref guidecnt, ERadarMapGuideType.DFBase, vector + this.radarMapTrans.position);
						}
					}
				}
			}
			else if (gameData.localStar != null)
			{
				for (EnemyDFHiveSystem enemyDFHiveSystem = sector.dfHives[gameData.localStar.index]; enemyDFHiveSystem != null; enemyDFHiveSystem = enemyDFHiveSystem.nextSibling)
				{
					if (!enemyDFHiveSystem.isEmpty && enemyDFHiveSystem.hasAnyStructureOrUnit)
					{
						// Hive astro ids are offset by 1000000 from their index in sector.astros,
						// so id 1000005 reads astros[5].
						int num2 = enemyDFHiveSystem.hiveAstroId - 1000000;
						Vector3 vector2 = (Vector3)Maths.QInvRotateLF(relRot, sector.astros[num2].uPos - relPos);
						// The distance limit is checked before scaling. For example, a
						// systemRadius of 2 gives 2 * 6 * 40000 = 480000.
						if (vector2.magnitude <= gameData.localStar.systemRadius * 6f * 40000.0)
						{
							vector2 = vector2 * num + this.radarMapTrans.position;
							SetEntry(ref guidecnt, ERadarMapGuideType.DFHive, vector2);
						}
					}
				}
			}
		}
		ClipEntryPool(guidecnt);
		for (int k = 0; k < entryOpenedCount; k++)
		{
			entryPool[k]._LateUpdate();
		}
	}

	/// <summary>
	/// Horizon test with the origin as the sphere's centre. With rpos (0,0,1) and the camera at
	/// (0,0,3), v is (0,0,-2) and the dot product is -2, so the point is visible. With rpos
	/// (0,0,-1), v is (0,0,-4) and the dot product is 4, so the point is hidden.
	/// </summary>
	private bool CheckVisible(Vector3 rpos, Vector3 camPos)
	{
		Vector3 v = rpos - camPos;
		return v.x * rpos.x + v.y * rpos.y + v.z * rpos.z < 0.0;
	}

	/// <summary>
	/// _guidecnt grows by one per call from 0 and never passes entryPool.Count, so one new entry,
	/// created as a sibling of the prefab, is always enough before indexing.
	/// </summary>
	private void SetEntry(ref int _guidecnt, ERadarMapGuideType _guideType, Vector3 _rpos)
	{
		UIRadarMapGuideEntry uIRadarMapGuideEntry = null;
		if (entryPool.Count <= _guidecnt)
		{
			uIRadarMapGuideEntry = Instantiate(entryPrefab, entryPrefab.transform.parent);
			uIRadarMapGuideEntry._Create();
			uIRadarMapGuideEntry._Init(data);
			entryPool.Add(uIRadarMapGuideEntry);
		}
		uIRadarMapGuideEntry = entryPool[_guidecnt];
		uIRadarMapGuideEntry._Open();
		uIRadarMapGuideEntry.Set(_guideType, _rpos);
		_guidecnt++;
	}

	/// <summary>
	/// Closes the entries from _guidecnt up to last frame's open count, then stores the new count.
	/// For example, 5 open before and 3 placed now closes indices 3 and 4.
	/// </summary>
	private void ClipEntryPool(int _guidecnt, bool all = false)
	{
		for (int i = _guidecnt; i < (all ? entryPool.Count : entryOpenedCount); i++)
		{
			entryPool[i]._Close();
		}
		entryOpenedCount = _guidecnt;
	}

	private void CloseAllEntries()
	{
		for (int i = 0; i < entryPool.Count; i++)
		{
			entryPool[i]._Close();
		}
		entryOpenedCount = 0;
	}

	private void DestroyAllEntries()
	{
		for (int i = 0; i < entryPool.Count; i++)
		{
			entryPool[i]._Destroy();
		}
		entryOpenedCount = 0;
	}

	public void OnButtonGlobeClick()
    {
		UIRoot.instance.uiGame.On_M_Switch();
    }
}
