/*
 * Draws the starmap view of logistic ships: while the starmap is open it gathers each station's UI
 * ship records, recentres their positions on the starmap's view target at a reduced scale, uploads
 * them and draws them with indirect instancing on layer 20. Growth, upload and argument blocks
 * follow the same pattern as the world-space ship renderer, and Update must run before Draw.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class LogisticShipUIRenderer
{
    public GalacticTransport transport;
    private ShipUIRenderingData[] shipsArr;
    private ComputeBuffer shipsBuffer;
    private Material[] shipMats;
    private Mesh shipMesh;
    private int shipCount;
    private UIStarmap uiStarmap;

    public LogisticShipUIRenderer(GalacticTransport _transport)
    {
        transport = _transport;
        shipMesh = Configs.builtin.shipUIMesh;
        Material[] shipUiMats = Configs.builtin.shipUIMats;
        shipMats = new Material[shipUiMats.Length];
        // These are the shared built-in materials, not copies, which is why Destroy only drops its
        // references.
        for (int index = 0; index < shipMesh.subMeshCount && index < shipUiMats.Length; ++index)
            shipMats[index] = shipUiMats[index];
        argBuffer = new ComputeBuffer(25, 4, ComputeBufferType.IndirectArguments);
        shipCount = 0;
        // Fetched once here; Update and Draw do nothing while it is null or inactive.
        uiStarmap = UIRoot.instance.uiGame.starmap;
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
            shipMats = null;
    }

    public int capacity => shipsArr?.Length ?? 0;

    public void SetCapacity(int newCap)
    {
        // Minimum 512 entries and growth only; the GPU buffer uses a 72-byte stride.
        if (newCap < 512)
            newCap = 512;
        if (shipsArr == null)
        {
            shipsArr = new ShipUIRenderingData[newCap];
            shipsBuffer = new ComputeBuffer(newCap, 72, ComputeBufferType.Default);
        }
        else
        {
            int length = shipsArr.Length;
            if (newCap <= length)
                return;
            ShipUIRenderingData[] oldArr = shipsArr;
            shipsArr = new ShipUIRenderingData[newCap];
            if (shipsBuffer != null)
                shipsBuffer.Release();
            shipsBuffer = new ComputeBuffer(newCap, 72, ComputeBufferType.Default);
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
        // With the starmap closed shipCount stays 0, so Draw also returns early.
        if (transport == null || uiStarmap == null || !uiStarmap.active)
            return;
        for (int index = 1; index < transport.stationCursor; ++index)
        {
            StationComponent station = transport.stationPool[index];
            if (station != null && station.gid == index)
            {
                int num = shipCount + station.renderShipCount;
                if (num > 0)
                {
                    for (; capacity < num; Expand2x()) { }
                    Array.Copy(station.shipUIRenderers, 0, (Array)shipsArr, shipCount, station.renderShipCount);
                    shipCount = num;
                }
            }
        }
        VectorLF3 viewTargetUpos = uiStarmap.viewTargetUPos;
        if (shipsArr != null)
        {
            // Walks the whole array, not just the first shipCount entries, converting every slot
            // with gid above 0.
            for (int index = 0; index < shipsArr.Length; ++index)
            {
                if (shipsArr[index].gid > 0)
                    shipsArr[index].rpos = (Vector3)((shipsArr[index].upos - (VectorLF3)viewTargetUpos) * 0.00025);
            }
        }
        if (shipsBuffer == null)
            return;
        // Uploading after the position pass lets the GPU see the recentred rpos values.
        shipsBuffer.SetData((System.Array)shipsArr, 0, 0, shipCount);
    }

    private ComputeBuffer argBuffer;
    private uint[] argArr = new uint[25];

    public void Draw()
    {
        if (shipCount <= 0 || uiStarmap == null || !uiStarmap.active || UIStarmap.isChangingToMilkyWay)
            return;
        for (int index = 0; index < shipMats.Length; ++index)
        {
            argArr[index * 5] = shipMesh.GetIndexCount(index);
            argArr[1 + index * 5] = (uint)shipCount;
            argArr[2 + index * 5] = shipMesh.GetIndexStart(index);
            argArr[3 + index * 5] = shipMesh.GetBaseVertex(index);
            argArr[4 + index * 5] = 0U;
        }
        argBuffer.SetData((System.Array)argArr);
        for (int index = 0; index < shipMats.Length; ++index)
        {
            shipMats[index].SetBuffer("_ShipBuffer", shipsBuffer);
            // No shadows and layer 20, unlike the world-space ship draw.
            Graphics.DrawMeshInstancedIndirect(shipMesh, index, shipMats[index], new Bounds(Vector3.zero, new Vector3(200000f, 200000f, 200000f)), argBuffer, index * 5 * 4, (MaterialPropertyBlock)null, ShadowCastingMode.Off, false, 20);
        }
        GpuAnalysis();
    }

    private void GpuAnalysis()
    {
        if (!PerformanceMonitor.GpuProfilerOn)
            return;
        int nInsts = shipCount;
        int nVerts = shipMesh.vertexCount;
        // Recorded under the same LogisticShip entry as the world-space ship renderer.
        PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.LogisticShip, nInsts, nInsts * nVerts);
    }
}
