/*
 * Keeps one planet's scene object placed, scaled, lit and shaded relative to the local planet, or
 * to the player when there is none. SetPlanetData must run first. It stores the planet and caches
 * the camera, universe and star simulator. When the planet has an atmosphere material, it also
 * builds a camera-facing parent with a cube child that carries two atmosphere materials.
 * UpdateUniversalPosition assigns layers once and swaps shadows and colliders when local status
 * changes. It then maps the planet's universe position into view space and feeds sun direction,
 * rotation and distance to the surface and reform materials. LateUpdate refreshes ocean and
 * atmosphere shader state and ends with optional GPU work recording.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class PlanetSimulator : MonoBehaviour
{
	/// <summary>
	/// Precondition for the rest: LateUpdate reads planetData.star and star without null checks.
	/// </summary>
	public void SetPlanetData(PlanetData planet)
	{
		this.planetData = planet;
		if (this.planetData.atmosMaterial != null)
		{
			// Built only when an atmosphere material exists; otherwise atmoTrans0 stays null and
			// LateUpdate skips its whole atmosphere block.
			GameObject gameObject = new GameObject("Atmosphere");
			// Created on layer 31; SetLayers later moves both atmosphere objects to layer 0.
			gameObject.layer = 31;
			this.atmoTrans0 = gameObject.transform;
			this.atmoTrans0.parent = base.transform;
			this.atmoTrans0.localPosition = Vector3.zero;
			GameObject gameObject2 = GameObject.CreatePrimitive(PrimitiveType.Cube);
			gameObject2.layer = 31;
			this.atmoTrans1 = gameObject2.transform;
			this.atmoTrans1.parent = this.atmoTrans0;
			this.atmoTrans1.localPosition = Vector3.zero;
			// The cube serves only as geometry for the atmosphere shaders, so its collider is
			// removed to keep it out of physics.
			Object.Destroy(gameObject2.GetComponent<Collider>());
			Renderer component = gameObject2.GetComponent<Renderer>();
			this.atmoMat = this.planetData.atmosMaterial;
			this.atmoMatLate = this.planetData.atmosMaterialLate;
			// One mesh with two material slots, so the cube is drawn with both the early and the
			// late atmosphere material.
			component.sharedMaterials = new Material[]
			{
				this.atmoMat,
				this.atmoMatLate
			};
			component.shadowCastingMode = ShadowCastingMode.Off;
			component.receiveShadows = false;
			component.lightProbeUsage = LightProbeUsage.Off;
			component.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
			// The cube is five radii per edge; a real radius of 200 gives a 1000-unit cube.
			this.atmoTrans1.localScale = Vector3.one * (planet.realRadius * 5f);
			// Keeps the material's original radius vector as a fixed base, because LateUpdate
			// overwrites _PlanetRadius every frame and would otherwise compound its own scaling.
			this.atmoMatRadiusParam = this.atmoMat.GetVector("_PlanetRadius");
			this.oceanMat = this.planetData.oceanMaterial;
			if (this.oceanMat != null)
			{
				// Original queue kept so LateUpdate can restore it whenever this planet is local.
				this.oceanRenderQueue = this.oceanMat.renderQueue;
			}
		}
		this.lookCamera = Camera.main.transform;
		this.universe = GameMain.universeSimulator;
		this.star = this.universe.FindStarSimulator(planet.star);
	}

	public void SetLayers()
	{
		// layerSet makes this run once per instance, and only after loading has finished, since
		// the caller returns early while loading.
		if (!this.layerSet)
		{
			this.planetData.gameObject.layer = 0;
			LayerOperation.SetLayer(this.planetData.bodyObject, 9, true);
			if (this.oceanCollider != null)
			{
				// With a positive iceFlag the ocean becomes a solid collider on the body's layer
				// 9; otherwise it goes to layer 4 and keeps its trigger setting.
				if (this.planetData.iceFlag > 0)
				{
					this.oceanCollider.gameObject.layer = 9;
					this.oceanCollider.isTrigger = false;
				}
				else
				{
					this.oceanCollider.gameObject.layer = 4;
				}
			}
			if (this.atmoTrans0 != null)
			{
				this.atmoTrans0.gameObject.layer = 0;
			}
			if (this.atmoTrans1 != null)
			{
				this.atmoTrans1.gameObject.layer = 0;
			}
			if (this.cloudSimulator != null)
			{
				this.cloudSimulator.gameObject.layer = 0;
			}
			this.layerSet = true;
		}
	}

	public void UpdateUniversalPosition(VectorLF3 playerUPos, Vector3 cameraPos)
	{
		// Nothing is positioned or shaded while the planet or its factory is still loading.
		if (this.planetData == null || this.planetData.loading || this.planetData.factoryLoading)
		{
			return;
		}
		this.SetLayers();
		PlanetData localPlanet = GameMain.localPlanet;
		// True only on the frame this planet gains or loses local status; together with flag2 it
		// limits the renderer loop to actual changes.
		bool flag = this.isLocal != (localPlanet == this.planetData);
		this.isLocal = (localPlanet == this.planetData);
		bool flag2 = PlanetSimulator.sOptionCastShadow != this.optionCastShadow;
		if (flag || flag2)
		{
			foreach (Renderer renderer in this.surfaceRenderer)
			{
				renderer.receiveShadows = this.isLocal;
				// Local planets always receive shadows but cast them only when the global option
				// is on.
				renderer.shadowCastingMode = ((this.isLocal && PlanetSimulator.sOptionCastShadow) ? ShadowCastingMode.On : ShadowCastingMode.Off);
			}
			this.optionCastShadow = PlanetSimulator.sOptionCastShadow;
		}
		this.reformRenderer.receiveShadows = this.isLocal;
		bool flag3 = this.isLocal && this.planetData.type != EPlanetType.Gas;
		// The sphere collider should be enabled exactly when flag3 is false, so equality means the
		// state is stale. Example: a rocky planet becoming local has flag3 true and its sphere
		// still enabled, so surface and ocean colliders turn on and the sphere turns off. A gas
		// giant always keeps just the sphere.
		if (this.sphereCollider.enabled == flag3)
		{
			foreach (Collider collider in this.surfaceCollider)
			{
				collider.enabled = flag3;
			}
			if (this.oceanCollider != null)
			{
				this.oceanCollider.enabled = flag3;
			}
			this.sphereCollider.enabled = !flag3;
		}
		// The offset is taken from the local planet and expressed in its rotating frame; with no
		// local planet it is taken from the player and left unrotated.
		VectorLF3 vectorLF = this.planetData.uPosition;
		Quaternion quaternion = Quaternion.identity;
		if (localPlanet != null)
		{
			quaternion = localPlanet.runtimeRotation;
			if (localPlanet == this.planetData)
			{
				vectorLF = VectorLF3.zero;
			}
			else
			{
				vectorLF -= localPlanet.uPosition;
				vectorLF = Maths.QInvRotateLF(quaternion, vectorLF);
			}
		}
		else
		{
			vectorLF -= playerUPos;
		}
		float num = 1f;
		Vector3 vector;
		// The double-precision offset becomes a float position and a scale factor, which set
		// localPosition and a uniform localScale.
		UniverseSimulator.VirtualMapping(vectorLF.x, vectorLF.y, vectorLF.z, cameraPos, out vector, out num);
		Vector3 vector2 = Vector3.one * num;
		if (base.transform.localPosition != vector)
		{
			base.transform.localPosition = vector;
		}
		if (this.planetData == localPlanet)
		{
			// The local planet is pinned to the origin with identity rotation, whatever the
			// mapping returned.
			if (base.transform.localPosition.sqrMagnitude > 0f)
			{
				base.transform.localPosition = Vector3.zero;
			}
			if (base.transform.localRotation != Quaternion.identity)
			{
				base.transform.localRotation = Quaternion.identity;
			}
		}
		else
		{
			// Other planets get their own rotation expressed in the local planet's frame.
			base.transform.localRotation = Quaternion.Inverse(quaternion) * this.planetData.runtimeRotation;
		}
		if (base.transform.localScale != vector2)
		{
			base.transform.localScale = vector2;
		}
		// Direction from this planet toward its star, in the local planet's frame. In whiteMode0
		// the local planet uses the reversed camera light direction instead.
		Vector3 vector3 = Quaternion.Inverse(quaternion) * (this.planetData.star.uPosition - this.planetData.uPosition).normalized;
		if (this.planetData == localPlanet && FactoryModel.whiteMode0)
		{
			vector3 = -GameCamera.instance.camLight.transform.forward;
		}
		// Camera-to-planet-centre distance, sent to shaders as _Distance.
		Vector3 vector4 = this.lookCamera.localPosition - base.transform.localPosition;
		float magnitude = vector4.magnitude;
		Quaternion localRotation = base.transform.localRotation;
		Vector4 value = new Vector4(localRotation.x, localRotation.y, localRotation.z, localRotation.w);
		if (this.surfaceRenderer != null && this.surfaceRenderer.Length != 0)
		{
			// Only the first renderer's shared material is written; any renderer sharing that
			// material instance sees the same values.
			Material sharedMaterial = this.surfaceRenderer[0].sharedMaterial;
			sharedMaterial.SetVector("_SunDir", vector3);
			sharedMaterial.SetVector("_Rotation", new Vector4(localRotation.x, localRotation.y, localRotation.z, localRotation.w));
			sharedMaterial.SetFloat("_Distance", magnitude);
		}
		if (this.reformRenderer != null && this.reformMat0 != null && this.reformMat1 != null && this.planetData.factory != null)
		{
			PlatformSystem platformSystem = this.planetData.factory.platformSystem;
			ComputeBuffer reformOffsetsBuffer = platformSystem.reformOffsetsBuffer;
			ComputeBuffer reformDataBuffer = platformSystem.reformDataBuffer;
			this.reformMat0.SetFloat("_LatitudeCount", (float)platformSystem.latitudeCount);
			this.reformMat0.SetVector("_SunDir", vector3);
			this.reformMat0.SetFloat("_Distance", magnitude);
			this.reformMat0.SetVector("_Rotation", value);
			this.reformMat0.SetTexture("_ColorsTexture", platformSystem.reformColorsTex);
			this.reformMat1.SetFloat("_LatitudeCount", (float)platformSystem.latitudeCount);
			this.reformMat1.SetVector("_SunDir", vector3);
			this.reformMat1.SetFloat("_Distance", magnitude);
			this.reformMat1.SetVector("_Rotation", value);
			this.reformMat1.SetTexture("_ColorsTexture", platformSystem.reformColorsTex);
			// When reform data exists, both CPU arrays are uploaded on every call and bound to
			// both reform materials.
			if (platformSystem.reformData != null && reformDataBuffer != null)
			{
				reformOffsetsBuffer.SetData(platformSystem.reformOffsets);
				reformDataBuffer.SetData(platformSystem.reformData);
				this.reformMat0.SetBuffer("_OffsetsBuffer", reformOffsetsBuffer);
				this.reformMat0.SetBuffer("_DataBuffer", reformDataBuffer);
				this.reformMat1.SetBuffer("_OffsetsBuffer", reformOffsetsBuffer);
				this.reformMat1.SetBuffer("_DataBuffer", reformDataBuffer);
			}
		}
	}

	private void LateUpdate()
	{
		PlanetData localPlanet = GameMain.localPlanet;
		Quaternion quaternion = (localPlanet != null) ? localPlanet.runtimeRotation : Quaternion.identity;
		// Unlike UpdateUniversalPosition, the whiteMode0 override here applies whichever planet
		// this is.
		Vector3 vector = Quaternion.Inverse(quaternion) * (this.planetData.star.uPosition - this.planetData.uPosition).normalized;
		if (FactoryModel.whiteMode0)
		{
			vector = -GameCamera.instance.camLight.transform.forward;
		}
		// Only the local planet's materials take the sun direction in this block.
		if (this.planetData == localPlanet && localPlanet != null)
		{
			if (this.surfaceRenderer != null && this.surfaceRenderer.Length != 0)
			{
				this.surfaceRenderer[0].sharedMaterial.SetVector("_SunDir", vector);
			}
			if (this.reformMat0 != null)
			{
				this.reformMat0.SetVector("_SunDir", vector);
			}
			if (this.reformMat1 != null)
			{
				this.reformMat1.SetVector("_SunDir", vector);
			}
			if (this.atmoMat != null)
			{
				this.atmoMat.SetVector("_SunDir", vector);
				this.atmoMat.SetVector("_PlanetPos", base.transform.localPosition);
			}
			if (this.atmoMatLate != null)
			{
				this.atmoMatLate.SetVector("_SunDir", vector);
				this.atmoMatLate.SetVector("_PlanetPos", base.transform.localPosition);
			}
		}
		if (this.cloudSimulator != null)
		{
			this.cloudSimulator.OnLateUpdate();
		}
		if (this.oceanMat != null)
		{
			// Only queues above 2987 are changed. For a cached 3000, the local planet keeps 3000
			// and other oceans use 2988, one below the 2989 that non-local atmospheres use.
			if (this.oceanRenderQueue > 2987)
			{
				this.oceanMat.renderQueue = ((this.planetData == localPlanet) ? this.oceanRenderQueue : 2988);
			}
			this.oceanMat.SetColor("_Planet_WaterAmbientColor0", this.planetData.ambientDesc.waterAmbientColor0);
			this.oceanMat.SetColor("_Planet_WaterAmbientColor1", this.planetData.ambientDesc.waterAmbientColor1);
			this.oceanMat.SetColor("_Planet_WaterAmbientColor2", this.planetData.ambientDesc.waterAmbientColor2);
		}
		if (this.atmoTrans0 != null && this.planetData != null && !this.planetData.loading && !this.planetData.factoryLoading)
		{
			// The parent follows the camera's rotation, so the cube's local z offset below runs
			// along the camera's view direction.
			this.atmoTrans0.rotation = this.lookCamera.localRotation;
			// _LocalPos is the camera target. If there is none or it sits at the origin, planet
			// mode uses a point 30 units ahead of the camera, rescaled to the planet radius;
			// otherwise it uses the player position.
			Vector4 vector2 = (GameCamera.generalTarget == null) ? Vector3.zero : GameCamera.generalTarget.position;
			Vector3 position = GameCamera.main.transform.position;
			if (vector2.sqrMagnitude == 0f)
			{
				if (GameCamera.instance.isPlanetMode)
				{
					vector2 = position + GameCamera.main.transform.forward * 30f;
					vector2 = vector2.normalized * (float)this.planetData.realRadius;
				}
				else
				{
					vector2 = GameMain.mainPlayer.position;
				}
			}
			// Repeats the relative-position mapping from UpdateUniversalPosition; below, only the
			// scale num is used, to scale the radius vector.
			Vector3 vector3 = this.lookCamera.localPosition - base.transform.localPosition;
			float magnitude = vector3.magnitude;
			VectorLF3 rhs = this.planetData.uPosition;
			if (localPlanet != null)
			{
				quaternion = localPlanet.runtimeRotation;
				if (localPlanet == this.planetData)
				{
					rhs = VectorLF3.zero;
				}
				else
				{
					rhs -= localPlanet.uPosition;
					rhs = Maths.QInvRotateLF(quaternion, rhs);
				}
			}
			else if (GameMain.mainPlayer != null)
			{
				rhs -= GameMain.mainPlayer.uPosition;
			}
			float num = 1f;
			Vector3 zero;
			UniverseSimulator.VirtualMapping(rhs.x, rhs.y, rhs.z, position, out zero, out num);
			// Distance along the camera's forward axis. The cube is pushed num2 + 10 units
			// forward, clamped to 0–320: num2 = 100 gives 110, and num2 = -500 gives 0.
			float num2 = Vector3.Dot(vector3, this.lookCamera.forward);
			this.atmoTrans1.localPosition = new Vector3
			{
				x = 0f,
				y = 0f,
				z = Mathf.Clamp(num2 + 10f, 0f, 320f)
			};
			// Distance falloffs. num3 is 1 up to 8000 units and 0.5 at 16000. num4 does the same
			// at 4000. num5 stays 0 until 6000 and reaches 1 at 12000. At zero distance the
			// division gives infinity, which clamps to 1.
			float num3 = Mathf.Clamp01(8000f / magnitude);
			float num4 = Mathf.Clamp01(4000f / magnitude);
			float num5 = Mathf.Max(0f, magnitude / 6000f - 1f);
			Vector4 value = this.atmoMatRadiusParam;
			// The outer radius z is stretched by a factor of 2.7 - 1.7·num4. With x=200 and z=220,
			// it stays 220 within 4000 units and becomes 237 at 8000. The whole vector is then
			// multiplied by the mapping scale.
			value.z = value.x + (this.atmoMatRadiusParam.z - this.atmoMatRadiusParam.x) * (2.7f - num4 * 1.7f);
			value *= num;
			this.atmoMat.SetVector("_PlanetPos", base.transform.localPosition);
			this.atmoMat.SetVector("_SunDir", vector);
			this.atmoMat.SetVector("_PlanetRadius", value);
			this.atmoMat.SetColor("_Color4", this.star.sunAtmosColor);
			this.atmoMat.SetColor("_Sky4", this.star.sunriseAtmosColor);
			this.atmoMat.SetVector("_LocalPos", vector2);
			// Floored at 60. A distance of 2000 with radius 200 gives (2000 - 400)·0.18 = 288.
			this.atmoMat.SetFloat("_SunRiseScatterPower", Mathf.Max(60f, ((float)magnitude - this.planetData.realRadius * 2f) * 0.18f));
			this.atmoMat.SetFloat("_IntensityControl", num3);
			this.atmoMat.SetFloat("_DistanceControl", num5);
			this.atmoMat.renderQueue = ((this.planetData == localPlanet) ? 2991 : 2989);
			this.atmoMatLate.SetVector("_PlanetPos", base.transform.localPosition);
			this.atmoMatLate.SetVector("_SunDir", vector);
			this.atmoMatLate.SetVector("_PlanetRadius", value);
			this.atmoMatLate.SetColor("_Color4", this.star.sunAtmosColor);
			this.atmoMatLate.SetColor("_Sky4", this.star.sunriseAtmosColor);
			this.atmoMatLate.SetVector("_LocalPos", vector2);
			this.atmoMatLate.SetFloat("_SunRiseScatterPower", Mathf.Max(60f, ((float)magnitude - this.planetData.realRadius * 2f) * 0.18f));
			this.atmoMatLate.SetFloat("_IntensityControl", num3);
			this.atmoMatLate.SetFloat("_DistanceControl", num5);
			// The local planet's late atmosphere draws at queue 3200 with stencil ref 2 and
			// compare value 3; others share queue 2989 with ref 0 and compare value 1.
			if (this.planetData == localPlanet)
			{
				this.atmoMatLate.renderQueue = 3200;
				this.atmoMatLate.SetInt("_StencilRef", 2);
				this.atmoMatLate.SetInt("_StencilComp", 3);
			}
			else
			{
				this.atmoMatLate.renderQueue = 2989;
				this.atmoMatLate.SetInt("_StencilRef", 0);
				this.atmoMatLate.SetInt("_StencilComp", 1);
			}
		}
		this.GpuAnalysis();
	}

	private void GpuAnalysis()
	{
		// Returns at once unless profiling is on. Each active surface, reform and ocean mesh is
		// recorded as one entry with its vertex count.
		if (PerformanceMonitor.GpuProfilerOn)
		{
			if (this.surfaceRenderer != null)
			{
				foreach (Renderer renderer in this.surfaceRenderer)
				{
					if (renderer != null && renderer.enabled && renderer.gameObject.activeInHierarchy)
					{
						PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Universe, 1, renderer.GetComponent<MeshFilter>().sharedMesh.vertexCount);
					}
				}
			}
			if (this.reformRenderer != null && this.reformRenderer.enabled && this.reformRenderer.gameObject.activeInHierarchy)
			{
				PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Universe, 1, this.reformRenderer.GetComponent<MeshFilter>().sharedMesh.vertexCount);
			}
			if (this.oceanCollider != null && this.oceanCollider.gameObject.activeInHierarchy)
			{
				MeshFilter component = this.oceanCollider.GetComponent<MeshFilter>();
				if (component != null)
				{
					PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Universe, 1, component.sharedMesh.vertexCount);
				}
			}
		}
	}

	public PlanetData planetData;

	/// <summary>
	/// Element 0's shared material receives the per-frame surface shader values.
	/// </summary>
	public Renderer[] surfaceRenderer;

	public Renderer atmosRenderer;

	public Renderer farRenderer;

	public Renderer reformRenderer;

	public Collider[] surfaceCollider;

	public Collider oceanCollider;

	public SphereCollider sphereCollider;

	public Transform atmoTrans0;

	public Transform atmoTrans1;

	public Material atmoMat;

	public Material atmoMatLate;

	/// <summary>
	/// Unscaled _PlanetRadius captured in SetPlanetData.
	/// </summary>
	public Vector4 atmoMatRadiusParam;

	public Material oceanMat;

	/// <summary>
	/// Ocean material queue as first read; restored for the local planet.
	/// </summary>
	public int oceanRenderQueue;

	public CloudSimulator cloudSimulator;

	public Material reformMat0;

	public Material reformMat1;

	/// <summary>
	/// Global shadow-casting option shared by all planets.
	/// </summary>
	public static bool sOptionCastShadow;

	/// <summary>
	/// Value of sOptionCastShadow last applied to this planet's renderers, used to detect changes.
	/// </summary>
	public bool optionCastShadow;

	private Transform lookCamera;

	private UniverseSimulator universe;

	private StarSimulator star;

	private bool layerSet;

	/// <summary>
	/// Local status from the previous UpdateUniversalPosition call.
	/// </summary>
	private bool isLocal;
}
