/*
 * Drives the mecha energy HUD from the Mecha object in data. Each frame _OnUpdate fills the
 * energy, shield and HP bars and moves an arrow group to the energy level. The arrows point left
 * or right by the sign of the net energy change, and how many show depends on how fast the core
 * fills or drains. While the hover tip is open, the tip text is rebuilt every 20 frames from
 * EnergyChangeString lines, grouped into generation, usage and a total. Feature key 1100000,
 * toggled by a sandbox-only button, makes the bar read full and the text show the capacity.
 */
using System.Text;
using NGPT;
using UnityEngine;
using UnityEngine.UI;

public class UIMechaEnergy : ManualBehaviour
{
	protected override void _OnCreate()
	{
		// The builders are pre-sized and pre-filled because WriteKMG rewrites them in place each
		// frame instead of allocating new strings. The W builders end with a closing color tag
		// that matches the color tag EnergyChangeString opens before them.
		this.textBuilderJ = new StringBuilder("         J", 12);
		this.textBuilderW = new StringBuilder("         W</color>", 20);
		this.textBuilderW2 = new StringBuilder("         W</color>", 20);
	}

	protected override void _OnRegEvent()
	{
		this.infiniteEnergyButton.onClick += this.OnInfiniteEnergyButtonClick;
	}

	protected override void _OnUnregEvent()
	{
		this.infiniteEnergyButton.onClick -= this.OnInfiniteEnergyButtonClick;
	}

	/// <summary>
	/// Returns one rich-text line for an energy category. Indices below 32 read
	/// energyChanges[func], and any other value, used as 32, reads the total. A negative value is
	/// drawn orange and a positive one blue, and a zero value returns an empty string so the caller
	/// can skip it.
	/// </summary>
	public string EnergyChangeString(Mecha mecha, int func)
	{
		// Scales the stored value by 60 before display.
		double num = (func < 32) ? (mecha.energyChanges[func] * 60.0) : (mecha.totalEnergyChange * 60.0);
		bool flag = num < 0.0;
		// Rounds half away from zero. For example, -12.6 becomes -13.1 and truncates to -13, while
		// 0.4 truncates to 0, which produces the empty result.
		long num2 = (long)(num + (flag ? -0.5 : 0.5));
		if (num2 == 0L)
		{
			return "";
		}
		// Turns the consumption ratio into a percent suffix. A ratio of 1.25 gives " (+25.0%)" and
		// 0.9 gives " (-10.0%)". Anything within 0.001 of 1 gives no suffix.
		double num3 = mecha.reactorPowerConsRatio - 1.0;
		string str;
		if (num3 > 0.001)
		{
			str = string.Format(" (+{0:0.0}%)", num3 * 100.0);
		}
		else if (num3 < -0.001)
		{
			str = string.Format(" ({0:0.0}%)", num3 * 100.0);
		}
		else
		{
			str = "";
		}
		// The total uses its own builder, so writing it doesn't overwrite the text of a category
		// line.
		StringBuilder stringBuilder = (func < 32) ? this.textBuilderW : this.textBuilderW2;
		StringBuilderUtility.WriteKMG(stringBuilder, 8, num2, true);
		string str2 = stringBuilder.ToString();
		if (flag)
		{
			switch (func)
			{
			case 0:
				return Localization.Translate("核心发电") + "<color=\"#FD965EC0\">" + str2 + "\r\n";
			case 1:
				return Localization.Translate("燃烧室发电") + "<color=\"#FD965EC0\">" + str2 + "\r\n";
			case 2:
				return Localization.Translate("电网充电") + "<color=\"#FD965EC0\">" + str2 + "\r\n";
			case 3:
				// Only categories 3 to 7, 9 and 15 carry the ratio suffix.
				return Localization.Translate("机体移动") + "<color=\"#FD965EC0\">" + str2 + str + "\r\n";
			case 4:
				return Localization.Translate("推进器") + "<color=\"#FD965EC0\">" + str2 + str + "\r\n";
			case 5:
				return Localization.Translate("采集作业") + "<color=\"#FD965EC0\">" + str2 + str + "\r\n";
			case 6:
				return Localization.Translate("合成器") + "<color=\"#FD965EC0\">" + str2 + str + "\r\n";
			case 7:
				return Localization.Translate("实验室") + "<color=\"#FD965EC0\">" + str2 + str + "\r\n";
			case 8:
				return Localization.Translate("建设机") + "<color=\"#FD965EC0\">" + str2 + "\r\n";
			case 9:
				return Localization.Translate("曲率驱动") + "<color=\"#FD965EC0\">" + str2 + str + "\r\n";
			case 10:
				return Localization.Translate("能量盾") + "<color=\"#FD965EC0\">" + str2 + "\r\n";
			case 11:
				return Localization.Translate("激光武器充能") + "<color=\"#FD965EC0\">" + str2 + "\r\n";
			case 12:
				return Localization.Translate("地面战斗无人机") + "<color=\"#FD965EC0\">" + str2 + "\r\n";
			case 13:
				return Localization.Translate("太空战斗无人机") + "<color=\"#FD965EC0\">" + str2 + "\r\n";
			case 14:
				return Localization.Translate("武器射击") + "<color=\"#FD965EC0\">" + str2 + "\r\n";
			case 15:
				return Localization.Translate("立即建造") + "<color=\"#FD965EC0\">" + str2 + str + "\r\n";
			case 32:
				// The total line is the last in the tip, so it has no trailing line break.
				return Localization.Translate("总计") + "<color=\"#FD965EC0\">" + str2;
			default:
				return Localization.Translate("未知用途") + "<color=\"#FD965EC0\">" + str2 + "\r\n";
			}
		}
		// The non-negative branch repeats the same labels and suffix rules with the blue color.
		switch (func)
		{
		case 0:
			return Localization.Translate("核心发电") + "<color=\"#61D8FFC0\">" + str2 + "\r\n";
		case 1:
			return Localization.Translate("燃烧室发电") + "<color=\"#61D8FFC0\">" + str2 + "\r\n";
		case 2:
			return Localization.Translate("电网充电") + "<color=\"#61D8FFC0\">" + str2 + "\r\n";
		case 3:
			return Localization.Translate("机体移动") + "<color=\"#61D8FFC0\">" + str2 + str + "\r\n";
		case 4:
			return Localization.Translate("推进器") + "<color=\"#61D8FFC0\">" + str2 + str + "\r\n";
		case 5:
			return Localization.Translate("采集作业") + "<color=\"#61D8FFC0\">" + str2 + str + "\r\n";
		case 6:
			return Localization.Translate("合成器") + "<color=\"#61D8FFC0\">" + str2 + str + "\r\n";
		case 7:
			return Localization.Translate("实验室") + "<color=\"#61D8FFC0\">" + str2 + str + "\r\n";
		case 8:
			return Localization.Translate("建设机") + "<color=\"#61D8FFC0\">" + str2 + "\r\n";
		case 9:
			return Localization.Translate("曲率驱动") + "<color=\"#61D8FFC0\">" + str2 + str + "\r\n";
		case 10:
			return Localization.Translate("能量盾") + "<color=\"#61D8FFC0\">" + str2 + "\r\n";
		case 11:
			return Localization.Translate("激光武器充能") + "<color=\"#61D8FFC0\">" + str2 + "\r\n";
		case 12:
			return Localization.Translate("地面战斗无人机") + "<color=\"#61D8FFC0\">" + str2 + "\r\n";
		case 13:
			return Localization.Translate("太空战斗无人机") + "<color=\"#61D8FFC0\">" + str2 + "\r\n";
		case 14:
			return Localization.Translate("武器射击") + "<color=\"#61D8FFC0\">" + str2 + "\r\n";
		case 15:
			return Localization.Translate("立即建造") + "<color=\"#61D8FFC0\">" + str2 + str + "\r\n";
		case 32:
			return Localization.Translate("总计") + "<color=\"#61D8FFC0\">" + str2;
		default:
			return Localization.Translate("未知用途") + "<color=\"#61D8FFC0\">" + str2 + "\r\n";
		}
	}

	protected override void _OnUpdate()
	{
		if (GameMain.mainPlayer == null)
		{
			return;
		}
		// Assumes data holds a Mecha. The cast is not checked for null.
		Mecha mecha = this.data as Mecha;
		bool flag = GameMain.data.history.HasFeatureKey(1100000) && GameMain.sandboxToolsEnabled;
		// A zero capacity shows an empty bar rather than dividing by zero, and flag forces a full
		// bar.
		this.energyBar.fillAmount = ((mecha.coreEnergyCap == 0.0) ? 0f : ((float)(flag ? 1.0 : (mecha.coreEnergy / mecha.coreEnergyCap))));
		// The arrow group's x position scales the fill to 0–500.
		float num = this.energyBar.fillAmount * 500f;
		this.shieldBar.fillAmount = ((mecha.energyShieldCapacity == 0L) ? 0f : ((float)((double)mecha.energyShieldEnergy / (double)mecha.energyShieldCapacity)));
		this.hpBar.fillAmount = (float)mecha.hp / (float)mecha.hpMaxApplied;
		// The HP bar is shown only while HP is below the applied maximum.
		this.hpBar.enabled = (mecha.hp != mecha.hpMaxApplied);
		this.arrowGroup.anchoredPosition = new Vector2(num, 0f);
		// Adding 0.1 before truncating stops a value like 99.9999 from showing as 99.
		long num2 = flag ? ((long)(mecha.coreEnergyCap + 0.1)) : ((long)(mecha.coreEnergy + 0.1));
		StringBuilderUtility.WriteKMG(this.textBuilderJ, 8, num2, true);
		this.energyText.text = this.textBuilderJ.ToString();
		this.infiniteEnergyButton.highlighted = flag;
		double totalEnergyChange = mecha.totalEnergyChange;
		int num3 = 0;
		if (totalEnergyChange < 0.0)
		{
			foreach (Image image in this.arrows)
			{
				image.sprite = this.leftArrow;
				image.color = this.leftColor;
			}
			// Arrow count comes from capacity divided by the size of the change. Above 18000 gives
			// 1 arrow, above 4000 gives 2, otherwise 3. For example, a capacity of 1e9 draining
			// 1e5 gives 10000, so 2 arrows. A change of exactly zero leaves 0 arrows.
			double num4 = mecha.coreEnergyCap / -totalEnergyChange;
			if (num4 > 18000.0)
			{
				num3 = 1;
			}
			else if (num4 > 4000.0)
			{
				num3 = 2;
			}
			else
			{
				num3 = 3;
			}
		}
		else if (totalEnergyChange > 0.0)
		{
			foreach (Image image2 in this.arrows)
			{
				image2.sprite = this.rightArrow;
				image2.color = this.rightColor;
			}
			double num5 = mecha.coreEnergyCap / totalEnergyChange;
			if (num5 > 18000.0)
			{
				num3 = 1;
			}
			else if (num5 > 4000.0)
			{
				num3 = 2;
			}
			else
			{
				num3 = 3;
			}
		}
		// Enables the first num3 arrows and disables the rest.
		for (int j = 0; j < this.arrows.Length; j++)
		{
			if (j < num3)
			{
				this.arrows[j].enabled = true;
			}
			else
			{
				this.arrows[j].enabled = false;
			}
		}
		// The bar flashes only while draining below 20% full. Otherwise the tween is allowed to
		// finish its cycle and stop at its start.
		if (totalEnergyChange < 0.0 && this.energyBar.fillAmount < 0.2f)
		{
			this.flashTweener.enabled = true;
			this.flashTweener.playMode = NGPT.PlayMode.PlayForever;
		}
		else
		{
			this.flashTweener.playMode = NGPT.PlayMode.StopWhenBackToBeginning;
		}
		// Hides the arrows when they would run past the bar's end, and the limit tightens by 6 per
		// arrow. With 3 arrows, the group hides once x reaches 485, which is a fill of 0.97.
		this.arrowGroup.gameObject.SetActive(num < (float)(503 - num3 * 6));
		if (this.energyChangesTip.tipShowing)
		{
			// Because framenum resets to 0 while the tip is closed, the first frame after opening
			// rebuilds the text at once.
			bool flag2 = this.framenum % 20 == 0;
			this.framenum++;
			if (flag2)
			{
				string text = "";
				bool flag3 = false;
				// Generation covers indices 0 to 2 and counts only values above 0.017. Usage
				// covers 3 to 31 and counts only values below -0.017. Each group gets its header
				// only if at least one line qualifies.
				for (int k = 0; k <= 2; k++)
				{
					if (mecha.energyChanges[k] > 0.017)
					{
						if (!flag3)
						{
							text = text + Localization.Translate("发电") + "\r\n";
							flag3 = true;
						}
						text += this.EnergyChangeString(mecha, k);
					}
				}
				flag3 = false;
				for (int l = 3; l < 32; l++)
				{
					if (mecha.energyChanges[l] < -0.017)
					{
						if (!flag3)
						{
							text = text + Localization.Translate("使用") + "\r\n";
							flag3 = true;
						}
						text += this.EnergyChangeString(mecha, l);
					}
				}
				text += "\r\n";
				text += this.EnergyChangeString(mecha, 32);
				this.energyChangesTip.tips.tipText = text;
				this.energyChangesTip.UpdateTip();
			}
		}
		else
		{
			this.framenum = 0;
		}
		this.infiniteEnergyButton.gameObject.SetActive(GameMain.sandboxToolsEnabled);
	}

	/// <summary>
	/// Toggles feature key 1100000 in the game history, which _OnUpdate reads together with
	/// sandboxToolsEnabled.
	/// </summary>
	public void OnInfiniteEnergyButtonClick(int obj)
	{
		GameData data = GameMain.data;
		if (!data.history.HasFeatureKey(1100000))
		{
			data.history.RegFeatureKey(1100000);
			return;
		}
		data.history.UnregFeatureKey(1100000);
	}

	[SerializeField]
	public Image energyBar;

	[SerializeField]
	public Image shieldBar;

	[SerializeField]
	public Image hpBar;

	[SerializeField]
	public Text energyText;

	[SerializeField]
	public RectTransform arrowGroup;

	[SerializeField]
	public Image[] arrows;

	[SerializeField]
	public UIButton energyChangesTip;

	[SerializeField]
	public Tweener flashTweener;

	[SerializeField]
	public UIButton infiniteEnergyButton;

	[SerializeField]
	public Color leftColor;

	[SerializeField]
	public Color rightColor;

	[SerializeField]
	public Sprite leftArrow;

	[SerializeField]
	public Sprite rightArrow;

	private StringBuilder textBuilderJ;

	private StringBuilder textBuilderW;

	private StringBuilder textBuilderW2;

	private int framenum;
}
