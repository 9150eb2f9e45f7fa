/*
 * Collects per-instance records for eight kinds of solid gizmo meshes and draws each kind with one
 * indirect instanced call. Each index 0 to 7 ties together a mesh, a material, a list of
 * ConnGizmoObj records and a GPU buffer. Lists 0 to 2 are rebuilt on every Update from the
 * factory's prebuild belts and from the cursor graph. Lists 3 to 7 keep whatever the Add methods
 * put in until their Clear method runs. Update uploads every list to its buffer; Draw then fills
 * the argument buffer, binds each buffer to its material and issues the draws, so Update must come
 * first in a frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class ConnGizmoRenderer
{
	/// <summary>
	/// Meshes and materials are taken by index from the shared builtin config, so slot n of both
	/// config arrays is paired with list n and buffer n below. Both arrays need at least eight
	/// entries.
	/// </summary>
	public ConnGizmoRenderer()
	{
		this.mesh_0 = Configs.builtin.solidGizmoMeshes[0];
		this.mesh_1 = Configs.builtin.solidGizmoMeshes[1];
		this.mesh_2 = Configs.builtin.solidGizmoMeshes[2];
		this.mesh_3 = Configs.builtin.solidGizmoMeshes[3];
		this.mesh_4 = Configs.builtin.solidGizmoMeshes[4];
		this.mesh_5 = Configs.builtin.solidGizmoMeshes[5];
		this.mesh_6 = Configs.builtin.solidGizmoMeshes[6];
		this.mesh_7 = Configs.builtin.solidGizmoMeshes[7];

		this.mat_0 = Configs.builtin.solidGizmoMats[0];
		this.mat_1 = Configs.builtin.solidGizmoMats[1];
		this.mat_2 = Configs.builtin.solidGizmoMats[2];
		this.mat_3 = Configs.builtin.solidGizmoMats[3];
		this.mat_4 = Configs.builtin.solidGizmoMats[4];
		this.mat_5 = Configs.builtin.solidGizmoMats[5];
		this.mat_6 = Configs.builtin.solidGizmoMats[6];
		this.mat_7 = Configs.builtin.solidGizmoMats[7];

		// The materials are shared config assets, so any buffer still bound to them is cleared
		// here; Draw binds this renderer's own buffers later.
		this.mat_0.SetBuffer("_ObjBuffer", null);
		this.mat_1.SetBuffer("_ObjBuffer", null);
		this.mat_2.SetBuffer("_ObjBuffer", null);
		this.mat_3.SetBuffer("_ObjBuffer", null);
		this.mat_4.SetBuffer("_ObjBuffer", null);
		this.mat_5.SetBuffer("_ObjBuffer", null);
		this.mat_6.SetBuffer("_ObjBuffer", null);
		this.mat_7.SetBuffer("_ObjBuffer", null);

		// A buffer stride of 36 bytes must equal the size of ConnGizmoObj, which fits the pos,
		// rot, size and color fields used here (12 + 16 + 4 + 4). Capacities differ per slot, and
		// Update uploads at most that many records.
		this.objs_0 = new List<ConnGizmoObj>(1024);
		this.cbuffer_0 = new ComputeBuffer(32768, 36, ComputeBufferType.Default);
		this.objs_1 = new List<ConnGizmoObj>(1024);
		this.cbuffer_1 = new ComputeBuffer(524288, 36, ComputeBufferType.Default);
		this.objs_2 = new List<ConnGizmoObj>(1024);
		this.cbuffer_2 = new ComputeBuffer(524288, 36, ComputeBufferType.Default);
		this.objs_3 = new List<ConnGizmoObj>(1024);
		this.cbuffer_3 = new ComputeBuffer(16384, 36, ComputeBufferType.Default);
		this.objs_4 = new List<ConnGizmoObj>(1024);
		this.cbuffer_4 = new ComputeBuffer(16384, 36, ComputeBufferType.Default);
		this.objs_5 = new List<ConnGizmoObj>(1024);
		this.cbuffer_5 = new ComputeBuffer(524288, 36, ComputeBufferType.Default);
		this.objs_6 = new List<ConnGizmoObj>(1024);
		this.cbuffer_6 = new ComputeBuffer(524288, 36, ComputeBufferType.Default);
		this.objs_7 = new List<ConnGizmoObj>(1024);
		this.cbuffer_7 = new ComputeBuffer(32768, 36, ComputeBufferType.Default);

		// Holds eight groups of five indirect draw arguments (index count, instance count, start
		// index, base vertex, start instance), which makes 40 ints of 4 bytes. Draw n reads its
		// group from byte offset n * 20.
		this.argBuffer = new ComputeBuffer(40, 4, ComputeBufferType.IndirectArguments);

		this.cursorGizmoGraph = new ConnGizmoGraph();
	}

	/// <summary>
	/// A ComputeBuffer's GPU memory is only freed by Release, so each buffer is released and then
	/// nulled, and the null checks let Destroy run twice. Afterwards Update, Draw and the Add
	/// methods must not be called, because the lists are null.
	/// </summary>
	public void Destroy()
	{
		if (this.objs_0 != null)
		{
			this.objs_0.Clear();
			this.objs_0 = null;
		}
		if (this.cbuffer_0 != null)
		{
			this.cbuffer_0.Release();
			this.cbuffer_0 = null;
		}
		if (this.objs_1 != null)
		{
			this.objs_1.Clear();
			this.objs_1 = null;
		}
		if (this.cbuffer_1 != null)
		{
			this.cbuffer_1.Release();
			this.cbuffer_1 = null;
		}
		if (this.objs_2 != null)
		{
			this.objs_2.Clear();
			this.objs_2 = null;
		}
		if (this.cbuffer_2 != null)
		{
			this.cbuffer_2.Release();
			this.cbuffer_2 = null;
		}
		if (this.objs_3 != null)
		{
			this.objs_3.Clear();
			this.objs_3 = null;
		}
		if (this.cbuffer_3 != null)
		{
			this.cbuffer_3.Release();
			this.cbuffer_3 = null;
		}
		if (this.objs_4 != null)
		{
			this.objs_4.Clear();
			this.objs_4 = null;
		}
		if (this.cbuffer_4 != null)
		{
			this.cbuffer_4.Release();
			this.cbuffer_4 = null;
		}
		if (this.objs_5 != null)
		{
			this.objs_5.Clear();
			this.objs_5 = null;
		}
		if (this.cbuffer_5 != null)
		{
			this.cbuffer_5.Release();
			this.cbuffer_5 = null;
		}
		if (this.objs_6 != null)
		{
			this.objs_6.Clear();
			this.objs_6 = null;
		}
		if (this.cbuffer_6 != null)
		{
			this.cbuffer_6.Release();
			this.cbuffer_6 = null;
		}
		if (this.objs_7 != null)
		{
			this.objs_7.Clear();
			this.objs_7 = null;
		}
		if (this.cbuffer_7 != null)
		{
			this.cbuffer_7.Release();
			this.cbuffer_7 = null;
		}
		if (this.argBuffer != null)
		{
			this.argBuffer.Release();
			this.argBuffer = null;
		}
		// The shared materials are unbound last so they no longer reference the released buffers.
		this.mat_0.SetBuffer("_ObjBuffer", null);
		this.mat_1.SetBuffer("_ObjBuffer", null);
		this.mat_2.SetBuffer("_ObjBuffer", null);
		this.mat_3.SetBuffer("_ObjBuffer", null);
		this.mat_4.SetBuffer("_ObjBuffer", null);
		this.mat_5.SetBuffer("_ObjBuffer", null);
		this.mat_6.SetBuffer("_ObjBuffer", null);
		this.mat_7.SetBuffer("_ObjBuffer", null);
	}

	/// <summary>
	/// Buffers are kept. Lists 3 to 7 stay empty until new Add calls, while the next Update refills
	/// lists 0 to 2 from the factory and the cursor graph.
	/// </summary>
	public void ClearAll()
	{
		if (this.objs_0 != null)
		{
			this.objs_0.Clear();
		}
		if (this.objs_1 != null)
		{
			this.objs_1.Clear();
		}
		if (this.objs_2 != null)
		{
			this.objs_2.Clear();
		}
		if (this.objs_3 != null)
		{
			this.objs_3.Clear();
		}
		if (this.objs_4 != null)
		{
			this.objs_4.Clear();
		}
		if (this.objs_5 != null)
		{
			this.objs_5.Clear();
		}
		if (this.objs_6 != null)
		{
			this.objs_6.Clear();
		}
		if (this.objs_7 != null)
		{
			this.objs_7.Clear();
		}
	}

	/// <summary>
	/// Only lists 5, 6 and 7, filled by the three blueprint belt Add methods, are emptied; the X
	/// sign and arrow lists are left alone.
	/// </summary>
	public void ClearBlueprintBelt()
	{
		if (this.objs_5 != null)
		{
			this.objs_5.Clear();
		}
		if (this.objs_6 != null)
		{
			this.objs_6.Clear();
		}
		if (this.objs_7 != null)
		{
			this.objs_7.Clear();
		}
	}

	/// <summary>
	/// Colors 5 through 8 are folded to 3, so an input of 7 stores 3 while 4 and 9 pass through
	/// unchanged. The other blueprint belt methods apply the same rule.
	/// </summary>
	public void AddBlueprintBeltMajorPoint(Vector3 pos, Quaternion rot, uint color)
	{
		ConnGizmoObj item = default(ConnGizmoObj);
		item.pos = pos;
		item.rot = rot;
		item.size = 1f;
		item.color = color;
		if (item.color > 4U && item.color < 9U)
		{
			item.color = 3U;
		}
		this.objs_7.Add(item);
	}

	public void AddBlueprintBeltPoint(Vector3 pos, Quaternion rot, uint color)
	{
		ConnGizmoObj item = default(ConnGizmoObj);
		item.pos = pos;
		item.rot = rot;
		item.size = 1f;
		item.color = color;
		if (item.color > 4U && item.color < 9U)
		{
			item.color = 3U;
		}
		this.objs_5.Add(item);
	}

	/// <summary>
	/// Builds one segment record that starts at pos, points toward nextPos and carries its length
	/// in size, with the radial direction pos.normalized as the up vector. For pos (0,10,0) and
	/// nextPos (3,10,4) the direction is (3,0,4) and size is 5. A length of 1E-05 or less gets the
	/// identity rotation, because a zero direction has no look rotation.
	/// </summary>
	public void AddBlueprintBeltConn(Vector3 pos, Vector3 nextPos, uint color)
	{
		Vector3 vector = nextPos - pos;
		float magnitude = vector.magnitude;
		ConnGizmoObj item = default(ConnGizmoObj);
		item.pos = pos;
		item.rot = ((magnitude <= 1E-05f) ? Quaternion.identity : Quaternion.LookRotation(vector.normalized, item.pos.normalized));
		item.size = vector.magnitude;
		item.color = color;
		if (item.color > 4U && item.color < 9U)
		{
			item.color = 3U;
		}
		this.objs_6.Add(item);
	}

	public void ClearXSigns()
	{
		if (this.objs_3 != null)
		{
			this.objs_3.Clear();
		}
	}

	/// <summary>
	/// X signs go to list 3 with color 0 and unit size, and they stay until ClearXSigns or ClearAll
	/// runs.
	/// </summary>
	public void AddXSign(Vector3 pos, Quaternion rot)
	{
		ConnGizmoObj item = default(ConnGizmoObj);
		item.pos = pos;
		item.rot = rot;
		item.size = 1f;
		item.color = 0U;
		this.objs_3.Add(item);
	}

	public void ClearUpgradeArrows()
	{
		if (this.objs_4 != null)
		{
			this.objs_4.Clear();
		}
	}

	/// <summary>
	/// The arrow looks outward along pos.normalized with the camera's forward as its up vector,
	/// then is tilted 90 degrees about its local x axis. GameCamera.main must exist when this is
	/// called.
	/// </summary>
	public void AddUpgradeArrow(Vector3 pos)
	{
		Quaternion rot = Quaternion.LookRotation(pos.normalized, GameCamera.main.transform.forward) * Quaternion.Euler(90f, 0f, 0f);
		ConnGizmoObj item = default(ConnGizmoObj);
		item.pos = pos;
		item.rot = rot;
		item.size = 1f;
		item.color = 0U;
		this.objs_4.Add(item);
	}

	/// <summary>
	/// Unlike the upgrade arrow, this one is also turned 180 degrees about its local y axis, placed
	/// one unit farther out along the radial direction, and given color 1. Both kinds share list 4.
	/// </summary>
	public void AddDowngradeArrow(Vector3 pos)
	{
		Quaternion rot = Quaternion.LookRotation(pos.normalized, GameCamera.main.transform.forward) * Quaternion.Euler(90f, 180f, 0f);
		ConnGizmoObj item = default(ConnGizmoObj);
		item.pos = pos + pos.normalized;
		item.rot = rot;
		item.size = 1f;
		item.color = 1U;
		this.objs_4.Add(item);
	}

	/// <summary>
	/// Lists 0 to 2 are rebuilt from scratch here, and UpdatePoints runs first so the cursor graph
	/// points read below are current. With no factory, only the uploads run, and lists 0 to 2
	/// upload nothing.
	/// </summary>
	public void Update()
	{
		this.objs_0.Clear();
		this.objs_1.Clear();
		this.objs_2.Clear();
		this.cursorGizmoGraph.UpdatePoints();
		if (this.factory != null)
		{
			ConnGizmoObj item = default(ConnGizmoObj);
			PrebuildData[] prebuildPool = this.factory.prebuildPool;
			EntityData[] entityPool = this.factory.entityPool;
			// Slot 0 is skipped, and a slot counts as live only when its stored id equals its
			// index. Each live prebuild whose item proto is found and has a positive belt speed
			// adds one node record plus up to four segment records.
			for (int i = 1; i < this.factory.prebuildCursor; i++)
			{
				if (prebuildPool[i].id == i)
				{
					ItemProto itemProto = LDB.items.Select((int)prebuildPool[i].protoId);
					ERuinType ruinType = LDB.models.Select((int)factory.prebuildPool[i].modelIndex).RuinType;
					if (itemProto != null)
					{
						bool flag = prebuildPool[i].itemRequired > 0;
						bool isDestroyed = prebuildPool[i].isDestroyed;
						int beltSpeed = itemProto.prefabDesc.beltSpeed;
						if (beltSpeed > 0)
						{
							item.pos = prebuildPool[i].pos;
							item.rot = prebuildPool[i].rot;
							item.size = 1f;
							// The node color starts as the belt speed and is overridden in this
							// order. Destroyed with a ruin type at or below BlackFog gives 5;
							// otherwise a pending item requirement gives 4; otherwise speeds above
							// 3 are capped at 3. For example, a speed-5 belt that is neither
							// destroyed nor waiting for items is drawn with color 3.
							item.color = (uint)beltSpeed;
							if (isDestroyed && ruinType <= ERuinType.BlackFog)
							{
								item.color = 5U;
							}
							else if (flag)
							{
								item.color = 4U;
							}
							else if (item.color > 3U)
							{
								item.color = 3U;
							}
							bool flag2;
							int num;
							int num2;
							// Reads the objects on connection slots 0 to 3 of this prebuild, which
							// is addressed as -i. In the ids read back, a positive value indexes
							// entityPool, a negative value is a negated prebuildPool index, and 0
							// means nothing is attached.
							factory.ReadObjectConn(-i, 0, out flag2, out num2, out num);
							int num3;
							factory.ReadObjectConn(-i, 1, out flag2, out num3, out num);
							int num4;
							factory.ReadObjectConn(-i, 2, out flag2, out num4, out num);
							int num5;
							factory.ReadObjectConn(-i, 3, out flag2, out num5, out num);
							// A node goes to list 0 when slot 0 or slot 1 is empty or slot 2 is
							// occupied, and to list 1 otherwise, so the two cases are drawn with
							// different meshes.
							bool flag3 = false;
							if (num2 == 0)
							{
								flag3 = true;
							}
							if (num3 == 0)
							{
								flag3 = true;
							}
							if (num4 != 0)
							{
								flag3 = true;
							}
							if (flag3)
							{
								this.objs_0.Add(item);
							}
							else
							{
								this.objs_1.Add(item);
							}
							// Segments are colored 4, or 5 when destroyed whatever the ruin type,
							// unlike the node above.
							item.color = 4U;
							if (isDestroyed)
							{
								item.color = 5U;
							}
							// The slot 0 segment starts at this prebuild and points to the
							// attached object, while segments for slots 1 to 3 start at the
							// attached object and point to this prebuild. Size is the distance
							// between the two, and the up vector is the radial direction at the
							// start point.
							if (num2 > 0)
							{
								Vector3 vector = entityPool[num2].pos - prebuildPool[i].pos;
								item.pos = prebuildPool[i].pos;
								item.rot = Quaternion.LookRotation(vector.normalized, item.pos.normalized);
								item.size = vector.magnitude;
								this.objs_2.Add(item);
							}
							else if (num2 < 0)
							{
								Vector3 vector = prebuildPool[-num2].pos - prebuildPool[i].pos;
								item.pos = prebuildPool[i].pos;
								item.rot = Quaternion.LookRotation(vector.normalized, item.pos.normalized);
								item.size = vector.magnitude;
								this.objs_2.Add(item);
							}
							if (num3 > 0)
							{
								Vector3 vector = prebuildPool[i].pos - entityPool[num3].pos;
								item.pos = entityPool[num3].pos;
								item.rot = Quaternion.LookRotation(vector.normalized, item.pos.normalized);
								item.size = vector.magnitude;
								this.objs_2.Add(item);
							}
							else if (num3 < 0)
							{
								Vector3 vector = prebuildPool[i].pos - prebuildPool[-num3].pos;
								item.pos = prebuildPool[-num3].pos;
								item.rot = Quaternion.LookRotation(vector.normalized, item.pos.normalized);
								item.size = vector.magnitude;
								this.objs_2.Add(item);
							}
							if (num4 > 0)
							{
								Vector3 vector = prebuildPool[i].pos - entityPool[num4].pos;
								item.pos = entityPool[num4].pos;
								item.rot = Quaternion.LookRotation(vector.normalized, item.pos.normalized);
								item.size = vector.magnitude;
								this.objs_2.Add(item);
							}
							else if (num4 < 0)
							{
								Vector3 vector = prebuildPool[i].pos - prebuildPool[-num4].pos;
								item.pos = prebuildPool[-num4].pos;
								item.rot = Quaternion.LookRotation(vector.normalized, item.pos.normalized);
								item.size = vector.magnitude;
								this.objs_2.Add(item);
							}
							if (num5 > 0)
							{
								Vector3 vector = prebuildPool[i].pos - entityPool[num5].pos;
								item.pos = entityPool[num5].pos;
								item.rot = Quaternion.LookRotation(vector.normalized, item.pos.normalized);
								item.size = vector.magnitude;
								this.objs_2.Add(item);
							}
							else if (num5 < 0)
							{
								Vector3 vector = prebuildPool[i].pos - prebuildPool[-num5].pos;
								item.pos = prebuildPool[-num5].pos;
								item.rot = Quaternion.LookRotation(vector.normalized, item.pos.normalized);
								item.size = vector.magnitude;
								this.objs_2.Add(item);
							}
						}
					}
				}
			}
			// Cursor graph points equal to Vector3.zero are treated as unused and skipped. This
			// loop runs only when a factory is set.
			for (int j = 0; j < this.cursorGizmoGraph.pointCount; j++)
			{
				if (!(this.cursorGizmoGraph.pointsCurrent[j] == Vector3.zero))
				{
					item.pos = this.cursorGizmoGraph.pointsCurrent[j];
					// Each node is turned so its local up axis points radially outward from the
					// origin.
					item.rot = Quaternion.FromToRotation(Vector3.up, this.cursorGizmoGraph.pointsCurrent[j].normalized);
					item.color = this.cursorGizmoGraph.colors[j];
					item.size = 1f;
					// The first and last graph points use the list 0 mesh and the inner points use
					// the list 1 mesh. For a four-point graph, points 0 and 3 go to list 0 and
					// points 1 and 2 go to list 1.
					if (j == 0 || j == this.cursorGizmoGraph.pointCount - 1)
					{
						this.objs_0.Add(item);
					}
					else
					{
						this.objs_1.Add(item);
					}
					// A segment to the next point is added only when that point exists and is
					// nonzero. It takes this point's color, becomes 0 when the next point's color
					// is 0, and its size is the length of the gap.
					if (j < this.cursorGizmoGraph.pointCount - 1 && !(this.cursorGizmoGraph.pointsCurrent[j + 1] == Vector3.zero))
					{
						Vector3 vector = this.cursorGizmoGraph.pointsCurrent[j + 1] - this.cursorGizmoGraph.pointsCurrent[j];
						item.rot = Quaternion.LookRotation(vector.normalized, this.cursorGizmoGraph.pointsCurrent[j].normalized);
						item.color = this.cursorGizmoGraph.colors[j];
						if (this.cursorGizmoGraph.colors[j + 1] == 0U)
						{
							item.color = 0U;
						}
						item.size = vector.magnitude;
						this.objs_2.Add(item);
					}
				}
			}
		}
		// Each upload is capped at the buffer's capacity, so 40000 records in list 0 upload only
		// the first 32768.
		this.cbuffer_0.SetData<ConnGizmoObj>(this.objs_0, 0, 0, (this.objs_0.Count < this.cbuffer_0.count) ? this.objs_0.Count : this.cbuffer_0.count);
		this.cbuffer_1.SetData<ConnGizmoObj>(this.objs_1, 0, 0, (this.objs_1.Count < this.cbuffer_1.count) ? this.objs_1.Count : this.cbuffer_1.count);
		this.cbuffer_2.SetData<ConnGizmoObj>(this.objs_2, 0, 0, (this.objs_2.Count < this.cbuffer_2.count) ? this.objs_2.Count : this.cbuffer_2.count);
		this.cbuffer_3.SetData<ConnGizmoObj>(this.objs_3, 0, 0, (this.objs_3.Count < this.cbuffer_3.count) ? this.objs_3.Count : this.cbuffer_3.count);
		this.cbuffer_4.SetData<ConnGizmoObj>(this.objs_4, 0, 0, (this.objs_4.Count < this.cbuffer_4.count) ? this.objs_4.Count : this.cbuffer_4.count);
		this.cbuffer_5.SetData<ConnGizmoObj>(this.objs_5, 0, 0, (this.objs_5.Count < this.cbuffer_5.count) ? this.objs_5.Count : this.cbuffer_5.count);
		this.cbuffer_6.SetData<ConnGizmoObj>(this.objs_6, 0, 0, (this.objs_6.Count < this.cbuffer_6.count) ? this.objs_6.Count : this.cbuffer_6.count);
		this.cbuffer_7.SetData<ConnGizmoObj>(this.objs_7, 0, 0, (this.objs_7.Count < this.cbuffer_7.count) ? this.objs_7.Count : this.cbuffer_7.count);
	}

	public void Draw()
	{
		// Each group of five ints is one indirect draw: the index count of submesh 0, the instance
		// count taken from the list, then zero for start index, base vertex and start instance.
		// Instance counts come from the current list sizes, so the lists should not change between
		// Update and Draw.
		this.argArr[0] = (int)this.mesh_0.GetIndexCount(0);
		this.argArr[1] = this.objs_0.Count;
		this.argArr[2] = 0;
		this.argArr[3] = 0;
		this.argArr[4] = 0;
		this.argArr[5] = (int)this.mesh_1.GetIndexCount(0);
		this.argArr[6] = this.objs_1.Count;
		this.argArr[7] = 0;
		this.argArr[8] = 0;
		this.argArr[9] = 0;
		this.argArr[10] = (int)this.mesh_2.GetIndexCount(0);
		this.argArr[11] = this.objs_2.Count;
		this.argArr[12] = 0;
		this.argArr[13] = 0;
		this.argArr[14] = 0;
		this.argArr[15] = (int)this.mesh_3.GetIndexCount(0);
		this.argArr[16] = this.objs_3.Count;
		this.argArr[17] = 0;
		this.argArr[18] = 0;
		this.argArr[19] = 0;
		this.argArr[20] = (int)this.mesh_4.GetIndexCount(0);
		this.argArr[21] = this.objs_4.Count;
		this.argArr[22] = 0;
		this.argArr[23] = 0;
		this.argArr[24] = 0;
		this.argArr[25] = (int)this.mesh_5.GetIndexCount(0);
		this.argArr[26] = this.objs_5.Count;
		this.argArr[27] = 0;
		this.argArr[28] = 0;
		this.argArr[29] = 0;
		this.argArr[30] = (int)this.mesh_6.GetIndexCount(0);
		this.argArr[31] = this.objs_6.Count;
		this.argArr[32] = 0;
		this.argArr[33] = 0;
		this.argArr[34] = 0;
		this.argArr[35] = (int)this.mesh_7.GetIndexCount(0);
		this.argArr[36] = this.objs_7.Count;
		this.argArr[37] = 0;
		this.argArr[38] = 0;
		this.argArr[39] = 0;
		this.argBuffer.SetData(this.argArr);

		// Buffers are rebound on every Draw, because the materials are shared and both Destroy and
		// the constructor unbind them.
		this.mat_0.SetBuffer("_ObjBuffer", this.cbuffer_0);
		this.mat_1.SetBuffer("_ObjBuffer", this.cbuffer_1);
		this.mat_2.SetBuffer("_ObjBuffer", this.cbuffer_2);
		this.mat_3.SetBuffer("_ObjBuffer", this.cbuffer_3);
		this.mat_4.SetBuffer("_ObjBuffer", this.cbuffer_4);
		this.mat_5.SetBuffer("_ObjBuffer", this.cbuffer_5);
		this.mat_6.SetBuffer("_ObjBuffer", this.cbuffer_6);
		this.mat_7.SetBuffer("_ObjBuffer", this.cbuffer_7);
		// A draw with no instances is skipped. The byte offset passed to each call is 20 times the
		// slot number, matching the five-int groups. The 10000-unit bounds around the origin keep
		// Unity from culling the draws; shadows are off and layer 0 is used.
		if (this.argArr[1] > 0)
		{
			Graphics.DrawMeshInstancedIndirect(this.mesh_0, 0, this.mat_0, new Bounds(Vector3.zero, new Vector3(10000f, 10000f, 10000f)), this.argBuffer, 0, null, ShadowCastingMode.Off, false, 0);
		}
		if (this.argArr[6] > 0)
		{
			Graphics.DrawMeshInstancedIndirect(this.mesh_1, 0, this.mat_1, new Bounds(Vector3.zero, new Vector3(10000f, 10000f, 10000f)), this.argBuffer, 20, null, ShadowCastingMode.Off, false, 0);
		}
		if (this.argArr[11] > 0)
		{
			Graphics.DrawMeshInstancedIndirect(this.mesh_2, 0, this.mat_2, new Bounds(Vector3.zero, new Vector3(10000f, 10000f, 10000f)), this.argBuffer, 40, null, ShadowCastingMode.Off, false, 0);
		}
		if (this.argArr[16] > 0)
		{
			Graphics.DrawMeshInstancedIndirect(this.mesh_3, 0, this.mat_3, new Bounds(Vector3.zero, new Vector3(10000f, 10000f, 10000f)), this.argBuffer, 60, null, ShadowCastingMode.Off, false, 0);
		}
		if (this.argArr[21] > 0)
		{
			Graphics.DrawMeshInstancedIndirect(this.mesh_4, 0, this.mat_4, new Bounds(Vector3.zero, new Vector3(10000f, 10000f, 10000f)), this.argBuffer, 80, null, ShadowCastingMode.Off, false, 0);
		}
		if (this.argArr[26] > 0)
		{
			Graphics.DrawMeshInstancedIndirect(this.mesh_5, 0, this.mat_5, new Bounds(Vector3.zero, new Vector3(10000f, 10000f, 10000f)), this.argBuffer, 100, null, ShadowCastingMode.Off, false, 0);
		}
		if (this.argArr[31] > 0)
		{
			Graphics.DrawMeshInstancedIndirect(this.mesh_6, 0, this.mat_6, new Bounds(Vector3.zero, new Vector3(10000f, 10000f, 10000f)), this.argBuffer, 120, null, ShadowCastingMode.Off, false, 0);
		}
		if (this.argArr[36] > 0)
		{
			Graphics.DrawMeshInstancedIndirect(this.mesh_7, 0, this.mat_7, new Bounds(Vector3.zero, new Vector3(10000f, 10000f, 10000f)), this.argBuffer, 140, null, ShadowCastingMode.Off, false, 0);
		}

		GpuAnalysis();
	}
	/// <summary>
	/// Runs only when the GPU profiler is on. For each list it records the instance count and that
	/// count times the mesh's vertex count under the Preview entry, so 100 instances of a 24-vertex
	/// mesh record 2400.
	/// </summary>
	private void GpuAnalysis()
	{
		if (PerformanceMonitor.GpuProfilerOn)
        {
			PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Preview, objs_0.Count, objs_0.Count * mesh_0.vertexCount);
			PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Preview, objs_1.Count, objs_1.Count * mesh_1.vertexCount);
			PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Preview, objs_2.Count, objs_2.Count * mesh_2.vertexCount);
			PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Preview, objs_3.Count, objs_3.Count * mesh_3.vertexCount);
			PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Preview, objs_4.Count, objs_4.Count * mesh_4.vertexCount);
			PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Preview, objs_5.Count, objs_5.Count * mesh_5.vertexCount);
			PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Preview, objs_6.Count, objs_6.Count * mesh_6.vertexCount);
			PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Preview, objs_7.Count, objs_7.Count * mesh_7.vertexCount);
		}
	}

	/// <summary>
	/// The factory whose prebuild pool Update scans; when it is null, both the prebuild pass and
	/// the cursor pass are skipped.
	/// </summary>
	public PlanetFactory factory;
	private List<ConnGizmoObj> objs_0;
	private List<ConnGizmoObj> objs_1;
	private List<ConnGizmoObj> objs_2;
	private List<ConnGizmoObj> objs_3;
	private List<ConnGizmoObj> objs_4;
	private List<ConnGizmoObj> objs_5;
	private List<ConnGizmoObj> objs_6;
	private List<ConnGizmoObj> objs_7;
	private ComputeBuffer cbuffer_0;
	private ComputeBuffer cbuffer_1;
	private ComputeBuffer cbuffer_2;
	private ComputeBuffer cbuffer_3;
	private ComputeBuffer cbuffer_4;
	private ComputeBuffer cbuffer_5;
	private ComputeBuffer cbuffer_6;
	private ComputeBuffer cbuffer_7;
	/// <summary>
	/// These constants equal the capacities passed to the ComputeBuffer constructors above.
	/// </summary>
	private const int maxBufferSize_0 = 32768;
	private const int maxBufferSize_1 = 524288;
	private const int maxBufferSize_2 = 524288;
	private const int maxBufferSize_3 = 16384;
	private const int maxBufferSize_4 = 16384;
	private const int maxBufferSize_5 = 524288;
	private const int maxBufferSize_6 = 524288;
	private const int maxBufferSize_7 = 32768;
	private Material mat_0;
	private Material mat_1;
	private Material mat_2;
	private Material mat_3;
	private Material mat_4;
	private Material mat_5;
	private Material mat_6;
	private Material mat_7;
	private Mesh mesh_0;
	private Mesh mesh_1;
	private Mesh mesh_2;
	private Mesh mesh_3;
	private Mesh mesh_4;
	private Mesh mesh_5;
	private Mesh mesh_6;
	private Mesh mesh_7;
	/// <summary>
	/// Created in the constructor; Update reads its points, colors and pointCount after calling
	/// UpdatePoints.
	/// </summary>
	public ConnGizmoGraph cursorGizmoGraph;
	private ComputeBuffer argBuffer;
	/// <summary>
	/// Reused on every Draw to fill argBuffer; its 40 entries match the buffer's count.
	/// </summary>
	private int[] argArr = new int[40];
}
