/*
 * Builds and lays out a translated tooltip. Create instantiates the prefab under the given parent
 * and calls SetTip. SetTip positions the tip against one of nine anchor points of that parent and
 * sizes it from the text's preferred sizes. It then moves the tip into one of the UI root's tip
 * layers, keeping its world position so it stays where it was placed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIButtonTip : MonoBehaviour
{
	/// <summary>
	/// Both SetParent calls keep world position, so the offset is applied in the caller's parent
	/// space before the tip moves into a tip layer.
	/// </summary>
	public void SetTip(bool topLevel, string title, string subText, int corner, Vector2 offset, int width, Transform parent, string titleFormatStr, string subTextFormatStr)
	{
		this.trans.SetParent(parent, true);
		if (title == null)
		{
			title = "";
		}
		if (subText == null)
		{
			subText = "";
		}
		if (!string.IsNullOrEmpty(title))
		{
			title = string.Format(Localization.Translate(title), titleFormatStr);
		}
		if (!string.IsNullOrEmpty(subText))
		{
			subText = string.Format(Localization.Translate(subText), subTextFormatStr);
		}
		this.titleComp.text = title;
		this.subTextComp.text = subText;
		Vector2 anchorMax;
		Vector2 pivot;
		// Corners 1–3 anchor to the bottom edge, 4–6 to the vertical middle and 7–9 to the top
		// edge, each row going left, centre, right; any other value centres the tip. The pivot is
		// the opposite point, so the tip extends outward. For example, corner 1 puts the tip's
		// top-right at the parent's bottom-left.
		switch (corner)
		{
		case 1:
			anchorMax = new Vector2(0f, 0f);
			pivot = new Vector2(1f, 1f);
			break;
		case 2:
			anchorMax = new Vector2(0.5f, 0f);
			pivot = new Vector2(0.5f, 1f);
			break;
		case 3:
			anchorMax = new Vector2(1f, 0f);
			pivot = new Vector2(0f, 1f);
			break;
		case 4:
			anchorMax = new Vector2(0f, 0.5f);
			pivot = new Vector2(1f, 0.5f);
			break;
		case 5:
			anchorMax = new Vector2(0.5f, 0.5f);
			pivot = new Vector2(0.5f, 0.5f);
			break;
		case 6:
			anchorMax = new Vector2(1f, 0.5f);
			pivot = new Vector2(0f, 0.5f);
			break;
		case 7:
			anchorMax = new Vector2(0f, 1f);
			pivot = new Vector2(1f, 0f);
			break;
		case 8:
			anchorMax = new Vector2(0.5f, 1f);
			pivot = new Vector2(0.5f, 0f);
			break;
		case 9:
			anchorMax = new Vector2(1f, 1f);
			pivot = new Vector2(0f, 0f);
			break;
		default:
			anchorMax = new Vector2(0.5f, 0.5f);
			pivot = new Vector2(0.5f, 0.5f);
			break;
		}
		this.trans.anchorMax = (this.trans.anchorMin = anchorMax);
		this.trans.pivot = pivot;
		this.trans.anchoredPosition = offset;
		// With a zero or negative width the tip fits its text, and preferred sizes are rounded
		// down to even numbers. A title 101.7 wide gives 100. With an empty sub text the height is
		// 0+18+20 = 38, and the width is 100+24+2 = 126.
		if (width <= 0)
		{
			int num = (int)(this.titleComp.preferredWidth / 2f) * 2;
			int num2 = (int)(this.subTextComp.preferredWidth / 2f) * 2;
			int num3 = (int)(this.subTextComp.preferredHeight / 2f) * 2;
			if (num2 == 0)
			{
				num3 = 0;
			}
			width = Math.Max(num, num2);
			int num4 = num3 + 18;
			this.trans.sizeDelta = new Vector2((float)(width + 24 + 2), (float)(num4 + 20));
			num3 = (int)(this.subTextComp.preferredHeight / 2f) * 2;
			if (num2 == 0)
			{
				num3 = 0;
			}
			num4 = num3 + 18;
			this.trans.sizeDelta = new Vector2((float)(width + 24 + 2), (float)(num4 + 20));
		}
		else
		{
			// The given width is made even and never narrower than the title. For example, 135
			// becomes 134; a 150-wide title makes it 150, so the rect is 174 wide.
			width = width / 2 * 2;
			int num5 = (int)(this.titleComp.preferredWidth / 2f) * 2;
			int num6 = (int)(this.subTextComp.preferredWidth / 2f) * 2;
			width = Math.Max(num5, width);
			this.trans.sizeDelta = new Vector2((float)(width + 24), this.trans.sizeDelta.y);
			int num7 = (int)(this.subTextComp.preferredHeight / 2f) * 2;
			if (num6 == 0)
			{
				num7 = 0;
			}
			int num8 = num7 + 18;
			this.trans.sizeDelta = new Vector2((float)(width + 24), (float)(num8 + 20));
		}
		// A title with no sub text is drawn grey.
		if (string.IsNullOrEmpty(subText))
		{
			this.titleComp.color = new Color32(150, 150, 150, byte.MaxValue);
		}
		RectTransform parent2 = null;
		if (topLevel)
		{
			parent2 = UIRoot.instance.buttonTopTipTransform;
		}
		else
		{
			parent2 = UIRoot.instance.buttonTipTransform;
		}
		this.trans.SetParent(parent2, true);
		// Truncates the position to whole units after reparenting.
		this.trans.anchoredPosition = new Vector2((float)((int)this.trans.anchoredPosition.x), (float)((int)this.trans.anchoredPosition.y));
		this.trans.localRotation = Quaternion.identity;
		this.trans.localScale = new Vector3(1f, 1f, 1f);
	}

	public static UIButtonTip Create(bool topLevel, string title, string subText, int corner, Vector2 offset, int width, Transform parent, string titleFormatStr, string subTextFormatStr)
	{
		UIButtonTip uibuttonTip = UnityEngine.Object.Instantiate<UIButtonTip>(Configs.builtin.uiButtonTipPrefab, parent);
		uibuttonTip.SetTip(topLevel, title, subText, corner, offset, width, parent, titleFormatStr, subTextFormatStr);
		return uibuttonTip;
	}

	[SerializeField]
	public Text titleComp;

	[SerializeField]
	public Text subTextComp;

	[SerializeField]
	public RectTransform trans;
}
