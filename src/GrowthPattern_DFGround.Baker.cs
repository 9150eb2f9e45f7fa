/*
 * Turns a list of hex-grid node configurations into a baked layout and previews how that layout
 * grows. Configurations are read and written with BinaryReader and BinaryWriter, and PairOutputs
 * resolves each output offset to the index of the node it lands on. Bake reads those indices and
 * converts the configurations into world-space nodes, rail connections and one flat builders
 * array: slot 0 is an empty builder, slots 1 to nodeLen are the nodes, and the remaining slots are
 * the connections. BakePreview then walks a builders array tick by tick from builder 1, feeding
 * matter to neighbours until they complete, using static scratch buffers that every call reuses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

/// <summary>
/// Serializable growth pattern whose authored data is nodeConfigs plus hexGridSize; nodes, conns
/// and builders are derived by Bake and dropped by ClearBakedInfos or Free.
/// </summary>
[Serializable]
public class GrowthPattern_DFGround : GrowthPattern
{
    /// <summary>
    /// Proto id that Bake gives every connection it creates; Builder.isConn tests for it, and only
    /// such builders carry a length in the binary form.
    /// </summary>
    public const int kRailPID = 8127;
    /// <summary>
    /// isTurret is true for this id or kGTower2PID.
    /// </summary>
    public const int kGTower1PID = 8124;
    public const int kGTower2PID = 8125;

    /// <summary>
    /// Authored description of one node: a four-component hex coordinate, facing, speeds, rank data
    /// and parallel per-output arrays. The output arrays are indexed together, so outputsSize,
    /// outputsMatterSpeed and outputsIndex must be at least as long as outputsVector when exported
    /// or baked.
    /// </summary>
    [Serializable]
    public class NodeConfig
    {
        public int protoId;
        /// <summary>
        /// Hex2Cartesian uses x, y and z for the planar position and w for height.
        /// </summary>
        public Vector4 hexCoord;
        public float yaw;
        public int matterSpeed;
        public float rank;
        /// <summary>
        /// Bake seeds the rank-shuffle generator with seed plus this value, so nodes sharing a
        /// group draw the same sequence of rolls.
        /// </summary>
        public int rankGroup;
        /// <summary>
        /// Indices into nodeConfigs whose rank may be swapped with this node's; negative entries
        /// are skipped.
        /// </summary>
        public int[] rankShufflesIndex;
        /// <summary>
        /// Hex offsets from hexCoord to each output's target; PairOutputs adds them to hexCoord to
        /// find the target node.
        /// </summary>
        public Vector4[] outputsVector;
        public float[] outputsSize;
        public int[] outputsMatterSpeed;
        /// <summary>
        /// Index of the node each output reaches, or -1 if PairOutputs found none; Bake makes it
        /// nodeB of the baked connection.
        /// </summary>
        public int[] outputsIndex;

        /// <summary>
        /// Reads the layout written by Export, in the same field order. The leading version is read
        /// and ignored, matterSpeed and each output speed are stored as 16-bit values, and every
        /// array is allocated from the count in the stream.
        /// </summary>
        public void Import(BinaryReader r)
        {
            int _version = r.ReadInt32();

            protoId = r.ReadInt32();
            hexCoord.x = r.ReadSingle();
            hexCoord.y = r.ReadSingle();
            hexCoord.z = r.ReadSingle();
            hexCoord.w = r.ReadSingle();
            yaw = r.ReadSingle();
            matterSpeed = r.ReadInt16();
            rank = r.ReadSingle();
            rankGroup = r.ReadInt32();
            
            int rankShufflesIndexCount = r.ReadInt32();
            rankShufflesIndex = new int[rankShufflesIndexCount];
            for (int j = 0; j < rankShufflesIndexCount; j++)
            {
                rankShufflesIndex[j] = r.ReadInt32();
            }

            // One count covers all four output arrays, which are filled together per output.
            int outputsVectorCount = r.ReadInt32();
            outputsVector = new Vector4[outputsVectorCount];
            outputsSize = new float[outputsVectorCount];
            outputsMatterSpeed = new int[outputsVectorCount];
            outputsIndex = new int[outputsVectorCount];
            for (int j = 0; j < outputsVectorCount; j++)
            {
                outputsVector[j].x = r.ReadSingle();
                outputsVector[j].y = r.ReadSingle();
                outputsVector[j].z = r.ReadSingle();
                outputsVector[j].w = r.ReadSingle();
                outputsSize[j] = r.ReadSingle();
                outputsMatterSpeed[j] = r.ReadInt16();
                outputsIndex[j] = r.ReadInt32();
            }
        }

        /// <summary>
        /// Writes version 0, then the fields in Import's order. matterSpeed and the output speeds
        /// are cast to short, so values outside -32768..32767 do not round-trip. Every array must
        /// be non-null, so this cannot run after Free.
        /// </summary>
        public void Export(BinaryWriter w)
        {
            int _version = 0;
            w.Write(_version);

            w.Write(protoId);
            w.Write(hexCoord.x);
            w.Write(hexCoord.y);
            w.Write(hexCoord.z);
            w.Write(hexCoord.w);
            w.Write(yaw);
            w.Write((short)matterSpeed);
            w.Write((float)rank);
            w.Write(rankGroup);
            
            w.Write(rankShufflesIndex.Length);
            for (int j = 0; j < rankShufflesIndex.Length; j++)
            {
                w.Write(rankShufflesIndex[j]);
            }

            w.Write(outputsVector.Length);
            for (int j = 0; j < outputsVector.Length; j++)
            {
                w.Write(outputsVector[j].x);
                w.Write(outputsVector[j].y);
                w.Write(outputsVector[j].z);
                w.Write(outputsVector[j].w);
                w.Write(outputsSize[j]);
                w.Write((short)outputsMatterSpeed[j]);
                w.Write(outputsIndex[j]);
            }
        }

        /// <summary>
        /// Drops only the array references; scalar fields keep their values.
        /// </summary>
        public void Free()
        {
            rankShufflesIndex = null;
            outputsVector = null;
            outputsSize = null;
            outputsMatterSpeed = null;
            outputsIndex = null;
        }
    }

    /// <summary>
    /// Baked node in world space. connections holds indices into conns for the connections this
    /// node starts, and rank is the rounded and possibly shuffled config rank.
    /// </summary>
    [Serializable]
    public struct Node
    {
        public int protoId;
        public Vector3 pos;
        public Quaternion rot;
        public int matterSpeed;
        public int rank;
        public int[] connections;
        public int instId;

        public override string ToString()
        {
            return string.Format("Node {0:0.0%}", protoId);
        }

        /// <summary>
        /// Reads Export's compact form: a skipped byte, a 16-bit proto id, instId, position,
        /// rotation, a 16-bit speed, then a byte each for rank, the connection count and every
        /// connection index. To round-trip, rank, the count and the indices must stay within
        /// 0..255, and protoId must fit in a short.
        /// </summary>
        public void Import(BinaryReader r)
        {
            // Marker byte; Export always writes 0, and it is not checked.
            r.ReadByte();
            protoId = r.ReadInt16();
            instId = r.ReadInt32();
            pos.x = r.ReadSingle();
            pos.y = r.ReadSingle();
            pos.z = r.ReadSingle();
            rot.x = r.ReadSingle();
            rot.y = r.ReadSingle();
            rot.z = r.ReadSingle();
            rot.w = r.ReadSingle();
            matterSpeed = r.ReadInt16();
            rank = r.ReadByte();
            int connCount = r.ReadByte();
            connections = new int[connCount];
            for (int i = 0; i < connCount; i++)
            {
                connections[i] = r.ReadByte();
            }
        }

        public void Export(BinaryWriter w)
        {
            w.Write((byte)0);
            w.Write((short)protoId);
            w.Write((int)instId);
            w.Write((float)pos.x);
            w.Write((float)pos.y);
            w.Write((float)pos.z);
            w.Write((float)rot.x);
            w.Write((float)rot.y);
            w.Write((float)rot.z);
            w.Write((float)rot.w);
            w.Write((short)matterSpeed);
            w.Write((byte)rank);
            w.Write((byte)connections.Length);
            for (int i = 0; i < connections.Length; i++)
            {
                w.Write((byte)connections[i]);
            }
        }
    }

    /// <summary>
    /// Baked link from node nodeA to node nodeB, both indices into nodes; Bake sets protoId to
    /// kRailPID.
    /// </summary>
    [Serializable]
    public struct Connection
    {
        public int nodeA;
        public int nodeB;
        public int protoId;
        public int matterSpeed;
        public int instId;

        public override string ToString()
        {
            return string.Format("Conn {0:0.0%}", protoId);
        }

        /// <summary>
        /// Same leading byte and id layout as Node. nodeA and nodeB are single bytes, so this form
        /// can only reference nodes 0..255.
        /// </summary>
        public void Import(BinaryReader r)
        {
            r.ReadByte();
            protoId = r.ReadInt16();
            instId = r.ReadInt32();
            nodeA = r.ReadByte();
            nodeB = r.ReadByte();
            matterSpeed = r.ReadInt16();
        }

        public void Export(BinaryWriter w)
        {
            w.Write((byte)0);
            w.Write((short)protoId);
            w.Write((int)instId);
            w.Write((byte)nodeA);
            w.Write((byte)nodeB);
            w.Write((short)matterSpeed);
        }
    }

    /// <summary>
    /// One entry in the flat builders array used by Bake and BakePreview. connections holds builder
    /// indices: a node builder lists its incoming connection builders and then its outgoing ones,
    /// and a connection builder lists its nodeA and nodeB builders. matterProvided and workTicks
    /// are progress values written by BakePreview and are not serialized.
    /// </summary>
    [Serializable]
    public struct Builder
    {
        public int protoId;
        public Vector3 pos;
        public Quaternion rot;
        public float length;
        public int[] connections;
        public int rank;
        public int truckSegOffset;
        public int matterProvided;
        public int matterNeeded;
        public int matterSpeed;
        public int workTicks;
        public int instId;
        public int instBuilderId;

        public bool isConn
        {
            get { return protoId == kRailPID; }
        }

        public bool isTurret
        {
            get { return protoId == kGTower1PID || protoId == kGTower2PID; }
        }

        /// <summary>
        /// Length rounded to a whole unit and divided by 10, or 1 when length is 0. Example: length
        /// 23.4 rounds to 23 and gives 2.3; Bake multiplies by 10 again to get a matterNeeded of
        /// 23.
        /// </summary>
        public float lengthFactor
        {
            get
            {
                if (length != 0)
                    return Mathf.Round(length / 1f) / 10f;

                return 1f;
            }
        }

        /// <summary>
        /// Reads Export's layout. instBuilderId is present only when instId is positive, and length
        /// only for rail builders; for any other builder, length keeps its previous value.
        /// matterProvided is not stored, so it is reset to 0. The connection count and entries are
        /// 16-bit, and rank is one byte. protoId is read before length because isConn depends on
        /// it.
        /// </summary>
        public void Import(BinaryReader r)
        {
            r.ReadByte();
            protoId = r.ReadInt16();
            // Must match IOHelper.WriteFlexibleInt in Export; the value read here decides whether
            // an instBuilderId follows.
            instId = IOHelper.ReadFlexibleInt(r);
            if (instId > 0)
            {
                instBuilderId = r.ReadInt16();
            }
            else
            {
                instBuilderId = 0;
            }
            pos.x = r.ReadSingle();
            pos.y = r.ReadSingle();
            pos.z = r.ReadSingle();
            rot.x = r.ReadSingle();
            rot.y = r.ReadSingle();
            rot.z = r.ReadSingle();
            rot.w = r.ReadSingle();
            if (isConn)
            {
                length = r.ReadSingle();
            }
            matterProvided = 0;
            matterNeeded = r.ReadInt32();
            matterSpeed = r.ReadInt16();
            int connCount = r.ReadInt16();
            connections = new int[connCount];
            for (int i = 0; i < connCount; i++)
            {
                connections[i] = r.ReadInt16();
            }
            rank = r.ReadByte();
        }

        /// <summary>
        /// Writes the fields in Import's order under the same conditions. A builder round-trips
        /// only if its rank fits in a byte; for example, a node rank of 26 gives a connection
        /// builder rank of 257, which does not.
        /// </summary>
        public void Export(BinaryWriter w)
        {
            w.Write((byte)0);
            w.Write((short)protoId);
            IOHelper.WriteFlexibleInt(w, instId);
            if (instId > 0)
            {
                w.Write((short)instBuilderId);
            }
            w.Write((float)pos.x);
            w.Write((float)pos.y);
            w.Write((float)pos.z);
            w.Write((float)rot.x);
            w.Write((float)rot.y);
            w.Write((float)rot.z);
            w.Write((float)rot.w);
            if (isConn)
            {
                w.Write(length);
            }
            w.Write(matterNeeded);
            w.Write((short)matterSpeed);
            w.Write((short)connections.Length);
            for (int i = 0; i < connections.Length; i++)
            {
                w.Write((short)connections[i]);
            }
            w.Write((byte)rank);
        }
    }

    /// <summary>
    /// Authored input. Import appends to it and Bake reads it in order, so its indices are the node
    /// indices used everywhere else.
    /// </summary>
    public List<NodeConfig> nodeConfigs;

    /// <summary>
    /// World units per hex unit, passed to Hex2Cartesian; Import overwrites it from the stream.
    /// </summary>
    public double hexGridSize = 7;
    public float growthRandomness = 0.25f;
    public int growthSeed;

    /// <summary>
    /// Outputs of Bake; null until Bake runs and again after ClearBakedInfos or Free.
    /// </summary>
    public Node[] nodes;
    public Connection[] conns;
    public Builder[] builders;

    /// <summary>
    /// Scratch state for BakePreview, shared by every instance and call; each array is reallocated
    /// only when the builder count changes and is cleared at the start of each run.
    /// </summary>
    private static List<int> _tmp_idx;
    private static HashSet<int> _tmp_idx_hash;
    private static int[] _tmp_cursor;
    private static int[] _tmp_chance;
    private static int[] _tmp_cdtime;

    public GrowthPattern_DFGround()
    {
        nodeConfigs = new List<NodeConfig>();
        hexGridSize = 7;
        nodes = null;
        conns = null;
        builders = null;
    }

    /// <summary>
    /// Maps a hex coordinate to a planar offset in x and z plus a height in y, all scaled by grid;
    /// 0.8660254 is the sine of 60 degrees. Example with grid 7: (1,0,0,0) gives (6.06, 0, -3.5),
    /// and (0,0,1,0) gives (0, 0, 7).
    /// </summary>
    private VectorLF3 Hex2Cartesian(double x, double y, double z, double w, double grid)
    {
        return new VectorLF3(
            (x - y) * 0.8660254f * grid,
            w * grid,
            (2.0 * z - y - x) * 0.5 * grid);
    }

    /// <summary>
    /// Fills each config's outputsIndex by adding each output offset to hexCoord and taking the
    /// first config within about 0.03 units of that point (squared distance under 0.001), searching
    /// all configs linearly for each output. Unmatched outputs stay -1 and are logged; an output
    /// that lands on its own node is logged but kept. Bake uses these indices as connection
    /// targets.
    /// </summary>
    public void PairOutputs()
    {
        for (int i = 0; i < nodeConfigs.Count; i++)
        {
            NodeConfig curConf = nodeConfigs[i];
            int outCount = curConf.outputsVector.Length;
            // Only outputsIndex is resized; the other per-output arrays are assumed to already
            // match outputsVector.
            if (curConf.outputsIndex == null || curConf.outputsIndex.Length != outCount)
            {
                curConf.outputsIndex = new int[outCount];
            }
            for (int k = 0; k < outCount; k++)
            {
                curConf.outputsIndex[k] = -1;
                Vector4 targetCoord = curConf.hexCoord + curConf.outputsVector[k];
                for (int m = 0; m < nodeConfigs.Count; m++)
                {
                    if ((nodeConfigs[m].hexCoord - targetCoord).sqrMagnitude < 1e-3f)
                    {
                        curConf.outputsIndex[k] = m;
                        break;
                    }
                }
                if (curConf.outputsIndex[k] < 0)
                {
                    Debug.LogError(string.Format(
                        "错误: 节点 [{0},{1}] 无法找到目标节点 !", i, k));
                }
                else if (curConf.outputsIndex[k] == i)
                {
                    Debug.LogError(string.Format(
                        "错误: 节点 [{0},{1}] 连接了自己 !", i, k));
                }
            }
        }
    }

    /// <summary>
    /// Builds nodes, conns and builders from nodeConfigs. The length of cPos is the sphere radius,
    /// its direction is where local up is turned to, and cYaw spins the layout about that up. The
    /// same seed yields the same rank shuffle and rank offsets. Every config's outputsIndex must be
    /// valid, either imported or set by PairOutputs.
    /// </summary>
    public void Bake(int seed, Vector3 cPos, float cYaw)
    {
        HighStopwatch hsw = new HighStopwatch();
        hsw.Begin();

        float buildRange = cPos.magnitude;
        // Yaws by cYaw about local Y first, then maps local +Y onto the cPos direction.
        Quaternion cRot = Quaternion.FromToRotation(Vector3.up, cPos) * Quaternion.Euler(0, cYaw, 0);

        int nodeLen = nodeConfigs.Count;
        // The first pass counts all outputs so conns can be sized; rawConn is then reset and
        // reused as the write cursor.
        int rawConn = 0;
        for (int k = 0; k < nodeLen; k++)
        {
            NodeConfig curNode = nodeConfigs[k];
            rawConn += curNode.outputsVector.Length;
        }

        // generate node
        int startI = 1;
        // Builder layout: slot 0 is empty, nodes occupy 1..nodeLen, and connections follow.
        // Example: 3 nodes with 4 outputs give startConn 4, startBuilder 8 and eight builders.
        int startConn = 1 + nodeLen;
        int startBuilder = 1 + nodeLen + rawConn;

        nodes = new Node[nodeLen];
        conns = new Connection[rawConn];
        builders = new Builder[startBuilder];
        rawConn = 0;
        for (int i = 0; i < nodes.Length; i++)
        {
            NodeConfig curConf = nodeConfigs[i];
            nodes[i].protoId = curConf.protoId;
            nodes[i].pos = Hex2Cartesian(curConf.hexCoord.x, curConf.hexCoord.y, curConf.hexCoord.z, curConf.hexCoord.w, hexGridSize);
            // The planar offset is lifted to height buildRange and normalised to give the surface
            // normal, then placed along that normal at buildRange plus the config height, which
            // wraps the grid onto a sphere of radius buildRange.
            double overHeight = nodes[i].pos.y;
            nodes[i].pos.y = 0;
            nodes[i].pos.y += buildRange;
            VectorLF3 nodeUp = nodes[i].pos.normalized;
            // The look direction is the cross product of world X and the surface normal, which
            // keeps nodes facing consistently before the config yaw is added.
            VectorLF3 fwd = VectorLF3.Cross(new VectorLF3(1, 0, 0), nodeUp);
            VectorLF3 rgt = fwd.normalized;
            nodes[i].rot = Quaternion.LookRotation(rgt, nodeUp) * Quaternion.Euler(0, curConf.yaw, 0);
            nodes[i].pos = nodeUp * (nodes[i].pos.y + overHeight);
            // Applying cRot last moves the whole layout from around +Y to around cPos.
            nodes[i].pos = cRot * nodes[i].pos;
            nodes[i].rot = cRot * nodes[i].rot;
            nodes[i].matterSpeed = curConf.matterSpeed;
            // Clamped to 1..30000, which keeps speeds positive and within the 16-bit serialized
            // fields.
            if (nodes[i].matterSpeed < 1)
                nodes[i].matterSpeed = 1;
            else if (nodes[i].matterSpeed > 30000)
                nodes[i].matterSpeed = 30000;
            // Adding 0.5 before truncating rounds non-negative ranks to the nearest integer: 2.5
            // becomes 3 and 2.4 becomes 2.
            nodes[i].rank = (int)(curConf.rank + 0.5f);

            int connCount = curConf.outputsVector.Length;
            nodes[i].connections = new int[connCount];
            nodes[i].instId = 0;

            for (int j = 0; j < connCount; j++)
            {
                // The node stores the global index of each connection it starts, so connections
                // are ordered by node and then by output.
                nodes[i].connections[j] = rawConn;
                conns[rawConn].nodeA = i;
                conns[rawConn].nodeB = curConf.outputsIndex[j];
                conns[rawConn].matterSpeed = curConf.outputsMatterSpeed[j];
                conns[rawConn].protoId = kRailPID;
                conns[rawConn].instId = 0;
                if (conns[rawConn].matterSpeed < 1)
                    conns[rawConn].matterSpeed = 1;
                else if (conns[rawConn].matterSpeed > 30000)
                    conns[rawConn].matterSpeed = 30000;
                rawConn++;
            }
        }

        // rank shuffle
        for (int i = 0; i < nodes.Length; i++)
        {
            NodeConfig curConf = nodeConfigs[i];
            int lcgx = seed + curConf.rankGroup;
            for (int j = 0; j < curConf.rankShufflesIndex.Length; j++)
            {
                int targetI = curConf.rankShufflesIndex[j];
                if (targetI >= 0)
                {
                    // Each listed target is swapped on a roll below 40 out of 100. Swaps run in
                    // node order, so a rank moved by one node can be moved again by a later one.
                    if (RandomTable.Integer(ref lcgx, 100) < 40)
                    {
                        int swap = nodes[i].rank;
                        nodes[i].rank = nodes[targetI].rank;
                        nodes[targetI].rank = swap;
                    }
                }
            }
        }

        // Every slot of conns has been written exactly once.
        Assert.True(rawConn == conns.Length);

        // pair nodes and conns to builders[]
        builders[0].connections = new int[0];       // null builder
        for (int i = startI; i < startConn; i++)    // nodes
        {
            // instId is borrowed as a counter, first for each node's incoming connection count and
            // then as the fill cursor, and is reset to 0 afterwards.
            builders[i].instId = 0;
        }
        for (int i = 0; i < conns.Length; i++)      // preprocess conns
        {
            int iNode = conns[i].nodeB + startI;
            builders[iNode].instId++;
        }
        for (int i = startI; i < startConn; i++)    // alloc node connection buf
        {
            // Each node's list holds its incoming connection builders first, then the outgoing
            // ones appended in the loop below.
            builders[i].connections = new int[builders[i].instId + nodes[i - startI].connections.Length];
            builders[i].instId = 0;
        }
        for (int i = 0; i < conns.Length; i++)      // set node connection buf
        {
            int iNode = conns[i].nodeB + startI;
            int iConn = i + startConn;
            builders[iNode].connections[builders[iNode].instId++] = iConn;
        }

        // A separate generator seeded with seed * 71 supplies the rank offsets of node builders.
        int lcg = seed * 71;

        for (int i = startI; i < startConn; i++)    // nodes
        {
            int j = i - startI;
            builders[i].protoId = nodes[j].protoId;
            builders[i].pos = nodes[j].pos;
            builders[i].rot = nodes[j].rot;
            builders[i].length = 0f;
            builders[i].matterSpeed = nodes[j].matterSpeed;
            builders[i].rank = nodes[j].rank;
            if (builders[i].rank > 0)
            {
                // A positive rank is scaled by 10 and offset by a roll from
                // RandomTable.Integer(ref lcg, 10) minus 4, which spreads node builders of the
                // same rank around rank*10; rank 0 stays 0.
                builders[i].rank = builders[i].rank * 10 + RandomTable.Integer(ref lcg, 10) - 4;    // fractional number part
            }
            for (int k = 0; k < nodes[j].connections.Length; k++)
            {
                builders[i].connections[builders[i].instId++] = nodes[j].connections[k] + startConn;
            }
            // Checks that the incoming pass plus the outgoing entries filled the list exactly.
            if (builders[i].instId != builders[i].connections.Length)
                throw new Exception("DFGrowthPattern: builder connentions length mismatch!");
            builders[i].instId = 0;
            builders[i].instBuilderId = 0;
        }

        // Rails sit 0.2 above the node sphere.
        float connRange = buildRange + 0.2f;
        for (int i = startConn; i < startBuilder; i++)  // conns
        {
            int j = i - startConn;
            builders[i].protoId = conns[j].protoId;
            builders[i].matterSpeed = conns[j].matterSpeed;
            // A connection builder takes its target node's rank times 10 minus 3; for example,
            // rank 2 gives 17.
            builders[i].rank = nodes[conns[j].nodeB].rank;
            if (builders[i].rank > 0)
            {
                builders[i].rank = builders[i].rank * 10 - 3;    // fractional number part
            }
            builders[i].connections = new int[2];
            builders[i].connections[0] = conns[j].nodeA + startI;
            builders[i].connections[1] = conns[j].nodeB + startI;
            builders[i].instId = 0;
            builders[i].instBuilderId = 0;

            // Stem lengths pull each rail end back from the node centre according to that node's
            // proto id, and ids not listed leave the end at the centre. The head and tail tables
            // differ only for 8122.
            int headProto = nodes[conns[j].nodeA].protoId;
            int tailProto = nodes[conns[j].nodeB].protoId;
            float stemHead = 0f;
            float stemTail = 0f;
            switch (headProto)
            {
                case 8120: stemHead = 2.85f; break; // pddf mining
                case 8121: stemHead = 1.0f; break; // alloy
                case 8122: stemHead = 1.0f; break; // fanpai
                case 8123: stemHead = 1.15f; break; // mag
                case 8124: stemHead = 1.05f; break; // g1
                case 8125: stemHead = 1.05f; break; // g2
                case 8126: stemHead = 0.2f; break; // test
            }
            switch (tailProto)
            {
                case 8120: stemTail = 2.85f; break; // pddf mining
                case 8121: stemTail = 1.0f; break; // alloy
                case 8122: stemTail = 0.8f; break; // fanpai
                case 8123: stemTail = 1.15f; break; // mag
                case 8124: stemTail = 1.05f; break; // g1
                case 8125: stemTail = 1.05f; break; // g2
                case 8126: stemTail = 0.2f; break; // test
            }
            VectorLF3 np1 = nodes[conns[j].nodeA].pos;
            VectorLF3 np2 = nodes[conns[j].nodeB].pos;
            VectorLF3 dir = np2 - np1;
            double dirL = dir.magnitude;
            VectorLF3 dirU = dir / dirL;
            np1 += dirU * stemHead;
            np2 -= dirU * stemTail;
            // After trimming, both ends are pushed radially onto the rail sphere, so the rail
            // follows the surface rather than the chord between the node centres.
            np1 = np1.normalized * connRange;
            np2 = np2.normalized * connRange;
            // Rails leaving node 0 start 0.1% further out than the others.
            if (conns[j].nodeA == 0)
            {
                np1.x *= 1 + 0.001f;
                np1.y *= 1 + 0.001f;
                np1.z *= 1 + 0.001f;
            }
            // Direction and length are recomputed from the adjusted ends, and the rail's up is
            // taken from its head node's rotation.
            dir = np2 - np1;
            dirL = dir.magnitude;
            dirU = dir / dirL;
            Quaternion rot = Quaternion.LookRotation(dirU, nodes[conns[j].nodeA].rot * Vector3.up);
            builders[i].pos = np1;
            builders[i].rot = rot;
            builders[i].length = (float)dirL;
            // matterNeeded here is the length in whole units (lengthFactor times 10); the 0.01
            // keeps a float result such as 22.9999 from truncating one too low. The next loop
            // scales it by the proto's cost.
            builders[i].matterNeeded = (int)((float)builders[i].lengthFactor * 10f + 0.01);
        }

        // Final pass over every builder, including slot 0: progress fields are reset, and
        // matterNeeded is set from the enemy proto whenever LDB has one for the protoId.
        for (int i = 0; i < startBuilder; i++)
        {
            builders[i].instId = 0;
            builders[i].instBuilderId = 0;
            builders[i].matterProvided = 0;

            // override matter cost from the enemy prefab
            EnemyProto eProto = LDB.enemies.Select(builders[i].protoId);
            if (eProto != null)
            {
                PrefabDesc desc = eProto.prefabDesc;
                int maxSp = 0;
                if (desc != null)
                {
                    // The cost is the sp matter per point times the maximum sp plus a minimum,
                    // taken from the prefab description or, when there is none, from the
                    // EnemyBuilderDesc asset at the model's prefab path.
                    maxSp = desc.enemySpMatter * desc.enemySpMax + desc.enemyMinMatter;
                }
                else
                {
                    EnemyBuilderDesc ebd = Resources.Load<EnemyBuilderDesc>(LDB.models.Select(eProto.ModelIndex).PrefabPath);
                    if (ebd != null)
                        maxSp = ebd.spMatter * ebd.spMax + ebd.minMatter;
                }
                // Node builders still have matterNeeded 0 and take the full cost. Rails pay a
                // tenth of the cost per unit of length, in integer arithmetic: length 23 with a
                // cost of 500 gives 23 * 500 / 10 = 1150. Builders without an enemy proto keep
                // their earlier value.
                if (builders[i].matterNeeded <= 0)
                    builders[i].matterNeeded = maxSp;
                else
                    builders[i].matterNeeded = builders[i].matterNeeded * maxSp / 10;
            }
        }

        // The timing is logged only outside play mode.
        double cost = hsw.duration;
        if (!Application.isPlaying)
        {
            Debug.Log(string.Format(
                           "BakeGrowthPattern - Time cost: {0:0.000} ms", cost * 1000));
        }
    }

    /// <summary>
    /// Drops the baked output but keeps nodeConfigs, so Bake can run again.
    /// </summary>
    public void ClearBakedInfos()
    {
        nodes = null;
        conns = null;
        builders = null;
    }

    /// <summary>
    /// Simulates, in place, how a baked builders array grows over ticks ticks. Builder 1 is fed
    /// first; once complete, each active builder picks a random neighbour and feeds it matter in
    /// chunks of step ticks until it completes and becomes active too. Builders ranked above rank
    /// count as built, so growth never enters them. seed makes the run repeatable, and
    /// matterSpeedScale and step must be positive.
    /// </summary>
    public static void BakePreview(Builder[] builders, int seed, int ticks, int rank, int step, int matterSpeedScale)
    {
        HighStopwatch hsw = new HighStopwatch();
        hsw.Begin();
        int bLen = builders.Length;
        for (int i = 0; i < bLen; i++)
        {
            builders[i].instId = 0;
            builders[i].instBuilderId = 0;
            builders[i].matterProvided = 0;
        }
        // The reset above runs even for an empty array. Anything past this check indexes
        // builders[1], so fewer than two entries returns here.
        if (bLen < 2) return;

        // Builder 1 gets its first 60 / matterSpeedScale ticks up front; a matterSpeedScale of 0
        // throws DivideByZeroException. Example with a scale of 2: baseMatter is 30. With 10
        // ticks, builder 1 gets 10 * matterSpeed * 2 matter and the preview stops there; with 100
        // ticks, it is complete and 70 ticks remain.
        int baseMatter = 60 / matterSpeedScale;
        int baseTics = ticks < baseMatter ? ticks : baseMatter;
        if (baseTics < baseMatter)
        {
            builders[1].matterProvided = baseTics * builders[1].matterSpeed * matterSpeedScale;
        }
        else
        {
            builders[1].matterProvided = builders[1].matterNeeded;
        }
        ticks -= baseTics;

        if (ticks > 0)
        {
            // The generator only supplies the starting lcg value, taken after the first ten draws
            // are discarded.
            System.Random rand = new System.Random(seed);
            for (int dummy = 0; dummy < 10; dummy++) rand.Next();
            int lcg = rand.Next();

            // local buffers for building progress
            if (_tmp_idx == null) _tmp_idx = new List<int>();
            if (_tmp_idx_hash == null) _tmp_idx_hash = new HashSet<int>();
            _tmp_idx.Clear();
            _tmp_idx_hash.Clear();
            if (_tmp_cursor == null || _tmp_cursor.Length != bLen) _tmp_cursor = new int[bLen];
            if (_tmp_chance == null || _tmp_chance.Length != bLen) _tmp_chance = new int[bLen];
            if (_tmp_cdtime == null || _tmp_cdtime.Length != bLen) _tmp_cdtime = new int[bLen];
            Array.Clear(_tmp_cursor, 0, bLen);
            Array.Clear(_tmp_chance, 0, bLen);
            Array.Clear(_tmp_cdtime, 0, bLen);
            int[] cursor = _tmp_cursor;
            int[] chance = _tmp_chance;
            int[] cdtime = _tmp_cdtime;

            // _tmp_idx lists the active builders in order, while _tmp_idx_hash marks every builder
            // counted as built and so decides whether a neighbour still needs matter.
            _tmp_idx.Add(1);
            _tmp_idx_hash.Add(1);
            // workTicks records the scaled ticks left when a builder became active; builder 1
            // starts with a 10-tick cooldown.
            builders[1].workTicks = ticks * matterSpeedScale;
            cdtime[1] = 10;

            // Builders ranked above the requested rank are marked built without becoming active,
            // so nobody feeds them and no growth spreads from them.
            for (int i = 0; i < builders.Length; i++)
            {
                if (rank < builders[i].rank)
                {
                    _tmp_idx_hash.Add(i);
                }
            }

            while (ticks > 0)
            {
                // Time advances in chunks of at most step ticks, and every active builder acts
                // once per chunk.
                int ticksPart = ticks < step ? ticks : step;
                ticks -= ticksPart;
                int ticksPartScaled = ticksPart * matterSpeedScale;

                // Builders added during this chunk are appended past aLen, so they first act in
                // the next chunk.
                int aLen = _tmp_idx.Count;
                if (aLen == 0)
                {
                    break;
                }

                for (int j = 0; j < aLen; j++)
                {
                    int i = _tmp_idx[j];
                    int[] conn = builders[i].connections;
                    int len = conn.Length;
                    if (len > 0)
                    {
                        // cdtime is a cooldown; once it reaches 0, the builder works on
                        // conn[cursor].
                        if (cdtime[i] <= 0)
                        {
                            int next = conn[cursor[i]];
                            // When the current target is already built, the builder leaves the
                            // active list if all of its links are built; otherwise cursor jumps by
                            // a random amount and a new chance is drawn.
                            if (_tmp_idx_hash.Contains(next))
                            {
                                bool finished = true;
                                for (int p = 0; p < len; p++)
                                {
                                    if (!_tmp_idx_hash.Contains(conn[p]))
                                    {
                                        finished = false;
                                        break;
                                    }
                                }
                                if (finished)
                                {
                                    cursor[i] = 0;
                                    chance[i] = 0;
                                    // Removing at j and stepping j and aLen back keeps the next
                                    // entry from being skipped.
                                    _tmp_idx.RemoveAt(j);
                                    j--;
                                    aLen--;
                                }
                                else
                                {
                                    cursor[i] += RandomTable.Integer(ref lcg, 1000);
                                    cursor[i] %= len;
                                    // chance is the number of ticks spent feeding one target
                                    // before a cooldown: 2 raised to a tenth of a roll from
                                    // RandomTable.Integer(ref lcg, 30) plus 4, rounded. Example: a
                                    // roll of 10 gives 2^5 = 32 ticks.
                                    chance[i] = (int)(Math.Pow(2, RandomTable.Integer(ref lcg, 30) / 10.0 + 4.0) + 0.5);
                                }
                            }
                            else
                            {
                                // The target receives ticksPartScaled times its own matterSpeed.
                                builders[next].matterProvided += ticksPartScaled * builders[next].matterSpeed;
                                int newInc = builders[next].matterProvided - builders[next].matterNeeded;
                                // On completion, the excess matter is turned back into ticks.
                                // Example: with matterNeeded 100, 90 already provided, speed 3 and
                                // scale 1, a 5-tick chunk adds 15 and leaves 5 extra, so remTicks
                                // is 1 and the new builder's cooldown is 9 instead of 10.
                                if (newInc >= 0)
                                {
                                    builders[next].matterProvided = builders[next].matterNeeded;
                                    int remTicks = newInc / (builders[next].matterSpeed * matterSpeedScale);
                                    _tmp_idx_hash.Add(next);
                                    _tmp_idx.Add(next);
                                    builders[next].workTicks = (ticks + remTicks) * matterSpeedScale;
                                    cdtime[next] = 10 - remTicks;
                                    if (cdtime[next] < 1) cdtime[next] = 1;
                                    // The feeder's tick budget ends when its target completes,
                                    // which starts its cooldown below.
                                    chance[i] = 0;
                                }
                                else
                                {
                                    chance[i] -= ticksPart;
                                }
                                // An overspent budget shortens the next cooldown: a chance of -6
                                // gives a cdtime of 4, and it never drops below 1.
                                if (chance[i] <= 0)
                                {
                                    cdtime[i] = 10 + chance[i];
                                    chance[i] = 0;
                                    if (cdtime[i] < 1) cdtime[i] = 1;
                                }
                            }
                        }
                        else
                        {
                            // While cooling down, the builder waits; when the cooldown runs out,
                            // it draws a new random cursor and budget and works in the next chunk.
                            cdtime[i] -= ticksPart;
                            if (cdtime[i] <= 0)
                            {
                                cdtime[i] = 0;
                                cursor[i] += RandomTable.Integer(ref lcg, 1000);
                                cursor[i] %= len;
                                chance[i] = (int)(Math.Pow(2, RandomTable.Integer(ref lcg, 30) / 10.0 + 4.0) + 0.5);
                            }
                        }
                    }
                    else
                    {
                        // A builder with no links has nothing to feed, so it leaves the active
                        // list at once.
                        _tmp_idx.RemoveAt(j);
                        j--;
                        aLen--;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads the version (ignored), hexGridSize and the configs, appending them to nodeConfigs
    /// without clearing it, so any existing configs stay in front.
    /// </summary>
    public override void Import(BinaryReader r)
    {
        int _version = r.ReadInt32();
        hexGridSize = r.ReadDouble();
        int nc = r.ReadInt32();
        for (int j = 0; j < nc; j++)
        {
            NodeConfig nconf = new NodeConfig();
            nconf.Import(r);
            nodeConfigs.Add(nconf);
        }
    }

    /// <summary>
    /// Saves only hexGridSize and the authored configs; the baked arrays are rebuilt by Bake.
    /// </summary>
    public override void Export(BinaryWriter w)
    {
        int _version = 0;
        w.Write(_version);
        w.Write(hexGridSize);
        w.Write(nodeConfigs.Count);
        for (int j = 0; j < nodeConfigs.Count; j++)
        {
            nodeConfigs[j].Export(w);
        }
    }


    /// <summary>
    /// Releases the configs and the baked data; nodeConfigs becomes null, so the pattern must be
    /// rebuilt before Import or Bake.
    /// </summary>
    public void Free()
    {
        if (nodeConfigs != null)
        {
            for (int i = 0; i < nodeConfigs.Count; i++)
            {
                nodeConfigs[i].Free();
                nodeConfigs[i] = null;
            }
            nodeConfigs.Clear();
            nodeConfigs = null;
        }
        // Clearing the struct arrays drops their connection array references before the arrays
        // themselves are released.
        if (nodes != null)
            Array.Clear(nodes, 0, nodes.Length);
        nodes = null;
        if (conns != null)
            Array.Clear(conns, 0, conns.Length);
        conns = null;
        builders = null;
    }

}
