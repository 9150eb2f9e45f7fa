/*
 * Gathers ship rendering records from every station of the galactic transport into one array each
 * frame, uploads them and draws them with indirect instancing, one call per ship submesh.
 * SetCapacity and Expand2x grow array and GPU buffer together, Update fills and uploads before
 * Draw, Draw builds argument blocks and issues the calls, and Destroy releases everything.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class LogisticShipRenderer
{
    public GalacticTransport transport;
    /// <summary>
    /// Public along with shipCount; only the first shipCount entries are current after Update.
    /// </summary>
    public ShipRenderingData[] shipsArr;
    private ComputeBuffer shipsBuffer;
    private Material[] shipMats;
    private Mesh shipMesh;
    public int shipCount;

    public LogisticShipRenderer(GalacticTransport _transport)
    {
        PrefabDesc prefabDesc = LDB.items.Select(5002).prefabDesc;
        transport = _transport;
        shipMesh = prefabDesc.lodMeshes[0];
        Material[] lodMaterial = prefabDesc.lodMaterials[0];
        shipMats = new Material[lodMaterial.Length];
        for (int index = 0; index < shipMesh.subMeshCount && index < lodMaterial.Length; ++index)
            shipMats[index] = GameObject.Instantiate<Material>(lodMaterial[index]);
        argBuffer = new ComputeBuffer(25, 4, ComputeBufferType.IndirectArguments);
        shipCount = 0;
    }

    public void Destroy()
    {
        shipsArr = null;
        shipCount = 0;
        if (shipsBuffer != null)
        {
            shipsBuffer.Release();
            shipsBuffer = null;
        }
        if (argBuffer != null)
        {
            argBuffer.Release();
            argBuffer = null;
        }
        if (shipMats != null)
        {
            for (int index = 0; index < shipMats.Length; ++index)
                UnityEngine.Object.Destroy(shipMats[index]);
            shipMats = null;
        }
    }

    public int capacity => shipsArr?.Length ?? 0;

    public void SetCapacity(int newCap)
    {
        // Minimum 512 entries; requests at or below the current length change nothing, and every
        // growth recreates the GPU buffer with a 64-byte stride.
        if (newCap < 512)
            newCap = 512;
        if (shipsArr == null)
        {
            shipsArr = new ShipRenderingData[newCap];
            shipsBuffer = new ComputeBuffer(newCap, 64, ComputeBufferType.Default);
        }
        else
        {
            int length = shipsArr.Length;
            if (newCap <= length)
                return;
            ShipRenderingData[] oldArr = shipsArr;
            shipsArr = new ShipRenderingData[newCap];
            if (shipsBuffer != null)
                shipsBuffer.Release();
            shipsBuffer = new ComputeBuffer(newCap, 64, ComputeBufferType.Default);
            // Old entries survive only in the CPU array; the GPU side is refilled by the next
            // Update.
            Array.Copy(oldArr, shipsArr, length);
        }
    }

    public void Expand2x()
    {
        SetCapacity(capacity * 2);
    }

    public void Update()
    {
        shipCount = 0;
        if (transport == null)
            return;
        for (int index = 1; index < transport.stationCursor; ++index)
        {
            StationComponent station = transport.stationPool[index];
            // Stations are matched by gid, not id, and pool slot 0 is never read.
            if (station != null && station.gid == index)
            {
                int num = shipCount + station.renderShipCount;
                if (num > 0)
                {
                    // Grows by doubling until the running total fits, e.g. 600 ships from empty:
                    // 512, then 1024.
                    for (; capacity < num; Expand2x()) { }
                    // Each station contributes the first renderShipCount entries of shipRenderers,
                    // appended after those already gathered.
                    Array.Copy(station.shipRenderers, 0, (Array)shipsArr, shipCount, station.renderShipCount);
                    shipCount = num;
                }
            }
        }
        if (shipsBuffer == null)
            return;
        shipsBuffer.SetData((System.Array)shipsArr, 0, 0, shipCount);
    }

    private ComputeBuffer argBuffer;
    private uint[] argArr = new uint[25];

    public void Draw()
    {
        if (shipCount <= 0)
            return;
        for (int index = 0; index < shipMats.Length; ++index)
        {
            argArr[index * 5] = shipMesh.GetIndexCount(index);
            // All submeshes share the same instance count, and block i begins at byte i*5*4 as
            // passed to the draw call.
            argArr[1 + index * 5] = (uint)shipCount;
            argArr[2 + index * 5] = shipMesh.GetIndexStart(index);
            argArr[3 + index * 5] = shipMesh.GetBaseVertex(index);
            argArr[4 + index * 5] = 0U;
        }
        argBuffer.SetData((System.Array)argArr);
        for (int index = 0; index < shipMats.Length; ++index)
        {
            shipMats[index].SetBuffer("_ShipBuffer", shipsBuffer);
            // Bounds span 200000 units around the origin; submesh 0 alone casts and receives
            // shadows, on layer 0.
            Graphics.DrawMeshInstancedIndirect(shipMesh, index, shipMats[index], new Bounds(Vector3.zero, new Vector3(200000f, 200000f, 200000f)), argBuffer, index * 5 * 4, (MaterialPropertyBlock)null, index == 0 ? ShadowCastingMode.On : ShadowCastingMode.Off, index == 0, 0);
        }
        GpuAnalysis();
    }

    private void GpuAnalysis()
    {
        if (!PerformanceMonitor.GpuProfilerOn)
            return;
        int nInsts = shipCount;
        // Work counts instances times the vertex count of the whole mesh.
        int nVerts = shipMesh.vertexCount;
        PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.LogisticShip, nInsts, nInsts * nVerts);
    }
}
