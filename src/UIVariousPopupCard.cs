/*
 * Shows one popup card for an unlocked achievement or a reached milestone, filled from the card's
 * data according to cardType, and slides it into place inside a UIVariousPopupGroup. On open, the
 * card fills its texts and sizes itself to the description. It then starts one slot above its own
 * top edge. Each _OnUpdate plays the popup animation from elapsed time and eases the card toward
 * targetPosition, which the group sets. Every close path, whether bad data, a right-button press
 * or a release that is not a drag, goes through _Close. That ends in group.OnCardClose, which
 * destroys the card.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIVariousPopupCard : ManualBehaviour, IPointerDownHandler, IEventSystemHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
	public float height
	{
		get
		{
			return this.rectTrans.sizeDelta.y;
		}
	}

	/// <summary>
	/// Data that does not match cardType closes the card, and so does CardType.None. Height is
	/// rounded up to a multiple of 10 with 80 added. For example, a preferredHeight of 37 gives
	/// ceil(3.7 + 8) * 10 = 120.
	/// </summary>
	public void Refresh()
	{
		if (this.cardType == UIVariousPopupCard.CardType.Achievement)
		{
			AchievementProto achievementProto = this.data as AchievementProto;
			if (achievementProto != null)
			{
				this.icon.sprite = achievementProto.iconSprite;
				this.typeText.text = "获得成就".Translate();
				this.nameText.text = achievementProto.name;
				this.descText.text = achievementProto.description;
				this.rectTrans.sizeDelta = new Vector2(this.rectTrans.sizeDelta.x, Mathf.Ceil(this.descText.preferredHeight * 0.1f + 8f) * 10f);
				return;
			}
			this._Close();
			return;
		}
		else
		{
			if (this.cardType == UIVariousPopupCard.CardType.Milestone)
			{
				MilestoneProto milestoneProto = this.data as MilestoneProto;
				if (milestoneProto != null)
				{
					this.icon.sprite = milestoneProto.iconSprite;
					this.typeText.text = "里程碑达成".Translate();
					// Strips two fixed prefixes so the name is shown without its milestone label.
					this.nameText.text = milestoneProto.name.Replace("里程碑：", "").Replace("Milestone: ", "");
					this.descText.text = GameMain.data.milestoneSystem.GetMilestoneJournalString(milestoneProto.ID);
					this.rectTrans.sizeDelta = new Vector2(this.rectTrans.sizeDelta.x, Mathf.Ceil(this.descText.preferredHeight * 0.1f + 8f) * 10f);
					return;
				}
				this._Close();
				return;
			}
			else
			{
				this._Close();
				return;
			}
		}
	}

	/// <summary>
	/// Refresh runs first because the start position needs the new height. The animation state is
	/// parked at time 0 with speed 0, so the clip never plays by itself; _OnUpdate sets its time
	/// directly.
	/// </summary>
	protected override void _OnOpen()
	{
		this.Refresh();
		// anchoredPosition.y is the negated position, so -height puts the card one full height
		// above its slot. From there it tweens down.
		this.position = -this.height;
		this.animState = this.anim["unlock-popup"];
		this.animState.enabled = true;
		this.animState.weight = 1f;
		this.animState.speed = 0f;
		this.animState.normalizedTime = 0f;
		this.time = 0f;
		VFAudio.Create("unlock-1", null, Vector2.zero, true, 3, -1, -1L);
	}

	protected override void _OnClose()
	{
		this.pointerHover = false;
		this.group.OnCardClose(this);
	}

	protected override void _OnUpdate()
	{
		this.time += Time.deltaTime;
		// The icon ignores the mask only during the first 9% of the clip.
		this.icon.maskable = (this.animState.normalizedTime > 0.09f);
		this.animState.enabled = true;
		// Scrubs the clip by elapsed time and clamps it to the end. The animation therefore holds
		// its final frame instead of looping.
		this.animState.normalizedTime = Mathf.Clamp01(this.time / this.animState.clip.length);
		this.position = Lerp.Tween(this.position, this.targetPosition, 12f);
		this.rectTrans.anchoredPosition = new Vector2(110f, -Mathf.Round(this.position));
		// For the first 2.5 seconds the close tip is left as it is. After that it shows only while
		// the pointer is over the card.
		if (this.time > 2.5f)
		{
			this.closeTip.gameObject.SetActive(this.pointerHover);
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		this.pointerHover = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.pointerHover = false;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		if (eventData == null)
		{
			return;
		}
		if (eventData.button == PointerEventData.InputButton.Right)
		{
			this._Close();
			VFInput.UseMouseRight();
			VFAudio.Create("ui-click-0", null, Vector3.zero, true, 2, -1, -1L);
			return;
		}
	}

	/// <summary>
	/// Releases during a drag are ignored, so scrolling the group does not close cards. Any other
	/// release closes the card after handling the button. A left release first highlights the
	/// matching entry in the stat window.
	/// </summary>
	public void OnPointerUp(PointerEventData eventData)
	{
		if (eventData == null)
		{
			return;
		}
		if (eventData.dragging)
		{
			return;
		}
		if (eventData.button == PointerEventData.InputButton.Left)
		{
			if (this.cardType == UIVariousPopupCard.CardType.Achievement)
			{
				AchievementProto achievementProto = this.data as AchievementProto;
				if (achievementProto != null)
				{
					UIRoot.instance.uiGame.statWindow.achievementPanelUI.HighlightAchievement(achievementProto.ID);
				}
			}
			else if (this.cardType == UIVariousPopupCard.CardType.Milestone)
			{
				MilestoneProto milestoneProto = this.data as MilestoneProto;
				if (milestoneProto != null)
				{
					UIRoot.instance.uiGame.statWindow.milestonePanelUI.HighlightMilestone(milestoneProto.ID);
				}
			}
			VFAudio.Create("ui-click-1", null, Vector3.zero, true, 2, -1, -1L);
		}
		else if (eventData.button == PointerEventData.InputButton.Right)
		{
			VFInput.UseMouseRight();
		}
		this._Close();
	}

	public UIVariousPopupGroup group;

	public UIVariousPopupCard.CardType cardType;

	[SerializeField]
	public RectTransform rectTrans;

	[SerializeField]
	public Animation anim;

	[SerializeField]
	public Image icon;

	[SerializeField]
	public Text typeText;

	[SerializeField]
	public Text nameText;

	[SerializeField]
	public Text descText;

	[SerializeField]
	public Text closeTip;

	[NonSerialized]
	public float position;

	[NonSerialized]
	public float targetPosition;

	private AnimationState animState;

	public float time;

	private bool pointerHover;

	public enum CardType
	{
		None,
		Achievement,
		Milestone
	}
}
