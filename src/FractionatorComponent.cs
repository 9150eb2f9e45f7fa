using System.IO;

/// <summary>
/// A fractionator. It takes a fractionable fluid off its input belt, and runs the fluid it holds
/// through at a rate set by how many cargos of it are in (up to 30): each item turns into the
/// product with chance produceProb (raised by spray points), or passes on as fluid. The product
/// leaves on the first output belt, the fluid on the other (or the same when there is one).
/// </summary>
public struct FractionatorComponent
{
	public int id;

	public int entityId;

	public int pcId;

	public int belt0;

	public int belt1;

	public int belt2;

	public bool isOutput0;

	public bool isOutput1;

	public bool isOutput2;

	public bool isWorking;

	public bool fractionSuccess;

	public int fluidId;

	public int productId;

	public float produceProb;

	public float extraIncProduceProb;

	public int fluidInputCount;

	public float fluidInputCargoCount;

	public int fluidInputInc;

	public int fluidInputMax;

	public int fluidOutputCount;

	public int fluidOutputInc;

	public int fluidOutputMax;

	public int productOutputCount;

	public int productOutputMax;

	public int productOutputTotal;

	public int fluidOutputTotal;

	/// <summary>
	/// Items processed, in ten-thousandths.
	/// </summary>
	public int progress;

	public uint seed;

	public void SetEmpty()
	{
		this = default(FractionatorComponent);
	}

	public void SetPCState(PowerConsumerComponent[] consumerPool)
	{
		consumerPool[this.pcId].SetRequiredEnergy(this.isWorking);
	}

	public void AlterBelt(int slot, int beltId, bool forOutput)
	{
		if (slot == 0)
		{
			this.belt0 = beltId;
			this.isOutput0 = forOutput;
		}
		else if (slot == 1)
		{
			this.belt1 = beltId;
			this.isOutput1 = forOutput;
		}
		else if (slot == 2)
		{
			this.belt2 = beltId;
			this.isOutput2 = forOutput;
		}
	}

	/// <summary>
	/// Picks the product and its chance from the fractionation recipe of the fluid.
	/// </summary>
	private void SetFluid(int _fluidId)
	{
		this.fluidId = _fluidId;
		// These are reset so that a fluid with no recipe leaves productId at 0, which keeps
		// isWorking false.
		this.productId = 0;
		this.produceProb = 0f;
		RecipeProto[] recipes = RecipeProto.fractionatorRecipes;
		for (int i = 0; i < recipes.Length; i++)
		{
			if (recipes[i].Items[0] == _fluidId)
			{
				this.productId = recipes[i].Results[0];
				// For example, 1 result per 100 input items gives 0.01.
				this.produceProb = (float)recipes[i].ResultCounts[0] / (float)recipes[i].ItemCounts[0];
				break;
			}
		}
	}

	private float NextRandom()
	{
		// This is a linear congruential step that wraps modulo 2^32. The top 24 bits over 2^24
		// give a value in [0, 1).
		this.seed = this.seed * 1664525U + 1013904223U;
		return (float)(this.seed >> 8) / 16777216f;
	}

	public uint InternalUpdate(PlanetFactory factory, float power, SignData[] entitySignPool, int[] productRegister, int[] consumeRegister)
	{
		CargoTraffic traffic = factory.cargoTraffic;
		// The input is the first belt, in slot order 0, 1, 2, that is set and not marked as
		// output.
		int inputBelt = (this.belt0 > 0 && !this.isOutput0) ? this.belt0 : ((this.belt1 > 0 && !this.isOutput1) ? this.belt1 : ((this.belt2 > 0 && !this.isOutput2) ? this.belt2 : 0));
		int productBelt = (this.belt0 > 0 && this.isOutput0) ? this.belt0 : ((this.belt1 > 0 && this.isOutput1) ? this.belt1 : ((this.belt2 > 0 && this.isOutput2) ? this.belt2 : 0));
		// The fluid belt prefers slot 2, then slot 1, among output belts other than the product
		// belt. With a single output belt it falls back to productBelt, so product and fluid share
		// it.
		int fluidBelt = (this.belt2 > 0 && this.isOutput2 && this.belt2 != productBelt) ? this.belt2 : ((this.belt1 > 0 && this.isOutput1 && this.belt1 != productBelt) ? this.belt1 : productBelt);
		if (inputBelt > 0 && this.fluidInputCount < this.fluidInputMax)
		{
			int filter = this.fluidId;
			// With no fluid held, the filter comes from the item at the belt's rear, but only if
			// it is in fractionatorNeeds; -1 means nothing is picked. While fluid is held, only
			// that fluid is picked, so two fluids never mix.
			if (filter == 0 || this.fluidInputCount == 0)
			{
				int rear = traffic.GetItemIdAtRear(inputBelt);
				filter = (rear > 0 && System.Array.IndexOf(RecipeProto.fractionatorNeeds, rear) >= 0) ? rear : -1;
			}
			byte stack = 0;
			byte inc = 0;
			int itemId = (filter > 0) ? traffic.TryPickItemAtRear(inputBelt, filter, null, out stack, out inc) : 0;
			if (itemId > 0)
			{
				// The recipe is looked up again only when the fluid changes.
				if (itemId != this.fluidId)
				{
					this.SetFluid(itemId);
				}
				this.fluidInputCount += stack;
				this.fluidInputInc += inc;
				this.fluidInputCargoCount += 1f;
			}
		}
		if (productBelt > 0 && this.productOutputCount > 0 && traffic.TryInsertItemAtHead(productBelt, this.productId, 1, 0))
		{
			this.productOutputCount--;
		}
		if (fluidBelt > 0 && this.fluidOutputCount > 0)
		{
			// Inc is spread evenly over the queued items. For example, 10 inc over 4 items sends 2
			// with this item and keeps 8 for the other 3.
			int inc = this.fluidOutputInc / this.fluidOutputCount;
			if (traffic.TryInsertItemAtHead(fluidBelt, this.fluidId, 1, (byte)inc))
			{
				this.fluidOutputCount--;
				this.fluidOutputInc -= inc;
			}
		}
		this.isWorking = power >= 0.1f && this.fluidInputCount > 0 && this.productId > 0 && this.productOutputCount < this.productOutputMax && this.fluidOutputCount < this.fluidOutputMax;
		if (!this.isWorking)
		{
			// Sign 6 marks a stalled machine that has a fluid set. Sign 0 means no fluid was ever
			// set.
			entitySignPool[this.entityId].signType = (this.fluidId == 0) ? 0U : 6U;
			return 0U;
		}
		entitySignPool[this.entityId].signType = 0U;
		float cargos = (this.fluidInputCargoCount < 30f) ? this.fluidInputCargoCount : 30f;
		// multiple is the average stack per cargo, with 4 assumed when the cargo count is near
		// zero.
		float multiple = (this.fluidInputCargoCount > 1E-07f) ? ((float)this.fluidInputCount / this.fluidInputCargoCount) : 4f;
		// For example, power 1 with 30 cargos of 4 gives 1*30*4*10000/60 = 20000 per tick, which
		// is two items.
		this.progress += (int)(power * cargos * multiple * 10000f / 60f);
		while (this.progress >= 10000 && this.fluidInputCount > 0 && this.productOutputCount < this.productOutputMax && this.fluidOutputCount < this.fluidOutputMax)
		{
			this.progress -= 10000;
			// This is the average inc per item, capped at 10 to stay inside incTableMilli. For
			// example, 25 inc over 10 items gives level 2.
			int incLevel = this.fluidInputInc / this.fluidInputCount;
			incLevel = (incLevel > 10) ? 10 : incLevel;
			this.extraIncProduceProb = (float)Cargo.incTableMilli[incLevel];
			this.fluidInputCount--;
			this.fluidInputInc -= incLevel;
			// Removing one item removes 1/multiple of a cargo. The count is zeroed when the fluid
			// runs out, so the rate drops with it.
			this.fluidInputCargoCount -= 1f / multiple;
			if (this.fluidInputCargoCount < 0f || this.fluidInputCount == 0)
			{
				this.fluidInputCargoCount = (this.fluidInputCount == 0) ? 0f : this.fluidInputCargoCount;
			}
			// Spray raises the chance by a factor of (1 + extraIncProduceProb).
			this.fractionSuccess = this.NextRandom() < this.produceProb * (1f + this.extraIncProduceProb);
			if (this.fractionSuccess)
			{
				this.productOutputCount++;
				this.productOutputTotal++;
				// The registers are shared, so each increment is taken under a lock on its array.
				lock (productRegister)
				{
					productRegister[this.productId]++;
				}
				lock (consumeRegister)
				{
					consumeRegister[this.fluidId]++;
				}
			}
			else
			{
				// A failed item leaves as fluid and keeps its inc level.
				this.fluidOutputCount++;
				this.fluidOutputInc += incLevel;
				this.fluidOutputTotal++;
			}
		}
		// Progress is capped at one item so it cannot pile up while the outputs are full.
		if (this.progress > 10000)
		{
			this.progress = 10000;
		}
		return 1U;
	}

	public void Export(BinaryWriter w)
	{
		// The leading byte is a format version that Import skips. Import must read the fields in
		// this exact order.
		w.Write((byte)0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.pcId);
		w.Write(this.belt0);
		w.Write(this.belt1);
		w.Write(this.belt2);
		w.Write(this.isOutput0);
		w.Write(this.isOutput1);
		w.Write(this.isOutput2);
		w.Write(this.isWorking);
		w.Write(this.fractionSuccess);
		w.Write(this.fluidId);
		w.Write(this.productId);
		w.Write(this.produceProb);
		w.Write(this.extraIncProduceProb);
		w.Write(this.fluidInputCount);
		w.Write(this.fluidInputCargoCount);
		w.Write(this.fluidInputInc);
		w.Write(this.fluidInputMax);
		w.Write(this.fluidOutputCount);
		w.Write(this.fluidOutputInc);
		w.Write(this.fluidOutputMax);
		w.Write(this.productOutputCount);
		w.Write(this.productOutputMax);
		w.Write(this.productOutputTotal);
		w.Write(this.fluidOutputTotal);
		w.Write(this.progress);
		w.Write(this.seed);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.pcId = r.ReadInt32();
		this.belt0 = r.ReadInt32();
		this.belt1 = r.ReadInt32();
		this.belt2 = r.ReadInt32();
		this.isOutput0 = r.ReadBoolean();
		this.isOutput1 = r.ReadBoolean();
		this.isOutput2 = r.ReadBoolean();
		this.isWorking = r.ReadBoolean();
		this.fractionSuccess = r.ReadBoolean();
		this.fluidId = r.ReadInt32();
		this.productId = r.ReadInt32();
		this.produceProb = r.ReadSingle();
		this.extraIncProduceProb = r.ReadSingle();
		this.fluidInputCount = r.ReadInt32();
		this.fluidInputCargoCount = r.ReadSingle();
		this.fluidInputInc = r.ReadInt32();
		this.fluidInputMax = r.ReadInt32();
		this.fluidOutputCount = r.ReadInt32();
		this.fluidOutputInc = r.ReadInt32();
		this.fluidOutputMax = r.ReadInt32();
		this.productOutputCount = r.ReadInt32();
		this.productOutputMax = r.ReadInt32();
		this.productOutputTotal = r.ReadInt32();
		this.fluidOutputTotal = r.ReadInt32();
		this.progress = r.ReadInt32();
		this.seed = r.ReadUInt32();
	}
}
