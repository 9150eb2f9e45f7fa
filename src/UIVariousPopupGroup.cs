/*
 * Keeps the stack of popup cards for achievements and milestones. A new card is added at the top
 * whenever either system raises an unlock event. The cards list owns the card instances. This
 * group creates cards from prefabs, inserts them, gives each a targetPosition through
 * RefreshCardsLayout, and runs each card's _Update from its own _OnUpdate. Cards report their
 * closing back through OnCardClose, which destroys them and lays out the rest again. The frame
 * height follows at most the first three cards. Its screen position depends on the tech queue, the
 * tech tree and the Dyson editor.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIVariousPopupGroup : ManualBehaviour
{
	/// <summary>
	/// Picks the anchor before opening. x uses maxPos only when lab items are auto-managed and the
	/// tech queue is not empty. y uses maxPos whenever the queue is not empty, and moves 60 lower
	/// while the tech tree is open. With no cards the group closes instead.
	/// </summary>
	public void Determine()
	{
		if (this.cards.Count > 0)
		{
			this.targetPos.x = (GameMain.history.autoManageLabItems && GameMain.history.techQueueLength > 0 ? this.maxPos.x : this.minPos.x);
			this.targetPos.y = ((GameMain.history.techQueueLength > 0) ? this.maxPos.y : this.minPos.y);
			if (UIRoot.instance.uiGame.techTree.active)
			{
				this.targetPos.y = this.targetPos.y - 60f;
			}
			RectTransform rectTransform = this.lowParent;
			if (this.rectTrans.parent != rectTransform)
			{
				this.rectTrans.SetParent(rectTransform, false);
			}
			this._Open();
			return;
		}
		this._Close();
	}

	protected override void _OnCreate()
	{
		this.cards = new List<UIVariousPopupCard>();
	}

	protected override void _OnDestroy()
	{
		this.cards = null;
	}

	protected override bool _OnInit()
	{
		this.cards.Clear();
		return true;
	}

	protected override void _OnFree()
	{
		for (int i = this.cards.Count - 1; i >= 0; i--)
		{
			if (this.cards[i] != null)
			{
				this.cards[i]._Destroy();
			}
		}
		this.cards.Clear();
	}

	protected override void _OnOpen()
	{
		// Snaps straight to the target on open, so the tween in _OnUpdate only animates later
		// changes.
		this.position = this.targetPos;
		this.mainTrans.anchoredPosition = new Vector2(Mathf.Round(this.position.x), Mathf.Round(this.position.y));
	}

	protected override void _OnRegEvent()
	{
		DSPGame.achievementSystem.onAchievementChange += this.OnAchievementUnlocked;
		GameMain.data.milestoneSystem.onUnlockMilestone += this.OnMilestoneUnlocked;
		DSPGame.achievementSystem.onAllAchievementReset += this.OnAllAchievementReset;
	}

	protected override void _OnUnregEvent()
	{
		DSPGame.achievementSystem.onAchievementChange -= this.OnAchievementUnlocked;
		GameMain.data.milestoneSystem.onUnlockMilestone -= this.OnMilestoneUnlocked;
		DSPGame.achievementSystem.onAllAchievementReset -= this.OnAllAchievementReset;
	}

	protected override void _OnUpdate()
	{
		this.position = Lerp.Tween(this.position, this.targetPos, 18f);
		if (UIRoot.instance.uiGame.dysonEditor.active)
		{
			// While the Dyson editor is open, the fixed specialPos0 wins over the tweened
			// position.
			this.mainTrans.anchoredPosition = this.specialPos0;
		}
		else
		{
			this.mainTrans.anchoredPosition = new Vector2(Mathf.Round(this.position.x), Mathf.Round(this.position.y));
		}
		// The frame height counts only the first three cards. For example, heights of 120 and 90
		// give 10 + 132 + 102 - 6 = 238. The result is then eased toward from the current height,
		// and it is written only when it changes by more than 0.001.
		float num = 10f;
		for (int i = 0; i < this.cards.Count; i++)
		{
			if (this.cards[i] != null)
			{
				this.cards[i]._Update();
				if (i < 3)
				{
					num += (float)((int)(this.cards[i].height + 12f));
				}
			}
		}
		num -= 6f;
		num = Lerp.Tween(this.mainTrans.sizeDelta.y, num, 12f);
		if (Mathf.Abs(this.mainTrans.sizeDelta.y - num) > 0.001f)
		{
			this.mainTrans.sizeDelta = new Vector2(this.mainTrans.sizeDelta.x, num);
		}
	}

	public void OnCardClose(UIVariousPopupCard card)
	{
		card._Destroy();
		this.cards.Remove(card);
		this.RefreshCardsLayout();
	}

	/// <summary>
	/// Stacks cards top-down from 10, each step being the card's height plus 12.5, truncated. For
	/// example, heights of 120 and 90 put the cards at 10 and 142 and leave num at 244. With three
	/// cards or fewer, num loses 7, so the content is 237 tall.
	/// </summary>
	private void RefreshCardsLayout()
	{
		int num = 10;
		for (int i = 0; i < this.cards.Count; i++)
		{
			if (this.cards[i] != null)
			{
				this.cards[i].targetPosition = num;
				num += (int)(this.cards[i].height + 12.5f);
			}
		}
		if (this.cards.Count <= 3)
		{
			num -= 7;
		}
		this.contentTrans.sizeDelta = new Vector2(this.contentTrans.sizeDelta.x, (float)num);
	}

	private void OnAchievementUnlocked(int achievementId)
	{
		// The change event is also raised for changes that are not unlocks, so a card is shown
		// only if the achievement is now unlocked.
		if (DSPGame.achievementSystem.achievements[achievementId].unlocked)
		{
			this.CreateAchievementPopupCard(achievementId, 0);
		}
	}

	private void OnAllAchievementReset()
	{
		for (int i = this.cards.Count - 1; i >= 0; i--)
		{
			if (this.cards[i] != null && this.cards[i].cardType == UIVariousPopupCard.CardType.Achievement)
			{
				this.cards[i]._Destroy();
			}
		}
	}

	private void OnMilestoneUnlocked(int milestoneId)
	{
		this.CreateMilestonePopupCard(milestoneId, 0);
	}

	/// <summary>
	/// Unknown ids do nothing. The clone sits next to the prefab and takes its cardType from it.
	/// Event handlers pass index 0, so the newest card goes to the top. The group is then brought
	/// to the front and the scroll view reset to its top.
	/// </summary>
	public void CreateAchievementPopupCard(int achievementId, int index)
	{
		AchievementProto achievementProto = LDB.achievements.Select(achievementId);
		if (achievementProto == null)
		{
			return;
		}
		UIVariousPopupCard uivariousPopupCard = UnityEngine.Object.Instantiate<UIVariousPopupCard>(this.achievementCardPrefab, this.achievementCardPrefab.rectTrans.parent);
		uivariousPopupCard._Create();
		uivariousPopupCard._Init(achievementProto);
		uivariousPopupCard._Open();
		this.cards.Insert(index, uivariousPopupCard);
		this.RefreshCardsLayout();
		base.transform.SetAsLastSibling();
		this.scrollBox.verticalNormalizedPosition = 1f;
	}

	public void CreateMilestonePopupCard(int milestoneId, int index)
	{
		MilestoneProto milestoneProto = LDB.milestones.Select(milestoneId);
		if (milestoneProto == null)
		{
			return;
		}
		UIVariousPopupCard uivariousPopupCard = UnityEngine.Object.Instantiate<UIVariousPopupCard>(this.milestoneCardPrefab, this.milestoneCardPrefab.rectTrans.parent);
		uivariousPopupCard._Create();
		uivariousPopupCard._Init(milestoneProto);
		uivariousPopupCard._Open();
		this.cards.Insert(index, uivariousPopupCard);
		this.RefreshCardsLayout();
		base.transform.SetAsLastSibling();
		this.scrollBox.verticalNormalizedPosition = 1f;
	}

	public UIVariousPopupCard achievementCardPrefab;

	public UIVariousPopupCard milestoneCardPrefab;

	public RectTransform rectTrans;

	public RectTransform mainTrans;

	public RectTransform contentTrans;

	public ScrollRect scrollBox;

	public RectTransform lowParent;

	private List<UIVariousPopupCard> cards;

	public Vector2 minPos;

	public Vector2 maxPos;

	public Vector2 specialPos0;

	private Vector2 targetPos;

	private Vector2 position;
}
