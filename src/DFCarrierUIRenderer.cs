/*
 * Starmap counterpart of the carrier renderer. It collects carrier UI records from the relays of
 * the star shown in the starmap, rescales their positions relative to the starmap view position,
 * uploads them, and draws them with indirect instancing per submesh on layer 20 without shadows.
 * The materials come straight from the config and are not copied, so Destroy only drops the
 * references. Update and Draw do nothing while the starmap is inactive, and Draw also skips while
 * UIStarmap.isChangingToMilkyWay is set.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class DFCarrierUIRenderer
{
    public SpaceSector spaceSector;
    private DFCarrierUIRenderingData[] carriersArr;
    int dataStride;
    private ComputeBuffer carriersBuffer;
    private Material[] carrierMats;
    private Mesh carrierMesh;
    private int carrierCount;
    private ComputeBuffer argBuffer;

	uint[] argArr = new uint[25];
    UIStarmap uiStarmap;
    public DFCarrierUIRenderer(SpaceSector _spaceSector)
    {
        // The buffer stride is taken from the record struct's marshalled size, so it follows
        // layout changes; the shader side has to match.
        dataStride = System.Runtime.InteropServices.Marshal.SizeOf<DFCarrierUIRenderingData>();
       
        this.spaceSector = _spaceSector;
        carrierMesh = Configs.combat.dfCarrierUIMesh;
        Material[] rawMats = Configs.combat.dfCarrierUIMats;
        carrierMats = new Material[rawMats.Length];
        for (int i = 0; i < carrierMesh.subMeshCount && i < rawMats.Length; i++)
        {
            // The materials are shared with the config, so the SetBuffer calls in Draw change
            // those config materials themselves.
            carrierMats[i] = rawMats[i];
        }
       
        argBuffer = new ComputeBuffer(25, 4, ComputeBufferType.IndirectArguments);
        carrierCount = 0;
        uiStarmap = UIRoot.instance.uiGame.starmap;
        // Allocates the array and buffer up front at 256 records.
        SetCapacity(256);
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
            carrierMats = null;
        }
    }

    public int capacity
    {
        get { return carriersArr != null ? carriersArr.Length : 0; }
    }

    public void SetCapacity(int newCap)
    {
        if (newCap < 128) newCap = 128;

        if (carriersArr == null)
        {
            carriersArr = new DFCarrierUIRenderingData[newCap];
            carriersBuffer = new ComputeBuffer(capacity, dataStride, ComputeBufferType.Default);
            return;
        }

        int size = carriersArr.Length;

        if (newCap <= size)
        {
            return;
        }

        DFCarrierUIRenderingData[] _carriersArr = carriersArr;
        carriersArr = new DFCarrierUIRenderingData[newCap];
        if (carriersBuffer != null)
        {
            carriersBuffer.Release();
        }
        carriersBuffer = new ComputeBuffer(capacity, dataStride, ComputeBufferType.Default);
        Array.Copy(_carriersArr, carriersArr, size);
    }

    public void Expand2x()
    {
        SetCapacity(capacity * 2);
    }

    public void Update()
    {
        carrierCount = 0;
        if (spaceSector == null) return;

        // carrierCount is already zero, so an inactive starmap draws nothing.
        if (uiStarmap == null || uiStarmap.active == false) return;

        if (uiStarmap.viewStarSystem != null)
        {
            int localStarIndex = uiStarmap.viewStarSystem.index;

            for (EnemyDFHiveSystem system = spaceSector.dfHives[localStarIndex]; system != null; system = system.nextSibling)
            {
                int cursor = system.relays.cursor;
                DFRelayComponent[] buffer = system.relays.buffer;
                for (int i = 1; i < cursor; i++)
                {
                    DFRelayComponent relay = buffer[i];
                    if (relay is null || relay.id != i) continue;
                    // Relays with no carriers are skipped before any capacity work.
                    if (relay.renderCarrierCount <= 0) continue;

                    int carrierLen = carrierCount + relay.renderCarrierCount;
                    if (carrierLen > 0)
                    {
                        // Doubles until the records fit: 250 records plus 10 more needs 260, so
                        // 256 becomes 512.
                        while (capacity < carrierLen)
                        {
                            Expand2x();
                        }
                        Array.Copy(relay.carrierUIRenderers, 0, carriersArr, carrierCount, relay.renderCarrierCount);
                        carrierCount = carrierLen;
                    }
                }

            }

            var pos = GameMain.data.starmapViewPos;
            if (carrierCount > 0)
            {
                for (int i = 0; i < carriersArr.Length; i++)
                {
                    // rpos is computed in double and then cast to Vector3: a record 40000 units
                    // from the view position ends up 10 units away. The loop covers the whole
                    // array, including slots past carrierCount, but only the first carrierCount
                    // records are uploaded.
                    carriersArr[i].rpos = (Vector3)((carriersArr[i].upos - pos) * 0.00025d);
                }
            }

            if (carriersBuffer != null)
            {
                carriersBuffer.SetData(carriersArr, 0, 0, carrierCount);
            }
        }

    }

    public void Draw()
    {
        if (carrierCount <= 0) return;
        // Stale data is kept but not drawn while the starmap is hidden or switching.
        if (uiStarmap == null || uiStarmap.active == false || UIStarmap.isChangingToMilkyWay) return;

        for (int i = 0; i < carrierMats.Length && i < carrierMesh.subMeshCount; i++)
        {
            // Same five-uint argument layout as the world carrier renderer; block i is read at
            // byte offset 20 * i.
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
            // Drawn on layer 20 with no shadow casting or receiving.
            Graphics.DrawMeshInstancedIndirect(
                carrierMesh, i, carrierMats[i],
                new Bounds(Vector3.zero, new Vector3(200000f, 200000f, 200000f)),
                argBuffer, i * 5 * 4, null, ShadowCastingMode.Off, false, 20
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
