/*
 * Shows a small warning tip when the game data reports abnormalities, except in sandbox mode, and
 * only once per init. Determine opens the tip when it has not warned yet and the abnormality data
 * is not clean. Once the player asks to hide it, Determine closes it after a countdown. Opening
 * marks the tip as warned, resets its state and runs the label-sizing step, and each
 * abnormality-checked event runs that step again. Update counts the close delay down and pins the
 * tip's vertical position, which differs in the combat screen.
 */
using NGPT;
using UnityEngine;
using UnityEngine.UI;
public class UIAbnormalityTip : ManualBehaviour
{
	protected override bool _OnInit()
	{
		// Init fails when the supplied data is not GameData, because every event subscription and
		// query below goes through gameData.
		this.gameData = (this.data as GameData);
		if (this.gameData == null)
		{
			return false;
		}
		this.isWarned = false;
		return true;
	}

	protected override void _OnFree()
	{
		this.isWarned = false;
	}

	protected override void _OnOpen()
	{
		// Set before anything else so Determine will not reopen the tip after it closes; only the
		// next init or free clears it.
		this.isWarned = true;
		this.ResetState();
		this.SetUpdating();
	}

	protected override void _OnClose()
	{
		this.ResetState();
	}

	protected override void _OnUpdate()
	{
		if (this.willClose)
		{
			this.closeDelayTime -= Time.deltaTime;
		}
		RectTransform rectTransform = base.transform as RectTransform;
		// The target y is -200 in the combat screen and 287 otherwise. The 0.5 tolerance stops the
		// position being rewritten every frame once it is already there.
		float num = VFInput.inCombatScreenGUI ? -200f : 287f;
		if (Mathf.Abs(rectTransform.anchoredPosition.y - num) > 0.5f)
		{
			rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, num);
		}
	}

	protected override void _OnRegEvent()
	{
		this.gameData.abnormalData.onAbnormalityChecked += this.OnAbnormalityChecked;
	}

	protected override void _OnUnregEvent()
	{
		this.gameData.abnormalData.onAbnormalityChecked -= this.OnAbnormalityChecked;
	}

	private void ResetState()
	{
		this.willClose = false;
		this.curAbnormalityId = 0;
		this.abnormalityNameText.text = "";
		// The width is collapsed to zero so the next grow tween in SetUpdating starts from
		// nothing.
		this.sizeTween.current = new Vector2(0f, this.sizeTween.current.y);
		this.mainTweener.enabled = false;
	}

	private void SetWillClose()
	{
		if (!this.willClose)
		{
			this.mainTweener.Play1To0Continuing();
			this.willClose = true;
			// Determine closes the tip only after this 3 second countdown, decremented in
			// _OnUpdate, reaches zero.
			this.closeDelayTime = 3f;
		}
	}

	private void SetUpdating()
	{
		int nearestCheckedAbnormality = this.gameData.abnormalData.GetNearestCheckedAbnormality();
		if (this.curAbnormalityId != nearestCheckedAbnormality)
		{
			// The label and the grow-in tween run only on the first change away from id 0. Later
			// changes just record the new id, which the detail box uses.
			if (this.curAbnormalityId == 0)
			{
				this.abnormalityNameText.text = "数据异常".Translate();
				// The width is the text's preferred width plus 76 of padding, capped at 300. A
				// preferred width of 180 gives 256, and 260 gives 300.
				this.sizeTween.to = new Vector2(Mathf.Min(300f, this.abnormalityNameText.preferredWidth + 76f), this.sizeTween.to.y);
				this.mainTweener.Play0To1();
			}
			this.curAbnormalityId = nearestCheckedAbnormality;
		}
	}

	public void Determine()
	{
		if (!this.active)
		{
			if (!this.isWarned && !this.gameData.abnormalData.NothingAbnormal() && !GameMain.data.gameDesc.isSandboxMode)
			{
				this._Open();
				return;
			}
		}
		else if (this.willClose && this.closeDelayTime <= 0f)
		{
			this._Close();
		}
	}

	public void OnClickTip()
	{
		// Clicks are ignored while the main tweener is enabled.
		if (!this.mainTweener.enabled)
		{
			UIMessageBox.Show("数据异常详情".Translate(), this.gameData.abnormalData.GetAbnormalityDetail(this.curAbnormalityId, 0), "关闭消息".Translate(), "隐藏异常提示".Translate(), 1, null, new UIMessageBox.Response(this.OnClickHideTipBtn));
		}
	}

	private void OnClickHideTipBtn()
	{
		this.SetWillClose();
	}

	public void OnAbnormalityChecked(int protoId)
	{
		this.SetUpdating();
	}

	private GameData gameData;

	public Tweener mainTweener;

	[SerializeField]
	public Text abnormalityNameText;

	[SerializeField]
	public TweenSizeDelta sizeTween;

	private bool isWarned;

	private int curAbnormalityId;

	private bool willClose;

	private float closeDelayTime;
}
