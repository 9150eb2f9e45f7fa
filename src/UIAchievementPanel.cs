/*
 * Shows the player's achievements in three stacked containers (unlocked, in progress, locked)
 * inside a scroll view, with an overall progress bar and a notice explaining why achievements may
 * be inactive. OnGameBegin builds one entry per achievement from the achievement system, sorts
 * them into the three lists and sizes the containers. After that, each onAchievementChange event
 * refreshes one entry, moves it between lists when its category changes, and lays the containers
 * out again. uiEntries maps every achievement id to its entry; each entry sits in exactly one of
 * the three category lists, and its index is its position there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIAchievementPanel : ManualBehaviour
{
	[SerializeField]
	public UIGame uiGame;

	[SerializeField]
	public UIStatisticsWindow uiStatWindow;

	[SerializeField]
	public Text topTipText;

	[SerializeField]
	public Text detailText;

	[SerializeField]
	public GameObject enableDetectionTip;

	[SerializeField]
	public Text enableDetectionText;

	[SerializeField]
	public Button enableAchBtn;

	/// <summary>
	/// Kept as float so the column division in SetLayout is not integer division before rounding
	/// up.
	/// </summary>
	private float colCnt = 4f;

	private int entryHeight = 310;

	private int entryTopPadding = 41;

	private int entryBottomPadding = 8;

	private int containerTopOffset = 16;

	[SerializeField]
	public Image overallProgressImg;

	[SerializeField]
	public RectTransform progressPointRect;

	[SerializeField]
	public Text overallProgressText;

	[SerializeField]
	public RectTransform unlockedContainerRect;

	[SerializeField]
	public RectTransform inProgressContainerRect;

	[SerializeField]
	public RectTransform lockedContainerRect;

	[SerializeField]
	public UIAchievementEntry entryPrefab;

	[SerializeField]
	public RectTransform scrollViewConent;

	/// <summary>
	/// Keys are achievement ids, so Refresh and HighlightAchievement throw KeyNotFoundException for
	/// an id that LoadData never added.
	/// </summary>
	public Dictionary<int, UIAchievementEntry> uiEntries;

	public List<UIAchievementEntry> unlockedEntries;

	public List<UIAchievementEntry> inProgressEntries;

	public List<UIAchievementEntry> lockedEntries;

	/// <summary>
	/// Entries whose highlight animation is running. Only these get _Update each frame, and
	/// _OnClose ends and drops them.
	/// </summary>
	public List<UIAchievementEntry> highlightingEntries;

	protected override void _OnCreate()
	{
		uiEntries = new Dictionary<int, UIAchievementEntry>();
		unlockedEntries = new List<UIAchievementEntry>();
		inProgressEntries = new List<UIAchievementEntry>();
		lockedEntries = new List<UIAchievementEntry>();
		highlightingEntries = new List<UIAchievementEntry>();
	}

	protected override void _OnDestroy()
	{
		uiEntries = null;
		unlockedEntries = null;
		inProgressEntries = null;
		lockedEntries = null;
		highlightingEntries = null;
	}

	protected override bool _OnInit()
	{
		uiGame = UIRoot.instance.uiGame;
		return base._OnInit();
	}

	protected override void _OnFree()
	{
		uiGame = null;
		// Entries are freed and destroyed here, but the lists are only cleared afterwards, so
		// OnGameBegin can rebuild from empty on the next game.
		foreach (KeyValuePair<int, UIAchievementEntry> uiEntry in uiEntries)
		{
			uiEntry.Value._Free();
			uiEntry.Value._Destroy();
		}
		uiEntries.Clear();
		unlockedEntries.Clear();
		inProgressEntries.Clear();
		lockedEntries.Clear();
		highlightingEntries.Clear();
	}

	protected override void _OnRegEvent()
	{
		AchievementSystem achievementSystem = DSPGame.achievementSystem;
		achievementSystem.onAchievementChange = (Action<int>)Delegate.Combine(achievementSystem.onAchievementChange, new Action<int>(OnAchievementChange));
		enableAchBtn.onClick.AddListener(EnableAchievementForOldSave);
	}

	protected override void _OnUnregEvent()
	{
		AchievementSystem achievementSystem = DSPGame.achievementSystem;
		// Delegate.Remove matches on target and method, so a new delegate wrapping the same method
		// removes the one added in _OnRegEvent.
		achievementSystem.onAchievementChange = (Action<int>)Delegate.Remove(achievementSystem.onAchievementChange, new Action<int>(OnAchievementChange));
		enableAchBtn.onClick.RemoveAllListeners();
	}

	public void EnableAchievementForOldSave()
	{
		GameMain.data.gameDesc.achievementEnable = true;
		if (GameMain.gameScenario != null)
		{
			// Lets scenario logic react when achievements are switched on for this save, then
			// hides the button's tip.
			GameMain.gameScenario.NotifyOnCustomEventTriggered(GameScenarioLogic.ECustomEvent.AchievementEnable, -1);
		}
		enableDetectionTip.gameObject.SetActive(value: false);
	}

	protected override void _OnOpen()
	{
		foreach (KeyValuePair<int, UIAchievementEntry> uiEntry in uiEntries)
		{
			uiEntry.Value.ForceRefresh();
		}
		topTipText.gameObject.SetActive(value: false);
		enableDetectionTip.SetActive(value: false);
		detailText.text = "";
		// The branches are checked in priority order, so at most one notice shows: an account
		// mismatch first, then sandbox mode, then recorded abnormal data, then achievements turned
		// off.
		if (!GameMain.gameScenario.achievementLogic.isSelfFormalGame)
		{
			topTipText.gameObject.SetActive(value: true);
			topTipText.text = "成就存档不一致提示".Translate();
			// Puts the current account and the save's account, each as platform:userId, on two
			// lines so they can be compared.
			detailText.text = $"{AccountData.me.platform}:{AccountData.me.userId}\r\n{GameMain.data.account.platform}:{GameMain.data.account.userId}";
		}
		else if (GameMain.data.gameDesc.isSandboxMode)
		{
			topTipText.gameObject.SetActive(value: true);
			topTipText.text = "沙盒模式成就系统提示".Translate();
		}
		else if (!GameMain.data.abnormalData.NothingAbnormal())
		{
			topTipText.gameObject.SetActive(value: true);
			topTipText.text = "成就作弊提示".Translate();
			ulong[] array = new ulong[2];
			// Packs abnormal flags 1..99 into two 64-bit words, with flag i going to word i/64 and
			// bit (i%64)-1. For example, flag 3 sets bit 2 of array[0] and flag 70 sets bit 5 of
			// array[1].
			for (int i = 1; i < 100; i++)
			{
				if (GameMain.data.abnormalData.IsAbnormalTriggerred(i))
				{
					int num = i / 64;
					int num2 = i % 64;
					array[num] |= (ulong)(1L << num2 - 1);
				}
			}
			// The high word is printed first, so the hex reads as one 128-bit value.
			detailText.text = $"0x {array[1]:X} {array[0]:X}";
		}
		else if (!GameMain.data.gameDesc.achievementEnable)
		{
			DateTime d = new DateTime(2021, 9, 29, 0, 0, 0);
			// Saves created after the fixed cutoff get the new-save text. Older saves get the
			// old-save text, which goes with enableAchBtn.
			bool flag = DateTime.Compare(GameMain.data.gameDesc.creationTime, d) > 0;
			enableDetectionTip.SetActive(value: true);
			if (flag)
			{
				enableDetectionText.text = "成就开启新存档提示".Translate();
			}
			else
			{
				enableDetectionText.text = "成就开启旧存档提示".Translate();
			}
		}
	}

	protected override void _OnUpdate()
	{
		if (highlightingEntries.Count > 0)
		{
			foreach (UIAchievementEntry highlightingEntry in highlightingEntries)
			{
				highlightingEntry._Update();
			}
		}
		// Slash shows or hides the detail text, unless a text field has keyboard input.
		if (Input.GetKeyDown(KeyCode.Slash) && !VFInput.inputing)
		{
			detailText.gameObject.SetActive(!detailText.gameObject.activeSelf);
		}
	}

	protected override void _OnClose()
	{
		foreach (UIAchievementEntry highlightingEntry in highlightingEntries)
		{
			highlightingEntry.EndAnimation();
		}
		highlightingEntries.Clear();
	}

	public void OnGameBegin()
	{
		// Order matters: SetLayout sizes from the lists LoadData fills, and SetOverallProgress
		// counts them.
		LoadData();
		SetLayout();
		SetOverallProgress();
	}

	public void OnAchievementChange(int achId)
	{
		Refresh(achId);
		SetOverallProgress();
	}

	public void LoadData()
	{
		// Assumes empty collections. uiEntries.Add throws on a repeated key if this runs again
		// without _OnFree first.
		foreach (KeyValuePair<int, AchievementState> achievement in DSPGame.achievementSystem.achievements)
		{
			if (achievement.Value.unlocked)
			{
				UIAchievementEntry uIAchievementEntry = UnityEngine.Object.Instantiate(entryPrefab, unlockedContainerRect);
				uIAchievementEntry._Create();
				uIAchievementEntry._Init(null);
				uIAchievementEntry.SetAchievementData(achievement.Value.id);
				unlockedEntries.Add(uIAchievementEntry);
				// Right after Add, IndexOf gives the last position. Unlocked and locked entries
				// keep the dictionary's enumeration order until the first SortEntrys call with
				// parentChange.
				uIAchievementEntry.index = unlockedEntries.IndexOf(uIAchievementEntry);
				uiEntries.Add(achievement.Key, uIAchievementEntry);
				uIAchievementEntry._Open();
			}
			else if (achievement.Value.targetValue > 1 && achievement.Value.progressValue > 0)
			{
				UIAchievementEntry uIAchievementEntry2 = UnityEngine.Object.Instantiate(entryPrefab, inProgressContainerRect);
				uIAchievementEntry2._Create();
				uIAchievementEntry2._Init(null);
				uIAchievementEntry2.SetAchievementData(achievement.Value.id);
				inProgressEntries.Add(uIAchievementEntry2);
				uIAchievementEntry2.index = inProgressEntries.IndexOf(uIAchievementEntry2);
				uiEntries.Add(achievement.Key, uIAchievementEntry2);
				uIAchievementEntry2._Open();
			}
			else
			{
				UIAchievementEntry uIAchievementEntry3 = UnityEngine.Object.Instantiate(entryPrefab, lockedContainerRect);
				uIAchievementEntry3._Create();
				uIAchievementEntry3._Init(null);
				uIAchievementEntry3.SetAchievementData(achievement.Value.id);
				lockedEntries.Add(uIAchievementEntry3);
				uIAchievementEntry3.index = lockedEntries.IndexOf(uIAchievementEntry3);
				uiEntries.Add(achievement.Key, uIAchievementEntry3);
				uIAchievementEntry3._Open();
			}
		}
		// Only the in-progress list is sorted here, so its indexes are assigned again after the
		// sort.
		inProgressEntries.Sort(new AchievementProgressComparer());
		foreach (UIAchievementEntry inProgressEntry in inProgressEntries)
		{
			inProgressEntry.index = inProgressEntries.IndexOf(inProgressEntry);
		}
	}

	public void Refresh(int achId)
	{
		UIAchievementEntry uIAchievementEntry = uiEntries[achId];
		AchievementState achievementState = DSPGame.achievementSystem.achievements[achId];
		// Fraction done. For example, 30 of 120 gives 0.25, which keeps the entry in the
		// in-progress branch.
		double num = (double)achievementState.progressValue / (double)achievementState.targetValue;
		// entry.progress is read before entry.Refresh(). If the entry already showed progress and
		// the new fraction is strictly between 0 and 1, it stays in its container and only the
		// in-progress order changes. Otherwise it may change category and the containers are laid
		// out again.
		if (uIAchievementEntry.progress > 0.0 && num > 0.0 && num < 1.0)
		{
			uIAchievementEntry.Refresh();
			SortEntrys(uIAchievementEntry, achievementState, parentChange: false);
		}
		else
		{
			uIAchievementEntry.Refresh();
			SortEntrys(uIAchievementEntry, achievementState, parentChange: true);
			SetLayout();
		}
	}

	public void SortEntrys(UIAchievementEntry entry, AchievementState state, bool parentChange)
	{
		if (parentChange)
		{
			// Removes the entry from whichever list holds it, then adds it back using the same
			// category rules as LoadData.
			if (unlockedEntries.Contains(entry))
			{
				unlockedEntries.Remove(entry);
			}
			else if (inProgressEntries.Contains(entry))
			{
				inProgressEntries.Remove(entry);
			}
			else
			{
				lockedEntries.Remove(entry);
			}
			if (state.unlocked)
			{
				unlockedEntries.Add(entry);
				// worldPositionStays false keeps the entry's local layout values when it moves to
				// the new container.
				entry.transform.SetParent(unlockedContainerRect, worldPositionStays: false);
			}
			else if (state.targetValue > 1 && state.progressValue > 0)
			{
				inProgressEntries.Add(entry);
				entry.transform.SetParent(inProgressContainerRect, worldPositionStays: false);
			}
			else
			{
				lockedEntries.Add(entry);
				entry.transform.SetParent(lockedContainerRect, worldPositionStays: false);
			}
			// After a move, all three lists are sorted again and every index is rewritten to match
			// its list position.
			unlockedEntries.Sort(new AchievementIdComparer());
			inProgressEntries.Sort(new AchievementProgressComparer());
			lockedEntries.Sort(new AchievementIdComparer());
			foreach (UIAchievementEntry unlockedEntry in unlockedEntries)
			{
				unlockedEntry.index = unlockedEntries.IndexOf(unlockedEntry);
			}
			foreach (UIAchievementEntry inProgressEntry in inProgressEntries)
			{
				inProgressEntry.index = inProgressEntries.IndexOf(inProgressEntry);
			}
			foreach (UIAchievementEntry lockedEntry in lockedEntries)
			{
				lockedEntry.index = lockedEntries.IndexOf(lockedEntry);
			}
			SetLayout();
		}
		else
		{
			inProgressEntries.Sort(new AchievementProgressComparer());
			foreach (UIAchievementEntry inProgressEntry2 in inProgressEntries)
			{
				inProgressEntry2.index = inProgressEntries.IndexOf(inProgressEntry2);
			}
		}
	}

	public void SetOverallProgress()
	{
		// For example, 12 unlocked of 48 gives 0.25: the fill is a quarter, the marker sits a
		// quarter of the bar width from the left, and the text reads "12 / 48".
		float num = (float)unlockedEntries.Count / (float)uiEntries.Count;
		overallProgressImg.fillAmount = num;
		progressPointRect.anchoredPosition = new Vector2(overallProgressImg.rectTransform.rect.width * num, 0f);
		overallProgressText.text = unlockedEntries.Count + " / " + uiEntries.Count;
	}

	public void SetLayout()
	{
		if (unlockedEntries.Count > 0)
		{
			// Rows are rounded up. For example, 5 entries in 4 columns make 2 rows, so 2*310+41+8
			// = 669.
			int num = Mathf.CeilToInt((float)unlockedEntries.Count / colCnt) * entryHeight + entryTopPadding + entryBottomPadding;
			unlockedContainerRect.sizeDelta = new Vector2(0f, num);
			unlockedContainerRect.gameObject.SetActive(value: true);
		}
		else
		{
			unlockedContainerRect.sizeDelta = new Vector2(0f, 0f);
			unlockedContainerRect.gameObject.SetActive(value: false);
		}
		if (inProgressEntries.Count > 0)
		{
			// Containers stack downward. The in-progress container starts below the unlocked
			// container's current height, plus one gap when that container is in use.
			float num2 = 0f - unlockedContainerRect.rect.height;
			if (unlockedEntries.Count > 0)
			{
				num2 -= (float)containerTopOffset;
			}
			inProgressContainerRect.anchoredPosition = new Vector2(0f, num2);
			int num3 = Mathf.CeilToInt((float)inProgressEntries.Count / colCnt) * entryHeight + entryTopPadding + entryBottomPadding;
			inProgressContainerRect.sizeDelta = new Vector2(0f, num3);
			inProgressContainerRect.gameObject.SetActive(value: true);
		}
		else
		{
			inProgressContainerRect.sizeDelta = new Vector2(0f, 0f);
			inProgressContainerRect.gameObject.SetActive(value: false);
		}
		if (lockedEntries.Count > 0)
		{
			// The locked container goes below both earlier containers, with one gap for each of
			// them that has entries.
			float num4 = 0f - (unlockedContainerRect.rect.height + inProgressContainerRect.rect.height);
			if (unlockedEntries.Count > 0)
			{
				num4 -= (float)containerTopOffset;
			}
			if (inProgressEntries.Count > 0)
			{
				num4 -= (float)containerTopOffset;
			}
			lockedContainerRect.anchoredPosition = new Vector2(0f, num4);
			int num5 = Mathf.CeilToInt((float)lockedEntries.Count / colCnt) * entryHeight + entryTopPadding + entryBottomPadding;
			lockedContainerRect.sizeDelta = new Vector2(0f, num5);
			lockedContainerRect.gameObject.SetActive(value: true);
		}
		else
		{
			lockedContainerRect.sizeDelta = new Vector2(0f, 0f);
			lockedContainerRect.gameObject.SetActive(value: false);
		}
		// The scroll content height is the sum of the three container heights plus a gap for each
		// of the unlocked and locked lists that have entries.
		float num6 = unlockedContainerRect.rect.height + inProgressContainerRect.rect.height + lockedContainerRect.rect.height;
		if (unlockedEntries.Count > 0)
		{
			num6 += (float)containerTopOffset;
		}
		if (lockedEntries.Count > 0)
		{
			num6 += (float)containerTopOffset;
		}
		scrollViewConent.sizeDelta = new Vector2(0f, num6);
	}

	public void HighlightAchievement(int achId)
	{
		// Opens the production window only when the statistics window is not already active, then
		// switches it to tab 5 so the panel is shown.
		if (!uiStatWindow.active)
		{
			uiGame.ShutAllFunctionWindow();
			uiGame.ShutPlayerInventory();
			uiGame.OpenProductionWindow();
		}
		UIAchievementEntry uIAchievementEntry = uiEntries[achId];
		ScrollToAchievement(uIAchievementEntry);
		highlightingEntries.Add(uIAchievementEntry);
		uIAchievementEntry.Highlight();
		uiStatWindow.OnTabButtonClick(5);
	}

	public void ScrollToAchievement(UIAchievementEntry entry)
	{
		float num = 0f;
		// The entry's y is relative to its container, so the container's offset is added first to
		// get its position in the scroll content.
		if (unlockedEntries.Contains(entry))
		{
			num += unlockedContainerRect.anchoredPosition.y;
		}
		else if (inProgressEntries.Contains(entry))
		{
			num += inProgressContainerRect.anchoredPosition.y;
		}
		else if (lockedEntries.Contains(entry))
		{
			num += lockedContainerRect.anchoredPosition.y;
		}
		num += entry.selfRect.anchoredPosition.y;
		// Positions are negative going down, so the sum is negated and truncated. For example, a
		// container at -700 plus an entry at -320 gives 1020, and the -30 places the content at
		// 990 so there is room above the entry.
		num = (int)(0f - num);
		scrollViewConent.anchoredPosition = new Vector3(scrollViewConent.anchoredPosition.x, num + -30f);
	}
}
