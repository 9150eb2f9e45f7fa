/*
 * Turns a hand-authored layout of hex-grid nodes into a baked growth plan for a space hive, and
 * can also estimate how far that growth gets in a given time. PairOutputs first resolves each node
 * config's output vectors into target node indices, and Bake then uses those indices to build the
 * Node, Connection and Builder arrays. The builder array has one unused slot at index 0, then one
 * builder per node, then one per connection. BakePreview takes such a builder array and simulates
 * matter flowing from builder 1 outward. Import and Export persist only the node configs and grid
 * size, not the baked arrays.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

[Serializable]
public class GrowthPattern_DFSpace : GrowthPattern
{
	/// <summary>
	/// One authored node on the hex grid; its parallel outputs arrays all have the same length, one
	/// entry per outgoing link.
	/// </summary>
	[Serializable]
	public class NodeConfig
	{
		public int protoId;

		public Vector4 hexCoord;

		public float yaw;

		public int matterSpeed;

		/// <summary>
		/// Authored rank as a float; Bake rounds it to the nearest int by adding 0.5 and
		/// truncating.
		/// </summary>
		public float rank;

		public int rankGroup;

		/// <summary>
		/// Indices of other nodes this node may swap ranks with during Bake; negative entries are
		/// skipped.
		/// </summary>
		public int[] rankShufflesIndex;

		/// <summary>
		/// Hex offset from this node to an output's target; a nonzero w makes Bake create proto
		/// 8110 for that link, otherwise 8109.
		/// </summary>
		public Vector4[] outputsVector;

		public float[] outputsSize;

		public int[] outputsMatterSpeed;

		/// <summary>
		/// Index of the target node config, filled by PairOutputs, or -1 when no node sits at the
		/// offset.
		/// </summary>
		public int[] outputsIndex;

		public void Import(BinaryReader r)
		{
			// A leading int32 is read and ignored; Export writes 0 in its place, so Import and
			// Export must keep the same field order.
			r.ReadInt32();
			protoId = r.ReadInt32();
			hexCoord.x = r.ReadSingle();
			hexCoord.y = r.ReadSingle();
			hexCoord.z = r.ReadSingle();
			hexCoord.w = r.ReadSingle();
			yaw = r.ReadSingle();
			// matterSpeed is stored as Int16, so values outside the short range do not survive an
			// Export and Import.
			matterSpeed = r.ReadInt16();
			rank = r.ReadSingle();
			rankGroup = r.ReadInt32();
			int num = r.ReadInt32();
			rankShufflesIndex = new int[num];
			for (int i = 0; i < num; i++)
			{
				rankShufflesIndex[i] = r.ReadInt32();
			}
			int num2 = r.ReadInt32();
			outputsVector = new Vector4[num2];
			outputsSize = new float[num2];
			outputsMatterSpeed = new int[num2];
			outputsIndex = new int[num2];
			for (int j = 0; j < num2; j++)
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

		public void Export(BinaryWriter w)
		{
			w.Write(0);
			w.Write(protoId);
			w.Write(hexCoord.x);
			w.Write(hexCoord.y);
			w.Write(hexCoord.z);
			w.Write(hexCoord.w);
			w.Write(yaw);
			w.Write((short)matterSpeed);
			w.Write(rank);
			w.Write(rankGroup);
			w.Write(rankShufflesIndex.Length);
			for (int i = 0; i < rankShufflesIndex.Length; i++)
			{
				w.Write(rankShufflesIndex[i]);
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
	/// One baked node, in world space on the orbit sphere.
	/// </summary>
	[Serializable]
	public struct Node
	{
		public int protoId;

		public VectorLF3 pos;

		public Quaternion rot;

		public int matterSpeed;

		public int rank;

		/// <summary>
		/// Indices into the conns array of the links leaving this node.
		/// </summary>
		public int[] connections;

		public int instId;

		public override string ToString()
		{
			return $"Node {protoId}";
		}

		/// <summary>
		/// Layout: an ignored byte, short protoId, int instId, three doubles, four floats, short
		/// matterSpeed, byte rank, then a short count and that many short indices; Export writes
		/// the same layout.
		/// </summary>
		public void Import(BinaryReader r)
		{
			r.ReadByte();
			protoId = r.ReadInt16();
			instId = r.ReadInt32();
			pos.x = r.ReadDouble();
			pos.y = r.ReadDouble();
			pos.z = r.ReadDouble();
			rot.x = r.ReadSingle();
			rot.y = r.ReadSingle();
			rot.z = r.ReadSingle();
			rot.w = r.ReadSingle();
			matterSpeed = r.ReadInt16();
			rank = r.ReadByte();
			int num = r.ReadInt16();
			connections = new int[num];
			for (int i = 0; i < num; i++)
			{
				connections[i] = r.ReadInt16();
			}
		}

		public void Export(BinaryWriter w)
		{
			w.Write((byte)0);
			w.Write((short)protoId);
			w.Write(instId);
			w.Write(pos.x);
			w.Write(pos.y);
			w.Write(pos.z);
			w.Write(rot.x);
			w.Write(rot.y);
			w.Write(rot.z);
			w.Write(rot.w);
			w.Write((short)matterSpeed);
			w.Write((byte)rank);
			w.Write((short)connections.Length);
			for (int i = 0; i < connections.Length; i++)
			{
				w.Write((short)connections[i]);
			}
		}
	}

	[Serializable]
	public struct Connection
	{
		/// <summary>
		/// Index of the source node in nodes; nodeB is the target node.
		/// </summary>
		public int nodeA;

		public int nodeB;

		public int protoId;

		public float size;

		public int matterSpeed;

		public int instId;

		public override string ToString()
		{
			return $"Conn {protoId}";
		}

		public void Import(BinaryReader r)
		{
			r.ReadByte();
			protoId = r.ReadInt16();
			instId = r.ReadInt32();
			size = r.ReadSingle();
			nodeA = r.ReadInt16();
			nodeB = r.ReadInt16();
			matterSpeed = r.ReadInt16();
		}

		public void Export(BinaryWriter w)
		{
			w.Write((byte)0);
			w.Write((short)protoId);
			w.Write(instId);
			w.Write(size);
			w.Write((short)nodeA);
			w.Write((short)nodeB);
			w.Write((short)matterSpeed);
		}
	}

	/// <summary>
	/// One buildable item: builder 0 is a placeholder, then nodes, then connections, in the order
	/// Bake lays them out.
	/// </summary>
	[Serializable]
	public struct Builder
	{
		public int protoId;

		public Vector3 pos;

		public Quaternion rot;

		public float size;

		public float length;

		/// <summary>
		/// Indices of other builders linked to this one; during Bake, instId is briefly used as a
		/// fill cursor for this array.
		/// </summary>
		public int[] connections;

		public int rank;

		public int antSegOffset;

		public int matterProvided;

		public int matterNeeded;

		public int matterSpeed;

		/// <summary>
		/// Set by BakePreview to the remaining matter-scaled ticks at the moment this builder is
		/// finished.
		/// </summary>
		public int workTicks;

		public int instId;

		public int instBuilderId;

		public int savedWorkProgress;

		public bool isConn => protoId == 8109 || protoId == 8110;

		public bool isTurret => protoId == 8106 || protoId == 8107;

		/// <summary>
		/// Length in steps of 27.66 units, rounded to a whole number then divided by 10; e.g.
		/// length 553.2 gives 20 steps, so 2.0. Zero length yields 1.
		/// </summary>
		public float lengthFactor
		{
			get
			{
				if (length != 0f)
				{
					return ((float)Mathf.Round((float)length / 27.66f) / 10f);
				}
				return 1f;
			}
		}

		/// <summary>
		/// Field presence depends on earlier values: instBuilderId only follows a positive instId,
		/// savedWorkProgress is absent for connection protos, and size and length exist only for
		/// connections.
		/// </summary>
		public void Import(BinaryReader r)
		{
			r.ReadByte();
			protoId = r.ReadInt16();
			instId = IOHelper.ReadFlexibleInt(r);
			if (instId > 0)
			{
				instBuilderId = r.ReadInt16();
			}
			else
			{
				instBuilderId = 0;
			}
			if (!isConn)
			{
				savedWorkProgress = IOHelper.ReadFlexibleInt(r);
			}
			else
			{
				savedWorkProgress = 0;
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
				// Size is stored as a byte in tenths, e.g. byte 15 reads back as 1.5.
				size = (float)(int)r.ReadByte() * 0.1f;
				length = r.ReadSingle();
			}
			// matterProvided is not stored and always starts at 0 after Import.
			matterProvided = 0;
			matterNeeded = r.ReadInt32();
			matterSpeed = r.ReadInt16();
			int num = r.ReadInt16();
			connections = new int[num];
			for (int i = 0; i < num; i++)
			{
				connections[i] = r.ReadInt16();
			}
			rank = r.ReadByte();
		}

		public void Export(BinaryWriter w)
		{
			w.Write((byte)0);
			w.Write((short)protoId);
			IOHelper.WriteFlexibleInt(w, instId);
			if (instId > 0)
			{
				w.Write((short)instBuilderId);
			}
			if (!isConn)
			{
				IOHelper.WriteFlexibleInt(w, savedWorkProgress);
			}
			w.Write(pos.x);
			w.Write(pos.y);
			w.Write(pos.z);
			w.Write(rot.x);
			w.Write(rot.y);
			w.Write(rot.z);
			w.Write(rot.w);
			if (isConn)
			{
				// Rounds size to tenths, e.g. 1.53 becomes byte 15, so finer precision is lost.
				w.Write((byte)Mathf.RoundToInt(size * 10f));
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

	public const int kBridgePID = 8109;

	public const int kElevatorPID = 8110;

	public const int kSTower1PID = 8106;

	public const int kSTower2PID = 8107;

	/// <summary>
	/// Edge length of one hex cell in world units, used by Hex2Cartesian.
	/// </summary>
	public double hexGridSize = 160.0;

	public float growthRandomness = 0.25f;

	public List<NodeConfig> nodeConfigs;

	/// <summary>
	/// Baked arrays, null until Bake runs and after ClearBakedInfos or Free.
	/// </summary>
	public Node[] nodes;

	public Connection[] conns;

	public Builder[] builders;

	public int growthSeed;

	/// <summary>
	/// Scratch buffers for BakePreview, shared by every call, so calls must not overlap.
	/// </summary>
	private static List<int> _tmp_idx;

	private static HashSet<int> _tmp_idx_hash;

	private static int[] _tmp_cursor;

	private static int[] _tmp_chance;

	private static int[] _tmp_cdtime;

	public GrowthPattern_DFSpace()
	{
		nodeConfigs = new List<NodeConfig>();
		hexGridSize = 160.0;
		nodes = null;
		conns = null;
		builders = null;
	}

	/// <summary>
	/// Maps hex coordinates to a flat x/z plane, with w as height; 0.866 is sqrt(3)/2. E.g.
	/// (1,0,0,0) with grid 160 gives (138.56, 0, -80).
	/// </summary>
	private VectorLF3 Hex2Cartesian(double x, double y, double z, double w, double grid)
	{
		return new VectorLF3((x - y) * 0.86602538824081421 * grid, w * grid, (2.0 * z - y - x) * 0.5 * grid);
	}

	/// <summary>
	/// Must run before Bake, which reads outputsIndex. Each output's target cell is hexCoord plus
	/// outputsVector, matched against every node config within a squared distance of 0.001; the
	/// first match wins.
	/// </summary>
	public void PairOutputs()
	{
		for (int i = 0; i < nodeConfigs.Count; i++)
		{
			NodeConfig nodeConfig = nodeConfigs[i];
			int num = nodeConfig.outputsVector.Length;
			if (nodeConfig.outputsIndex == null || nodeConfig.outputsIndex.Length != num)
			{
				nodeConfig.outputsIndex = new int[num];
			}
			for (int j = 0; j < num; j++)
			{
				nodeConfig.outputsIndex[j] = -1;
				Vector4 vector = nodeConfig.hexCoord + nodeConfig.outputsVector[j];
				for (int k = 0; k < nodeConfigs.Count; k++)
				{
					if ((nodeConfigs[k].hexCoord - vector).sqrMagnitude < 0.001f)
					{
						nodeConfig.outputsIndex[j] = k;
						break;
					}
				}
				if (nodeConfig.outputsIndex[j] < 0)
				{
					// A missing target leaves -1 in outputsIndex, and the error is logged without
					// stopping the loop.
					Debug.LogError(string.Format("错误: 节点 [{0},{1}] 无法找到目标节点 !", i, j));
				}
				else if (nodeConfig.outputsIndex[j] == i)
				{
					Debug.LogError(string.Format("错误: 节点 [{0},{1}] 连接了自己 !", i, j));
				}
			}
		}
	}

	/// <summary>
	/// Expects PairOutputs to have filled valid outputsIndex values, since they are used directly
	/// as node indices.
	/// </summary>
	public void Bake(int seed, double orbitRadius)
	{
		HighStopwatch highStopwatch = new HighStopwatch();
		highStopwatch.Begin();
		int num = nodeConfigs.Count;
		int num2 = 0;
		for (int i = 0; i < num; i++)
		{
			NodeConfig nodeConfig = nodeConfigs[i];
			num2 += nodeConfig.outputsVector.Length;
		}
		// Builder offsets: nodes occupy 1 to num, connections follow from num4, and slot 0 is
		// reserved.
		int num3 = 1;
		int num4 = num + num3;
		int num5 = num + num2 + num3;
		nodes = new Node[num];
		conns = new Connection[num2];
		builders = new Builder[num5];
		num2 = 0;
		for (int j = 0; j < nodes.Length; j++)
		{
			NodeConfig nodeConfig2 = nodeConfigs[j];
			nodes[j].protoId = nodeConfig2.protoId;
			nodes[j].pos = Hex2Cartesian(nodeConfig2.hexCoord.x, nodeConfig2.hexCoord.y, nodeConfig2.hexCoord.z, nodeConfig2.hexCoord.w, hexGridSize);
			double y = nodes[j].pos.y;
			// A node authored below the plane is flipped upside down unless its proto is 8108.
			bool flag = y < 0.0 && nodes[j].protoId != 8108;
			// Wraps the flat layout onto a sphere centred at (0, -orbitRadius, 0): the direction
			// comes from the flat position lifted by orbitRadius, and the height moves the node
			// out along it.
			nodes[j].pos.y = 0.0;
			nodes[j].pos.y += orbitRadius;
			VectorLF3 normalized = nodes[j].pos.normalized;
			VectorLF3 rhs = VectorLF3.Cross(new VectorLF3(1f, 0f, 0f), normalized);
			// Forward is tangent to the sphere, up is the outward or flipped normal, and the
			// authored yaw then turns about local up.
			nodes[j].rot = Quaternion.LookRotation(rhs.normalized, flag ? (-normalized) : normalized) * Quaternion.Euler(0f, nodeConfig2.yaw, 0f);
			nodes[j].pos = normalized * (nodes[j].pos.y + y);
			nodes[j].pos.y -= orbitRadius;
			nodes[j].matterSpeed = nodeConfig2.matterSpeed;
			// Clamped to 1 to 30000 so it fits the Int16 used by Export.
			if (nodes[j].matterSpeed < 1)
			{
				nodes[j].matterSpeed = 1;
			}
			else if (nodes[j].matterSpeed > 30000)
			{
				nodes[j].matterSpeed = 30000;
			}
			nodes[j].rank = (int)(nodeConfig2.rank + 0.5f);
			// Positions are rounded to 1e-5 so the baked result repeats exactly.
			nodes[j].pos.x = Math.Round(nodes[j].pos.x * 100000.0) / 100000.0;
			nodes[j].pos.y = Math.Round(nodes[j].pos.y * 100000.0) / 100000.0;
			nodes[j].pos.z = Math.Round(nodes[j].pos.z * 100000.0) / 100000.0;
			int num6 = nodeConfig2.outputsVector.Length;
			nodes[j].connections = new int[num6];
			nodes[j].instId = 0;
			for (int k = 0; k < num6; k++)
			{
				nodes[j].connections[k] = num2;
				conns[num2].nodeA = j;
				conns[num2].nodeB = nodeConfig2.outputsIndex[k];
				conns[num2].size = nodeConfig2.outputsSize[k];
				conns[num2].matterSpeed = nodeConfig2.outputsMatterSpeed[k];
				conns[num2].protoId = ((nodeConfig2.outputsVector[k].w != 0f) ? 8110 : 8109);
				conns[num2].instId = 0;
				if (conns[num2].matterSpeed < 1)
				{
					conns[num2].matterSpeed = 1;
				}
				else if (conns[num2].matterSpeed > 30000)
				{
					conns[num2].matterSpeed = 30000;
				}
				num2++;
			}
		}
		for (int l = 0; l < nodes.Length; l++)
		{
			NodeConfig nodeConfig3 = nodeConfigs[l];
			// Each node's random stream starts at seed plus its rankGroup, so nodes in the same
			// group draw the same sequence. Each listed partner swaps rank with this node about 40
			// percent of the time.
			int num7 = seed + nodeConfig3.rankGroup;
			for (int m = 0; m < nodeConfig3.rankShufflesIndex.Length; m++)
			{
				int num8 = nodeConfig3.rankShufflesIndex[m];
				if (num8 >= 0 && RandomTable.Integer(ref num7, 100) < 40)
				{
					int rank = nodes[l].rank;
					nodes[l].rank = nodes[num8].rank;
					nodes[num8].rank = rank;
				}
			}
		}
		Assert.True(num2 == conns.Length);
		builders[0].connections = new int[0];
		// First pass: instId counts incoming links per node builder, so each connections array can
		// be sized as incoming plus outgoing.
		for (int n = num3; n < num4; n++)
		{
			builders[n].instId = 0;
		}
		for (int num9 = 0; num9 < conns.Length; num9++)
		{
			int num10 = conns[num9].nodeB + num3;
			builders[num10].instId++;
		}
		for (int num11 = num3; num11 < num4; num11++)
		{
			builders[num11].connections = new int[builders[num11].instId + nodes[num11 - num3].connections.Length];
			builders[num11].instId = 0;
		}
		// Second pass: writes incoming connection builders first, using instId as the write
		// cursor.
		for (int num12 = 0; num12 < conns.Length; num12++)
		{
			int num13 = conns[num12].nodeB + num3;
			int num14 = num12 + num4;
			builders[num13].connections[builders[num13].instId++] = num14;
		}
		// Node ranks are scaled by 10 with a random offset, so builders of the same rank still
		// finish in varied order.
		int num15 = seed * 71;
		for (int num16 = num3; num16 < num4; num16++)
		{
			int num17 = num16 - num3;
			builders[num16].protoId = nodes[num17].protoId;
			builders[num16].pos = nodes[num17].pos;
			builders[num16].rot = nodes[num17].rot;
			builders[num16].size = 1f;
			builders[num16].length = 0f;
			builders[num16].matterSpeed = nodes[num17].matterSpeed;
			builders[num16].rank = nodes[num17].rank;
			if (builders[num16].rank > 0)
			{
				builders[num16].rank = builders[num16].rank * 10 + RandomTable.Integer(ref num15, 10) - 4;
			}
			for (int num18 = 0; num18 < nodes[num17].connections.Length; num18++)
			{
				// Outgoing links are appended after the incoming ones, which must fill the array
				// exactly, or Bake throws.
				builders[num16].connections[builders[num16].instId++] = nodes[num17].connections[num18] + num4;
			}
			if (builders[num16].instId != builders[num16].connections.Length)
			{
				throw new Exception("DFGrowthPattern: builder connentions length mismatch!");
			}
			builders[num16].instId = 0;
			builders[num16].instBuilderId = 0;
		}
		for (int num19 = num4; num19 < num5; num19++)
		{
			int num20 = num19 - num4;
			builders[num19].protoId = conns[num20].protoId;
			builders[num19].size = conns[num20].size;
			builders[num19].matterSpeed = conns[num20].matterSpeed;
			// A connection takes its target's rank times 10 minus 3.
			builders[num19].rank = nodes[conns[num20].nodeB].rank;
			if (builders[num19].rank > 0)
			{
				builders[num19].rank = builders[num19].rank * 10 - 3;
			}
			builders[num19].connections = new int[2];
			builders[num19].connections[0] = conns[num20].nodeA + num3;
			builders[num19].connections[1] = conns[num20].nodeB + num3;
			builders[num19].instId = 0;
			builders[num19].instBuilderId = 0;
			VectorLF3 lhs = nodes[conns[num20].nodeA].pos;
			VectorLF3 pos = nodes[conns[num20].nodeB].pos;
			VectorLF3 lhs2 = pos - lhs;
			double num21 = lhs2.magnitude;
			VectorLF3 lhs3 = lhs2 / num21;
			// Links from node 0 of proto 8109 start 67 units along the link with y fixed at 0.5.
			// Links from node 1 start 38 units out, keeping the first direction.
			if (conns[num20].nodeA == 0)
			{
				if (conns[num20].protoId == 8109)
				{
					lhs += lhs3 * 67.0;
					lhs.y = 0.5;
					lhs2 = pos - lhs;
					num21 = lhs2.magnitude;
					lhs3 = lhs2 / num21;
				}
			}
			else if (conns[num20].nodeA == 1)
			{
				lhs += lhs3 * 38.0;
				lhs2 = pos - lhs;
				num21 = lhs2.magnitude;
			}
			Quaternion lhs4 = nodes[conns[num20].nodeA].rot;
			// Proto 8110 keeps the source node's forward axis as up; other links use world down.
			Quaternion rot = ((conns[num20].protoId == 8110) ? Quaternion.LookRotation(lhs3, lhs4 * Vector3.forward ) : Quaternion.LookRotation(lhs3, Vector3.down));
			builders[num19].pos = lhs;
			builders[num19].rot = rot;
			builders[num19].length = (float)num21;
			// Stores length steps times 10 as a per-ten multiplier; e.g. length 553.2 gives 20.
			// The next loop replaces it.
			builders[num19].matterNeeded = (int)(builders[num19].lengthFactor * 10f + 0.01);
		}
		// Resets runtime fields and converts matterNeeded into matter units. The base cost is
		// spMatter times spMax plus minMatter, taken from the prefab description or else from a
		// loaded resource.
		for (int num22 = 0; num22 < num5; num22++)
		{
			builders[num22].instId = 0;
			builders[num22].instBuilderId = 0;
			builders[num22].matterProvided = 0;
			EnemyProto enemyProto = LDB.enemies.Select(builders[num22].protoId);
			if (enemyProto == null)
			{
				continue;
			}
			PrefabDesc prefabDesc = enemyProto.prefabDesc;
			int num23 = 0;
			if (prefabDesc != null)
			{
				num23 = prefabDesc.enemySpMatter * prefabDesc.enemySpMax + prefabDesc.enemyMinMatter;
			}
			else
			{
				EnemyBuilderDesc enemyBuilderDesc = Resources.Load<EnemyBuilderDesc>(LDB.models.Select(enemyProto.ModelIndex).PrefabPath);
				if (enemyBuilderDesc != null)
				{
					num23 = enemyBuilderDesc.spMatter * enemyBuilderDesc.spMax + enemyBuilderDesc.minMatter;
				}
			}
			// Nodes and the placeholder have matterNeeded 0 and take the base cost; connections
			// scale it, e.g. multiplier 20 gives twice the base.
			if (builders[num22].matterNeeded <= 0)
			{
				builders[num22].matterNeeded = num23;
			}
			else
			{
				builders[num22].matterNeeded = builders[num22].matterNeeded * num23 / 10;
			}
		}
		double duration = highStopwatch.duration;
		if (!Application.isPlaying)
		{
			Debug.Log($"BakeGrowthPattern - Time cost: {duration * 1000.0:0.0} ms");
		}
	}

	public void ClearBakedInfos()
	{
		nodes = null;
		conns = null;
		builders = null;
	}

	/// <summary>
	/// Estimates growth after ticks: builder 1 is the root, and each finished builder then feeds
	/// matter to one linked builder at a time. Builders whose rank exceeds the rank argument are
	/// treated as already done and are never built.
	/// </summary>
	public static void BakePreview(Builder[] builders, int seed, int ticks, int rank, int step, int matterSpeedScale)
	{
		HighStopwatch highStopwatch = new HighStopwatch();
		highStopwatch.Begin();
		int num = builders.Length;
		for (int i = 0; i < num; i++)
		{
			builders[i].instId = 0;
			builders[i].instBuilderId = 0;
			builders[i].matterProvided = 0;
		}
		// With fewer than two builders there is no root, so only the reset happens.
		if (num < 2)
		{
			return;
		}
		// The first 300/matterSpeedScale ticks are spent before any growth. The root's matter is
		// still computed from the full tick count.
		int num2 = 300 / matterSpeedScale;
		int num3 = ((ticks < num2) ? ticks : num2);
		builders[1].matterProvided = EnemyDFConfigs.VirtualHiveRemainMatterByTicks(ticks * matterSpeedScale);
		ticks -= num3;
		if (ticks > 0)
		{
			// Skips ten draws, then takes one value as the seed for RandomTable.
			System.Random random = new System.Random(seed);
			for (int j = 0; j < 10; j++)
			{
				random.Next();
			}
			int num4 = random.Next();
			if (_tmp_idx == null)
			{
				_tmp_idx = new List<int>();
			}
			if (_tmp_idx_hash == null)
			{
				_tmp_idx_hash = new HashSet<int>();
			}
			_tmp_idx.Clear();
			_tmp_idx_hash.Clear();
			if (_tmp_cursor == null || _tmp_cursor.Length != num)
			{
				_tmp_cursor = new int[num];
			}
			if (_tmp_chance == null || _tmp_chance.Length != num)
			{
				_tmp_chance = new int[num];
			}
			if (_tmp_cdtime == null || _tmp_cdtime.Length != num)
			{
				_tmp_cdtime = new int[num];
			}
			Array.Clear(_tmp_cursor, 0, num);
			Array.Clear(_tmp_chance, 0, num);
			Array.Clear(_tmp_cdtime, 0, num);
			// array is each builder's cursor into its connections, array2 the ticks it keeps
			// feeding before pausing, and array3 its cooldown ticks.
			int[] array = _tmp_cursor;
			int[] array2 = _tmp_chance;
			int[] array3 = _tmp_cdtime;
			_tmp_idx.Add(1);
			_tmp_idx_hash.Add(1);
			builders[1].workTicks = ticks * matterSpeedScale;
			array3[1] = 60;
			for (int k = 0; k < builders.Length; k++)
			{
				if (rank < builders[k].rank)
				{
					_tmp_idx_hash.Add(k);
				}
			}
			while (ticks > 0)
			{
				// Advances in steps of at most step ticks. Builders added during a step are not
				// processed until the next step, because count is read first.
				int num5 = ((ticks < step) ? ticks : step);
				ticks -= num5;
				int num6 = num5 * matterSpeedScale;
				int count = _tmp_idx.Count;
				if (count == 0)
				{
					break;
				}
				for (int l = 0; l < count; l++)
				{
					int num7 = _tmp_idx[l];
					int[] connections = builders[num7].connections;
					int num8 = connections.Length;
					if (num8 > 0)
					{
						if (array3[num7] <= 0)
						{
							// When the current target is done and all links are done, the builder
							// retires. Otherwise it jumps to a random link and gets a new feeding
							// budget of 2 to the power (draw/10 + 3.5); e.g. a draw of 15 gives 32
							// ticks.
							int num9 = connections[array[num7]];
							if (_tmp_idx_hash.Contains(num9))
							{
								bool flag = true;
								for (int m = 0; m < num8; m++)
								{
									if (!_tmp_idx_hash.Contains(connections[m]))
									{
										flag = false;
										break;
									}
								}
								if (flag)
								{
									array[num7] = 0;
									array2[num7] = 0;
									_tmp_idx.RemoveAt(l);
									l--;
									count--;
								}
								else
								{
									array[num7] += RandomTable.Integer(ref num4, 1000);
									array[num7] %= num8;
									array2[num7] = (int)(Math.Pow(2.0, (double)RandomTable.Integer(ref num4, 50) / 10.0 + 3.5) + 0.5);
								}
							}
							else
							{
								// Feeds the target its own speed times the scaled step. Leftover
								// matter becomes extra ticks, which are credited to workTicks and
								// taken off the new builder's 60-tick cooldown.
								builders[num9].matterProvided += num6 * builders[num9].matterSpeed;
								int num10 = builders[num9].matterProvided - builders[num9].matterNeeded;
								if (num10 >= 0)
								{
									builders[num9].matterProvided = builders[num9].matterNeeded;
									int num11 = num10 / (builders[num9].matterSpeed * matterSpeedScale);
									_tmp_idx_hash.Add(num9);
									_tmp_idx.Add(num9);
									builders[num9].workTicks = (ticks + num11) * matterSpeedScale;
									array3[num9] = 60 - num11;
									if (array3[num9] < 1)
									{
										array3[num9] = 1;
									}
									array2[num7] = 0;
								}
								else
								{
									array2[num7] -= num5;
								}
								// Once the budget is used up, the builder pauses about 60 ticks,
								// less any overshoot but at least 1, before picking another link.
								if (array2[num7] <= 0)
								{
									array3[num7] = 60 + array2[num7];
									array2[num7] = 0;
									if (array3[num7] < 1)
									{
										array3[num7] = 1;
									}
								}
							}
						}
						else
						{
							// Cooling down: when the cooldown expires, a new random link and
							// feeding budget are chosen.
							array3[num7] -= num5;
							if (array3[num7] <= 0)
							{
								array3[num7] = 0;
								array[num7] += RandomTable.Integer(ref num4, 1000);
								array[num7] %= num8;
								array2[num7] = (int)(Math.Pow(2.0, (double)RandomTable.Integer(ref num4, 50) / 10.0 + 3.5) + 0.5);
							}
						}
					}
					else
					{
						// A builder with no links has nothing to feed and is dropped from the
						// active list.
						_tmp_idx.RemoveAt(l);
						l--;
						count--;
					}
				}
			}
		}
		_ = highStopwatch.duration;
	}

	/// <summary>
	/// Appends to nodeConfigs without clearing it, so it must be called on an empty pattern. The
	/// leading int is ignored, and Export writes 0 in its place.
	/// </summary>
	public override void Import(BinaryReader r)
	{
		r.ReadInt32();
		hexGridSize = r.ReadDouble();
		int num = r.ReadInt32();
		for (int i = 0; i < num; i++)
		{
			NodeConfig nodeConfig = new NodeConfig();
			nodeConfig.Import(r);
			nodeConfigs.Add(nodeConfig);
		}
	}

	public override void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(hexGridSize);
		w.Write(nodeConfigs.Count);
		for (int i = 0; i < nodeConfigs.Count; i++)
		{
			nodeConfigs[i].Export(w);
		}
	}

	/// <summary>
	/// Releases the configs and baked arrays; the object can't be used again until nodeConfigs is
	/// reassigned, since later calls read it.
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
		if (nodes != null)
		{
			Array.Clear(nodes, 0, nodes.Length);
		}
		nodes = null;
		if (conns != null)
		{
			Array.Clear(conns, 0, conns.Length);
		}
		conns = null;
		builders = null;
	}
}
