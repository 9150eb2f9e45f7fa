/*
 * Shows a side panel listing the items held in the player's mecha lab, and slides it in and out as
 * visibility changes. DetermineVisible eases posx toward 1 or 0 and opens or closes the panel when
 * posx crosses 0.005; SetPosX turns posx into the group's horizontal offset. While the panel is
 * open, _OnUpdate makes sure there is one UIMechaLabItem row for each item the current tech needs
 * (when auto-manage is on) and for each item with stored points. It then drops entries whose rows
 * have destroyed themselves and stacks the rest by ascending item id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIMechaLab : ManualBehaviour
{
	protected override void _OnCreate()
	{
		// A sorted dictionary keeps rows ordered by item id, and that order sets their vertical
		// positions in _OnUpdate.
		this.labItems = new SortedDictionary<int, UIMechaLabItem>();
	}

	protected override void _OnDestroy()
	{
	}

	protected override bool _OnInit()
	{
		this.lab = GameMain.mainPlayer.mecha.lab;
		this.labItems.Clear();
		this.uiGame = UIRoot.instance.uiGame;
		return true;
	}

	protected override void _OnFree()
	{
		foreach (KeyValuePair<int, UIMechaLabItem> keyValuePair in this.labItems)
		{
			// Unity's null check skips rows that have already destroyed their own game object.
			if (!(keyValuePair.Value == null))
			{
				UnityEngine.Object.Destroy(keyValuePair.Value.gameObject);
			}
		}
		this.labItems.Clear();
		this.lab = null;
		this.uiGame = null;
	}

	protected override void _OnRegEvent()
	{
		this.supplyButton.button.onClick.AddListener(new UnityAction(this.OnSupplyButtonClick));
	}

	protected override void _OnUnregEvent()
	{
		// A new delegate to the same method on the same target compares equal, so this removes the
		// listener added in _OnRegEvent.
		this.supplyButton.button.onClick.RemoveListener(new UnityAction(this.OnSupplyButtonClick));
	}

	protected override void _OnOpen()
	{
		this.SetPosX();
	}

	protected override void _OnClose()
	{
		// Zeroing posx snaps the group straight back to its hidden offset instead of easing it
		// out.
		this.posx = 0f;
		this.SetPosX();
	}

	private void SetPosX()
	{
		RectTransform rectTransform = this.miniLabGroup;
		Vector2 anchoredPosition = rectTransform.anchoredPosition;
		// posx 0 puts the group at x = -220, posx 1 at 0, and posx 0.5 at -110.
		anchoredPosition.x = -220f * (1f - this.posx);
		anchoredPosition.y = (float)(this.uiGame.techTree.active ? -225 : -150);
		rectTransform.anchoredPosition = anchoredPosition;
	}

	public bool DetermineVisible()
	{
		GameHistoryData history = GameMain.history;
		// The panel should show only if the player is alive and the lab holds items or a tech is
		// being researched. Without auto-manage it still needs the tech tree open, and the Z
		// screen hides it unless the tech tree is open.
		bool flag = GameMain.mainPlayer.isAlive && (this.lab.itemPoints.items.Count > 0 || history.currentTech > 0);
		if (!history.autoManageLabItems && !this.uiGame.techTree.active)
		{
			flag = false;
		}
		if (this.uiGame.inZScreen && !this.uiGame.techTree.active)
		{
			flag = false;
		}
		if (flag)
		{
			// posx eases toward its target at rate 15, so the panel slides rather than jumps.
			this.posx = Lerp.Tween(this.posx, 1f, 15f);
		}
		else
		{
			this.posx = Lerp.Tween(this.posx, 0f, 15f);
		}
		// Using a small threshold keeps the panel open until the slide-out has nearly finished, so
		// _Close does not cut the animation short.
		bool flag2 = this.posx >= 0.005f;
		if (this.active && !flag2)
		{
			this._Close();
		}
		else if (!this.active && flag2)
		{
			this._Open();
		}
		return flag2;
	}

	protected override void _OnUpdate()
	{
		this.SetPosX();
		GameHistoryData history = GameMain.history;
		TechProto techProto = LDB.techs.Select(history.currentTech);
		if (history.autoManageLabItems && techProto != null)
		{
			// With auto-manage on, every item the current tech consumes gets a row, even if the
			// lab holds none of it.
			for (int i = 0; i < techProto.Items.Length; i++)
			{
				int num = techProto.Items[i];
				if (!this.labItems.ContainsKey(num))
				{
					UIMechaLabItem uimechaLabItem = UnityEngine.Object.Instantiate<UIMechaLabItem>(this.labItemPrefab, this.labItemPrefab.transform.parent);
					uimechaLabItem.transform.localScale = Vector3.one;
					uimechaLabItem.SetItem(num);
					this.labItems.Add(num, uimechaLabItem);
				}
			}
		}
		foreach (KeyValuePair<int, int> keyValuePair in this.lab.itemPoints.items)
		{
			if (!this.labItems.ContainsKey(keyValuePair.Key))
			{
				UIMechaLabItem uimechaLabItem2 = UnityEngine.Object.Instantiate<UIMechaLabItem>(this.labItemPrefab, this.labItemPrefab.transform.parent);
				uimechaLabItem2.transform.localScale = Vector3.one;
				uimechaLabItem2.SetItem(keyValuePair.Key);
				this.labItems.Add(keyValuePair.Key, uimechaLabItem2);
			}
		}
		// Destroyed rows are collected first and removed afterwards, because a dictionary cannot
		// be changed while it is being enumerated.
		this._tmp_ints.Clear();
		foreach (KeyValuePair<int, UIMechaLabItem> keyValuePair2 in this.labItems)
		{
			if (keyValuePair2.Value == null)
			{
				this._tmp_ints.Add(keyValuePair2.Key);
			}
		}
		foreach (int key in this._tmp_ints)
		{
			this.labItems.Remove(key);
		}
		int num2 = 0;
		// Rows get yTarget 0, -50, -100 and so on. With three rows num2 ends at -150, so the
		// background aims for a height of 250; with none it aims for 100.
		foreach (KeyValuePair<int, UIMechaLabItem> keyValuePair3 in this.labItems)
		{
			keyValuePair3.Value.yTarget = (float)num2;
			num2 -= 50;
		}
		Vector2 a = new Vector2(this.miniLabBg.sizeDelta.x, (float)(-(float)num2 + 100));
		if (a.y < 100f)
		{
			a.y = 100f;
		}
		this.miniLabBg.sizeDelta = Lerp.Tween(this.miniLabBg.sizeDelta, a, 15f);
		// The button's highlight and icon mirror the auto-manage flag on every update.
		this.supplyButton.highlighted = history.autoManageLabItems;
		this.supplyToggleIcon.sprite = (history.autoManageLabItems ? this.toggleOnSprite : this.toggleOffSprite);
	}

	public void OnSupplyButtonClick()
	{
		// Toggling is ignored while the game is paused in fullscreen.
		if (GameMain.isFullscreenPaused)
		{
			return;
		}
		GameMain.history.autoManageLabItems = !GameMain.history.autoManageLabItems;
	}

	[SerializeField]
	public RectTransform miniLabGroup;

	[SerializeField]
	public RectTransform miniLabBg;

	[SerializeField]
	public UIButton supplyButton;

	[SerializeField]
	public Image supplyToggleIcon;

	[SerializeField]
	public Sprite toggleOnSprite;

	[SerializeField]
	public Sprite toggleOffSprite;

	[SerializeField]
	public UIMechaLabItem labItemPrefab;

	private MechaLab lab;

	private SortedDictionary<int, UIMechaLabItem> labItems;

	private UIGame uiGame;

	[NonSerialized]
	public UITechNode centerViewNode;

	/// <summary>
	/// Slide progress: 0 is fully hidden, 1 is fully shown.
	/// </summary>
	private float posx;

	/// <summary>
	/// A scratch list reused on every update to hold the keys of destroyed rows.
	/// </summary>
	private List<int> _tmp_ints = new List<int>();
}
