/*
 * Draws hit particles with GPU instancing by overriding the base renderer, so that initialisation
 * also resolves a sound prototype and each Render uploads the first cursor entries of the
 * inherited buffer before drawing.
 */
using System.Runtime.InteropServices;
using UnityEngine;

public class LocalCannonadeHitRenderer : DataPoolRenderer<ParticleData>
{
    public override void InitRenderer(RenderableObjectDesc desc)
    {
        instStride = Marshal.SizeOf<ParticleData>();
        if (desc.useModelId > 0)
            instMesh = LDB.models.modelArray[desc.useModelId].prefabDesc.lodMeshes[desc.useModelLOD];
        else
            instMesh = desc.meshProcedured ?? desc.mesh;
        layer = desc.layer;
        gpuWorkType = desc.gpuWorkType;
        rendererName = desc.rendererName ?? "";
        bufferPropertyName = desc.bufferPropertyName ?? "";
        bufferPropertyId = Shader.PropertyToID(bufferPropertyName);
        renderProfilerName = rendererName + ".Render()";
        AudioProto sfx = LDB.audios[desc.sfxName];
        // A lookup that returns null leaves sfxProtoId at 0.
        sfxProtoId = sfx != null ? sfx.ID : 0;
        Material[] materials = desc.materials;
        // Slots follow the material count, not the mesh's submesh count, and every material draws
        // submesh 0.
        instMats = new Material[materials.Length];
        castShadow = new bool[instMats.Length];
        for (int index = 0; index < instMats.Length; ++index)
        {
            int length = materials != null ? materials.Length : 0;
            instMats[index] = index < length ? GameObject.Instantiate<Material>(materials[index]) : null;
            int num = desc.castShadow?.Length ?? 0;
            castShadow[index] = num != 0 && (index < num ? desc.castShadow[index] : desc.castShadow[num - 1]);
        }
        // A single five-argument block for submesh 0, so every draw below reads from offset 0.
        argArr = new uint[5]
        {
             instMesh.GetIndexCount(0),
             0U,
             instMesh.GetIndexStart(0),
             instMesh.GetBaseVertex(0),
             0U
        };
        argBuffer = new ComputeBuffer(argArr.Length, 4, ComputeBufferType.IndirectArguments);
    }

    public override void Render()
    {
        // Nothing is uploaded or drawn when count is zero; ValidateComputeBuffer runs before the
        // null checks so they see the buffer it leaves.
        if (count == 0)
            return;
        ValidateComputeBuffer();
        if (instBuffer == null || buffer == null || instMesh == null)
            return;
        instBuffer.SetData(buffer, 0, 0, cursor);
        // The instance count written here equals the number of entries just uploaded.
        argArr[1] = (uint)cursor;
        argBuffer.SetData(argArr);
        for (int index = 0; index < instMats.Length; ++index)
        {
            if (instMats[index] != null)
            {
                instMats[index].SetBuffer(bufferPropertyId, instBuffer);
                Graphics.DrawMeshInstancedIndirect(instMesh, 0, instMats[index], new Bounds(Vector3.zero, new Vector3(400000f, 400000f, 400000f)), argBuffer, 0, (MaterialPropertyBlock)null, castShadow[index] ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off, castShadow[index], (int)layer);
            }
        }
        if (gpuWorkType == EGpuWorkEntry.None)
            return;
        GpuAnalysis();
    }
}
