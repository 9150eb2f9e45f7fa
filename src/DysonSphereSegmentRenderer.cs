/*
 * Draws a Dyson sphere's nodes, frames, shells and painting overlays with Unity. LoadStatic fills
 * shared tables of prototype meshes and materials, with node prototypes first and frame prototypes
 * after them. Init needs those tables and creates one Batch and one material copy per usable
 * prototype, plus the indirect-argument buffer. RebuildModels turns each live node into one
 * segment and each frame into segCount segments, grouped by prototype, and marks the batches
 * dirty. DrawModels then uploads dirty batches and instance counts, issues one indirect instanced
 * draw per non-empty batch, and draws the shells and overlay of each visible layer.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class DysonSphereSegmentRenderer
{
    /// <summary>
    /// One instance record as uploaded to the GPU; a node uses pos0 equal to pos1, and a frame
    /// piece runs from pos0 to pos1 with build progress at each end.
    /// </summary>
    public struct Segment
    {
        /// <summary>
        /// Byte stride of the GPU buffer: 4 (layer) + 4 (state) + 12 + 12 (two Vector3) + 4 + 4
        /// (progress) + 4 (Color32) = 44, so it must change with the field list.
        /// </summary>
        public const int dataLen = 44;

        public uint layer;
        public uint state;
        public Vector3 pos0;
        public Vector3 pos1;
        public float progress0;
        public float progress1;
        public Color32 color;
    }

    /// <summary>
    /// Growable list of segments for one prototype, mirrored into a ComputeBuffer; cursor is the
    /// count in use and capacity the length of both segs and buffer.
    /// </summary>
    public class Batch
    {
        public Segment[] segs;
        public ComputeBuffer buffer;
        public int cursor;
        public int capacity;
        public bool isBatchBufferDirty;

        public int AddSegment(Segment seg)
        {
            // The first add allocates 32 slots; when full, capacity doubles, so the 33rd segment
            // grows it to 64. The returned index is the segment's slot, which callers store.
            if (capacity == 0)
            {
                SetCapacity(32);
            }
            else if(capacity == cursor)
            {
                SetCapacity(capacity * 2);
            }
            int idx = cursor;
            segs[idx] = seg;
            cursor++;
            return idx;
        }

        public void ClearSegments()
        {
            // Only the count is reset; the array and GPU buffer are kept for reuse, and old
            // entries past cursor are overwritten by later adds.
            cursor = 0;
        }

        public void SetCapacity(int newCap)
        {
            // Copies the first capacity entries, so newCap must not be smaller than the current
            // capacity. The GPU buffer is replaced by an empty one of the new size, which gets
            // data only when SyncBufferData runs while the batch is dirty.
            Segment[] newSegs = new Segment[newCap];
            if (segs != null)
            {
                System.Array.Copy(segs, newSegs, capacity);
            }
            segs = newSegs;
            capacity = newCap;
            if (buffer != null)
            {
                buffer.Release();
            }
            buffer = new ComputeBuffer(capacity, Segment.dataLen, ComputeBufferType.Default);
        }

        public void SyncBufferData()
        {
            // Uploads the whole segs array, including slots past cursor; the instance count in the
            // argument buffer limits what is drawn.
            if (isBatchBufferDirty && buffer != null)
            {
                buffer.SetData(segs);
            }
            // The flag clears even when there is no buffer, so another upload needs another
            // SetBatchBufferDirty.
            isBatchBufferDirty = false;
        }

        public void SetBatchBufferDirty()
        {
            isBatchBufferDirty = true;
        }

        public void Free()
        {
            if (buffer != null)
            {
                buffer.Release();
                buffer = null;
            }
            segs = null;
            // Leaves the batch as new, so the next AddSegment allocates 32 slots again.
            cursor = capacity = 0;
        }

    }

    /// <summary>
    /// Shared by every renderer: node prototypes sit in slots 0 to nodeProtoCount-1 of protoMeshes
    /// and protoMats, frame prototypes right after, within kMaxProtoNum slots.
    /// </summary>
    public static bool staticLoaded = false;
    public static int nodeProtoCount = 0;
    public static int frameProtoCount = 0;
    public static int totalProtoCount = 0;
    public static Mesh[] protoMeshes = null;
    public static Material[] protoMats = null;
    public const int kMaxProtoNum = 64;
    public static Mesh[] paintingOverlayMeshes = null;
    public static Material paintingOverlayMat = null;
    private Material[] instMats;
    public DysonSphere dysonSphere;
    public GameData gameData;
    public StarData starData;
    public Batch[] batches;
    private ComputeBuffer argBuffer;
    private uint[] argArr;
    private Vector4[] layerRotations;
    private int _counter;

    public static void LoadStatic()
    {
        // Loads once until FreeStatic. Node assets are read as dyson-node-0, -1 and so on until
        // one is missing, fails to load or has no material; frame assets are read the same way.
        if (!staticLoaded)
        {
            protoMeshes = new Mesh[kMaxProtoNum];
            protoMats = new Material[kMaxProtoNum];
            string nodeProtoPath = "Dyson Sphere/MeshDatas/dyson-node-";
            while (true)
            {
                MeshDataAsset meshDataAsset = Resources.Load<MeshDataAsset>(nodeProtoPath + nodeProtoCount.ToString());
                if (meshDataAsset == null)
                    break;
                MeshData meshData = new MeshData();
                if (!meshData.Load(meshDataAsset) || meshDataAsset.materials == null || meshDataAsset.materials.Length == 0)
                    break;
                int id = nodeProtoCount;//将获取到的预处理数据与当前编号关联存储，存储在数据变量内
                protoMats[id] = meshDataAsset.materials[0];
                // A node material's _ProtoId is its slot index.
                protoMats[id].SetInt("_ProtoId", id);
                protoMeshes[id] = new Mesh();
                meshData.FillMesh(protoMeshes[id]);
                protoMeshes[id].name = meshDataAsset.name;
                nodeProtoCount++;//当前编号增加+1
            }
            string frameProtoPath = "Dyson Sphere/MeshDatas/dyson-frame-";
            while (true)
            {
                MeshDataAsset meshDataAsset = Resources.Load<MeshDataAsset>(frameProtoPath + frameProtoCount.ToString());
                if (meshDataAsset == null)
                    break;
                MeshData meshData = new MeshData();
                if (!meshData.Load(meshDataAsset) || meshDataAsset.materials == null || meshDataAsset.materials.Length == 0)
                    break;
                // A frame's slot is offset past the nodes; with 3 node prototypes frame 0 lands in
                // slot 3, but its _ProtoId is its own index 0.
                int id = nodeProtoCount + frameProtoCount;
                protoMats[id] = meshDataAsset.materials[0];
                protoMats[id].SetInt("_ProtoId", frameProtoCount);
                protoMeshes[id] = new Mesh();
                meshData.FillMesh(protoMeshes[id]);
                protoMeshes[id].name = meshDataAsset.name;
                frameProtoCount++;
            }
            totalProtoCount = nodeProtoCount + frameProtoCount;
            // Four overlay grids, in the order that a layer's paintingGridMode indexes in
            // DrawModels.
            MeshData[] array = new MeshData[4];
            array[0] = MeshData.LoadFromResource("Dyson Sphere/MeshDatas/dyson-grid-graticule-painting");
            array[1] = MeshData.LoadFromResource("Dyson Sphere/MeshDatas/dyson-grid-geo20");
            array[2] = MeshData.LoadFromResource("Dyson Sphere/MeshDatas/dyson-grid-geo8");
            array[3] = MeshData.LoadFromResource("Dyson Sphere/MeshDatas/dyson-grid-geo4");
            paintingOverlayMeshes = new Mesh[array.Length];
            for (int i = 0; i < paintingOverlayMeshes.Length; i++)
            {
                Mesh mesh = new Mesh();
                array[i].FillMesh(mesh);
                // The bounds are replaced by a cube of side 2,000,000 centred at the origin, which
                // Unity uses for culling instead of the vertex extent.
                mesh.bounds = new Bounds(Vector3.zero, new Vector3(2000000f, 2000000f, 2000000f));
                paintingOverlayMeshes[i] = mesh;
                array[i].Free();
            }
            staticLoaded = true;
        }
    }


    /// <summary>
    /// Resets staticLoaded and the counts, so that a later LoadStatic loads the meshes again.
    /// </summary>
    public static void FreeStatic()
    {
        staticLoaded = false;
        nodeProtoCount = 0;
        frameProtoCount = 0;
        // Destroys the meshes this class created; material slots are reassigned on the next
        // LoadStatic.
        if (protoMeshes != null)
        {
            for (int i = 0; i < protoMeshes.Length; i++)
            {
                UnityEngine.Object.Destroy(protoMeshes[i]);
                protoMeshes[i] = null;
            }
            protoMeshes = null;
        }
        if (paintingOverlayMeshes != null)
        {
            for (int i = 0; i < paintingOverlayMeshes.Length; i++)
            {
                UnityEngine.Object.Destroy(paintingOverlayMeshes[i]);
                paintingOverlayMeshes[i] = null;
            }
            paintingOverlayMeshes = null;
        }
    }

    /// <summary>
    /// Node lookups accept 0 to nodeProtoCount-1 and return null outside that range.
    /// </summary>
    public static Mesh GetNodeProtoMesh(int protoId)
    {
        if (protoId < 0)
        {
            return null;
        }
        if (protoId >= nodeProtoCount)
        {
            return null;
        }
        return protoMeshes[protoId];
    }

    public static Material GetNodeProtoMaterial(int protoId)
    {
        if (protoId < 0)
        {
            return null;
        }
        if (protoId >= nodeProtoCount)
        {
            return null;
        }
        return protoMats[protoId];
    }

    /// <summary>
    /// Frame ids are local: with 3 node prototypes, frame protoId 1 reads slot 4. Out-of-range ids
    /// give null.
    /// </summary>
    public static Mesh GetFrameProtoMesh(int protoId)
    {
        if (protoId < 0)
        {
            return null;
        }
        if (protoId >= frameProtoCount)
        {
            return null;
        }
        return protoMeshes[protoId + nodeProtoCount];
    }

    public static Material GetFrameProtoMaterial(int protoId)
    {
        if (protoId < 0)
        {
            return null;
        }
        if (protoId >= frameProtoCount)
        {
            return null;
        }
        return protoMats[protoId + nodeProtoCount];
    }

    /// <summary>
    /// Immediate single draw with the prototype mesh and shared material; ids out of range draw
    /// nothing.
    /// </summary>
    public static void DrawNodeMesh(int protoId, Vector3 pos, Quaternion rot, Vector3 scl, int layer)
    {
        if (protoId < 0)
        {
            return;
        }
        if (protoId >= nodeProtoCount)
        {
            return;
        }
        Mesh mesh = protoMeshes[protoId];
        Material material = protoMats[protoId];
        Graphics.DrawMesh(mesh, Matrix4x4.TRS(pos, rot, scl), material, layer);
    }

    public static void DrawFrameMesh(int protoId, Vector3 pos, Quaternion rot, Vector3 scl, int layer)
    {
        if (protoId < 0)
        {
            return;
        }
        if (protoId >= frameProtoCount)
        {
            return;
        }
        Mesh mesh = protoMeshes[protoId + nodeProtoCount];
        Material material = protoMats[protoId + nodeProtoCount];
        Graphics.DrawMesh(mesh, Matrix4x4.TRS(pos, rot, scl), material, layer);
    }

    /// <summary>
    /// Only caches references; LoadStatic and Init must run before RebuildModels or DrawModels.
    /// </summary>
    public DysonSphereSegmentRenderer(DysonSphere _dysonSphere)
    {
        dysonSphere = _dysonSphere;
        gameData = dysonSphere.gameData;
        starData = dysonSphere.starData;
    }

    public void Init()
    {
        // One potential batch per static slot, but a Batch and a material copy exist only where
        // both mesh and material were loaded; other slots stay null, and the loops check for that.
        batches = new Batch[protoMeshes.Length];
        // Five uints per slot in the layout DrawMeshInstancedIndirect reads: index count, instance
        // count (filled in DrawModels), index start, base vertex and start instance.
        argArr = new uint[5 * batches.Length];
        instMats = new Material[protoMats.Length];
        // Indexed by layer id 1 to 10; slot 0 is not used.
        layerRotations = new Vector4[11];
        for (int i = 0; i < batches.Length; i++)
        {
            if (protoMeshes[i] != null && protoMats[i] != null)
            {
                // Per-renderer copies, so setting _InstBuffer and the per-sphere vectors leaves
                // the shared prototype material untouched.
                instMats[i] = UnityEngine.Object.Instantiate(protoMats[i]);
                batches[i] = new Batch();
                argArr[i * 5 + 0] = protoMeshes[i].GetIndexCount(0);
                argArr[i * 5 + 1] = 0;
                argArr[i * 5 + 2] = protoMeshes[i].GetIndexStart(0);
                argArr[i * 5 + 3] = protoMeshes[i].GetBaseVertex(0);
                argArr[i * 5 + 4] = 0;
            }
        }
        argBuffer = new ComputeBuffer(argArr.Length, 4, ComputeBufferType.IndirectArguments);
        Shader.SetGlobalFloat("_Global_VMapEnabled", (gameData != null) ? 1f : 0f);
        _counter = 0;
    }

    public void Free()
    {
        if (batches != null)
        {
            for (int i = 0; i < batches.Length; i++)
            {
                if (batches[i] != null)
                {
                    batches[i].Free();
                    batches[i] = null;
                    // instMats exist for exactly the slots that have batches, so they are
                    // destroyed together.
                    UnityEngine.Object.Destroy(instMats[i]);
                    instMats[i] = null;
                }
            }
        }
        batches = null;
        argArr = null;
        instMats = null;
        layerRotations = null;
        if (argBuffer != null)
        {
            argBuffer.Release();
            argBuffer = null;
        }
        _counter = 0;
    }

    /// <summary>
    /// Packs protoId from bit 26, layerId from bit 16 and the node id in the low 16 bits; protoId
    /// 2, layer 3, id 5 gives 0x08030005.
    /// </summary>
    private uint _get_key(DysonNode node)
    {
        int num = node.protoId;
        uint num2 = (uint)node.layerId;
        uint num3 = (uint)node.id;
        return (uint)(num << 26) | (num2 << 16) | num3;
    }

    /// <summary>
    /// Packs protoId from bit 29, layerId from bit 26, segId from bit 16 and the frame id in the
    /// low bits; protoId 1, layer 2, segment 3, id 4 gives 0x28030004.
    /// </summary>
    private uint _get_key(DysonFrame frame, int segId)
    {
        int num = frame.protoId;
        uint num2 = (uint)frame.layerId;
        uint num3 = (uint)segId;
        uint num4 = (uint)frame.id;
        return (uint)(num << 29) | (num2 << 26) | (num3 << 16) | num4;
    }

    public void RebuildModels()
    {
        // Clearing keeps each batch's storage, so a rebuild of a similar scene does not
        // reallocate.
        for (int i = 0; i < totalProtoCount; i++)
        {
            if (batches[i] != null)
            {
                batches[i].ClearSegments();
            }
        }
        // Layers are looked up by id 1 to 10; pool slot 0 is skipped, and a slot is used only when
        // it holds an object whose id equals the slot index.
        for (uint i = 1U; i <= 10U; i += 1U)
        {
            DysonSphereLayer dysonSphereLayer = dysonSphere.layersIdBased[(int)i];
            if (dysonSphereLayer != null)
            {
                for (int j = 1; j < dysonSphereLayer.nodeCursor; j++)
                {
                    DysonNode dysonNode = dysonSphereLayer.nodePool[j];
                    if (dysonNode != null && dysonNode.id == j)
                    {
                        Segment segment = new Segment
                        {
                            pos0 = dysonNode.pos,
                            pos1 = dysonNode.pos,
                            progress0 = (float)dysonNode.sp / (float)dysonNode.spMax,
                            progress1 = (float)dysonNode.sp / (float)dysonNode.spMax,
                            layer = i,
                            color = dysonNode.color
                        };
                        // modelIdx is the batch index plus one, so 0 can mean no model; a node
                        // whose protoId has no batch keeps its previous modelIdx.
                        uint num = (uint)dysonNode.protoId;
                        if (num < totalProtoCount && batches[num] != null)
                        {
                            int num2 = batches[num].AddSegment(segment);
                            dysonNode.modelIdx = num2 + 1;
                        }
                    }
                }
                for (int k = 1; k < dysonSphereLayer.frameCursor; k++)
                {
                    DysonFrame dysonFrame = dysonSphereLayer.framePool[k];
                    if (dysonFrame != null && dysonFrame.id == k)
                    {
                        Vector3 pos = dysonFrame.nodeA.pos;
                        Vector3 pos2 = dysonFrame.nodeB.pos;
                        int segCount = dysonFrame.segCount;
                        // pos3 carries the end of the previous piece, so pieces join end to end
                        // from nodeA to nodeB along an Elerp or Slerp arc.
                        Vector3 pos3 = pos;
                        for (int l = 0; l < segCount; l++)
                        {
                            // num3 is the end fraction of piece l: with segCount 4, pieces end at
                            // 0.25, 0.5, 0.75 and 1.
                            float num3 = (float)(l + 1) / (float)segCount;
                            // Progress fills from both ends, spA/10 counting whole pieces from
                            // nodeA and spB/10 from nodeB. With segCount 4 and spA 25, progress0
                            // is 1, 1, 0.5, 0 for pieces 0 to 3; with spB 10, progress1 is 0, 0,
                            // 0, 1.
                            Segment segment2 = new Segment
                            {
                                pos0 = pos3,
                                pos1 = (dysonFrame.euler ? Maths.Elerp(pos, pos2, num3) : Vector3.Slerp(pos, pos2, num3)),
                                progress0 = Mathf.Clamp01(dysonFrame.spA / 10f - (float)l),
                                progress1 = Mathf.Clamp01(dysonFrame.spB / 10f - (float)(segCount - l - 1)),
                                layer = i,
                                color = dysonFrame.color
                            };
                            pos3 = segment2.pos1;
                            uint num4 = (uint)dysonFrame.protoId;
                            int num5 = 0;
                            if (num4 < totalProtoCount && batches[num4] != null)
                            {
                                num5 = batches[num4].AddSegment(segment2);
                            }
                            // The frame records only its first piece; its pieces are added one
                            // after another to the same batch, so modelIdx and modelCount span
                            // them.
                            if (l == 0)
                            {
                                dysonFrame.modelIdx = num5 + 1;
                            }
                        }
                        dysonFrame.modelCount = segCount;
                    }
                }
            }
        }
        for (int i = 0; i < totalProtoCount; i++)
        {
            if (batches[i] != null)
            {
                // Every live batch is re-uploaded on the next draw.
                batches[i].SetBatchBufferDirty();
            }
        }

        // Restarts the round-robin of static shell updates in DrawModels.
        _counter = 0;
    }

    public void DrawModels(ERenderPlace place, int editorMask, int gameMask)
    {
        Vector3 vector = Vector3.zero;
        Vector4 localRotVector = new Vector4(0f, 0f, 0f, 1f);
        Vector3 starmapOffset = Vector3.zero;
        if (starData != null && gameData != null)
        {
            PlanetData localPlanet = gameData.localPlanet;
            Player mainPlayer = gameData.mainPlayer;
            if (localPlanet != null)
            {
                // Sun position relative to the viewer: on a planet, star minus planet position
                // turned into the planet's frame by the inverse of its runtime rotation; otherwise
                // star minus player position.
                vector = (Vector3)Maths.QInvRotateLF(localPlanet.runtimeRotation, starData.uPosition - localPlanet.uPosition);
            }
            else
            {
                vector = (Vector3)(starData.uPosition - mainPlayer.uPosition);
            }
            if (DysonSphere.renderPlace == ERenderPlace.Starmap)
            {
                // Scales the star's offset from the starmap view target by 0.00025, so 40,000
                // units become 10.
                starmapOffset = (Vector3)((starData.uPosition - UIStarmap.viewTargetStatic) * 0.00025);
            }
            if (localPlanet != null)
            {
                localRotVector = new Vector4(localPlanet.runtimeRotation.x, localPlanet.runtimeRotation.y, localPlanet.runtimeRotation.z, localPlanet.runtimeRotation.w);
            }
        }
        for (uint i = 1U; i <= 10U; i += 1U)
        {
            DysonSphereLayer dysonSphereLayer = dysonSphere.layersIdBased[(int)i];
            if (dysonSphereLayer != null)
            {
                // Copies each layer's rotation on every call; missing layers get the identity
                // quaternion.
                layerRotations[(int)i].x = dysonSphereLayer.currentRotation.x;
                layerRotations[(int)i].y = dysonSphereLayer.currentRotation.y;
                layerRotations[(int)i].z = dysonSphereLayer.currentRotation.z;
                layerRotations[(int)i].w = dysonSphereLayer.currentRotation.w;
            }
            else
            {
                layerRotations[(int)i].x = 0f;
                layerRotations[(int)i].y = 0f;
                layerRotations[(int)i].z = 0f;
                layerRotations[(int)i].w = 1f;
            }
        }
        bool flag = true;
        // flag gates only the instanced node and frame draws, and materials are still updated when
        // it is false. Starmap and Global need a non-zero game mask, Dysonmap a non-zero editor
        // mask, and other places always draw.
        if (place == ERenderPlace.Starmap || place == ERenderPlace.Global)
        {
            flag = (gameMask != 0);
        }
        else if (place == ERenderPlace.Dysonmap)
        {
            flag = (editorMask != 0);
        }
        Camera main = GameCamera.main;
        // num is the Unity layer for every draw here, chosen from the static
        // DysonSphere.renderPlace rather than the place argument: 16 by default, 20 on the
        // starmap, 21 in the Dyson editor.
        int num = 16;
        if (DysonSphere.renderPlace == ERenderPlace.Starmap)
        {
            Camera screenCamera = UIRoot.instance.uiGame.starmap.screenCamera;
            num = 20;
        }
        else if (DysonSphere.renderPlace == ERenderPlace.Dysonmap)
        {
            Camera screenCamera = UIRoot.instance.uiGame.dysonEditor.screenCamera;
            num = 21;
        }
        for (int i = 0; i < totalProtoCount; i++)
        {
            if (batches[i] != null)
            {
                // The instance count is the batch's cursor; the whole argument array is uploaded
                // with one SetData.
                argArr[i * 5 + 1] = (uint)batches[i].cursor;
            }
        }
        argBuffer.SetData(argArr);
        for (int i = 0; i < totalProtoCount; i++)
        {
            if (batches[i] != null && batches[i].cursor > 0)
            {
                batches[i].SyncBufferData();
                instMats[i].SetBuffer("_InstBuffer", batches[i].buffer);
                instMats[i].SetVectorArray("_LayerRotations", layerRotations);
                instMats[i].SetVector("_SunPosition", vector);
                instMats[i].SetVector("_SunPosition_Map", starmapOffset);
                instMats[i].SetVector("_LocalRot", localRotVector);
                instMats[i].SetColor("_SunColor", dysonSphere.sunColor);
                instMats[i].SetColor("_DysonEmission", dysonSphere.emissionColor);
                if (flag)
                {
                    // The argument offset is in bytes, five 4-byte uints per slot, so batch 3
                    // reads from byte 60. Every batch uses the same 300,000-unit bounds cube at
                    // the origin.
                    Graphics.DrawMeshInstancedIndirect(protoMeshes[i], 0, instMats[i], new Bounds(Vector3.zero, new Vector3(300000f, 300000f, 300000f)), argBuffer, i * 5 * 4, null, ShadowCastingMode.Off, false, num);
                    if (PerformanceMonitor.GpuProfilerOn)
                    {
                        int cursor = batches[i].cursor;
                        int vertexCount = protoMeshes[i].vertexCount;
                        // Slots below nodeProtoCount are recorded as node work, the rest as frame
                        // work.
                        PerformanceMonitor.RecordGpuWork((i < nodeProtoCount) ? EGpuWorkEntry.DsNode : EGpuWorkEntry.DsFrame, cursor, cursor * vertexCount);
                    }
                }
            }
        }
        // Set as globals as well, so any shader can read the same sun position and starmap offset.
        Shader.SetGlobalVector("_Global_DS_SunPosition", vector);
        Shader.SetGlobalVector("_Global_DS_SunPosition_Map", starmapOffset);
        for (uint i = 1U; i <= 10U; i += 1U)
        {
            DysonSphereLayer dysonSphereLayer = dysonSphere.layersIdBased[(int)i];
            if (dysonSphereLayer != null)
            {
                bool flag2 = true;
                // Bit i of the mask shows layer i, so layer 3 tests 8. Unity layers 16 and 20 use
                // the game mask, 21 the editor mask.
                int num2 = 1 << (int)i;
                if (num == 16 || num == 20)
                {
                    flag2 = ((gameMask & num2) > 0);
                }
                else
                {
                    flag2 = ((editorMask & num2) > 0);
                }
                if (flag2)
                {
                    // Once in every 10 calls, one shell in turn has its static material variables
                    // refreshed: at _counter 50 with shellCursor 4, shell 1 is picked. Otherwise
                    // num3 is 0, which no shell matches because the loop starts at 1.
                    int num3 = (_counter % 10 == 0) ? (_counter / 10 % dysonSphereLayer.shellCursor) : 0;
                    for (int j = 1; j < dysonSphereLayer.shellCursor; j++)
                    {
                        DysonShell dysonShell = dysonSphereLayer.shellPool[j];
                        if (dysonShell != null && dysonShell.id == j)
                        {
                            if (j == num3)
                            {
                                dysonShell.SetMaterialStaticVars();
                            }
                            dysonShell.SetMaterialDynamicVars();
                            if (DysonSphere.renderPlace == ERenderPlace.Global)
                            {
                                // In Global view the shell sits at the sun vector; the quaternion
                                // with negated w is the same rotation as the conjugate of the
                                // planet rotation, undoing the planet's spin before the layer's
                                // own rotation is applied.
                                Graphics.DrawMesh(dysonShell.mesh, Matrix4x4.TRS(vector, new Quaternion(localRotVector.x, localRotVector.y, localRotVector.z, -localRotVector.w) * dysonSphereLayer.currentRotation, Vector3.one), dysonShell.material, num, null, 0, null, false, false);
                            }
                            else
                            {
                                // Other views place the shell at the starmap offset and apply the
                                // layer rotation only.
                                Graphics.DrawMesh(dysonShell.mesh, Matrix4x4.TRS(starmapOffset, dysonSphereLayer.currentRotation, Vector3.one), dysonShell.material, num, null, 0, null, false, false);
                            }
                            if (PerformanceMonitor.GpuProfilerOn)
                            {
                                PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.DysonShell, 1, dysonShell.mesh.vertexCount);
                            }
                        }
                    }
                    // Render queue 3000 while the player warps, 2979 otherwise.
                    dysonSphereLayer.paintingOverlayMat.renderQueue = (GameMain.mainPlayer.warping ? 3000 : 2979);
                    if (DysonSphere.renderPlace == ERenderPlace.Global)
                    {
                        // paintingGridMode picks one of the four overlay meshes built in
                        // LoadStatic.
                        Graphics.DrawMesh(paintingOverlayMeshes[dysonSphereLayer.paintingGridMode], Matrix4x4.TRS(vector, new Quaternion(localRotVector.x, localRotVector.y, localRotVector.z, -localRotVector.w) * dysonSphereLayer.currentRotation, Vector3.one), dysonSphereLayer.paintingOverlayMat, num, null, 0, null, false, false);
                    }
                    else
                    {
                        Graphics.DrawMesh(paintingOverlayMeshes[dysonSphereLayer.paintingGridMode], Matrix4x4.TRS(starmapOffset, dysonSphereLayer.currentRotation, Vector3.one), dysonSphereLayer.paintingOverlayMat, num, null, 0, null, false, false);
                    }
                }
            }
        }
        // Advances the counter that drives the shell round-robin above.
        _counter++;
    }

}
