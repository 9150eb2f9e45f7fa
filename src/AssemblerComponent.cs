using System;
using System.IO;

/// <summary>
/// A recipe machine. Inserters fill served (with their spray points in incServed); when every
/// input is there a batch is taken and the machine works until time reaches timeSpend, then adds
/// the products to produced. Speeds are in ten-thousandths (10000 = 1x). Sprayed inputs either
/// speed the batch up (speedOverride) or, for productive recipes, run a second clock (extraTime)
/// that yields a bonus batch each time it fills.
/// </summary>
public struct AssemblerComponent
{
	public int id;

	public int entityId;

	public int pcId;

	public bool replicating;

	public bool forceAccMode;

	public int speed;

	public int speedOverride;

	public int time;

	public int timeSpend;

	public int extraTime;

	public int extraTimeSpend;

	public int extraSpeed;

	/// <summary>
	/// Extra power draw of the running batch, in tenths of a percent.
	/// </summary>
	public int extraPowerRatio;

	public bool productive;

	public int recipeId;

	public ERecipeType recipeType;

	public int[] requires;

	public int[] requireCounts;

	public int[] served;

	public int[] incServed;

	/// <summary>
	/// Six slots: each input the machine still wants, 0 where it has enough.
	/// </summary>
	public int[] needs;

	public int[] products;

	public int[] productCounts;

	public int[] produced;

	/// <summary>
	/// Inputs are wanted until this many batches are in stock; output stops at this many batches.
	/// </summary>
	private const int kBufferBatches = 3;

	public void SetEmpty()
	{
		this.id = 0;
		this.entityId = 0;
		this.pcId = 0;
		this.replicating = false;
		this.forceAccMode = false;
		this.speed = 0;
		this.speedOverride = 0;
		this.time = 0;
		this.timeSpend = 0;
		this.extraTime = 0;
		this.extraTimeSpend = 0;
		this.extraSpeed = 0;
		this.extraPowerRatio = 0;
		this.productive = false;
		this.recipeId = 0;
		this.recipeType = ERecipeType.None;
		this.requires = null;
		this.requireCounts = null;
		this.served = null;
		this.incServed = null;
		this.needs = null;
		this.products = null;
		this.productCounts = null;
		this.produced = null;
	}

	/// <summary>
	/// Changes the recipe; whatever the machine held is dropped, so callers hand it back first.
	/// </summary>
	public void SetRecipe(int _recipeId, SignData[] signPool)
	{
		this.replicating = false;
		this.time = 0;
		this.extraTime = 0;
		this.extraSpeed = 0;
		this.extraPowerRatio = 0;
		this.speedOverride = this.speed;
		RecipeProto recipe = (_recipeId > 0) ? LDB.recipes.Select(_recipeId) : null;
		if (recipe == null)
		{
			this.recipeId = 0;
			this.recipeType = ERecipeType.None;
			this.timeSpend = 0;
			this.extraTimeSpend = 0;
			this.productive = false;
			this.requires = null;
			this.requireCounts = null;
			this.served = null;
			this.incServed = null;
			this.needs = null;
			this.products = null;
			this.productCounts = null;
			this.produced = null;
			signPool[this.entityId].iconType = 0U;
			signPool[this.entityId].iconId0 = 0U;
			return;
		}
		this.recipeId = recipe.ID;
		this.recipeType = recipe.Type;
		this.timeSpend = recipe.TimeSpend * 10000;
		this.extraTimeSpend = recipe.TimeSpend * 100000;
		this.requires = (int[])recipe.Items.Clone();
		this.requireCounts = (int[])recipe.ItemCounts.Clone();
		this.served = new int[this.requires.Length];
		this.incServed = new int[this.requires.Length];
		this.needs = new int[6];
		this.products = (int[])recipe.Results.Clone();
		this.productCounts = (int[])recipe.ResultCounts.Clone();
		this.produced = new int[this.products.Length];
		this.productive = true;
		for (int i = 0; i < this.requires.Length; i++)
		{
			ItemProto item = LDB.items.Select(this.requires[i]);
			if (item == null || !item.Productive)
			{
				this.productive = false;
				break;
			}
		}
		signPool[this.entityId].iconType = 2U;
		signPool[this.entityId].iconId0 = (uint)this.recipeId;
	}

	public void UpdateNeeds()
	{
		AssemblerComponent.UpdateNeeds(this.needs, this.requires, this.requireCounts, this.served);
	}

	// The needs of a maker, assembler or lab in produce mode: each input below its buffer of batches.
	internal static void UpdateNeeds(int[] needs, int[] requires, int[] requireCounts, int[] served)
	{
		int count = requires.Length;
		for (int i = 0; i < 6; i++)
		{
			needs[i] = (i < count && served[i] < requireCounts[i] * kBufferBatches) ? requires[i] : 0;
		}
	}

	public void SetPCState(PowerConsumerComponent[] consumerPool)
	{
		consumerPool[this.pcId].SetRequiredEnergy(this.replicating, 1000 + this.extraPowerRatio);
	}

	/// <summary>
	/// One tick at the given power: hands out finished batches, starts a new batch when the inputs
	/// are there, and moves the clocks on. Returns 1 while working, 0 when idle or blocked.
	/// </summary>
	public uint InternalUpdate(float power, int[] productRegister, int[] consumeRegister)
	{
		return AssemblerComponent.Produce(power, this.recipeId, this.timeSpend, this.extraTimeSpend, this.speed, this.productive, this.forceAccMode, this.requires, this.requireCounts, this.served, this.incServed, this.products, this.productCounts, this.produced, ref this.time, ref this.extraTime, ref this.replicating, ref this.extraSpeed, ref this.speedOverride, ref this.extraPowerRatio, productRegister, consumeRegister);
	}

	// The production cycle of a maker, assembler or lab in produce mode, on the maker's own fields.
	internal static uint Produce(float power, int recipeId, int timeSpend, int extraTimeSpend, int speed, bool productive, bool forceAccMode, int[] requires, int[] requireCounts, int[] served, int[] incServed, int[] products, int[] productCounts, int[] produced, ref int time, ref int extraTime, ref bool replicating, ref int extraSpeed, ref int speedOverride, ref int extraPowerRatio, int[] productRegister, int[] consumeRegister)
	{
		if (power < 0.1f || recipeId == 0)
		{
			return 0U;
		}
		if (extraTime >= extraTimeSpend)
		{
			for (int i = 0; i < products.Length; i++)
			{
				produced[i] += productCounts[i];
				lock (productRegister)
				{
					productRegister[products[i]] += productCounts[i];
				}
			}
			extraTime -= extraTimeSpend;
		}
		if (time >= timeSpend)
		{
			replicating = false;
			for (int i = 0; i < products.Length; i++)
			{
				if (produced[i] + productCounts[i] > productCounts[i] * kBufferBatches * 2)
				{
					return 0U;
				}
			}
			for (int i = 0; i < products.Length; i++)
			{
				produced[i] += productCounts[i];
				lock (productRegister)
				{
					productRegister[products[i]] += productCounts[i];
				}
			}
			extraSpeed = 0;
			speedOverride = speed;
			extraPowerRatio = 0;
			time -= timeSpend;
		}
		if (!replicating)
		{
			int count = requires.Length;
			for (int i = 0; i < count; i++)
			{
				if (served[i] < requireCounts[i])
				{
					time = 0;
					return 0U;
				}
			}
			int incLevel = 10;
			for (int i = 0; i < count; i++)
			{
				int level = (served[i] > 0) ? (incServed[i] / served[i]) : 0;
				incLevel = Math.Min(incLevel, level);
			}
			incLevel = Math.Max(incLevel, 0);
			for (int i = 0; i < count; i++)
			{
				int incTaken = Math.Min(incServed[i], incLevel * requireCounts[i]);
				served[i] -= requireCounts[i];
				incServed[i] -= incTaken;
				if (served[i] == 0)
				{
					incServed[i] = 0;
				}
				lock (consumeRegister)
				{
					consumeRegister[requires[i]] += requireCounts[i];
				}
			}
			if (productive && !forceAccMode)
			{
				extraSpeed = (int)((double)speed * Cargo.incTable[incLevel] * 0.01);
				speedOverride = speed;
			}
			else
			{
				extraSpeed = 0;
				speedOverride = (int)((double)speed * (1.0 + Cargo.accTableMilli[incLevel]));
			}
			extraPowerRatio = Cargo.powerTable[incLevel];
			replicating = true;
		}
		time += (int)(power * speedOverride);
		extraTime += (int)(power * extraSpeed);
		return 1U;
	}

	internal static void WriteArray(BinaryWriter w, int[] array)
	{
		int count = (array == null) ? 0 : array.Length;
		w.Write(count);
		for (int i = 0; i < count; i++)
		{
			w.Write(array[i]);
		}
	}

	internal static int[] ReadArray(BinaryReader r)
	{
		int count = r.ReadInt32();
		int[] array = new int[count];
		for (int i = 0; i < count; i++)
		{
			array[i] = r.ReadInt32();
		}
		return array;
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.pcId);
		w.Write(this.replicating);
		w.Write(this.forceAccMode);
		w.Write(this.speed);
		w.Write(this.speedOverride);
		w.Write(this.time);
		w.Write(this.timeSpend);
		w.Write(this.extraTime);
		w.Write(this.extraTimeSpend);
		w.Write(this.extraSpeed);
		w.Write(this.extraPowerRatio);
		w.Write(this.productive);
		w.Write(this.recipeId);
		w.Write((int)this.recipeType);
		if (this.recipeId > 0)
		{
			WriteArray(w, this.requires);
			WriteArray(w, this.requireCounts);
			WriteArray(w, this.served);
			WriteArray(w, this.incServed);
			WriteArray(w, this.products);
			WriteArray(w, this.productCounts);
			WriteArray(w, this.produced);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.pcId = r.ReadInt32();
		this.replicating = r.ReadBoolean();
		this.forceAccMode = r.ReadBoolean();
		this.speed = r.ReadInt32();
		this.speedOverride = r.ReadInt32();
		this.time = r.ReadInt32();
		this.timeSpend = r.ReadInt32();
		this.extraTime = r.ReadInt32();
		this.extraTimeSpend = r.ReadInt32();
		this.extraSpeed = r.ReadInt32();
		this.extraPowerRatio = r.ReadInt32();
		this.productive = r.ReadBoolean();
		this.recipeId = r.ReadInt32();
		this.recipeType = (ERecipeType)r.ReadInt32();
		if (this.recipeId > 0)
		{
			this.requires = ReadArray(r);
			this.requireCounts = ReadArray(r);
			this.served = ReadArray(r);
			this.incServed = ReadArray(r);
			this.products = ReadArray(r);
			this.productCounts = ReadArray(r);
			this.produced = ReadArray(r);
			this.needs = new int[6];
		}
	}
}
