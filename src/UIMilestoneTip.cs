/*
 * Shows the single hover card for a milestone. Open sets the fade target to 1, fills title, icon,
 * texts and height from the milestone's unlock state, and either places the card at once or only
 * sets target position and pivot. Update eases canvas alpha toward fadeTarget and deactivates the
 * card once alpha reaches zero. While a milestone is shown, it also tweens position and pivot
 * toward their targets.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIMilestoneTip : MonoBehaviour
{
	public float fade
	{
		get
		{
			return this._fade;
		}
		set
		{
			// The setter mirrors the value onto the CanvasGroup, so the fade arithmetic in Update
			// shows on screen.
			this._fade = value;
			this.canvasGroup.alpha = this.fade;
		}
	}

	public void SetMilestoneTip(UIMilestoneItem item, bool forcePosition)
	{
		this.showingMilestoneId = item.milestoneId;
		MilestoneProto milestoneProto = LDB.milestones.Select(this.showingMilestoneId);
		MilestoneData milestoneData = GameMain.data.milestoneSystem.milestoneDatas[item.milestoneId];
		string text = milestoneProto.name;
		this.icon.sprite = milestoneProto.iconSprite;
		string text2;
		// Unlocked milestones show the journal text and hide the condition line; locked ones show
		// the default description plus the condition string in fainter colours.
		if (milestoneData.unlockTick > 0L)
		{
			text2 = milestoneData.journalData.Translate(GameMain.data);
			this.conditionTextComp.gameObject.SetActive(false);
			this.icon.color = new Color(0.467f, 0.638f, 1f, 0.439f);
			this.titleComp.color = new Color(0.495f, 0.655f, 1f, 0.698f);
			this.subTextComp.color = new Color(0.613f, 0.613f, 0.613f, 0.573f);
		}
		else
		{
			text2 = milestoneProto.defaultDesc;
			this.conditionTextComp.text = milestoneProto.conditionString;
			this.conditionTextComp.gameObject.SetActive(true);
			this.icon.color = new Color(1f, 1f, 1f, 0.035f);
			this.titleComp.color = new Color(1f, 1f, 1f, 0.25f);
			this.subTextComp.color = new Color(0.612f, 0.612f, 0.612f, 0.39f);
		}
		this.titleComp.text = text;
		this.subTextComp.text = text2;
		Vector2 vector;
		// The corner picks a pivot on a 3x3 grid, rows top to bottom and columns right to left: 1
		// is (1,1), 3 is (0,1), 9 is (0,0). Any other value centres it.
		switch (item.tipCorner)
		{
		case 1:
			vector = new Vector2(1f, 1f);
			break;
		case 2:
			vector = new Vector2(0.5f, 1f);
			break;
		case 3:
			vector = new Vector2(0f, 1f);
			break;
		case 4:
			vector = new Vector2(1f, 0.5f);
			break;
		case 5:
			vector = new Vector2(0.5f, 0.5f);
			break;
		case 6:
			vector = new Vector2(0f, 0.5f);
			break;
		case 7:
			vector = new Vector2(1f, 0f);
			break;
		case 8:
			vector = new Vector2(0.5f, 0f);
			break;
		case 9:
			vector = new Vector2(0f, 0f);
			break;
		default:
			vector = new Vector2(0.5f, 0.5f);
			break;
		}
		// The locked base height of 207 leaves room for the condition line; unlocked uses 152.
		int num = (milestoneData.unlockTick > 0L) ? 152 : 207;
		// Width is fixed at 440 before preferredHeight is read, so the text wraps at that width.
		this.selfRect.sizeDelta = new Vector2(440f, this.selfRect.sizeDelta.y);
		// Text height is rounded down to an even number and the base is added. With
		// preferredHeight 95.3 and a locked milestone: 47*2 = 94, 94 + 207 = 301, then 301/2*2 =
		// 300.
		int num2 = (int)(this.subTextComp.preferredHeight / 2f) * 2 + num;
		num2 = num2 / 2 * 2;
		this.selfRect.sizeDelta = new Vector2(440f, num2);
		// forcePosition snaps position and pivot at once; otherwise only targets are set and
		// Update tweens toward them.
		if (forcePosition)
		{
			Vector2 anchoredPosition = item.selfRect.anchoredPosition + item.tipOffset;
			this.targetPos = anchoredPosition;
			this.selfRect.anchoredPosition = anchoredPosition;
			Vector2 vector2 = vector;
			this.targetPivot = vector2;
			this.selfRect.pivot = vector2;
		}
		else
		{
			this.targetPos = item.selfRect.anchoredPosition + item.tipOffset;
			this.targetPivot = vector;
		}
		this.selfRect.localScale = new Vector3(1f, 1f, 1f);
		base.gameObject.SetActive(true);
	}

	public void Open(UIMilestoneItem item, bool forcePosition)
	{
		this.fadeTarget = 1f;
		this.SetMilestoneTip(item, forcePosition);
	}

	private void Close()
	{
		base.gameObject.SetActive(false);
		this.showingMilestoneId = -1;
		this.fadeTarget = 0f;
		this.fade = 0f;
	}

	private void Update()
	{
		// Fade rises at fadeInSpeed per second, capped at 1, and falls at fadeOutSpeed, floored at
		// 0. With the defaults, fading in takes 0.25 s and fading out 1 s.
		if (this.fade <= this.fadeTarget)
		{
			this.fade += Time.deltaTime * this.fadeInSpeed;
			this.fade = ((this.fade < 1f) ? this.fade : 1f);
		}
		if (this.fade > this.fadeTarget)
		{
			this.fade -= Time.deltaTime * this.fadeOutSpeed;
			this.fade = ((this.fade > 0f) ? this.fade : 0f);
		}
		if (this.fade <= 0f)
		{
			this.Close();
		}
		// Tweening runs only while an id is shown; Close and OnDisable reset it to -1.
		if (this.showingMilestoneId > 0)
		{
			this.selfRect.anchoredPosition = Lerp.Tween(this.selfRect.anchoredPosition, this.targetPos, this.moveSpeed);
			this.selfRect.pivot = Lerp.Tween(this.selfRect.pivot, this.targetPivot, this.moveSpeed);
		}
	}

	private void OnDisable()
	{
		this.showingMilestoneId = -1;
	}

	[NonSerialized]
	public int showingMilestoneId = -1;

	[SerializeField]
	public CanvasGroup canvasGroup;

	[SerializeField]
	public Text titleComp;

	[SerializeField]
	public Text subTextComp;

	[SerializeField]
	public RectTransform selfRect;

	[SerializeField]
	public RectTransform subTextBgRect;

	[SerializeField]
	public Image icon;

	[SerializeField]
	public Text conditionTextComp;

	private const int width = 440;

	public float fadeInSpeed = 4f;

	public float fadeOutSpeed = 1f;

	public float moveSpeed = 30f;

	public Vector2 targetPos;

	public Vector2 targetPivot;

	private float _fade;

	public float fadeTarget;
}
