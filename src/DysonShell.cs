/*
 * Builds one curved shell panel on a sphere layer. Its outline is a closed polygon through the
 * shell's nodes, and a hexagonal grid of points projected onto a sphere of the shell's radius
 * fills it. GenerateGeometry derives the tangent frame, keeps grid points inside or within half a
 * cell of the outline, links each point to its six neighbours, assigns points to nodes and orders
 * each node's points by a seeded random flood fill. GenerateModelObjects turns those arrays into a
 * point-topology Mesh and pushes geometry and progress values into a per-shell Material copy.
 * Export and Import use a versioned binary layout that regenerates geometry for the two oldest
 * versions, and Construct advances the per-node progress that SetMaterialDynamicVars reports.
 * GenerateGeometry uses three static dictionaries as scratch; every instance shares them and each
 * call clears them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

public class DysonShell
{
	/// <summary>
	/// Grid multiplier. GenerateGeometry derives it from the radius and Import reads it back, and
	/// gridSize and cpPerVertex are always recomputed from it.
	/// </summary>
	public int gridScale = 1;

	/// <summary>
	/// Takes the owning sphere from the layer and resets every field, so a new shell starts with
	/// empty collections, no mesh and no material.
	/// </summary>
	public DysonShell(DysonSphereLayer _parentLayer)
	{
		this.parentLayer = _parentLayer;
		this.dysonSphere = this.parentLayer.dysonSphere;
		this.SetEmpty();
	}

	/// <summary>
	/// Replaces the shell material with a fresh instance of the unlit shell material for this proto
	/// id, and falls back to the proto 0 asset when none loads. The previous instance is destroyed
	/// first so only one material exists per shell. Instantiate makes a copy, so later SetInt and
	/// SetVector calls touch only this shell.
	/// </summary>
	public void SetProtoId(int _protoId)
	{
		if (this.material != null)
		{
			UnityEngine.Object.Destroy(this.material);
			this.material = null;
		}
		this.protoId = _protoId;
		Material material = Resources.Load<Material>("Dyson Sphere/Materials/dyson-shell-unlit-" + this.protoId.ToString());
		if (material != null)
		{
			this.material = UnityEngine.Object.Instantiate<Material>(material);
			return;
		}
		this.material = UnityEngine.Object.Instantiate<Material>(Resources.Load<Material>("Dyson Sphere/Materials/dyson-shell-unlit-0"));
	}

	/// <summary>
	/// Cells needed to finish the shell: each vertex takes cpPerVertex points, so 1000 vertices at
	/// gridScale 1 (cpPerVertex 2) need 2000.
	/// </summary>
	public int cellPointMax
	{
		get
		{
			return this.vertexCount * this.cpPerVertex;
		}
	}

	/// <summary>
	/// Built total, read from the last slot of nodecps, which Construct and the import remapping
	/// keep equal to the sum of the per-node counts.
	/// </summary>
	public int cellPoint
	{
		get
		{
			return this.nodecps[this.nodecps.Length - 1];
		}
	}

	/// <summary>
	/// Resets to a blank shell and reuses the node, frame, id map and polygon containers when
	/// present. The grid defaults equal kRefGridSize and kRefCpPerVertex. Mesh and material are
	/// destroyed here, so a reused shell needs GenerateModelObjects again before it can render.
	/// </summary>
	public void SetEmpty()
	{
		this.id = 0;
		this.protoId = 0;
		this.layerId = 0;
		this.randSeed = 0;
		this.color = new Color32(0, 0, 0, 0);
		if (this.nodes == null)
		{
			this.nodes = new List<DysonNode>(6);
		}
		else
		{
			this.nodes.Clear();
		}
		if (this.frames == null)
		{
			this.frames = new List<DysonFrame>(6);
		}
		else
		{
			this.frames.Clear();
		}
		if (this.nodeIndexMap == null)
		{
			this.nodeIndexMap = new Dictionary<int, int>(6);
		}
		else
		{
			this.nodeIndexMap.Clear();
		}
		this.vertexCount = 0;
		this.verts = null;
		this.uvs = null;
		this.uv2s = null;
		this.vkeys = null;
		this.indices = null;
		this.vAdjs = null;
		this.vertAttr = null;
		this.vertsq = null;
		this.vertsqOffset = null;
		this.nodecps = null;
		this.state = 0U;
		this.gridSize = 80f;
		this.gridScale = 1;
		this.cpPerVertex = 2;
		if (this.polygon == null)
		{
			this.polygon = new List<VectorLF3>(12);
		}
		else
		{
			this.polygon.Clear();
		}
		this.polyn = null;
		this.polynu = null;
		this.radius = 0.0;
		if (this.mesh != null)
		{
			UnityEngine.Object.Destroy(this.mesh);
			this.mesh = null;
		}
		if (this.material != null)
		{
			UnityEngine.Object.Destroy(this.material);
			this.material = null;
		}
		this.nodeProgressArr = null;
		this.polygonArr = null;
		this.polygonNArr = null;
	}

	/// <summary>
	/// Writes format version 4, in the field order that Import's num &gt;= 2 branch reads with its
	/// bulk path for versions above 3. Nodes are stored by id only and relinked through FindNode on
	/// load. Edge planes and axes are stored, so loading needs no GenerateGeometry. polyn must
	/// already be built, by generation or import.
	/// </summary>
	public void Export(Stream s, BinaryWriter w)
	{
		w.Write(4);
		w.Write(this.id);
		w.Write(this.protoId);
		w.Write(this.layerId);
		w.Write(this.randSeed);
		w.Write(this.color.r);
		w.Write(this.color.g);
		w.Write(this.color.b);
		w.Write(this.color.a);
		w.Write(this.nodes.Count);
		for (int i = 0; i < this.nodes.Count; i++)
		{
			w.Write(this.nodes[i].id);
		}
		w.Write(this.radius);
		w.Write(this.gridScale);
		w.Write(this.polygon.Count);
		for (int j = 0; j < this.polygon.Count; j++)
		{
			w.Write(this.polygon[j].x);
			w.Write(this.polygon[j].y);
			w.Write(this.polygon[j].z);
		}
		w.Write(this.polyn.Length);
		for (int k = 0; k < this.polyn.Length; k++)
		{
			w.Write(this.polyn[k].x);
			w.Write(this.polyn[k].y);
			w.Write(this.polyn[k].z);
		}
		w.Write(this.polynu.Length);
		for (int l = 0; l < this.polynu.Length; l++)
		{
			w.Write(this.polynu[l]);
		}
		w.Write(this.clockwise);
		w.Write(this.center.x);
		w.Write(this.center.y);
		w.Write(this.center.z);
		w.Write(this.xaxis.x);
		w.Write(this.xaxis.y);
		w.Write(this.xaxis.z);
		w.Write(this.yaxis.x);
		w.Write(this.yaxis.y);
		w.Write(this.yaxis.z);
		w.Write(this.w0axis.x);
		w.Write(this.w0axis.y);
		w.Write(this.w0axis.z);
		w.Write(this.w1axis.x);
		w.Write(this.w1axis.y);
		w.Write(this.w1axis.z);
		w.Write(this.w2axis.x);
		w.Write(this.w2axis.y);
		w.Write(this.w2axis.z);
		w.Write(this.t0axis.x);
		w.Write(this.t0axis.y);
		w.Write(this.t0axis.z);
		w.Write(this.t1axis.x);
		w.Write(this.t1axis.y);
		w.Write(this.t1axis.z);
		w.Write(this.t2axis.x);
		w.Write(this.t2axis.y);
		w.Write(this.t2axis.z);
		w.Write(this.raydir.x);
		w.Write(this.raydir.y);
		w.Write(this.raydir.z);
		w.Write(this.vertexCount);
		// Per-vertex arrays go out as bulk blocks of vertexCount items with no count prefix.
		// Import sizes them from the vertexCount written just above, and vAdjs holds six entries
		// per vertex.
		UnsafeIO.WriteMassive<Vector3>(s, this.verts, this.vertexCount);
		UnsafeIO.WriteMassive<Vector2>(s, this.uvs, this.vertexCount);
		UnsafeIO.WriteMassive<Vector2>(s, this.uv2s, this.vertexCount);
		UnsafeIO.WriteInt32Array(s, this.vkeys, this.vertexCount);
		UnsafeIO.WriteInt16Array(s, this.vAdjs, this.vertexCount * 6);
		UnsafeIO.WriteInt32Array(s, this.vertAttr, this.vertexCount);
		int num = this.vertsq.Length;
		w.Write(num);
		UnsafeIO.WriteInt16Array(s, this.vertsq, num);
		Assert.True(this.vertsq.Length == this.vertexCount);
		num = this.vertsqOffset.Length;
		w.Write(num);
		// Offsets are written as 16-bit values to match the ReadInt16 in Import, so each offset
		// must fit in a short.
		for (int m = 0; m < num; m++)
		{
			w.Write((short)this.vertsqOffset[m]);
		}
		num = this.nodecps.Length;
		w.Write(num);
		for (int n = 0; n < num; n++)
		{
			w.Write(this.nodecps[n]);
		}
	}

	/// <summary>
	/// Reads a shell written by Export or an older layout, choosing the branch by the leading
	/// version. Versions 0 and 1 keep only identity, nodes and per-node progress, skip the rest,
	/// rebuild geometry and rescale progress to the new grid. Version 2 and up restore geometry
	/// directly; 3 adds color and 4 reads vertex arrays in bulk. Every path ends in
	/// GenerateModelObjects, and a negative version matches no branch, so only the SetEmpty state
	/// reaches it.
	/// </summary>
	public void Import(Stream s, BinaryReader r, DysonSphere dysonSphere)
	{
		this.SetEmpty();
		int num = r.ReadInt32();
		if (num == 0)
		{
			this.id = r.ReadInt32();
			this.protoId = r.ReadInt32();
			this.layerId = r.ReadInt32();
			this.randSeed = r.ReadInt32();
			int num2 = r.ReadInt32();
			for (int i = 0; i < num2; i++)
			{
				// The version 0 outline is read as floats and widened to VectorLF3.
				// GenerateGeometry later rescales these points to the rounded radius.
				this.polygon.Add(new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()));
			}
			int num3 = r.ReadInt32();
			for (int j = 0; j < num3; j++)
			{
				int num4 = r.ReadInt32();
				// Each stored id is looked up within this shell's layer. Ids that do not resolve
				// are dropped, and each found node gets this shell in its shells list once.
				DysonNode dysonNode = dysonSphere.FindNode(this.layerId, num4);
				Assert.NotNull(dysonNode);
				if (dysonNode != null)
				{
					// nodeIndexMap maps node id to its index in nodes. A repeated id overwrites
					// its map entry while the list grows, so the assert below catches duplicates.
					this.nodeIndexMap[num4] = this.nodes.Count;
					this.nodes.Add(dysonNode);
					if (!dysonNode.shells.Contains(this))
					{
						dysonNode.shells.Add(this);
					}
				}
			}
			Assert.True(this.nodeIndexMap.Count == this.nodes.Count);
			int count = this.nodes.Count;
			// Frames are the ring edges: node k joins node k+1 and the modulo wraps the last node
			// back to node 0, so n nodes give n frames.
			for (int k = 0; k < count; k++)
			{
				int num5 = k;
				int num6 = (k + 1) % count;
				DysonFrame dysonFrame = DysonNode.FrameBetween(this.nodes[num5], this.nodes[num6]);
				Assert.NotNull(dysonFrame);
				this.frames.Add(dysonFrame);
			}
			// Fields this version stores but the shell no longer keeps are read and discarded so
			// the stream stays aligned.
			r.ReadInt32();
			r.ReadInt32();
			int num7 = r.ReadInt32();
			for (int l = 0; l < num7; l++)
			{
				r.ReadSingle();
				r.ReadSingle();
				r.ReadSingle();
			}
			num7 = r.ReadInt32();
			for (int m = 0; m < num7; m++)
			{
				r.ReadInt32();
				r.ReadInt32();
			}
			num7 = r.ReadInt32();
			for (int n = 0; n < num7; n++)
			{
				r.ReadInt32();
			}
			num7 = r.ReadInt32();
			for (int num8 = 0; num8 < num7; num8++)
			{
				r.ReadInt32();
			}
			num7 = r.ReadInt32();
			for (int num9 = 0; num9 < num7; num9++)
			{
				r.ReadInt32();
			}
			num7 = r.ReadInt32();
			for (int num10 = 0; num10 < num7; num10++)
			{
				r.ReadInt32();
			}
			num7 = r.ReadInt32();
			this.vertsqOffset = new int[num7];
			for (int num11 = 0; num11 < num7; num11++)
			{
				this.vertsqOffset[num11] = r.ReadInt32();
			}
			Assert.True(this.vertsqOffset.Length == this.nodes.Count + 1);
			num7 = r.ReadInt32();
			this.nodecps = new int[num7];
			for (int num12 = 0; num12 < num7; num12++)
			{
				this.nodecps[num12] = r.ReadInt32();
			}
			Assert.True(this.nodecps.Length == this.nodes.Count + 1);
			// Progress is kept as a ratio over the old grid: the old per-node vertex count is the
			// offset difference, at a fixed 2 points per vertex. For example, 5 points over 10
			// vertices gives 5 / 20 = 0.25.
			double[] array = new double[this.nodes.Count];
			for (int num13 = 0; num13 < this.nodes.Count; num13++)
			{
				array[num13] = (double)this.nodecps[num13] / (double)((this.vertsqOffset[num13 + 1] - this.vertsqOffset[num13]) * 2);
			}
			// Old offsets and counts are dropped so that GenerateGeometry rebuilds them for the
			// new grid.
			this.vertsqOffset = null;
			this.nodecps = null;
			num7 = r.ReadInt32();
			for (int num14 = 0; num14 < num7; num14++)
			{
				r.ReadInt32();
			}
			num7 = r.ReadInt32();
			int num15 = r.ReadInt32();
			for (int num16 = 0; num16 < num15; num16++)
			{
				r.ReadInt32();
			}
			this.GenerateGeometry();
			int num17 = 0;
			// Each ratio is rescaled to the new node vertex count times cpPerVertex. Adding 0.1
			// before truncating keeps a product such as 0.25 × 12 × 2 computed as 5.9999 at 6. The
			// sum goes into the last slot for cellPoint.
			this.nodecps = new int[this.nodes.Count + 1];
			for (int num18 = 0; num18 < this.nodes.Count; num18++)
			{
				this.nodecps[num18] = (int)(array[num18] * (double)((this.vertsqOffset[num18 + 1] - this.vertsqOffset[num18]) * this.cpPerVertex) + 0.1);
				num17 += this.nodecps[num18];
			}
			this.nodecps[this.nodes.Count] = num17;
		}
		else if (num == 1)
		{
			this.id = r.ReadInt32();
			this.protoId = r.ReadInt32();
			this.layerId = r.ReadInt32();
			this.randSeed = r.ReadInt32();
			int num19 = r.ReadInt32();
			for (int num20 = 0; num20 < num19; num20++)
			{
				this.polygon.Add(new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle()));
			}
			int num21 = r.ReadInt32();
			for (int num22 = 0; num22 < num21; num22++)
			{
				int num23 = r.ReadInt32();
				DysonNode dysonNode2 = dysonSphere.FindNode(this.layerId, num23);
				Assert.NotNull(dysonNode2);
				if (dysonNode2 != null)
				{
					this.nodeIndexMap[num23] = this.nodes.Count;
					this.nodes.Add(dysonNode2);
					if (!dysonNode2.shells.Contains(this))
					{
						dysonNode2.shells.Add(this);
					}
				}
			}
			Assert.True(this.nodeIndexMap.Count == this.nodes.Count);
			int count2 = this.nodes.Count;
			for (int num24 = 0; num24 < count2; num24++)
			{
				int num25 = num24;
				int num26 = (num24 + 1) % count2;
				DysonFrame dysonFrame2 = DysonNode.FrameBetween(this.nodes[num25], this.nodes[num26]);
				Assert.NotNull(dysonFrame2);
				this.frames.Add(dysonFrame2);
			}
			// This vertex count only chooses the width of the skipped index block below;
			// GenerateGeometry replaces it.
			this.vertexCount = r.ReadInt32();
			r.ReadInt32();
			int num27 = r.ReadInt32();
			r.ReadDouble();
			for (int num28 = 0; num28 < num27; num28++)
			{
				r.ReadInt64();
			}
			num27 = r.ReadInt32();
			for (int num29 = 0; num29 < num27; num29++)
			{
				r.ReadInt16();
				r.ReadInt16();
			}
			num27 = r.ReadInt32();
			// Skipped index entries are 32-bit when the stored vertex count exceeds 65500 and
			// 16-bit otherwise, so the count must be read before this block.
			if (this.vertexCount > 65500)
			{
				for (int num30 = 0; num30 < num27; num30++)
				{
					r.ReadInt32();
				}
			}
			else
			{
				for (int num31 = 0; num31 < num27; num31++)
				{
					r.ReadUInt16();
				}
			}
			num27 = r.ReadInt32();
			for (int num32 = 0; num32 < num27; num32++)
			{
				r.ReadUInt16();
			}
			num27 = r.ReadInt32();
			for (int num33 = 0; num33 < num27; num33++)
			{
				r.ReadUInt32();
			}
			num27 = r.ReadInt32();
			this.vertsqOffset = new int[num27];
			for (int num34 = 0; num34 < num27; num34++)
			{
				this.vertsqOffset[num34] = r.ReadInt32();
			}
			Assert.True(this.vertsqOffset.Length == this.nodes.Count + 1);
			num27 = r.ReadInt32();
			this.nodecps = new int[num27];
			for (int num35 = 0; num35 < num27; num35++)
			{
				this.nodecps[num35] = r.ReadInt32();
			}
			Assert.True(this.nodecps.Length == this.nodes.Count + 1);
			double[] array2 = new double[this.nodes.Count];
			for (int num36 = 0; num36 < this.nodes.Count; num36++)
			{
				array2[num36] = (double)this.nodecps[num36] / (double)((this.vertsqOffset[num36 + 1] - this.vertsqOffset[num36]) * 2);
			}
			this.vertsqOffset = null;
			this.nodecps = null;
			num27 = r.ReadInt32();
			int num37 = r.ReadInt32();
			for (int num38 = 0; num38 < num37; num38++)
			{
				r.ReadInt32();
			}
			this.GenerateGeometry();
			int num39 = 0;
			this.nodecps = new int[this.nodes.Count + 1];
			for (int num40 = 0; num40 < this.nodes.Count; num40++)
			{
				this.nodecps[num40] = (int)(array2[num40] * (double)((this.vertsqOffset[num40 + 1] - this.vertsqOffset[num40]) * this.cpPerVertex) + 0.1);
				num39 += this.nodecps[num40];
			}
			this.nodecps[this.nodes.Count] = num39;
		}
		else if (num >= 2)
		{
			this.id = r.ReadInt32();
			this.protoId = r.ReadInt32();
			this.layerId = r.ReadInt32();
			this.randSeed = r.ReadInt32();
			if (num >= 3)
			{
				// Color exists only from version 3; version 2 keeps the transparent black set by
				// SetEmpty.
				this.color = new Color32(r.ReadByte(), r.ReadByte(), r.ReadByte(), r.ReadByte());
			}
			int num41 = r.ReadInt32();
			for (int num42 = 0; num42 < num41; num42++)
			{
				int num43 = r.ReadInt32();
				DysonNode dysonNode3 = dysonSphere.FindNode(this.layerId, num43);
				Assert.NotNull(dysonNode3);
				if (dysonNode3 != null)
				{
					this.nodeIndexMap[num43] = this.nodes.Count;
					this.nodes.Add(dysonNode3);
					if (!dysonNode3.shells.Contains(this))
					{
						dysonNode3.shells.Add(this);
					}
				}
			}
			Assert.True(this.nodeIndexMap.Count == this.nodes.Count);
			int count3 = this.nodes.Count;
			for (int num44 = 0; num44 < count3; num44++)
			{
				int num45 = num44;
				int num46 = (num44 + 1) % count3;
				DysonFrame dysonFrame3 = DysonNode.FrameBetween(this.nodes[num45], this.nodes[num46]);
				Assert.NotNull(dysonFrame3);
				this.frames.Add(dysonFrame3);
			}
			// gridSize and cpPerVertex come from the stored gridScale, not from the radius, so
			// loading reproduces the saved grid. For example, gridScale 3 gives gridSize 240 and
			// cpPerVertex 18.
			this.radius = r.ReadDouble();
			this.gridScale = r.ReadInt32();
			this.gridSize = (float)this.gridScale * 80f;
			this.cpPerVertex = this.gridScale * this.gridScale * 2;
			int num47 = r.ReadInt32();
			for (int num48 = 0; num48 < num47; num48++)
			{
				this.polygon.Add(new VectorLF3(r.ReadDouble(), r.ReadDouble(), r.ReadDouble()));
			}
			num47 = r.ReadInt32();
			this.polyn = new VectorLF3[num47];
			for (int num49 = 0; num49 < num47; num49++)
			{
				this.polyn[num49].x = r.ReadDouble();
				this.polyn[num49].y = r.ReadDouble();
				this.polyn[num49].z = r.ReadDouble();
			}
			num47 = r.ReadInt32();
			this.polynu = new double[num47];
			for (int num50 = 0; num50 < num47; num50++)
			{
				this.polynu[num50] = r.ReadDouble();
			}
			this.clockwise = r.ReadBoolean();
			this.center.x = r.ReadDouble();
			this.center.y = r.ReadDouble();
			this.center.z = r.ReadDouble();
			this.xaxis.x = r.ReadDouble();
			this.xaxis.y = r.ReadDouble();
			this.xaxis.z = r.ReadDouble();
			this.yaxis.x = r.ReadDouble();
			this.yaxis.y = r.ReadDouble();
			this.yaxis.z = r.ReadDouble();
			this.w0axis.x = r.ReadDouble();
			this.w0axis.y = r.ReadDouble();
			this.w0axis.z = r.ReadDouble();
			this.w1axis.x = r.ReadDouble();
			this.w1axis.y = r.ReadDouble();
			this.w1axis.z = r.ReadDouble();
			this.w2axis.x = r.ReadDouble();
			this.w2axis.y = r.ReadDouble();
			this.w2axis.z = r.ReadDouble();
			this.t0axis.x = r.ReadDouble();
			this.t0axis.y = r.ReadDouble();
			this.t0axis.z = r.ReadDouble();
			this.t1axis.x = r.ReadDouble();
			this.t1axis.y = r.ReadDouble();
			this.t1axis.z = r.ReadDouble();
			this.t2axis.x = r.ReadDouble();
			this.t2axis.y = r.ReadDouble();
			this.t2axis.z = r.ReadDouble();
			this.raydir.x = r.ReadDouble();
			this.raydir.y = r.ReadDouble();
			this.raydir.z = r.ReadDouble();
			// Arrays are sized from the stored vertex count. Versions 2 and 3 interleave each
			// vertex's fields, while version 4 and later read each array as one block in Export's
			// order.
			this.vertexCount = r.ReadInt32();
			this.verts = new Vector3[this.vertexCount];
			this.uvs = new Vector2[this.vertexCount];
			this.uv2s = new Vector2[this.vertexCount];
			this.vkeys = new int[this.vertexCount];
			this.vAdjs = new short[this.vertexCount * 6];
			this.vertAttr = new int[this.vertexCount];
			if (num <= 3)
			{
				for (int num51 = 0; num51 < this.vertexCount; num51++)
				{
					this.verts[num51].x = r.ReadSingle();
					this.verts[num51].y = r.ReadSingle();
					this.verts[num51].z = r.ReadSingle();
					this.uvs[num51].x = r.ReadSingle();
					this.uvs[num51].y = r.ReadSingle();
					this.uv2s[num51].x = r.ReadSingle();
					this.uv2s[num51].y = r.ReadSingle();
					this.vkeys[num51] = r.ReadInt32();
					this.vAdjs[num51 * 6] = r.ReadInt16();
					this.vAdjs[num51 * 6 + 1] = r.ReadInt16();
					this.vAdjs[num51 * 6 + 2] = r.ReadInt16();
					this.vAdjs[num51 * 6 + 3] = r.ReadInt16();
					this.vAdjs[num51 * 6 + 4] = r.ReadInt16();
					this.vAdjs[num51 * 6 + 5] = r.ReadInt16();
					this.vertAttr[num51] = r.ReadInt32();
				}
			}
			else
			{
				UnsafeIO.ReadMassive<Vector3>(s, this.verts, this.vertexCount);
				UnsafeIO.ReadMassive<Vector2>(s, this.uvs, this.vertexCount);
				UnsafeIO.ReadMassive<Vector2>(s, this.uv2s, this.vertexCount);
				UnsafeIO.ReadInt32Array(s, this.vkeys, this.vertexCount);
				UnsafeIO.ReadInt16Array(s, this.vAdjs, this.vertexCount * 6);
				UnsafeIO.ReadInt32Array(s, this.vertAttr, this.vertexCount);
			}
			// Point indices are not stored and are rebuilt as the identity list.
			this._gen_points_topo_indices(this.vertexCount);
			int num52 = r.ReadInt32();
			this.vertsq = new short[num52];
			if (num <= 3)
			{
				for (int num53 = 0; num53 < num52; num53++)
				{
					this.vertsq[num53] = r.ReadInt16();
				}
			}
			else
			{
				UnsafeIO.ReadInt16Array(s, this.vertsq, num52);
			}
			num52 = r.ReadInt32();
			this.vertsqOffset = new int[num52];
			for (int num54 = 0; num54 < num52; num54++)
			{
				// Offsets are stored as 16-bit values, matching Export.
				this.vertsqOffset[num54] = (int)r.ReadInt16();
			}
			Assert.True(this.vertsqOffset.Length == this.nodes.Count + 1);
			num52 = r.ReadInt32();
			this.nodecps = new int[num52];
			for (int num55 = 0; num55 < num52; num55++)
			{
				this.nodecps[num55] = r.ReadInt32();
			}
			Assert.True(this.nodecps.Length == this.nodes.Count + 1);
		}
		// Builds the mesh and material from whatever the branch produced; for versions 0 and 1
		// this runs after GenerateGeometry.
		this.GenerateModelObjects();
	}

	/// <summary>
	/// Writes blueprint version 2: identity, color and the node id ring, with no layer id and no
	/// geometry. ImportFromBlueprint takes the layer from its caller and rebuilds the outline from
	/// frames.
	/// </summary>
	public void ExportAsBlueprint(BinaryWriter w)
	{
		int num = 2;
		w.Write(num);
		w.Write(this.id);
		w.Write(this.protoId);
		w.Write(this.randSeed);
		w.Write(this.color.r);
		w.Write(this.color.g);
		w.Write(this.color.b);
		w.Write(this.color.a);
		w.Write(this.nodes.Count);
		for (int i = 0; i < this.nodes.Count; i++)
		{
			w.Write(this.nodes[i].id);
		}
	}

	/// <summary>
	/// Reads ExportAsBlueprint data into the given layer. Version 2 and above carry color; older
	/// data keeps the SetEmpty color. Unlike Import, it rebuilds the outline from the current
	/// frames' segment points and then runs GenerateGeometry and GenerateModelObjects, so node
	/// positions in the target layer decide the shape.
	/// </summary>
	public void ImportFromBlueprint(BinaryReader r, DysonSphere dysonSphere, int _layerId)
	{
		this.SetEmpty();
		this.layerId = _layerId;
		int num = r.ReadInt32();
		this.id = r.ReadInt32();
		this.protoId = r.ReadInt32();
		this.randSeed = r.ReadInt32();
		if (num >= 2)
		{
			this.color = default(Color32);
			this.color.r = r.ReadByte();
			this.color.g = r.ReadByte();
			this.color.b = r.ReadByte();
			this.color.a = r.ReadByte();
		}
		// Ids of the resolved nodes in ring order, used to walk the frames below.
		List<int> list = new List<int>();
		int num2 = r.ReadInt32();
		for (int i = 0; i < num2; i++)
		{
			int num3 = r.ReadInt32();
			DysonNode dysonNode = dysonSphere.FindNode(this.layerId, num3);
			Assert.NotNull(dysonNode);
			if (dysonNode != null)
			{
				this.nodeIndexMap[num3] = this.nodes.Count;
				this.nodes.Add(dysonNode);
				list.Add(dysonNode.id);
				if (!dysonNode.shells.Contains(this))
				{
					dysonNode.shells.Add(this);
				}
			}
		}
		Assert.True(this.nodeIndexMap.Count == this.nodes.Count);
		int count = this.nodes.Count;
		for (int j = 0; j < count; j++)
		{
			int num4 = j;
			int num5 = (j + 1) % count;
			DysonFrame dysonFrame = DysonNode.FrameBetween(this.nodes[num4], this.nodes[num5]);
			Assert.NotNull(dysonFrame);
			this.frames.Add(dysonFrame);
		}
		// nodePool is indexed directly by node id.
		DysonNode[] nodePool = dysonSphere.layersIdBased[this.layerId].nodePool;
		for (int k = 0; k < list.Count; k++)
		{
			// k % list.Count equals k inside this loop; the next index wraps, so the last node
			// pairs with the first.
			DysonNode dysonNode2 = nodePool[list[k % list.Count]];
			DysonNode dysonNode3 = nodePool[list[(k + 1) % list.Count]];
			DysonFrame dysonFrame2 = DysonNode.FrameBetween(dysonNode2, dysonNode3);
			List<Vector3> segments = dysonFrame2.GetSegments();
			// Segments are appended in travel order from dysonNode2 to dysonNode3, reversed when
			// the frame runs the other way. Dropping the last point, or index 0 when reversed,
			// means each corner is contributed once, by the edge that starts there. For example,
			// segments s0..s4 give s0..s3 forward or s4..s1 reversed.
			if (dysonNode2 == dysonFrame2.nodeA)
			{
				for (int l = 0; l < segments.Count - 1; l++)
				{
					this.polygon.Add(segments[l]);
				}
			}
			else
			{
				for (int m = segments.Count - 1; m >= 1; m--)
				{
					this.polygon.Add(segments[m]);
				}
			}
		}
		this.GenerateGeometry();
		this.GenerateModelObjects();
	}

	/// <summary>
	/// Unlike SetEmpty, this also drops the reusable containers; a later SetEmpty call recreates
	/// them.
	/// </summary>
	public void Free()
	{
		this.SetEmpty();
		this.polygon = null;
		this.nodes = null;
		this.frames = null;
		this.nodeIndexMap = null;
		this.nodeProgressArr = null;
		this.polygonArr = null;
		this.polygonNArr = null;
	}

	/// <summary>
	/// Adds one built point to the node at nodeIndex and one to the total in the last slot, and
	/// returns true. It does not compare the count with the node's capacity.
	/// </summary>
	public bool Construct(int nodeIndex, bool fastBuild = false)
	{
		this.nodecps[nodeIndex]++;
		this.nodecps[this.nodecps.Length - 1]++;
		return true;
	}

	/// <summary>
	/// Packs grid coordinates into one int. + binds tighter than &lt;&lt;, so this is ((x + 10000)
	/// &lt;&lt; 16) | (y + 10000); for example, (2, −3) gives 10002·65536 | 9997. Adding 65536
	/// steps x by one and adding 1 steps y, which the neighbour offsets rely on. y + 10000 must
	/// stay within 0..65535.
	/// </summary>
	private static int _get_key(int x, int y)
	{
		return x + 10000 << 16 | y + 10000;
	}

	/// <summary>
	/// Identity index list 0..n−1, used as the mesh's point indices.
	/// </summary>
	private void _gen_points_topo_indices(int vert_cnt)
	{
		this.indices = new int[vert_cnt];
		for (int i = 0; i < vert_cnt; i++)
		{
			this.indices[i] = i;
		}
	}

	/// <summary>
	/// Ray-cast inside test that uses the frame from the last GenerateGeometry. For each edge, the
	/// point moves along raydir to the edge's plane through the origin (only t &gt;= 0 counts) and
	/// is reprojected to the sphere. It counts as a crossing when it lies between the edge
	/// endpoints, which shows as a negative dot product of the vectors to them. An odd count means
	/// inside.
	/// </summary>
	private bool _is_point_in_shell(VectorLF3 vertex)
	{
		int count = this.polygon.Count;
		int num = 0;
		for (int i = 0; i < count; i++)
		{
			double num2 = -(this.polyn[i].x * vertex.x + this.polyn[i].y * vertex.y + this.polyn[i].z * vertex.z) / this.polynu[i];
			if (num2 >= 0.0)
			{
				VectorLF3 vectorLF = new VectorLF3(vertex.x + num2 * this.raydir.x, vertex.y + num2 * this.raydir.y, vertex.z + num2 * this.raydir.z).normalized;
				vectorLF.x *= this.radius;
				vectorLF.y *= this.radius;
				vectorLF.z *= this.radius;
				VectorLF3 vectorLF2 = this.polygon[i] - vectorLF;
				VectorLF3 lhs = this.polygon[(i + 1) % count] - vectorLF;
				double num3 = vectorLF2.x * lhs.x + vectorLF2.y * lhs.y + vectorLF2.z * lhs.z;
				// A zero dot counts only when the hit coincides with the edge's start point, so a
				// hit on a shared corner is counted once rather than by both edges.
				if (num3 < 0.0 || (num3 == 0.0 && vectorLF2.x == 0.0 && vectorLF2.y == 0.0 && vectorLF2.z == 0.0))
				{
					num++;
				}
			}
		}
		return (num & 1) == 1;
	}

	/// <summary>
	/// Steps one grid cell in direction 0..5, updates the packed key to match, and rescales the
	/// result onto the sphere. A grid point is center + m·w0axis − n·w1axis; 65536 changes m and 1
	/// changes n. Direction 2 (−w2axis equals −w0axis + w1axis) is therefore m−1, n−1, key − 65537.
	/// Any other direction only rescales.
	/// </summary>
	private void _get_vert_in_dir(int dir, VectorLF3 vert, out VectorLF3 result, ref int key)
	{
		switch (dir)
		{
		case 0:
			result = vert + this.w0axis;
			key += 65536;
			break;
		case 1:
			result = vert + this.w1axis;
			key--;
			break;
		case 2:
			result = vert - this.w2axis;
			key -= 65537;
			break;
		case 3:
			result = vert - this.w0axis;
			key -= 65536;
			break;
		case 4:
			result = vert - this.w1axis;
			key++;
			break;
		case 5:
			result = vert + this.w2axis;
			key += 65537;
			break;
		default:
			result = vert;
			break;
		}
		double num = Math.Sqrt(result.x * result.x + result.y * result.y + result.z * result.z);
		double num2 = this.radius / num;
		result.x *= num2;
		result.y *= num2;
		result.z *= num2;
	}

	/// <summary>
	/// Sets result[0..5] to whether each neighbour key exists in s_vmap, in the direction order of
	/// _get_vert_in_dir and vAdjs. result needs at least six slots, and s_vmap holds whatever the
	/// last GenerateGeometry on any shell left there.
	/// </summary>
	private void _has_adj_vert(int key, bool[] result)
	{
		result[0] = DysonShell.s_vmap.ContainsKey(key + 65536);
		result[1] = DysonShell.s_vmap.ContainsKey(key - 1);
		result[2] = DysonShell.s_vmap.ContainsKey(key - 65537);
		result[3] = DysonShell.s_vmap.ContainsKey(key - 65536);
		result[4] = DysonShell.s_vmap.ContainsKey(key + 1);
		result[5] = DysonShell.s_vmap.ContainsKey(key + 65537);
	}

	/// <summary>
	/// Smallest straight-line distance from vert to any outline edge chord. When the projection
	/// parameter falls outside 0..1 the nearer endpoint is used; otherwise Pythagoras on the
	/// projected length gives the perpendicular distance. An empty polygon returns double.MaxValue.
	/// </summary>
	private double _get_distance_to_polygon(VectorLF3 vert)
	{
		double num = double.MaxValue;
		for (int i = this.polygon.Count, j = 0; j < i; j++)
		{
			VectorLF3 vectorLF = this.polygon[j];
			VectorLF3 vectorLF2 = this.polygon[(j + 1) % i];
			VectorLF3 vectorLF3 = vectorLF2 - vectorLF;
			double magnitude = vectorLF3.magnitude;
			VectorLF3 vectorLF4 = vert - vectorLF;
			double num2 = (vectorLF3.x * vectorLF4.x + vectorLF3.y * vectorLF4.y + vectorLF3.z * vectorLF4.z) / vectorLF3.sqrMagnitude;
			double num7;
			if (num2 > 1.0)
			{
				num7 = (vert - vectorLF2).magnitude;
			}
			else if (num2 < 0.0)
			{
				num7 = vectorLF4.magnitude;
			}
			else
			{
				double num3 = magnitude * num2;
				num7 = Math.Sqrt(vectorLF4.sqrMagnitude - num3 * num3);
			}
			if (num7 < num)
			{
				num = num7;
			}
		}
		return num;
	}

	/// <summary>
	/// Rebuilds all grid data from polygon, frames and nodes, and each step feeds the next: axes
	/// and edge planes, grid sampling into the static maps, vertex arrays and adjacency, nearest
	/// edges and winding, node ownership and offsets, then the per-node fill order. vertexCount is
	/// set last.
	/// </summary>
	public void GenerateGeometry()
	{
		// The center is the average of frame midpoints weighted by frame length; it is projected
		// onto the sphere after the radius is known.
		VectorLF3 vectorLF = VectorLF3.zero;
		double num = 0.0;
		for (int i = 0; i < this.frames.Count; i++)
		{
			float num2 = Vector3.Distance(this.frames[i].nodeA.pos, this.frames[i].nodeB.pos);
			VectorLF3 vectorLF2 = ((VectorLF3)this.frames[i].nodeA.pos + (VectorLF3)this.frames[i].nodeB.pos) * 0.5;
			vectorLF += vectorLF2 * (double)num2;
			num += (double)num2;
		}
		// The radius comes from the first outline point rounded to one decimal, so 4000.04 becomes
		// 4000.0, and every point is rescaled to it. With an empty polygon the radius stays 1.0.
		this.radius = 1.0;
		for (int j = 0; j < this.polygon.Count; j++)
		{
			this.radius = this.polygon[0].magnitude;
			this.radius = Math.Round(this.radius * 10.0) / 10.0;
			this.polygon[j] = this.polygon[j].normalized * this.radius;
		}
		this.center = vectorLF / num;
		VectorLF3 vectorLF3 = this.center.normalized;
		this.center = vectorLF3 * this.radius;
		// Largest chord distance from the center to an outline point, used to size the grid.
		float num3 = 0f;
		for (int k = 0; k < this.polygon.Count; k++)
		{
			float num4 = Vector3.Distance(this.center, this.polygon[k]);
			if (num4 > num3)
			{
				num3 = num4;
			}
		}
		// gridScale grows with the radius to the 0.75 power, rounded and at least 1. Radius 4000
		// gives 1; radius 16000 gives 4^0.75 ≈ 2.83, so 3, with gridSize 240 and cpPerVertex 18.
		this.gridScale = (int)(Math.Pow(this.radius / 4000.0, 0.75) + 0.5);
		this.gridScale = ((this.gridScale < 1) ? 1 : this.gridScale);
		this.gridSize = (float)this.gridScale * 80f;
		this.cpPerVertex = this.gridScale * this.gridScale * 2;
		// Grid half-extent in steps: the farthest distance divided by cos30 and the cell size,
		// plus 2.5, truncated. For example, 800 / 0.866 / 80 + 2.5 ≈ 14.05 gives 14.
		int num5 = (int)((double)num3 / 0.8660254037844386 / (double)this.gridSize + 2.5);
		// Tangent frame at the center: xaxis is perpendicular to the center direction and world
		// up, and becomes world z when that result is shorter than 0.1. yaxis completes the frame.
		this.xaxis = VectorLF3.Cross(vectorLF3, Vector3.up).normalized;
		if (this.xaxis.magnitude < 0.1)
		{
			this.xaxis = new VectorLF3(0f, 0f, 1f);
		}
		this.yaxis = VectorLF3.Cross(this.xaxis, vectorLF3).normalized;
		// raydir is a fixed tangent direction that mixes xaxis and yaxis by the cosr and sinr
		// constants; every inside test casts along it.
		this.raydir = this.xaxis * 0.915662593339561 + this.yaxis * 0.40194777665596015;
		// w0axis is one cell along xaxis, and w1axis and w2axis are one cell at −60° and +60° from
		// it. Each has length gridSize, which gives a triangular lattice.
		this.w1axis = this.xaxis * (0.5 * (double)this.gridSize) - this.yaxis * (0.8660254037844386 * (double)this.gridSize);
		this.w2axis = this.xaxis * (0.5 * (double)this.gridSize) + this.yaxis * (0.8660254037844386 * (double)this.gridSize);
		this.w0axis = this.xaxis * (double)this.gridSize;
		double num6 = 0.5773502691896258;
		// The t axes are only stored, exported and passed to the material.
		this.t1axis = this.yaxis * ((double)this.gridSize * num6 * 0.5) - this.xaxis * ((double)this.gridSize * 0.5);
		this.t2axis = this.yaxis * ((double)this.gridSize * num6 * 0.5) + this.xaxis * ((double)this.gridSize * 0.5);
		this.t0axis = this.yaxis * ((double)this.gridSize / 0.8660254037844386 * 0.5);
		int count = this.polygon.Count;
		this.polyn = new VectorLF3[count];
		this.polynu = new double[count];
		// For each edge, polyn is the unit normal of the plane through the origin and both
		// endpoints. polynu is its dot product with raydir, the denominator of the ray-plane
		// intersection.
		for (int l = 0; l < count; l++)
		{
			Vector3 vector = this.polygon[l];
			Vector3 right = this.polygon[(l + 1) % count];
			this.polyn[l] = VectorLF3.Cross(vector, right).normalized;
			this.polynu[l] = this.polyn[l].x * this.raydir.x + this.polyn[l].y * this.raydir.y + this.polyn[l].z * this.raydir.z;
		}
		// The scratch maps are static, created on first use and cleared on each call, so all
		// shells share them and one GenerateGeometry must finish before another starts. s_vmap
		// holds kept points, s_outvmap the ones kept only for being near the outline, and s_ivmap
		// maps keys to vertex indices.
		if (DysonShell.s_vmap == null)
		{
			DysonShell.s_vmap = new Dictionary<int, Vector3>(16384);
		}
		if (DysonShell.s_outvmap == null)
		{
			DysonShell.s_outvmap = new Dictionary<int, Vector3>(16384);
		}
		if (DysonShell.s_ivmap == null)
		{
			DysonShell.s_ivmap = new Dictionary<int, int>(16384);
		}
		DysonShell.s_vmap.Clear();
		DysonShell.s_outvmap.Clear();
		DysonShell.s_ivmap.Clear();
		// Half a cell, the nearness threshold for points just outside the outline.
		double num7 = (double)(this.gridSize * 0.5f);
		// Limiting m and n to |m − n| ≤ num5 cuts the square of coordinates to a hexagon. Each
		// point center + m·w0axis − n·w1axis is pushed out to the sphere before testing.
		for (int m = -num5; m <= num5; m++)
		{
			for (int n = -num5; n <= num5; n++)
			{
				if (m - n <= num5 && m - n >= -num5)
				{
					VectorLF3 vectorLF4;
					vectorLF4.x = this.center.x + this.w0axis.x * (double)m - this.w1axis.x * (double)n;
					vectorLF4.y = this.center.y + this.w0axis.y * (double)m - this.w1axis.y * (double)n;
					vectorLF4.z = this.center.z + this.w0axis.z * (double)m - this.w1axis.z * (double)n;
					double num8 = this.radius / Math.Sqrt(vectorLF4.x * vectorLF4.x + vectorLF4.y * vectorLF4.y + vectorLF4.z * vectorLF4.z);
					vectorLF4.x *= num8;
					vectorLF4.y *= num8;
					vectorLF4.z *= num8;
					// Same crossing count as _is_point_in_shell, inlined.
					int num9 = 0;
					for (int num10 = 0; num10 < count; num10++)
					{
						double num11 = -(this.polyn[num10].x * vectorLF4.x + this.polyn[num10].y * vectorLF4.y + this.polyn[num10].z * vectorLF4.z) / this.polynu[num10];
						if (num11 >= 0.0)
						{
							VectorLF3 vectorLF5 = new VectorLF3(vectorLF4.x + num11 * this.raydir.x, vectorLF4.y + num11 * this.raydir.y, vectorLF4.z + num11 * this.raydir.z).normalized;
							vectorLF5.x *= this.radius;
							vectorLF5.y *= this.radius;
							vectorLF5.z *= this.radius;
							VectorLF3 vectorLF6 = this.polygon[num10] - vectorLF5;
							VectorLF3 lhs = this.polygon[(num10 + 1) % count] - vectorLF5;
							double num12 = vectorLF6.x * lhs.x + vectorLF6.y * lhs.y + vectorLF6.z * lhs.z;
							if (num12 < 0.0 || (num12 == 0.0 && vectorLF6.x == 0.0 && vectorLF6.y == 0.0 && vectorLF6.z == 0.0))
							{
								num9++;
							}
						}
					}
					if ((num9 & 1) == 1)
					{
						int num13 = DysonShell._get_key(m, n);
						DysonShell.s_vmap[num13] = vectorLF4;
					}
					else
					{
						// A point outside the outline is still kept, and marked as outer, when it
						// lies within half a cell of some edge. The distance to the edge plane
						// filters first; the distance to the nearer endpoint replaces it when the
						// foot of the perpendicular falls beyond the edge. The first matching edge
						// ends the search.
						for (int num14 = 0; num14 < count; num14++)
						{
							VectorLF3 vectorLF7 = this.polygon[num14];
							VectorLF3 vectorLF8 = this.polyn[num14];
							VectorLF3 vectorLF9 = vectorLF4 - vectorLF7;
							double num15 = vectorLF8.x * vectorLF9.x + vectorLF8.y * vectorLF9.y + vectorLF8.z * vectorLF9.z;
							double num16 = Math.Abs(num15);
							if (num16 <= num7)
							{
								VectorLF3 vectorLF10 = this.polygon[(num14 + 1) % count];
								VectorLF3 vectorLF11 = vectorLF4 - vectorLF8 * num15;
								VectorLF3 vectorLF12 = vectorLF10 - vectorLF7;
								double magnitude = vectorLF12.magnitude;
								VectorLF3 vectorLF13 = vectorLF12 / magnitude;
								VectorLF3 vectorLF14 = vectorLF11 - vectorLF7;
								double num17 = vectorLF13.x * vectorLF14.x + vectorLF13.y * vectorLF14.y + vectorLF13.z * vectorLF14.z;
								double num18 = 0.0;
								if (num17 < 0.0)
								{
									num18 = vectorLF9.magnitude;
								}
								else if (num17 > magnitude)
								{
									num18 = (vectorLF4 - vectorLF10).magnitude;
								}
								else
								{
									num18 = num16;
								}
								if (num18 <= num7)
								{
									int num19 = DysonShell._get_key(m, n);
									DysonShell.s_vmap[num19] = vectorLF4;
									DysonShell.s_outvmap[num19] = vectorLF4;
									break;
								}
							}
						}
					}
				}
			}
		}
		// Every array is sized from the kept point count, and all adjacency slots start at −1.
		int count2 = DysonShell.s_vmap.Count;
		this.verts = new Vector3[count2];
		this.uvs = new Vector2[count2];
		this.uv2s = new Vector2[count2];
		this.vkeys = new int[count2];
		this._gen_points_topo_indices(count2);
		this.vAdjs = new short[count2 * 6];
		for (int num20 = 0; num20 < this.vAdjs.Length; num20++)
		{
			this.vAdjs[num20] = -1;
		}
		int num21 = 0;
		// Vertex indices follow s_vmap's enumeration order and are recorded in s_ivmap. uv2.x is 0
		// for outer points and 1 for points inside the outline, and vkeys keeps the packed
		// coordinates.
		foreach (KeyValuePair<int, Vector3> keyValuePair in DysonShell.s_vmap)
		{
			Vector3 value = keyValuePair.Value;
			DysonShell.s_ivmap[keyValuePair.Key] = num21;
			this.verts[num21] = value;
			this.uv2s[num21].x = (float)(DysonShell.s_outvmap.ContainsKey(keyValuePair.Key) ? 0 : 1);
			this.vkeys[num21] = keyValuePair.Key;
			num21++;
		}
		// Neighbour slots 0..5 use the same key offsets as _get_vert_in_dir, and missing
		// neighbours stay −1. Indices are narrowed to short, so this layout holds only for vertex
		// indices up to 32767.
		foreach (KeyValuePair<int, int> keyValuePair2 in DysonShell.s_ivmap)
		{
			int key = keyValuePair2.Key;
			int num22 = DysonShell.s_ivmap[key];
			int num23 = key + 65536;
			int num24 = key - 1;
			int num25 = key - 65537;
			int num26 = key - 65536;
			int num27 = key + 1;
			int num28 = key + 65537;
			bool flag = DysonShell.s_ivmap.ContainsKey(num23);
			bool flag2 = DysonShell.s_ivmap.ContainsKey(num24);
			bool flag3 = DysonShell.s_ivmap.ContainsKey(num25);
			bool flag4 = DysonShell.s_ivmap.ContainsKey(num26);
			bool flag5 = DysonShell.s_ivmap.ContainsKey(num27);
			bool flag6 = DysonShell.s_ivmap.ContainsKey(num28);
			this.vAdjs[num22 * 6] = (short)(flag ? DysonShell.s_ivmap[num23] : -1);
			this.vAdjs[num22 * 6 + 1] = (short)(flag2 ? DysonShell.s_ivmap[num24] : -1);
			this.vAdjs[num22 * 6 + 2] = (short)(flag3 ? DysonShell.s_ivmap[num25] : -1);
			this.vAdjs[num22 * 6 + 3] = (short)(flag4 ? DysonShell.s_ivmap[num26] : -1);
			this.vAdjs[num22 * 6 + 4] = (short)(flag5 ? DysonShell.s_ivmap[num27] : -1);
			this.vAdjs[num22 * 6 + 5] = (short)(flag6 ? DysonShell.s_ivmap[num28] : -1);
		}
		// For each vertex, finds the nearest edge: the distance to the edge plane when the
		// projection falls within the edge, otherwise the distance to the nearer endpoint. Each
		// distance is reduced by 0.001 of the plane distance. The edge index goes into uv2.y, or
		// −1 if no edge beats the starting 2 × radius.
		int num29 = 0;
		int num30 = 0;
		for (int num31 = 0; num31 < count2; num31++)
		{
			double num32 = this.radius * 2.0;
			int num33 = -1;
			VectorLF3 lhs2 = this.verts[num31];
			for (int num34 = 0; num34 < count; num34++)
			{
				VectorLF3 vectorLF15 = this.polygon[num34];
				VectorLF3 vectorLF16 = this.polygon[(num34 + 1) % count];
				VectorLF3 vectorLF17 = this.polyn[num34];
				VectorLF3 vectorLF18 = lhs2 - vectorLF15;
				double num35 = vectorLF17.x * vectorLF18.x + vectorLF17.y * vectorLF18.y + vectorLF17.z * vectorLF18.z;
				VectorLF3 vectorLF19 = lhs2 - vectorLF17 * num35;
				VectorLF3 vectorLF20 = lhs2 - vectorLF16;
				double num36 = vectorLF17.x * vectorLF20.x + vectorLF17.y * vectorLF20.y + vectorLF17.z * vectorLF20.z;
				VectorLF3 vectorLF21 = vectorLF16 - vectorLF15;
				double magnitude2 = vectorLF21.magnitude;
				VectorLF3 vectorLF22 = vectorLF21 / magnitude2;
				VectorLF3 vectorLF23 = vectorLF19 - vectorLF15;
				double num37 = vectorLF22.x * vectorLF23.x + vectorLF22.y * vectorLF23.y + vectorLF22.z * vectorLF23.z;
				double num38 = 0.0;
				if (num37 < 0.0)
				{
					num38 = (lhs2 - vectorLF15).magnitude;
					num38 -= Math.Abs(num35) * 0.001;
				}
				else if (num37 > magnitude2)
				{
					num38 = (lhs2 - vectorLF16).magnitude;
					num38 -= Math.Abs(num36) * 0.001;
				}
				else
				{
					num38 = Math.Abs(num35);
					num38 -= Math.Abs(num35) * 0.001;
				}
				if (num38 < num32)
				{
					num32 = num38;
					num33 = num34;
				}
			}
			this.uv2s[num31].y = (float)num33;
			// Winding is voted on by at most 49 vertices inside the outline. A signed distance to
			// the nearest edge plane above 0.1 votes one way and below −0.1 the other, so points
			// within 0.1 of the plane do not vote. More positive votes set clockwise.
			if (num29 + num30 < 49 && this._is_point_in_shell(lhs2))
			{
				double num39 = VectorLF3.Dot(lhs2 - this.polygon[num33], this.polyn[num33]);
				if (num39 > 0.1)
				{
					num29++;
				}
				else if (num39 < -0.1)
				{
					num30++;
				}
			}
		}
		if (num29 > num30)
		{
			this.clockwise = true;
		}
		else
		{
			this.clockwise = false;
		}
		// Each vertex goes to the node with the smallest squared distance plus the cyclic gap
		// between that node's index and the vertex index modulo the node count. The gap is at most
		// half the count. vertAttr keeps the owner id, and vertsqOffset first counts the vertices
		// per node.
		this.vertAttr = new int[count2];
		this.vertsq = new short[count2];
		this.vertsqOffset = new int[this.nodes.Count + 1];
		int num40 = this.nodes.Count;
		int num41 = num40 / 2;
		for (int num42 = 0; num42 < count2; num42++)
		{
			Vector3 lhs3 = this.verts[num42];
			double num43 = double.MaxValue;
			int key2 = 0;
			int num44 = 0;
			int num45 = num42 + 479001600;
			for (int num46 = 0; num46 < num40; num46++)
			{
				int num47 = num45 % num40 - num46;
				if (num47 < 0)
				{
					num47 = -num47;
				}
				if (num47 > num41)
				{
					num47 = num40 - num47;
				}
				double num48 = (double)(lhs3 - this.nodes[num46].pos).sqrMagnitude;
				num48 += (double)num47;
				if (num48 < num43)
				{
					num43 = num48;
					key2 = this.nodes[num46].id;
					num44 = num46;
				}
			}
			this.vertAttr[num42] = key2;
			this.vertsqOffset[num44]++;
		}
		// Turns the counts into start offsets from the back using the running total. For example,
		// counts [3,2,4,0] with total 9 become [0,3,5,9], so the last slot equals the vertex
		// count.
		int num49 = 0;
		for (int num50 = 0; num50 < this.vertsqOffset.Length; num50++)
		{
			num49 += this.vertsqOffset[num50];
		}
		Assert.True(num49 == count2);
		for (int num51 = this.vertsqOffset.Length - 1; num51 >= 0; num51--)
		{
			this.vertsqOffset[num51] = num49;
			if (num51 > 0)
			{
				num49 -= this.vertsqOffset[num51 - 1];
			}
		}
		Assert.Zero(num49);
		// Fill order per node: the open list is seeded at the node's nearest owned vertex that has
		// any neighbour. Random open vertices are then popped using one seed stream that starts at
		// randSeed and runs through all nodes, so the same seed and geometry give the same order.
		// Each popped vertex takes the next place in the node's vertsq slice.
		this._openListPrepare();
		int num52 = this.randSeed;
		for (int num53 = 0; num53 < num40; num53++)
		{
			Vector3 pos = this.nodes[num53].pos;
			int id = this.nodes[num53].id;
			float num54 = float.MaxValue;
			int num55 = -1;
			for (int num56 = 0; num56 < count2; num56++)
			{
				if (this.vertAttr[num56] == id && (this.vAdjs[num56 * 6] >= 0 || this.vAdjs[num56 * 6 + 1] >= 0 || this.vAdjs[num56 * 6 + 2] >= 0 || this.vAdjs[num56 * 6 + 3] >= 0 || this.vAdjs[num56 * 6 + 4] >= 0 || this.vAdjs[num56 * 6 + 5] >= 0))
				{
					float sqrMagnitude = (this.verts[num56] - pos).sqrMagnitude;
					if (sqrMagnitude < num54)
					{
						num54 = sqrMagnitude;
						num55 = num56;
					}
				}
			}
			if (num55 >= 0)
			{
				this._openListAdd(num55);
			}
			// Start and length of this node's vertsq slice. uvs.y records the rank over that
			// length, so the last placed vertex gets 1.
			int num57 = this.vertsqOffset[num53];
			int num58 = this.vertsqOffset[num53 + 1] - this.vertsqOffset[num53];
			double num59 = 0.0;
			int num60;
			bool exhausted = false;
			do
			{
				// Stops when the slice is full or the open list runs dry. The assert below checks
				// that the list is empty whenever the slice filled exactly.
				num60 = this._traverseRandomVertex(this.nodes[num53].id, ref num52);
				if (num60 < 0)
				{
					exhausted = true;
					break;
				}
				this.vertsq[num57++] = (short)num60;
				num59 += 1.0;
				this.uvs[num60].x = (float)num53;
				this.uvs[num60].y = (float)(num59 / (double)num58);
			}
			while (num57 != this.vertsqOffset[num53 + 1]);
			if (!exhausted)
			{
				Assert.Zero(this._tmp_openCount);
			}
			// Owned vertices the fill did not reach, such as a separate patch, are appended in
			// index order. _tmp_marked, which _openListClear leaves set, shows which ones are
			// already placed.
			if (num57 < this.vertsqOffset[num53 + 1])
			{
				for (int num61 = 0; num61 < count2; num61++)
				{
					if (this.vertAttr[num61] == id && !this._tmp_marked[num61])
					{
						this.vertsq[num57++] = (short)num61;
						num59 += 1.0;
						this.uvs[num61].x = (float)num53;
						this.uvs[num61].y = (float)(num59 / (double)num58);
					}
				}
			}
			// Together these require the slice to be filled exactly.
			Assert.False(num57 > this.vertsqOffset[num53 + 1]);
			Assert.False(num57 < this.vertsqOffset[num53 + 1]);
			this._openListClear();
		}
		this._openListFree();
		this.vertexCount = count2;
	}

	/// <summary>
	/// Builds the point mesh from verts, uvs and uv2s. uv3 holds the grid coordinates decoded from
	/// vkeys, so key 10002·65536 | 9997 decodes to (2, −3). It then reloads the material, fills the
	/// outline arrays and pushes material values. verts, vkeys, indices, polyn and vertsqOffset
	/// must already be in place.
	/// </summary>
	public void GenerateModelObjects()
	{
		Vector2[] array = new Vector2[this.vertexCount];
		for (int i = 0; i < this.vertexCount; i++)
		{
			int num = (this.vkeys[i] >> 16) - 10000;
			int num2 = (int)((this.vkeys[i] & 65535) - 10000);
			array[i].x = (float)num;
			array[i].y = (float)num2;
		}
		if (this.mesh == null)
		{
			this.mesh = new Mesh();
		}
		else
		{
			this.mesh.Clear();
		}
		this.mesh.vertices = this.verts;
		this.mesh.uv = this.uvs;
		this.mesh.uv2 = this.uv2s;
		this.mesh.uv3 = array;
		// 16-bit indices cover point indices up to 65535.
		this.mesh.indexFormat = IndexFormat.UInt16;
		this.mesh.SetIndices(this.indices, MeshTopology.Points, 0, false);
		// Bounds are set to a 2,000,000-unit cube around the origin rather than computed from the
		// points.
		this.mesh.bounds = new Bounds(Vector3.zero, new Vector3(2000000f, 2000000f, 2000000f));
		this.SetProtoId(this.protoId);
		int count = this.polygon.Count;
		// The shader arrays have POLY_MAX slots and hold the outline three times in a row, points
		// and normals together, cut off at 768. For example, 5 points fill slots 0–14 with three
		// copies of the ring; the remaining slots stay zero.
		this.polygonArr = new Vector4[768];
		this.polygonNArr = new Vector4[768];
		for (int j = 0; j < count && j < 768; j++)
		{
			this.polygonArr[j].x = (float)this.polygon[j].x;
			this.polygonArr[j].y = (float)this.polygon[j].y;
			this.polygonArr[j].z = (float)this.polygon[j].z;
			this.polygonNArr[j].x = (float)this.polyn[j].x;
			this.polygonNArr[j].y = (float)this.polyn[j].y;
			this.polygonNArr[j].z = (float)this.polyn[j].z;
			int num3 = j + count;
			if (num3 < 768)
			{
				this.polygonArr[num3] = this.polygonArr[j];
				this.polygonNArr[num3] = this.polygonNArr[j];
			}
		}
		for (int k = 0; k < count; k++)
		{
			int num2 = k + count + count;
			if (num2 < 768)
			{
				this.polygonArr[num2].x = (float)this.polygon[k].x;
				this.polygonArr[num2].y = (float)this.polygon[k].y;
				this.polygonArr[num2].z = (float)this.polygon[k].z;
				this.polygonNArr[num2].x = (float)this.polyn[k].x;
				this.polygonNArr[num2].y = (float)this.polyn[k].y;
				this.polygonNArr[num2].z = (float)this.polyn[k].z;
			}
		}
		this.SetMaterialStaticVars();
		// Progress counts are created here when no import supplied them, as after
		// ImportFromBlueprint, so progress starts at zero.
		if (this.nodecps == null)
		{
			this.nodecps = new int[this.nodes.Count + 1];
		}
		this.nodeProgressArr = new float[768];
		this.SetMaterialDynamicVars();
	}

	/// <summary>
	/// Inside test that needs no earlier GenerateGeometry. It builds its own frame from the
	/// normalized sum of the outline points, scales the point to the first outline point's radius,
	/// and ray-casts as _is_point_in_shell does. An empty outline, or a point within 0.01 of the
	/// origin, returns false. Edge planes are cached in _tmp_polyn and _tmp_polynu and rebuilt only
	/// when the cached length differs from the outline count.
	/// </summary>
	public bool IsPointInShell(VectorLF3 vertex)
	{
		if (this.polygon == null || this.polygon.Count <= 0)
		{
			return false;
		}
		if ((double)vertex.sqrMagnitude < 0.0001)
		{
			return false;
		}
		double magnitude = this.polygon[0].magnitude;
		vertex = vertex.normalized * magnitude;
		int count = this.polygon.Count;
		VectorLF3 vectorLF = VectorLF3.zero;
		for (int i = 0; i < count; i++)
		{
			vectorLF += this.polygon[i];
		}
		vectorLF = vectorLF.normalized;
		VectorLF3 rhs = VectorLF3.Cross(vectorLF, Vector3.up).normalized;
		if (rhs.magnitude < 0.1)
		{
			rhs = new VectorLF3(0f, 0f, 1f);
		}
		VectorLF3 lhs = VectorLF3.Cross(rhs, vectorLF).normalized;
		VectorLF3 vectorLF2 = rhs * 0.915662593339561 + lhs * 0.40194777665596015;
		if (this._tmp_polyn == null || this._tmp_polynu == null || this._tmp_polyn.Length != count || this._tmp_polynu.Length != count)
		{
			this._tmp_polyn = new VectorLF3[count];
			this._tmp_polynu = new double[count];
			for (int j = 0; j < count; j++)
			{
				Vector3 vector = this.polygon[j];
				Vector3 right = this.polygon[(j + 1) % count];
				this._tmp_polyn[j] = VectorLF3.Cross(vector, right).normalized;
				this._tmp_polynu[j] = this._tmp_polyn[j].x * vectorLF2.x + this._tmp_polyn[j].y * vectorLF2.y + this._tmp_polyn[j].z * vectorLF2.z;
			}
		}
		int num = 0;
		for (int k = 0; k < count; k++)
		{
			double num2 = -(this._tmp_polyn[k].x * vertex.x + this._tmp_polyn[k].y * vertex.y + this._tmp_polyn[k].z * vertex.z) / this._tmp_polynu[k];
			if (num2 >= 0.0)
			{
				VectorLF3 vectorLF3 = new VectorLF3(vertex.x + num2 * vectorLF2.x, vertex.y + num2 * vectorLF2.y, vertex.z + num2 * vectorLF2.z).normalized;
				vectorLF3.x *= magnitude;
				vectorLF3.y *= magnitude;
				vectorLF3.z *= magnitude;
				VectorLF3 vectorLF4 = this.polygon[k] - vectorLF3;
				VectorLF3 lhs2 = this.polygon[(k + 1) % count] - vectorLF3;
				double num3 = vectorLF4.x * lhs2.x + vectorLF4.y * lhs2.y + vectorLF4.z * lhs2.z;
				if (num3 < 0.0 || (num3 == 0.0 && vectorLF4.x == 0.0 && vectorLF4.y == 0.0 && vectorLF4.z == 0.0))
				{
					num++;
				}
			}
		}
		return (num & 1) == 1;
	}

	/// <summary>
	/// Scratch for the fill, sized to the vertex count. Because a marked vertex is never reopened,
	/// each vertex enters the list at most once and the capacity is enough.
	/// </summary>
	public void _openListPrepare()
	{
		this._tmp_openList = new int[this.verts.Length];
		this._tmp_opened = new bool[this.verts.Length];
		this._tmp_marked = new bool[this.verts.Length];
		this._tmp_openCount = 0;
	}

	/// <summary>
	/// Resets the open list between nodes but keeps _tmp_marked, which records placed vertices for
	/// the whole shell.
	/// </summary>
	public void _openListClear()
	{
		Array.Clear(this._tmp_openList, 0, this._tmp_openList.Length);
		Array.Clear(this._tmp_opened, 0, this._tmp_opened.Length);
		this._tmp_openCount = 0;
	}

	public void _openListFree()
	{
		this._tmp_openList = null;
		this._tmp_opened = null;
		this._tmp_marked = null;
		this._tmp_openCount = 0;
	}

	/// <summary>
	/// Adds a vertex only if it is not already open.
	/// </summary>
	public void _openListAdd(int vidx)
	{
		if (!this._tmp_opened[vidx])
		{
			this._tmp_openList[this._tmp_openCount++] = vidx;
			this._tmp_opened[vidx] = true;
		}
	}

	/// <summary>
	/// Removes the slot at listIndex by shifting later entries down, which keeps their order.
	/// Out-of-range indices are ignored.
	/// </summary>
	public void _openListRemove(int listIndex)
	{
		if (listIndex >= 0 && listIndex < this._tmp_openCount)
		{
			int num = this._tmp_openList[listIndex];
			this._tmp_opened[num] = false;
			if (listIndex < this._tmp_openCount - 1)
			{
				Array.Copy(this._tmp_openList, listIndex + 1, this._tmp_openList, listIndex, this._tmp_openCount - listIndex - 1);
			}
			this._tmp_openCount--;
		}
	}

	/// <summary>
	/// Pops a random open vertex: the slot comes from RandomTable.Integer over the open count, with
	/// the seed passed by ref. The vertex is marked, and each neighbour that exists, is unmarked
	/// and not open, and belongs to node id attr is opened. Returns −1 when nothing is open.
	/// Neighbours are written straight into the list, which is enough because each vertex opens at
	/// most once.
	/// </summary>
	public int _traverseRandomVertex(int attr, ref int seed)
	{
		int num = -1;
		if (this._tmp_openCount > 0)
		{
			int num2 = RandomTable.Integer(ref seed, this._tmp_openCount);
			int num3 = this._tmp_openList[num2];
			this._openListRemove(num2);
			this._tmp_marked[num3] = true;
			num = num3;
			int num4 = (int)this.vAdjs[num3 * 6];
			if (num4 >= 0 && !this._tmp_marked[num4] && !this._tmp_opened[num4] && this.vertAttr[num4] == attr)
			{
				this._tmp_openList[this._tmp_openCount++] = num4;
				this._tmp_opened[num4] = true;
			}
			int num5 = (int)this.vAdjs[num3 * 6 + 1];
			if (num5 >= 0 && !this._tmp_marked[num5] && !this._tmp_opened[num5] && this.vertAttr[num5] == attr)
			{
				this._tmp_openList[this._tmp_openCount++] = num5;
				this._tmp_opened[num5] = true;
			}
			int num6 = (int)this.vAdjs[num3 * 6 + 2];
			if (num6 >= 0 && !this._tmp_marked[num6] && !this._tmp_opened[num6] && this.vertAttr[num6] == attr)
			{
				this._tmp_openList[this._tmp_openCount++] = num6;
				this._tmp_opened[num6] = true;
			}
			int num7 = (int)this.vAdjs[num3 * 6 + 3];
			if (num7 >= 0 && !this._tmp_marked[num7] && !this._tmp_opened[num7] && this.vertAttr[num7] == attr)
			{
				this._tmp_openList[this._tmp_openCount++] = num7;
				this._tmp_opened[num7] = true;
			}
			int num8 = (int)this.vAdjs[num3 * 6 + 4];
			if (num8 >= 0 && !this._tmp_marked[num8] && !this._tmp_opened[num8] && this.vertAttr[num8] == attr)
			{
				this._tmp_openList[this._tmp_openCount++] = num8;
				this._tmp_opened[num8] = true;
			}
			int num9 = (int)this.vAdjs[num3 * 6 + 5];
			if (num9 >= 0 && !this._tmp_marked[num9] && !this._tmp_opened[num9] && this.vertAttr[num9] == attr)
			{
				this._tmp_openList[this._tmp_openCount++] = num9;
				this._tmp_opened[num9] = true;
			}
		}
		return num;
	}

	/// <summary>
	/// Pushes the values fixed by geometry. It needs the material from SetProtoId and the outline
	/// arrays from GenerateModelObjects. The stencil is layerId + 200, and _Clockwise is +1 or −1.
	/// </summary>
	public void SetMaterialStaticVars()
	{
		this.material.SetInt("_LayerId", this.layerId);
		this.material.SetInt("_Stencil", this.layerId + 200);
		this.material.SetVector("_Center", new UnityEngine.Vector4((float)this.center.x, (float)this.center.y, (float)this.center.z, 0f));
		this.material.SetFloat("_Radius", (float)this.radius);
		this.material.SetFloat("_Scale", (float)this.gridScale);
		this.material.SetFloat("_GridSize", this.gridSize);
		this.material.SetVector("_t0Axis", new UnityEngine.Vector4((float)this.t0axis.x, (float)this.t0axis.y, (float)this.t0axis.z, 0f));
		this.material.SetVector("_t1Axis", new UnityEngine.Vector4((float)this.t1axis.x, (float)this.t1axis.y, (float)this.t1axis.z, 0f));
		this.material.SetVector("_t2Axis", new UnityEngine.Vector4((float)this.t2axis.x, (float)this.t2axis.y, (float)this.t2axis.z, 0f));
		this.material.SetVector("_RayDir", new UnityEngine.Vector4((float)this.raydir.x, (float)this.raydir.y, (float)this.raydir.z, 0f));
		this.material.SetFloat("_PolyCount", (float)this.polygon.Count);
		this.material.SetVectorArray("_PolygonArr", this.polygonArr);
		this.material.SetVectorArray("_PolygonNArr", this.polygonNArr);
		this.material.SetFloat("_Clockwise", (float)(this.clockwise ? 1 : -1));
		this.material.SetColor("_SunColor", this.dysonSphere.sunColor);
		this.material.SetColor("_DysonEmission", this.dysonSphere.emissionColor);
	}

	/// <summary>
	/// Per-node progress is nodecps over the node's vertex count times cpPerVertex, for up to 768
	/// nodes. The slot after the last node gets the total over vertexCount × cpPerVertex, read from
	/// the final offset, when it fits. Color is packed as A, B, G, R bytes from high to low, so r =
	/// 255, a = 255 gives 0xFF0000FF.
	/// </summary>
	public void SetMaterialDynamicVars()
	{
		int num = this.nodecps.Length - 1;
		for (int i = 0; i < num && i < 768; i++)
		{
			this.nodeProgressArr[i] = (float)((double)this.nodecps[i] / (double)((this.vertsqOffset[i + 1] - this.vertsqOffset[i]) * this.cpPerVertex));
		}
		if (this.nodecps.Length <= 768)
		{
			this.nodeProgressArr[num] = (float)((double)this.nodecps[num] / (double)(this.vertsqOffset[num] * this.cpPerVertex));
		}
		this.material.SetFloat("_State", this.state);
		int value = (int)this.color.a << 24 | (int)this.color.b << 16 | (int)this.color.g << 8 | (int)this.color.r;
		this.material.SetInt("_Color32Int", value);
		this.material.SetFloatArray("_NodeProgressArr", this.nodeProgressArr);
	}

	public DysonSphere dysonSphere;

	public DysonSphereLayer parentLayer;

	public int id;

	public int protoId;

	public int layerId;

	public int randSeed;

	public Color32 color;

	/// <summary>
	/// Corner nodes in ring order; frames[k] joins nodes[k] and nodes[k+1].
	/// </summary>
	public List<DysonNode> nodes;

	public List<DysonFrame> frames;

	public Dictionary<int, int> nodeIndexMap;

	public int vertexCount;

	public Vector3[] verts;

	/// <summary>
	/// x is the owning node's index, y the vertex's fill rank as a fraction of that node's vertex
	/// count.
	/// </summary>
	public Vector2[] uvs;

	/// <summary>
	/// x is 1 inside the outline and 0 in the outer band; y is the nearest edge index.
	/// </summary>
	public Vector2[] uv2s;

	/// <summary>
	/// Packed grid coordinates from _get_key.
	/// </summary>
	public int[] vkeys;

	public int[] indices;

	/// <summary>
	/// Six neighbour vertex indices per vertex in direction order, −1 when missing.
	/// </summary>
	public short[] vAdjs;

	/// <summary>
	/// Id of the node that owns each vertex.
	/// </summary>
	public int[] vertAttr;

	/// <summary>
	/// Vertex indices grouped by node in fill order; node k's slice runs from vertsqOffset[k] to
	/// vertsqOffset[k+1].
	/// </summary>
	public short[] vertsq;

	public int[] vertsqOffset;

	/// <summary>
	/// Built points per node, with their total in the last slot.
	/// </summary>
	public int[] nodecps;

	/// <summary>
	/// Passed to the material as _State.
	/// </summary>
	public uint state;

	public const float kRefGridSize = 80f;

	public const int kRefCpPerVertex = 2;

	/// <summary>
	/// Cell edge length: gridScale × kRefGridSize.
	/// </summary>
	public float gridSize;

	/// <summary>
	/// Points per vertex: 2 × gridScale², so 2 at scale 1 and 8 at scale 2.
	/// </summary>
	public int cpPerVertex;

	public List<VectorLF3> polygon;

	/// <summary>
	/// Unit normals of each edge's plane through the origin.
	/// </summary>
	private VectorLF3[] polyn;

	/// <summary>
	/// Each normal's dot product with raydir, the divisor of the ray tests.
	/// </summary>
	private double[] polynu;

	/// <summary>
	/// True when the winding vote in GenerateGeometry favours the positive side of the edge planes.
	/// </summary>
	private bool clockwise;

	private double radius;

	/// <summary>
	/// Weighted frame midpoint, projected onto the sphere of radius.
	/// </summary>
	private VectorLF3 center;

	private VectorLF3 xaxis;

	private VectorLF3 yaxis;

	/// <summary>
	/// Grid step vectors; a point is center + m·w0axis − n·w1axis.
	/// </summary>
	private VectorLF3 w0axis;

	private VectorLF3 w1axis;

	private VectorLF3 w2axis;

	private VectorLF3 t0axis;

	private VectorLF3 t1axis;

	private VectorLF3 t2axis;

	private VectorLF3 raydir;

	private const double cos30 = 0.8660254037844386;

	private const double sin30 = 0.5;

	private const double cosr = 0.915662593339561;

	private const double sinr = 0.40194777665596015;

	public Mesh mesh;

	public Material material;

	/// <summary>
	/// Slot count of the shader arrays for the outline and node progress.
	/// </summary>
	private const int POLY_MAX = 768;

	private float[] nodeProgressArr;

	private Vector4[] polygonArr;

	private Vector4[] polygonNArr;

	/// <summary>
	/// Kept grid points by packed key, shared by all shells during GenerateGeometry.
	/// </summary>
	private static Dictionary<int, Vector3> s_vmap;

	private static Dictionary<int, Vector3> s_outvmap;

	private static Dictionary<int, int> s_ivmap;

	/// <summary>
	/// Edge planes cached by IsPointInShell and rebuilt when the outline count changes.
	/// </summary>
	private VectorLF3[] _tmp_polyn;

	private double[] _tmp_polynu;

	/// <summary>
	/// Flood-fill scratch, valid only from _openListPrepare to _openListFree inside
	/// GenerateGeometry.
	/// </summary>
	public int[] _tmp_openList;

	public bool[] _tmp_opened;

	public bool[] _tmp_marked;

	public int _tmp_openCount;
}
