/*
 * Keeps one lab's state as a struct in a lab pool, so callers change it through array elements and
 * refs. SetFunction picks the mode and sizes the arrays; UpdateNeedsAssemble or
 * UpdateNeedsResearch then fill needs with the item ids the lab still accepts, and
 * InternalUpdateAssemble or InternalUpdateResearch advance the lab once. In produce mode, the
 * arrays and timers go to AssemblerComponent.Produce, which updates the timers through ref.
 * UpdateOutputToNext changes two pool entries in place. Export and Import use the same field
 * order, and Import rebuilds needs as an empty array.
 */
using System;
using System.IO;

/// <summary>
/// A lab. In produce mode it works like an assembler on a matrix recipe. In research mode it
/// holds matrices in matrixServed, in points (3600 to an item), and each hash it uploads to the
/// current tech uses matrixPoints of every matrix the tech needs. Labs stacked on each other pass
/// their inputs up to the lab above (nextLabId).
/// </summary>
public struct LabComponent
{
	public int id;

	public int entityId;

	public int pcId;

	/// <summary>
	/// Index into the same lab pool; UpdateOutputToNext uses that entry only while its id equals
	/// this value.
	/// </summary>
	public int nextLabId;

	public bool researchMode;

	/// <summary>
	/// Set to true by SetFunction only when a recipe is found.
	/// </summary>
	public bool matrixMode;

	/// <summary>
	/// Drives the power demand in SetPCState.
	/// </summary>
	public bool replicating;

	public bool forceAccMode;

	/// <summary>
	/// SetFunction copies this into speedOverride.
	/// </summary>
	public int speed;

	public int speedOverride;

	public int time;

	/// <summary>
	/// SetFunction sets this to the recipe's TimeSpend times 10000, and extraTimeSpend to TimeSpend
	/// times 100000; a TimeSpend of 60 gives 600000 and 6000000.
	/// </summary>
	public int timeSpend;

	public int extraTime;

	public int extraTimeSpend;

	public int extraSpeed;

	/// <summary>
	/// SetPCState adds this to a base of 1000.
	/// </summary>
	public int extraPowerRatio;

	/// <summary>
	/// True only when every required item is marked Productive.
	/// </summary>
	public bool productive;

	public int recipeId;

	public int techId;

	/// <summary>
	/// Hash progress below one whole hash, in ten-thousandths.
	/// </summary>
	public int hashBytes;

	public int[] requires;

	public int[] requireCounts;

	public int[] served;

	public int[] incServed;

	public int[] needs;

	public int[] products;

	public int[] productCounts;

	public int[] produced;

	/// <summary>
	/// Six slots, each indexed by a matrix item id minus matrixIds[0], and counted in points.
	/// </summary>
	public int[] matrixServed;

	/// <summary>
	/// Spray total for each slot; dividing it by matrixServed gives the spray level per point.
	/// </summary>
	public int[] matrixIncServed;

	/// <summary>
	/// Points each hash costs in each slot; a slot the tech does not use stays 0.
	/// </summary>
	public int[] matrixPoints;

	public static int[] matrixIds = TechProto.matrixIds;

	/// <summary>
	/// Animation length of a lab in produce mode, by its state (idle or working).
	/// </summary>
	public static float[] matrixShaderStates = new float[] { 0f, 1f };

	/// <summary>
	/// Animation length of a researching lab, by the mask of matrices the tech uses.
	/// </summary>
	public static float[] techShaderStates = BuildTechShaderStates();

	/// <summary>
	/// Four items' worth of points; UpdateNeedsResearch stops asking for a matrix at this level.
	/// </summary>
	private const int kMatrixBuffer = 3600 * 4;

	/// <summary>
	/// Entry i is i/32, so entry 0 is 0 and entry 32 is 1.
	/// </summary>
	private static float[] BuildTechShaderStates()
	{
		float[] states = new float[33];
		for (int i = 0; i < states.Length; i++)
		{
			states[i] = (float)i / 32f;
		}
		return states;
	}

	public void SetEmpty()
	{
		// Also sets every array to null, so SetFunction must run before the update methods.
		this = default(LabComponent);
	}

	public void SetPCState(PowerConsumerComponent[] consumerPool)
	{
		// The value is the base of 1000 plus the spray surcharge; an extraPowerRatio of 300 asks
		// for 1300.
		consumerPool[this.pcId].SetRequiredEnergy(this.replicating, 1000 + this.extraPowerRatio);
	}

	/// <summary>
	/// Switches the lab to research (of techId) or to producing recipeId, or to nothing. A lab that
	/// stays in research keeps its matrices; anything else it held is dropped, so callers hand it
	/// back first.
	/// </summary>
	public void SetFunction(bool _researchMode, int _recipeId, int _techId, SignData[] signPool)
	{
		// These arrays are kept before the reset below sets them to null.
		int[] keptMatrices = (_researchMode && this.researchMode) ? this.matrixServed : null;
		int[] keptMatrixInc = (_researchMode && this.researchMode) ? this.matrixIncServed : null;
		this.researchMode = _researchMode;
		this.replicating = false;
		this.time = 0;
		this.extraTime = 0;
		this.extraSpeed = 0;
		this.extraPowerRatio = 0;
		this.speedOverride = this.speed;
		this.hashBytes = 0;
		this.recipeId = 0;
		this.techId = 0;
		this.matrixMode = false;
		this.productive = false;
		this.requires = null;
		this.requireCounts = null;
		this.served = null;
		this.incServed = null;
		this.products = null;
		this.productCounts = null;
		this.produced = null;
		this.matrixServed = null;
		this.matrixIncServed = null;
		this.matrixPoints = null;
		// needs starts as six zeros in both modes.
		this.needs = new int[6];
		signPool[this.entityId].iconType = 0U;
		signPool[this.entityId].iconId0 = 0U;
		if (_researchMode)
		{
			this.techId = _techId;
			this.matrixServed = keptMatrices ?? new int[6];
			this.matrixIncServed = keptMatrixInc ?? new int[6];
			this.matrixPoints = new int[6];
			TechProto tech = (_techId > 0) ? LDB.techs.Select(_techId) : null;
			if (tech != null)
			{
				for (int i = 0; i < tech.Items.Length && i < tech.ItemPoints.Length; i++)
				{
					// Gets the slot from the item's distance to the first matrix id; an item
					// outside the six slots is skipped.
					int index = tech.Items[i] - matrixIds[0];
					if (index >= 0 && index < 6)
					{
						this.matrixPoints[index] = tech.ItemPoints[i];
					}
				}
				signPool[this.entityId].iconType = 3U;
				signPool[this.entityId].iconId0 = (uint)_techId;
			}
			// With an unknown tech, techId is still set but all costs stay 0, so the research
			// update never uploads.
			return;
		}
		RecipeProto recipe = (_recipeId > 0) ? LDB.recipes.Select(_recipeId) : null;
		if (recipe == null)
		{
			return;
		}
		this.recipeId = recipe.ID;
		this.matrixMode = true;
		this.timeSpend = recipe.TimeSpend * 10000;
		this.extraTimeSpend = recipe.TimeSpend * 100000;
		// Copies, so the lab can fill its own arrays without changing the recipe.
		this.requires = (int[])recipe.Items.Clone();
		this.requireCounts = (int[])recipe.ItemCounts.Clone();
		this.served = new int[this.requires.Length];
		this.incServed = new int[this.requires.Length];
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

	public void UpdateNeedsAssemble()
	{
		AssemblerComponent.UpdateNeeds(this.needs, this.requires, this.requireCounts, this.served);
	}

	public void UpdateNeedsResearch()
	{
		for (int i = 0; i < 6; i++)
		{
			// A matrix with 14399 points is still requested; one with 14400 is not.
			this.needs[i] = (this.matrixPoints != null && this.matrixPoints[i] > 0 && this.matrixServed[i] < kMatrixBuffer) ? matrixIds[i] : 0;
		}
	}

	/// <summary>
	/// Produce mode: the same cycle as an assembler. Returns 1 while working.
	/// </summary>
	public uint InternalUpdateAssemble(float power, int[] productRegister, int[] consumeRegister)
	{
		return AssemblerComponent.Produce(power, this.recipeId, this.timeSpend, this.extraTimeSpend, this.speed, this.productive, this.forceAccMode, this.requires, this.requireCounts, this.served, this.incServed, this.products, this.productCounts, this.produced, ref this.time, ref this.extraTime, ref this.replicating, ref this.extraSpeed, ref this.speedOverride, ref this.extraPowerRatio, productRegister, consumeRegister);
	}

	/// <summary>
	/// Research mode: uploads hashes to techState while every matrix the tech needs is stocked.
	/// Sprayed matrices add to the hash rate (extraSpeed, in ten-thousandths of a percent). A tech
	/// that reaches its hash count levels up, or is unlocked at its last level.
	/// </summary>
	public uint InternalUpdateResearch(float power, float techSpeed, int[] consumeRegister, ref TechState techState, ref int techHashedThisFrame, ref long universeMatrixPointUpload, ref long hashRegister)
	{
		// Clearing replicating here drops the lab's power demand to the idle level.
		if (power < 0.1f || this.techId == 0 || this.matrixPoints == null || techState.unlocked)
		{
			this.replicating = false;
			return 0U;
		}
		long affordable = long.MaxValue;
		int incLevel = 10;
		for (int i = 0; i < 6; i++)
		{
			if (this.matrixPoints[i] <= 0)
			{
				continue;
			}
			// Whole hashes the stock can pay for: 10000 points at a cost of 3600 each allows 2.
			affordable = Math.Min(affordable, this.matrixServed[i] / this.matrixPoints[i]);
			// The lowest spray level among the used matrices applies, so one unsprayed stock makes
			// the level 0.
			incLevel = Math.Min(incLevel, (this.matrixServed[i] > 0) ? (this.matrixIncServed[i] / this.matrixServed[i]) : 0);
		}
		if (affordable <= 0L)
		{
			this.replicating = false;
			return 0U;
		}
		incLevel = Math.Max(incLevel, 0);
		this.replicating = true;
		this.extraSpeed = Cargo.incTable[incLevel] * 100;
		this.extraPowerRatio = Cargo.powerTable[incLevel];
		// Gains power times techSpeed times (1 + extraSpeed/100000), in ten-thousandths; at an
		// extraSpeed of 25000 one call adds 12500, giving one hash with 2500 left over.
		this.hashBytes += (int)(power * techSpeed * (1f + (float)this.extraSpeed * 1E-05f) * 10000f);
		long hashes = this.hashBytes / 10000;
		if (hashes <= 0L)
		{
			return 1U;
		}
		// The count is limited by the stock and by the hashes still needed; hashBytes only loses
		// what is actually uploaded, so the extra progress is kept.
		hashes = Math.Min(hashes, Math.Min(affordable, techState.hashNeeded - techState.hashUploaded));
		this.hashBytes -= (int)hashes * 10000;
		if (hashes <= 0L)
		{
			return 1U;
		}
		for (int i = 0; i < 6; i++)
		{
			if (this.matrixPoints[i] <= 0)
			{
				continue;
			}
			int before = this.matrixServed[i];
			int used = (int)(this.matrixPoints[i] * hashes);
			this.matrixServed[i] -= used;
			// Spray is removed at the same level it was counted at, and the result is never below
			// 0.
			this.matrixIncServed[i] = Math.Max(0, this.matrixIncServed[i] - used * incLevel);
			// Counts whole items used up by the 3600-point boundaries crossed: 7300 falling to
			// 3500 consumes 2 items.
			int itemsUsed = before / 3600 - this.matrixServed[i] / 3600;
			if (itemsUsed > 0)
			{
				// The lock guards the shared register against other updates at the same moment.
				lock (consumeRegister)
				{
					consumeRegister[matrixIds[i]] += itemsUsed;
				}
			}
		}
		techState.hashUploaded += hashes;
		techHashedThisFrame += (int)hashes;
		hashRegister += hashes;
		// Each hash adds the tech's uPointPerHash to the total.
		universeMatrixPointUpload += hashes * techState.uPointPerHash;
		if (techState.hashUploaded >= techState.hashNeeded)
		{
			TechProto tech = LDB.techs.Select(this.techId);
			// At the last level, or when the tech is missing, the tech is unlocked instead of
			// levelling up.
			if (techState.curLevel >= techState.maxLevel || tech == null)
			{
				techState.unlocked = true;
			}
			else
			{
				techState.curLevel++;
				techState.hashUploaded = 0L;
				techState.hashNeeded = tech.GetHashNeeded(techState.curLevel);
			}
		}
		return 1U;
	}

	/// <summary>
	/// Hands half of what this lab holds more than the lab above it on to that lab, in whole items.
	/// </summary>
	public void UpdateOutputToNext(LabComponent[] labPool)
	{
		// Taken by ref, so the transfers below change the pool entry itself.
		ref LabComponent next = ref labPool[this.nextLabId];
		// A freed or reused slot, or a lab in the other mode, gets nothing.
		if (next.id != this.nextLabId || next.researchMode != this.researchMode)
		{
			return;
		}
		if (this.researchMode)
		{
			if (next.techId != this.techId || this.matrixServed == null || next.matrixServed == null)
			{
				return;
			}
			for (int i = 0; i < 6; i++)
			{
				// Half the difference, rounded down to whole items: 36000 against 7200 moves 14400
				// points, and a difference of 10000 moves 3600.
				int move = (this.matrixServed[i] - next.matrixServed[i]) / 2 / 3600 * 3600;
				if (move > 0)
				{
					// The spray moves in the same share as the points; the long multiply keeps
					// large totals from overflowing.
					int incMove = (int)((long)this.matrixIncServed[i] * move / this.matrixServed[i]);
					this.matrixServed[i] -= move;
					this.matrixIncServed[i] -= incMove;
					next.matrixServed[i] += move;
					next.matrixIncServed[i] += incMove;
				}
			}
			return;
		}
		if (next.recipeId != this.recipeId || this.served == null)
		{
			return;
		}
		for (int i = 0; i < this.served.Length; i++)
		{
			// In produce mode the count is items: 5 against 0 moves 2.
			int move = (this.served[i] - next.served[i]) / 2;
			if (move > 0)
			{
				int incMove = this.incServed[i] * move / this.served[i];
				this.served[i] -= move;
				this.incServed[i] -= incMove;
				next.served[i] += move;
				next.incServed[i] += incMove;
			}
		}
	}

	public void Export(BinaryWriter w)
	{
		// Leading byte 0; Import reads it and discards it.
		w.Write((byte)0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.pcId);
		w.Write(this.nextLabId);
		w.Write(this.researchMode);
		w.Write(this.matrixMode);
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
		w.Write(this.techId);
		w.Write(this.hashBytes);
		AssemblerComponent.WriteArray(w, this.requires);
		AssemblerComponent.WriteArray(w, this.requireCounts);
		AssemblerComponent.WriteArray(w, this.served);
		AssemblerComponent.WriteArray(w, this.incServed);
		AssemblerComponent.WriteArray(w, this.products);
		AssemblerComponent.WriteArray(w, this.productCounts);
		AssemblerComponent.WriteArray(w, this.produced);
		AssemblerComponent.WriteArray(w, this.matrixServed);
		AssemblerComponent.WriteArray(w, this.matrixIncServed);
		AssemblerComponent.WriteArray(w, this.matrixPoints);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.pcId = r.ReadInt32();
		this.nextLabId = r.ReadInt32();
		this.researchMode = r.ReadBoolean();
		this.matrixMode = r.ReadBoolean();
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
		this.techId = r.ReadInt32();
		this.hashBytes = r.ReadInt32();
		this.requires = AssemblerComponent.ReadArray(r);
		this.requireCounts = AssemblerComponent.ReadArray(r);
		this.served = AssemblerComponent.ReadArray(r);
		this.incServed = AssemblerComponent.ReadArray(r);
		this.products = AssemblerComponent.ReadArray(r);
		this.productCounts = AssemblerComponent.ReadArray(r);
		this.produced = AssemblerComponent.ReadArray(r);
		this.matrixServed = AssemblerComponent.ReadArray(r);
		this.matrixIncServed = AssemblerComponent.ReadArray(r);
		this.matrixPoints = AssemblerComponent.ReadArray(r);
		// needs is not saved; the next UpdateNeeds call fills it again.
		this.needs = new int[6];
	}
}
