using System;
using System.IO;

/// <summary>
/// The settings a new game is made from: galaxy seed, star count, resource multiplier, modes and
/// the dark fog settings. It is written into every save.
/// </summary>
public class GameDesc
{
	public GameDesc()
	{
		this.creationTime = DateTime.UtcNow;
		this.creationVersion = GameConfig.gameVersion;
		this.combatSettings.SetDefault();
	}

	public DateTime creationTime;

	public Version creationVersion;

	public int galaxySeed;

	public int starCount = 64;

	public int playerProto = 1;

	public float resourceMultiplier = 1f;

	public bool achievementEnable = true;

	public bool isPeaceMode = true;

	public bool isSandboxMode;

	public CombatSettings combatSettings;

	public bool isCombatMode
	{
		get
		{
			return !this.isPeaceMode;
		}
	}

	/// <summary>
	/// A multiplier of 100 means the veins never run out.
	/// </summary>
	public bool isInfiniteResource
	{
		get
		{
			return this.resourceMultiplier >= 99.5f;
		}
	}

	public bool isRareResource
	{
		get
		{
			return this.resourceMultiplier <= 0.15f;
		}
	}

	/// <summary>
	/// Oil seeps scale more gently than the other veins; they never drop below half.
	/// </summary>
	public float oilAmountMultiplier
	{
		get
		{
			if (this.isInfiniteResource)
			{
				return 1f;
			}
			return (this.resourceMultiplier <= 0.5f) ? 0.5f : ((this.resourceMultiplier >= 1f) ? 1f : this.resourceMultiplier);
		}
	}

	/// <summary>
	/// Dark fog drops grow with the experience and threat settings.
	/// </summary>
	public float enemyDropMultiplier
	{
		get
		{
			if (!this.isCombatMode)
			{
				return 0f;
			}
			return (float)Math.Sqrt((double)this.combatSettings.battleExpFactor * (double)Math.Max(this.combatSettings.battleThreatFactor, this.combatSettings.powerThreatFactor));
		}
	}

	/// <summary>
	/// The metadata reward rate: scarcer resources and harder dark fog raise it, sandbox games
	/// earn nothing.
	/// </summary>
	public float propertyMultiplier
	{
		get
		{
			if (this.isSandboxMode)
			{
				return 0f;
			}
			float difficulty = this.isCombatMode ? this.combatSettings.difficulty : 0f;
			float rm = this.resourceMultiplier;
			float num;
			if (rm <= 0.15f)
			{
				num = 4f;
			}
			else if (rm <= 0.65f)
			{
				num = 2f;
			}
			else if (rm <= 0.9f)
			{
				num = 1.5f;
			}
			else if (rm <= 1.25f)
			{
				num = 1f;
			}
			else if (rm <= 1.75f)
			{
				num = 0.9f;
			}
			else if (rm <= 2.5f)
			{
				num = 0.8f;
			}
			else if (rm <= 4f)
			{
				num = 0.7f;
			}
			else if (rm <= 6.5f)
			{
				num = 0.6f;
			}
			else if (rm <= 8.5f)
			{
				num = 0.5f;
			}
			else
			{
				num = 0.4f;
			}
			num += difficulty * (num * 0.5f + 0.5f);
			if (difficulty >= 9.999f)
			{
				num += 1f;
			}
			return (float)((int)(num * 100f + 0.5)) / 100f;
		}
	}

	/// <summary>
	/// Difficulty in tenths, two digits (0 to 99).
	/// </summary>
	public int combatModeDifficultyNumber
	{
		get
		{
			int num = (int)(this.combatSettings.difficulty * 10f + 0.5f);
			return (num > 99) ? 99 : ((num < 0) ? 0 : num);
		}
	}

	private int resourceMultiplierNumber
	{
		get
		{
			int num = (int)(this.resourceMultiplier * 10f + 0.5f);
			return (num > 99) ? 99 : ((num < 1) ? 1 : num);
		}
	}

	/// <summary>
	/// The cluster key: seed, star count, resource multiplier in tenths (99 = infinite), mode and
	/// difficulty, as decimal digit fields SSSSSSSS CCC RR M DD.
	/// </summary>
	public long seedKey64
	{
		get
		{
			int mode = this.isCombatMode ? 1 : 0;
			return (long)this.galaxySeed * 100000000L + (long)this.starCount * 100000L + (long)this.resourceMultiplierNumber * 1000L + (long)mode * 100L + (long)((mode != 0) ? this.combatModeDifficultyNumber : 0);
		}
	}

	public static bool IsCombatModeSeedKey(long seedKey)
	{
		return seedKey / 100L % 10L != 0L;
	}

	public string clusterString
	{
		get
		{
			string res = this.isInfiniteResource ? "INF" : this.resourceMultiplierNumber.ToString("D2");
			string text = this.galaxySeed.ToString("D8") + "-Q" + this.starCount.ToString() + "-" + res;
			if (this.isCombatMode)
			{
				text = text + "-C" + this.combatModeDifficultyNumber.ToString("D2");
			}
			return text;
		}
	}

	public string clusterStringLong
	{
		get
		{
			string res = this.isInfiniteResource ? "∞" : (this.resourceMultiplier.ToString("0.0") + "x");
			return this.clusterString + "  " + this.starCount.ToString() + " ★  " + res;
		}
	}

	public void CopyTo(GameDesc other)
	{
		other.creationTime = this.creationTime;
		other.creationVersion = this.creationVersion;
		other.galaxySeed = this.galaxySeed;
		other.starCount = this.starCount;
		other.playerProto = this.playerProto;
		other.resourceMultiplier = this.resourceMultiplier;
		other.achievementEnable = this.achievementEnable;
		other.isPeaceMode = this.isPeaceMode;
		other.isSandboxMode = this.isSandboxMode;
		other.combatSettings = this.combatSettings;
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.creationTime.Ticks);
		w.Write(this.creationVersion.Major);
		w.Write(this.creationVersion.Minor);
		w.Write(this.creationVersion.Release);
		w.Write(this.creationVersion.Build);
		w.Write(this.galaxySeed);
		w.Write(this.starCount);
		w.Write(this.playerProto);
		w.Write(this.resourceMultiplier);
		w.Write(this.achievementEnable);
		w.Write(this.isPeaceMode);
		w.Write(this.isSandboxMode);
		this.combatSettings.Export(w);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.creationTime = new DateTime(r.ReadInt64(), DateTimeKind.Utc);
		this.creationVersion.Major = r.ReadInt32();
		this.creationVersion.Minor = r.ReadInt32();
		this.creationVersion.Release = r.ReadInt32();
		this.creationVersion.Build = r.ReadInt32();
		this.galaxySeed = r.ReadInt32();
		this.starCount = r.ReadInt32();
		this.playerProto = r.ReadInt32();
		this.resourceMultiplier = r.ReadSingle();
		this.achievementEnable = r.ReadBoolean();
		this.isPeaceMode = r.ReadBoolean();
		this.isSandboxMode = r.ReadBoolean();
		this.combatSettings.Import(r);
	}
}
