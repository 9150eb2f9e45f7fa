using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// An item: its table data, and what Preload and the Init* steps derive from the item, recipe and
/// tech tables (the recipes that make it, its unlocking tech, lookup tables by id).
/// </summary>
[Serializable]
public class ItemProto : Proto
{
	public EItemType Type;

	public int SubID;

	public string IconPath;

	public string Description;

	public int GridIndex;

	public int StackSize;

	public int Grade;

	public int[] Upgrades;

	public bool IsFluid;

	public bool IsEntity;

	public bool CanBuild;

	public bool BuildInGas;

	public int BuildIndex;

	public int BuildMode;

	public int ModelIndex;

	public int ModelCount;

	public int HpMax;

	public int Ability;

	public long HeatValue;

	public long Potential;

	public float ReactorInc;

	public int FuelType;

	public EAmmoType AmmoType;

	/// <summary>
	/// Above 0 for a bomb the mecha throws.
	/// </summary>
	public int BombType;

	/// <summary>
	/// The craft an item becomes: 0 none, 1 ground fighter, 2 small space fighter, 3 large space
	/// fighter, 4 another craft.
	/// </summary>
	public int CraftType;

	public bool DynamicCraft;

	/// <summary>
	/// Above 0 for a material the mecha editor builds with.
	/// </summary>
	public int MechaMaterialID;

	public int UnlockKey;

	public int PreTechOverride;

	public bool Productive;

	public int EnemyDropLevel;

	public Vector2 EnemyDropRange;

	public int EnemyDropCount;

	/// <summary>
	/// Bits of the planet themes (1 &lt;&lt; EigenBit, and bit 24 for space) this item drops on.
	/// </summary>
	public int EnemyDropMask;

	public float EnemyDropMaskRatio;

	public int[] DescFields;

	public const int stationCollectorId = 2105;

	public static ItemProto[] itemProtoById;

	public static int[][] fuelNeeds;

	public static int[][] turretNeeds;

	public static int[] fluids;

	public static int[] turrets;

	public static int[] itemIds;

	public static int[] itemIndices;

	public static int[] mechaMaterials;

	public static int[] enemyDropMaskTable;

	public static float[] enemyDropMaskRatioTable;

	public static int[] kFighterIds = new int[0];

	public static int[] kFighterGroundIds = new int[0];

	public static int[] kFighterSpaceSmallIds = new int[0];

	public static int[] kFighterSpaceLargeIds = new int[0];

	[NonSerialized]
	public int index;

	[NonSerialized]
	public PrefabDesc prefabDesc;

	[NonSerialized]
	public List<RecipeProto> recipes = new List<RecipeProto>();

	[NonSerialized]
	public List<RecipeProto> makes = new List<RecipeProto>();

	[NonSerialized]
	public RecipeProto maincraft;

	[NonSerialized]
	public RecipeProto handcraft;

	[NonSerialized]
	public string produceFrom;

	private Sprite _iconSprite;

	private Sprite _propertyIconSprite;

	private Sprite _propertyIconSpriteSmall;

	public string description { get; set; }

	public string typeString { get; set; }

	public string propertyName { get; set; }

	public Sprite iconSprite
	{
		get
		{
			return this._iconSprite;
		}
	}

	public Sprite propertyIconSprite
	{
		get
		{
			return this._propertyIconSprite;
		}
	}

	public Sprite propertyIconSpriteSmall
	{
		get
		{
			return this._propertyIconSpriteSmall;
		}
	}

	/// <summary>
	/// The tech that unlocks this item: the override, else the one that unlocks its main recipe.
	/// </summary>
	public TechProto preTech
	{
		get
		{
			if (this.PreTechOverride > 0)
			{
				return LDB.techs.Select(this.PreTechOverride);
			}
			return (this.maincraft != null) ? this.maincraft.preTech : null;
		}
	}

	/// <summary>
	/// No tech unlocks the item in this version.
	/// </summary>
	public bool missingTech
	{
		get
		{
			return this.preTech == null;
		}
	}

	public bool canUpgrade
	{
		get
		{
			return this.Grade > 0 && this.Upgrades != null && this.Upgrades.Length > 1;
		}
	}

	public bool isAmmo
	{
		get
		{
			return this.AmmoType != EAmmoType.None;
		}
	}

	public bool isBomb
	{
		get
		{
			return this.BombType > 0;
		}
	}

	public bool isCraft
	{
		get
		{
			return this.CraftType > 0;
		}
	}

	public bool isDynamicCraft
	{
		get
		{
			return this.DynamicCraft;
		}
	}

	public bool isGroundFighter
	{
		get
		{
			return this.CraftType == 1;
		}
	}

	public bool isSmallSpaceFighter
	{
		get
		{
			return this.CraftType == 2;
		}
	}

	public bool isLargeSpaceFighter
	{
		get
		{
			return this.CraftType == 3;
		}
	}

	public bool isSpaceCraft
	{
		get
		{
			return this.CraftType == 2 || this.CraftType == 3;
		}
	}

	public bool isFighter
	{
		get
		{
			return this.CraftType >= 1 && this.CraftType <= 3;
		}
	}

	public static bool isFluid(int itemId)
	{
		ItemProto proto = (ItemProto.itemProtoById != null && itemId > 0 && itemId < ItemProto.itemProtoById.Length) ? ItemProto.itemProtoById[itemId] : LDB.items.Select(itemId);
		return proto != null && proto.IsFluid;
	}

	/// <summary>
	/// Translates the texts, loads the icons and links the model; index is the item's place in the
	/// table.
	/// </summary>
	public void Preload(int _index)
	{
		this.index = _index;
		this.name = this.Name.Translate();
		this.description = this.Description.Translate();
		this.typeString = this.Type.ToString().Translate();
		this.propertyName = this.name;
		if (!string.IsNullOrEmpty(this.IconPath))
		{
			this._iconSprite = Resources.Load<Sprite>(this.IconPath);
			this._propertyIconSprite = this._iconSprite;
			this._propertyIconSpriteSmall = this._iconSprite;
		}
		ModelProto modelProto = (this.ModelIndex > 0) ? LDB.models.Select(this.ModelIndex) : null;
		this.prefabDesc = (modelProto != null) ? modelProto.prefabDesc : PrefabDesc.none;
		// The model carries the item's sub id, which a new generator, accumulator or exchanger copies
		// (a loaded one takes it from the item).
		if (modelProto != null)
		{
			this.prefabDesc.subId = this.SubID;
		}
		this.recipes = new List<RecipeProto>();
		this.makes = new List<RecipeProto>();
		this.maincraft = null;
		this.handcraft = null;
		this.produceFrom = null;
		if (ItemProto.itemProtoById != null && this.ID > 0 && this.ID < ItemProto.itemProtoById.Length)
		{
			ItemProto.itemProtoById[this.ID] = this;
		}
	}

	/// <summary>
	/// The item of the given grade in this item's family, or this item when there is none.
	/// </summary>
	public ItemProto GetGradeItem(int grade)
	{
		if (this.Upgrades == null || grade < 1 || grade > this.Upgrades.Length)
		{
			return this;
		}
		ItemProto proto = LDB.items.Select(this.Upgrades[grade - 1]);
		return (proto != null) ? proto : this;
	}

	/// <summary>
	/// Steps upgrade grades up (positive) or down (negative) the family, skipping grades not
	/// unlocked yet; stays on this item when no unlocked grade lies that way.
	/// </summary>
	public ItemProto GetUpgradeItem(GameHistoryData history, int upgrade)
	{
		if (!this.canUpgrade || upgrade == 0)
		{
			return this;
		}
		int step = (upgrade > 0) ? 1 : -1;
		for (int grade = this.Grade + step; grade >= 1 && grade <= this.Upgrades.Length; grade += step)
		{
			ItemProto proto = LDB.items.Select(this.Upgrades[grade - 1]);
			if (proto != null && (history == null || history.ItemUnlocked(proto.ID)))
			{
				return proto;
			}
		}
		return this;
	}

	/// <summary>
	/// The same item, or another grade of its upgrade family.
	/// </summary>
	public bool IsSimilar(ItemProto other)
	{
		if (other == null)
		{
			return false;
		}
		if (other == this)
		{
			return true;
		}
		return this.Grade > 0 && other.Grade > 0 && this.Upgrades != null && Array.IndexOf<int>(this.Upgrades, other.ID) >= 0;
	}

	/// <summary>
	/// The label of the i-th DescFields entry: 1 fuel energy, 2 durability, 3 stack size,
	/// 4 proliferator ability, 5 potential.
	/// </summary>
	public string GetPropName(int i)
	{
		switch (this.DescFields[i])
		{
		case 1:
			return "燃料值".Translate();
		case 2:
			return "耐久度".Translate();
		case 3:
			return "堆叠数量".Translate();
		case 4:
			return "增产效果".Translate();
		case 5:
			return "潜力".Translate();
		default:
			return "";
		}
	}

	/// <summary>
	/// The value of the i-th DescFields entry; sb is scratch space for number formatting and incLv
	/// the proliferation level shown.
	/// </summary>
	public string GetPropValue(int i, StringBuilder sb, int incLv)
	{
		switch (this.DescFields[i])
		{
		case 1:
		{
			long heat = this.HeatValue;
			if (incLv > 0 && incLv < Cargo.incTableMilli.Length)
			{
				heat = (long)((double)heat * (1.0 + Cargo.incTableMilli[incLv]));
			}
			StringBuilderUtility.WriteKMG(sb, 8, heat, false);
			return sb.ToString().Trim() + "J";
		}
		case 2:
			return this.HpMax.ToString();
		case 3:
			return this.StackSize.ToString();
		case 4:
			return this.Ability.ToString();
		case 5:
			StringBuilderUtility.WriteKMG(sb, 8, this.Potential, false);
			return sb.ToString().Trim() + "J";
		default:
			return "";
		}
	}

	/// <summary>
	/// fuelNeeds[mask] lists the items a generator with that fuel mask burns.
	/// </summary>
	public static void InitFuelNeeds()
	{
		ItemProto[] dataArray = LDB.items.dataArray;
		ItemProto.fuelNeeds = new int[64][];
		for (int mask = 0; mask < 64; mask++)
		{
			List<int> list = new List<int>();
			for (int i = 0; i < dataArray.Length; i++)
			{
				if (mask > 0 && (dataArray[i].FuelType & mask) != 0 && dataArray[i].HeatValue > 0L)
				{
					list.Add(dataArray[i].ID);
				}
			}
			ItemProto.fuelNeeds[mask] = list.ToArray();
		}
	}

	/// <summary>
	/// turretNeeds[ammo type] lists the ammunition of that type.
	/// </summary>
	public static void InitTurretNeeds()
	{
		ItemProto[] dataArray = LDB.items.dataArray;
		ItemProto.turretNeeds = new int[16][];
		for (int type = 0; type < 16; type++)
		{
			List<int> list = new List<int>();
			for (int i = 0; i < dataArray.Length; i++)
			{
				if (type > 0 && (int)dataArray[i].AmmoType == type)
				{
					list.Add(dataArray[i].ID);
				}
			}
			ItemProto.turretNeeds[type] = list.ToArray();
		}
	}

	public static void InitFluids()
	{
		List<int> list = new List<int>();
		ItemProto[] dataArray = LDB.items.dataArray;
		for (int i = 0; i < dataArray.Length; i++)
		{
			if (dataArray[i].IsFluid)
			{
				list.Add(dataArray[i].ID);
			}
		}
		ItemProto.fluids = list.ToArray();
	}

	public static void InitTurrets()
	{
		List<int> list = new List<int>();
		ItemProto[] dataArray = LDB.items.dataArray;
		for (int i = 0; i < dataArray.Length; i++)
		{
			if (dataArray[i].prefabDesc != null && dataArray[i].prefabDesc.isTurret)
			{
				list.Add(dataArray[i].ID);
			}
		}
		ItemProto.turrets = list.ToArray();
	}

	public static void InitEnemyDropTables()
	{
		ItemProto.enemyDropMaskTable = new int[12000];
		ItemProto.enemyDropMaskRatioTable = new float[12000];
		ItemProto[] dataArray = LDB.items.dataArray;
		for (int i = 0; i < dataArray.Length; i++)
		{
			ItemProto.enemyDropMaskTable[dataArray[i].ID] = dataArray[i].EnemyDropMask;
			ItemProto.enemyDropMaskRatioTable[dataArray[i].ID] = dataArray[i].EnemyDropMaskRatio;
		}
	}

	public static void InitItemIds()
	{
		ItemProto[] dataArray = LDB.items.dataArray;
		ItemProto.itemIds = new int[dataArray.Length];
		for (int i = 0; i < dataArray.Length; i++)
		{
			ItemProto.itemIds[i] = dataArray[i].ID;
		}
	}

	/// <summary>
	/// itemIndices[id] is the item's place in the table plus one (0 for no item), for sorting in
	/// table order.
	/// </summary>
	public static void InitItemIndices()
	{
		ItemProto.itemIndices = new int[12000];
		ItemProto[] dataArray = LDB.items.dataArray;
		for (int i = 0; i < dataArray.Length; i++)
		{
			ItemProto.itemIndices[dataArray[i].ID] = i + 1;
		}
	}

	public static void InitMechaMaterials()
	{
		List<ItemProto> list = new List<ItemProto>();
		ItemProto[] dataArray = LDB.items.dataArray;
		for (int i = 0; i < dataArray.Length; i++)
		{
			if (dataArray[i].MechaMaterialID > 0)
			{
				list.Add(dataArray[i]);
			}
		}
		list.Sort((ItemProto a, ItemProto b) => a.MechaMaterialID.CompareTo(b.MechaMaterialID));
		ItemProto.mechaMaterials = list.ConvertAll<int>((ItemProto p) => p.ID).ToArray();
	}

	public static void InitFighterIndices()
	{
		List<int> all = new List<int>();
		List<int> ground = new List<int>();
		List<int> small = new List<int>();
		List<int> large = new List<int>();
		ItemProto[] dataArray = LDB.items.dataArray;
		for (int i = 0; i < dataArray.Length; i++)
		{
			ItemProto proto = dataArray[i];
			if (proto.isGroundFighter)
			{
				ground.Add(proto.ID);
			}
			else if (proto.isSmallSpaceFighter)
			{
				small.Add(proto.ID);
			}
			else if (proto.isLargeSpaceFighter)
			{
				large.Add(proto.ID);
			}
			if (proto.isFighter)
			{
				all.Add(proto.ID);
			}
		}
		ItemProto.kFighterIds = all.ToArray();
		ItemProto.kFighterGroundIds = ground.ToArray();
		ItemProto.kFighterSpaceSmallIds = small.ToArray();
		ItemProto.kFighterSpaceLargeIds = large.ToArray();
	}
}
