/*
 * Each frame, gathers the carrier render records held by the relays of every hive at the local
 * star into one array, uploads them to a structured buffer, and draws the prefab's first LOD mesh
 * with indirect instancing. There is one draw per submesh, each with its own material copy. Update
 * rebuilds the list from zero and grows the array and buffer by doubling. Draw depends on Update
 * having set carrierCount and filled the buffer. Destroy releases both buffers and the material
 * copies.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class DFCarrierRenderer
{
    public GameData gameData;
    public SpaceSector spaceSector;
    public DFCarrierRenderingData[] carriersArr;
    private ComputeBuffer carriersBuffer;
    private Material[] carrierMats;
    private Mesh carrierMesh;
    public int carrierCount;
    private ComputeBuffer argBuffer;
    /// <summary>
    /// Five indirect-argument blocks of five uints, one block per submesh drawn.
    /// </summary>
    uint[] argArr = new uint[25];

    /// <summary>
    /// Enemy prototype id whose prefab supplies the carrier mesh and materials.
    /// </summary>
    const int KDFCarrierId = 8118;

    public DFCarrierRenderer(SpaceSector _spaceSector)
    {
        var carrierPrefabDesc = LDB.enemies.Select(KDFCarrierId).prefabDesc;
        this.spaceSector = _spaceSector;
        this.gameData = spaceSector.gameData;
        carrierMesh = carrierPrefabDesc.lodMeshes[0];
        Material[] rawMats = carrierPrefabDesc.lodMaterials[0];
        carrierMats = new Material[rawMats.Length];
        // Only as many materials are copied as both the mesh has submeshes and the prefab has
        // materials; any other entries stay null.
        for (int i = 0; i < carrierMesh.subMeshCount && i < rawMats.Length; i++)
        {
            carrierMats[i] = UnityEngine.Object.Instantiate(rawMats[i]);
        }
        argBuffer = new ComputeBuffer(25, 4, ComputeBufferType.IndirectArguments);
        carrierCount = 0;
    }

    public void Destroy()
    {
        carriersArr = null;
        carrierCount = 0;
        if (carriersBuffer != null)
        {
            carriersBuffer.Release();
            carriersBuffer = null;
        }
        if (argBuffer != null)
        {
            argBuffer.Release();
            argBuffer = null;
        }
        if (carrierMats != null)
        {
            for (int i = 0; i < carrierMats.Length; i++)
            {
                UnityEngine.Object.Destroy(carrierMats[i]);
            }
            carrierMats = null;
        }
    }

    public int capacity
    {
        get { return carriersArr != null ? carriersArr.Length : 0; }
    }

    /// <summary>
    /// Clamps to at least 128 and never shrinks. On growth, the old records are copied, but the new
    /// buffer is left empty until Update uploads it.
    /// </summary>
    public void SetCapacity(int newCap)
    {
        if (newCap < 128) newCap = 128;

        if (carriersArr == null)
        {
            carriersArr = new DFCarrierRenderingData[newCap];
            // 4 * 11 = 44 bytes per carrier record.
            carriersBuffer = new ComputeBuffer(capacity, 4 * 11, ComputeBufferType.Default);
            return;
        }

        int size = carriersArr.Length;

        if (newCap <= size)
        {
            return;
        }

        DFCarrierRenderingData[] _carriersArr = carriersArr;
        carriersArr = new DFCarrierRenderingData[newCap];
        if (carriersBuffer != null)
        {
            carriersBuffer.Release();
        }
        carriersBuffer = new ComputeBuffer(capacity, 4 * 11, ComputeBufferType.Default);
        Array.Copy(_carriersArr, carriersArr, size);
    }

    public void Expand2x()
    {
        SetCapacity(capacity * 2);
    }

    public void Update()
    {
        // Reset first, so Draw skips the frame when there is no sector or no local star.
        carrierCount = 0;
        if (spaceSector == null) return;

        // local star
        if (gameData.localStar != null)
        {
            int localStarIndex = gameData.localStar.index;
        
            for (EnemyDFHiveSystem system = spaceSector.dfHives[localStarIndex]; system != null; system = system.nextSibling)
            {
                int cursor = system.relays.cursor;
                DFRelayComponent[] buffer = system.relays.buffer;
                // Slot 0 is skipped, and a slot counts only when its relay's id equals its index;
                // other slots are treated as free.
                for (int i = 1; i < cursor; i++)
                {
                    DFRelayComponent relay = buffer[i];
                    if (relay is null || relay.id != i) continue;

                    int carrierLen = carrierCount + relay.renderCarrierCount;
                    if(carrierLen > 0)
                    {
                        // Doubles until the records fit: carrierCount 120 plus 20 more needs 140,
                        // so 128 becomes 256.
                        while (capacity < carrierLen)
                        {
                            Expand2x();
                        }
                        Array.Copy(relay.carrierRenderers, 0, carriersArr, carrierCount, relay.renderCarrierCount);
                        carrierCount = carrierLen;
                    }
                }

            }

            if (carriersBuffer != null)
            {
                // Uploads only the filled prefix.
                carriersBuffer.SetData(carriersArr, 0, 0, carrierCount);
            }
        }    
    }

    public void Draw(ComputeBuffer astroBuffer)
    {
        if(carrierCount <= 0) return;

        for (int i = 0; i < carrierMats.Length && i < carrierMesh.subMeshCount; i++)
        {
            // Block i holds index count, instance count, index start, base vertex and start
            // instance, and the draw reads it at byte offset i * 5 * 4, that is 20 * i.
            argArr[i * 5] = carrierMesh.GetIndexCount(i);
            argArr[1 + i * 5] = (uint)(carrierCount);
            argArr[2 + i * 5] = carrierMesh.GetIndexStart(i);
            argArr[3 + i * 5] = carrierMesh.GetBaseVertex(i);
            argArr[4 + i * 5] = 0;
        }
        
        argBuffer.SetData(argArr);
        for (int i = 0; i < carrierMats.Length && i < carrierMesh.subMeshCount; i++)
        {
            carrierMats[i].SetBuffer("_CarrierBuffer", carriersBuffer);
            // Only submesh 0 casts and receives shadows. The bounds are a 200000-unit cube at the
            // origin, and everything is drawn on layer 0.
            Graphics.DrawMeshInstancedIndirect(
                carrierMesh, i, carrierMats[i],
                new Bounds(Vector3.zero, new Vector3(200000f, 200000f, 200000f)),
                argBuffer, i * 5 * 4, null,
                i == 0 ? ShadowCastingMode.On : ShadowCastingMode.Off, i == 0, 0
            );
        }
        GpuAnalysis();
    }

    private void GpuAnalysis()
    {
        if (PerformanceMonitor.GpuProfilerOn)
        {
            int count = carrierCount;
            int verts = carrierMesh.vertexCount;
            PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.DFCarrier, count, count * verts);
        }
    }
}
