/*
 * Shows three galaxy-wide totals on a collapsible panel and counts the displayed numbers toward
 * their targets. Targets are read from the shared milky-way data at init and again whenever the
 * logic raises onUpdateStatistic. Once the tween is past 0.8, _OnUpdate eases each display value
 * toward its target and rewrites the texts every frame. The cosmo button toggles the description,
 * and RefreshDescRectTransform positions the labels around the measured width of the generation
 * text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIMilkyWayStatistics : ManualBehaviour
{
	public bool mouseInGUI
	{
		get
		{
			return this.cosmoBtn._isPointerEnter;
		}
	}

	/// <summary>
	/// True while any of the three eased display values differs from its target.
	/// </summary>
	private bool scrollToTarget
	{
		get
		{
			return this.displayTotalDysonSphere != this.targetTotalDysonSphere || this.displayTotalGenCapLessThanE != this.targetTotalGenCapLow || this.displayTotalSailLaunchedLessThanE != this.targetTotalSailLaunched;
		}
	}

	protected override void _OnCreate()
	{
		this.displayTotalDysonSphere = 0L;
		this.displayTotalGenCapLessThanE = 0L;
		this.displayTotalGenCapMoreThanE = 0L;
		this.displayTotalSailLaunchedLessThanE = 0L;
	}

	protected override void _OnDestroy()
	{
		this.displayTotalDysonSphere = 0L;
		this.displayTotalGenCapLessThanE = 0L;
		this.displayTotalGenCapMoreThanE = 0L;
		this.displayTotalSailLaunchedLessThanE = 0L;
	}

	protected override bool _OnInit()
	{
		this.milkyWaydata = DSPGame.milkyWayLogic.milkyWayData;
		DSPGame.milkyWayLogic.onUpdateStatistic += this.OnUpdateStatisticData;
		this.cosmoBtn.onClick += this.OnCosmoButtonClick;
		if (this.milkyWaydata != null)
		{
			this.targetTotalDysonSphere = this.milkyWaydata.totalDysonSphere;
			// Stored capacity is multiplied by 60 before display, here and in
			// OnUpdateStatisticData.
			this.targetTotalGenCapLow = this.milkyWaydata.totalGenCap * 60L;
			this.targetTotalSailLaunched = this.milkyWaydata.totalSailLaunched;
		}
		// Tooltip width depends on whether the language is CJK.
		this.cosmoBtn.tips.width = (Localization.isCJK ? 358 : 508);
		return true;
	}

	protected override void _OnFree()
	{
		if (this.milkyWaydata != null)
		{
			this.milkyWaydata = null;
		}
		DSPGame.milkyWayLogic.onUpdateStatistic -= this.OnUpdateStatisticData;
		this.cosmoBtn.onClick -= this.OnCosmoButtonClick;
	}

	protected override void _OnOpen()
	{
		this.tweener.Play0To1();
		this.descActive = true;
		// Fills the text with the full target value only so its preferred width can size the
		// layout, then clears it before counting starts.
		this.dysonGenText.text = this.PowerGenToString(this.targetTotalGenCapLow, 0L);
		this.RefreshDescRectTransform();
		this.dysonGenText.text = "";
	}

	protected override void _OnClose()
	{
		this.tweener.Play1To0();
		this.descActive = false;
	}

	protected override void _OnUpdate()
	{
		this.arrowRt.eulerAngles = (this.descActive ? new Vector3(0f, 0f, -90f) : new Vector3(0f, 0f, 90f));
		if (this.tweener.normalizedTime > 0.8f && this.scrollToTarget)
		{
			double num = (double)this.displayTotalDysonSphere;
			double num2 = (double)this.displayTotalGenCapLessThanE;
			double num3 = (double)this.displayTotalSailLaunchedLessThanE;
			// Lerp.Tween moves each value part way to its target at the given rate, and Ceiling
			// rounds the eased value up to a whole count.
			num = Lerp.Tween(num, (double)this.targetTotalDysonSphere, 6.0);
			num2 = Lerp.Tween(num2, (double)this.targetTotalGenCapLow, 16.0002);
			num3 = Lerp.Tween(num3, (double)this.targetTotalSailLaunched, Localization.isCJK ? 4.9998000000000005 : 6.0);
			this.displayTotalDysonSphere = (long)Math.Ceiling(num);
			this.displayTotalGenCapLessThanE = (long)Math.Ceiling(num2);
			this.displayTotalSailLaunchedLessThanE = (long)Math.Ceiling(num3);
		}
		this.totalPlayerText.text = this.displayTotalDysonSphere.ToString("#,##0");
		this.totalGenCapsText.text = this.PowerGenToString(this.displayTotalGenCapLessThanE, this.displayTotalGenCapMoreThanE);
		this.totalsailLaunchedText.text = this.SailToString(this.displayTotalSailLaunchedLessThanE);
	}

	private void OnCosmoButtonClick(int data)
	{
		this.descActive = !this.descActive;
		// The tween's position is kept across the play call, so reversing mid-animation continues
		// from the current point.
		float normalizedTime = this.tweener.normalizedTime;
		if (this.descActive)
		{
			this.tweener.Play0To1();
		}
		else
		{
			this.tweener.Play1To0();
		}
		this.tweener.normalizedTime = normalizedTime;
	}

	/// <summary>
	/// Trace with text width 200, label width 150 and a desc width of 600. The text rect becomes
	/// 210 wide and num = 100 + 12 + 1 = 113, so the dividers sit at -113 and +113. Then num3 =
	/// |113 - 300 + 1| = 186 and num4 = 198, so the count columns sit at -198 and +198.
	/// </summary>
	public void RefreshDescRectTransform()
	{
		float preferredWidth = this.dysonGenText.preferredWidth;
		float preferredWidth2 = this.dysonGenLabel.preferredWidth;
		this.dysonGenTextRt.sizeDelta = new Vector2(preferredWidth + 10f, this.dysonGenTextRt.rect.height);
		int num = Mathf.RoundToInt((preferredWidth2 > preferredWidth) ? preferredWidth2 : preferredWidth) / 2 + 12 + 1;
		this.dividerLeft.anchoredPosition = new Vector2((float)(-(float)num), this.dividerLeft.anchoredPosition.y);
		this.dividerRight.anchoredPosition = new Vector2((float)num, this.dividerRight.anchoredPosition.y);
		int num2 = Mathf.RoundToInt(this.descRt.rect.width) / 2;
		int num3 = num - num2 + 1;
		num3 = ((num3 > 0) ? num3 : (-num3));
		int num4 = num3 + 12;
		this.dysonCntLabelRt.anchoredPosition = new Vector2((float)(-(float)num4), this.dysonCntLabelRt.anchoredPosition.y);
		this.dysonCntTextRt.anchoredPosition = new Vector2((float)(-(float)num4), this.dysonCntTextRt.anchoredPosition.y);
		this.sailCntLabelRt.anchoredPosition = new Vector2((float)num4, this.sailCntLabelRt.anchoredPosition.y);
		this.sailCntTextRt.anchoredPosition = new Vector2((float)num4, this.sailCntTextRt.anchoredPosition.y);
	}

	/// <summary>
	/// With high at or below 0, only low is printed with separators. Otherwise high is printed,
	/// then low padded to 18 digits in groups of three: high 2 and low 5 give
	/// "2,000,000,000,000,000,005 W".
	/// </summary>
	public string PowerGenToString(long low, long high)
	{
		if (high <= 0L)
		{
			return low.ToString("#,##0") + " W";
		}
		return string.Format("{0:#,##0},{1:000,000,000,000,000,000}", high, low) + " W";
	}

	public string SailToString(long count)
	{
		string text = count.ToString();
		string str = "";
		double num = 0.0;
		if (Localization.isKMG)
		{
			// In KMG locales the count is shown in millions, rounded down before formatting so the
			// display does not round up.
			num = Math.Floor((double)count / 1000000.0);
			text = num.ToString("#,##0");
		}
		else
		{
			// Other locales show hundred-millions to one decimal, so 250,000,000 becomes "2.5".
			// Both branches append the same translated unit word.
			num = (double)count / 1.0E+08;
			text = num.ToString("#,##0.0");
		}
		str = " " + "百万亿".Translate();
		return text + str;
	}

	public void OnUpdateStatisticData()
	{
		// Raised through onUpdateStatistic. Only the targets change here, and _OnUpdate then
		// counts the display values toward them.
		this.targetTotalDysonSphere = this.milkyWaydata.totalDysonSphere;
		this.targetTotalGenCapLow = this.milkyWaydata.totalGenCap * 60L;
		this.targetTotalSailLaunched = this.milkyWaydata.totalSailLaunched;
	}

	private MilkyWayData milkyWaydata;

	[SerializeField]
	public RectTransform arrowRt;

	[SerializeField]
	public NGPT.Tweener tweener;

	[SerializeField]
	public Text totalGenCapsText;

	[SerializeField]
	public Text totalsailLaunchedText;

	[SerializeField]
	public Text totalPlayerText;

	[SerializeField]
	public UIButton cosmoBtn;

	[SerializeField]
	public RectTransform dysonCntLabelRt;

	[SerializeField]
	public RectTransform dysonCntTextRt;

	[SerializeField]
	public RectTransform dysonGenLabelRt;

	[SerializeField]
	public RectTransform dysonGenTextRt;

	[SerializeField]
	public RectTransform sailCntLabelRt;

	[SerializeField]
	public RectTransform sailCntTextRt;

	[SerializeField]
	public RectTransform dividerLeft;

	[SerializeField]
	public RectTransform dividerRight;

	[SerializeField]
	public RectTransform descRt;

	[SerializeField]
	public Text dysonGenLabel;

	[SerializeField]
	public Text dysonGenText;

	private bool descActive;

	private const int PIXEL_INTERVAL = 12;

	private const double LERP_SPEED = 6.0;

	private long displayTotalDysonSphere;

	private long displayTotalGenCapLessThanE;

	private long displayTotalGenCapMoreThanE;

	private long displayTotalSailLaunchedLessThanE;

	private long targetTotalDysonSphere;

	private long targetTotalGenCapLow;

	private long targetTotalSailLaunched;
}
