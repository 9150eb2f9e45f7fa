/*
 * Defines one research entry loaded from game data: localized text, research cost parameters,
 * prerequisite links and unlock effects. Preload translates the name, description and conclusion,
 * checks that paired arrays have equal lengths and loads the icon. Preload2 resolves stored IDs
 * through LDB into prerequisite, dependent, recipe and item arrays, then totals the matrix items
 * needed across the whole prerequisite tree. Preload2 scans every entry in LDB.techs, so the full
 * tech set must be loaded before it runs. GetHashNeeded gives the research cost at a level, and
 * UnlockFunctionText turns the unlock effects into display lines.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;

[Serializable]
public class TechProto : Proto
{
  /// <summary>
  /// Item IDs that RescurCalcUnlockNeedItems totals; research items whose ID is not in this list
  /// are skipped when building unlockNeedItemArray.
  /// </summary>
  public static int[] matrixIds = {
      6001,
      6002,
      6003,
      6004,
      6005,
      6006
  };
  public string Desc;
  public string Conclusion;
  public bool Published;
  public bool IsHiddenTech;
  public int[] PreItem;
  /// <summary>
  /// Level and MaxLevel bound the level that GetHashNeeded accepts; a Level of 0 makes nameAndLevel
  /// and nameAndMaxLevel show the bare name.
  /// </summary>
  public int Level;
  public int MaxLevel;
  /// <summary>
  /// Linear and quadratic per-level terms that GetHashNeeded adds to HashNeeded.
  /// </summary>
  public int LevelCoef1;
  public int LevelCoef2;
  public string IconPath;
  public bool IsLabTech;
  public int[] PreTechs;
  public int[] PreTechsImplicit;
  public bool PreTechsMax;
  /// <summary>
  /// Parallel to ItemPoints; Preload asserts that both have the same length, and Preload2 builds
  /// itemArray index-aligned with this array.
  /// </summary>
  public int[] Items;
  public int[] ItemPoints;
  /// <summary>
  /// Paired by index with PropertyItemCounts in GenPropertyOverrideItems.
  /// </summary>
  public int[] PropertyOverrideItems;
  public int[] PropertyItemCounts;
  /// <summary>
  /// Base research cost, before the level terms are added.
  /// </summary>
  public long HashNeeded;
  public int[] UnlockRecipes;
  /// <summary>
  /// Parallel to UnlockValues; UnlockFunctionText reads both arrays with the same index.
  /// </summary>
  public int[] UnlockFunctions;
  public double[] UnlockValues;
  public int[] AddItems;
  public int[] AddItemCounts;
  public Vector2 Position;
  /// <summary>
  /// Preload and Preload2 log an error for IDs at or above 12000, and the recursion's per-ID arrays
  /// are sized with the same 12000 literal.
  /// </summary>
  public const int kMaxProtoId = 12000;
  /// <summary>
  /// RescurCalcUnlockNeedItems divides cost times points by 3600; kPointLF and kPointF are 1/3600
  /// in double and float form.
  /// </summary>
  public const int kPointPerItem = 3600;
  public const double kPointLF = 0.0002777777777777778;
  public const float kPointF = 0.00027777778f;
  /// <summary>
  /// The non-serialized arrays below are filled by Preload2 from the ID arrays above.
  /// </summary>
  [NonSerialized]
  public TechProto[] preTechArray;
  [NonSerialized]
  public TechProto[] postTechArray;
  [NonSerialized]
  public RecipeProto[] unlockRecipeArray;
  [NonSerialized]
  public ItemProto[] itemArray;
  /// <summary>
  /// Matrix item totals for this tech plus all its explicit and implicit prerequisites, ordered by
  /// ascending item ID.
  /// </summary>
  [NonSerialized]
  public IDCNT[] unlockNeedItemArray;
  [NonSerialized]
  public IDCNT[] PropertyOverrideItemArray;
  /// <summary>
  /// Stays null when IconPath is empty or the resource fails to load.
  /// </summary>
  private Sprite _iconSprite;

  public string description
  {
    get;
    set;
  }

  public string conclusion
  {
    get;
    set;
  }

  /// <summary>
  /// Builds one line per unlock effect and joins them with CRLF. Codes that match no case, or
  /// values that match no branch, add no text. sb is used only as scratch space for WriteKMG in
  /// codes 2, 6 and 66.
  /// </summary>
  public string UnlockFunctionText(StringBuilder sb)
  {
    string str = "";
    for (int index1 = 0; index1 < this.UnlockFunctions.Length; ++index1)
    {
      int unlockFunction = this.UnlockFunctions[index1];
      double unlockValue = this.UnlockValues[index1];
      // Rounds half away from zero: 2.5 becomes 3, -2.5 becomes -3 and 2.4 becomes 2. num2 is the
      // same rounding in long form, for large values passed to WriteKMG.
      int num1 = (int) (unlockValue > 0.0 ? unlockValue + 0.5 : unlockValue - 0.5);
      long num2 = (long) (unlockValue > 0.0 ? unlockValue + 0.5 : unlockValue - 0.5);
      switch (unlockFunction)
      {
        case 1:
          str = str + "+" + num1.ToString() + "建设机控制数量".Translate();
          break;
        case 2:
          StringBuilderUtility.WriteKMG(sb, 8, num2, true);
          str = str + "+" + sb.ToString().TrimStart() + "机甲燃烧室功率".Translate();
          break;
        case 3:
          str = str + "+" + unlockValue.ToString() + "机甲行走速度".Translate();
          break;
        case 4:
          // Only values 1, 2 and 3 produce text; any other value adds nothing.
          if (num1 == 1)
          {
            str += "解锁机甲低空飞行".Translate();
            break;
          }
          if (num1 == 2)
          {
            str += "解锁机甲星际航行".Translate();
            break;
          }
          if (num1 == 3)
          {
            str += "解锁机甲曲速飞行".Translate();
            break;
          }
          break;
        case 5:
          str = str + "+" + num1.ToString() + "物品清单容量".Translate();
          break;
        case 6:
          StringBuilderUtility.WriteKMG(sb, 8, num2, true);
          str = str + "+" + sb.ToString().TrimStart() + "核心能量上限".Translate();
          break;
        case 7:
          str = str + "+" + unlockValue.ToString("0%") + "手动合成速度".Translate();
          break;
        case 8:
          str += "引力透镜提高功率".Translate();
          break;
        case 9:
          str = str + "+" + num1.ToString() + "建设机建设任务".Translate();
          break;
        case 10:
          str = str + "+" + unlockValue.ToString() + "建设机飞行速度".Translate();
          break;
        case 11:
          str = str + "+" + unlockValue.ToString() + "太空航行速度".Translate();
          break;
        case 12:
          str = str + "+" + unlockValue.ToString() + "太阳帆寿命".Translate();
          break;
        case 13:
          // Shown as a change from 1.0, so a value of 0.9 formats as -10%.
          str = str + (unlockValue - 1.0).ToString("0%") + "射线能量散失".Translate();
          break;
        case 14:
          str = str + "分拣器运货量".Translate() + num1.ToString() + "个货物".Translate();
          break;
        case 15:
          str = str + "+" + unlockValue.ToString("0%") + "运输机速度".Translate();
          break;
        case 16:
          str = str + "+" + unlockValue.ToString("0%") + "运输船速度".Translate();
          break;
        case 17:
          str += "运输船曲速飞行".Translate();
          break;
        case 18:
          str = str + "+" + num1.ToString() + "运输机运载量".Translate();
          break;
        case 19:
          str = str + "+" + num1.ToString() + "运输船运载量".Translate();
          break;
        case 20:
          str = str + (unlockValue - 1.0).ToString("0%") + "采矿消耗矿物".Translate();
          break;
        case 21:
          str = str + "+" + unlockValue.ToString("0%") + "采矿作业速度".Translate();
          break;
        case 22:
          // The rounded value is multiplied by 60 before display, so 2 shows as 120.
          str = str + "+" + (object) (num1 * 60) + "科技研究速度".Translate();
          break;
        case 23:
          if (num1 == 1)
          {
            str += "矿物分布".Translate();
            break;
          }
          if (num1 == 2)
          {
            str += "矿物储量".Translate();
            break;
          }
          if (num1 == 3)
          {
            str += "行星系矿物".Translate();
            break;
          }
          if (num1 == 4)
          {
            str += "矿物及珍奇".Translate();
            break;
          }
          break;
        case 24:
          str += string.Format("储物仓层数".Translate(), (object) num1);
          break;
        case 25:
          str += string.Format("研究站层数".Translate(), (object) num1);
          break;
        case 26:
          str += string.Format("戴森球纬度".Translate(), (object) unlockValue);
          break;
        case 27:
          str = str + "+" + unlockValue.ToString() + "曲速飞行速度".Translate();
          break;
        case 28:
          // Values above 1000000 show the no-limit text, and values below 100 also add the
          // blueprint library line before the limit.
          if (num1 > 1000000)
          {
            str += "蓝图建造设施上限无".Translate();
            break;
          }
          if (num1 < 100)
          {
            str = str + "蓝图库".Translate() + "\r\n" + string.Format("蓝图建造设施上限".Translate(), (object) num1);
            break;
          }
          str += string.Format("蓝图建造设施上限".Translate(), (object) num1);
          break;
        case 29:
          str = str + "+" + unlockValue.ToString() + "运输站集装等级".Translate();
          break;
        case 30:
          str = str + "+" + unlockValue.ToString() + "行星物流仓储上限".Translate();
          break;
        case 31:
          str = str + "+" + unlockValue.ToString() + "星际物流仓储上限".Translate();
          break;
        case 32:
          str += string.Format("配送清单容量".Translate(), (object) num1);
          break;
        case 33:
          str += string.Format("配送清单堆叠".Translate(), (object) num1);
          break;
        case 34:
          str += string.Format("配送机速度".Translate(), (object) unlockValue.ToString("0%"));
          break;
        case 35:
          str += string.Format("配送机运载量".Translate(), (object) num1);
          break;
        case 36:
          str += string.Format("配送范围升级".Translate(), (object) num1);
          break;
        case 37:
          // The rounded value is used as an item ID, and that item's name is inserted into the
          // text.
          str += string.Format("可以在水上建造".Translate(), (object) LDB.items.Select(num1).name);
          break;
        case 61:
          str += string.Format("动能武器升级".Translate(), (object) unlockValue);
          break;
        case 62:
          str += string.Format("能量武器升级".Translate(), (object) unlockValue);
          break;
        case 63:
          str += string.Format("爆炸武器升级".Translate(), (object) unlockValue);
          break;
        case 64:
          str += string.Format("电磁武器升级".Translate(), (object) unlockValue);
          break;
        case 65:
          str += string.Format("能量盾半径升级".Translate(), (object) unlockValue);
          break;
        case 66:
          StringBuilderUtility.WriteKMG(sb, 8, num2, true);
          str += string.Format("能量盾容量升级".Translate(), (object) sb.ToString().TrimStart());
          break;
        case 67:
          str += string.Format("地面战斗机伤害升级".Translate(), (object) unlockValue);
          break;
        case 68:
          str += string.Format("地面战斗机攻速升级".Translate(), (object) unlockValue);
          break;
        case 69:
          str += string.Format("地面战斗机耐久升级".Translate(), (object) unlockValue);
          break;
        case 70:
          str += string.Format("地面战斗机移速升级".Translate(), (object) unlockValue);
          break;
        case 71:
          str += string.Format("太空战斗机伤害升级".Translate(), (object) unlockValue);
          break;
        case 72:
          str += string.Format("太空战斗机攻速升级".Translate(), (object) unlockValue);
          break;
        case 73:
          str += string.Format("太空战斗机耐久升级".Translate(), (object) unlockValue);
          break;
        case 74:
          str += string.Format("行星力场能量转化率升级".Translate(), (object) unlockValue);
          break;
        case 75:
          str += "解锁能量护盾".Translate();
          break;
        case 76:
          // Values of 1000 or more show the unlimited text instead of a number.
          if (num1 < 1000)
          {
            str += string.Format("自动重建速度升级".Translate(), (object) num1);
            break;
          }
          str += "自动重建速度无上限".Translate();
          break;
        case 77:
          str += string.Format("地面编队扩大数量".Translate(), (object) num1);
          break;
        case 78:
          str += string.Format("地面编队扩大容量".Translate(), (object) num1);
          break;
        case 79:
          str += string.Format("太空编队扩大数量".Translate(), (object) num1);
          break;
        case 80:
          str += string.Format("太空编队扩大容量".Translate(), (object) num1);
          break;
        case 81:
          // Integer division by 100, so 250 shows as 2.
          str += string.Format("机甲HP升级".Translate(), (object) (num1 / 100));
          break;
        case 82:
          str += string.Format("机甲激光武器距离升级".Translate(), (object) num1);
          break;
        case 83:
          str += string.Format("机甲激光武器伤害升级".Translate(), (object) (num1 / 100));
          break;
        case 84:
          str += string.Format("全局耐久度升级".Translate(), (object) unlockValue);
          break;
        case 85:
          // Adds text only when game data exists and combat mode is on.
          if (GameMain.data != null && GameMain.data.gameDesc.isCombatMode)
          {
            str += string.Format("残骸产出数量升级".Translate(), (object) unlockValue);
            break;
          }
          break;
        case 99:
          str += "通关游戏".Translate();
          break;
      }
      // A separator follows every entry except the last, including entries that added no text.
      if (index1 < this.UnlockFunctions.Length - 1)
        str += "\r\n";
    }
    return str;
  }

  public string nameAndLevel
  {
    get
    {
      return this.Level == 0 ? this.name : this.name + "杠等级".Translate() + this.Level.ToString();
    }
  }

  public string nameAndMaxLevel
  {
    get
    {
      return this.Level == 0 ? this.name : this.name + "杠等级".Translate() + this.MaxLevel.ToString();
    }
  }

  /// <summary>
  /// Clamps the level into [Level, MaxLevel], then returns HashNeeded + level × LevelCoef1 + level²
  /// × LevelCoef2. For example, with HashNeeded 1000, LevelCoef1 100, LevelCoef2 10 and level 3,
  /// the cost is 1000 + 300 + 90 = 1390.
  /// </summary>
  public long GetHashNeeded(int levelRequest)
  {
    if (levelRequest > this.MaxLevel)
      levelRequest = this.MaxLevel;
    else if (levelRequest < this.Level)
      levelRequest = this.Level;
    return this.HashNeeded + (long) levelRequest * (long) this.LevelCoef1 + (long) (levelRequest * levelRequest) * (long) this.LevelCoef2;
  }

  public Sprite iconSprite
  {
    get
    {
      return this._iconSprite;
    }
  }

  public int page
  {
    get
    {
      // IDs of 2000 and above belong to page 1; all others belong to page 0.
      return this.ID >= 2000 ? 1 : 0;
    }
  }

  public void Preload()
  {
    if (this.ID >= 12000)
      Debug.LogError((object) ("科技ID不能大于 " + (object) 12000));
    this.name = this.Name.Translate();
    this.description = this.Desc.Translate();
    this.conclusion = this.Conclusion.Translate();
    // UnlockFunctionText and RescurCalcUnlockNeedItems index these pairs together, so mismatched
    // lengths are caught here.
    Assert.True(this.Items.Length == this.ItemPoints.Length);
    Assert.True(this.UnlockFunctions.Length == this.UnlockValues.Length);
    if (string.IsNullOrEmpty(this.IconPath))
      return;
    this._iconSprite = Resources.Load<Sprite>(this.IconPath);
  }

  public void Preload2()
  {
    if (this.ID >= 12000)
      Debug.LogError((object) ("科技ID不能大于 " + (object) 12000));
    if (!string.IsNullOrEmpty(this.IconPath))
      this._iconSprite = Resources.Load<Sprite>(this.IconPath);
    // IDs that LDB cannot resolve are dropped, so preTechArray can be shorter than PreTechs.
    List<TechProto> techProtoList1 = new List<TechProto>();
    for (int index = 0; index < this.PreTechs.Length; ++index)
    {
      TechProto techProto = LDB.techs.Select(this.PreTechs[index]);
      if (techProto != null)
        techProtoList1.Add(techProto);
    }
    this.preTechArray = techProtoList1.ToArray();
    techProtoList1.Clear();
    // Builds the reverse links by scanning every tech's PreTechs; implicit prerequisites are not
    // included, and a tech that lists this ID twice is added twice.
    foreach (TechProto data in LDB.techs.dataArray)
    {
      for (int index = 0; index < data.PreTechs.Length; ++index)
      {
        if (data.PreTechs[index] == this.ID)
          techProtoList1.Add(data);
      }
    }
    this.postTechArray = techProtoList1.ToArray();
    List<RecipeProto> recipeProtoList = new List<RecipeProto>();
    for (int index = 0; index < this.UnlockRecipes.Length; ++index)
    {
      RecipeProto recipeProto = LDB.recipes.Select(this.UnlockRecipes[index]);
      if (recipeProto != null)
        recipeProtoList.Add(recipeProto);
    }
    this.unlockRecipeArray = recipeProtoList.ToArray();
    // Kept index-aligned with Items, so an entry is null wherever the lookup fails.
    this.itemArray = new ItemProto[this.Items.Length];
    for (int index = 0; index < this.Items.Length; ++index)
      this.itemArray[index] = LDB.items.Select(this.Items[index]);
    // Each call starts with fresh zeroed arrays indexed by tech ID and item ID, so both kinds of
    // ID must be below 12000.
    this.RescurCalcUnlockNeedItems(this, new int[12000], new int[12000]);
    this.GenPropertyOverrideItems(this);
  }

  /// <summary>
  /// Depth-first walk over PreTechs and PreTechsImplicit. alreadyCal marks visited techs, so a
  /// shared prerequisite is counted once and cycles end. Each tech's cost is taken at its own
  /// Level, and only the outermost call, where proto is this, writes unlockNeedItemArray.
  /// </summary>
  private void RescurCalcUnlockNeedItems(TechProto proto, int[] alreadyCal, int[] itemDic)
  {
        if (proto == null || alreadyCal[proto.ID] == 1)
            return;
        for (int index = 0; index < proto.Items.Length && index < proto.ItemPoints.Length; ++index)
        {
            if (Array.IndexOf<int>(TechProto.matrixIds, proto.Items[index]) != -1)
            {
                // Cost times points divided by 3600, truncated; for example, a cost of 36000 with
                // 10 points gives 100 items.
                int num = (int)(proto.GetHashNeeded(proto.Level) * (long)proto.ItemPoints[index] / 3600);
                itemDic[proto.Items[index]] += num;
            }
        }
        alreadyCal[proto.ID] = 1;
        if (proto.PreTechs != null)
        {
            for (int index = 0; index < proto.PreTechs.Length; ++index)
                this.RescurCalcUnlockNeedItems(LDB.techs.Select(proto.PreTechs[index]), alreadyCal, itemDic);
        }
    if (proto.PreTechsImplicit != null)
    {
      for (int index = 0; index < proto.PreTechsImplicit.Length; ++index)
        this.RescurCalcUnlockNeedItems(LDB.techs.Select(proto.PreTechsImplicit[index]), alreadyCal, itemDic);
    }
    // Recursive calls stop here; only the root call builds the result.
    if (proto != this)
      return;
    // First pass counts the nonzero totals to size the array, and the second pass fills it in
    // ascending item ID order.
    int length = 0;
    for (int index = 0; index < itemDic.Length; ++index)
    {
      if (itemDic[index] > 0)
        ++length;
    }
    this.unlockNeedItemArray = new IDCNT[length];
    int num1 = 0;
    for (int index = 0; index < itemDic.Length; ++index)
    {
      if (itemDic[index] > 0)
        this.unlockNeedItemArray[num1++] = new IDCNT(index, itemDic[index]);
    }
  }

  /// <summary>
  /// Leaves PropertyOverrideItemArray null when there are no override items. If PropertyItemCounts
  /// is shorter than PropertyOverrideItems, the trailing slots keep default IDCNT values.
  /// </summary>
  private void GenPropertyOverrideItems(TechProto proto)
  {
    if (proto == null || proto.PropertyOverrideItems.Length <= 0)
      return;
    this.PropertyOverrideItemArray = new IDCNT[proto.PropertyOverrideItems.Length];
    for (int index = 0; index < proto.PropertyOverrideItems.Length && index < proto.PropertyItemCounts.Length; ++index)
      this.PropertyOverrideItemArray[index] = new IDCNT(proto.PropertyOverrideItems[index], proto.PropertyItemCounts[index]);
  }
}
