/*
 * Holds inspector settings for baking vertex animation from a target object: mesh channel
 * switches, animation clips, per-vertex output options and output paths. It keeps a VertaBuffer
 * for the recorded data. The nested SubmeshDesc and MeshDesc classes pair a renderer with its mesh
 * and with its vertex range inside a merged mesh. For skinned renderers, both currentMesh getters
 * bake into one private static mesh shared by every instance. That mesh is cleared and rebaked on
 * each read, so a returned mesh is valid only until the next read. DestroyTempBakedMesh destroys
 * it when the component is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class VertaRecorder : MonoBehaviour
{
    [Header("Target Settings")]
    public GameObject target = null; // 目标计算对象
    public int lod = 0; // lod选择
    public bool includeInvisible = false; // 是否需要包含不可见的模型（比如制作先烘培，播放时再隐藏）
    [Header("Mesh Settings")]
    public bool meshTangents = true;
    public bool meshColors = true;
    public bool meshUv1 = true;
    public bool meshUv2 = true;
    public bool meshUv3 = true;
    public bool meshUv4 = true;
    [Header("Animations")]
    public AnimationClip[] clips = null;
    public int defaultClip = 0;
    public float defaultTime = 0;
    [Header("Verta Settings")]
    public bool vertaTangents = false;
    public bool vertaColors = false;
    [Header("Output Settings")]
    public string meshDataPath = "Resources/Entities/MeshDatas/";
    public string vertaPath = "Verta/";

    /// <summary>
    /// Sampling rate in frames per second.
    /// </summary>
    public const float kFrameRate = 30.0f;
    
    private VertaBuffer vaBuffer = null;

    /// <summary>
    /// DestroyImmediate is used so that the mesh is also freed when the code runs outside play
    /// mode.
    /// </summary>
    public void DestroyTempBakedMesh()
    {
        if(bakedMesh != null)
        {
            DestroyImmediate(bakedMesh);
            bakedMesh = null;
        }
    }

    void Start()
    {
    }

    void OnDestroy()
    {
        DestroyTempBakedMesh();
    }

    /// <summary>
    /// Describes one submesh. Its triangle indices and material are stored separately for each
    /// subIndex.
    /// </summary>
    public class SubmeshDesc
    {
        public Renderer renderer; // SkinnedMeshRenderer or MeshRenderer
        public Mesh sharedMesh;
        public int subIndex; // 多subIndex分别存储

        /// <summary>
        /// Lets the vertices of this part be found again after several parts are merged into one
        /// vertex array.
        /// </summary>
        public int meshVertexOffset; // 用于合并subMesh到一个对象后，还原顶点位置
        public int meshVertexCount; // 用于合并subMesh到一个对象后，还原顶点数量

        public List<int> indices;
        public Material material;

        /// <summary>
        /// Skinned renderers are baked to capture their current pose. Other renderers return their
        /// shared mesh unchanged.
        /// </summary>
        public Mesh currentMesh
        {
            get
            {
                SkinnedMeshRenderer skinnedMeshRenderer = renderer as SkinnedMeshRenderer;
                if (skinnedMeshRenderer != null)
                {
                    if (bakedMesh == null)
                    {
                        bakedMesh = new Mesh();
                    }
                    // Clearing before BakeMesh drops data left over from whichever renderer was
                    // baked last.
                    bakedMesh.Clear();

                    skinnedMeshRenderer.BakeMesh(bakedMesh);
                    return bakedMesh;
                }
                else
                {
                    return sharedMesh;
                }
            }
        }
    }

    /// <summary>
    /// Describes a whole mesh. colorDesc, when set, supplies generated vertex colors for it.
    /// </summary>
    public class MeshDesc
    {
        public Renderer renderer;
        public VertaVertexColorDesc colorDesc = null;

        public Mesh sharedMesh;
        public int vertexOffset; // 用于合并subMesh到一个对象后，还原顶点位置
        public int vertexCount; // 用于合并subMesh到一个对象后，还原顶点数量

        public Mesh currentMesh
        {
            get
            {
                SkinnedMeshRenderer skinnedMeshRenderer = renderer as SkinnedMeshRenderer;
                if (skinnedMeshRenderer != null)
                {
                    if (bakedMesh == null)
                    {
                        bakedMesh = new Mesh();
                    }
                    bakedMesh.Clear();

                    skinnedMeshRenderer.BakeMesh(bakedMesh);
                    return bakedMesh;
                }
                else
                {
                    return sharedMesh;
                }
            }
        }
    }

    /// <summary>
    /// Static, so every descriptor of every recorder shares it. If one recorder is destroyed, it is
    /// destroyed for all, and the next currentMesh read creates a new one.
    /// </summary>
    private static Mesh bakedMesh; // 缓存因为烘培骨骼动画变形的网格
}
