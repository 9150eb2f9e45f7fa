/*
 * Collects the drone records of every live station on one planet into a single array each frame,
 * uploads them to a compute buffer and draws them with one indirect instanced call per drone
 * submesh. SetCapacity and Expand2x grow the CPU array and recreate the GPU buffer together.
 * Update fills and uploads, so it must run before Draw in a frame, and Destroy releases the
 * buffers and the material copies.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class LogisticDroneRenderer
{
    public PlanetTransport transport;
    private DroneData[] dronesArr;
    private ComputeBuffer dronesBuffer;
    private Material[] droneMats;
    private Mesh droneMesh;
    private int droneCount;

    public LogisticDroneRenderer(PlanetTransport _transport)
    {
        PrefabDesc prefabDesc = LDB.items.Select(5001).prefabDesc;
        transport = _transport;
        droneMesh = prefabDesc.lodMeshes[0];
        Material[] lodMaterial = prefabDesc.lodMaterials[0];
        droneMats = new Material[lodMaterial.Length];
        // Copies are made only for slots that have both a submesh and a source material; other
        // slots stay null.
        for (int index = 0; index < droneMesh.subMeshCount && index < lodMaterial.Length; ++index)
            droneMats[index] = GameObject.Instantiate<Material>(lodMaterial[index]);
        // 25 four-byte arguments hold five blocks of five, one block per submesh, matching argArr.
        argBuffer = new ComputeBuffer(25, 4, ComputeBufferType.IndirectArguments);
        droneCount = 0;
    }

    public void Destroy()
    {
        dronesArr = null;
        droneCount = 0;
        if (dronesBuffer != null)
        {
            dronesBuffer.Release();
            dronesBuffer = null;
        }
        if (argBuffer != null)
        {
            argBuffer.Release();
            argBuffer = null;
        }
        if (droneMats != null)
        {
            for (int index = 0; index < droneMats.Length; ++index)
                UnityEngine.Object.Destroy(droneMats[index]);
            droneMats = null;
        }
    }

    public int capacity => dronesArr?.Length ?? 0;

    public void SetCapacity(int newCap)
    {
        // Capacity never drops below 512 and never shrinks; a request at or under the current
        // length returns unchanged.
        if (newCap < 512)
            newCap = 512;
        if (dronesArr == null)
        {
            dronesArr = new DroneData[newCap];
            dronesBuffer = new ComputeBuffer(newCap, 56, ComputeBufferType.Default);
        }
        else
        {
            int length = dronesArr.Length;
            if (newCap <= length)
                return;
            DroneData[] oldArr = this.dronesArr;
            this.dronesArr = new DroneData[newCap];
            if (dronesBuffer != null)
                dronesBuffer.Release();
            dronesBuffer = new ComputeBuffer(newCap, 56, ComputeBufferType.Default);
            // Only the CPU array keeps old entries; the new GPU buffer holds nothing from the old
            // one until Update uploads to it.
            Array.Copy(oldArr, this.dronesArr, length);
        }
    }

    public void Expand2x()
    {
        SetCapacity(capacity * 2);
    }

    public void Update()
    {
        droneCount = 0;
        if (transport == null)
            return;
        // Pool slot 0 is skipped, and a slot counts only when its station's id equals its index.
        for (int index = 1; index < transport.stationCursor; ++index)
        {
            StationComponent station = transport.stationPool[index];
            if (station != null && station.id == index)
            {
                // This local shadows the field: it is the running total after this station, while
                // this.droneCount is the offset where the station's drones are copied.
                int droneCount = this.droneCount + station.workDroneCount;
                if (droneCount > 0)
                {
                    // Doubles until the total fits; from empty, SetCapacity(0) is raised to 512,
                    // then 1024 and so on.
                    for (; capacity < droneCount; Expand2x()) { }
                    Array.Copy(station.workDroneDatas, 0, (Array)dronesArr, this.droneCount, station.workDroneCount);
                    this.droneCount = droneCount;
                }
            }
        }
        if (dronesBuffer == null)
            return;
        dronesBuffer.SetData((System.Array)dronesArr, 0, 0, droneCount);
    }

    private ComputeBuffer argBuffer;
    private uint[] argArr = new uint[25];

    public void Draw()
    {
        if (droneCount <= 0)
            return;
        float logisticDroneSpeedModified = GameMain.history.logisticDroneSpeedModified;
        // Argument blocks are rebuilt every Draw with the current drone count for each material
        // slot.
        for (int index = 0; index < droneMats.Length; ++index)
        {
            argArr[index * 5] = droneMesh.GetIndexCount(index);
            argArr[1 + index * 5] = (uint)droneCount;
            argArr[2 + index * 5] = droneMesh.GetIndexStart(index);
            argArr[3 + index * 5] = droneMesh.GetBaseVertex(index);
            argArr[4 + index * 5] = 0U;
        }
        argBuffer.SetData((System.Array)argArr);
        for (int index = 0; index < droneMats.Length; ++index)
        {
            droneMats[index].SetBuffer("_DroneBuffer", dronesBuffer);
            if (index == 1)
                droneMats[index].SetFloat("_DroneSpeed", logisticDroneSpeedModified);
            // Only submesh 1 gets the modified drone speed; submesh 0 alone casts and receives
            // shadows, and all draws use layer 0.
            Graphics.DrawMeshInstancedIndirect(droneMesh, index, droneMats[index], new Bounds(Vector3.zero, new Vector3(10000f, 10000f, 10000f)), argBuffer, index * 5 * 4, (MaterialPropertyBlock)null, index == 0 ? ShadowCastingMode.On : ShadowCastingMode.Off, index == 0, 0);
        }
        GpuAnalysis();
    }

    private void GpuAnalysis()
    {
        if (!PerformanceMonitor.GpuProfilerOn)
            return;
        int nInsts = droneCount;
        int nVerts = droneMesh.vertexCount;
        PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.LogisticDrone, nInsts, nInsts * nVerts);
    }
}
