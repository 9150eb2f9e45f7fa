using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A recipe: the items and counts it takes, the items and counts it makes, the time it takes
/// (in ticks) and the kind of facility it is made in.
/// </summary>
[Serializable]
public class RecipeProto : Proto
{
	public ERecipeType Type;

	public bool Handcraft;

	public bool Explicit;

	public int TimeSpend;

	public int[] Items;

	public int[] ItemCounts;

	public int[] Results;

	public int[] ResultCounts;

	public int GridIndex;

	public string IconPath;

	public string Description;

	/// <summary>
	/// The fractionation recipes, and the fluids they take.
	/// </summary>
	public static RecipeProto[] fractionatorRecipes = new RecipeProto[0];

	public static int[] fractionatorNeeds = new int[0];

	[NonSerialized]
	public TechProto preTech;

	private Sprite _iconSprite;

	public string description { get; set; }

	public string madeFromString { get; set; }

	/// <summary>
	/// The recipe has an icon of its own rather than its first product's.
	/// </summary>
	public bool hasIcon { get; private set; }

	public Sprite iconSprite
	{
		get
		{
			if (this._iconSprite == null && this.Results != null && this.Results.Length > 0)
			{
				ItemProto item = LDB.items.Select(this.Results[0]);
				return (item != null) ? item.iconSprite : null;
			}
			return this._iconSprite;
		}
	}

	/// <summary>
	/// Proliferated inputs can give extra products only when every input allows it.
	/// </summary>
	public bool productive
	{
		get
		{
			if (this.Items == null || this.Items.Length == 0)
			{
				return false;
			}
			for (int i = 0; i < this.Items.Length; i++)
			{
				ItemProto item = LDB.items.Select(this.Items[i]);
				if (item == null || !item.Productive)
				{
					return false;
				}
			}
			return true;
		}
	}

	private static string MadeFrom(ERecipeType type)
	{
		switch (type)
		{
		case ERecipeType.Smelt:
			return "冶炼设备";
		case ERecipeType.Chemical:
			return "化工设备";
		case ERecipeType.Assemble:
			return "制造台";
		case ERecipeType.Exchange:
			return "能量交换器";
		case ERecipeType.PhotonStore:
			return "射线接收站";
		case ERecipeType.Fractionate:
			return "分馏设备";
		case ERecipeType.Research:
			return "研究设备";
		default:
			return "";
		}
	}

	/// <summary>
	/// Translates the texts, loads the icon, finds the tech that unlocks the recipe, and links the
	/// recipe into its items: the products list it in recipes (the first becomes their main
	/// recipe, the first hand-craftable their hand recipe) and the inputs in makes. Runs after
	/// every item's Preload; the index is the recipe's place in the table.
	/// </summary>
	public void Preload(int _index)
	{
		this.name = this.Name.Translate();
		this.description = this.Description.Translate();
		string madeFrom = RecipeProto.MadeFrom(this.Type);
		this.madeFromString = madeFrom.Translate();
		this.hasIcon = !string.IsNullOrEmpty(this.IconPath);
		this._iconSprite = this.hasIcon ? Resources.Load<Sprite>(this.IconPath) : null;
		this.preTech = null;
		TechProto[] techs = LDB.techs.dataArray;
		for (int i = 0; i < techs.Length && this.preTech == null; i++)
		{
			if (techs[i].UnlockRecipes != null && Array.IndexOf<int>(techs[i].UnlockRecipes, this.ID) >= 0)
			{
				this.preTech = techs[i];
			}
		}
		for (int j = 0; j < this.Results.Length; j++)
		{
			ItemProto item = LDB.items.Select(this.Results[j]);
			if (item == null)
			{
				continue;
			}
			item.recipes.Add(this);
			if (item.maincraft == null)
			{
				item.maincraft = this;
			}
			if (this.Handcraft && item.handcraft == null)
			{
				item.handcraft = this;
			}
			if (!string.IsNullOrEmpty(madeFrom) && (item.produceFrom == null || !item.produceFrom.Contains(this.madeFromString)))
			{
				item.produceFrom = string.IsNullOrEmpty(item.produceFrom) ? this.madeFromString : (item.produceFrom + " / " + this.madeFromString);
			}
		}
		for (int k = 0; k < this.Items.Length; k++)
		{
			ItemProto item2 = LDB.items.Select(this.Items[k]);
			if (item2 != null && !item2.makes.Contains(this))
			{
				item2.makes.Add(this);
			}
		}
	}

	public static void InitFractionatorNeeds()
	{
		List<RecipeProto> recipes = new List<RecipeProto>();
		List<int> needs = new List<int>();
		RecipeProto[] dataArray = LDB.recipes.dataArray;
		for (int i = 0; i < dataArray.Length; i++)
		{
			if (dataArray[i].Type == ERecipeType.Fractionate && dataArray[i].Items.Length > 0)
			{
				recipes.Add(dataArray[i]);
				needs.Add(dataArray[i].Items[0]);
			}
		}
		RecipeProto.fractionatorRecipes = recipes.ToArray();
		RecipeProto.fractionatorNeeds = needs.ToArray();
	}
}
