using UnityEngine;

/// <summary>
/// The built-in assets and colours that the game's renderers, gizmos, effects and tools share.
/// </summary>
public class BuiltinConfig : ScriptableObject
{
	/// <summary>
	/// These are serialized fields of a ScriptableObject asset. Renaming or retyping one drops the
	/// value stored in the asset.
	/// </summary>
	public Color[] gizmoColors;

	public Color[] colorPalette256;

	public Color[] reformColors;

	/// <summary>
	/// Color32 holds each channel as a byte from 0 to 255, where Color uses floats.
	/// </summary>
	public Color32 copySelectedColor;

	public Color32 copyPreselectColor;

	public Color32 copyErrorColor;

	public Color32 copyDeleteColor;

	public Color32 pasteErrorColor;

	public Color32 pastePrestageOkColor;

	public Color32 pasteConfirmOkColor;

	public Color32 pasteConfirmNeedConnColor;

	public Gradient dysonSphereSunColors;

	public Gradient dysonSphereEmissionColors;

	public Color dysonSphereNeutronSunColor;

	public Color dysonSphereNeutronEmissionColor;

	/// <summary>
	/// Durability (x) and weight (y) each mecha armor part adds, by part bit.
	/// </summary>
	public Vector2[] mechaArmorProperties;

	public MechaMaterialSetting[] mechaArmorMaterials;

	public Material mechaSelectedArmorMat;

	public Mesh[] solidGizmoMeshes;

	public Material[] solidGizmoMats;

	public Material[] trackerGizmoMats;

	public Material boxGizmoMat;

	public Material circleGizmoMat;

	public Material lineGizmoMat;

	public Texture[] circleTextures;

	public Texture[] lineTextures;

	public Material previewOkMat;

	public Material previewErrorMat;

	public Material previewGizmoMat;

	public Material previewDismantleMat;

	public Material previewUpgradeMat;

	public Material previewDowngradeMat;

	public Material previewGPUIMat;

	public Material prebuildReadyMat;

	/// <summary>
	/// The _Inserter set mirrors the preview materials above. It adds an ignore material that has
	/// no counterpart without the suffix.
	/// </summary>
	public Material previewOkMat_Inserter;

	public Material previewErrorMat_Inserter;

	public Material previewGizmoMat_Inserter;

	public Material previewDismantleMat_Inserter;

	public Material previewUpgradeMat_Inserter;

	public Material previewDowngradeMat_Inserter;

	public Material previewIgnoreMat_Inserter;

	public Material previewGPUIMat_Inserter;

	public Material prebuildReadyMat_Inserter;

	public Material[] beltMat;

	public Mesh[] beltMesh;

	public Material[] pathMat;

	public Mesh[] pathMesh;

	public Material powerSystemNodeMat;

	public Material powerSystemGenMat;

	public Material powerSystemConsumerMat;

	public Material powerSystemExcMat;

	public Material powerSystemConnMat;

	public Material powerSystemConnMat2;

	public Material defenseSystemTurretMat0;

	public Material defenseSystemTurretMat1;

	public Material entitySignMat;

	public Material warningBatchMat;

	public Material combatStatMat;

	public Material miniBlockMat;

	public Mesh miniBlockMesh;

	public Mesh solarSailMesh;

	public Material solarSailMaterialNear;

	public Material solarSailMaterialFar;

	public Material sailBulletMaterial;

	public Mesh shipUIMesh;

	public Material[] shipUIMats;

	public Material dysonLayerPaintingOverlayMaterial;

	public Texture2D noise256;

	public TextAsset bucketMap;

	public TextAsset[] dfSpaceGrowthPatterns;

	public GameObject blueprintAnchor;

	public BoxGizmo boxGizmoPrefab;

	public CircleGizmo circleGizmoPrefab;

	public LineGizmo lineGizmoPrefab;

	public ModelGizmo modelGizmoPrefab;

	public TrackerGizmo trackerGizmoPrefab;

	public BuildingGizmo buildingGizmoPrefab;

	public RTSTargetGizmo rtsTargetGizmoPrefab;

	public GeneralGizmo[] generalGizmoPrefabs;

	public BuildPreviewModel buildModelPrefab;

	public VFParticleEffect[] particleEffectPrefabs;

	public VFSailEffect sailEffectPrefab;

	public VFWarpEffect warpEffectPrefab;

	public SpaceCapsule spaceCapsulePrefab;

	public BlackHoleHandler blackHolePrefab;

	public NeutronStarHandler neutronStarPrefab;

	public VFAudio vfAudioPrefab;

	public VFAudio vfAudioPrefabSkill;

	public AudioSource generalAudioSourcePrefab;

	public AudioSource spaceAudioSourcePrefab;

	public BoxCollider boxColliderPrefab;

	public SphereCollider sphereColliderPrefab;

	public CapsuleCollider capsuleColliderPrefab;

	/// <summary>
	/// The space collider prefabs form a separate set from the ones above. A mesh collider exists
	/// only in the space set.
	/// </summary>
	public BoxCollider spaceBoxColliderPrefab;

	public SphereCollider spaceSphereColliderPrefab;

	public CapsuleCollider spaceCapsuleColliderPrefab;

	public MeshCollider spaceMeshColliderPrefab;

	public UIItemTip uiItemTipPrefab;

	public UIButtonTip uiButtonTipPrefab;
}
