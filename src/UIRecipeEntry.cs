/*
 * Lays out one recipe row in up to seven icon slots, each 40 units right of the previous one.
 * Result icons come first, then the arrow with a time or percentage label, then ingredient icons;
 * any unused slots are hidden.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIRecipeEntry : MonoBehaviour
{
    public RectTransform rectTrans;
    public Image[] icons;
    public Text[] countTexts;
    public RectTransform arrow;
    public Text timeText;
    public Text asmText;

    public void SetRecipe(RecipeProto recipe)
    {
        int i = 0;
        int iconX = 0;
        
        // The slot counter i is shared by both loops, so results use slots first and ingredients
        // are cut off once seven slots are taken.
        for (int j = 0; j < recipe.Results.Length && i < 7; j++, i++)
        {
            var item = LDB.items.Select(recipe.Results[j]);
            if (item != null)
            {
                icons[i].sprite = item.iconSprite;
            }
            else
            {
                icons[i].sprite = null;
            }
            countTexts[i].text = recipe.ResultCounts[j].ToString();
            icons[i].rectTransform.anchoredPosition = new Vector2(iconX, 0f);
            icons[i].gameObject.SetActive(true);
            iconX += 40;
        }

        // The arrow sits in the 40-unit gap after the results; with 2 results it is at 80 and
        // ingredients start at 120.
        arrow.anchoredPosition = new Vector2(iconX, -27f);
        if (recipe.Type == ERecipeType.Fractionate)
        {
            // For fractionation this shows result count over item count as a percent, e.g. 1 and
            // 100 give "1%"; otherwise TimeSpend divided by 60 is shown in seconds, so 120 shows
            // "2 s".
            timeText.text = ((float)recipe.ResultCounts[0] / (float)recipe.ItemCounts[0] * 100f).ToString() + "%";
        }
        else
        {
            timeText.text = (recipe.TimeSpend / 60f).ToString() + " s";
        }
        iconX += 40;

        for (int j = 0; j < recipe.Items.Length && i < 7; j++, i++)
        {
            var item = LDB.items.Select(recipe.Items[j]);
            if (item != null)
            {
                icons[i].sprite = item.iconSprite;
            }
            else
            {
                icons[i].sprite = null;
            }
            if (recipe.Type == ERecipeType.Fractionate)
            {
                // Fractionation ingredients always display a count of 1 rather than ItemCounts.
                countTexts[i].text = "1";
            }
            else
            {
                countTexts[i].text = recipe.ItemCounts[j].ToString();
            }
            icons[i].rectTransform.anchoredPosition = new Vector2(iconX, 0f);
            icons[i].gameObject.SetActive(true);
            iconX += 40;
        }

        for (int j = i; j < 7; j++)
        {
            icons[j].gameObject.SetActive(false);
        }
    }
}
