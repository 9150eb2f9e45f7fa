/*
 * Keeps one layer of a DysonSphere: three slot pools holding nodes, frames that join two nodes,
 * and shells bounded by closed loops of frames, plus the layer's orbit rotation and its painting
 * colors. The three pools share one scheme: slot 0 is never used, the cursor is the next slot that
 * has never been handed out, freed ids go onto a recycle stack that is reused first, and capacity
 * doubles when the cursor reaches it. Creation and removal keep the links between nodes, frames
 * and shells up to date, call back into the owning sphere, and on removal release solar sails into
 * its swarm. Export and Import, and the blueprint pair, write and read the pools slot by slot and
 * range-check each header. GameTick advances the spin, eases any change of orbit plane, and
 * spreads node work over 120 ticks. Call order is constructor, Init, then ResetNew or Import.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class DysonSphereLayer
{
	/// <summary>
	/// Live nodes are the slots handed out, minus reserved slot 0, minus the freed ids waiting on
	/// the recycle stack. For example, cursor 5 with one recycled id gives 5 - 1 - 1 = 3. This
	/// holds only while every freed slot is pushed onto the recycle stack.
	/// </summary>
	public int nodeCount
	{
		get
		{
			return this.nodeCursor - this.nodeRecycleCursor - 1;
		}
	}

	/// <summary>
	/// Uses the same rule as nodeCount, applied to the frame pool.
	/// </summary>
	public int frameCount
	{
		get
		{
			return this.frameCursor - this.frameRecycleCursor - 1;
		}
	}

	/// <summary>
	/// Uses the same rule as nodeCount, applied to the shell pool.
	/// </summary>
	public int shellCount
	{
		get
		{
			return this.shellCursor - this.shellRecycleCursor - 1;
		}
	}

	/// <summary>
	/// Reads gameData and starData from the sphere, so the sphere must already hold them. No pool
	/// is allocated here.
	/// </summary>
	public DysonSphereLayer(DysonSphere _dysonSphere)
	{
		this.dysonSphere = _dysonSphere;
		this.gameData = this.dysonSphere.gameData;
		this.starData = this.dysonSphere.starData;
	}

	/// <summary>
	/// Sets default orbit values and puts every cursor at 1 so slot 0 stays reserved. Pools are not
	/// allocated here. The overlay material is a per-layer copy, which lets Free destroy it without
	/// touching the shared configured material.
	/// </summary>
	public void Init()
	{
		this.id = 0;
		this.orbitRadius = 10000f;
		this.orbitRotation = (this.targetOrbitRotation = Quaternion.identity);
		this.orbitAngularSpeed = 1f;
		this.currentAngle = 0f;
		this.nodeCursor = 1;
		this.frameCursor = 1;
		this.shellCursor = 1;
		this.nodeRecycleCursor = 0;
		this.frameRecycleCursor = 0;
		this.shellRecycleCursor = 0;
		this.paintingOverlayMat = UnityEngine.Object.Instantiate<Material>(Configs.builtin.dysonLayerPaintingOverlayMaterial);
	}

	/// <summary>
	/// Allocates 64-slot pools and recycle arrays. Existing cursors are not reset, and SetXCapacity
	/// copies up to 64 entries from any old pool.
	/// </summary>
	public void ResetNew()
	{
		this.SetNodeCapacity(64);
		this.SetFrameCapacity(64);
		this.SetShellCapacity(64);
	}

	/// <summary>
	/// Writes version 2. Orbit and rotation state come first, then painting data, then the node,
	/// frame and shell pools in that order. Import reads the fields in exactly this order.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		Stream baseStream = w.BaseStream;
		int value = 2;
		w.Write(value);
		w.Write(this.id);
		w.Write(this.orbitRadius);
		w.Write(this.orbitRotation.x);
		w.Write(this.orbitRotation.y);
		w.Write(this.orbitRotation.z);
		w.Write(this.orbitRotation.w);
		w.Write(this.targetOrbitRotation.x);
		w.Write(this.targetOrbitRotation.y);
		w.Write(this.targetOrbitRotation.z);
		w.Write(this.targetOrbitRotation.w);
		w.Write(this.orbitAngularSpeed);
		w.Write(this.currentAngle);
		w.Write(this.currentRotation.x);
		w.Write(this.currentRotation.y);
		w.Write(this.currentRotation.z);
		w.Write(this.currentRotation.w);
		w.Write(this.nextRotation.x);
		w.Write(this.nextRotation.y);
		w.Write(this.nextRotation.z);
		w.Write(this.nextRotation.w);
		w.Write(this.drawingGridMode);
		w.Write(this.paintingGridMode);
		// The boolean flag lets Import tell "no painting data" apart from an empty color array.
		if (this.cellColors != null)
		{
			w.Write(true);
			w.Write(this.cellColors.Length);
			for (int i = 0; i < this.cellColors.Length; i++)
			{
				w.Write(this.cellColors[i].r);
				w.Write(this.cellColors[i].g);
				w.Write(this.cellColors[i].b);
				w.Write(this.cellColors[i].a);
			}
		}
		else
		{
			w.Write(false);
		}
		PerformanceMonitor.BeginData(ESaveDataEntry.DysonNode);
		w.Write(this.nodeCapacity);
		w.Write(this.nodeCursor);
		w.Write(this.nodeRecycleCursor);
		// Every slot from 1 to cursor-1 writes its own index followed by the element's data. A
		// null slot, or one whose element id differs from its index, writes 0, so Import can
		// rebuild the same sparse layout.
		for (int j = 1; j < this.nodeCursor; j++)
		{
			if (this.nodePool[j] != null && this.nodePool[j].id == j)
			{
				w.Write(j);
				this.nodePool[j].Export(w);
			}
			else
			{
				w.Write(0);
			}
		}
		// Recycle ids are written in stack order, so after loading, the next pop returns the same
		// id it would have returned before saving.
		for (int k = 0; k < this.nodeRecycleCursor; k++)
		{
			w.Write(this.nodeRecycle[k]);
		}
		PerformanceMonitor.EndData(ESaveDataEntry.DysonNode);
		PerformanceMonitor.BeginData(ESaveDataEntry.DysonFrame);
		w.Write(this.frameCapacity);
		w.Write(this.frameCursor);
		w.Write(this.frameRecycleCursor);
		for (int l = 1; l < this.frameCursor; l++)
		{
			if (this.framePool[l] != null && this.framePool[l].id == l)
			{
				w.Write(l);
				this.framePool[l].Export(w);
			}
			else
			{
				w.Write(0);
			}
		}
		for (int m = 0; m < this.frameRecycleCursor; m++)
		{
			w.Write(this.frameRecycle[m]);
		}
		PerformanceMonitor.EndData(ESaveDataEntry.DysonFrame);
		PerformanceMonitor.BeginData(ESaveDataEntry.DysonShell);
		w.Write(this.shellCapacity);
		w.Write(this.shellCursor);
		w.Write(this.shellRecycleCursor);
		for (int n = 1; n < this.shellCursor; n++)
		{
			if (this.shellPool[n] != null && this.shellPool[n].id == n)
			{
				w.Write(n);
				// Shells also receive the raw base stream next to the writer.
				this.shellPool[n].Export(baseStream, w);
			}
			else
			{
				w.Write(0);
			}
		}
		for (int num = 0; num < this.shellRecycleCursor; num++)
		{
			w.Write(this.shellRecycle[num]);
		}
		PerformanceMonitor.EndData(ESaveDataEntry.DysonShell);
	}

	/// <summary>
	/// Reads any version from 0 to 2. Init must have run first, because the final SetOverlayMatVars
	/// uses the material that Init creates. Any structural mismatch throws, leaving the layer
	/// partly loaded.
	/// </summary>
	public void Import(BinaryReader r)
	{
		Stream baseStream = r.BaseStream;
		int num = r.ReadInt32();
		this.id = r.ReadInt32();
		this.orbitRadius = r.ReadSingle();
		this.orbitRotation.x = r.ReadSingle();
		this.orbitRotation.y = r.ReadSingle();
		this.orbitRotation.z = r.ReadSingle();
		this.orbitRotation.w = r.ReadSingle();
		// Version 0 has no target rotation, so the target is taken to equal the current orbit
		// rotation and no transition starts.
		if (num >= 1)
		{
			this.targetOrbitRotation.x = r.ReadSingle();
			this.targetOrbitRotation.y = r.ReadSingle();
			this.targetOrbitRotation.z = r.ReadSingle();
			this.targetOrbitRotation.w = r.ReadSingle();
		}
		else
		{
			this.targetOrbitRotation = this.orbitRotation;
		}
		this.orbitAngularSpeed = r.ReadSingle();
		this.currentAngle = r.ReadSingle();
		this.currentRotation.x = r.ReadSingle();
		this.currentRotation.y = r.ReadSingle();
		this.currentRotation.z = r.ReadSingle();
		this.currentRotation.w = r.ReadSingle();
		this.nextRotation.x = r.ReadSingle();
		this.nextRotation.y = r.ReadSingle();
		this.nextRotation.z = r.ReadSingle();
		this.nextRotation.w = r.ReadSingle();
		this.drawingGridMode = r.ReadInt32();
		// Files before version 2 carry no painting fields, so paintingGridMode and cellColors keep
		// their current values.
		if (num >= 2)
		{
			this.paintingGridMode = r.ReadInt32();
			if (r.ReadBoolean())
			{
				int num2 = r.ReadInt32();
				DysonSphereLayer.CheckColorCount(r, num2);
				Color32[] array = new Color32[num2];
				for (int i = 0; i < num2; i++)
				{
					array[i] = new Color32(r.ReadByte(), r.ReadByte(), r.ReadByte(), r.ReadByte());
				}
				this.SetPaintingData(array);
			}
		}
		// Pools are first set to 64 slots, then resized to each header's capacity.
		this.ResetNew();
		PerformanceMonitor.BeginData(ESaveDataEntry.DysonNode);
		int newCapacity = r.ReadInt32();
		int newCursor = r.ReadInt32();
		int newRecycleCursor = r.ReadInt32();
		// The header is validated before any allocation, so a corrupt capacity or cursor throws
		// instead of allocating a huge array.
		DysonSphereLayer.CheckPoolHeader(r, newCapacity, newCursor, newRecycleCursor);
		this.SetNodeCapacity(newCapacity);
		this.nodeCursor = newCursor;
		this.nodeRecycleCursor = newRecycleCursor;
		for (int j = 1; j < this.nodeCursor; j++)
		{
			int num3 = r.ReadInt32();
			if (num3 != 0)
			{
				// The explicit test below throws whatever Assert.True does, so a mismatched slot
				// index or element id always aborts the load.
				Assert.True(num3 == j);
				DysonNode dysonNode = new DysonNode();
				dysonNode.Import(r);
				Assert.True(dysonNode.id == j);
				if (dysonNode.id == j && num3 == j)
				{
					this.nodePool[j] = dysonNode;
				}
				else
				{
					throw new Exception("node id doesn't match!");
				}
			}
		}
		for (int k = 0; k < this.nodeRecycleCursor; k++)
		{
			// Each recycled id must name a slot below the cursor, so a later pop can never index
			// outside the range handed out.
			this.nodeRecycle[k] = DysonSphereLayer.ReadRecycleId(r, this.nodeCursor);
		}
		PerformanceMonitor.EndData(ESaveDataEntry.DysonNode);
		PerformanceMonitor.BeginData(ESaveDataEntry.DysonFrame);
		newCapacity = r.ReadInt32();
		newCursor = r.ReadInt32();
		newRecycleCursor = r.ReadInt32();
		DysonSphereLayer.CheckPoolHeader(r, newCapacity, newCursor, newRecycleCursor);
		this.SetFrameCapacity(newCapacity);
		this.frameCursor = newCursor;
		this.frameRecycleCursor = newRecycleCursor;
		for (int l = 1; l < this.frameCursor; l++)
		{
			int num4 = r.ReadInt32();
			if (num4 != 0)
			{
				Assert.True(num4 == l);
				DysonFrame dysonFrame = new DysonFrame();
				dysonFrame.Import(r, this.dysonSphere);
				Assert.True(dysonFrame.id == l);
				if (dysonFrame.id == l && num4 == l)
				{
					this.framePool[l] = dysonFrame;
				}
				else
				{
					throw new Exception("frame id doesn't match!");
				}
			}
		}
		for (int m = 0; m < this.frameRecycleCursor; m++)
		{
			this.frameRecycle[m] = DysonSphereLayer.ReadRecycleId(r, this.frameCursor);
		}
		PerformanceMonitor.EndData(ESaveDataEntry.DysonFrame);
		PerformanceMonitor.BeginData(ESaveDataEntry.DysonShell);
		newCapacity = r.ReadInt32();
		newCursor = r.ReadInt32();
		newRecycleCursor = r.ReadInt32();
		DysonSphereLayer.CheckPoolHeader(r, newCapacity, newCursor, newRecycleCursor);
		this.SetShellCapacity(newCapacity);
		this.shellCursor = newCursor;
		this.shellRecycleCursor = newRecycleCursor;
		for (int n = 1; n < this.shellCursor; n++)
		{
			int num5 = r.ReadInt32();
			if (num5 != 0)
			{
				Assert.True(num5 == n);
				DysonShell dysonShell = new DysonShell(this);
				dysonShell.Import(baseStream, r, this.dysonSphere);
				Assert.True(dysonShell.id == n);
				if (dysonShell.id == n && num5 == n)
				{
					this.shellPool[n] = dysonShell;
				}
				else
				{
					throw new Exception("shell id doesn't match!");
				}
			}
		}
		for (int num6 = 0; num6 < this.shellRecycleCursor; num6++)
		{
			this.shellRecycle[num6] = DysonSphereLayer.ReadRecycleId(r, this.shellCursor);
		}
		PerformanceMonitor.EndData(ESaveDataEntry.DysonShell);
		// Requirements are recalculated only after frames and shells are loaded. The creation
		// methods likewise recalculate sp after linking frames and cp after linking shells.
		for (int num7 = 1; num7 < this.nodeCursor; num7++)
		{
			if (this.nodePool[num7] != null && this.nodePool[num7].id == num7)
			{
				this.nodePool[num7].RecalcSpReq();
				this.nodePool[num7].RecalcCpReq();
			}
		}
		// Starts an eased transition when the saved target rotation differs from the saved orbit
		// rotation.
		this.InitOrbitRotation(this.orbitRotation, this.targetOrbitRotation);
		this.SetOverlayMatVars();
	}

	/// <summary>
	/// Blueprint format version 1 holds only the pools and painting data, with no orbit radius or
	/// rotations. Painting comes after the shells, unlike the save format.
	/// </summary>
	public void ExportAsBlueprint(BinaryWriter w)
	{
		w.Write(1);
		PerformanceMonitor.BeginData(ESaveDataEntry.DysonNode);
		w.Write(this.nodeCapacity);
		w.Write(this.nodeCursor);
		w.Write(this.nodeRecycleCursor);
		for (int i = 1; i < this.nodeCursor; i++)
		{
			if (this.nodePool[i] != null && this.nodePool[i].id == i)
			{
				w.Write(i);
				this.nodePool[i].ExportAsBlueprint(w);
			}
			else
			{
				w.Write(0);
			}
		}
		for (int j = 0; j < this.nodeRecycleCursor; j++)
		{
			w.Write(this.nodeRecycle[j]);
		}
		PerformanceMonitor.EndData(ESaveDataEntry.DysonNode);
		PerformanceMonitor.BeginData(ESaveDataEntry.DysonFrame);
		w.Write(this.frameCapacity);
		w.Write(this.frameCursor);
		w.Write(this.frameRecycleCursor);
		for (int i = 1; i < this.frameCursor; i++)
		{
			if (this.framePool[i] != null && this.framePool[i].id == i)
			{
				w.Write(i);
				this.framePool[i].ExportAsBlueprint(w);
			}
			else
			{
				w.Write(0);
			}
		}
		for (int j = 0; j < this.frameRecycleCursor; j++)
		{
			w.Write(this.frameRecycle[j]);
		}
		PerformanceMonitor.EndData(ESaveDataEntry.DysonFrame);
		PerformanceMonitor.BeginData(ESaveDataEntry.DysonShell);
		w.Write(this.shellCapacity);
		w.Write(this.shellCursor);
		w.Write(this.shellRecycleCursor);
		for (int i = 1; i < this.shellCursor; i++)
		{
			if (this.shellPool[i] != null && this.shellPool[i].id == i)
			{
				w.Write(i);
				this.shellPool[i].ExportAsBlueprint(w);
			}
			else
			{
				w.Write(0);
			}
		}
		for (int j = 0; j < this.shellRecycleCursor; j++)
		{
			w.Write(this.shellRecycle[j]);
		}
		w.Write(this.paintingGridMode);
		if (this.cellColors != null)
		{
			w.Write(true);
			w.Write(this.cellColors.Length);
			for (int i = 0; i < this.cellColors.Length; i++)
			{
				w.Write(this.cellColors[i].r);
				w.Write(this.cellColors[i].g);
				w.Write(this.cellColors[i].b);
				w.Write(this.cellColors[i].a);
			}
		}
		else
		{
			w.Write(false);
		}
		PerformanceMonitor.EndData(ESaveDataEntry.DysonShell);
	}

	/// <summary>
	/// Builds structure into this layer from a blueprint, passing this layer's id to each element
	/// so it belongs here. Orbit radius, rotation and angle are not read and keep their current
	/// values.
	/// </summary>
	public void ImportFromBlueprint(BinaryReader r, DysonSphere sphere)
	{
		int num = r.ReadInt32();
		this.ResetNew();
		PerformanceMonitor.BeginData(ESaveDataEntry.DysonNode);
		int newCapacity = r.ReadInt32();
		int newCursor = r.ReadInt32();
		int newRecycleCursor = r.ReadInt32();
		DysonSphereLayer.CheckPoolHeader(r, newCapacity, newCursor, newRecycleCursor);
		this.SetNodeCapacity(newCapacity);
		this.nodeCursor = newCursor;
		this.nodeRecycleCursor = newRecycleCursor;
		for (int i = 1; i < this.nodeCursor; i++)
		{
			int num2 = r.ReadInt32();
			if (num2 != 0)
			{
				Assert.True(num2 == i);
				DysonNode dysonNode = new DysonNode();
				dysonNode.ImportAsBlueprint(r, sphere, this.id);
				Assert.True(dysonNode.id == i);
				if (dysonNode.id == i && num2 == i)
				{
					this.nodePool[i] = dysonNode;
					// Blueprint nodes are registered with the sphere as soon as they load. The
					// save-file Import does not register them.
					this.dysonSphere.AddDysonNodeRData(this.nodePool[i], true);
				}
				else
				{
					throw new Exception("node id doesn't match!");
				}
			}
		}
		for (int j = 0; j < this.nodeRecycleCursor; j++)
		{
			this.nodeRecycle[j] = DysonSphereLayer.ReadRecycleId(r, this.nodeCursor);
		}
		PerformanceMonitor.EndData(ESaveDataEntry.DysonNode);
		PerformanceMonitor.BeginData(ESaveDataEntry.DysonFrame);
		newCapacity = r.ReadInt32();
		newCursor = r.ReadInt32();
		newRecycleCursor = r.ReadInt32();
		DysonSphereLayer.CheckPoolHeader(r, newCapacity, newCursor, newRecycleCursor);
		this.SetFrameCapacity(newCapacity);
		this.frameCursor = newCursor;
		this.frameRecycleCursor = newRecycleCursor;
		for (int k = 1; k < this.frameCursor; k++)
		{
			int num3 = r.ReadInt32();
			if (num3 != 0)
			{
				Assert.True(num3 == k);
				DysonFrame dysonFrame = new DysonFrame();
				dysonFrame.ImportFromBlueprint(r, sphere, this.id);
				Assert.True(dysonFrame.id == k);
				if (dysonFrame.id == k && num3 == k)
				{
					this.framePool[k] = dysonFrame;
				}
				else
				{
					throw new Exception("frame id doesn't match!");
				}
			}
		}
		for (int l = 0; l < this.frameRecycleCursor; l++)
		{
			this.frameRecycle[l] = DysonSphereLayer.ReadRecycleId(r, this.frameCursor);
		}
		PerformanceMonitor.EndData(ESaveDataEntry.DysonFrame);
		PerformanceMonitor.BeginData(ESaveDataEntry.DysonShell);
		newCapacity = r.ReadInt32();
		newCursor = r.ReadInt32();
		newRecycleCursor = r.ReadInt32();
		DysonSphereLayer.CheckPoolHeader(r, newCapacity, newCursor, newRecycleCursor);
		this.SetShellCapacity(newCapacity);
		this.shellCursor = newCursor;
		this.shellRecycleCursor = newRecycleCursor;
		for (int m = 1; m < this.shellCursor; m++)
		{
			int num4 = r.ReadInt32();
			if (num4 != 0)
			{
				Assert.True(num4 == m);
				DysonShell dysonShell = new DysonShell(this);
				dysonShell.ImportFromBlueprint(r, sphere, this.id);
				Assert.True(dysonShell.id == m);
				if (dysonShell.id == m && num4 == m)
				{
					this.shellPool[m] = dysonShell;
				}
				else
				{
					throw new Exception("shell id doesn't match!");
				}
			}
		}
		for (int n = 0; n < this.shellRecycleCursor; n++)
		{
			this.shellRecycle[n] = DysonSphereLayer.ReadRecycleId(r, this.shellCursor);
		}
		// Version 0 blueprints have no painting section.
		if (num >= 1)
		{
			this.paintingGridMode = r.ReadInt32();
			if (r.ReadBoolean())
			{
				int num5 = r.ReadInt32();
				DysonSphereLayer.CheckColorCount(r, num5);
				Color32[] array = new Color32[num5];
				for (int i = 0; i < num5; i++)
				{
					array[i] = new Color32(r.ReadByte(), r.ReadByte(), r.ReadByte(), r.ReadByte());
				}
				this.SetPaintingData(array);
			}
		}
		PerformanceMonitor.EndData(ESaveDataEntry.DysonShell);
		for (int num6 = 1; num6 < this.nodeCursor; num6++)
		{
			if (this.nodePool[num6] != null && this.nodePool[num6].id == num6)
			{
				this.nodePool[num6].RecalcSpReq();
				this.nodePool[num6].RecalcCpReq();
			}
		}
		// currentRotation and nextRotation are rebuilt from the layer's existing orbit and angle,
		// so nodes can be positioned before the next GameTick.
		this.currentRotation = this.orbitRotation * Quaternion.Euler(0f, -this.currentAngle, 0f);
		this.nextRotation = this.orbitRotation * Quaternion.Euler(0f, -this.currentAngle - this.orbitAngularSpeed * 0.016666668f, 0f);
		// A failed count check is only logged and the loaded structure stays in place.
		if (!this.CheckLayerNodeCount())
		{
			UnityEngine.Debug.LogError("Blueprint data corrupted");
		}
	}

	/// <summary>
	/// Rejects cursor &lt; 1, because slot 0 is reserved, and any cursor or recycle count above
	/// capacity. Capacity may not exceed the starting size of 64 or twice the cursor, since pools
	/// only double when the cursor reaches capacity. On seekable streams, at least 4 bytes must remain for each slot id and each
	/// recycle entry. For example, cursor 5 and recycle 2 need (4 + 2) * 4 = 24 bytes.
	/// </summary>
	private static void CheckPoolHeader(BinaryReader r, int capacity, int cursor, int recycleCursor)
	{
		if (cursor < 1 || cursor > capacity || recycleCursor < 0 || recycleCursor > capacity || (long)capacity > Math.Max(64L, (long)cursor * 2L))
		{
			throw new Exception("pool header out of range!");
		}
		Stream s = r.BaseStream;
		// Streams that cannot seek skip the byte-count test, and only the range test applies.
		if (s.CanSeek && ((long)cursor - 1L + (long)recycleCursor) * 4L > s.Length - s.Position)
		{
			throw new Exception("pool header out of range!");
		}
	}

	/// <summary>
	/// Accepts ids from 1 to cursor-1. For cursor 5 that is 1 through 4; 0 and 5 both throw.
	/// </summary>
	private static int ReadRecycleId(BinaryReader r, int cursor)
	{
		int value = r.ReadInt32();
		if (value < 1 || value >= cursor)
		{
			throw new Exception("recycle id out of range!");
		}
		return value;
	}

	/// <summary>
	/// Each color takes 4 bytes, so a count of 100 needs at least 400 bytes left in a seekable
	/// stream. Negative counts always throw.
	/// </summary>
	private static void CheckColorCount(BinaryReader r, int count)
	{
		Stream s = r.BaseStream;
		if (count < 0 || (s.CanSeek && (long)count * 4L > s.Length - s.Position))
		{
			throw new Exception("color count out of range!");
		}
	}

	/// <summary>
	/// Frees every element, then leaves null pools, cursors at 1 and capacities at 0. ResetNew
	/// works afterwards because SetXCapacity accepts a null old pool. ComputeBuffer.Release frees
	/// the GPU memory, which garbage collection alone would not do.
	/// </summary>
	public void Free()
	{
		this.id = 0;
		for (int i = 1; i < this.nodeCursor; i++)
		{
			if (this.nodePool[i] != null)
			{
				this.nodePool[i].Free();
				this.nodePool[i] = null;
			}
		}
		this.nodePool = null;
		this.nodeCursor = 1;
		this.nodeCapacity = 0;
		this.nodeRecycle = null;
		this.nodeRecycleCursor = 0;
		for (int i = 1; i < this.frameCursor; i++)
		{
			if (this.framePool[i] != null)
			{
				this.framePool[i].Free();
				this.framePool[i] = null;
			}
		}
		this.framePool = null;
		this.frameCursor = 1;
		this.frameCapacity = 0;
		this.frameRecycle = null;
		this.frameRecycleCursor = 0;
		for (int i = 1; i < this.shellCursor; i++)
		{
			if (this.shellPool[i] != null)
			{
				this.shellPool[i].Free();
				this.shellPool[i] = null;
			}
		}
		this.shellPool = null;
		this.shellCursor = 1;
		this.shellCapacity = 0;
		this.shellRecycle = null;
		this.shellRecycleCursor = 0;
		this.cellColors = null;
		if (this.cellColorsBuffer != null)
		{
			this.cellColorsBuffer.Release();
			this.cellColorsBuffer = null;
		}
		if (this.paintingOverlayMat != null)
		{
			UnityEngine.Object.Destroy(this.paintingOverlayMat);
		}
	}

	/// <summary>
	/// World position of a node: the node's local position rotated by the layer's spin, plus the
	/// star's universe position.
	/// </summary>
	public VectorLF3 NodeUPos(DysonNode node)
	{
		return this.starData.uPosition + (VectorLF3)Maths.QRotate(this.currentRotation, node.pos);
	}

	/// <summary>
	/// Like NodeUPos, but pushed outward. For a unit currentRotation the expanded formula below
	/// gives half the rotated vector, so the leading 2 cancels and the point is the rotated
	/// position scaled by 1 + 335/orbitRadius. At the default radius of 10000 the scale is 1.0335.
	/// </summary>
	public void NodeEnterUPos(DysonNode node, out VectorLF3 result)
	{
		float num = 2f + 670f / this.orbitRadius;
		float num2 = node.pos.x * num;
		float num3 = node.pos.y * num;
		float num4 = node.pos.z * num;
		// Uses w*w - 0.5 together with the cross and dot terms, an inlined quaternion rotation
		// that works on floats without building a Vector3.
		float num5 = this.currentRotation.w * this.currentRotation.w - 0.5f;
		float num6 = this.currentRotation.x * num2 + this.currentRotation.y * num3 + this.currentRotation.z * num4;
		result.x = num2 * num5 + (this.currentRotation.y * num4 - this.currentRotation.z * num3) * this.currentRotation.w + this.currentRotation.x * num6 + this.starData.uPosition.x;
		result.y = num3 * num5 + (this.currentRotation.z * num2 - this.currentRotation.x * num4) * this.currentRotation.w + this.currentRotation.y * num6 + this.starData.uPosition.y;
		result.z = num4 * num5 + (this.currentRotation.x * num3 - this.currentRotation.y * num2) * this.currentRotation.w + this.currentRotation.z * num6 + this.starData.uPosition.z;
	}

	/// <summary>
	/// Same computation as NodeEnterUPos with 70 in place of 670, so the scale is 1 +
	/// 35/orbitRadius, or 1.0035 at radius 10000.
	/// </summary>
	public void NodeSlotUPos(DysonNode node, out VectorLF3 result)
	{
		float num = 2f + 70f / this.orbitRadius;
		float num2 = node.pos.x * num;
		float num3 = node.pos.y * num;
		float num4 = node.pos.z * num;
		float num5 = this.currentRotation.w * this.currentRotation.w - 0.5f;
		float num6 = this.currentRotation.x * num2 + this.currentRotation.y * num3 + this.currentRotation.z * num4;
		result.x = num2 * num5 + (this.currentRotation.y * num4 - this.currentRotation.z * num3) * this.currentRotation.w + this.currentRotation.x * num6 + this.starData.uPosition.x;
		result.y = num3 * num5 + (this.currentRotation.z * num2 - this.currentRotation.x * num4) * this.currentRotation.w + this.currentRotation.y * num6 + this.starData.uPosition.y;
		result.z = num4 * num5 + (this.currentRotation.x * num3 - this.currentRotation.y * num2) * this.currentRotation.w + this.currentRotation.z * num6 + this.starData.uPosition.z;
	}

	/// <summary>
	/// Orientation whose forward axis points from the star toward the node, in the layer's current
	/// spin.
	/// </summary>
	public Quaternion NodeURot(DysonNode node)
	{
		return this.currentRotation * Quaternion.LookRotation(node.pos);
	}

	public float grossRadius
	{
		get
		{
			return this.orbitRadius;
		}
	}

	public long energyGenCurrentTick { get; set; }

	/// <summary>
	/// Replaces both the pool and the recycle array, but copies only the pool (up to the smaller of
	/// the old and new capacity). The recycle stack must therefore be empty, or about to be
	/// refilled, when this runs. NewDysonNode grows only when nothing is recycled, and Import fills
	/// the stack after resizing.
	/// </summary>
	private void SetNodeCapacity(int newCapacity)
	{
		DysonNode[] array = this.nodePool;
		this.nodePool = new DysonNode[newCapacity];
		this.nodeRecycle = new int[newCapacity];
		if (array != null)
		{
			Array.Copy(array, this.nodePool, (newCapacity > this.nodeCapacity) ? this.nodeCapacity : newCapacity);
		}
		this.nodeCapacity = newCapacity;
	}

	/// <summary>
	/// Returns the new node's id. Freed ids are reused first, in last-freed-first order.
	/// </summary>
	public int NewDysonNode(int protoId, Vector3 pos)
	{
		int num = 0;
		if (this.nodeRecycleCursor > 0)
		{
			int[] array = this.nodeRecycle;
			int num2 = this.nodeRecycleCursor - 1;
			this.nodeRecycleCursor = num2;
			num = array[num2];
		}
		else
		{
			// The post-increment hands out the old cursor. When it equals capacity the pool
			// doubles so the slot exists. For example, capacity 64 and cursor 64 give id 64,
			// cursor 65, and a 128-slot pool.
			num = this.nodeCursor++;
			if (num == this.nodeCapacity)
			{
				this.SetNodeCapacity(this.nodeCapacity * 2);
			}
		}
		// A slot that still holds an object is cleared with SetEmpty and reused rather than
		// replaced.
		if (this.nodePool[num] == null)
		{
			this.nodePool[num] = new DysonNode();
		}
		else
		{
			this.nodePool[num].SetEmpty();
		}
		this.nodePool[num].id = num;
		this.nodePool[num].protoId = protoId;
		this.nodePool[num].layerId = this.id;
		this.nodePool[num].pos = pos;
		this.nodePool[num].reserved = false;
		this.nodePool[num].sp = 0;
		this.nodePool[num].spMax = 30;
		this.nodePool[num].RecalcSpReq();
		this.nodePool[num].RecalcCpReq();
		// The sphere is told about every new node: its render data is added, the auto-node checks
		// run, and the models are rebuilt.
		this.dysonSphere.AddDysonNodeRData(this.nodePool[num], true);
		this.dysonSphere.CheckAutoNodes();
		this.dysonSphere.PickAutoNode();
		this.dysonSphere.modelRenderer.RebuildModels();
		return num;
	}

	/// <summary>
	/// An element with id 0 is treated as already removed and nothing happens.
	/// </summary>
	public void RemoveDysonNode(int nodeId)
	{
		if (this.nodePool[nodeId].id == 0)
		{
			return;
		}
		// Position, stored sp and drift velocity are captured before the node is freed, because
		// the sails below are placed from them.
		Vector3 vector = this.currentRotation * this.nodePool[nodeId].pos;
		int num = this.nodePool[nodeId].sp * 4;
		// Drift is tangential to the spin: the cross product with up, times the angular speed
		// converted from degrees to radians (0.017453292 is pi/180).
		Vector3 vector2 = this.currentRotation * (Vector3.Cross(this.nodePool[nodeId].pos, Vector3.up) * this.orbitAngularSpeed * 0.017453292f);
		this.dysonSphere.swarm.OnNodeRemove(this.id, nodeId);
		this.dysonSphere.RemoveAutoNode(this.nodePool[nodeId]);
		this.dysonSphere.RemoveNodeRocket(this.nodePool[nodeId]);
		this.dysonSphere.RemoveDysonNodeRData(this.nodePool[nodeId]);
		this.nodePool[nodeId].Free();
		this.nodePool[nodeId] = null;
		this.nodeRecycle[this.nodeRecycleCursor++] = nodeId;
		this.dysonSphere.CheckAutoNodes();
		this.dysonSphere.PickAutoNode();
		this.dysonSphere.modelRenderer.RebuildModels();
		// Sail lifetime is solarSailLife times 60 ticks. The +0.1 stops a value such as 599.9999
		// from truncating to 599.
		int num2 = (int)(GameMain.history.solarSailLife * 60f + 0.1f);
		long num3 = GameMain.gameTick + (long)num2;
		// The random scatter is seeded from the node id, so the same id always scatters the same
		// way. A node holding 30 sp releases 120 sails.
		int num4 = nodeId;
		for (int i = 0; i < num; i++)
		{
			Vector3 vector3 = vector + (Vector3)RandomTable.SphericNormal(ref num4, 80.0);
			Vector3 vector4 = vector2 + (Vector3)RandomTable.SphericNormal(ref num4, 1.5);
			this.dysonSphere.swarm.AddSolarSail(new DysonSail
			{
				px = vector3.x,
				py = vector3.y,
				pz = vector3.z,
				vx = vector4.x,
				vy = vector4.y,
				vz = vector4.z,
				gs = 1f
			}, 30, num3);
		}
	}

	/// <summary>
	/// Counts non-null slots across the whole array, slot 0 included, and compares the total with
	/// nodeCount. It returns false if a slot is occupied but also recycled, or freed but not
	/// recycled.
	/// </summary>
	public bool CheckLayerNodeCount()
	{
		int num = 0;
		for (int i = 0; i < this.nodePool.Length; i++)
		{
			if (this.nodePool[i] != null)
			{
				num++;
			}
		}
		return num == this.nodeCount;
	}

	private void SetFrameCapacity(int newCapacity)
	{
		DysonFrame[] array = this.framePool;
		this.framePool = new DysonFrame[newCapacity];
		this.frameRecycle = new int[newCapacity];
		if (array != null)
		{
			Array.Copy(array, this.framePool, (newCapacity > this.frameCapacity) ? this.frameCapacity : newCapacity);
		}
		this.frameCapacity = newCapacity;
	}

	/// <summary>
	/// Returns 0, creating nothing, when either id is out of range or empty, when both ids name the
	/// same node, or when the two nodes are already joined.
	/// </summary>
	public int NewDysonFrame(int protoId, int nodeAId, int nodeBId, bool euler)
	{
		// Casting to uint turns a negative id into a value above 2 billion, so one comparison
		// rejects both negative ids and ids at or past the cursor.
		if ((long)((uint)nodeAId) >= (long)this.nodeCursor)
		{
			return 0;
		}
		if ((long)((uint)nodeBId) >= (long)this.nodeCursor)
		{
			return 0;
		}
		DysonNode dysonNode = this.nodePool[nodeAId];
		DysonNode dysonNode2 = this.nodePool[nodeBId];
		if (dysonNode == null || dysonNode2 == null)
		{
			return 0;
		}
		if (dysonNode == dysonNode2)
		{
			return 0;
		}
		if (DysonNode.FrameBetween(dysonNode, dysonNode2) != null)
		{
			return 0;
		}
		int num = 0;
		if (this.frameRecycleCursor > 0)
		{
			int[] array = this.frameRecycle;
			int num2 = this.frameRecycleCursor - 1;
			this.frameRecycleCursor = num2;
			num = array[num2];
		}
		else
		{
			num = this.frameCursor++;
			if (num == this.frameCapacity)
			{
				this.SetFrameCapacity(this.frameCapacity * 2);
			}
		}
		if (this.framePool[num] == null)
		{
			this.framePool[num] = new DysonFrame();
		}
		else
		{
			this.framePool[num].SetEmpty();
		}
		this.framePool[num].id = num;
		this.framePool[num].layerId = this.id;
		// Frame prototype ids are stored after the node prototypes, offset by nodeProtoCount.
		this.framePool[num].protoId = protoId + DysonSphereSegmentRenderer.nodeProtoCount;
		this.framePool[num].reserved = false;
		this.framePool[num].nodeA = dysonNode;
		this.framePool[num].nodeB = dysonNode2;
		this.framePool[num].euler = euler;
		this.framePool[num].spA = 0;
		this.framePool[num].spB = 0;
		// spMax allows 10 per segment.
		this.framePool[num].spMax = this.framePool[num].segCount * 10;
		// Both end nodes list the frame, and their sp requirement is recalculated to include it.
		if (!dysonNode.frames.Contains(this.framePool[num]))
		{
			dysonNode.frames.Add(this.framePool[num]);
		}
		if (!dysonNode2.frames.Contains(this.framePool[num]))
		{
			dysonNode2.frames.Add(this.framePool[num]);
		}
		dysonNode.RecalcSpReq();
		dysonNode2.RecalcSpReq();
		this.dysonSphere.CheckAutoNodes();
		this.dysonSphere.PickAutoNode();
		this.dysonSphere.modelRenderer.RebuildModels();
		return num;
	}

	/// <summary>
	/// Before unlinking, releases sails along the frame in proportion to how far each segment was
	/// built.
	/// </summary>
	public void RemoveDysonFrame(int frameId)
	{
		if (this.framePool[frameId].id == 0)
		{
			return;
		}
		int num = (int)(GameMain.history.solarSailLife * 60f + 0.1f);
		long num2 = GameMain.gameTick + (long)num;
		int num3 = frameId;
		DysonFrame dysonFrame = this.framePool[frameId];
		Vector3 pos = dysonFrame.nodeA.pos;
		Vector3 pos2 = dysonFrame.nodeB.pos;
		int segCount = dysonFrame.segCount;
		Vector3 pos3 = pos;
		for (int i = 0; i < segCount; i++)
		{
			// Walks the arc from nodeA to nodeB (Elerp for euler frames, Slerp otherwise) and
			// places each segment's sails at the midpoint of its two end points.
			float t = ((float)i + 1f) / (float)segCount;
			Vector3 pos4 = pos3;
			pos3 = (dysonFrame.euler ? Maths.Elerp(pos, pos2, t) : Vector3.Slerp(pos, pos2, t));
			Vector3 pos5 = pos3;
			Vector3 a = (pos4 + pos5) * 0.5f;
			// spA fills segments from the nodeA end and spB from the nodeB end, 10 per segment.
			// For example, with segCount 3, spA 15 and spB 0, the segments release 40, 20 and 0
			// sails (fill 1, 0.5, 0 times 40).
			float t2 = Mathf.Clamp01(dysonFrame.spA / 10f - (float)i);
			float t3 = Mathf.Clamp01(dysonFrame.spB / 10f - (float)(segCount - i - 1));
			int num4 = Mathf.RoundToInt((t2 + t3) * 10f * 4f);
			Vector3 vector = this.currentRotation * a;
			Vector3 vector2 = this.currentRotation * (Vector3.Cross(a, Vector3.up) * this.orbitAngularSpeed * 0.017453292f);
			for (int j = 0; j < num4; j++)
			{
				Vector3 vector3 = vector + (Vector3)RandomTable.SphericNormal(ref num3, 40.0);
				Vector3 vector4 = vector2 + (Vector3)RandomTable.SphericNormal(ref num3, 1.0);
				this.dysonSphere.swarm.AddSolarSail(new DysonSail
				{
					px = vector3.x,
					py = vector3.y,
					pz = vector3.z,
					vx = vector4.x,
					vy = vector4.y,
					vz = vector4.z,
					gs = 1f
				}, 30, num2);
			}
		}
		// The frame is taken off both nodes and their sp requirement is recalculated, before the
		// frame is freed and its id recycled.
		this.framePool[frameId].nodeA.frames.Remove(this.framePool[frameId]);
		this.framePool[frameId].nodeB.frames.Remove(this.framePool[frameId]);
		this.framePool[frameId].nodeA.RecalcSpReq();
		this.framePool[frameId].nodeB.RecalcSpReq();
		this.framePool[frameId].Free();
		this.framePool[frameId] = null;
		this.frameRecycle[this.frameRecycleCursor++] = frameId;
		this.dysonSphere.CheckAutoNodes();
		this.dysonSphere.PickAutoNode();
		this.dysonSphere.modelRenderer.RebuildModels();
	}

	private void SetShellCapacity(int newCapacity)
	{
		DysonShell[] array = this.shellPool;
		this.shellPool = new DysonShell[newCapacity];
		this.shellRecycle = new int[newCapacity];
		if (array != null)
		{
			Array.Copy(array, this.shellPool, (newCapacity > this.shellCapacity) ? this.shellCapacity : newCapacity);
		}
		this.shellCapacity = newCapacity;
	}

	/// <summary>
	/// Takes the node ids of a closed loop in order and returns the new shell's id. It returns 0
	/// for null input, fewer than 3 ids, an out-of-range id, or any consecutive pair (the last pair
	/// wraps to the first id) that has no frame between them.
	/// </summary>
	public int NewDysonShell(int protoId, List<int> nodeIds)
	{
		if (nodeIds == null)
		{
			return 0;
		}
		if (nodeIds.Count < 3)
		{
			return 0;
		}
		for (int i = 0; i < nodeIds.Count; i++)
		{
			// The modulo wraps the last id back to the first, so the frame closing the loop is
			// also required.
			int index = nodeIds[i % nodeIds.Count];
			int index2 = nodeIds[(i + 1) % nodeIds.Count];
			if ((long)((uint)index) >= (long)this.nodeCursor)
			{
				return 0;
			}
			if ((long)((uint)index2) >= (long)this.nodeCursor)
			{
				return 0;
			}
			if (DysonNode.FrameBetween(this.nodePool[index], this.nodePool[index2]) == null)
			{
				return 0;
			}
		}
		int num = 0;
		if (this.shellRecycleCursor > 0)
		{
			int[] array = this.shellRecycle;
			int num2 = this.shellRecycleCursor - 1;
			this.shellRecycleCursor = num2;
			num = array[num2];
		}
		else
		{
			num = this.shellCursor++;
			if (num == this.shellCapacity)
			{
				this.SetShellCapacity(this.shellCapacity * 2);
			}
		}
		if (this.shellPool[num] == null)
		{
			this.shellPool[num] = new DysonShell(this);
		}
		else
		{
			this.shellPool[num].SetEmpty();
		}
		this.shellPool[num].id = num;
		this.shellPool[num].layerId = this.id;
		this.shellPool[num].protoId = protoId;
		// Layer 2, shell 7 gets seed 20007.
		this.shellPool[num].randSeed = this.id * 10000 + num;
		for (int j = 0; j < nodeIds.Count; j++)
		{
			DysonNode dysonNode = this.nodePool[nodeIds[j % nodeIds.Count]];
			DysonNode dysonNode2 = this.nodePool[nodeIds[(j + 1) % nodeIds.Count]];
			DysonFrame dysonFrame = DysonNode.FrameBetween(dysonNode, dysonNode2);
			List<Vector3> segments = dysonFrame.GetSegments();
			// Segments run from nodeA to nodeB. A frame walked the other way is read backwards.
			// The last point of each frame is dropped because the next frame starts at that same
			// node.
			if (dysonNode == dysonFrame.nodeA)
			{
				for (int k = 0; k < segments.Count - 1; k++)
				{
					this.shellPool[num].polygon.Add(segments[k]);
				}
			}
			else
			{
				for (int l = segments.Count - 1; l >= 1; l--)
				{
					this.shellPool[num].polygon.Add(segments[l]);
				}
			}
			// Maps each node id to that node's position in the shell's nodes list.
			this.shellPool[num].nodeIndexMap[nodeIds[j % nodeIds.Count]] = this.shellPool[num].nodes.Count;
			this.shellPool[num].nodes.Add(dysonNode);
			this.shellPool[num].frames.Add(dysonFrame);
			if (!dysonNode.shells.Contains(this.shellPool[num]))
			{
				dysonNode.shells.Add(this.shellPool[num]);
			}
		}
		// Geometry is generated only after the polygon, nodes and frames are complete. Each node
		// then recalculates its cp requirement to include the new shell.
		this.shellPool[num].GenerateGeometry();
		this.shellPool[num].GenerateModelObjects();
		foreach (DysonNode dysonNode3 in this.shellPool[num].nodes)
		{
			dysonNode3.RecalcCpReq();
		}
		return num;
	}

	/// <summary>
	/// For each node, removes every attached frame, then every attached shell, then the node
	/// itself. RemoveDysonNode does not detach frames or shells by itself.
	/// </summary>
	public void RemoveAllStructure()
	{
		for (int i = 0; i < this.nodePool.Length; i++)
		{
			DysonNode dysonNode = this.nodePool[i];
			if (dysonNode != null)
			{
				int num = 0;
				while (dysonNode.frames.Count > 0)
				{
					this.RemoveDysonFrame(dysonNode.frames[0].id);
					// The counter is shared by both loops and is a safeguard: if removal fails to
					// shrink a list, the loop stops after about 4096 passes instead of spinning
					// forever.
					if (num++ > 4096)
					{
						Assert.CannotBeReached();
						break;
					}
				}
				while (dysonNode.shells.Count > 0)
				{
					this.RemoveDysonShell(dysonNode.shells[0].id);
					if (num++ > 4096)
					{
						Assert.CannotBeReached();
						break;
					}
				}
				// Whether the node was fully built is read before removal frees it, and the
				// scenario is notified only in that case.
				bool flag = dysonNode.sp == dysonNode.spMax;
				this.RemoveDysonNode(dysonNode.id);
				if (flag)
				{
					GameMain.gameScenario.NotifyOnDeleteDysonNode();
				}
			}
		}
	}

	/// <summary>
	/// Releases one sail for every 2 cp units counted for each node's part of the shell, then
	/// unlinks and recycles the shell.
	/// </summary>
	public void RemoveDysonShell(int shellId)
	{
		if (this.shellPool[shellId].id == 0)
		{
			return;
		}
		int num = (int)(GameMain.history.solarSailLife * 60f + 0.1f);
		long num2 = GameMain.gameTick + (long)num;
		DysonShell dysonShell = this.shellPool[shellId];
		int num3 = shellId;
		int cpPerVertex = dysonShell.cpPerVertex;
		Vector3[] verts = dysonShell.verts;
		short[] vertsq = dysonShell.vertsq;
		for (int i = 0; i < dysonShell.nodes.Count; i++)
		{
			int num4 = dysonShell.nodecps[i];
			int num5 = dysonShell.vertsqOffset[i];
			// nodecps[i] is node i's count, and its vertices start at vertsqOffset[i]. With a
			// count of 10 and cpPerVertex of 2, j takes 0, 2, 4, 6, 8, giving 5 sails placed on
			// vertices offset+0 through offset+4. Each sail is scattered by up to half the grid
			// size.
			for (int j = 0; j < num4; j += 2)
			{
				Vector3 vector = verts[(int)vertsq[num5 + j / cpPerVertex]];
				Vector3 vector2 = this.currentRotation * (Vector3.Cross(vector, Vector3.up) * this.orbitAngularSpeed * 0.017453292f);
				vector = this.currentRotation * vector;
				vector += (Vector3)RandomTable.SphericNormal(ref num3, (double)(dysonShell.gridSize * 0.5f));
				vector2 += (Vector3)RandomTable.SphericNormal(ref num3, 1.2000000476837158);
				this.dysonSphere.swarm.AddSolarSail(new DysonSail
				{
					px = vector.x,
					py = vector.y,
					pz = vector.z,
					vx = vector2.x,
					vy = vector2.y,
					vz = vector2.z,
					gs = 1f
				}, 30, num2);
			}
		}
		// Each node drops the shell and recalculates its cp requirement before the shell is freed.
		foreach (DysonNode dysonNode in this.shellPool[shellId].nodes)
		{
			dysonNode.shells.Remove(this.shellPool[shellId]);
			dysonNode.RecalcCpReq();
		}
		this.shellPool[shellId].Free();
		this.shellPool[shellId] = null;
		this.shellRecycle[this.shellRecycleCursor++] = shellId;
	}

	public void SetPaintingGrid(int gridMode)
	{
		this.paintingGridMode = gridMode;
	}

	/// <summary>
	/// Keeps the given array itself and sizes the GPU buffer at 4 bytes per Color32. A null
	/// argument clears the colors and releases the buffer.
	/// </summary>
	public void SetPaintingData(Color32[] colors)
	{
		if (colors != null)
		{
			this.cellColors = colors;
			if (this.cellColorsBuffer == null)
			{
				this.cellColorsBuffer = new ComputeBuffer(this.cellColors.Length, 4);
			}
			// The buffer is recreated only when the color count changes. Otherwise the existing
			// buffer is reused.
			if (this.cellColorsBuffer.count != this.cellColors.Length)
			{
				this.cellColorsBuffer.Release();
				this.cellColorsBuffer = new ComputeBuffer(this.cellColors.Length, 4);
			}
			this.SetOverlayMatVars();
			return;
		}
		this.cellColors = null;
		if (this.cellColorsBuffer != null)
		{
			this.cellColorsBuffer.Release();
		}
		this.cellColorsBuffer = null;
	}

	/// <summary>
	/// Pushes layer settings to the overlay material, which Init must have created. The stencil
	/// value is the layer id plus 200. Colors are uploaded only when a buffer exists.
	/// </summary>
	public void SetOverlayMatVars()
	{
		this.paintingOverlayMat.SetInt("_Stencil", this.id + 200);
		this.paintingOverlayMat.SetFloat("_OrbitRadius", this.orbitRadius);
		// Grid mode 0 turns the graticule on, and any other mode turns it off.
		this.paintingOverlayMat.SetInt("_IsGraticule", (this.paintingGridMode == 0) ? 1 : 0);
		if (this.cellColorsBuffer != null)
		{
			this.cellColorsBuffer.SetData(this.cellColors);
			this.paintingOverlayMat.SetBuffer("_Color32Buffer", this.cellColorsBuffer);
		}
	}

	/// <summary>
	/// Starts an eased move of the orbit plane from _q0 to _q1. Near-identical rotations start
	/// nothing and leave the transition flag as it was.
	/// </summary>
	public void InitOrbitRotation(Quaternion _q0, Quaternion _q1)
	{
		this.q0 = _q0;
		this.q1 = _q1;
		float num = Quaternion.Angle(this.q0, this.q1);
		if (num > 1E-07)
		{
			// Angle in degrees divided by angular speed gives the duration, which advances 1/60
			// per tick. For example, 30 degrees at speed 1 takes 30, or 1800 ticks.
			this.transitionTotalTime = num / this.orbitAngularSpeed;
			this.transitionTime = 0f;
			this.orbitProgress = 0f;
			this.transtioning = true;
		}
	}

	public void UpdateOrbitRotation()
	{
		if (this.transtioning)
		{
			this.transitionTime += 0.016666668f;
			this.transitionTime = Mathf.Clamp(this.transitionTime, 0f, this.transitionTotalTime);
			// Cosine ease: progress is 0 at the start, 0.5 halfway and 1 at the end, slow at both
			// ends.
			this.orbitProgress = (-Mathf.Cos(this.transitionTime * 3.1415927f / this.transitionTotalTime) + 1f) * 0.5f;
			// Snaps to the exact end once within 0.01% of the total, so float error cannot leave
			// the transition running.
			if (this.transitionTime / this.transitionTotalTime > 0.9999f)
			{
				this.transitionTime = this.transitionTotalTime;
				this.orbitProgress = 1f;
				this.transtioning = false;
			}
			this.orbitRotation = Quaternion.Slerp(this.q0, this.q1, this.orbitProgress);
		}
	}

	/// <summary>
	/// Run once per tick, before nodes are positioned from currentRotation.
	/// </summary>
	public void GameTick(long gameTick)
	{
		this.UpdateOrbitRotation();
		// Angular speed is degrees per 60 ticks. The angle wraps into 0 to 360 in both directions,
		// so negative speeds also work.
		this.currentAngle += this.orbitAngularSpeed * 0.016666668f;
		if (this.currentAngle > 360f)
		{
			this.currentAngle -= 360f;
		}
		if (this.currentAngle < 0f)
		{
			this.currentAngle += 360f;
		}
		// The spin is about the orbit plane's own y axis. nextRotation is the rotation one tick
		// ahead.
		this.currentRotation = this.orbitRotation * Quaternion.Euler(0f, -this.currentAngle, 0f);
		this.currentRotation = this.currentRotation.normalized;
		this.nextRotation = this.orbitRotation * Quaternion.Euler(0f, -this.currentAngle - this.orbitAngularSpeed * 0.016666668f, 0f);
		DysonSwarm swarm = this.dysonSphere.swarm;
		// Each node is handled on one tick in every 120, picked by id modulo 120. At tick 245 the
		// bucket is 5, so nodes 5, 125, 245 and so on that are fully built place their order.
		int num = (int)(gameTick % 120L);
		for (int i = 1; i < this.nodeCursor; i++)
		{
			DysonNode dysonNode = this.nodePool[i];
			if (dysonNode != null && dysonNode.id == i && dysonNode.id % 120 == num && dysonNode.sp == dysonNode.spMax)
			{
				dysonNode.OrderConstructCp(gameTick, swarm);
			}
		}
	}

	public DysonSphere dysonSphere;

	public GameData gameData;

	public StarData starData;

	public int id;

	public float orbitRadius;

	public Quaternion targetOrbitRotation;

	public Quaternion orbitRotation;

	public float orbitAngularSpeed;

	public float currentAngle;

	public Quaternion currentRotation;

	public Quaternion nextRotation;

	/// <summary>
	/// Starts at 1. Import reads it from saves, and blueprints leave it unchanged.
	/// </summary>
	public int drawingGridMode = 1;

	public int paintingGridMode;

	public Color32[] cellColors;

	public ComputeBuffer cellColorsBuffer;

	public Material paintingOverlayMat;

	public DysonNode[] nodePool;

	public int nodeCapacity;

	/// <summary>
	/// Next never-used slot. It starts at 1 so id 0 can mean "no element".
	/// </summary>
	public int nodeCursor = 1;

	/// <summary>
	/// Stack of freed ids. Only the first nodeRecycleCursor entries are valid.
	/// </summary>
	public int[] nodeRecycle;

	public int nodeRecycleCursor;

	public DysonFrame[] framePool;

	public int frameCapacity;

	public int frameCursor = 1;

	public int[] frameRecycle;

	public int frameRecycleCursor;

	public DysonShell[] shellPool;

	public int shellCapacity;

	public int shellCursor = 1;

	public int[] shellRecycle;

	public int shellRecycleCursor;

	private float orbitProgress;

	private float transitionTotalTime;

	private float transitionTime;

	/// <summary>
	/// Start and end rotations of the current orbit transition, slerped by UpdateOrbitRotation.
	/// </summary>
	public Quaternion q0;

	public Quaternion q1;

	/// <summary>
	/// True while an orbit transition is in progress. UpdateOrbitRotation clears it on completion.
	/// </summary>
	public bool transtioning;
}
