/*
 * Tracks the belts on a splitter's four slots. beltA to beltD hold the belt id per slot, and
 * input0–input3 and output0–output3 list those same belt ids packed toward index 0. AlterBelt
 * keeps the lists in step with the slots. SetPriority moves a belt to index 0 and sets inPriority
 * or outPriority, which then pins that entry. The Alternate methods rotate the lists, and the
 * Reorder methods close gaps after every change. A priority request for an empty slot is kept as a
 * bit in prioritySlotPresets; CheckPriorityPreset replays it once belts are attached. Export and
 * Import use a versioned binary layout.
 */
using System.IO;
using UnityEngine;

public struct SplitterComponent
{
	public void SetEmpty()
	{
		this.id = 0;
		this.entityId = 0;
		this.beltA = 0;
		this.beltB = 0;
		this.beltC = 0;
		this.beltD = 0;
		this.input0 = 0;
		this.input1 = 0;
		this.input2 = 0;
		this.input3 = 0;
		this.output0 = 0;
		this.output1 = 0;
		this.output2 = 0;
		this.output3 = 0;
		this.inPriority = false;
		this.outPriority = false;
		this.outFilter = 0;
		this.prioritySlotPresets = 0;
		this.outFilterPreset = 0;
		this.topId = 0;
		this.bottomId = 0;
	}

	public void Export(BinaryWriter w)
	{
		// Version header: Import reads the preset fields only when this is at least 1, and topId
		// and bottomId only when it is at least 2, so Export and Import must append fields in the
		// same order.
		w.Write(2);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.beltA);
		w.Write(this.beltB);
		w.Write(this.beltC);
		w.Write(this.beltD);
		w.Write(this.input0);
		w.Write(this.input1);
		w.Write(this.input2);
		w.Write(this.input3);
		w.Write(this.output0);
		w.Write(this.output1);
		w.Write(this.output2);
		w.Write(this.output3);
		w.Write(this.inPriority);
		w.Write(this.outPriority);
		w.Write(this.outFilter);
		w.Write(this.prioritySlotPresets);
		// Stored as 16 bits, so outFilterPreset survives a save only within the short range;
		// Import widens it back with ReadInt16.
		w.Write((short)this.outFilterPreset);
		w.Write(this.topId);
		w.Write(this.bottomId);
	}

	public void Import(BinaryReader r)
	{
		int num = r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.beltA = r.ReadInt32();
		this.beltB = r.ReadInt32();
		this.beltC = r.ReadInt32();
		this.beltD = r.ReadInt32();
		this.input0 = r.ReadInt32();
		this.input1 = r.ReadInt32();
		this.input2 = r.ReadInt32();
		this.input3 = r.ReadInt32();
		this.output0 = r.ReadInt32();
		this.output1 = r.ReadInt32();
		this.output2 = r.ReadInt32();
		this.output3 = r.ReadInt32();
		this.inPriority = r.ReadBoolean();
		this.outPriority = r.ReadBoolean();
		this.outFilter = r.ReadInt32();
		// Version 0 streams carry no preset data, so the presets load as none.
		if (num >= 1)
		{
			this.prioritySlotPresets = r.ReadByte();
			this.outFilterPreset = (int)r.ReadInt16();
		}
		else
		{
			this.prioritySlotPresets = 0;
			this.outFilterPreset = 0;
		}
		if (num >= 2)
		{
			this.topId = r.ReadInt32();
			this.bottomId = r.ReadInt32();
			return;
		}
		this.topId = 0;
		this.bottomId = 0;
	}

	/// <summary>
	/// Maps slots 0–3 to beltA–beltD; any other slot gives 0, the same value an empty slot has.
	/// </summary>
	public int GetSlotBelt(int slot)
	{
		if (slot == 0)
		{
			return this.beltA;
		}
		if (slot == 1)
		{
			return this.beltB;
		}
		if (slot == 2)
		{
			return this.beltC;
		}
		if (slot == 3)
		{
			return this.beltD;
		}
		return 0;
	}

	/// <summary>
	/// Example: inputs [5,7,0,0], slot holding 5, beltId 0, isInput true: 5 is cleared to give
	/// [0,7,0,0], then 0 is written into the free input0 and inPriority drops, and InputReorder
	/// yields [7,0,0,0].
	/// </summary>
	public void AlterBelt(int slot, int beltId, bool isInput)
	{
		int num = 0;
		if (slot == 0)
		{
			num = this.beltA;
			this.beltA = beltId;
		}
		else if (slot == 1)
		{
			num = this.beltB;
			this.beltB = beltId;
		}
		else if (slot == 2)
		{
			num = this.beltC;
			this.beltC = beltId;
		}
		else if (slot == 3)
		{
			num = this.beltD;
			this.beltD = beltId;
		}
		// Only the first entry equal to the old belt is cleared; if the slot was empty (old id 0),
		// this matches an entry that is already 0 and changes nothing.
		if (this.input0 == num)
		{
			this.input0 = 0;
		}
		else if (this.input1 == num)
		{
			this.input1 = 0;
		}
		else if (this.input2 == num)
		{
			this.input2 = 0;
		}
		else if (this.input3 == num)
		{
			this.input3 = 0;
		}
		if (this.output0 == num)
		{
			this.output0 = 0;
		}
		else if (this.output1 == num)
		{
			this.output1 = 0;
		}
		else if (this.output2 == num)
		{
			this.output2 = 0;
		}
		else if (this.output3 == num)
		{
			this.output3 = 0;
		}
		// The new id goes into the first free entry; when beltId is 0 this stores zero, so the
		// only effect is dropping priority or the filter if index 0 was the freed entry.
		if (isInput)
		{
			if (this.input0 == 0)
			{
				this.input0 = beltId;
				if (beltId == 0)
				{
					this.inPriority = false;
				}
			}
			else if (this.input1 == 0)
			{
				this.input1 = beltId;
			}
			else if (this.input2 == 0)
			{
				this.input2 = beltId;
			}
			else if (this.input3 == 0)
			{
				this.input3 = beltId;
			}
			else
			{
				// Reached only when all four entries already hold belts.
				Assert.CannotBeReached();
			}
		}
		else if (this.output0 == 0)
		{
			this.output0 = beltId;
			if (beltId == 0)
			{
				this.outPriority = false;
				this.outFilter = 0;
			}
		}
		else if (this.output1 == 0)
		{
			this.output1 = beltId;
		}
		else if (this.output2 == 0)
		{
			this.output2 = beltId;
		}
		else if (this.output3 == 0)
		{
			this.output3 = beltId;
		}
		else
		{
			Assert.CannotBeReached();
		}
		// inPriority refers to the belt at input0, so it cannot stay set when input0 is empty.
		if (this.input0 == 0)
		{
			this.inPriority = false;
		}
		this.InputReorder();
		this.OutputReorder();
	}

	/// <summary>
	/// Bit n of prioritySlotPresets stands for slot n, so 5 replays slots 0 and 2. SetPriority
	/// clears a bit once its slot has a belt and sets it again if the slot is still empty.
	/// </summary>
	public void CheckPriorityPreset()
	{
		if (this.prioritySlotPresets > 0)
		{
			if ((this.prioritySlotPresets & 1) == 1)
			{
				this.SetPriority(0, true, this.outFilterPreset);
			}
			if ((this.prioritySlotPresets & 2) == 2)
			{
				this.SetPriority(1, true, this.outFilterPreset);
			}
			if ((this.prioritySlotPresets & 4) == 4)
			{
				this.SetPriority(2, true, this.outFilterPreset);
			}
			if ((this.prioritySlotPresets & 8) == 8)
			{
				this.SetPriority(3, true, this.outFilterPreset);
			}
		}
		else
		{
			this.outFilterPreset = 0;
		}
	}

	/// <summary>
	/// Works on the belt at the slot, not on list indexes: priority swaps that belt into index 0 of
	/// whichever list holds it, then both lists are compacted.
	/// </summary>
	public void SetPriority(int slot, bool isPriority, int filter)
	{
		int num = 0;
		if (slot == 0)
		{
			num = this.beltA;
		}
		else if (slot == 1)
		{
			num = this.beltB;
		}
		else if (slot == 2)
		{
			num = this.beltC;
		}
		else if (slot == 3)
		{
			num = this.beltD;
		}
		// An empty slot has nothing to prioritise yet, so only the preset bit and filter are
		// recorded.
		if (num == 0)
		{
			if (isPriority)
			{
				this.prioritySlotPresets |= (byte)(1 << slot);
				this.outFilterPreset = filter;
			}
			else
			{
				this.prioritySlotPresets &= (byte)(~(byte)(1 << slot));
			}
			return;
		}
		// The slot now has a belt, so its preset is consumed; once no bits remain, the stored
		// filter is dropped too.
		this.prioritySlotPresets &= (byte)(~(byte)(1 << slot));
		if (this.prioritySlotPresets == 0)
		{
			this.outFilterPreset = 0;
		}
		if (isPriority)
		{
			if (this.input0 == num)
			{
				this.inPriority = true;
			}
			else if (this.input1 == num)
			{
				this.inPriority = true;
				int num2 = this.input0;
				this.input0 = this.input1;
				this.input1 = num2;
			}
			else if (this.input2 == num)
			{
				this.inPriority = true;
				int num3 = this.input0;
				this.input0 = this.input2;
				this.input2 = num3;
			}
			else if (this.input3 == num)
			{
				this.inPriority = true;
				int num4 = this.input0;
				this.input0 = this.input3;
				this.input3 = num4;
			}
			else if (this.output0 == num)
			{
				this.outPriority = true;
				this.outFilter = filter;
				this.outFilterPreset = 0;
			}
			else if (this.output1 == num)
			{
				this.outPriority = true;
				int num5 = this.output0;
				this.output0 = this.output1;
				this.output1 = num5;
				this.outFilter = filter;
				this.outFilterPreset = 0;
			}
			else if (this.output2 == num)
			{
				this.outPriority = true;
				int num6 = this.output0;
				this.output0 = this.output2;
				this.output2 = num6;
				this.outFilter = filter;
				this.outFilterPreset = 0;
			}
			else if (this.output3 == num)
			{
				this.outPriority = true;
				int num7 = this.output0;
				this.output0 = this.output3;
				this.output3 = num7;
				this.outFilter = filter;
				this.outFilterPreset = 0;
			}
			this.InputReorder();
			this.OutputReorder();
			return;
		}
		// Unsetting acts only when the belt sits at index 0, because only that entry can carry
		// priority.
		if (this.input0 == num)
		{
			this.inPriority = false;
			return;
		}
		if (this.output0 == num)
		{
			this.outPriority = false;
			this.outFilter = 0;
			this.outFilterPreset = 0;
		}
	}

	/// <summary>
	/// Leaves prioritySlotPresets and outFilterPreset as they are.
	/// </summary>
	public void UnsetPriority()
	{
		this.inPriority = false;
		this.outPriority = false;
		this.outFilter = 0;
	}

	/// <summary>
	/// Example: [5,7,9,0] with index 0 rotates to [7,9,0,5], and InputReorder then gives [7,9,5,0].
	/// Index 1 rotates only entries 1–3, and index 2 swaps entries 2 and 3.
	/// </summary>
	public void InputAlternate(int index)
	{
		int num = 0;
		if (index == 0)
		{
			// A priority belt stays fixed at input0.
			if (this.inPriority)
			{
				return;
			}
			num = this.input0;
			this.input0 = this.input1;
			this.input1 = this.input2;
			this.input2 = this.input3;
			this.input3 = num;
		}
		else if (index == 1)
		{
			num = this.input1;
			this.input1 = this.input2;
			this.input2 = this.input3;
			this.input3 = num;
		}
		else if (index == 2)
		{
			num = this.input2;
			this.input2 = this.input3;
			this.input3 = num;
		}
		this.InputReorder();
	}

	/// <summary>
	/// Moves non-zero ids to the front and keeps their order, e.g. [0,5,0,7] → [5,0,7,0] →
	/// [5,7,0,0].
	/// </summary>
	public void InputReorder()
	{
		if (this.input0 == 0)
		{
			if (this.input1 != 0)
			{
				this.input0 = this.input1;
				this.input1 = this.input2;
				this.input2 = this.input3;
				this.input3 = 0;
			}
			else
			{
				if (this.input2 != 0)
				{
					this.input0 = this.input2;
					this.input1 = this.input3;
					this.input2 = 0;
					this.input3 = 0;
					return;
				}
				if (this.input3 != 0)
				{
					this.input0 = this.input3;
					this.input1 = 0;
					this.input2 = 0;
					this.input3 = 0;
					return;
				}
				return;
			}
		}
		if (this.input1 == 0)
		{
			if (this.input2 != 0)
			{
				this.input1 = this.input2;
				this.input2 = this.input3;
				this.input3 = 0;
				return;
			}
			if (this.input3 != 0)
			{
				this.input1 = this.input3;
				this.input2 = 0;
				this.input3 = 0;
			}
			return;
		}
		if (this.input2 == 0)
		{
			this.input2 = this.input3;
			this.input3 = 0;
		}
	}

	/// <summary>
	/// Mirrors InputAlternate on the output list, with outPriority pinning output0.
	/// </summary>
	public void OutputAlternate(int index)
	{
		int num = 0;
		if (index == 0)
		{
			if (this.outPriority)
			{
				return;
			}
			num = this.output0;
			this.output0 = this.output1;
			this.output1 = this.output2;
			this.output2 = this.output3;
			this.output3 = num;
		}
		else if (index == 1)
		{
			num = this.output1;
			this.output1 = this.output2;
			this.output2 = this.output3;
			this.output3 = num;
		}
		else if (index == 2)
		{
			num = this.output2;
			this.output2 = this.output3;
			this.output3 = num;
		}
		this.OutputReorder();
	}

	/// <summary>
	/// Same compaction as InputReorder, applied to the outputs.
	/// </summary>
	public void OutputReorder()
	{
		if (this.output0 == 0)
		{
			if (this.output1 != 0)
			{
				this.output0 = this.output1;
				this.output1 = this.output2;
				this.output2 = this.output3;
				this.output3 = 0;
			}
			else
			{
				if (this.output2 != 0)
				{
					this.output0 = this.output2;
					this.output1 = this.output3;
					this.output2 = 0;
					this.output3 = 0;
					return;
				}
				if (this.output3 != 0)
				{
					this.output0 = this.output3;
					this.output1 = 0;
					this.output2 = 0;
					this.output3 = 0;
					return;
				}
				return;
			}
		}
		if (this.output1 == 0)
		{
			if (this.output2 != 0)
			{
				this.output1 = this.output2;
				this.output2 = this.output3;
				this.output3 = 0;
				return;
			}
			if (this.output3 != 0)
			{
				this.output1 = this.output3;
				this.output2 = 0;
				this.output3 = 0;
			}
			return;
		}
		if (this.output2 == 0)
		{
			this.output2 = this.output3;
			this.output3 = 0;
		}
	}

	public bool inPriority;

	public bool outPriority;

	/// <summary>
	/// Bitmask of slots whose priority was requested while they had no belt.
	/// </summary>
	public byte prioritySlotPresets;

	/// <summary>
	/// Filter that applies to output0 while outPriority is set.
	/// </summary>
	public int outFilter;

	public int outFilterPreset;

	public int id;

	public int entityId;

	public int beltA;

	public int beltB;

	public int beltC;

	public int beltD;

	/// <summary>
	/// The input and output entries hold belt ids, not slot numbers.
	/// </summary>
	public int input0;

	public int input1;

	public int input2;

	public int input3;

	public int output0;

	public int output1;

	public int output2;

	public int output3;

	public int topId;

	public int bottomId;
}
