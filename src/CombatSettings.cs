/*
 * Holds the Dark Fog settings of a combat game and derives from them a level band, a passive flag
 * and one difficulty score. Equality compares all nine fields exactly. Export and Import use the
 * same layout: one discarded version byte, then the nine floats in declaration order, so the two
 * methods must change together.
 */
using System;
using System.IO;

/// <summary>
/// The dark fog settings of a combat-mode game. aggressiveness runs -1 (dummy), 0 (passive),
/// 0.5, 1 (normal), 2 and 3 (rampage); the factors default to 1.
/// </summary>
[Serializable]
public struct CombatSettings
{
	public float aggressiveness;

	public float initialLevel;

	public float initialGrowth;

	public float initialColonize;

	public float maxDensity;

	public float growthSpeedFactor;

	public float powerThreatFactor;

	public float battleThreatFactor;

	public float battleExpFactor;

	public void SetDefault()
	{
		this.aggressiveness = 1f;
		this.initialLevel = 0f;
		this.initialGrowth = 1f;
		this.initialColonize = 1f;
		this.maxDensity = 1f;
		this.growthSpeedFactor = 1f;
		this.powerThreatFactor = 1f;
		this.battleThreatFactor = 1f;
		this.battleExpFactor = 1f;
	}

	/// <summary>
	/// The level band of aggressiveness; each band starts just above the preset below it.
	/// </summary>
	public EAggressiveLevel aggressiveLevel
	{
		get
		{
			// Each threshold sits 0.01 above a preset, so a stored preset lands in its own band
			// even with float error: 0.5 gives Torpid, 2.0 gives Sharp and 3.0 gives Rampage.
			if (this.aggressiveness < -0.99f)
			{
				return EAggressiveLevel.Dummy;
			}
			if (this.aggressiveness < 0.01f)
			{
				return EAggressiveLevel.Passive;
			}
			if (this.aggressiveness < 0.51f)
			{
				return EAggressiveLevel.Torpid;
			}
			if (this.aggressiveness < 1.01f)
			{
				return EAggressiveLevel.Normal;
			}
			if (this.aggressiveness < 2.01f)
			{
				return EAggressiveLevel.Sharp;
			}
			return EAggressiveLevel.Rampage;
		}
	}

	/// <summary>
	/// Dummy and passive dark fog do not attack first.
	/// </summary>
	public bool isEnemyPassive
	{
		get
		{
			return this.aggressiveness < 0.01f;
		}
	}

	/// <summary>
	/// One number for how hard these settings make the game: 1 with every setting at its
	/// default, 0 for dummy dark fog, at most 10; rounded to three decimals.
	/// </summary>
	public float difficulty
	{
		get
		{
			// This uses the same -0.99 cutoff as the Dummy band, so dummy settings score 0
			// whatever the other factors are.
			if (this.aggressiveness < -0.99f)
			{
				return 0f;
			}
			// Each term is 1 at its default and scales the product; for example, aggressiveness 3
			// gives aggr = 0.5 + 1.5 = 2, and initialLevel 10 gives level = 2.
			double aggr = 0.5 + (double)this.aggressiveness * 0.5;
			double level = 1.0 + (double)this.initialLevel * 0.1;
			double growth = 0.5 + (double)this.initialGrowth * 0.5;
			double colonize = 0.5 + (double)this.initialColonize * 0.5;
			double density = (double)this.maxDensity;
			double speed = Math.Sqrt((double)this.growthSpeedFactor);
			// This takes the fourth root of the two threat factors' product, so setting both to 2
			// gives 4^0.25 ≈ 1.414.
			double threat = Math.Pow((double)this.powerThreatFactor * (double)this.battleThreatFactor, 0.25);
			double exp = Math.Pow((double)this.battleExpFactor, 0.25);
			double d = aggr * level * growth * colonize * density * speed * threat * exp;
			if (d > 10.0)
			{
				d = 10.0;
			}
			// Adding 0.5 before the int cast rounds a positive d to three decimals: 1.23456
			// becomes 1235.06, truncates to 1235 and ends as 1.235.
			return (float)((int)(d * 1000.0 + 0.5)) / 1000f;
		}
	}

	public static bool operator ==(CombatSettings lhs, CombatSettings rhs)
	{
		return lhs.aggressiveness == rhs.aggressiveness && lhs.initialLevel == rhs.initialLevel && lhs.initialGrowth == rhs.initialGrowth && lhs.initialColonize == rhs.initialColonize && lhs.maxDensity == rhs.maxDensity && lhs.growthSpeedFactor == rhs.growthSpeedFactor && lhs.powerThreatFactor == rhs.powerThreatFactor && lhs.battleThreatFactor == rhs.battleThreatFactor && lhs.battleExpFactor == rhs.battleExpFactor;
	}

	public static bool operator !=(CombatSettings lhs, CombatSettings rhs)
	{
		return !(lhs == rhs);
	}

	public override bool Equals(object obj)
	{
		return obj is CombatSettings && this == (CombatSettings)obj;
	}

	public override int GetHashCode()
	{
		// Difficulty is computed only from the fields, so settings that compare equal always get
		// the same hash.
		return this.aggressiveness.GetHashCode() ^ this.difficulty.GetHashCode();
	}

	public void Export(BinaryWriter w)
	{
		// Import reads this leading byte and discards it.
		w.Write((byte)0);
		w.Write(this.aggressiveness);
		w.Write(this.initialLevel);
		w.Write(this.initialGrowth);
		w.Write(this.initialColonize);
		w.Write(this.maxDensity);
		w.Write(this.growthSpeedFactor);
		w.Write(this.powerThreatFactor);
		w.Write(this.battleThreatFactor);
		w.Write(this.battleExpFactor);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.aggressiveness = r.ReadSingle();
		this.initialLevel = r.ReadSingle();
		this.initialGrowth = r.ReadSingle();
		this.initialColonize = r.ReadSingle();
		this.maxDensity = r.ReadSingle();
		this.growthSpeedFactor = r.ReadSingle();
		this.powerThreatFactor = r.ReadSingle();
		this.battleThreatFactor = r.ReadSingle();
		this.battleExpFactor = r.ReadSingle();
	}
}
