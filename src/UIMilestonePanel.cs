/*
 * Builds and runs the milestone map inside the statistics window. On init it clones one line and
 * one item per milestone from the templates and places each by where its map position falls. Both
 * are stored at index id minus one. Unlock events refresh that pair, and opening the panel
 * recounts overall progress. Each update reads hoveringId and advances timers that delay showing
 * and hiding one shared tip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class UIMilestonePanel : ManualBehaviour
{
	protected override void _OnCreate()
	{
		// Both arrays are sized by the milestone table length and indexed by id minus one, so id 1
		// lands in slot 0.
		int num = LDB.milestones.dataArray.Length;
		this.items = new UIMilestoneItem[num];
		this.lines = new UIMilestoneLine[num];
	}

	protected override void _OnDestroy()
	{
		this.items = null;
		this.lines = null;
	}

	protected override bool _OnInit()
	{
		// The screen-space centre is the reference position for every line's shader; _OnUpdate
		// recomputes it each frame so it follows camera or layout changes.
		this.centerPos = RectTransformUtility.WorldToScreenPoint(this.uiCamera, this.center.transform.position);
		foreach (KeyValuePair<int, MilestoneData> keyValuePair in GameMain.data.milestoneSystem.milestoneDatas)
		{
			this.CreateLinesAndItems(keyValuePair.Value.protoId);
		}
		// The tip is created once and kept at alpha 0; SetAsLastSibling draws it above the other
		// children of cpu.
		if (this.tip == null)
		{
			this.tip = Object.Instantiate<UIMilestoneTip>(this.tipPrefab, this.cpu.transform);
			this.tip.canvasGroup.alpha = 0f;
			this.tip.transform.SetAsLastSibling();
		}
		return base._OnInit();
	}

	protected override void _OnFree()
	{
		// Destroys the clones made during init; the arrays themselves stay allocated until
		// _OnDestroy.
		foreach (UIMilestoneItem uimilestoneItem in this.items)
		{
			Object.Destroy(uimilestoneItem.gameObject);
		}
		foreach (UIMilestoneLine uimilestoneLine in this.lines)
		{
			Object.Destroy(uimilestoneLine.gameObject);
		}
		if (this.tip != null)
		{
			Object.Destroy(this.tip.gameObject);
			this.tip = null;
		}
	}

	protected override void _OnUpdate()
	{
		// A positive hoveringId builds up the open delay. A negative one builds up the close
		// delay, but only while the tip is showing. Zero advances neither timer.
		if (this.hoveringId > 0)
		{
			this.hoverTime += Time.deltaTime;
		}
		else if (this.hoveringId < 0 && this.tip.isActiveAndEnabled)
		{
			this.closeCountDown += Time.deltaTime;
		}
		this.centerPos = RectTransformUtility.WorldToScreenPoint(this.uiCamera, this.center.transform.position);
		this.UpdateTip();
	}

	protected override void _OnRegEvent()
	{
		GameMain.data.milestoneSystem.onUnlockMilestone += new Action<int>(this.OnMilestoneChange);
	}

	protected override void _OnUnregEvent()
	{
		GameMain.data.milestoneSystem.onUnlockMilestone -= new Action<int>(this.OnMilestoneChange);
	}

	protected override void _OnOpen()
	{
		this.SetOverallProgress();
	}

	protected override void _OnClose()
	{
		// The tip is hidden at once and both ids are reset, so an old tip does not reappear when
		// the panel reopens.
		if (this.tip != null && this.tip.isActiveAndEnabled)
		{
			this.tip.showingMilestoneId = -1;
			this.tip.gameObject.SetActive(false);
			this.hoverTime = 0f;
		}
		this.hoveringId = -1;
		foreach (UIMilestoneItem uimilestoneItem in this.items)
		{
			uimilestoneItem.EndAnimation();
		}
	}

	public void CreateLinesAndItems(int milestoneId)
	{
		// Clones are parented beside their templates, so they share the template's container and
		// anchoredPosition space.
		UIMilestoneLine uimilestoneLine = Object.Instantiate<UIMilestoneLine>(this.linePrefab, this.linePrefab.transform.parent);
		UIMilestoneItem uimilestoneItem = Object.Instantiate<UIMilestoneItem>(this.itemPrefab, this.itemPrefab.transform.parent);
		uimilestoneItem.SetMilestoneData(milestoneId);
		Vector2 position = LDB.milestones.Select(milestoneId).Position;
		float x = position.x;
		float y = position.y;
		// Branch order matters: right edge (x > 690) wins first, then top (y > 516), bottom (y <
		// 270), then left (x < 420). Position (700, 600) takes the right branch. A position such
		// as (500, 400) matches none and gets no anchored position, tip corner or SetLine call.
		// Corner values feed the pivot switch in UIMilestoneTip.
		if (x > 690f)
		{
			uimilestoneLine.selfRect.anchoredPosition = new Vector2(649f, 292f);
			uimilestoneItem.tipCorner = 1;
			uimilestoneItem.tipOffset = new Vector2(-5f, 100f);
			uimilestoneLine.SetLine(milestoneId, true);
		}
		else if (y > 516f)
		{
			uimilestoneLine.selfRect.anchoredPosition = new Vector2(441f, 488f);
			uimilestoneItem.tipCorner = 2;
			uimilestoneItem.tipOffset = new Vector2(20f, -5f);
			uimilestoneLine.SetLine(milestoneId, false);
		}
		else if (y < 270f)
		{
			uimilestoneLine.selfRect.anchoredPosition = new Vector2(441f, 18f);
			uimilestoneItem.tipCorner = 8;
			uimilestoneItem.tipOffset = new Vector2(20f, 45f);
			uimilestoneLine.SetLine(milestoneId, false);
		}
		else if (x < 420f)
		{
			uimilestoneLine.selfRect.anchoredPosition = new Vector2(0f, 292f);
			uimilestoneItem.tipCorner = 3;
			uimilestoneItem.tipOffset = new Vector2(45f, 100f);
			uimilestoneLine.SetLine(milestoneId, true);
		}
		this.items[milestoneId - 1] = uimilestoneItem;
		this.lines[milestoneId - 1] = uimilestoneLine;
	}

	/// <summary>
	/// Receives the unlocked milestone's id from onUnlockMilestone and refreshes only that item and
	/// its line; the progress text is recounted on the next open.
	/// </summary>
	public void OnMilestoneChange(int milestoneId)
	{
		this.items[milestoneId - 1].Refresh();
		this.lines[milestoneId - 1].Refresh();
	}

	public void SetOverallProgress()
	{
		int num = 0;
		// Counts entries with a positive unlockTick. For example, 7 of 12 shows "7 / 12" in dim
		// white, while 12 of 12 shows the logo and a blue tint.
		foreach (KeyValuePair<int, MilestoneData> keyValuePair in GameMain.data.milestoneSystem.milestoneDatas)
		{
			if (keyValuePair.Value.unlockTick > 0L)
			{
				num++;
			}
		}
		this.overallProgress.text = num.ToString() + " / " + GameMain.data.milestoneSystem.milestoneDatas.Count.ToString();
		if (num == GameMain.data.milestoneSystem.milestoneDatas.Count)
		{
			this.logo.gameObject.SetActive(true);
			this.overallProgress.color = new Color(0.4009f, 0.5994f, 1f, 0.85f);
			return;
		}
		this.logo.gameObject.SetActive(false);
		this.overallProgress.color = new Color(1f, 1f, 1f, 0.5f);
	}

	public void HighlightMilestone(int milestoneId)
	{
		// If the statistics window is closed, other windows are shut and the production window is
		// opened first. Then the scroll resets to the top, the item highlights and tab 0 is
		// selected.
		if (!this.uiStatWindow.active)
		{
			this.uiGame.ShutAllFunctionWindow();
			this.uiGame.ShutPlayerInventory();
			this.uiGame.OpenProductionWindow();
		}
		this.scrollViewConent.anchoredPosition = new Vector2(0f, 0f);
		this.items[milestoneId - 1].Highlight();
		this.uiStatWindow.OnTabButtonClick(0);
	}

	public void UpdateTip()
	{
		// If the tip is already visible, hovering a different item retargets it without forcing
		// position, so it glides over. If it is hidden, it opens only after 0.3 s of hover and
		// snaps into place.
		if (this.hoveringId > 0)
		{
			UIMilestoneItem uimilestoneItem = this.items[this.hoveringId - 1];
			if (this.tip != null && this.tip.isActiveAndEnabled)
			{
				if (this.tip.showingMilestoneId != this.hoveringId)
				{
					this.tip.Open(uimilestoneItem, false);
					return;
				}
			}
			else if (this.hoverTime >= 0.3f)
			{
				if (this.tip == null)
				{
					this.tip = Object.Instantiate<UIMilestoneTip>(this.tipPrefab, this.cpu.transform);
				}
				if (!this.tip.gameObject.activeSelf)
				{
					this.tip.Open(uimilestoneItem, true);
					return;
				}
			}
		}
		else if (this.hoveringId < 0 && this.closeCountDown > 0.3f && this.tip != null && this.tip.isActiveAndEnabled)
		{
			this.tip.fadeTarget = 0f;
			this.hoverTime = 0f;
			this.closeCountDown = 0f;
		}
	}

	[SerializeField]
	public UIGame uiGame;

	[SerializeField]
	public UIStatisticsWindow uiStatWindow;

	[SerializeField]
	public UIMilestoneLine linePrefab;

	[SerializeField]
	public UIMilestoneItem itemPrefab;

	[SerializeField]
	public UIMilestoneTip tipPrefab;

	[SerializeField]
	public GameObject cpu;

	[SerializeField]
	public Text overallProgress;

	[SerializeField]
	public RectTransform scrollViewConent;

	[SerializeField]
	public RectTransform center;

	[SerializeField]
	public Image logo;

	[SerializeField]
	public Vector2 centerPos;

	[SerializeField]
	public Camera uiCamera;

	public UIMilestoneItem[] items;

	public UIMilestoneLine[] lines;

	private float hoverTime;

	private float closeCountDown;

	private const float openDelay = 0.3f;

	private const float closeDelay = 0.3f;

	/// <summary>
	/// A positive value is the hovered milestone id; a negative value means none is hovered.
	/// </summary>
	public int hoveringId;

	private UIMilestoneTip tip;
}
