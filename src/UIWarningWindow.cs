/*
 * Shows the current warning signals as a grid of icons and, for the hovered or selected signal, a
 * second grid of detail items. _OnUpdate fills the signal entries each frame from the warning
 * system, reusing pooled entries and adding more when needed. It also records which entry is under
 * the mouse and sizes the window from a column limit derived from the overlay canvas width.
 * _OnLateUpdate turns that hover index into a signal id, checks the selection, asks the warning
 * system for focus detail on the chosen id and lays out the item entries the same way. _OnInit
 * must run before any update, since it is where the warning system is fetched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIWarningWindow : ManualBehaviour, IPointerUpHandler, IEventSystemHandler, IPointerDownHandler
{
	/// <summary>
	/// Zero before init or after free, which makes Determine close the window.
	/// </summary>
	public int signalCount
	{
		get
		{
			if (this.warningSystem == null)
			{
				return 0;
			}
			return this.warningSystem.warningSignalCount;
		}
	}

	/// <summary>
	/// Reflects the most recent CalcFocusDetail call made in _OnLateUpdate.
	/// </summary>
	public int itemCount
	{
		get
		{
			if (this.warningSystem == null)
			{
				return 0;
			}
			return this.warningSystem.focusDetailSignalCount;
		}
	}

	protected override void _OnCreate()
	{
		this.signalEntries = new List<UIWarningSignalEntry>();
		this.itemEntries = new List<UIWarningItemEntry>();
	}

	/// <summary>
	/// Destroys every pooled entry's game object and nulls both lists, so no update may run after
	/// this.
	/// </summary>
	protected override void _OnDestroy()
	{
		for (int i = 0; i < this.signalEntries.Count; i++)
		{
			UnityEngine.Object.Destroy(this.signalEntries[i].gameObject);
			this.signalEntries[i] = null;
		}
		this.signalEntries.Clear();
		this.signalEntries = null;
		for (int i = 0; i < this.itemEntries.Count; i++)
		{
			UnityEngine.Object.Destroy(this.itemEntries[i].gameObject);
			this.itemEntries[i] = null;
		}
		this.itemEntries.Clear();
		this.itemEntries = null;
	}

	/// <summary>
	/// Expects data to be a GameData; with anything else the cast yields null and the next line
	/// throws.
	/// </summary>
	protected override bool _OnInit()
	{
		this.gameData = (this.data as GameData);
		this.warningSystem = this.gameData.warningSystem;
		return true;
	}

	/// <summary>
	/// Clearing the selection keeps a stale signal from being re-selected after the next init.
	/// </summary>
	protected override void _OnFree()
	{
		this.gameData = null;
		this.warningSystem = null;
		this.selectedSignalId = 0;
	}

	/// <summary>
	/// Opens only if there is at least one signal, the caller allows it and the main player is
	/// alive; every other case closes, so Determine(false) always closes.
	/// </summary>
	public void Determine(bool open = true)
	{
		if (this.signalCount > 0 && open && GameMain.mainPlayer.isAlive)
		{
			this._Open();
			return;
		}
		this._Close();
	}

	protected override void _OnOpen()
	{
		// Starts 300 units up; _OnUpdate scales the position by 0.7 each frame, so it slides
		// toward the anchor: 300, 210, 147 and so on.
		this.rectTrans.anchoredPosition = new Vector2(0f, 300f);
	}

	protected override void _OnClose()
	{
		// Reset to the same offset so the next open slides in again.
		this.rectTrans.anchoredPosition = new Vector2(0f, 300f);
		this.hoverIndex = -1;
		this.hoverSignalId = 0;
		for (int i = 0; i < this.signalEntries.Count; i++)
		{
			this.signalEntries[i].gameObject.SetActive(false);
		}
		for (int i = 0; i < this.itemEntries.Count; i++)
		{
			this.itemEntries[i].gameObject.SetActive(false);
		}
	}

	protected override void _OnUpdate()
	{
		// Half the overlay width, minus 70 units per tech-queue entry plus 110, is the width left
		// for icons.
		float num = ((RectTransform)UIRoot.instance.overlayCanvas.transform).rect.width / 2f;
		float num2 = (float)(this.gameData.history.techQueueLength * 70 + 110);
		float num3 = num - num2;
		// Columns are the free width over the 46-unit icon pitch, doubled and truncated after
		// adding 0.2, then clamped to 4..16; a 500-unit half-width with 5 queued techs leaves 40,
		// giving 1, clamped to 4.
		this.colMaxIcon = (int)(num3 / 46f * 2f + 0.2);
		if (this.colMaxIcon > 16)
		{
			this.colMaxIcon = 16;
		}
		else if (this.colMaxIcon < 4)
		{
			this.colMaxIcon = 4;
		}
		this.rectTrans.anchoredPosition = this.rectTrans.anchoredPosition * 0.7f;
		// Only an entry under the mouse this frame sets the hover, so -1 reaches _OnLateUpdate
		// when nothing is hovered.
		this.hoverIndex = -1;
		int num4 = this.signalCount;
		int[] warningSignals = this.warningSystem.warningSignals;
		int[] warningCounts = this.warningSystem.warningCounts;
		for (int i = 0; i < num4; i++)
		{
			// The pool only grows: a new entry is instantiated exactly when the index reaches the
			// pool size, and surplus entries are hidden after the loop.
			if (this.signalEntries.Count == i)
			{
				UIWarningSignalEntry item = UnityEngine.Object.Instantiate<UIWarningSignalEntry>(this.signalPrefab, this.signalGroup);
				this.signalEntries.Add(item);
			}
			UIWarningSignalEntry uiwarningSignalEntry = this.signalEntries[i];
			uiwarningSignalEntry.index = i;
			uiwarningSignalEntry.signalId = (int)warningSignals[i];
			// warningCounts is indexed by signal id, not by list position.
			uiwarningSignalEntry.count = (int)warningCounts[(int)warningSignals[i]];
			uiwarningSignalEntry.UpdateLayout();
			uiwarningSignalEntry.gameObject.SetActive(true);
			// If several entries contain the mouse the last one wins; hover detection is skipped
			// while uiCam is unset.
			if (this.uiCam != null && RectTransformUtility.RectangleContainsScreenPoint(uiwarningSignalEntry.rectTrans, Input.mousePosition, this.uiCam))
			{
				this.hoverIndex = uiwarningSignalEntry.index;
			}
		}
		for (int i = num4; i < this.signalEntries.Count; i++)
		{
			this.signalEntries[i].gameObject.SetActive(false);
		}
		int num5 = this.colMaxIcon;
		// Rows are the ceiling of count over columns; with zero signals C# integer division gives
		// (-1)/cols = 0, so one row is still sized.
		int num6 = (num4 - 1) / num5 + 1;
		int num7 = (num4 > num5) ? num5 : num4;
		// Width is columns times 46 plus 8 when a row is full, else 32, with 100 as minimum; 3
		// signals with 7 columns give 170 by 76.
		float num8 = (float)(num7 * 46 + ((num7 == num5) ? 8 : 32));
		float num9 = (float)(num6 * 46 + 16 + 14);
		if (num8 < 100f)
		{
			num8 = 100f;
		}
		this.rectTrans.sizeDelta = new Vector2(num8, num9);
	}

	protected override void _OnLateUpdate()
	{
		bool flag = false;
		// An index beyond the pool is treated the same as no hover.
		if (this.hoverIndex == -1)
		{
			this.hoverSignalId = 0;
			this.hoverImage.gameObject.SetActive(false);
		}
		else if (this.hoverIndex < this.signalEntries.Count)
		{
			this.hoverSignalId = this.signalEntries[this.hoverIndex].signalId;
			((RectTransform)this.hoverImage.transform).anchoredPosition = this.signalEntries[this.hoverIndex].rectTrans.anchoredPosition - new Vector2(-2f, -6f);
			this.hoverImage.gameObject.SetActive(true);
		}
		else
		{
			this.hoverSignalId = 0;
			this.hoverImage.gameObject.SetActive(false);
		}
		if (this.selectedSignalId == 0)
		{
			this.selectImage.gameObject.SetActive(false);
		}
		else
		{
			// The selection survives only while an active entry still shows that id; otherwise it
			// is cleared, so a vanished signal deselects itself.
			bool flag2 = false;
			for (int i = 0; i < this.signalEntries.Count; i++)
			{
				if (this.signalEntries[i].signalId == this.selectedSignalId && this.signalEntries[i].isActiveAndEnabled)
				{
					flag2 = true;
					((RectTransform)this.selectImage.transform).anchoredPosition = this.signalEntries[i].rectTrans.anchoredPosition - new Vector2(-2f, -2f);
					break;
				}
			}
			if (flag2)
			{
				this.selectImage.gameObject.SetActive(true);
			}
			else
			{
				this.selectImage.gameObject.SetActive(false);
				this.selectedSignalId = 0;
			}
		}
		// A selection overrides the hover; the item grid is shown only for a positive id.
		int num = this.hoverSignalId;
		if (this.selectedSignalId > 0)
		{
			num = this.selectedSignalId;
		}
		if (num > 0)
		{
			flag = true;
		}
		this.itemGroup.gameObject.SetActive(flag);
		// Called every frame, including with id 0, and refreshes the detail arrays read below.
		this.warningSystem.CalcFocusDetail(num);
		bool flag3 = false;
		// For signal id 406 with more than 99 warnings, each item's count text is blanked after
		// UpdateLayout fills it.
		if (num == 406 && this.warningSystem.warningCounts[num] > 99)
		{
			flag3 = true;
		}
		int num2 = this.itemCount;
		int[] focusDetailSignals = this.warningSystem.focusDetailSignals;
		int[] focusDetailCounts = this.warningSystem.focusDetailCounts;
		for (int i = 0; i < num2; i++)
		{
			if (this.itemEntries.Count == i)
			{
				UIWarningItemEntry item = UnityEngine.Object.Instantiate<UIWarningItemEntry>(this.itemPrefab, this.itemGroup);
				this.itemEntries.Add(item);
			}
			this.itemEntries[i].index = i;
			this.itemEntries[i].signalId = (int)focusDetailSignals[i];
			// Detail counts are also indexed by signal id.
			this.itemEntries[i].count = (int)focusDetailCounts[(int)focusDetailSignals[i]];
			this.itemEntries[i].UpdateLayout();
			if (flag3)
			{
				this.itemEntries[i].countText.text = "";
			}
			this.itemEntries[i].gameObject.SetActive(true);
		}
		for (int i = num2; i < this.itemEntries.Count; i++)
		{
			this.itemEntries[i].gameObject.SetActive(false);
		}
		int num3 = this.colMaxIcon;
		// Same grid math as the signal group, but with only 4 units of height padding and no
		// minimum width.
		int num4 = (num2 - 1) / num3 + 1;
		int num5 = (num2 > num3) ? num3 : num2;
		float x = (float)(num5 * 46 + ((num5 == num3) ? 8 : 32));
		float y = (float)(num4 * 46 + 4);
		this.itemGroup.sizeDelta = new Vector2(x, y);
	}

	/// <summary>
	/// Uses the hover id from the last late update: clicking the selected signal again, or clicking
	/// where nothing is hovered, leaves nothing selected.
	/// </summary>
	public void OnPointerDown(PointerEventData eventData)
	{
		base.transform.SetAsLastSibling();
		if (this.hoverSignalId == this.selectedSignalId)
		{
			this.selectedSignalId = 0;
			return;
		}
		this.selectedSignalId = this.hoverSignalId;
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		base.transform.SetAsLastSibling();
	}

	public RectTransform rectTrans;

	public RectTransform signalGroup;

	public RectTransform itemGroup;

	public UIWarningSignalEntry signalPrefab;

	public UIWarningItemEntry itemPrefab;

	public Image selectImage;

	public Image hoverImage;

	public Camera uiCam;

	public GameData gameData;

	public WarningSystem warningSystem;

	[NonSerialized]
	private List<UIWarningSignalEntry> signalEntries;

	[NonSerialized]
	private List<UIWarningItemEntry> itemEntries;

	/// <summary>
	/// Shared column limit for both grids, recomputed every update within 4..16.
	/// </summary>
	public int colMaxIcon = 7;

	/// <summary>
	/// -1 means no entry is under the mouse.
	/// </summary>
	public int hoverIndex = -1;

	public int hoverSignalId;

	/// <summary>
	/// Zero means nothing is selected; ids are positive.
	/// </summary>
	public int selectedSignalId;
}
