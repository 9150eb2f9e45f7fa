/*
 * Inspector-set settings that GenericRenderer.Init and LocalCannonadeHitRenderer.InitRenderer read
 * to choose mesh, materials, shadows, layer and buffer name.
 */
using UnityEngine;

public class RenderableObjectDesc : MonoBehaviour
{
    public string rendererName = "GenericRenderer";
    public int useModelId = 0;
    public int useModelLOD = 0;
    public Mesh mesh;
    public Material[] materials = new Material[0];
    public bool[] castShadow = new bool[0];
    public Layer layer;
    public EGpuWorkEntry gpuWorkType;
    public string bufferPropertyName = "_ObjectBuffer";
    [System.NonSerialized]
    public Mesh meshProcedured;
    public string sfxName = "";
}
