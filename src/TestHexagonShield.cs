/*
 * Loads the mesh data resource hex-sphere-{segment} into a new Mesh and gives it, with a copy of
 * mat, to the object's filter and renderer, which are fetched from the object when unset.
 */
using UnityEngine;

public class TestHexagonShield : MonoBehaviour
{
    public int segment = 8;
    public Mesh mesh;
    public MeshFilter mf;
    public MeshRenderer mr;
    public Material mat;
    private static string meshDataPath => $"Characters/Energy Shield/";
    public static Mesh CreateShieldMesh(int segment)
    {
        Mesh mesh = new Mesh();
        MeshData meshData = MeshData.LoadFromResource(meshDataPath + $"hex-sphere-{segment}");
        meshData.FillMesh(mesh);
        return mesh;
    }

    // Use this for initialization
    void Start()
    {
        mesh = CreateShieldMesh(segment);
        // The copy keeps edits from reaching the shared material asset.
        if (mat != null) this.mat = Instantiate(mat);
        if (mr == null) mr = this.GetComponent<MeshRenderer>();
        if (mr != null) mr.sharedMaterial = mat;
        if (mf == null) mf = this.GetComponent<MeshFilter>();
        if (mf != null) mf.sharedMesh = mesh;
    }

    private void OnDestroy()
    {
        // The runtime mesh belongs to this component and is freed with it.
        if (mesh != null) { Destroy(mesh); mesh = null; }
    }
}
