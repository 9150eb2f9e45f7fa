using System;
using System.IO;
using UnityEngine;

/// <summary>
/// A power generator. Wind, solar and geothermal ones turn their surroundings into power; fuel
/// ones burn items (fuelHeat per item, useFuelPerTick heat for a tick at full output); a gamma
/// receiver draws from the star's Dyson sphere and, with a product set, makes that product
/// instead of power. Each tick capacityCurrentTick is what it could give and generateCurrentTick
/// what it gave.
/// </summary>
public struct PowerGeneratorComponent
{
	public int id;

	public int entityId;

	public int networkId;

	public int subId;

	public bool photovoltaic;

	public bool wind;

	public bool gamma;

	public bool geothermal;

	public long genEnergyPerTick;

	public long useFuelPerTick;

	public int fuelMask;

	/// <summary>
	/// Heat left from the fuel item being burnt.
	/// </summary>
	public long fuelEnergy;

	public int curFuelId;

	public int fuelId;

	public int fuelCount;

	public int fuelInc;

	public int fuelIncLevel;

	public long fuelHeat;

	public bool productive;

	public int catalystId;

	/// <summary>
	/// 3600 points per catalyst item; one point is used every tenth tick while a receiver works.
	/// </summary>
	public int catalystPoint;

	public int catalystIncPoint;

	public int catalystIncLevel;

	public int productId;

	public float productCount;

	public double productHeat;

	public float warmup;

	public float warmupSpeed;

	public float ionEnhance;

	public float x;

	public float y;

	public float z;

	public float gthStrength;

	public float gthAffectStrength;

	public long capacityCurrentTick;

	public long generateCurrentTick;

	public float currentStrength;

	/// <summary>
	/// Sandbox switch: a fuel generator gives BOOST_SCALE times the power from the same fuel.
	/// </summary>
	public bool boost;

	public int baseRuinId;

	private const int BOOST_SCALE = 10;

	private const float kMaxProductCount = 20f;

	public void SetEmpty()
	{
		this = default(PowerGeneratorComponent);
	}

	public void SetBoost(bool _boost)
	{
		this.boost = _boost;
	}

	/// <summary>
	/// Loads a fuel stack; the heat and productiveness come from the item.
	/// </summary>
	public void SetNewFuel(int _itemId, int _count, int _inc)
	{
		this.fuelId = _itemId;
		this.fuelCount = _count;
		this.fuelInc = _inc;
		ItemProto proto = LDB.items.Select(_itemId);
		this.fuelHeat = (proto != null) ? proto.HeatValue : 0L;
		this.productive = proto != null && proto.Productive;
	}

	public void ClearFuel()
	{
		this.fuelId = 0;
		this.fuelCount = 0;
		this.fuelInc = 0;
	}

	/// <summary>
	/// Hands one stored fuel item out (to an inserter), with its share of spray points.
	/// </summary>
	public int PickFuelFrom(int filter, out int inc)
	{
		inc = 0;
		if (this.fuelId <= 0 || this.fuelCount <= 0 || (filter > 0 && filter != this.fuelId))
		{
			return 0;
		}
		int itemId = this.fuelId;
		inc = this.fuelInc / this.fuelCount;
		this.fuelCount--;
		this.fuelInc -= inc;
		if (this.fuelCount == 0)
		{
			this.fuelId = 0;
			this.fuelInc = 0;
		}
		return itemId;
	}

	public long EnergyCap_Wind(float windStrength)
	{
		this.currentStrength = windStrength;
		this.capacityCurrentTick = (long)(windStrength * (float)this.genEnergyPerTick);
		return this.capacityCurrentTick;
	}

	/// <summary>
	/// A panel gives power in proportion to how high the sun stands over it.
	/// </summary>
	public long EnergyCap_PV(float sunX, float sunY, float sunZ, float luminosity)
	{
		float height = this.x * sunX + this.y * sunY + this.z * sunZ;
		this.currentStrength = Mathf.Clamp01(height * 2f + 0.2f);
		this.capacityCurrentTick = (long)(this.currentStrength * luminosity * (float)this.genEnergyPerTick);
		return this.capacityCurrentTick;
	}

	public long EnergyCap_GTH()
	{
		this.currentStrength = this.gthStrength * this.gthAffectStrength * this.warmup;
		this.capacityCurrentTick = (long)(this.currentStrength * (float)this.genEnergyPerTick);
		return this.capacityCurrentTick;
	}

	public long EnergyCap_Fuel()
	{
		long full = this.genEnergyPerTick * (this.boost ? BOOST_SCALE : 1);
		if (this.fuelCount > 0)
		{
			this.capacityCurrentTick = full;
		}
		else if (this.fuelEnergy > 0L && this.useFuelPerTick > 0L)
		{
			long fromHeat = this.fuelEnergy * full / this.useFuelPerTick;
			this.capacityCurrentTick = (fromHeat < full) ? fromHeat : full;
		}
		else
		{
			this.capacityCurrentTick = 0L;
		}
		return this.capacityCurrentTick;
	}

	/// <summary>
	/// Burns the heat for the given energy, taking new fuel items as needed; a productive fuel with
	/// spray points gives more heat per item.
	/// </summary>
	public void GenEnergyByFuel(long energy, int[] consumeRegister)
	{
		long full = this.genEnergyPerTick * (this.boost ? BOOST_SCALE : 1);
		long need = (full > 0L) ? (energy * this.useFuelPerTick / full) : 0L;
		while (this.fuelEnergy < need && this.fuelCount > 0)
		{
			int incLevel = this.fuelInc / this.fuelCount;
			incLevel = (incLevel > 10) ? 10 : incLevel;
			this.fuelIncLevel = incLevel;
			this.fuelCount--;
			this.fuelInc -= incLevel;
			double gain = this.productive ? (1.0 + Cargo.incTableMilli[incLevel]) : 1.0;
			this.fuelEnergy += (long)(this.fuelHeat * gain);
			this.curFuelId = this.fuelId;
			lock (consumeRegister)
			{
				consumeRegister[this.fuelId]++;
			}
			if (this.fuelCount == 0)
			{
				this.fuelId = 0;
				this.fuelInc = 0;
			}
		}
		this.fuelEnergy -= (this.fuelEnergy < need) ? this.fuelEnergy : need;
		if (this.fuelEnergy == 0L && this.fuelCount == 0)
		{
			this.curFuelId = 0;
		}
	}

	/// <summary>
	/// How much of the sphere's power reaches the grid.
	/// </summary>
	public float EtaCurrent_Gamma(float dysonGain)
	{
		return dysonGain * (0.5f + 0.5f * this.ionEnhance);
	}

	/// <summary>
	/// Power at full draw: doubled by a lens, more with the lens's spray points, scaled by warmup.
	/// </summary>
	public long MaxOutputCurrent_Gamma()
	{
		float lens = (this.catalystPoint > 0) ? (2f * (1f + (float)Cargo.accTableMilli[this.catalystIncLevel])) : 1f;
		return (long)((float)this.genEnergyPerTick * lens * (0.2f + 0.8f * this.warmup));
	}

	public long RequiresCurrent_Gamma(float dysonGain)
	{
		float eta = this.EtaCurrent_Gamma(dysonGain);
		return (eta > 0f) ? (long)((float)this.MaxOutputCurrent_Gamma() * this.currentStrength / eta) : 0L;
	}

	/// <summary>
	/// A receiver sees the sphere unless the planet stands between them; the more of the sphere
	/// shows over the horizon (radiusRatio), the further round it still sees.
	/// </summary>
	public long EnergyCap_Gamma_Req(float sunX, float sunY, float sunZ, float radiusRatio, float transmitRate)
	{
		float facing = this.x * sunX + this.y * sunY + this.z * sunZ;
		this.currentStrength = Mathf.Clamp01((facing + radiusRatio) * 4f);
		return this.RequiresCurrent_Gamma(transmitRate);
	}

	/// <summary>
	/// The sphere serves energyRespCoef of what was asked. In product mode the power goes into the
	/// product, not the grid.
	/// </summary>
	public long EnergyCap_Gamma(float energyRespCoef)
	{
		this.capacityCurrentTick = (long)((float)this.MaxOutputCurrent_Gamma() * this.currentStrength * energyRespCoef);
		return (this.productId > 0) ? 0L : this.capacityCurrentTick;
	}

	/// <summary>
	/// Warms the receiver up while it draws power and cools it down otherwise, uses lens points
	/// every tenth tick (only with the ion layer known), and in product mode turns the power into
	/// product until kMaxProductCount pile up.
	/// </summary>
	public void GameTick_Gamma(bool useIonLayer, bool everyTenTicks, bool gammaTick, PlanetFactory factory, int[] productRegister, int[] consumeRegister)
	{
		float speed = (this.warmupSpeed > 0f) ? this.warmupSpeed : (1f / 360f);
		this.warmup = Mathf.Clamp01(this.warmup + ((this.capacityCurrentTick > 0L) ? speed : (-speed)));
		if (useIonLayer && everyTenTicks && this.catalystPoint > 0 && this.capacityCurrentTick > 0L)
		{
			int incLevel = this.catalystIncPoint / this.catalystPoint;
			this.catalystIncLevel = (incLevel > 10) ? 10 : incLevel;
			this.catalystPoint--;
			this.catalystIncPoint -= this.catalystIncLevel;
			if (this.catalystIncPoint < 0)
			{
				this.catalystIncPoint = 0;
			}
			if (this.catalystPoint % 3600 == 0)
			{
				lock (consumeRegister)
				{
					consumeRegister[this.catalystId]++;
				}
			}
		}
		if (this.catalystPoint <= 0)
		{
			this.catalystIncLevel = 0;
		}
		if (this.productId > 0 && this.productHeat > 0.0 && this.productCount < kMaxProductCount)
		{
			int before = (int)this.productCount;
			this.productCount += (float)(this.capacityCurrentTick / this.productHeat);
			if (this.productCount > kMaxProductCount)
			{
				this.productCount = kMaxProductCount;
			}
			int made = (int)this.productCount - before;
			if (made > 0)
			{
				lock (productRegister)
				{
					productRegister[this.productId] += made;
				}
			}
		}
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.networkId);
		w.Write(this.subId);
		w.Write(this.photovoltaic);
		w.Write(this.wind);
		w.Write(this.gamma);
		w.Write(this.geothermal);
		w.Write(this.genEnergyPerTick);
		w.Write(this.useFuelPerTick);
		w.Write(this.fuelMask);
		w.Write(this.fuelEnergy);
		w.Write(this.curFuelId);
		w.Write(this.fuelId);
		w.Write(this.fuelCount);
		w.Write(this.fuelInc);
		w.Write(this.fuelIncLevel);
		w.Write(this.fuelHeat);
		w.Write(this.productive);
		w.Write(this.catalystId);
		w.Write(this.catalystPoint);
		w.Write(this.catalystIncPoint);
		w.Write(this.catalystIncLevel);
		w.Write(this.productId);
		w.Write(this.productCount);
		w.Write(this.productHeat);
		w.Write(this.warmup);
		w.Write(this.warmupSpeed);
		w.Write(this.ionEnhance);
		w.Write(this.x);
		w.Write(this.y);
		w.Write(this.z);
		w.Write(this.gthStrength);
		w.Write(this.gthAffectStrength);
		w.Write(this.capacityCurrentTick);
		w.Write(this.currentStrength);
		w.Write(this.boost);
		w.Write(this.baseRuinId);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.networkId = r.ReadInt32();
		this.subId = r.ReadInt32();
		this.photovoltaic = r.ReadBoolean();
		this.wind = r.ReadBoolean();
		this.gamma = r.ReadBoolean();
		this.geothermal = r.ReadBoolean();
		this.genEnergyPerTick = r.ReadInt64();
		this.useFuelPerTick = r.ReadInt64();
		this.fuelMask = r.ReadInt32();
		this.fuelEnergy = r.ReadInt64();
		this.curFuelId = r.ReadInt32();
		this.fuelId = r.ReadInt32();
		this.fuelCount = r.ReadInt32();
		this.fuelInc = r.ReadInt32();
		this.fuelIncLevel = r.ReadInt32();
		this.fuelHeat = r.ReadInt64();
		this.productive = r.ReadBoolean();
		this.catalystId = r.ReadInt32();
		this.catalystPoint = r.ReadInt32();
		this.catalystIncPoint = r.ReadInt32();
		this.catalystIncLevel = r.ReadInt32();
		this.productId = r.ReadInt32();
		this.productCount = r.ReadSingle();
		this.productHeat = r.ReadDouble();
		this.warmup = r.ReadSingle();
		this.warmupSpeed = r.ReadSingle();
		this.ionEnhance = r.ReadSingle();
		this.x = r.ReadSingle();
		this.y = r.ReadSingle();
		this.z = r.ReadSingle();
		this.gthStrength = r.ReadSingle();
		this.gthAffectStrength = r.ReadSingle();
		this.capacityCurrentTick = r.ReadInt64();
		this.currentStrength = r.ReadSingle();
		this.boost = r.ReadBoolean();
		this.baseRuinId = r.ReadInt32();
	}
}
