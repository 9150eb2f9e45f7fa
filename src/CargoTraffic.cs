using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// A planet's belts and the parts that sit on them. Belts linked output to main input form one
/// cargo path; a belt that feeds another from the side ends its path there, and its path hands
/// cargo over at the other belt's place. Each pool hands out ids from 1 and reuses freed ids first.
/// </summary>
public class CargoTraffic
{
	public PlanetData planet;

	public PlanetFactory factory;

	public CargoContainer container;

	public BeltComponent[] beltPool;

	/// <summary>
	/// Every pool starts at id 1 because 0 means "none" in every link, and every pool loop starts
	/// at 1.
	/// </summary>
	public int beltCursor = 1;

	private int beltCapacity;

	private int[] beltRecycle;

	private int beltRecycleCursor;

	public SplitterComponent[] splitterPool;

	public int splitterCursor = 1;

	private int splitterCapacity;

	private int[] splitterRecycle;

	private int splitterRecycleCursor;

	public PilerComponent[] pilerPool;

	public int pilerCursor = 1;

	private int pilerCapacity;

	private int[] pilerRecycle;

	private int pilerRecycleCursor;

	public MonitorComponent[] monitorPool;

	public int monitorCursor = 1;

	private int monitorCapacity;

	private int[] monitorRecycle;

	private int monitorRecycleCursor;

	public SpraycoaterComponent[] spraycoaterPool;

	public int spraycoaterCursor = 1;

	private int spraycoaterCapacity;

	private int[] spraycoaterRecycle;

	private int spraycoaterRecycleCursor;

	public CargoPath[] pathPool;

	public int pathCursor = 1;

	private int pathCapacity;

	private int[] pathRecycle;

	private int pathRecycleCursor;

	/// <summary>
	/// One renderer per belt speed tier; beltRenderingIds holds each belt's node there, -1 for none.
	/// </summary>
	private BeltRenderingBatch[] beltRenderingBatch;

	/// <summary>
	/// Per belt, this holds tier * 0x1000000 plus the node in that tier's batch, or -1 when the
	/// belt is not drawn.
	/// </summary>
	private int[] beltRenderingIds;

	/// <summary>
	/// Path units per metre of belt; a cargo takes CargoPath.kCargoLength units.
	/// </summary>
	private const float kUnitsPerMeter = 40f;

	public CargoTraffic(PlanetData _planet)
	{
		this.planet = _planet;
		this.factory = _planet.factory;
		this.container = this.factory.cargoContainer;
		this.SetBeltCapacity(256);
		this.SetSplitterCapacity(16);
		this.SetPilerCapacity(16);
		this.SetMonitorCapacity(16);
		this.SetSpraycoaterCapacity(16);
		this.SetPathCapacity(64);
	}

	public void Free()
	{
		this.DestroyRenderingBatches();
		if (this.pathPool != null)
		{
			for (int i = 0; i < this.pathPool.Length; i++)
			{
				if (this.pathPool[i] != null)
				{
					this.pathPool[i].Free();
				}
			}
		}
		this.beltPool = null;
		this.splitterPool = null;
		this.pilerPool = null;
		this.monitorPool = null;
		this.spraycoaterPool = null;
		this.pathPool = null;
		this.beltRecycle = null;
		this.splitterRecycle = null;
		this.pilerRecycle = null;
		this.monitorRecycle = null;
		this.spraycoaterRecycle = null;
		this.pathRecycle = null;
		this.beltRenderingIds = null;
		this.container = null;
		this.factory = null;
		this.planet = null;
	}

	#region pools

	private static void Grow<T>(ref T[] pool, ref int[] recycle, ref int capacity, int newCapacity)
	{
		T[] old = pool;
		int[] oldRecycle = recycle;
		pool = new T[newCapacity];
		recycle = new int[newCapacity];
		if (old != null)
		{
			Array.Copy(old, pool, Math.Min(capacity, newCapacity));
			// The recycle list grows with the pool, so it can hold every freed id.
			Array.Copy(oldRecycle, recycle, Math.Min(capacity, newCapacity));
		}
		capacity = newCapacity;
	}

	private void SetBeltCapacity(int newCapacity)
	{
		Grow(ref this.beltPool, ref this.beltRecycle, ref this.beltCapacity, newCapacity);
		int[] old = this.beltRenderingIds;
		this.beltRenderingIds = new int[newCapacity];
		for (int i = 0; i < newCapacity; i++)
		{
			this.beltRenderingIds[i] = (old != null && i < old.Length) ? old[i] : -1;
		}
	}

	private void SetSplitterCapacity(int newCapacity)
	{
		Grow(ref this.splitterPool, ref this.splitterRecycle, ref this.splitterCapacity, newCapacity);
	}

	private void SetPilerCapacity(int newCapacity)
	{
		Grow(ref this.pilerPool, ref this.pilerRecycle, ref this.pilerCapacity, newCapacity);
	}

	private void SetMonitorCapacity(int newCapacity)
	{
		Grow(ref this.monitorPool, ref this.monitorRecycle, ref this.monitorCapacity, newCapacity);
	}

	private void SetSpraycoaterCapacity(int newCapacity)
	{
		Grow(ref this.spraycoaterPool, ref this.spraycoaterRecycle, ref this.spraycoaterCapacity, newCapacity);
	}

	private void SetPathCapacity(int newCapacity)
	{
		Grow(ref this.pathPool, ref this.pathRecycle, ref this.pathCapacity, newCapacity);
	}

	private static int TakeId(ref int cursor, int[] recycle, ref int recycleCursor)
	{
		if (recycleCursor > 0)
		{
			// Freed ids come back last in, first out.
			return recycle[--recycleCursor];
		}
		return cursor++;
	}

	public int NewBeltComponent(int entityId, int speed)
	{
		int id = TakeId(ref this.beltCursor, this.beltRecycle, ref this.beltRecycleCursor);
		// A recycled id is always below capacity. Only a fresh id can equal it, and the pool
		// doubles before that slot is used.
		if (id == this.beltCapacity)
		{
			this.SetBeltCapacity(this.beltCapacity * 2);
		}
		this.beltPool[id].SetEmpty();
		this.beltPool[id].id = id;
		this.beltPool[id].entityId = entityId;
		this.beltPool[id].speed = speed;
		// A reused id may still hold an old render id, so it is reset to undrawn.
		this.beltRenderingIds[id] = -1;
		this.factory.entityPool[entityId].beltId = id;
		return id;
	}

	/// <summary>
	/// Unlinks the belt from its neighbours, takes its stretch out of the paths and frees its id.
	/// </summary>
	public void RemoveBeltComponent(int id)
	{
		// A slot whose id does not match is free, so a second remove returns here.
		if (this.beltPool[id].id != id)
		{
			return;
		}
		this.RemoveBeltRenderer(id);
		// Cutting every link first rebuilds the neighbours' paths without this belt and leaves it
		// alone on its own path.
		this.AlterBeltConnections(id, 0, 0, 0, 0);
		int pathId = this.beltPool[id].segPathId;
		if (pathId > 0)
		{
			// That lone path is then rebuilt with the belt left out, which drops its cargos.
			this.RebuildPaths(new HashSet<int> { pathId }, new HashSet<int> { id }, id);
		}
		this.beltPool[id].SetEmpty();
		// This must follow RebuildPaths, which still reads the belt's stretch.
		this.beltRecycle[this.beltRecycleCursor++] = id;
	}

	public int NewSplitterComponent(int entityId)
	{
		int id = TakeId(ref this.splitterCursor, this.splitterRecycle, ref this.splitterRecycleCursor);
		if (id == this.splitterCapacity)
		{
			this.SetSplitterCapacity(this.splitterCapacity * 2);
		}
		this.splitterPool[id].SetEmpty();
		this.splitterPool[id].id = id;
		this.splitterPool[id].entityId = entityId;
		this.factory.entityPool[entityId].splitterId = id;
		return id;
	}

	public void RemoveSplitterComponent(int id)
	{
		if (this.splitterPool[id].id == id)
		{
			this.splitterPool[id].SetEmpty();
			this.splitterRecycle[this.splitterRecycleCursor++] = id;
		}
	}

	public int NewPilerComponent(int entityId)
	{
		int id = TakeId(ref this.pilerCursor, this.pilerRecycle, ref this.pilerRecycleCursor);
		if (id == this.pilerCapacity)
		{
			this.SetPilerCapacity(this.pilerCapacity * 2);
		}
		this.pilerPool[id].SetEmpty();
		this.pilerPool[id].id = id;
		this.pilerPool[id].entityId = entityId;
		this.pilerPool[id].pilerState = PilerState.Pile;
		this.factory.entityPool[entityId].pilerId = id;
		return id;
	}

	public void RemovePilerComponent(int id)
	{
		if (this.pilerPool[id].id == id)
		{
			this.pilerPool[id].SetEmpty();
			this.pilerRecycle[this.pilerRecycleCursor++] = id;
		}
	}

	public int NewMonitorComponent(int entityId)
	{
		int id = TakeId(ref this.monitorCursor, this.monitorRecycle, ref this.monitorRecycleCursor);
		if (id == this.monitorCapacity)
		{
			this.SetMonitorCapacity(this.monitorCapacity * 2);
		}
		this.monitorPool[id].SetEmpty();
		this.monitorPool[id].id = id;
		this.monitorPool[id].entityId = entityId;
		this.factory.entityPool[entityId].monitorId = id;
		return id;
	}

	public void RemoveMonitorComponent(int id)
	{
		if (this.monitorPool[id].id == id)
		{
			this.monitorPool[id].SetEmpty();
			this.monitorRecycle[this.monitorRecycleCursor++] = id;
		}
	}

	public int NewSpraycoaterComponent(int entityId, int incCapacity)
	{
		int id = TakeId(ref this.spraycoaterCursor, this.spraycoaterRecycle, ref this.spraycoaterRecycleCursor);
		if (id == this.spraycoaterCapacity)
		{
			this.SetSpraycoaterCapacity(this.spraycoaterCapacity * 2);
		}
		this.spraycoaterPool[id].SetEmpty();
		this.spraycoaterPool[id].id = id;
		this.spraycoaterPool[id].entityId = entityId;
		this.spraycoaterPool[id].incCapacity = incCapacity;
		this.factory.entityPool[entityId].spraycoaterId = id;
		return id;
	}

	public void RemoveSpraycoaterComponent(int id)
	{
		if (this.spraycoaterPool[id].id == id)
		{
			this.spraycoaterPool[id].SetEmpty();
			this.spraycoaterRecycle[this.spraycoaterRecycleCursor++] = id;
		}
	}

	private CargoPath NewCargoPath()
	{
		int id = TakeId(ref this.pathCursor, this.pathRecycle, ref this.pathRecycleCursor);
		if (id == this.pathCapacity)
		{
			this.SetPathCapacity(this.pathCapacity * 2);
		}
		CargoPath path = new CargoPath(this.container);
		path.id = id;
		this.pathPool[id] = path;
		return path;
	}

	private void RemoveCargoPath(int id)
	{
		if (id > 0 && this.pathPool[id] != null)
		{
			this.pathPool[id].Free();
			this.pathPool[id] = null;
			this.pathRecycle[this.pathRecycleCursor++] = id;
		}
	}

	public CargoPath GetCargoPath(int pathId)
	{
		if (pathId <= 0 || pathId >= this.pathCursor)
		{
			return null;
		}
		return this.pathPool[pathId];
	}

	#endregion

	#region belt links and paths

	/// <summary>
	/// Sets a belt's output and its back, left and right inputs, and keeps the belts at the other
	/// ends pointing back at it; the paths of every belt involved are then built again.
	/// </summary>
	public void AlterBeltConnections(int beltId, int outputId, int backInputId, int leftInputId, int rightInputId, bool updateRender = true)
	{
		// Id 0 and free slots are ignored.
		if (beltId <= 0 || this.beltPool[beltId].id != beltId)
		{
			return;
		}
		// Old neighbours are touched too, so their main inputs and paths are refreshed after
		// losing this belt.
		HashSet<int> touched = new HashSet<int> { beltId };
		ref BeltComponent belt = ref this.beltPool[beltId];
		int[] oldLinks = new int[] { belt.outputId, belt.backInputId, belt.leftInputId, belt.rightInputId };
		foreach (int other in oldLinks)
		{
			if (other > 0)
			{
				touched.Add(other);
			}
		}
		if (belt.outputId > 0 && belt.outputId != outputId)
		{
			// The old output forgets this belt only when the output changes.
			this.DetachInput(belt.outputId, beltId);
		}
		int[] oldInputs = new int[] { belt.backInputId, belt.leftInputId, belt.rightInputId };
		foreach (int input in oldInputs)
		{
			// An old input that is no longer listed loses its output only if that output still
			// points at this belt.
			if (input > 0 && input != backInputId && input != leftInputId && input != rightInputId && this.beltPool[input].outputId == beltId)
			{
				this.beltPool[input].outputId = 0;
			}
		}
		belt.outputId = outputId;
		belt.backInputId = backInputId;
		belt.leftInputId = leftInputId;
		belt.rightInputId = rightInputId;
		if (outputId > 0)
		{
			touched.Add(outputId);
			// The output's side slot is chosen from the geometry of the two belts.
			this.AttachInput(outputId, beltId);
		}
		int[] newInputs = new int[] { backInputId, leftInputId, rightInputId };
		foreach (int input in newInputs)
		{
			if (input <= 0)
			{
				continue;
			}
			touched.Add(input);
			int oldOutput = this.beltPool[input].outputId;
			// A belt has one output, so an input that fed another belt is taken off that belt
			// first.
			if (oldOutput > 0 && oldOutput != beltId)
			{
				touched.Add(oldOutput);
				this.DetachInput(oldOutput, input);
			}
			this.beltPool[input].outputId = beltId;
		}
		// Main inputs are chosen only after every back, left and right link above is final.
		foreach (int id in touched)
		{
			this.RefreshMainInput(id);
		}
		HashSet<int> paths = new HashSet<int>();
		HashSet<int> belts = new HashSet<int>();
		foreach (int id in touched)
		{
			// The paths of the touched belts and of all their neighbours are rebuilt together, so
			// a run split or joined here is laid out in one pass.
			this.CollectNeighbourhood(id, belts, paths);
		}
		this.RebuildPaths(paths, belts, 0);
		if (updateRender)
		{
			foreach (int id in touched)
			{
				// Only belts that are already drawn get redrawn.
				if (this.beltRenderingIds[id] >= 0)
				{
					this.AlterBeltRenderer(id, this.factory.entityPool, null, false);
				}
			}
		}
	}

	private void CollectNeighbourhood(int beltId, HashSet<int> belts, HashSet<int> paths)
	{
		ref BeltComponent belt = ref this.beltPool[beltId];
		belts.Add(beltId);
		if (belt.segPathId > 0)
		{
			paths.Add(belt.segPathId);
		}
		int[] links = new int[] { belt.outputId, belt.backInputId, belt.leftInputId, belt.rightInputId };
		foreach (int other in links)
		{
			if (other > 0 && this.beltPool[other].segPathId > 0)
			{
				paths.Add(this.beltPool[other].segPathId);
			}
		}
	}

	private void DetachInput(int beltId, int inputId)
	{
		ref BeltComponent belt = ref this.beltPool[beltId];
		if (belt.backInputId == inputId)
		{
			belt.backInputId = 0;
		}
		if (belt.leftInputId == inputId)
		{
			belt.leftInputId = 0;
		}
		if (belt.rightInputId == inputId)
		{
			belt.rightInputId = 0;
		}
	}

	/// <summary>
	/// An input behind the belt's run becomes its back input, one beside it a left or right input.
	/// </summary>
	private void AttachInput(int beltId, int inputId)
	{
		ref BeltComponent belt = ref this.beltPool[beltId];
		// An input already attached on any side changes nothing.
		if (belt.backInputId == inputId || belt.leftInputId == inputId || belt.rightInputId == inputId)
		{
			return;
		}
		EntityData[] entityPool = this.factory.entityPool;
		Vector3 pos = entityPool[belt.entityId].pos;
		Vector3 inputPos = entityPool[this.beltPool[inputId].entityId].pos;
		Vector3 forward = Vector3.zero;
		// Forward points towards the output, or, failing that, away from the back input.
		if (belt.outputId > 0)
		{
			forward = entityPool[this.beltPool[belt.outputId].entityId].pos - pos;
		}
		else if (belt.backInputId > 0)
		{
			forward = pos - entityPool[this.beltPool[belt.backInputId].entityId].pos;
		}
		Vector3 toInput = inputPos - pos;
		// With no direction known, the first free slot of back, left and right is used. When all
		// three are taken, right is replaced.
		if (forward.sqrMagnitude < 1E-06f)
		{
			if (belt.backInputId == 0)
			{
				belt.backInputId = inputId;
			}
			else if (belt.leftInputId == 0)
			{
				belt.leftInputId = inputId;
			}
			else
			{
				belt.rightInputId = inputId;
			}
			return;
		}
		float along = Vector3.Dot(forward.normalized, toInput.normalized);
		// A dot below -0.7 puts the input more than about 134 degrees from forward, that is,
		// behind the belt.
		if (along < -0.7f && belt.backInputId == 0)
		{
			belt.backInputId = inputId;
			return;
		}
		// pos serves as the up direction, as in BuildPathFrom. The sign of the cross product along
		// it picks the side, and positive means left.
		float side = Vector3.Dot(Vector3.Cross(forward, toInput), pos);
		// If the preferred side is taken, the input falls to right, then left, then back. With all
		// three taken it is not attached.
		if (side > 0f && belt.leftInputId == 0)
		{
			belt.leftInputId = inputId;
		}
		else if (belt.rightInputId == 0)
		{
			belt.rightInputId = inputId;
		}
		else if (belt.leftInputId == 0)
		{
			belt.leftInputId = inputId;
		}
		else if (belt.backInputId == 0)
		{
			belt.backInputId = inputId;
		}
	}

	/// <summary>
	/// The back input continues the path; without one, a single side input does.
	/// </summary>
	private void RefreshMainInput(int beltId)
	{
		ref BeltComponent belt = ref this.beltPool[beltId];
		if (belt.backInputId > 0)
		{
			belt.mainInputId = belt.backInputId;
		}
		else if (belt.leftInputId > 0 && belt.rightInputId == 0)
		{
			// Two side inputs and no back input give no main input, so neither continues this
			// belt's path.
			belt.mainInputId = belt.leftInputId;
		}
		else if (belt.rightInputId > 0 && belt.leftInputId == 0)
		{
			belt.mainInputId = belt.rightInputId;
		}
		else
		{
			belt.mainInputId = 0;
		}
	}

	/// <summary>
	/// Takes the given paths apart and builds new ones from their belts and the extra belts,
	/// keeping every cargo on the belt it was on. A removed belt is left out and its cargos dropped.
	/// </summary>
	private void RebuildPaths(HashSet<int> pathIds, HashSet<int> extraBelts, int removedBelt)
	{
		HashSet<int> belts = new HashSet<int>(extraBelts);
		List<(int belt, int offset, int cargoId)> cargos = new List<(int, int, int)>();
		HashSet<int> feeders = new HashSet<int>();
		foreach (int pathId in pathIds)
		{
			CargoPath path = this.pathPool[pathId];
			if (path == null)
			{
				continue;
			}
			foreach (int b in path.belts)
			{
				belts.Add(b);
			}
			foreach (int input in path.inputPaths)
			{
				// Paths outside the set that fed these ones are linked again later, because the
				// paths they handed cargo to are replaced.
				if (input != pathId && !pathIds.Contains(input))
				{
					feeders.Add(input);
				}
			}
			int length = path.closed ? path.pathLength - CargoPath.kBuckleBufferLength : path.pathLength;
			for (int k = 0; k < length; k++)
			{
				if (path.buffer[k] != CargoPath.kCargoSign)
				{
					continue;
				}
				// The four units after a cargo sign hold the id in base 100, each digit plus 1.
				// For example, id 12345 is stored as 46, 24, 2, 1.
				int cargoId = path.buffer[k + 1] - 1 + (path.buffer[k + 2] - 1) * 100 + (path.buffer[k + 3] - 1) * 10000 + (path.buffer[k + 4] - 1) * 1000000;
				// A cargo outside every stretch keeps owner 0 and is dropped below.
				int owner = 0;
				foreach (int b in path.belts)
				{
					ref BeltComponent bc = ref this.beltPool[b];
					if (bc.segPathId == pathId && k >= bc.segIndex && k < bc.segIndex + bc.segLength)
					{
						owner = b;
						break;
					}
				}
				// The offset is relative to the owning belt's stretch, so the cargo can be put
				// back after the stretch moves.
				cargos.Add((owner, (owner > 0) ? (k - this.beltPool[owner].segIndex) : 0, cargoId));
			}
		}
		foreach (int pathId in pathIds)
		{
			// Old paths are removed before new ones are made, so their ids are reused first.
			this.RemoveCargoPath(pathId);
		}
		if (removedBelt > 0)
		{
			belts.Remove(removedBelt);
		}
		foreach (int b in belts)
		{
			// Zero marks a belt as not yet laid. BuildPathFrom sets it, so each run is built only
			// once.
			this.beltPool[b].segPathId = 0;
		}
		List<CargoPath> built = new List<CargoPath>();
		foreach (int b in belts)
		{
			// Freed belt slots are skipped.
			if (this.beltPool[b].id != b || this.beltPool[b].segPathId > 0)
			{
				continue;
			}
			built.Add(this.BuildPathFrom(b, removedBelt));
		}
		foreach (CargoPath path in built)
		{
			// Outputs are linked only after every new path exists, since a path may feed one built
			// after it.
			this.LinkPathOutput(path);
		}
		foreach (int feeder in feeders)
		{
			if (this.pathPool[feeder] != null)
			{
				this.LinkPathOutput(this.pathPool[feeder]);
			}
		}
		foreach ((int belt, int offset, int cargoId) in cargos)
		{
			bool placed = false;
			if (belt > 0 && belt != removedBelt && this.beltPool[belt].segPathId > 0)
			{
				CargoPath path = this.pathPool[this.beltPool[belt].segPathId];
				// The new stretch may be shorter, so the offset is clamped to its last unit.
				int index = this.beltPool[belt].segIndex + Math.Min(offset, this.beltPool[belt].segLength - 1);
				placed = path.TryInsertCargoNoSqueeze(index, cargoId);
			}
			if (!placed)
			{
				// A cargo with no belt left, or no room on it, is removed from the container.
				this.container.RemoveCargo(cargoId);
			}
		}
	}

	/// <summary>
	/// Walks back along main inputs to the head of the run (or round a loop), then lays every belt
	/// of the run onto a new path.
	/// </summary>
	private CargoPath BuildPathFrom(int beltId, int removedBelt)
	{
		int head = beltId;
		int steps = 0;
		bool loop = false;
		while (true)
		{
			int prev = this.beltPool[head].mainInputId;
			// Walking back stops at the removed belt or where the main input does not actually
			// output into this belt.
			if (prev <= 0 || prev == removedBelt || this.beltPool[prev].id != prev || this.beltPool[prev].outputId != head)
			{
				break;
			}
			head = prev;
			// Coming back to the start, or taking more steps than there are belt ids, means the
			// run is a loop.
			if (head == beltId || ++steps > this.beltCursor)
			{
				loop = true;
				break;
			}
		}
		List<int> run = new List<int>();
		int cur = head;
		while (true)
		{
			run.Add(cur);
			int next = this.beltPool[cur].outputId;
			// The run ends where the next belt does not take this one as its main input, so a side
			// feed ends the path.
			if (next <= 0 || next == removedBelt || this.beltPool[next].id != next || this.beltPool[next].mainInputId != cur)
			{
				break;
			}
			if (next == head)
			{
				loop = true;
				break;
			}
			cur = next;
			// This cap keeps a damaged link graph from being walked forever.
			if (run.Count > this.beltCursor)
			{
				break;
			}
		}
		CargoPath path = this.NewCargoPath();
		EntityData[] entityPool = this.factory.entityPool;
		for (int i = 0; i < run.Count; i++)
		{
			int b = run[i];
			Vector3 pos = entityPool[this.beltPool[b].entityId].pos;
			// The first belt of a loop follows the last one.
			int prevBelt = (i > 0) ? run[i - 1] : (loop ? run[run.Count - 1] : 0);
			int nextBelt = this.beltPool[b].outputId;
			if (nextBelt == removedBelt)
			{
				nextBelt = 0;
			}
			Vector3 prevPos = (prevBelt > 0) ? entityPool[this.beltPool[prevBelt].entityId].pos : Vector3.zero;
			Vector3 nextPos = (nextBelt > 0) ? entityPool[this.beltPool[nextBelt].entityId].pos : Vector3.zero;
			Vector3 start;
			Vector3 end;
			if (prevBelt > 0)
			{
				// Each stretch runs from the midpoint with the previous belt to the midpoint with
				// the next, so neighbouring stretches meet end to end. An open end is mirrored
				// about the belt's centre.
				start = (prevPos + pos) * 0.5f;
			}
			else if (nextBelt > 0)
			{
				start = pos - (nextPos - pos) * 0.5f;
			}
			else
			{
				// A belt with no neighbours spans from half a metre on one side to half a metre on
				// the other, at right angles to world up. At a pole the cross product is zero, so
				// start, end and pos coincide.
				start = pos - Vector3.Cross(pos.normalized, Vector3.up).normalized * 0.5f;
			}
			if (nextBelt > 0)
			{
				end = (pos + nextPos) * 0.5f;
			}
			else
			{
				end = pos + (pos - start);
			}
			// At 40 units per metre, 1.2 metres between midpoints gives 48 units. A stretch is
			// never shorter than one cargo length.
			int length = Math.Max(CargoPath.kCargoLength, Mathf.RoundToInt((end - start).magnitude * kUnitsPerMeter));
			// This is the number of units from the stretch start to the belt centre; 0.6 metres
			// gives 24. It is clamped into the stretch.
			int pivot = Mathf.Clamp(Mathf.RoundToInt((pos - start).magnitude * kUnitsPerMeter), 0, length - 1);
			Vector3[] points = new Vector3[length];
			Quaternion[] rots = new Quaternion[length];
			Vector3 dir = end - start;
			// One rotation covers the whole stretch, with pos as up.
			Quaternion rot = (dir.sqrMagnitude > 1E-08f) ? Quaternion.LookRotation(dir, pos.normalized) : Quaternion.identity;
			for (int j = 0; j < length; j++)
			{
				// Points sit at unit centres. With 48 units, unit 0 lies 0.5/48 of the way along.
				points[j] = Vector3.Lerp(start, end, (j + 0.5f) / length);
				rots[j] = rot;
			}
			ref BeltComponent belt = ref this.beltPool[b];
			belt.segPathId = path.id;
			// Stretches are appended in run order, so each starts where the previous one ended.
			belt.segIndex = path.pathLength;
			belt.segLength = length;
			belt.segPivotOffset = pivot;
			// Speed 0 is treated as 1.
			path.AddBuffer(length, Math.Max(belt.speed, 1), points, rots, Vector3.zero);
			path.AddRelatedBelt(b);
		}
		// A loop shorter than one cargo is left open.
		if (loop && path.pathLength >= CargoPath.kCargoLength)
		{
			path.PathClose();
		}
		return path;
	}

	/// <summary>
	/// A path whose last belt feeds another belt from the side hands its cargo over at that belt.
	/// </summary>
	private void LinkPathOutput(CargoPath path)
	{
		// A closed path has no end to hand cargo from.
		if (path.closed || path.belts.Count == 0)
		{
			return;
		}
		int last = path.belts[path.belts.Count - 1];
		int next = this.beltPool[last].outputId;
		// Cargo enters the other path at the target belt's centre. An output on the same path, or
		// to no belt, clears the link.
		if (next > 0 && this.beltPool[next].id == next && this.beltPool[next].segPathId > 0 && this.beltPool[next].segPathId != path.id)
		{
			CargoPath target = this.pathPool[this.beltPool[next].segPathId];
			path.SetOutput(target, this.beltPool[next].segIndex + this.beltPool[next].segPivotOffset);
			target.AddRelatedInputPath(path.id);
		}
		else
		{
			path.UnsetOutput();
		}
	}

	public void ConnectToSplitter(int splitterId, int beltId, int slot, bool forOutput)
	{
		this.splitterPool[splitterId].AlterBelt(slot, beltId, forOutput);
		this.splitterPool[splitterId].CheckPriorityPreset();
	}

	public void ConnectToMonitor(int monitorId, int beltId, int offset)
	{
		this.monitorPool[monitorId].SetTargetBelt(beltId, offset);
	}

	public void ConnectToSpraycoater(int spraycoaterId, int cargoBeltId, int incBeltId)
	{
		this.spraycoaterPool[spraycoaterId].SetCargoBeltId(this.factory, this.factory.entityAnimPool, cargoBeltId);
		this.spraycoaterPool[spraycoaterId].SetIncBeltId(this.factory, this.factory.entityAnimPool, incBeltId);
	}

	/// <summary>
	/// Finds the piler's input and output belts from its entity's links.
	/// </summary>
	public void RematchPilerConnection(int pilerId)
	{
		ref PilerComponent piler = ref this.pilerPool[pilerId];
		if (piler.id != pilerId)
		{
			return;
		}
		piler.inputBeltId = 0;
		piler.outputBeltId = 0;
		// These are the piler's two connection slots. Only belts count; anything else leaves that
		// side at 0.
		for (int slot = 0; slot < 2; slot++)
		{
			this.factory.ReadObjectConn(piler.entityId, slot, out bool isOutput, out int otherId, out int _);
			if (otherId > 0 && this.factory.entityPool[otherId].beltId > 0)
			{
				if (isOutput)
				{
					piler.outputBeltId = this.factory.entityPool[otherId].beltId;
				}
				else
				{
					piler.inputBeltId = this.factory.entityPool[otherId].beltId;
				}
			}
		}
	}

	#endregion

	#region items on belts

	private bool PathOf(int beltId, out CargoPath path, out int pivot)
	{
		path = null;
		pivot = 0;
		// Also false for an id at or past the cursor, a free slot, or a belt without a path.
		if (beltId <= 0 || beltId >= this.beltCursor || this.beltPool[beltId].id != beltId)
		{
			return false;
		}
		path = this.GetCargoPath(this.beltPool[beltId].segPathId);
		pivot = this.beltPool[beltId].segIndex + this.beltPool[beltId].segPivotOffset;
		return path != null;
	}

	public bool TryInsertItem(int beltId, int offset, int itemId, byte itemCount, byte itemInc)
	{
		if (!this.PathOf(beltId, out CargoPath path, out int pivot))
		{
			return false;
		}
		return path.TryInsertItem(pivot + offset, itemId, itemCount, itemInc);
	}

	public bool TryInsertItemAtHead(int beltId, int itemId, byte itemCount, byte itemInc)
	{
		if (!this.PathOf(beltId, out CargoPath path, out int _))
		{
			return false;
		}
		return path.TryInsertItemAtHead(itemId, itemCount, itemInc);
	}

	public bool PutItemOnBelt(int beltId, int itemId, byte inc)
	{
		return this.TryInsertItem(beltId, 0, itemId, 1, inc);
	}

	/// <summary>
	/// Picks the first cargo within two units either side of the belt's place plus offset.
	/// </summary>
	public int TryPickItem(int beltId, int offset, int filter, out byte stack, out byte inc)
	{
		stack = 1;
		inc = 0;
		if (!this.PathOf(beltId, out CargoPath path, out int pivot))
		{
			return 0;
		}
		// The pick window starts 2 units before the spot and is 5 units long, so it spans 2 units
		// either side.
		return path.TryPickItem(pivot + offset - 2, 5, filter, out stack, out inc);
	}

	public int TryPickItem(int beltId, int offset, int filter, int[] needs, out byte stack, out byte inc)
	{
		stack = 1;
		inc = 0;
		if (!this.PathOf(beltId, out CargoPath path, out int pivot))
		{
			return 0;
		}
		return path.TryPickItem(pivot + offset - 2, 5, filter, needs, out stack, out inc);
	}

	/// <summary>
	/// Takes the cargo at the end of the belt's path if it matches filter (0 takes any).
	/// </summary>
	public int TryPickItemAtRear(int beltId, int filter, int[] needs, out byte stack, out byte inc)
	{
		stack = 1;
		inc = 0;
		if (!this.PathOf(beltId, out CargoPath path, out int _))
		{
			return 0;
		}
		if (needs != null)
		{
			return path.TryPickItemAtRear(needs, out int _, out stack, out inc);
		}
		int cargoId = path.GetCargoIdAtRear();
		if (cargoId < 0)
		{
			return 0;
		}
		// The cargo is read before removal so its item, stack and inc are still there.
		Cargo cargo = this.container.cargoPool[cargoId];
		if (filter != 0 && cargo.item != filter)
		{
			return 0;
		}
		stack = cargo.stack;
		inc = cargo.inc;
		path.TryRemoveItemAtRear(cargoId);
		return cargo.item;
	}

	public int GetItemIdAtRear(int beltId)
	{
		if (!this.PathOf(beltId, out CargoPath path, out int _))
		{
			return 0;
		}
		return path.GetItemIdAtRear();
	}

	/// <summary>
	/// Moves the cargos on the belt's stretch, or on its whole path, into the player's package;
	/// what does not fit is thrown out as trash.
	/// </summary>
	public void PickupBeltItems(Player player, int beltId, bool wholePath)
	{
		if (!this.PathOf(beltId, out CargoPath path, out int _))
		{
			return;
		}
		// Without wholePath, only the belt's own stretch is emptied.
		int begin = wholePath ? 0 : this.beltPool[beltId].segIndex;
		int end = wholePath ? path.pathLength : (begin + this.beltPool[beltId].segLength);
		int entityId = this.beltPool[beltId].entityId;
		for (int k = begin; k < end; k++)
		{
			if (path.buffer[k] != CargoPath.kCargoSign)
			{
				continue;
			}
			Cargo cargo = path.PickCargoAtIndexDirect(k);
			if (cargo.item > 0)
			{
				player.TryAddItemToPackage(cargo.item, cargo.stack, cargo.inc, true, entityId, false);
			}
		}
	}

	#endregion

	#region ticks

	public void GameTickBeforePower(long time, bool isActive)
	{
		PowerConsumerComponent[] consumerPool = this.factory.powerSystem.consumerPool;
		for (int i = 1; i < this.monitorCursor; i++)
		{
			if (this.monitorPool[i].id == i)
			{
				this.monitorPool[i].SetPCState(consumerPool);
			}
		}
		for (int i = 1; i < this.spraycoaterCursor; i++)
		{
			if (this.spraycoaterPool[i].id == i)
			{
				this.spraycoaterPool[i].SetPCState(consumerPool);
			}
		}
		for (int i = 1; i < this.pilerCursor; i++)
		{
			if (this.pilerPool[i].id == i)
			{
				this.pilerPool[i].SetPCState(consumerPool);
			}
		}
	}

	public void ParallelGameTickBeforePower(long time, bool isActive, int usedThreadCnt, int curThreadIdx, int minimumMissionCnt)
	{
		PowerConsumerComponent[] consumerPool = this.factory.powerSystem.consumerPool;
		// Ids 1 to cursor - 1 are split among the threads. This call touches only the start to end
		// range it is given.
		if (WorkerThreadExecutor.CalculateMissionIndex(1, this.monitorCursor - 1, usedThreadCnt, curThreadIdx, minimumMissionCnt, out int start, out int end))
		{
			for (int i = start; i < end; i++)
			{
				if (this.monitorPool[i].id == i)
				{
					this.monitorPool[i].SetPCState(consumerPool);
				}
			}
		}
		if (WorkerThreadExecutor.CalculateMissionIndex(1, this.spraycoaterCursor - 1, usedThreadCnt, curThreadIdx, minimumMissionCnt, out start, out end))
		{
			for (int i = start; i < end; i++)
			{
				if (this.spraycoaterPool[i].id == i)
				{
					this.spraycoaterPool[i].SetPCState(consumerPool);
				}
			}
		}
		if (WorkerThreadExecutor.CalculateMissionIndex(1, this.pilerCursor - 1, usedThreadCnt, curThreadIdx, minimumMissionCnt, out start, out end))
		{
			for (int i = start; i < end; i++)
			{
				if (this.pilerPool[i].id == i)
				{
					this.pilerPool[i].SetPCState(consumerPool);
				}
			}
		}
	}

	/// <summary>
	/// Moves the cargos of every path one tick on.
	/// </summary>
	public void GameTick(long time)
	{
		for (int i = 1; i < this.pathCursor; i++)
		{
			if (this.pathPool[i] != null && this.pathPool[i].id == i)
			{
				this.pathPool[i].Update();
			}
		}
	}

	public void CargoPathsGameTickAsync(int usedThreadCnt, int curThreadIdx, int minimumMissionCnt)
	{
		if (WorkerThreadExecutor.CalculateMissionIndex(1, this.pathCursor - 1, usedThreadCnt, curThreadIdx, minimumMissionCnt, out int start, out int end))
		{
			for (int i = start; i < end; i++)
			{
				if (this.pathPool[i] != null && this.pathPool[i].id == i)
				{
					this.pathPool[i].Update();
				}
			}
		}
	}

	public void PresentCargoPathsSync()
	{
		for (int i = 1; i < this.pathCursor; i++)
		{
			if (this.pathPool[i] != null && this.pathPool[i].id == i)
			{
				this.pathPool[i].PresentCargos();
			}
		}
	}

	public void PresentCargoPathsAsync(bool isActive, int usedThreadCnt, int curThreadIdx, int minimumMissionCnt)
	{
		if (!isActive)
		{
			return;
		}
		if (WorkerThreadExecutor.CalculateMissionIndex(1, this.pathCursor - 1, usedThreadCnt, curThreadIdx, minimumMissionCnt, out int start, out int end))
		{
			for (int i = start; i < end; i++)
			{
				if (this.pathPool[i] != null && this.pathPool[i].id == i)
				{
					this.pathPool[i].PresentCargos();
				}
			}
		}
	}

	/// <summary>
	/// Each splitter takes the cargo waiting at the end of each input belt and hands it to the
	/// first output belt with room, turning its input and output order so the belts take turns;
	/// with a filter, the filtered item goes to output 0 only and other items never do.
	/// </summary>
	public void SplitterGameTick(long time)
	{
		for (int i = 1; i < this.splitterCursor; i++)
		{
			ref SplitterComponent sp = ref this.splitterPool[i];
			if (sp.id != i)
			{
				continue;
			}
			// Input order is taken once per splitter, but output order is read again for each
			// input, so a turn made by one input applies to the next.
			int[] inputs = new int[] { sp.input0, sp.input1, sp.input2, sp.input3 };
			for (int n = 0; n < 4; n++)
			{
				if (!this.PathOf(inputs[n], out CargoPath inPath, out int _))
				{
					continue;
				}
				int cargoId = inPath.GetCargoIdAtRear();
				if (cargoId < 0)
				{
					continue;
				}
				Cargo cargo = this.container.cargoPool[cargoId];
				int[] outputs = new int[] { sp.output0, sp.output1, sp.output2, sp.output3 };
				for (int m = 0; m < 4; m++)
				{
					if (outputs[m] <= 0)
					{
						continue;
					}
					// With a filter set, output 0 takes only the filtered item.
					if (sp.outFilter != 0 && m == 0 && cargo.item != sp.outFilter)
					{
						continue;
					}
					// The other outputs turn the filtered item away only when outPriority is set.
					if (sp.outFilter != 0 && m > 0 && cargo.item == sp.outFilter && sp.outPriority)
					{
						continue;
					}
					// When this output has no room at its head, the next output is tried.
					if (!this.PathOf(outputs[m], out CargoPath outPath, out int _) || outPath.TestBlankAtHead() < 0)
					{
						continue;
					}
					// At most one cargo moves per input each tick.
					inPath.TryRemoveItemAtRear(cargoId);
					outPath.TryInsertItemAtHead(cargo.item, cargo.stack, cargo.inc);
					sp.OutputAlternate(m);
					sp.InputAlternate(n);
					break;
				}
			}
		}
	}

	public void MonitorGameTick()
	{
		bool sandbox = GameMain.sandboxToolsEnabled;
		EntityData[] entityPool = this.factory.entityPool;
		SpeakerComponent[] speakerPool = this.factory.digitalSystem.speakerPool;
		AnimData[] animPool = this.factory.entityAnimPool;
		for (int i = 1; i < this.monitorCursor; i++)
		{
			if (this.monitorPool[i].id == i)
			{
				this.monitorPool[i].InternalUpdate(this, sandbox, entityPool, speakerPool, animPool);
			}
		}
	}

	public void SpraycoaterGameTick()
	{
		int[] consumeRegister = GameMain.statistics.production.factoryStatPool[this.factory.index].consumeRegister;
		AnimData[] animPool = this.factory.entityAnimPool;
		for (int i = 1; i < this.spraycoaterCursor; i++)
		{
			if (this.spraycoaterPool[i].id == i)
			{
				this.spraycoaterPool[i].InternalUpdate(this, animPool, consumeRegister);
			}
		}
	}

	public void PilerGameTick()
	{
		AnimData[] animPool = this.factory.entityAnimPool;
		for (int i = 1; i < this.pilerCursor; i++)
		{
			if (this.pilerPool[i].id == i)
			{
				uint state = this.pilerPool[i].InternalUpdate(this, animPool, out float powerRatio);
				int entityId = this.pilerPool[i].entityId;
				// The state and power ratio go to the piler entity's animation.
				animPool[entityId].state = state;
				animPool[entityId].power = powerRatio;
			}
		}
	}

	#endregion

	#region rendering

	/// <summary>
	/// Lays the belt's two anchors, at the ends of its stretch, into the renderer of its speed tier.
	/// </summary>
	public void AlterBeltRenderer(int beltId, EntityData[] entityPool, ColliderContainer[] colChunks, bool nonAlloc)
	{
		// The old node is removed first so a belt never holds two.
		this.RemoveBeltRenderer(beltId);
		if (!this.PathOf(beltId, out CargoPath path, out int _))
		{
			return;
		}
		ref BeltComponent belt = ref this.beltPool[beltId];
		// Speed 1 or less is tier 0, speed 2 is tier 1, and anything faster is tier 2.
		int tier = (belt.speed <= 1) ? 0 : ((belt.speed <= 2) ? 1 : 2);
		if (this.beltRenderingBatch == null)
		{
			this.beltRenderingBatch = new BeltRenderingBatch[3];
		}
		if (this.beltRenderingBatch[tier] == null)
		{
			this.beltRenderingBatch[tier] = new BeltRenderingBatch(tier, 2);
		}
		int first = belt.segIndex;
		// The end index is clamped so the last anchor stays inside the path.
		int last = Math.Min(belt.segIndex + belt.segLength, path.pathLength) - 1;
		BeltAnchor[] nodes = new BeltAnchor[2];
		nodes[0].t = 2f;
		nodes[0].pos = path.pointPos[first];
		nodes[0].rot = path.pointRot[first];
		nodes[1].t = 2f;
		nodes[1].pos = path.pointPos[last];
		nodes[1].rot = path.pointRot[last];
		// For example, tier 2 node 5 is stored as 33554437. A node must stay below 0x1000000.
		this.beltRenderingIds[beltId] = tier * 0x1000000 + this.beltRenderingBatch[tier].AddNode(nodes);
	}

	private void RemoveBeltRenderer(int beltId)
	{
		int renderId = this.beltRenderingIds[beltId];
		if (renderId < 0 || this.beltRenderingBatch == null)
		{
			return;
		}
		this.beltRenderingBatch[renderId / 0x1000000]?.RemoveNode(renderId % 0x1000000);
		this.beltRenderingIds[beltId] = -1;
	}

	private void SetRendererState(int beltId, float state)
	{
		if (beltId <= 0 || beltId >= this.beltCursor || this.beltRenderingBatch == null)
		{
			return;
		}
		int renderId = this.beltRenderingIds[beltId];
		BeltRenderingBatch batch = (renderId >= 0) ? this.beltRenderingBatch[renderId / 0x1000000] : null;
		if (batch != null)
		{
			int node = renderId % 0x1000000;
			batch.statePool[node] = state;
			// The belt's two anchors are taken as consecutive nodes.
			batch.statePool[node + 1] = state;
		}
	}

	/// <summary>
	/// A selected belt draws highlighted until the states are cleared for the next frame.
	/// </summary>
	public void SetBeltSelected(int beltId)
	{
		this.SetRendererState(beltId, 1f);
	}

	public void SetBeltState(int beltId, int state)
	{
		this.SetRendererState(beltId, state);
	}

	public void ClearStates()
	{
		if (this.beltRenderingBatch == null)
		{
			return;
		}
		foreach (BeltRenderingBatch batch in this.beltRenderingBatch)
		{
			batch?.ClearStates();
		}
	}

	public void SetBeltSignalIcon(int entityId, int signalId)
	{
		this.factory.entitySignPool[entityId].iconId0 = (uint)signalId;
		// Icon type is 1 with a signal and 0 without.
		this.factory.entitySignPool[entityId].iconType = (uint)((signalId > 0) ? 1 : 0);
	}

	public void SetBeltSignalNumber(int entityId, float number)
	{
		this.factory.entitySignPool[entityId].count0 = number;
	}

	public void DestroyRenderingBatches()
	{
		if (this.beltRenderingBatch != null)
		{
			foreach (BeltRenderingBatch batch in this.beltRenderingBatch)
			{
				batch?.Free();
			}
			this.beltRenderingBatch = null;
		}
		if (this.beltRenderingIds != null)
		{
			for (int i = 0; i < this.beltRenderingIds.Length; i++)
			{
				// With the batches gone, -1 makes a later RemoveBeltRenderer do nothing.
				this.beltRenderingIds[i] = -1;
			}
		}
	}

	public void Draw(Camera cam)
	{
		if (this.beltRenderingBatch == null)
		{
			return;
		}
		foreach (BeltRenderingBatch batch in this.beltRenderingBatch)
		{
			batch?.Draw(cam);
		}
	}

	public void DebugPathCurve(int pathId)
	{
		this.GetCargoPath(pathId)?.DrawDebugLine();
	}

	public void DebugPathCurves()
	{
		for (int i = 1; i < this.pathCursor; i++)
		{
			if (this.pathPool[i] != null && this.pathPool[i].id == i)
			{
				this.pathPool[i].DrawDebugLine();
			}
		}
	}

	public void DebugGUI()
	{
		DGUI.Pool("Belt Pool", this.beltPool, this.beltCapacity, this.beltCursor, this.beltRecycle, 0, this.beltRecycleCursor);
		DGUI.Pool("Path Pool", this.pathPool, this.pathCapacity, this.pathCursor, this.pathRecycle, 0, this.pathRecycleCursor);
	}

	#endregion

	#region save

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.beltCapacity);
		w.Write(this.beltCursor);
		w.Write(this.beltRecycleCursor);
		// Slot 0 is never written. Import reads the same order, pool by pool.
		for (int i = 1; i < this.beltCursor; i++)
		{
			this.beltPool[i].Export(w);
		}
		for (int i = 0; i < this.beltRecycleCursor; i++)
		{
			w.Write(this.beltRecycle[i]);
		}
		w.Write(this.splitterCapacity);
		w.Write(this.splitterCursor);
		w.Write(this.splitterRecycleCursor);
		for (int i = 1; i < this.splitterCursor; i++)
		{
			this.splitterPool[i].Export(w);
		}
		for (int i = 0; i < this.splitterRecycleCursor; i++)
		{
			w.Write(this.splitterRecycle[i]);
		}
		w.Write(this.pilerCapacity);
		w.Write(this.pilerCursor);
		w.Write(this.pilerRecycleCursor);
		for (int i = 1; i < this.pilerCursor; i++)
		{
			this.pilerPool[i].Export(w);
		}
		for (int i = 0; i < this.pilerRecycleCursor; i++)
		{
			w.Write(this.pilerRecycle[i]);
		}
		w.Write(this.monitorCapacity);
		w.Write(this.monitorCursor);
		w.Write(this.monitorRecycleCursor);
		for (int i = 1; i < this.monitorCursor; i++)
		{
			this.monitorPool[i].Export(w);
		}
		for (int i = 0; i < this.monitorRecycleCursor; i++)
		{
			w.Write(this.monitorRecycle[i]);
		}
		w.Write(this.spraycoaterCapacity);
		w.Write(this.spraycoaterCursor);
		w.Write(this.spraycoaterRecycleCursor);
		for (int i = 1; i < this.spraycoaterCursor; i++)
		{
			this.spraycoaterPool[i].Export(w);
		}
		for (int i = 0; i < this.spraycoaterRecycleCursor; i++)
		{
			w.Write(this.spraycoaterRecycle[i]);
		}
		w.Write(this.pathCapacity);
		w.Write(this.pathCursor);
		w.Write(this.pathRecycleCursor);
		for (int i = 1; i < this.pathCursor; i++)
		{
			// Freed path slots hold null, so each id carries a flag saying whether a path follows.
			bool live = this.pathPool[i] != null && this.pathPool[i].id == i;
			w.Write(live);
			if (live)
			{
				this.pathPool[i].Export(w);
			}
		}
		for (int i = 0; i < this.pathRecycleCursor; i++)
		{
			w.Write(this.pathRecycle[i]);
		}
	}

	/// <summary>
	/// Paths are read first and linked to their output paths once all of them exist.
	/// </summary>
	public void Import(BinaryReader r)
	{
		r.ReadByte();
		// Clearing the old arrays keeps the capacity setters from copying them.
		this.beltCapacity = 0;
		this.beltPool = null;
		this.beltRecycle = null;
		// Rendering ids start again at -1, and belts stay undrawn until their renderers are laid
		// again.
		this.beltRenderingIds = null;
		this.SetBeltCapacity(r.ReadInt32());
		this.beltCursor = r.ReadInt32();
		this.beltRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.beltCursor; i++)
		{
			this.beltPool[i].Import(r);
		}
		for (int i = 0; i < this.beltRecycleCursor; i++)
		{
			this.beltRecycle[i] = r.ReadInt32();
		}
		this.splitterCapacity = 0;
		this.splitterPool = null;
		this.SetSplitterCapacity(r.ReadInt32());
		this.splitterCursor = r.ReadInt32();
		this.splitterRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.splitterCursor; i++)
		{
			this.splitterPool[i].Import(r);
		}
		for (int i = 0; i < this.splitterRecycleCursor; i++)
		{
			this.splitterRecycle[i] = r.ReadInt32();
		}
		this.pilerCapacity = 0;
		this.pilerPool = null;
		this.SetPilerCapacity(r.ReadInt32());
		this.pilerCursor = r.ReadInt32();
		this.pilerRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.pilerCursor; i++)
		{
			this.pilerPool[i].Import(r);
		}
		for (int i = 0; i < this.pilerRecycleCursor; i++)
		{
			this.pilerRecycle[i] = r.ReadInt32();
		}
		this.monitorCapacity = 0;
		this.monitorPool = null;
		this.SetMonitorCapacity(r.ReadInt32());
		this.monitorCursor = r.ReadInt32();
		this.monitorRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.monitorCursor; i++)
		{
			this.monitorPool[i].Import(r);
		}
		for (int i = 0; i < this.monitorRecycleCursor; i++)
		{
			this.monitorRecycle[i] = r.ReadInt32();
		}
		this.spraycoaterCapacity = 0;
		this.spraycoaterPool = null;
		this.SetSpraycoaterCapacity(r.ReadInt32());
		this.spraycoaterCursor = r.ReadInt32();
		this.spraycoaterRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.spraycoaterCursor; i++)
		{
			this.spraycoaterPool[i].Import(r);
		}
		for (int i = 0; i < this.spraycoaterRecycleCursor; i++)
		{
			this.spraycoaterRecycle[i] = r.ReadInt32();
		}
		this.pathCapacity = 0;
		this.pathPool = null;
		this.SetPathCapacity(r.ReadInt32());
		this.pathCursor = r.ReadInt32();
		this.pathRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.pathCursor; i++)
		{
			if (r.ReadBoolean())
			{
				this.pathPool[i] = new CargoPath(this.container);
				this.pathPool[i].Import(r);
			}
		}
		for (int i = 0; i < this.pathRecycleCursor; i++)
		{
			this.pathRecycle[i] = r.ReadInt32();
		}
		for (int i = 1; i < this.pathCursor; i++)
		{
			CargoPath path = this.pathPool[i];
			if (path != null)
			{
				int outputIndex = path.outputIndex;
				// This runs after all paths are read because an output path may have a higher id.
				// A missing output is passed as null.
				path.SetOutput(this.GetCargoPath(path.outputPathIdForImport), outputIndex);
			}
		}
	}

	#endregion
}
