/*
 * Holds a prefab's rendering settings from the inspector: per-LOD mesh data and switch distances,
 * collider meshes, starmap mesh and material, and instancing, culling and shadow settings.
 */
using UnityEngine;

public class LODModelDesc : MonoBehaviour
{
	public MeshDataAsset[] lodMeshDatas;

	public float[] lodDistances;

	public string[] lodVertaPaths;

	public Mesh meshCollider;

	public Mesh physCollider;

	[Header("Starmap Desc")]
	public Mesh starmapMesh;

	public Material starmapMaterial;

	public string starmapVertaPath;

	public int observeLevel;

	public bool disableCulling;

	public int startInstCapacity = 256;

	public int batchCapacity = 2048;

	public float cullingHeight = 6f;

	public int castShadowSubCount = -1;

	public int recvShadowSubCount = -1;
}
