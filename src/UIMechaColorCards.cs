/*
 * Shows a row of color swatches for chosen slots of a color array and lets the user edit them
 * through a shared color picker. colorTarget is either a Color32 array indexed by slot or a
 * two-dimensional array whose row is chosen by targetIndex; GetTargetColor and SetTargetColor hide
 * that difference. Opening lays out the swatches and paints them, and each update reapplies the
 * read-only state, ticks the picker and repaints. Clicking a swatch toggles the picker for that
 * slot, and the picker's response writes the chosen color back into the target.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIMechaColorCards : ManualBehaviour
{
	[NonSerialized]
	public object colorTarget;

	[NonSerialized]
	public int targetIndex;

	public RectTransform rectTrans;

	/// <summary>
	/// Indices into colorCards and colorUsage of the swatches to show, in display order.
	/// </summary>
	public int[] usedIndex;

	public Image[] colorCards;

	public string[] colorUsage;

	public UIMechaEditorColorPicker colorPicker;

	public EHorzAlignment alignment;

	public bool pickerPosFix;

	public bool readOnly;

	private Button[] colorButton;

	private UIButton[] colorUIButtons;

	protected override void _OnCreate()
	{
		colorButton = new Button[colorCards.Length];
		colorUIButtons = new UIButton[colorCards.Length];
		for (int i = 0; i < colorButton.Length; i++)
		{
			colorButton[i] = colorCards[i].GetComponent<Button>();
			colorUIButtons[i] = colorCards[i].GetComponent<UIButton>();
			// Cards lacking a UIButton get one at creation, with no transitions and a tooltip
			// titled by that card's usage entry.
			if (colorUIButtons[i] == null)
			{
				colorUIButtons[i] = colorCards[i].gameObject.AddComponent<UIButton>();
				colorUIButtons[i].transitions = new UIButton.Transition[0];
				colorUIButtons[i].tips.delay = 0.3f;
				colorUIButtons[i].tips.tipTitle = Localization.Translate(colorUsage[i]);
				colorUIButtons[i].tips.tipText = Localization.Translate("点击打开调色板");
				colorUIButtons[i].tips.corner = 2;
				colorUIButtons[i].tips.topLevel = true;
			}
		}
	}

	protected override void _OnDestroy()
	{
		colorButton = null;
	}

	protected override void _OnOpen()
	{
		for (int i = 0; i < colorButton.Length; i++)
		{
			if (colorButton[i] != null)
			{
				colorButton[i].interactable = !readOnly;
			}
		}
		RefreshLayout();
		RefreshColorCards();
	}

	protected override void _OnClose()
	{
		UIMechaEditorColorPicker.CloseCurrent();
	}

	protected override void _OnUpdate()
	{
		for (int i = 0; i < colorButton.Length; i++)
		{
			if (colorButton[i] != null)
			{
				colorButton[i].interactable = !readOnly;
			}
		}
		if (colorPicker != null)
		{
			colorPicker._Update();
		}
		RefreshColorCards();
	}

	public void RefreshLayout()
	{
		for (int i = 0; i < colorCards.Length; i++)
		{
			colorCards[i].gameObject.SetActive(value: false);
		}
		int slot = 0;
		int count = usedIndex.Length;
		for (int j = 0; j < usedIndex.Length; j++)
		{
			int cardIndex = usedIndex[j];
			colorCards[cardIndex].gameObject.SetActive(value: true);
			colorCards[cardIndex].rectTransform.anchorMin = new Vector2((int)alignment * 0.5f, 0.5f);
			colorCards[cardIndex].rectTransform.anchorMax = new Vector2((int)alignment * 0.5f, 0.5f);
			// Cards sit 20 units apart from 15, shifted by count*10+5 per unit of alignment; with
			// alignment value 1 the anchor is centred and 3 cards land at x = -20, 0, 20.
			colorCards[cardIndex].rectTransform.anchoredPosition = new Vector2(slot * 20 + 15 - (int)alignment * (count * 10 + 5), 0.2f);
			slot++;
		}
		// Width fits the shown cards at 20 each plus 10, e.g. 70 for 3 cards.
		rectTrans.sizeDelta = new Vector2(count * 20 + 10, 26f);
	}

	public void RefreshColorCards()
	{
		for (int i = 0; i < usedIndex.Length; i++)
		{
			int cardIndex = usedIndex[i];
			Color32 targetColor = GetTargetColor(cardIndex);
			// Alpha is forced opaque so the swatch shows the color even when the stored one is
			// transparent.
			targetColor.a = byte.MaxValue;
			colorCards[cardIndex].color = targetColor;
		}
	}

	public Color32 GetTargetColor(int index)
	{
		if (colorTarget == null)
		{
			return new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
		}
		// Two-dimensional target: row targetIndex, column index.
		if (colorTarget is Color32[,])
		{
			return (colorTarget as Color32[,])[targetIndex, index];
		}
		if (colorTarget is Color32[])
		{
			return (colorTarget as Color32[])[index];
		}
		// A null target or any other type yields opaque white; SetTargetColor ignores such
		// targets.
		return new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
	}

	public void SetTargetColor(int index, Color32 color)
	{
		if (colorTarget != null)
		{
			if (colorTarget is Color32[,])
			{
				(colorTarget as Color32[,])[targetIndex, index] = color;
			}
			else if (colorTarget is Color32[])
			{
				(colorTarget as Color32[])[index] = color;
			}
		}
	}

	public void OnCardButtonClick(int _index)
	{
		// True when the picker is already open on this target and slot; it is then closed and not
		// reopened, so a second click acts as a toggle.
		bool alreadyOpen = colorPicker != null && colorPicker.target == colorTarget && colorPicker.index == _index;
		UIMechaEditorColorPicker.CloseCurrent();
		if (colorPicker != null && !alreadyOpen)
		{
			if (pickerPosFix)
			{
				colorPicker.OpenPicker(OnColorPickerResponse, colorUsage[_index], GetTargetColor(_index), colorTarget, _index);
			}
			else
			{
				// Vertical placement follows the mouse, scaled from screen pixels to the editor's
				// screen-size height.
				colorPicker.OpenPicker(Input.mousePosition.y / (float)Screen.height * UIRoot.instance.uiMechaEditor.screenSize.y, OnColorPickerResponse, colorUsage[_index], GetTargetColor(_index), colorTarget, _index);
			}
		}
	}

	private void OnColorPickerResponse(object _target, int _index)
	{
		// Ignores responses for a target this row no longer points at, such as after colorTarget
		// is reassigned while the picker is open.
		if (colorTarget == _target)
		{
			SetTargetColor(_index, colorPicker.color32);
		}
	}
}
