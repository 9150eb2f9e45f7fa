/*
 * Shows the research queue as a row of clickable nodes, with a pause or resume control and a hover
 * tooltip. _OnInit creates one node per slot of history.techQueue from the prefab, and stores the
 * slot index on each button so the click handlers know which slot was used. On every late update,
 * UpdateNodes works out the progress of each slot, refreshes the nodes, opens the tooltip for the
 * hovered node or closes it, and places the pause or resume control. DetermineVisible decides
 * whether the panel opens at all.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIResearchQueue : ManualBehaviour
{
	public UIGame uiGame;

	public UIResearchQueueNode nodePrefab;

	/// <summary>
	/// Filled in _OnInit and destroyed in _OnFree; its length must equal history.techQueue.Length,
	/// which UpdateNodes asserts.
	/// </summary>
	[System.NonSerialized]
	public UIResearchQueueNode[] nodes;

	public UITechTip techTip;

	public UIButton pauseButton;

	public UIButton resumeButton;

	public RectTransform pauseTrans;

	public RectTransform resumeTrans;

	/// <summary>
	/// Static, so every instance shares it; it only matters where needAlwaysShow is true, and such
	/// instances close while it is false.
	/// </summary>
	public static bool alwaysShow = true;

	private GameHistoryData history;

	private GameStatData statistics;

	public bool needAlwaysShow;

	protected override void _OnCreate()
	{
        uiGame = UIRoot.instance.uiGame;
		techTip._Create();
	}

	protected override void _OnDestroy()
	{
		techTip._Destroy();
	}

	protected override bool _OnInit()
	{
		history = (data as GameData).history;
		statistics = (data as GameData).statistics;
		int num = history.techQueue.Length;
		nodes = new UIResearchQueueNode[num];
		for (int i = 0; i < num; i++)
		{
			nodes[i] = Object.Instantiate(nodePrefab, nodePrefab.transform.parent);
			// The click handlers receive this value as their index argument.
			nodes[i].button.data = i;
		}
		techTip._Init(data);
		return true;
	}

	protected override void _OnFree()
	{
		techTip._Free();
		int num = nodes.Length;
		for (int i = 0; i < num; i++)
		{
			Object.Destroy(nodes[i].gameObject);
			nodes[i] = null;
		}
		nodes = null;
		history = null;
	}

	protected override void _OnRegEvent()
	{
		int num = nodes.Length;
		for (int i = 0; i < num; i++)
		{
			nodes[i].button.onClick += OnTechButtonLeftClick;
			nodes[i].button.onRightClick += OnTechButtonRightClick;
		}
		pauseButton.onClick += OnPauseClick;
		resumeButton.onClick += OnResumeClick;
		history.onTechUnlocked += OnTechUnlocked;
	}

	protected override void _OnUnregEvent()
	{
		int num = nodes.Length;
		for (int i = 0; i < num; i++)
		{
			nodes[i].button.onClick -= OnTechButtonLeftClick;
			nodes[i].button.onRightClick -= OnTechButtonRightClick;
		}
		pauseButton.onClick -= OnPauseClick;
		resumeButton.onClick -= OnResumeClick;
		history.onTechUnlocked -= OnTechUnlocked;
	}

	/// <summary>
	/// Closes at the first condition that matches: an empty queue head, star map view, an active
	/// Dyson editor or tech tree, a dead player, or the Z screen. It opens only when none of these
	/// apply.
	/// </summary>
	public void DetermineVisible()
	{
		if (needAlwaysShow && !alwaysShow)
		{
            _Close();
			return;
		}
		if (history.techQueue[0] == 0)
		{
			_Close();
			return;
		}
		if (UIGame.viewMode == EViewMode.Starmap)
		{
			_Close();
			return;
		}
		if (uiGame.dysonEditor.active)
		{
			_Close();
			return;
		}
		if (uiGame.techTree.active)
		{
			_Close();
			return;
		}
		if (!GameMain.mainPlayer.isAlive)
		{
			_Close();
			return;
		}
		if (uiGame.inZScreen)
		{
            _Close();
			return;
		}
		_Open();
	}

	protected override void _OnOpen()
	{
		UpdateNodes();
		resumeTrans.anchoredPosition = new Vector2(0f, 0f);
	}

	protected override void _OnClose()
	{
		CloseTechTip();
	}

	public void OpenTechTip(TechProto tech, int lvinc, float x)
	{
		// The tip is laid out again only when it is closed or shows another tech or level offset,
		// so hovering the same node every frame does not reset it.
		if (!techTip.active || techTip.techProto != tech || techTip.levelIncreasement != lvinc)
		{
			techTip.SetTechProto(tech, lvinc);
			techTip.positionTarget = new Vector2(x, -8f);
			// The tip is placed in this panel's space first and then moved under the shared tip
			// layer. SetParent keeps the world position, and the new coordinates are truncated to
			// whole units.
			techTip.panelRect.SetParent(base.transform);
			techTip.panelRect.anchoredPosition = techTip.positionTarget;
			techTip.panelRect.localRotation = Quaternion.identity;
			techTip.panelRect.localScale = new Vector3(1f, 1f, 1f);
			techTip.panelRect.SetParent(UIRoot.instance.buttonTipTransform);
			techTip.panelRect.anchoredPosition = new Vector2((int)techTip.panelRect.anchoredPosition.x, (int)techTip.panelRect.anchoredPosition.y);
			techTip.panelRect.localRotation = Quaternion.identity;
			techTip.panelRect.localScale = new Vector3(1f, 1f, 1f);
			techTip._Open();
		}
	}

	public void CloseTechTip()
	{
		if (techTip.active)
		{
            // Returns the tip to this panel with its position reset before closing it.
            techTip.levelIncreasement = 0;
			techTip.panelRect.SetParent(base.transform);
			techTip.panelRect.anchoredPosition = Vector2.zero;
			techTip.panelRect.localRotation = Quaternion.identity;
			techTip.panelRect.localScale = new Vector3(1f, 1f, 1f);
			techTip._Close();
		}
	}

	private void UpdateNodes()
	{
		history = (data as GameData).history;
		int num = nodes.Length;
		int num2 = history.techQueue.Length;
		Assert.True(num2 == num);
		bool flag = true;
		// Only affects the head slot while a tech is current; every other slot always gets true.
		flag = statistics.techHashedFor10Frames > 0;
		int num3 = 0;
		int num4 = -1;
		TechProto techProto = null;
		int i;
		for (i = 0; i < num && i < num2; i++)
		{
			double num5 = 0.0;
			int num6 = history.techQueue[i];
			if (num6 > 0)
			{
				TechState techState = history.TechState(num6);
				// For example, 300 uploaded out of 1200 needed gives a fill of 0.25.
				num5 = (double)techState.hashUploaded / (double)techState.hashNeeded;
				// For techs with a positive maxLevel, a repeat of an earlier queue entry shows 0
				// progress, so only the first occurrence shows the fraction.
				if (techState.maxLevel > 0)
				{
					for (int j = 0; j < i; j++)
					{
						if (history.techQueue[j] == num6)
						{
							num5 = 0.0;
							break;
						}
					}
				}
			}
			nodes[i].SetData(history.currentTech, history.techQueue, i, num5, (i > 0 || history.currentTech == 0) ? true : flag);
			// If several nodes are hovered for more than 0.3, the last one in queue order gets the
			// tip. Its queued count up to slot i becomes the level offset, and its x is rounded by
			// adding 0.5 and truncating.
			if (num6 > 0 && nodes[i].button.pointerEnterTime > 0.3f)
			{
				techProto = LDB.techs.Select(num6);
				num3 = history.TechQueuedCount(num6, i);
				num4 = (int)(nodes[i].trans.anchoredPosition.x + 0.5f);
			}
		}
		if (techProto != null)
		{
			OpenTechTip(techProto, num3, num4);
			techTip._Update();
		}
		else
		{
			CloseTechTip();
		}
		// With the queue empty, both controls are hidden. When nothing is current, resume shows at
		// x=0. Otherwise pause sits after the queued nodes, so a length of 3 puts it at 210.
		if (history.techQueue[0] == 0)
		{
			pauseTrans.gameObject.SetActive(value: false);
			resumeTrans.gameObject.SetActive(value: false);
			return;
		}
		if (history.currentTech == 0)
		{
			resumeTrans.gameObject.SetActive(value: true);
			pauseTrans.gameObject.SetActive(value: false);
			return;
		}
		int techQueueLength = history.techQueueLength;
		pauseTrans.anchoredPosition = new Vector2(techQueueLength * 70, 0f);
		pauseTrans.gameObject.SetActive(value: true);
		resumeTrans.gameObject.SetActive(value: false);
	}

	protected override void _OnLateUpdate()
	{
		UpdateNodes();
		techTip._LateUpdate();
	}

	private void OnTechUnlocked(int arg1, int arg2, bool arg3)
	{
		CloseTechTip();
	}

	public void OnTechButtonLeftClick(int index)
	{
		if (!uiGame.techTree.active)
		{
			// Opens the tech tree if it is closed, then selects the tech queued in the clicked
			// slot.
			uiGame.On_T_Switch();
		}
		uiGame.techTree.SelectTech(history.techQueue[index]);
		VFAudio.Create("ui-click-0", null, Vector3.zero, true, 2, -1, -1L);
	}

	public void OnTechButtonRightClick(int index)
	{
		history.RemoveTechInQueue(index);
		// Refreshes straight away so the removed slot vanishes before the next late update.
		UpdateNodes();
		VFAudio.Create("cancel-0", null, Vector3.zero, true, 2, -1, -1L);
	}

	public void OnPauseClick(int obj)
	{
		history.PauseTechQueue();
		VFAudio.Create("ui-click-0", null, Vector3.zero, true, 2, -1, -1L);
	}

	public void OnResumeClick(int obj)
	{
		history.ResumeTechQueue();
		VFAudio.Create("ui-click-1", null, Vector3.zero, true, 2, -1, -1L);
	}
}
