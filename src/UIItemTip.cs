/*
 * Builds a hover tooltip for an item or a recipe and places it on screen. SetTip fills the name,
 * category and description from LDB prototypes, along with two parallel property and value columns
 * and any tech-requirement text, then sizes each box from its preferred width and height. When the
 * gating tech is unlocked, it adds an inc section: the total inc points, up to two level groups
 * with their bonuses, and notes chosen by item. Below that it stacks one UIRecipeEntry per recipe,
 * then moves the tip under UIRoot's tip transform and shifts it to stay inside that rect. Create
 * instantiates the prefab and calls SetTip, and the static scratch collections are shared by every
 * instance and call.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// One instance is a reusable tip, and SetTip may run again on it, so every optional element is
/// hidden or reset before the current data turns it on.
/// </summary>
public class UIItemTip : MonoBehaviour
{
    /// <summary>
    /// Holds the id last passed to SetTip: positive for an item, negative for a recipe, and 0 after
    /// OnDisable.
    /// </summary>
    [NonSerialized]
    public int showingItemId;

    [SerializeField]
    public Text nameText;
    [SerializeField]
    public Text categoryText;
    [SerializeField]
    public Text descText;
    [SerializeField]
    public Text propsText;
    [SerializeField]
    public Text valuesText;
    [SerializeField]
    public Text preTechText;
    [SerializeField]
    public Image iconImage;
    [SerializeField]
    public RectTransform sepLine;
    /// <summary>
    /// Template entry that also fills slot 0 of recipeEntryArr; the entries for the other recipes
    /// are cloned from it.
    /// </summary>
    [SerializeField]
    public UIRecipeEntry recipeEntry;
    /// <summary>
    /// The tip's own root; SetTip sets its parent, anchors, pivot, position, size and scale.
    /// </summary>
    [SerializeField]
    public RectTransform trans;
    //incs
    [SerializeField]
    public RectTransform incSepLine;
    /// <summary>
    /// Line with the total inc points; it is hidden only when type is IgnoreIncPoint and incCount
    /// is zero.
    /// </summary>
    [SerializeField]
    public Text incPointText;
    [SerializeField]
    public Text incNameText1;
    [SerializeField]
    public Text incNameText2;
    [SerializeField]
    public Text incNameText3;
    /// <summary>
    /// Three parallel column arrays with one row per inc level group: item count, productive bonus
    /// and speed bonus. The hide loop indexes all three by incDescText1's length, so the other two
    /// must be at least that long.
    /// </summary>
    [SerializeField]
    public Text[] incDescText1;
    [SerializeField]
    public Text[] incDescText2;
    [SerializeField]
    public Text[] incDescText3;
    /// <summary>
    /// Pool of free-text note lines for the inc section, filled in order by a running index, so it
    /// must hold as many entries as SetTip can activate for one item.
    /// </summary>
    [SerializeField]
    public Text[] incExtraDescText;
    /// <summary>
    /// Colour for the points line when incCount &gt; 0; noIncColor is used when it is not.
    /// </summary>
    [SerializeField]
    public Color containIncColor;
    [SerializeField]
    public Color noIncColor;
    /// <summary>
    /// Three arrow images; at most one is enabled, picked by the value from
    /// Cargo.fastIncArrowTable.
    /// </summary>
    [SerializeField]
    public Image[] itemIncs;

    /// <summary>
    /// Created on first need with 32 slots and reused across calls; slot 0 always refers to
    /// recipeEntry.
    /// </summary>
    private UIRecipeEntry[] recipeEntryArr;
    /// <summary>
    /// Copied from SetTip's cannothand argument and cleared by OnDisable.
    /// </summary>
    private bool cannotHandmake;

    /// <summary>
    /// Shift that the last SetTip applied to keep the tip inside the tip root's rect; it is reset
    /// to zero at the start of each call.
    /// </summary>
    public Vector2 posAdjustOffset;

    /// <summary>
    /// One-slot list shared by all instances, so that a single recipe reaches the recipe layout in
    /// the same List form as ItemProto.recipes; slot 0 is overwritten on each recipe call.
    /// </summary>
    private static List<RecipeProto> tmp_recipeList;
    /// <summary>
    /// Shared by all instances and cleared on each item call; it holds at most two entries, one for
    /// the lower inc level and one for the next level up.
    /// </summary>
    private static Dictionary<int, int> tmp_incDic;//key - incLevels data, value - item count

    /// <summary>
    /// corner selects one of nine anchor and pivot pairs, and offset becomes the anchored position
    /// relative to parent. itemCount and incCount drive the inc section; isRecipe switches it to
    /// the recipe note, and isSign drops it entirely.
    /// </summary>
    public void SetTip(int itemId, int corner, Vector2 offset, Transform parent, int itemCount, int incCount, UIButton.ItemTipType type, bool cannothand = false, bool cannotInc = false, bool isRecipe = false, bool isSign = false)
    {
        this.showingItemId = itemId;
        this.cannotHandmake = cannothand;
        // The signed id picks the lookup. For example, itemId = -5 gives id 0 and id2 5, so only
        // the recipe lookup can succeed. An itemId of 0 uses 0 for both.
        int id;
        int id2;
        if (itemId > 0)
        {
            id = itemId;
            id2 = 0;
        }
        else if (itemId < 0)
        {
            id = 0;
            id2 = -itemId;
        }
        else
        {
            id = 0;
            id2 = 0;
        }
        // The tip is parented to the caller's transform first, so the corner anchor and offset are
        // measured against it; it moves to the tip root near the end.
        this.trans.SetParent(parent, true);
        this.posAdjustOffset = Vector2.zero;
        // Average inc level per item, truncated by integer division: 10 points over 4 items gives
        // 2. When itemCount is 0, incCount itself is used.
        int realIncLv = itemCount == 0? incCount : incCount / itemCount;
        ItemProto itemProto = LDB.items.Select(id);
        RecipeProto recipeProto = LDB.recipes.Select(id2);
        // A found recipe is wrapped in the shared one-slot list so the recipe-entry layout below
        // can treat it like an item's recipe list.
        if(recipeProto != null)
        {
            if (tmp_recipeList == null)
            {
                tmp_recipeList = new List<RecipeProto>();
                tmp_recipeList.Add(null);
            }
            tmp_recipeList[0] = recipeProto;
        }
        // An item takes precedence when both lookups resolve. A recipe name gets a localized
        // prefix, and when neither resolves the tip shows fixed English fallbacks with no icon and
        // no recipe list.
        string text = (itemProto == null) ? ((recipeProto == null) ? "Unknown item" : Localization.Translate("括号公式") + recipeProto.name) : itemProto.name;
        string text2 = (itemProto == null) ? ((recipeProto == null) ? "Unknown type" : recipeProto.madeFromString) : itemProto.typeString;
        string text3 = (itemProto == null) ? ((recipeProto == null) ? "" : recipeProto.description) : itemProto.description;
        Sprite sprite = (itemProto == null) ? ((recipeProto == null) ? null : recipeProto.iconSprite) : itemProto.iconSprite;
        List<RecipeProto> list = (itemProto == null) ? ((recipeProto == null) ? null : tmp_recipeList) : itemProto.recipes;
        int num = 0;
        string text4 = "";
        string text5 = "";
        int num2 = 0;
        // Nine-space scratch builder handed to GetPropValue while formatting each value.
        StringBuilder stringBuilder = new StringBuilder("         ", 12);
        if (itemProto != null)
        {
            // The category line gets localized suffixes when the item has a heat value or an ammo
            // type.
            if (itemProto.HeatValue > 0L)
            {
                text2 += Localization.Translate("顿号燃料");
            }
            if (itemProto.AmmoType > EAmmoType.None)
            {
                text2 += Localization.Translate("顿号弹药");
            }
            // num counts the rows in the property and value columns; each row adds one
            // CRLF-terminated line to both strings so the columns stay aligned.
            bool flag = false;
            num = itemProto.DescFields.Length;
            for (int i = 0; i < num; i++)
            {
                // A field equal to 40 produces no row, and if any such field is found num is
                // reduced by one.
                if (itemProto.DescFields[i] == 40)
                {
                    flag = true;
                }
                else
                {
                    text4 = text4 + itemProto.GetPropName(i) + "\r\n";
                    text5 = text5 + itemProto.GetPropValue(i, stringBuilder, realIncLv) + "\r\n";
                }
            }
            if (flag)
            {
                num--;
            }
            // A production row is added only when the item has a maincraft and a non-empty
            // produceFrom string.
            if (itemProto.maincraft != null && !string.IsNullOrEmpty(itemProto.produceFrom))
            {
                text4 = text4 + Localization.Translate("制造于") + "\r\n";
                text5 = text5 + itemProto.produceFrom + "\r\n";
                num++;
            }
            // A blank property name keeps the columns aligned while the value column shows the
            // cannot-handmake note; otherwise a handcraft recipe adds its own row.
            if (this.cannotHandmake)
            {
                text4 += "\r\n";
                text5 = text5 + Localization.Translate("不能手动制造") + "\r\n";
                num++;
            }
            else if (itemProto.handcraft != null)
            {
                text4 = text4 + Localization.Translate("手动制造") + "\r\n";
                text5 = text5 + Localization.Translate("合成面板") + "\r\n";
                num++;
            }
            // Requirement text appears only for items not yet unlocked. num2 is its line count: 2
            // for a heading plus tech name, 1 for the missing-tech note, and 0 when the text is
            // cleared.
            if (!GameMain.history.ItemUnlocked(id))
            {
                if (itemProto.preTech != null)
                {
                    this.preTechText.text = Localization.Translate("需要科技") + "\r\n" + itemProto.preTech.name;
                    num2 = 2;
                }
                else if (itemProto.missingTech)
                {
                    this.preTechText.text = Localization.Translate("该版本尚未加入");
                    num2 = 1;
                }
            }
            if (num2 == 0)
            {
                this.preTechText.text = "";
            }
        }
        else if (recipeProto != null)
        {
            // A recipe has no property rows and no requirement text, only the optional
            // cannot-handmake row.
            num = 0;
            num2 = 0;
            this.preTechText.text = "";
            if (this.cannotHandmake)
            {
                text4 += "\r\n";
                text5 = text5 + Localization.Translate("不能手动制造") + "\r\n";
                num++;
            }
        }
        this.nameText.text = text;
        this.categoryText.text = text2;
        this.descText.text = text3;
        this.propsText.text = text4;
        this.valuesText.text = text5;
        this.iconImage.sprite = sprite;
        // num3 is the requirement width plus 126, and num4 is the values width, with the values
        // box growing by num5 past its 166 base. Example: a values width of 200 gives num5 = 34
        // and num4 = 430, so num6 = 430 unless num3 is larger, and num7 = 140 extra pixels over
        // the 290 base.
        int num3 = (int)this.preTechText.preferredWidth + 126;
        int num4 = (int)this.valuesText.preferredWidth;
        int num5 = Mathf.Max(0, num4 - 166);
        this.valuesText.rectTransform.sizeDelta = new Vector2((float)(166 + num5), this.valuesText.rectTransform.sizeDelta.y);
        num4 += 230;
        int num6 = 290;
        if (num6 < num3)
        {
            num6 = num3;
        }
        if (num6 < num4)
        {
            num6 = num4;
        }
        int num7 = num6 - 290;
        if (num7 < 0)
        {
            num7 = 0;
        }
        // The requirement box is sized to its text width plus one pixel.
        this.preTechText.rectTransform.sizeDelta = new Vector2(this.preTechText.preferredWidth + 1f, this.preTechText.rectTransform.sizeDelta.y);
        Vector2 anchorMin;
        Vector2 pivot;
        // Corners follow a 3x3 grid from 1 at bottom-left to 9 at top-right. The anchor is a point
        // on the parent and the pivot is the tip's opposite side, so the tip sits outside that
        // point; corner 1 puts the tip's top-right at the parent's bottom-left. Any other value
        // centres it.
        switch (corner)
        {
        case 1:
            anchorMin = new Vector2(0f, 0f);
            pivot = new Vector2(1f, 1f);
            break;
        case 2:
            anchorMin = new Vector2(0.5f, 0f);
            pivot = new Vector2(0.5f, 1f);
            break;
        case 3:
            anchorMin = new Vector2(1f, 0f);
            pivot = new Vector2(0f, 1f);
            break;
        case 4:
            anchorMin = new Vector2(0f, 0.5f);
            pivot = new Vector2(1f, 0.5f);
            break;
        case 5:
            anchorMin = new Vector2(0.5f, 0.5f);
            pivot = new Vector2(0.5f, 0.5f);
            break;
        case 6:
            anchorMin = new Vector2(1f, 0.5f);
            pivot = new Vector2(0f, 0.5f);
            break;
        case 7:
            anchorMin = new Vector2(0f, 1f);
            pivot = new Vector2(1f, 0f);
            break;
        case 8:
            anchorMin = new Vector2(0.5f, 1f);
            pivot = new Vector2(0.5f, 0f);
            break;
        case 9:
            anchorMin = new Vector2(1f, 1f);
            pivot = new Vector2(0f, 0f);
            break;
        default:
            anchorMin = new Vector2(0.5f, 0.5f);
            pivot = new Vector2(0.5f, 0.5f);
            break;
        }
        // With anchorMin equal to anchorMax the tip hangs from a single point, so sizeDelta is its
        // whole size.
        this.trans.anchorMax = (this.trans.anchorMin = anchorMin);
        this.trans.pivot = pivot;
        this.trans.anchoredPosition = offset;
        // Compact layout applies when property rows plus requirement lines number at most 2: the
        // description sits beside the icon at x 110. Otherwise it spans the full width from x 12.
        bool flag2 = num + num2 <= 2;
        if (flag2)
        {
            this.descText.rectTransform.anchoredPosition = new Vector2(110f, -47f);
            this.descText.rectTransform.sizeDelta = new Vector2((float)(166 + num7), 16f);
        }
        else
        {
            this.descText.rectTransform.anchoredPosition = new Vector2(12f, -47f);
            this.descText.rectTransform.sizeDelta = new Vector2((float)(268 + num7), 16f);
        }
        // Y values grow negative downward. num9 is the 61-pixel header plus the description
        // height; num10 is the icon top, num11 its bottom 80 lower, num12 the bottom of the
        // property rows at 17 per row, and num13 the requirement block.
        int num8 = string.IsNullOrEmpty(text3) ? 0 : ((int)this.descText.preferredHeight);
        int num9 = 61 + num8;
        int num10 = flag2 ? -50 : (-num9 + 11);
        this.iconImage.rectTransform.anchoredPosition = new Vector2(15f, (float)num10);
        int num11 = num10 - 80;
        int num12 = 17 * num + num9;
        int num13 = (num2 == 0) ? 0 : (num2 * 17 + 6);
        this.preTechText.gameObject.SetActive(num2 > 0);
        bool flag3 = false;
        int num14 = 0;
        // num15 is the bottom of the text block. If it lies above the icon bottom minus 8, it is
        // pushed down to that point, and half the gap (num14) lowers the rows to centre them
        // beside the icon. Example: compact, one row, empty description gives num9 = 61, num11 =
        // -130, num15 = -78 > -138, so num14 = 30 and num15 = -138.
        int num15 = -(num12 + num13);
        if (num15 > num11 - 8)
        {
            num14 = num15 - (num11 - 8);
            num15 = num11 - 8;
            flag3 = true;
        }
        num14 /= 2;
        this.propsText.rectTransform.anchoredPosition = new Vector2(110f, (float)(-num9 + 11 - num14));
        // The values column starts at 110 plus the extra tip width minus its own growth, so its
        // right edge follows the tip's width.
        this.valuesText.rectTransform.anchoredPosition = new Vector2((float)(110 + num7 - num5), (float)(-num9 + 11 - num14));
        this.preTechText.rectTransform.anchoredPosition = new Vector2(this.preTechText.rectTransform.anchoredPosition.x, (float)(-num12 + 6 - num14));

        //incs
        int incSepLineBaseY = num15;
        // The inc section's top, incSepLineBaseY, sits at num15, and everything below is placed
        // from it; actualIncLv accumulates the section's height in pixels.
        int incSectionsHeightDel = 0;
        int actualIncLv = 0;
        // All inc elements are hidden first because the instance is reused; the branches below
        // enable only what they fill.
        incSepLine.gameObject.SetActive(false);
        incPointText.gameObject.SetActive(false);
        incNameText1.gameObject.SetActive(false);
        incNameText2.gameObject.SetActive(false);
        incNameText3.gameObject.SetActive(false);
        for (int i = 0; i < incDescText1.Length; i++)
        {
            incDescText1[i].gameObject.SetActive(false);
            incDescText2[i].gameObject.SetActive(false);
            incDescText3[i].gameObject.SetActive(false);
        }
        for (int i = 0; i < incExtraDescText.Length; i++)
        {
            incExtraDescText[i].gameObject.SetActive(false);
        }
        itemIncs[0].enabled = false;
        itemIncs[1].enabled = false;
        itemIncs[2].enabled = false;
        // The inc section appears only when tech 1151 is unlocked, the tip is not for a sign, and
        // type is not Other.
        if (GameMain.history.TechUnlocked(1151) && !isSign && type != UIButton.ItemTipType.Other)
        {
            // For an item, allRecipesProductiveCondition stays true only if every recipe is
            // productive (it is also true with no recipes), and anyRecipeFractionate is set if any
            // recipe is of Fractionate type.
            if (isRecipe)
            {
                bool allRecipesProductiveCondition = true;
                bool anyRecipeFractionate = false;
                bool recipeFractionate = false;
                if (itemProto != null)
                {
                    for (int i = 0; i < itemProto.recipes.Count; i++)
                    {
                        allRecipesProductiveCondition &= itemProto.recipes[i].productive;
                        anyRecipeFractionate |= itemProto.recipes[i].Type == ERecipeType.Fractionate;
                    }
                }
                else if (recipeProto != null)
                {
                    allRecipesProductiveCondition = recipeProto.productive;
                    recipeFractionate = recipeProto.Type == ERecipeType.Fractionate;
                }

                incSepLine.gameObject.SetActive(true);
                incSepLine.anchoredPosition = new Vector2(12f, incSepLineBaseY);
                // Note heights are counted as preferredHeight / 25 text rows, each adding 17
                // pixels on top of a 40-pixel base.
                incSectionsHeightDel = 0;
                actualIncLv = 40;
                incExtraDescText[0].gameObject.SetActive(true);
                incExtraDescText[0].rectTransform.anchoredPosition = new Vector2(incExtraDescText[0].rectTransform.anchoredPosition.x, incSepLineBaseY - 10 - incSectionsHeightDel * 17);
                incExtraDescText[0].text = "+\u00A0" + (allRecipesProductiveCondition ? Localization.Translate("增产公式描述1") : Localization.Translate("增产公式描述2"));
                incSectionsHeightDel += Mathf.FloorToInt(incExtraDescText[0].preferredHeight / 25);
                actualIncLv += 17 * Mathf.FloorToInt(incExtraDescText[0].preferredHeight / 25);
                if (recipeFractionate)
                {
                    incExtraDescText[0].text = "+\u00A0" + Localization.Translate("增产公式描述3");
                }
                // With any fractionate recipe, the first note's row count is taken again using
                // ceiling instead of floor, and a second note is placed under it.
                if (anyRecipeFractionate)
                {
                    incSectionsHeightDel -= Mathf.FloorToInt(incExtraDescText[0].preferredHeight / 25);
                    actualIncLv -= 17 * Mathf.FloorToInt(incExtraDescText[0].preferredHeight / 25);
                    incSectionsHeightDel += Mathf.CeilToInt(incExtraDescText[0].preferredHeight / 25);
                    actualIncLv += 17 * Mathf.CeilToInt(incExtraDescText[0].preferredHeight / 25);
                    incExtraDescText[1].gameObject.SetActive(true);
                    incExtraDescText[1].rectTransform.anchoredPosition = new Vector2(incExtraDescText[1].rectTransform.anchoredPosition.x, incSepLineBaseY - 10 - incSectionsHeightDel * 17);
                    incExtraDescText[1].text = "+\u00A0" + Localization.Translate("增产公式描述3");
                    incSectionsHeightDel += Mathf.FloorToInt(incExtraDescText[1].preferredHeight / 25);
                    actualIncLv += 17 * Mathf.FloorToInt(incExtraDescText[1].preferredHeight / 25);
                }
            }
            else if (itemProto != null)
            {
                // Item tips start with a 40-pixel base, with the points line as row 0, so the
                // following rows start at sectionCnt 1.
                actualIncLv = 40;
                int extraDescNum = 0;
                int sectionCnt = 1;
                if (tmp_incDic == null)
                {
                    tmp_incDic = new Dictionary<int, int>();
                }
                else
                {
                    tmp_incDic.Clear();
                }
                incSepLine.gameObject.SetActive(true);
                incSepLine.anchoredPosition = new Vector2(12f, incSepLineBaseY);
                // The points line is skipped only for IgnoreIncPoint with no points; then the base
                // drops to 23 and rows start one slot higher.
                if (type != UIButton.ItemTipType.IgnoreIncPoint || incCount > 0)
                {
                    incPointText.gameObject.SetActive(true);
                    incPointText.rectTransform.anchoredPosition = new Vector2(incPointText.rectTransform.anchoredPosition.x, incSepLineBaseY - 8);
                    incPointText.text = Localization.Translate("增产点数共计") + incCount + Localization.Translate("空格点");
                    incPointText.color = incCount > 0 ? containIncColor : noIncColor;
                }
                else
                {
                    actualIncLv = 23;
                    sectionCnt = 0;
                }

                // When points are present the section gets a header row, an arrow icon and up to
                // two level rows.
                if (incCount > 0)
                {
                    actualIncLv += 2;
                    incNameText1.gameObject.SetActive(true);
                    incNameText2.gameObject.SetActive(true);
                    incNameText3.gameObject.SetActive(true);
                    incNameText1.rectTransform.anchoredPosition = new Vector2(incNameText1.rectTransform.anchoredPosition.x, incSepLineBaseY - 10 - sectionCnt * 17);
                    actualIncLv += 17;
                    sectionCnt++;

                    // The level is clamped to 10 before indexing the arrow table; a value of 1, 2
                    // or 3 enables that arrow, and any other value leaves all three off.
                    int arrowSpriteLv = Cargo.fastIncArrowTable[realIncLv > 10? 10 : realIncLv];
                    itemIncs[0].enabled = arrowSpriteLv == 1;
                    itemIncs[1].enabled = arrowSpriteLv == 2;
                    itemIncs[2].enabled = arrowSpriteLv == 3;

                    // The points are split into two whole-level groups. With itemCount 4 and
                    // incCount 10, realIncLv 2 leaves 2 points over, so 2 items sit at level 2 and
                    // 2 at level 3 (2*2 + 2*3 = 10).
                    int incLvA = realIncLv;
                    int itemCountA = itemCount;
                    int incItemCntA = incCount - (incLvA * itemCountA);
                    int incLvB = incLvA + 1;
                    itemCountA -= incItemCntA;

                    // Both keys are clamped to level 10, and a group with no items adds no entry.
                    incLvA = incLvA > 10? 10 : incLvA;
                    incLvB = incLvB > 10? 10 : incLvB;

                    if (itemCountA > 0)
                        tmp_incDic[incLvA] = itemCountA;
                    if (incItemCntA > 0)
                        tmp_incDic[incLvB] = incItemCntA;

                    // One row is activated and placed per group, at most two, each 17 pixels below
                    // the last.
                    for (int i = 0; i < tmp_incDic.Count; i++)
                    {
                        incDescText1[i].gameObject.SetActive(i < tmp_incDic.Count);
                        incDescText2[i].gameObject.SetActive(i < tmp_incDic.Count);
                        incDescText3[i].gameObject.SetActive(i < tmp_incDic.Count);
                        incDescText1[i].rectTransform.anchoredPosition = new Vector2(incDescText1[i].rectTransform.anchoredPosition.x, incSepLineBaseY - 10 - sectionCnt * 17);
                        sectionCnt++;
                        if (i >= 1)
                            break;
                    }
                    int descCnt = 0;
                    // Counts of 100000 and up go through WriteKMG. The productive column shows
                    // incTable for the level times 0.1 as a percentage (250 becomes +25 %), or a
                    // dash for non-productive items; the speed column always shows accTable the
                    // same way.
                    foreach (KeyValuePair<int, int> kvp in tmp_incDic)
                    {
                        incDescText1[descCnt].text = (kvp.Value >= 100000? WriteKMG(kvp.Value) : kvp.Value.ToString()) + Localization.Translate("个物品");
                        incDescText2[descCnt].text = (itemProto.Productive? "<color=#61D8FFc0>+" : "") + (itemProto.Productive? (Cargo.incTable[kvp.Key] * 0.1).ToString("0.#") + " %</color>":"— ");
                        incDescText3[descCnt].text = "<color=#FD965ECC>+" + (Cargo.accTable[kvp.Key] * 0.1).ToString("0.#") + " %</color>";
                        descCnt++;
                        if (descCnt >= 2)
                        break;
                    }
                    // Adds 17 pixels per level row plus 2 of padding.
                    actualIncLv += 17 * tmp_incDic.Count + 2;

                    // Each note is placed at the current row before its text is set.
                    // preferredHeight is read only after the text assignment, and that row count
                    // then pushes the next note down.
                    incExtraDescText[extraDescNum].gameObject.SetActive(true);
                    incExtraDescText[extraDescNum].rectTransform.anchoredPosition = new Vector2(incExtraDescText[extraDescNum].rectTransform.anchoredPosition.x, incSepLineBaseY - 12 - sectionCnt * 17);
                    incExtraDescText[extraDescNum].text = "+\u00A0" + (itemProto.Productive? Localization.Translate("增产剂选择描述") : Localization.Translate("增产剂加速描述"));
                    sectionCnt += Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                    actualIncLv += 17 * Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                    extraDescNum++;
                    // Further notes depend on the heat value, on specific item ids and on the ammo
                    // type; each one takes the next incExtraDescText slot.
                    if (itemProto.HeatValue > 0L && itemProto.ID != 2207)
                    {
                        incExtraDescText[extraDescNum].gameObject.SetActive(true);
                        incExtraDescText[extraDescNum].rectTransform.anchoredPosition = new Vector2(incExtraDescText[extraDescNum].rectTransform.anchoredPosition.x, incSepLineBaseY - 12 - sectionCnt * 17);
                        incExtraDescText[extraDescNum].text = "+\u00A0" + (itemProto.Productive? Localization.Translate("增产剂燃料描述2") : (Localization.Translate("增产剂燃料描述1")));
                        if (itemProto.ID == 5206)
                            incExtraDescText[extraDescNum].text += "\r\n+\u00A0" + (Localization.Translate("增产剂燃料描述3"));
                        sectionCnt += Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                        actualIncLv += 17 * Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                        extraDescNum++;
                    }
                    if (itemProto.ID == 1209)
                    {
                        incExtraDescText[extraDescNum].gameObject.SetActive(true);
                        incExtraDescText[extraDescNum].rectTransform.anchoredPosition = new Vector2(incExtraDescText[extraDescNum].rectTransform.anchoredPosition.x, incSepLineBaseY - 12 - sectionCnt * 17);
                        incExtraDescText[extraDescNum].text = "+\u00A0" + (Localization.Translate("增产剂透镜描述"));
                        sectionCnt += Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                        actualIncLv += 17 * Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                        extraDescNum++;
                    }
                    if (itemProto.ID >= 6001 && itemProto.ID <= 6006)
                    {
                        incExtraDescText[extraDescNum].gameObject.SetActive(true);
                        incExtraDescText[extraDescNum].rectTransform.anchoredPosition = new Vector2(incExtraDescText[extraDescNum].rectTransform.anchoredPosition.x, incSepLineBaseY - 12 - sectionCnt * 17);
                        incExtraDescText[extraDescNum].text = "+\u00A0" + (Localization.Translate("增产剂矩阵描述"));
                        sectionCnt += Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                        actualIncLv += 17 * Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                        extraDescNum++;
                    }
                    if (itemProto.ID == 1141 || itemProto.ID == 1142 || itemProto.ID == 1143)
                    {
                        incExtraDescText[extraDescNum].gameObject.SetActive(true);
                        incExtraDescText[extraDescNum].rectTransform.anchoredPosition = new Vector2(incExtraDescText[extraDescNum].rectTransform.anchoredPosition.x, incSepLineBaseY - 12 - sectionCnt * 17);
                        incExtraDescText[extraDescNum].text = "+\u00A0" + (Localization.Translate("增产剂套娃描述"));
                        sectionCnt += Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                        actualIncLv += 17 * Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                        extraDescNum++;
                    }
                    if (itemProto.ID == 1131)
                    {
                        incExtraDescText[extraDescNum].gameObject.SetActive(true);
                        incExtraDescText[extraDescNum].rectTransform.anchoredPosition = new Vector2(incExtraDescText[extraDescNum].rectTransform.anchoredPosition.x, incSepLineBaseY - 12 - sectionCnt * 17);
                        incExtraDescText[extraDescNum].text = "+\u00A0" + (Localization.Translate("增产剂地基描述"));
                        sectionCnt += Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                        actualIncLv += 17 * Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                        extraDescNum++;
                    }
                    if (itemProto.AmmoType > EAmmoType.None)
                    {
                        incExtraDescText[extraDescNum].gameObject.SetActive(true);
                        incExtraDescText[extraDescNum].rectTransform.anchoredPosition = new Vector2(incExtraDescText[extraDescNum].rectTransform.anchoredPosition.x, incSepLineBaseY - 12 - sectionCnt * 17);
                        incExtraDescText[extraDescNum].text = "+\u00A0" + (Localization.Translate("增产剂弹药描述"));
                        sectionCnt += Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                        actualIncLv += 17 * Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                        extraDescNum++;
                    }
                }
                else
                {
                    // With no points, a single note about having none replaces the level rows,
                    // followed by a subset of the same item notes.
                    actualIncLv += 2;
                    incExtraDescText[extraDescNum].gameObject.SetActive(true);
                    incExtraDescText[extraDescNum].rectTransform.anchoredPosition = new Vector2(incExtraDescText[extraDescNum].rectTransform.anchoredPosition.x, incSepLineBaseY - 10 - sectionCnt * 17);
                    incExtraDescText[extraDescNum].text = "+\u00A0" + (itemProto.Productive ? Localization.Translate("无增产点描述1") : Localization.Translate("无增产点描述2"));
                    sectionCnt += Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                    actualIncLv += 17 * Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                    extraDescNum++;
                    if (itemProto.HeatValue > 0L && itemProto.ID != 2207)
                    {
                        incExtraDescText[extraDescNum].gameObject.SetActive(true);
                        incExtraDescText[extraDescNum].rectTransform.anchoredPosition = new Vector2(incExtraDescText[extraDescNum].rectTransform.anchoredPosition.x, incSepLineBaseY - 12 - sectionCnt * 17);
                        incExtraDescText[extraDescNum].text = "+\u00A0" + (itemProto.Productive? Localization.Translate("增产剂燃料描述2") : (Localization.Translate("增产剂燃料描述1")));
                        if (itemProto.ID == 5206)
                            incExtraDescText[extraDescNum].text += "\r\n+\u00A0" + (Localization.Translate("增产剂燃料描述3"));
                        sectionCnt += Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                        actualIncLv += 17 * Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                        extraDescNum++;
                    }
                    if (itemProto.ID == 1209)
                    {
                        incExtraDescText[extraDescNum].gameObject.SetActive(true);
                        incExtraDescText[extraDescNum].rectTransform.anchoredPosition = new Vector2(incExtraDescText[extraDescNum].rectTransform.anchoredPosition.x, incSepLineBaseY - 12 - sectionCnt * 17);
                        incExtraDescText[extraDescNum].text = "+\u00A0" + (Localization.Translate("增产剂透镜描述"));
                        sectionCnt += Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                        actualIncLv += 17 * Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                        extraDescNum++;
                    }
                    if (itemProto.ID >= 6001 && itemProto.ID <= 6006)
                    {
                        incExtraDescText[extraDescNum].gameObject.SetActive(true);
                        incExtraDescText[extraDescNum].rectTransform.anchoredPosition = new Vector2(incExtraDescText[extraDescNum].rectTransform.anchoredPosition.x, incSepLineBaseY - 12 - sectionCnt * 17);
                        incExtraDescText[extraDescNum].text = "+\u00A0" + (Localization.Translate("增产剂矩阵描述"));
                        sectionCnt += Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                        actualIncLv += 17 * Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                        extraDescNum++;
                    }
                }
                // A general hint closes the item's inc section in both the points and no-points
                // cases.
                incExtraDescText[extraDescNum].gameObject.SetActive(true);
                incExtraDescText[extraDescNum].rectTransform.anchoredPosition = new Vector2(incExtraDescText[extraDescNum].rectTransform.anchoredPosition.x, incSepLineBaseY - 12 - sectionCnt * 17);
                incExtraDescText[extraDescNum].text = (Localization.Translate("增产剂通用提示"));
                sectionCnt += Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                actualIncLv += 17 * Mathf.CeilToInt(incExtraDescText[extraDescNum].preferredHeight / 25);
                extraDescNum++;
            }
        }
        
        // sectionCnt_2 is the number of recipe entries shown. maxEntryLen is the widest entry in
        // slots, counting results, ingredients and one more.
        int sectionCnt_2 = 0;
        int maxEntryLen = 0;
        if (list != null && list.Count > 0)
        {
            if (this.recipeEntryArr == null)
            {
                // The cache has 32 slots, so at most 32 recipes can be laid out.
                this.recipeEntryArr = new UIRecipeEntry[32];
            }
            // Slot 0 is the template itself; clones for slots 1 and up are made under this
            // transform on first need and reused afterwards.
            this.recipeEntryArr[0] = this.recipeEntry;
            maxEntryLen = list[0].Results.Length + list[0].Items.Length + 1;
            for (int j = 1; j < list.Count; j++)
            {
                if (this.recipeEntryArr[j] == null)
                {
                    this.recipeEntryArr[j] = Instantiate<UIRecipeEntry>(this.recipeEntry, base.transform);
                }
                this.recipeEntryArr[j].SetRecipe(list[j]);
                // Entries stack 40 pixels apart below the inc section, starting 8 pixels under its
                // bottom.
                this.recipeEntryArr[j].rectTrans.anchoredPosition = new Vector2(12f, (float)(incSepLineBaseY - j * 40 - 8 - actualIncLv));
                this.recipeEntryArr[j].gameObject.SetActive(true);
                int num16 = list[j].Results.Length + list[j].Items.Length + 1;
                if (maxEntryLen < num16)
                {
                    maxEntryLen = num16;
                }
            }
            this.recipeEntry.SetRecipe(list[0]);
            this.recipeEntry.rectTrans.anchoredPosition = new Vector2(12f, (float)(incSepLineBaseY - 8 - actualIncLv));
            this.recipeEntry.gameObject.SetActive(true);
            sectionCnt_2 = list.Count;
            this.sepLine.gameObject.SetActive(true);
            // The separator marks the bottom of the inc section, directly above the first recipe.
            this.sepLine.anchoredPosition = new Vector2(12f, (float)(incSepLineBaseY - actualIncLv));
        }
        else
        {
            this.sepLine.gameObject.SetActive(false);
        }
        // The recipe width is 290 by default, or 40 per slot plus 30 at 7 or more slots (8 slots
        // gives 350); the larger of this and the text width num6 is used.
        int num17 = 290;
        if (maxEntryLen >= 7)
        {
            num17 = maxEntryLen * 40 + 30;
        }
        // Entries from index sectionCnt_2 onward are hidden; with no recipe list this hides all of
        // them, template included.
        if (this.recipeEntryArr != null)
        {
            for (int k = sectionCnt_2; k < this.recipeEntryArr.Length; k++)
            {
                if (this.recipeEntryArr[k] != null)
                {
                    this.recipeEntryArr[k].gameObject.SetActive(false);
                }
            }
        }
        // The height below the section is 4 with no recipes, or 40 per entry plus 20 with recipes;
        // -incSepLineBaseY adds everything above it. Width and height are then rounded down to
        // even numbers, so 351 becomes 350.
        int num18 = -incSepLineBaseY + ((sectionCnt_2 == 0) ? (flag3? 4 : 4) : (sectionCnt_2 * 40 + 20));
        num18 /= 2;
        num18 *= 2;
        if (num17 < num6)
        {
            num17 = num6;
        }
        num17 /= 2;
        num17 *= 2;
        actualIncLv /= 2;
        actualIncLv *= 2;
        this.trans.sizeDelta = new Vector2((float)num17, (float)(num18 + actualIncLv));
        // Reparenting keeps the world position, so the anchored position is re-expressed in the
        // tip root's space before the bounds check.
        this.trans.SetParent(UIRoot.instance.itemTipTransform, true);
        // The tip rect is offset by anchorMin times the root size plus anchoredPosition, which
        // gives coordinates from the root's lower-left corner. Each side that sticks out then adds
        // a shift back inside; for example, xMax 1930 against width 1920 shifts x by -10.
        Rect rect = UIRoot.instance.itemTipTransform.rect;
        float num19 = (float)((int)Math.Round((double)rect.width));
        float num20 = (float)((int)Math.Round((double)rect.height));
        float num21 = this.trans.anchorMin.x * num19 + this.trans.anchoredPosition.x;
        float num22 = this.trans.anchorMin.y * num20 + this.trans.anchoredPosition.y;
        Rect rect2 = this.trans.rect;
        rect2.x += num21;
        rect2.y += num22;
        Vector2 vector = Vector2.zero;
        if (rect2.xMin < 0f)
        {
            vector.x -= rect2.xMin;
        }
        if (rect2.yMin < 0f)
        {
            vector.y -= rect2.yMin;
        }
        // If the tip is wider than the root, both the left and right corrections apply and sum.
        if (rect2.xMax > num19)
        {
            vector.x -= rect2.xMax - num19;
        }
        if (rect2.yMax > num20)
        {
            vector.y -= rect2.yMax - num20;
        }
        this.trans.anchoredPosition += vector;
        this.posAdjustOffset = vector;
        // The position is rounded to whole pixels, and the scale is reset to 1 after the
        // reparenting.
        this.trans.anchoredPosition = new Vector2((float)((int)Math.Round((double)this.trans.anchoredPosition.x)), (float)((int)Math.Round((double)this.trans.anchoredPosition.y)));
        this.trans.localScale = new Vector3(1f, 1f, 1f);
    }

    /// <summary>
    /// Instantiates the configured prefab under parent and passes every argument unchanged to
    /// SetTip.
    /// </summary>
    public static UIItemTip Create(int itemId, int corner, Vector2 offset, Transform parent, int itemCount, int incCount, UIButton.ItemTipType type, bool cannothand = false, bool cannotInc = false, bool isRecipe = false, bool isSign = false)
    {
        UIItemTip uiItemTip = Instantiate<UIItemTip>(Configs.builtin.uiItemTipPrefab, parent);
        uiItemTip.SetTip(itemId, corner, offset, parent, itemCount, incCount, type, cannothand, cannotInc, isRecipe, isSign);
        return uiItemTip;
    }

    /// <summary>
    /// Formats large level-row counts by passing a nine-space builder and width 8 to
    /// StringBuilderUtility.WriteKMG and returning the builder's text.
    /// </summary>
    private string WriteKMG(int value)
    {
        StringBuilder sb = new StringBuilder("         ", 12);
        StringBuilderUtility.WriteKMG(sb, 8, value, false);
        return sb.ToString();
    }

    /// <summary>
    /// Clears the shown id and the handmake flag, so showingItemId reads 0 while the tip is
    /// disabled.
    /// </summary>
    private void OnDisable()
    {
        this.showingItemId = 0;
        this.cannotHandmake = false;
    }
}
