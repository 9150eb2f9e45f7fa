/*
 * Shows a floating tip with a signed change count and a running total for an item. SetData fills
 * the texts, picks the tween colours and starts the tweeners. Each _OnUpdate eases the shown total
 * toward the real one and snaps the tip to a fixed height. It also fades the tip out after about 5
 * seconds and closes it at 5.8. While the player's reform tool is drawing, changes from several
 * SetData calls are summed and the timer is held, so the tip stays up until drawing stops.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using NGPT;

public class UISandUpTip : ManualBehaviour
{
	public RectTransform trans;

	[SerializeField]
	public Text itemNameText;

	[SerializeField]
	public Text getNumText;

	[SerializeField]
	public Text totalNumText;

	public Tweener[] tweeners;

	[NonSerialized]
	public bool fadeOutCalled = true;

	[SerializeField]
	public TweenGraphicColor changedTweenColor;

	[SerializeField]
	public TweenSizeDelta sizeTween;

	[SerializeField]
	public Color positiveToColor;

	[SerializeField]
	public Color positiveFromColor;

	[SerializeField]
	public Color negativeToColor;

	[SerializeField]
	public Color negativeFromColor;

	/// <summary>
	/// The change shown in getNumText: summed over SetData calls while the reform tool is drawing,
	/// replaced otherwise.
	/// </summary>
	private long getCount;

	private long prevCount;

	private long totalCount;

	/// <summary>
	/// Eased value shown in totalNumText; it starts at prevCount and converges to totalCount.
	/// </summary>
	private double displayCount;

	/// <summary>
	/// Seconds since the last SetData; 0.45 starts the easing, 5 starts the fade, 5.8 closes.
	/// </summary>
	private float time;

	private Vector2 oriSize;

	private StringBuilder sb1;

	private bool inOperation;

	private void _Reset()
	{
		this.getCount = 0L;
		this.totalCount = 0L;
		this.displayCount = 0.0;
		this.time = 0f;
		this.getNumText.text = "";
		this.totalNumText.text = "";
		this.fadeOutCalled = true;
	}

	protected override bool _OnInit()
	{
		// Reused buffer of nine spaces, capacity 12, that WriteKMG fills with an 8-wide total so
		// the text can be rebuilt without a new builder each frame.
		this.sb1 = new StringBuilder("         ", 12);
		// Captured once so _OnOpen can restore the size that sizeTween changes.
		this.oriSize = this.trans.sizeDelta;
		return true;
	}

	protected override void _OnFree()
	{
	}

	/// <summary>
	/// restart true replays every tweener from the start; false only rewinds tweeners 1 and 2 to
	/// 0.3 and 0.5, so the non-restart path needs at least three tweeners.
	/// </summary>
	public void SetData(long _getCnt, long _prevCnt, long _totalCnt, bool restart)
	{
		Player mainPlayer = GameMain.mainPlayer;
		PlayerAction_Build playerAction_Build = (mainPlayer != null) ? mainPlayer.controller.actionBuild : null;
		if (playerAction_Build != null)
		{
			// If there is no player or build action, inOperation keeps its last value.
			this.inOperation = playerAction_Build.reformTool.drawing;
		}
		if (this.inOperation)
		{
			this.getCount += _getCnt;
		}
		else
		{
			this.getCount = _getCnt;
		}
		this.prevCount = _prevCnt;
		this.totalCount = _totalCnt;
		// The total counts from the previous count toward the new one; e.g. prev 100, total 200
		// shows 100 first.
		this.displayCount = (double)this.prevCount;
		// Width is the item name's preferred width plus 140, capped at 300: a 100-wide name gives
		// 240, a 200-wide name gives 300.
		this.sizeTween.to = new Vector2(Mathf.Min(300f, this.itemNameText.preferredWidth + 140f), this.sizeTween.to.y);
		if (restart)
		{
			this.time = 0f;
			this.fadeOutCalled = false;
			for (int i = 0; i < this.tweeners.Length; i++)
			{
				this.tweeners[i].Play0To1();
			}
		}
		else
		{
			this.tweeners[1].Play0To1();
			this.tweeners[1].normalizedTime = 0.3f;
			this.tweeners[2].Play0To1();
			this.tweeners[2].normalizedTime = 0.5f;
		}
		if (restart)
		{
			this.time = 0f;
		}
		else
		{
			// Starting at 0.3 means easing begins 0.15 s after a non-restart update instead of
			// 0.45 s.
			this.time = 0.3f;
		}
		// A zero change takes the negative branch and shows "- 0" with the negative colours.
		if (this.getCount > 0L)
		{
			this.getNumText.text = "+ " + this.getCount.ToString();
			this.changedTweenColor.from = this.positiveFromColor;
			this.changedTweenColor.to = this.positiveToColor;
		}
		else
		{
			this.getNumText.text = "- " + (-this.getCount).ToString();
			this.changedTweenColor.from = this.negativeFromColor;
			this.changedTweenColor.to = this.negativeToColor;
		}
		// Adding 0.99 before truncating rounds fractions up: 150.2 shows as 151, while 150.0 stays
		// 150.
		StringBuilderUtility.WriteKMG(this.sb1, 8, (long)(this.displayCount + 0.99), true);
		this.totalNumText.text = this.sb1.ToString();
	}

	protected override void _OnOpen()
	{
		this._Reset();
		this.trans.sizeDelta = this.oriSize;
		// _Reset sets fadeOutCalled to true, so it is cleared again here to allow the fade once
		// this showing times out.
		this.fadeOutCalled = false;
	}

	protected override void _OnClose()
	{
		this._Reset();
	}

	protected override void _OnUpdate()
	{
		Player mainPlayer = GameMain.mainPlayer;
		PlayerAction_Build playerAction_Build = (mainPlayer != null) ? mainPlayer.controller.actionBuild : null;
		float targetY = this.trans.anchoredPosition.y;
		// The target height depends only on the Z-screen state: 165 there, 235 otherwise; the
		// position is written only when it is more than 1 unit off.
		if (UIRoot.instance.uiGame.inZScreen)
		{
			targetY = 165f;
		}
		else
		{
			targetY = 235f;
		}
		if (Mathf.Abs(targetY - this.trans.anchoredPosition.y) > 1f)
		{
			this.trans.anchoredPosition = new Vector2(this.trans.anchoredPosition.x, targetY);
		}
		if (playerAction_Build != null)
		{
			this.inOperation = playerAction_Build.reformTool.drawing;
		}
		this.time += Time.deltaTime;
		if (!this.inOperation)
		{
			// Clearing here means a drawing session that starts later sums from zero rather than
			// from the last shown change.
			this.getCount = 0L;
		}
		if (this.time > 0.45f)
		{
			// Each frame closes 10% of the gap, e.g. shown 100 toward 200 gives 110, then 119,
			// then 127.1; the speed depends on frame rate.
			this.displayCount = this.displayCount * 0.899999976158142 + (double)((float)this.totalCount * 0.1f);
		}
		// Redraw only while the shown value is more than 0.01 away from the total; once it
		// converges it snaps to the total, is drawn once more, and the text is then left as is.
		if (this.totalCount - this.displayCount > 0.00999999977648258 || this.totalCount - this.displayCount < -0.00999999977648258)
		{
			StringBuilderUtility.WriteKMG(this.sb1, 8, (long)(this.displayCount + 0.99), true);
			this.totalNumText.text = this.sb1.ToString();
		}
		else if (this.displayCount != (double)this.totalCount)
		{
			this.displayCount = (double)this.totalCount;
			StringBuilderUtility.WriteKMG(this.sb1, 8, this.totalCount, true);
			this.totalNumText.text = this.sb1.ToString();
		}
		if (this.time > 5f)
		{
			// While drawing, the frame's delta is taken back, so time stays just over 5 and
			// neither the fade nor the close fires.
			if (!this.inOperation)
			{
				if (!this.fadeOutCalled)
				{
					for (int i = 0; i < this.tweeners.Length; i++)
					{
						this.tweeners[i].Play1To0();
					}
				}
				this.fadeOutCalled = true;
			}
			else
			{
				this.time -= Time.deltaTime;
			}
		}
		if (this.time > 5.8f)
		{
			// Reached 0.8 s after the fade starts, because time is only held while drawing.
			this._Close();
		}
	}
}
