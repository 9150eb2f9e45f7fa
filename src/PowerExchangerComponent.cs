/*
 * Converts between grid energy and stocks of empty and full items. When charging (state 1), energy
 * fills a pool, and each time the pool fills, one empty item becomes a full one; discharging
 * (state -1) runs the other way. InputCaps and OutputCaps report how much energy the device can
 * take or give. InputUpdate and OutputUpdate apply a granted amount to the pool, the item counts
 * and inc totals, the shared production registers and the animation data. BeltUpdate trades items
 * with up to four belt slots round-robin, and AlterBelt keeps the slot cursors valid.
 */
using System.IO;
using UnityEngine;

public struct PowerExchangerComponent
{
	public void SetEmpty()
	{
		this.id = 0;
		this.entityId = 0;
		this.subId = 0;
		this.networkId = 0;
		this.emptyCount = 0;
		this.fullCount = 0;
		this.emptyInc = 0;
		this.fullInc = 0;
		this.targetState = 0f;
		this.state = 0f;
		this.energyPerTick = 0L;
		this.currPoolEnergy = 0L;
		this.maxPoolEnergy = 0L;
		this.poolInc = 0;
		this.emptyId = 0;
		this.fullId = 0;
		this.currEnergyPerTick = 0L;
		this.capsCurrentTick = 0L;
		this.belt0 = 0;
		this.belt1 = 0;
		this.belt2 = 0;
		this.belt3 = 0;
		this.isOutput0 = false;
		this.isOutput1 = false;
		this.isOutput2 = false;
		this.isOutput3 = false;
		this.outputSlot = 0;
		this.inputSlot = 0;
		this.outputRectify = 0;
		this.inputRectify = 0;
	}

	public void Export(BinaryWriter w)
	{
		// Version 4 layout. subId is narrowed to a byte, so only 0 to 255 survives a round trip,
		// and currEnergyPerTick and capsCurrentTick are not saved.
		w.Write(4);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write((byte)this.subId);
		w.Write(this.networkId);
		w.Write(this.emptyCount);
		w.Write(this.fullCount);
		w.Write(this.emptyInc);
		w.Write(this.fullInc);
		w.Write(this.targetState);
		w.Write(this.state);
		w.Write(this.energyPerTick);
		w.Write(this.currPoolEnergy);
		w.Write(this.maxPoolEnergy);
		w.Write(this.poolInc);
		w.Write(this.emptyId);
		w.Write(this.fullId);
		w.Write(this.belt0);
		w.Write(this.belt1);
		w.Write(this.belt2);
		w.Write(this.belt3);
		w.Write(this.isOutput0);
		w.Write(this.isOutput1);
		w.Write(this.isOutput2);
		w.Write(this.isOutput3);
		w.Write(this.outputSlot);
		w.Write(this.inputSlot);
		w.Write(this.outputRectify);
		w.Write(this.inputRectify);
	}

	public void Import(BinaryReader r)
	{
		// The version read here decides which optional fields follow: subId from version 2,
		// emptyInc and fullInc from 3, poolInc from 4, and the belt block from 1. Skipped inc
		// fields keep whatever the struct held before, while subId is reset to 0.
		int num = r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		if (num >= 2)
		{
			this.subId = (int)r.ReadByte();
		}
		else
		{
			this.subId = 0;
		}
		this.networkId = r.ReadInt32();
		this.emptyCount = r.ReadInt16();
		this.fullCount = r.ReadInt16();
		if (num >= 3)
		{
			this.emptyInc = r.ReadInt16();
			this.fullInc = r.ReadInt16();
		}
		this.targetState = r.ReadSingle();
		this.state = r.ReadSingle();
		this.energyPerTick = r.ReadInt64();
		this.currPoolEnergy = r.ReadInt64();
		this.maxPoolEnergy = r.ReadInt64();
		if (num >= 4)
		{
			this.poolInc = r.ReadByte();
		}
		this.emptyId = r.ReadInt32();
		this.fullId = r.ReadInt32();
		if (num >= 1)
		{
			this.belt0 = r.ReadInt32();
			this.belt1 = r.ReadInt32();
			this.belt2 = r.ReadInt32();
			this.belt3 = r.ReadInt32();
			this.isOutput0 = r.ReadBoolean();
			this.isOutput1 = r.ReadBoolean();
			this.isOutput2 = r.ReadBoolean();
			this.isOutput3 = r.ReadBoolean();
			this.outputSlot = r.ReadInt32();
			this.inputSlot = r.ReadInt32();
			this.outputRectify = r.ReadInt32();
			this.inputRectify = r.ReadInt32();
		}
	}

	/// <summary>
	/// Clamping on arrival makes state land exactly on targetState, so the exact comparisons with 1
	/// and -1 elsewhere can succeed; going from 0 to 1 takes 180 calls, since 1 / 0.00557 is about
	/// 179.5.
	/// </summary>
	public void StateUpdate()
	{
		if (this.state < this.targetState)
		{
			this.state += transitionPerTick;
			if (this.state >= this.targetState)
			{
				this.state = this.targetState;
				return;
			}
		}
		else if (this.state > this.targetState)
		{
			this.state -= transitionPerTick;
			if (this.state <= this.targetState)
			{
				this.state = this.targetState;
			}
		}
	}

	/// <summary>
	/// If the rate exceeds the pool's free room, the full rate is still offered when an empty item
	/// can be converted and fewer than maxCount full items are held, because InputUpdate then rolls
	/// the pool over; otherwise the cap is the free room.
	/// </summary>
	public long InputCaps()
	{
		long num = this.CalculateActualEnergyPerTick(false);
		if (num > this.maxPoolEnergy - this.currPoolEnergy)
		{
			if (this.emptyCount > 0 && this.fullCount < maxCount)
			{
				this.capsCurrentTick = num;
			}
			else
			{
				this.capsCurrentTick = this.maxPoolEnergy - this.currPoolEnergy;
			}
		}
		else
		{
			this.capsCurrentTick = num;
		}
		return this.capsCurrentTick;
	}

	/// <summary>
	/// Mirrors InputCaps: when the pool holds less than the rate, the full rate is offered only if
	/// a full item can be opened and fewer than maxCount empties are held; otherwise only the
	/// pool's remainder is offered.
	/// </summary>
	public long OutputCaps()
	{
		long num = this.CalculateActualEnergyPerTick(true);
		if (this.currPoolEnergy < num)
		{
			if (this.fullCount > 0 && this.emptyCount < maxCount)
			{
				this.capsCurrentTick = num;
			}
			else
			{
				this.capsCurrentTick = this.currPoolEnergy;
			}
		}
		else
		{
			this.capsCurrentTick = num;
		}
		return this.capsCurrentTick;
	}

	public long InputUpdate(long remaining, AnimData[] animPool, int[] productRegister, int[] consumeRegister)
	{
		if (this.state != 1f)
		{
			return 0L;
		}
		long num = remaining;
		long num2 = this.CalculateActualEnergyPerTick(false);
		num = ((num < num2) ? num : num2);
		if (num >= this.maxPoolEnergy - this.currPoolEnergy)
		{
			if (this.emptyCount > 0 && this.fullCount < maxCount)
			{
				if (num != remaining)
				{
					num = num2;
				}
				// Completing an item rolls the pool over, because the max is subtracted before the
				// tick's energy is added: max 100, pool 90 and 30 incoming leave 20 and one more
				// full item. split_inc moves one empty item's share of emptyInc into fullInc, and
				// the locks keep concurrent register increments from being lost.
				this.currPoolEnergy -= this.maxPoolEnergy;
				int num3 = (int)this.emptyCount;
				int num4 = (int)this.emptyInc;
				byte b = (byte)this.split_inc(ref num3, ref num4, 1);
				this.emptyCount = (short)num3;
				this.emptyInc = (short)num4;
				this.fullCount += 1;
				this.fullInc += (short)b;
				lock (productRegister)
				{
					productRegister[this.fullId]++;
				}
				lock (consumeRegister)
				{
					consumeRegister[this.emptyId]++;
				}
			}
			else
			{
				num = this.maxPoolEnergy - this.currPoolEnergy;
			}
		}
		this.currEnergyPerTick = num;
		this.currPoolEnergy += num;
		// State is the rounded-up percent of the rate actually used, and power is the pool's fill
		// fraction.
		animPool[this.entityId].state = (uint)Mathf.CeilToInt((float)num / (float)num2 * 100f);
		animPool[this.entityId].power = (float)this.currPoolEnergy / (float)this.maxPoolEnergy;
		return num;
	}

	public long OutputUpdate(long energyPay, AnimData[] animPool, int[] productRegister, int[] consumeRegister)
	{
		if (this.state != -1f)
		{
			return 0L;
		}
		long num = energyPay;
		long num2 = this.CalculateActualEnergyPerTick(true);
		num = ((num < num2) ? num : num2);
		if (num >= this.currPoolEnergy)
		{
			if (this.fullCount > 0 && this.emptyCount < maxCount)
			{
				if (num != energyPay)
				{
					num = num2;
				}
				// Opening a full item adds its max to the pool before the payout, so max 100, pool
				// 10 and 30 owed leave 80. That item's inc goes into poolInc, which sets the
				// output rate until the next item is opened.
				this.currPoolEnergy += this.maxPoolEnergy;
				int num3 = (int)this.fullCount;
				int num4 = (int)this.fullInc;
				byte b = (byte)this.split_inc(ref num3, ref num4, 1);
				this.fullCount = (short)num3;
				this.fullInc = (short)num4;
				this.emptyCount += 1;
				this.emptyInc += (short)b;
				this.poolInc = b;
				lock (productRegister)
				{
					productRegister[this.emptyId]++;
				}
				lock (consumeRegister)
				{
					consumeRegister[this.fullId]++;
				}
			}
			else
			{
				num = this.currPoolEnergy;
				this.poolInc = 0;
			}
		}
		this.currEnergyPerTick = -num;
		this.currPoolEnergy -= num;
		animPool[this.entityId].state = (uint)Mathf.CeilToInt((float)num / (float)num2 * 100f);
		animPool[this.entityId].power = (float)this.currPoolEnergy / (float)this.maxPoolEnergy;
		return num;
	}

	/// <summary>
	/// Returns the base rate, raised by a factor that Cargo.accTableMilli gives for the item's inc
	/// level. Output uses poolInc; input looks ahead at the inc the next empty item would carry,
	/// using copies so that emptyCount and emptyInc stay unchanged. An inc of 0 returns
	/// energyPerTick unchanged.
	/// </summary>
	public long CalculateActualEnergyPerTick(bool isOutput)
	{
		int num = 0;
		if (isOutput)
		{
			num = (int)this.poolInc;
		}
		else
		{
			int num2 = (int)this.emptyCount;
			int num3 = (int)this.emptyInc;
			num = this.split_inc(ref num2, ref num3, 1);
		}
		if (num != 0)
		{
			return this.energyPerTick + (long)((double)this.energyPerTick * (double)Cargo.accTableMilli[num] + 0.1);
		}
		return this.energyPerTick;
	}

	public void SetEmptyCount(int count, int inc)
	{
		this.emptyCount = (short)count;
		this.emptyInc = (short)inc;
	}

	public void SetFullCount(int count, int inc)
	{
		this.fullCount = (short)count;
		this.fullInc = (short)inc;
	}

	/// <summary>
	/// The number of input and output belts sets how many passes each loop makes. inputSlot and
	/// outputSlot step past every belt tried. inputRectify and outputRectify advance only after a
	/// successful transfer, and they replace the cursor at the start of the next call, so a belt
	/// that failed is tried first next time.
	/// </summary>
	public void BeltUpdate(PlanetFactory planetFactory)
	{
		CargoTraffic cargoTraffic = planetFactory.cargoTraffic;
		int num = 0;
		bool isOutput = false;
		int num2 = 0;
		int num3 = 0;
		if (this.belt0 > 0)
		{
			if (this.isOutput0)
			{
				num2++;
			}
			else
			{
				num3++;
			}
		}
		if (this.belt1 > 0)
		{
			if (this.isOutput1)
			{
				num2++;
			}
			else
			{
				num3++;
			}
		}
		if (this.belt2 > 0)
		{
			if (this.isOutput2)
			{
				num2++;
			}
			else
			{
				num3++;
			}
		}
		if (this.belt3 > 0)
		{
			if (this.isOutput3)
			{
				num2++;
			}
			else
			{
				num3++;
			}
		}
		for (int i = 0; i < num3; i++)
		{
			if (i == 0 && this.inputRectify != this.inputSlot)
			{
				this.inputSlot = this.inputRectify;
			}
			num = 0;
			isOutput = false;
			if (this.inputSlot == 0)
			{
				if (this.belt0 > 0)
				{
					num = this.belt0;
					isOutput = this.isOutput0;
				}
			}
			else if (this.inputSlot == 1)
			{
				if (this.belt1 > 0)
				{
					num = this.belt1;
					isOutput = this.isOutput1;
				}
			}
			else if (this.inputSlot == 2)
			{
				if (this.belt2 > 0)
				{
					num = this.belt2;
					isOutput = this.isOutput2;
				}
			}
			else if (this.inputSlot == 3 && this.belt3 > 0)
			{
				num = this.belt3;
				isOutput = this.isOutput3;
			}
			if (num > 0)
			{
				this.inputRectify = (this.ComputeInsertOrPick(num, isOutput, cargoTraffic) ? this.FindTheNextSlot(isOutput) : this.inputRectify);
				this.inputSlot = this.FindTheNextSlot(isOutput);
			}
		}
		for (int i = 0; i < num2; i++)
		{
			if (i == 0 && this.outputRectify != this.outputSlot)
			{
				this.outputSlot = this.outputRectify;
			}
			num = 0;
			isOutput = false;
			if (this.outputSlot == 0)
			{
				if (this.belt0 > 0)
				{
					num = this.belt0;
					isOutput = this.isOutput0;
				}
			}
			else if (this.outputSlot == 1)
			{
				if (this.belt1 > 0)
				{
					num = this.belt1;
					isOutput = this.isOutput1;
				}
			}
			else if (this.outputSlot == 2)
			{
				if (this.belt2 > 0)
				{
					num = this.belt2;
					isOutput = this.isOutput2;
				}
			}
			else if (this.outputSlot == 3 && this.belt3 > 0)
			{
				num = this.belt3;
				isOutput = this.isOutput3;
			}
			if (num > 0)
			{
				this.outputRectify = (this.ComputeInsertOrPick(num, isOutput, cargoTraffic) ? this.FindTheNextSlot(isOutput) : this.outputRectify);
				this.outputSlot = this.FindTheNextSlot(isOutput);
			}
		}
	}

	/// <summary>
	/// Output belts get items only in settled states: at 0, either kind with empties first; at -1,
	/// the empties that discharging leaves; at 1, the full items that charging makes. Input belts
	/// are picked from in the same three states, and between them nothing moves.
	/// </summary>
	public bool ComputeInsertOrPick(int beltId, bool isOutput, CargoTraffic cargoTraffic)
	{
		if (beltId > 0)
		{
			if (isOutput)
			{
				if (this.state == 0f)
				{
					return this.InsertItemToBelt(cargoTraffic, beltId);
				}
				if (this.state == -1f)
				{
					return this.InsertItemToBelt(cargoTraffic, beltId, true);
				}
				if (this.state == 1f)
				{
					return this.InsertItemToBelt(cargoTraffic, beltId, false);
				}
			}
			else if (!isOutput)
			{
				if (this.state == 0f)
				{
					return this.PickItemFromBelt(cargoTraffic, beltId);
				}
				if (this.state == -1f)
				{
					return this.PickItemFromBelt(cargoTraffic, beltId);
				}
				if (this.state == 1f)
				{
					return this.PickItemFromBelt(cargoTraffic, beltId);
				}
			}
		}
		return false;
	}

	/// <summary>
	/// The inc share is split off on copies and written back only if the belt accepts the item, so
	/// a blocked belt leaves the counts unchanged.
	/// </summary>
	public bool InsertItemToBelt(CargoTraffic cargoTraffic, int beltId, bool isEmptyAcc)
	{
		if (isEmptyAcc)
		{
			if (this.emptyCount > 0)
			{
				int num = (int)this.emptyCount;
				int num2 = (int)this.emptyInc;
				byte b = (byte)this.split_inc(ref num, ref num2, 1);
				if (cargoTraffic.TryInsertItemAtHead(beltId, this.emptyId, 1, b))
				{
					this.emptyCount = (short)num;
					this.emptyInc = (short)num2;
					return true;
				}
			}
		}
		else if (this.fullCount > 0)
		{
			int num3 = (int)this.fullCount;
			int num4 = (int)this.fullInc;
			byte b2 = (byte)this.split_inc(ref num3, ref num4, 1);
			if (cargoTraffic.TryInsertItemAtHead(beltId, this.fullId, 1, b2))
			{
				this.fullCount = (short)num3;
				this.fullInc = (short)num4;
				return true;
			}
		}
		return false;
	}

	public bool InsertItemToBelt(CargoTraffic cargoTraffic, int beltId)
	{
		if (this.emptyCount > 0)
		{
			int num = (int)this.emptyCount;
			int num2 = (int)this.emptyInc;
			byte b = (byte)this.split_inc(ref num, ref num2, 1);
			if (cargoTraffic.TryInsertItemAtHead(beltId, this.emptyId, 1, b))
			{
				this.emptyCount = (short)num;
				this.emptyInc = (short)num2;
				return true;
			}
		}
		if (this.fullCount > 0)
		{
			int num3 = (int)this.fullCount;
			int num4 = (int)this.fullInc;
			byte b2 = (byte)this.split_inc(ref num3, ref num4, 1);
			if (cargoTraffic.TryInsertItemAtHead(beltId, this.fullId, 1, b2))
			{
				this.fullCount = (short)num3;
				this.fullInc = (short)num4;
				return true;
			}
		}
		return false;
	}

	public bool PickItemFromBelt(CargoTraffic cargoTraffic, int beltId)
	{
		byte b;
		byte b2;
		// TryPickItemAtRear returns the id it picked, so matching emptyId or fullId is the test
		// for success. Each stock takes from belts only while it holds fewer than 5 items, and
		// empties are tried first.
		if (this.emptyCount < 5 && this.emptyId == cargoTraffic.TryPickItemAtRear(beltId, this.emptyId, null, out b, out b2))
		{
			this.emptyCount += (short)b;
			this.emptyInc += (short)b2;
			return true;
		}
		if (this.fullCount < 5 && this.fullId == cargoTraffic.TryPickItemAtRear(beltId, this.fullId, null, out b, out b2))
		{
			this.fullCount += (short)b;
			this.fullInc += (short)b2;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Scans the slots cyclically after the cursor for the given direction, wrapping 3 to 0, and
	/// checks the current slot last. Example: cursor 3 with an output belt only in slot 1 checks 0,
	/// then returns 1. If nothing matches, it returns 0.
	/// </summary>
	public int FindTheNextSlot(bool isOutput)
	{
		if (isOutput)
		{
			int i = this.outputSlot;
			int j = 0;
			while (j < 4)
			{
				i++;
				i = ((i <= 3) ? i : (i - 4));
				if (i == 0 && this.belt0 > 0 && this.isOutput0)
				{
					return i;
				}
				if (i == 1 && this.belt1 > 0 && this.isOutput1)
				{
					return i;
				}
				if (i == 2 && this.belt2 > 0 && this.isOutput2)
				{
					return i;
				}
				if (i == 3 && this.belt3 > 0 && this.isOutput3)
				{
					return i;
				}
				j++;
			}
		}
		else
		{
			int i = this.inputSlot;
			for (int j = 0; j < 4; j++)
			{
				i++;
				i = ((i <= 3) ? i : (i - 4));
				if (i == 0 && this.belt0 > 0 && !this.isOutput0)
				{
					return i;
				}
				if (i == 1 && this.belt1 > 0 && !this.isOutput1)
				{
					return i;
				}
				if (i == 2 && this.belt2 > 0 && !this.isOutput2)
				{
					return i;
				}
				if (i == 3 && this.belt3 > 0 && !this.isOutput3)
				{
					return i;
				}
			}
		}
		return 0;
	}

	/// <summary>
	/// Before a belt is cleared, a cursor resting on its slot is moved on. A newly set belt becomes
	/// the cursor for its direction. Both rectify values are then reset to the cursors so
	/// BeltUpdate starts from them, and slots outside 0 to 3 change only those rectify values.
	/// </summary>
	public void AlterBelt(int slot, int belt, bool isOutput)
	{
		if (slot == 0)
		{
			if (belt <= 0)
			{
				if (this.isOutput0)
				{
					this.outputSlot = ((this.outputSlot == 0) ? this.FindTheNextSlot(this.isOutput0) : this.outputSlot);
				}
				else
				{
					this.inputSlot = ((this.inputSlot == 0) ? this.FindTheNextSlot(this.isOutput0) : this.inputSlot);
				}
			}
			this.belt0 = belt;
			this.isOutput0 = isOutput;
			if (isOutput)
			{
				if (belt > 0)
				{
					this.outputSlot = 0;
				}
			}
			else if (belt > 0)
			{
				this.inputSlot = 0;
			}
		}
		else if (slot == 1)
		{
			if (belt <= 0)
			{
				if (this.isOutput1)
				{
					this.outputSlot = ((this.outputSlot == 1) ? this.FindTheNextSlot(this.isOutput1) : this.outputSlot);
				}
				else
				{
					this.inputSlot = ((this.inputSlot == 1) ? this.FindTheNextSlot(this.isOutput1) : this.inputSlot);
				}
			}
			this.belt1 = belt;
			this.isOutput1 = isOutput;
			if (isOutput)
			{
				if (belt > 0)
				{
					this.outputSlot = 1;
				}
			}
			else if (belt > 0)
			{
				this.inputSlot = 1;
			}
		}
		else if (slot == 2)
		{
			if (belt <= 0)
			{
				if (this.isOutput2)
				{
					this.outputSlot = ((this.outputSlot == 2) ? this.FindTheNextSlot(this.isOutput2) : this.outputSlot);
				}
				else
				{
					this.inputSlot = ((this.inputSlot == 2) ? this.FindTheNextSlot(this.isOutput2) : this.inputSlot);
				}
			}
			this.belt2 = belt;
			this.isOutput2 = isOutput;
			if (isOutput)
			{
				if (belt > 0)
				{
					this.outputSlot = 2;
				}
			}
			else if (belt > 0)
			{
				this.inputSlot = 2;
			}
		}
		else if (slot == 3)
		{
			if (belt <= 0)
			{
				if (this.isOutput3)
				{
					this.outputSlot = ((this.outputSlot == 3) ? this.FindTheNextSlot(this.isOutput3) : this.outputSlot);
				}
				else
				{
					this.inputSlot = ((this.inputSlot == 3) ? this.FindTheNextSlot(this.isOutput3) : this.inputSlot);
				}
			}
			this.belt3 = belt;
			this.isOutput3 = isOutput;
			if (isOutput)
			{
				if (belt > 0)
				{
					this.outputSlot = 3;
				}
			}
			else if (belt > 0)
			{
				this.inputSlot = 3;
			}
		}
		this.outputRectify = this.outputSlot;
		this.inputRectify = this.inputSlot;
	}

	/// <summary>
	/// Takes p of n items whose inc total is m, updates both by reference and returns the taken
	/// items' inc. Each item gets m / n; the remainder goes one each to the items left, and any
	/// excess goes to the taken ones. n 3, m 7 returns 2 and leaves 5 on 2 items; n 1, m 5 returns
	/// 5. An empty stock returns 0.
	/// </summary>
	private int split_inc(ref int n, ref int m, int p)
	{
		if (n == 0)
		{
			return 0;
		}
		int num = m / n;
		int num2 = m - num * n;
		n -= p;
		num2 -= n;
		num = ((num2 > 0) ? (num * p + num2) : (num * p));
		m -= num;
		return num;
	}

	public int id;

	public int entityId;

	public int subId;

	public int networkId;

	/// <summary>
	/// Item stocks; emptyInc and fullInc are summed inc values that split_inc divides among items.
	/// </summary>
	public short emptyCount;

	public short fullCount;

	public short emptyInc;

	public short fullInc;

	/// <summary>
	/// state trails targetState through StateUpdate; at 1 it charges, at -1 it discharges, and at 0
	/// it only trades with belts.
	/// </summary>
	public float targetState;

	public float state;

	public long energyPerTick;

	public long currPoolEnergy;

	public long maxPoolEnergy;

	/// <summary>
	/// The inc of the full item last opened by OutputUpdate; it becomes 0 when the pool runs dry
	/// with no item to open.
	/// </summary>
	public byte poolInc;

	public int emptyId;

	public int fullId;

	public int belt0;

	public int belt1;

	public int belt2;

	public int belt3;

	public bool isOutput0;

	public bool isOutput1;

	public bool isOutput2;

	public bool isOutput3;

	public int outputSlot;

	public int inputSlot;

	public int outputRectify;

	public int inputRectify;

	public long currEnergyPerTick;

	public long capsCurrentTick;

	public const float transitionPerTick = 0.00557f;

	public const int maxCount = 20;
}
