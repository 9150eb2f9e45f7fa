using System.IO;
using UnityEngine;

/// <summary>
/// An inserter. Each cycle it picks from pickTarget (waiting up to delay to fill a stack of
/// stackSize), swings for stt time units, puts the items into insertTarget and swings back. Time
/// runs at speed per tick scaled by power (10000 = one tick). With careNeeds it only picks what
/// the target still needs; t1 and t2 are 1 when the pick and insert ends are buildings.
/// </summary>
public struct InserterComponent
{
	public int id;

	public int entityId;

	public int pcId;

	public EInserterStage stage;

	public int speed;

	public int time;

	public int stt;

	public int delay;

	public bool canStack;

	public int stackSize;

	public int stackCount;

	public int pickTarget;

	public short pickOffset;

	public int insertTarget;

	public short insertOffset;

	public bool careNeeds;

	public int filter;

	public int itemId;

	public int itemCount;

	public int itemInc;

	public int t1;

	public int t2;

	public Vector3 pos2;

	public Quaternion rot2;

	public void SetEmpty()
	{
		this = default(InserterComponent);
		// A default Quaternion is all zeros, which is not a valid rotation, so identity is set.
		this.rot2 = Quaternion.identity;
	}

	public void SetPCState(PowerConsumerComponent[] consumerPool)
	{
		// The inserter draws power in every stage except Idle.
		consumerPool[this.pcId].SetRequiredEnergy(this.stage != EInserterStage.Idle);
	}

	/// <summary>
	/// Keeps the belt ends within the belt's path after the path changed length.
	/// </summary>
	public void InternalOffsetCorrection(EntityData[] entityPool, CargoTraffic traffic, BeltComponent[] beltPool)
	{
		this.pickOffset = (short)ClampOnBelt(entityPool, traffic, beltPool, this.pickTarget, this.pickOffset);
		this.insertOffset = (short)ClampOnBelt(entityPool, traffic, beltPool, this.insertTarget, this.insertOffset);
	}

	private static int ClampOnBelt(EntityData[] entityPool, CargoTraffic traffic, BeltComponent[] beltPool, int target, int offset)
	{
		if (target <= 0)
		{
			return offset;
		}
		int beltId = entityPool[target].beltId;
		if (beltId <= 0)
		{
			return offset;
		}
		CargoPath path = traffic.GetCargoPath(beltPool[beltId].segPathId);
		if (path == null)
		{
			return offset;
		}
		// The pivot is the belt's index on the path, and offsets are relative to it.
		int pivot = beltPool[beltId].segIndex + beltPool[beltId].segPivotOffset;
		int index = pivot + offset;
		// This keeps the index within [4, pathLength-6]. For example, length 100, pivot 90 and
		// offset 10 gives 94, so the offset becomes 4. On paths shorter than 10 the lower bound
		// wins.
		if (index + 5 >= path.pathLength)
		{
			index = path.pathLength - 5 - 1;
		}
		if (index < 4)
		{
			index = 4;
		}
		return index - pivot;
	}

	public void InternalUpdate(PlanetFactory factory, int[][] entityNeeds, AnimData[] entityAnimPool, float power)
	{
		this.InternalUpdateNoAnim(factory, entityNeeds, power);
		ref AnimData anim = ref entityAnimPool[this.entityId];
		anim.power = power;
		anim.state = (uint)this.stage;
		if (this.stage == EInserterStage.Sending)
		{
			// Sending maps to 0 to 0.5 and Returning to 0.5 to 1. For example, time 5000 of stt
			// 10000 while sending gives 0.25.
			anim.time = (this.stt > 0) ? ((float)this.time / (float)this.stt * 0.5f) : 0f;
		}
		else if (this.stage == EInserterStage.Returning)
		{
			anim.time = (this.stt > 0) ? (0.5f + (float)this.time / (float)this.stt * 0.5f) : 0f;
		}
		else if (this.stage == EInserterStage.Inserting)
		{
			anim.time = 0.5f;
		}
		else
		{
			anim.time = 0f;
		}
	}

	public void InternalUpdateNoAnim(PlanetFactory factory, int[][] entityNeeds, float power)
	{
		// Below 0.1 power nothing advances, and the stage and time are kept.
		if (power < 0.1f)
		{
			return;
		}
		// For example, power 0.5 with speed 10000 gives 5000 per tick, which is half speed.
		int step = (int)(power * (float)this.speed);
		switch (this.stage)
		{
			case EInserterStage.Idle:
			{
				if (this.pickTarget == 0 || this.insertTarget == 0)
				{
					this.time = 0;
					return;
				}
				int[] needs = null;
				if (this.careNeeds)
				{
					needs = entityNeeds[this.insertTarget];
					// With careNeeds set but no needs array for the target, the inserter waits
					// without picking and without advancing time.
					if (needs == null)
					{
						return;
					}
				}
				if (this.itemCount < this.stackSize)
				{
					// Once an item is held, only that item is picked, so a stack is always a
					// single kind.
					int wanted = (this.itemId > 0) ? this.itemId : this.filter;
					int picked = factory.PickFrom(this.pickTarget, this.pickOffset, wanted, needs, out byte stack, out byte inc);
					if (picked > 0)
					{
						this.itemId = picked;
						this.itemCount += stack;
						this.itemInc += inc;
						this.stackCount++;
					}
				}
				// Time counts only while something is held, so delay runs from the first pick.
				if (this.itemCount <= 0)
				{
					this.time = 0;
					return;
				}
				this.time += step;
				if (this.itemCount >= this.stackSize || this.time >= this.delay)
				{
					this.stage = EInserterStage.Sending;
					this.time = 0;
				}
				return;
			}
			case EInserterStage.Sending:
				this.time += step;
				if (this.time >= this.stt)
				{
					this.stage = EInserterStage.Inserting;
					this.time = 0;
				}
				return;
			case EInserterStage.Inserting:
			{
				// If the target is removed mid-cycle, the inserter stays in Inserting and keeps
				// its items.
				if (this.insertTarget == 0)
				{
					return;
				}
				// At most 4 items go per call. The rest stay in Inserting for later ticks.
				int give = (this.itemCount > 4) ? 4 : this.itemCount;
				// Inc is split in proportion. For example, 8 items with 20 inc give 4 items with
				// 10 inc.
				int giveInc = (this.itemCount > 0) ? (this.itemInc * give / this.itemCount) : 0;
				int inserted = factory.InsertInto(this.insertTarget, this.insertOffset, this.itemId, (byte)give, (byte)giveInc, out byte remainInc);
				if (inserted > 0)
				{
					this.itemCount -= inserted;
					// remainInc is added back to what stays held. A partial insert keeps the rest
					// for later ticks.
					this.itemInc = this.itemInc - giveInc + remainInc;
					if (this.itemCount <= 0)
					{
						this.itemId = 0;
						this.itemCount = 0;
						this.itemInc = 0;
						this.stackCount = 0;
						this.stage = EInserterStage.Returning;
						this.time = 0;
					}
				}
				return;
			}
			case EInserterStage.Returning:
				this.time += step;
				if (this.time >= this.stt)
				{
					this.stage = EInserterStage.Idle;
					this.time = 0;
				}
				return;
		}
	}

	public void Export(BinaryWriter w)
	{
		// The leading byte is a format version that Import skips. Import must read the fields in
		// this exact order.
		w.Write((byte)0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.pcId);
		w.Write((int)this.stage);
		w.Write(this.speed);
		w.Write(this.time);
		w.Write(this.stt);
		w.Write(this.delay);
		w.Write(this.canStack);
		w.Write(this.stackSize);
		w.Write(this.stackCount);
		w.Write(this.pickTarget);
		w.Write(this.pickOffset);
		w.Write(this.insertTarget);
		w.Write(this.insertOffset);
		w.Write(this.careNeeds);
		w.Write(this.filter);
		w.Write(this.itemId);
		w.Write(this.itemCount);
		w.Write(this.itemInc);
		w.Write(this.t1);
		w.Write(this.t2);
		w.Write(this.pos2.x);
		w.Write(this.pos2.y);
		w.Write(this.pos2.z);
		w.Write(this.rot2.x);
		w.Write(this.rot2.y);
		w.Write(this.rot2.z);
		w.Write(this.rot2.w);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.pcId = r.ReadInt32();
		this.stage = (EInserterStage)r.ReadInt32();
		this.speed = r.ReadInt32();
		this.time = r.ReadInt32();
		this.stt = r.ReadInt32();
		this.delay = r.ReadInt32();
		this.canStack = r.ReadBoolean();
		this.stackSize = r.ReadInt32();
		this.stackCount = r.ReadInt32();
		this.pickTarget = r.ReadInt32();
		this.pickOffset = r.ReadInt16();
		this.insertTarget = r.ReadInt32();
		this.insertOffset = r.ReadInt16();
		this.careNeeds = r.ReadBoolean();
		this.filter = r.ReadInt32();
		this.itemId = r.ReadInt32();
		this.itemCount = r.ReadInt32();
		this.itemInc = r.ReadInt32();
		this.t1 = r.ReadInt32();
		this.t2 = r.ReadInt32();
		this.pos2.x = r.ReadSingle();
		this.pos2.y = r.ReadSingle();
		this.pos2.z = r.ReadSingle();
		this.rot2.x = r.ReadSingle();
		this.rot2.y = r.ReadSingle();
		this.rot2.z = r.ReadSingle();
		this.rot2.w = r.ReadSingle();
	}
}
