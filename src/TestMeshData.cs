/*
 * Builds a mesh from MeshData loaded at the path field, then attaches a new MeshFilter and
 * MeshRenderer that show it with the assigned material.
 */
using UnityEngine;


public class TestMeshData : MonoBehaviour
{
    public MeshData meshData;
    public Mesh mesh;
    public Material material;
    public string path = "";

    void Start()
    {
        meshData = MeshData.LoadFromResource(this.path);

        MeshFilter meshFilter = gameObject.AddComponent<MeshFilter>();
        MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
        mesh = new Mesh();
        meshData.FillMesh(mesh);
        meshFilter.sharedMesh = mesh;
        meshRenderer.sharedMaterial = material;
    }

    void OnDestroy()
    {
        meshData = null;
        // The mesh is created in Start rather than loaded as an asset, so it is destroyed here
        // along with the component.
        GameObject.Destroy(mesh);
    }

    void Update()
    {
    }
}
