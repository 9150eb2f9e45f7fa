/*
 * Holds a mesh as plain per-vertex arrays plus one triangle index list per submesh. It can be
 * filled from a Unity Mesh or from a little-endian binary blob stored in a MeshDataAsset, and
 * FillMesh copies it back into a Unity Mesh. Loading runs InitMeshData first to size the arrays
 * from the header flags, then reads each present channel in a fixed order. MeshDataRenderer builds
 * a MeshData on Start, and again in Update when autoRefresh is set and the asset changed. It turns
 * the MeshData into a Mesh and draws its submeshes every frame with Graphics.DrawMesh.
 */
using System;
using System.IO;
using UnityEngine;

public class MeshData
{
    /// <summary>
    /// Per-vertex channels; vertices is allocated by InitMeshData, while an optional channel stays
    /// null when absent, and that null is what Load and FillMesh test to decide whether the channel
    /// exists.
    /// </summary>
    public Vector3[] vertices;
    public Vector3[] normals;
    public Vector4[] tangents;
    public Color[] colors;
    public Vector2[] uvs, uv2s, uv3s, uv4s;
    /// <summary>
    /// One triangle index array per submesh; the outer length is the submesh count and each inner
    /// array holds three indices per triangle.
    /// </summary>
    public int[][] indices;

    /// <summary>
    /// Both read the arrays directly, so vertices and indices must already be set, for example by a
    /// successful Load or InitMeshData.
    /// </summary>
    public int vertexCount { get { return vertices.Length; } }
    public int submeshCount { get { return indices.Length; } }

    /// <summary>
    /// Sums whole triangles over all submeshes; submeshes of 36 and 6 indices give 12 + 2 = 14, and
    /// integer division drops leftover indices.
    /// </summary>
    public int faceCount
    {
        get
        {
            int count = 0;
            for (int i = 0; i < indices.Length; i++)
            {
                count += indices[i].Length / 3;
            }
            return count;
        }
    }

    /// <summary>
    /// Returns null rather than a half-loaded object when the resource is missing or its bytes
    /// cannot be parsed; Load has already logged the error.
    /// </summary>
    public static MeshData LoadFromResource(string resPath)
    {
        MeshData asset = new MeshData();
        if (asset.Load(resPath)) return asset;
        return null;
    }
    public static MeshData CreateFromAsset(MeshDataAsset asset)
    {
        MeshData meshData = new MeshData();
        if (meshData.Load(asset)) return meshData;
        return null;
    }

    /// <summary>
    /// Drops the previous arrays, then allocates vertices and each requested channel at _vtxCnt
    /// entries; submesh slots are created empty, left for the caller to fill with index arrays.
    /// </summary>
    public void InitMeshData(int _vtxCnt, int _subCnt, bool _hasNormal, bool _hasTangent, bool _hasColor, bool _hasUv, bool _hasUv2, bool _hasUv3, bool _hasUv4)
    {
        vertices = null;
        normals = null;
        tangents = null;
        colors = null;
        uvs = uv2s = uv3s = uv4s = null;
        indices = null;
        vertices = new Vector3[_vtxCnt];
        if (_hasNormal) normals = new Vector3[_vtxCnt];
        if (_hasTangent) tangents = new Vector4[_vtxCnt];
        if (_hasColor) colors = new Color[_vtxCnt];
        if (_hasUv) uvs = new Vector2[_vtxCnt];
        if (_hasUv2) uv2s = new Vector2[_vtxCnt];
        if (_hasUv3) uv3s = new Vector2[_vtxCnt];
        if (_hasUv4) uv4s = new Vector2[_vtxCnt];
        indices = new int[_subCnt][];
    }

    /// <summary>
    /// Takes a channel only when its length equals the vertex count, so an empty or mismatched
    /// channel stays null; triangles are read submesh by submesh with GetTriangles.
    /// </summary>
    public void InitMeshData(Mesh refMesh)
    {
        vertices = null;
        normals = null;
        tangents = null;
        colors = null;
        uvs = uv2s = uv3s = uv4s = null;
        if (indices != null)
        {
            for (int i = 0; i < indices.Length; i++)
            {
                indices[i] = null;
            }
            indices = null;
        }
        int vertexCount = refMesh.vertexCount;
        vertices = refMesh.vertices;
        if (refMesh.normals != null && refMesh.normals.Length == vertexCount) normals = refMesh.normals;
        if (refMesh.tangents != null && refMesh.tangents.Length == vertexCount) tangents = refMesh.tangents;
        if (refMesh.colors != null && refMesh.colors.Length == vertexCount) colors = refMesh.colors;
        if (refMesh.uv != null && refMesh.uv.Length == vertexCount) uvs = refMesh.uv;
        if (refMesh.uv2 != null && refMesh.uv2.Length == vertexCount) uv2s = refMesh.uv2;
        if (refMesh.uv3 != null && refMesh.uv3.Length == vertexCount) uv3s = refMesh.uv3;
        if (refMesh.uv4 != null && refMesh.uv4.Length == vertexCount) uv4s = refMesh.uv4;
        indices = new int[refMesh.subMeshCount][];
        for (int i = 0; i < refMesh.subMeshCount; i++)
        {
            indices[i] = refMesh.GetTriangles(i);
        }
    }

    public void Free()
    {
        vertices = null;
        normals = null;
        tangents = null;
        colors = null;
        uvs = uv2s = uv3s = uv4s = null;
        if(indices != null)
        {
            for (int i = 0; i < indices.Length; i++)
            {
                indices[i] = null;
            }
            indices = null;
        }
    }

    /// <summary>
    /// Clear runs first so the old triangles cannot refer past the end of a vertex array of a
    /// different length; subMeshCount is set before SetTriangles addresses submeshes by index.
    /// </summary>
    public void FillMesh(Mesh mesh)
    {
        mesh.Clear();
        mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.tangents = tangents;
        mesh.colors = colors;
        mesh.uv = uvs;
        mesh.uv2 = uv2s;
        mesh.uv3 = uv3s;
        mesh.uv4 = uv4s;
        mesh.subMeshCount = indices.Length;
        for (int i = 0; i < indices.Length; i++)
        {
            mesh.SetTriangles(indices[i], i);
        }
    }

    /// <summary>
    /// Reads vertex count, one ignored int, submesh count, one ignored int per submesh, seven
    /// one-byte channel flags, then each present channel as floats in the order positions, normals,
    /// tangents, colors, uv to uv4, and finally each submesh as an int count plus that many
    /// indices. For 4 vertices, one 6-index submesh, normals and uv: 23 header bytes, 48 + 48 + 32
    /// channel bytes and 4 + 24 index bytes, 179 in total.
    /// </summary>
    public bool Load(MeshDataAsset asset)
    {
        try
        {
            using (MemoryStream ms = new MemoryStream(asset.bytes))
            {
                using (BinaryReader br = new BinaryReader(ms))
                {
                    int vtxCnt = br.ReadInt32();
                    br.ReadInt32();
                    int subCnt = br.ReadInt32();
                    for (int i = 0; i < subCnt; i++)
                    {
                        br.ReadInt32();
                    }
                    bool hasNormal = br.ReadBoolean();
                    bool hasTangent = br.ReadBoolean();
                    bool hasColor = br.ReadBoolean();
                    bool hasUv = br.ReadBoolean();
                    bool hasUv2 = br.ReadBoolean();
                    bool hasUv3 = br.ReadBoolean();
                    bool hasUv4 = br.ReadBoolean();
                    // The flags decide which arrays exist, and the null checks below reuse that
                    // decision to skip absent channels, so reading order must match the writer
                    // exactly.
                    InitMeshData(vtxCnt, subCnt, hasNormal, hasTangent, hasColor, hasUv, hasUv2, hasUv3, hasUv4);
                    for (int i = 0; i < vtxCnt; i++)
                    {
                        vertices[i].x = br.ReadSingle();
                        vertices[i].y = br.ReadSingle();
                        vertices[i].z = br.ReadSingle();
                    }
                    if (normals != null)
                    {
                        for (int i = 0; i < vtxCnt; i++)
                        {
                            normals[i].x = br.ReadSingle();
                            normals[i].y = br.ReadSingle();
                            normals[i].z = br.ReadSingle();
                        }
                    }
                    if (tangents != null)
                    {
                        for (int i = 0; i < vtxCnt; i++)
                        {
                            tangents[i].x = br.ReadSingle();
                            tangents[i].y = br.ReadSingle();
                            tangents[i].z = br.ReadSingle();
                            tangents[i].w = br.ReadSingle();
                        }
                    }
                    if (colors != null)
                    {
                        for (int i = 0; i < vtxCnt; i++)
                        {
                            colors[i].r = br.ReadSingle();
                            colors[i].g = br.ReadSingle();
                            colors[i].b = br.ReadSingle();
                            colors[i].a = br.ReadSingle();
                        }
                    }
                    if (uvs != null)
                    {
                        for (int i = 0; i < vtxCnt; i++)
                        {
                            uvs[i].x = br.ReadSingle();
                            uvs[i].y = br.ReadSingle();
                        }
                    }
                    if (uv2s != null)
                    {
                        for (int i = 0; i < vtxCnt; i++)
                        {
                            uv2s[i].x = br.ReadSingle();
                            uv2s[i].y = br.ReadSingle();
                        }
                    }
                    if (uv3s != null)
                    {
                        for (int i = 0; i < vtxCnt; i++)
                        {
                            uv3s[i].x = br.ReadSingle();
                            uv3s[i].y = br.ReadSingle();
                        }
                    }
                    if (uv4s != null)
                    {
                        for (int i = 0; i < vtxCnt; i++)
                        {
                            uv4s[i].x = br.ReadSingle();
                            uv4s[i].y = br.ReadSingle();
                        }
                    }
                    for (int i = 0; i < subCnt; i++)
                    {
                        int indCnt = br.ReadInt32();
                        indices[i] = new int[indCnt];
                        for (int j = 0; j < indCnt; j++)
                        {
                            indices[i][j] = br.ReadInt32();
                        }
                    }
                    br.Close();
                }
                ms.Close();
            }
            return true;
        }
        catch (Exception ex)
        {
            // Truncated or malformed data, or an asset without bytes, ends here; fields may
            // already hold arrays from InitMeshData, and the caller only sees false.
            Debug.LogError("MeshData loading failed:\r\n" + ex.ToString());
            return false;
        }
    }

    public bool Load(string resPath)
    {
        // Resources.Load yields null when no MeshDataAsset exists at the path, reported separately
        // from a parse failure.
        MeshDataAsset asset = Resources.Load<MeshDataAsset>(resPath);
        if (asset == null)
        {
            Debug.LogError("MeshData loading failed: Resource path is invalid");
            return false;
        }
        else
        {
            return Load(asset);
        }
    }
}

/// <summary>
/// Carries the bytes read by MeshData.Load and the materials MeshDataRenderer uses, material i for
/// submesh i.
/// </summary>
public class MeshDataAsset : ScriptableObject
{
    public byte[] bytes;
    public Material[] materials;
}

public class MeshDataGenerator : MonoBehaviour { }

public class MeshDataRenderer : MonoBehaviour
{
    public MeshDataAsset meshAsset;
    public string vertaPath;
    public Mesh generatedMesh;
    public Material[] overrideMaterials;
    public bool autoRefresh = false;
    private MeshData meshData;
    private Mesh mesh;
    public bool castShadows = true;
    public bool receiveShadows = true;
    /// <summary>
    /// Records which meshAsset the current mesh was built from; comparing it with meshAsset is how
    /// a change is detected.
    /// </summary>
    private MeshDataAsset _asset;

    void Start()
    {
        RefreshMesh();
    }

    void OnDestroy()
    {
        FreeMesh();
    }

    /// <summary>
    /// The Mesh is a Unity object created at runtime, so it is destroyed explicitly instead of
    /// being left to garbage collection.
    /// </summary>
    void FreeMesh()
    {
        if (mesh != null)
        {
            UnityEngine.Object.Destroy(mesh);
            mesh = null;
        }
        if (meshData != null)
        {
            meshData.Free();
            meshData = null;
        }
    }

    void RefreshMesh()
    {
        // Rebuilds only when the assigned asset changed; assigning null frees the old mesh and
        // leaves nothing to draw.
        if (_asset != meshAsset)
        {
            FreeMesh();
            if (meshAsset != null)
            {
                meshData = new MeshData();
                meshData.Load(meshAsset);
                mesh = new Mesh();
                mesh.name = meshAsset.name;
                meshData.FillMesh(mesh);
                generatedMesh = mesh;
            }
            _asset = meshAsset;
        }
    }

    void Update()
    {
        // Without autoRefresh, asset changes after Start are not picked up.
        if(autoRefresh && _asset != meshAsset)
        {
            RefreshMesh();
            generatedMesh = mesh;
        }
        if (mesh == null || _asset == null || _asset.materials == null)
        {
            return;
        }
        // One draw per submesh, limited by both submesh and material count: 3 submeshes with 2
        // materials draws submeshes 0 and 1 only. A non-null override at the same index replaces
        // the asset material.
        for (int i = 0; i < mesh.subMeshCount && i < _asset.materials.Length; i++)
        {
            if (overrideMaterials != null && overrideMaterials.Length > i && overrideMaterials[i] != null)
            {
                Graphics.DrawMesh(mesh, transform.localToWorldMatrix, overrideMaterials[i], gameObject.layer, null, i, null, castShadows, receiveShadows);
            }
            else
            {
                Graphics.DrawMesh(mesh, transform.localToWorldMatrix, _asset.materials[i], gameObject.layer, null, i, null, castShadows, receiveShadows);
            }
        }
    }
}
