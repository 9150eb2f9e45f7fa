/*
 * Draws one row of a kill statistics list: a model's icon and name, its kill or loss figure, a
 * peak value and a graph fed from the entry's detail series through a GPU buffer. Each update
 * reads the owning window's time level and detail level, looks up the model, picks wording and
 * colors by object type, uploads the series and scales the peak for display. The favorite buttons
 * toggle bits in the window's per-model favorite array and light up from the entry's current mask.
 * Rows with a negative index are neither positioned nor wired to the buttons.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIKillEntry : ManualBehaviour
{
	public UIKillEntryData entryData;

	[SerializeField]
	public Image itemIcon;

	[SerializeField]
	public UIButton favoriteBtn1;

	[SerializeField]
	public UIButton favoriteBtn2;

	[SerializeField]
	public UIButton favoriteBtn3;

	[SerializeField]
	public Text itemName;

	[SerializeField]
	public Text killLabel;

	[SerializeField]
	public Text killText;

	[SerializeField]
	public Text killUnitLabel;

	[SerializeField]
	public Text peakText;

	public RawImage statGraph;

	[SerializeField]
	public Color zeroColor;

	[SerializeField]
	public Color killColor;

	[SerializeField]
	public Color destroyedColor;

	[SerializeField]
	public Color neutraColor;

	[SerializeField]
	public Color killDetailColor;

	[SerializeField]
	public Color destroyedDetailColor;

	[SerializeField]
	public Color neutraDetailColor;

	[SerializeField]
	public RectTransform rectTransform;

	[SerializeField]
	public UIStatisticsWindow productionStatWindow;

	public int index;

	private double[] lvDivisors;
	private StringBuilder sb1;
	private StringBuilder sb2;
	private ComputeBuffer killBuffer;
	private Material material;
	private int lastTimeLevel;

	private const double LEVEL_1_DIVISOR = 1.0;

	private const double LEVEL_2_DIVISOR = 10.0;

	private const double LEVEL_3_DIVISOR = 60.0;

	private const double LEVEL_4_DIVISOR = 600.0;

	private const double LEVEL_5_DIVISOR = 6000.0;

	protected override void _OnCreate()
	{
		lvDivisors = new double[5];
		// Both builders are reused as scratch targets for WriteKMG on every update.
		sb1 = new StringBuilder("         ", 12);
		sb2 = new StringBuilder("         ", 12);
		int num = 600;
		// 600 slots times 2, because each long of the 600-long detail series fills two 4-byte
		// elements.
		killBuffer = new ComputeBuffer(num * 2, 4, ComputeBufferType.Default);
		// Copies the material so that colors and counts set on this row do not change the graphs
		// of other rows that share the asset.
		statGraph.material = UnityEngine.Object.Instantiate(statGraph.material);
		if (index >= 0)
		{
			// Stacks rows downward by row height. For example, index 3 with a 40-unit rect puts y
			// at -120.
			rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, (float)(-index) * rectTransform.rect.height);
		}
	}

	protected override void _OnDestroy()
	{
		if (killBuffer != null)
		{
			killBuffer.Release();
			// Set to null so that a second destroy does not release the buffer again.
			killBuffer = null;
		}
	}

	protected override bool _OnInit()
	{
		if (index >= 0)
		{
			// These subscriptions are paired with the removals in _OnFree, under the same index
			// test.
			favoriteBtn1.onClick += OnFavoriteButtonClick;
			favoriteBtn2.onClick += OnFavoriteButtonClick;
			favoriteBtn3.onClick += OnFavoriteButtonClick;
		}
		return true;
	}

	protected override void _OnFree()
	{
		if (index >= 0)
		{
			favoriteBtn1.onClick -= OnFavoriteButtonClick;
			favoriteBtn2.onClick -= OnFavoriteButtonClick;
			favoriteBtn3.onClick -= OnFavoriteButtonClick;
		}
	}

	protected override void _OnOpen()
	{
	}

	protected override void _OnClose()
	{
	}

	protected override void _OnUpdate()
	{
		int timeLevel = productionStatWindow.timeLevel;
		FavoriteButtonHighlighted();
		ModelProto modelProto = LDB.models.Select(entryData.modelId);
		if (modelProto == null)
		{
			return;
		}
		itemName.text = modelProto.displayName;
		itemIcon.sprite = modelProto.iconSprite;
		Color color = itemIcon.color;
		// Hides the image when the model has no sprite.
		color.a = ((!(modelProto.iconSprite == null)) ? 1 : 0);
		itemIcon.color = color;
		// flag selects kill wording and colors for anything but entities and craft. flag2 marks
		// vegetables and veins for the neutral colors.
		bool flag = modelProto.ObjectType != EObjectType.Entity && modelProto.ObjectType != EObjectType.Craft;
		bool flag2 = modelProto.ObjectType == EObjectType.Vegetable || modelProto.ObjectType == EObjectType.Vein;
		// Level 5 shows a running total, so it gets no per-minute unit.
		if (timeLevel == 5)
		{
			killLabel.text = (flag ? Localization.Translate("击杀总量") : Localization.Translate("损毁总量"));
			killUnitLabel.text = "";
		}
		else
		{
			killLabel.text = (flag ? Localization.Translate("击杀") : Localization.Translate("损毁"));
			killUnitLabel.text = "/min";
		}
		lastTimeLevel = timeLevel;
		long[] detail = entryData.detail;
		// The graph receives this peak before the label scaling below.
		float num = ComputePeak(detail);
		if (material == null)
		{
			// Fetched once and then reused on every later update.
			material = statGraph.GetModifiedMaterial(statGraph.material);
		}
		killBuffer.SetData(detail);
		material.SetColor("_ProductColor1", flag ? (flag2 ? neutraDetailColor : killDetailColor) : destroyedDetailColor);
		material.SetFloat("_MaxCount1", num);
		material.SetBuffer("_Buffer1", killBuffer);
		int detailLv = productionStatWindow.detailLv;
		// Scales the peak for the label only. Detail levels 0 to 4 multiply it by 600, 60, 10, 1
		// and 0.1, so a peak of 5 at level 1 shows 300. Other levels leave it unscaled.
		if (detailLv == 0)
		{
			num *= 600f;
		}
		else if (detailLv == 1)
		{
			num *= 60f;
		}
		else if (detailLv == 2)
		{
			num *= 10f;
		}
		else if (detailLv == 3)
		{
			num *= 1f;
		}
		else if (detailLv == 4)
		{
			num *= 0.1f;
		}
		// The cast truncates, so 12.9 is written as 12.
		StringBuilderUtility.WriteKMG(sb2, 8, (long)num, true);
		peakText.text = sb2.ToString();
		ShowInText(timeLevel, flag, flag2);
	}

	/// <summary>
	/// Returns the largest value, starting from 0, so an empty or all-negative series gives 0. The
	/// loop bound comes from entryData.detail, which is the same array that _OnUpdate passes in.
	/// </summary>
	public long ComputePeak(long[] detail)
	{
		long num = 0L;
		int num2 = entryData.detail.Length;
		for (int i = 0; i < num2; i++)
		{
			long num3 = detail[i];
			if (num3 > num)
			{
				num = num3;
			}
		}
		return num;
	}

	public void ShowInText(int level, bool isKill, bool isNeutra)
	{
		double num = (double)entryData.kill;
		// The sign is dropped for the shown figure, but the color below still uses the signed
		// kill.
		if (num < 0.0)
		{
			num = 0.0 - num;
		}
		if (level != 5)
		{
			// Divisors 1, 10, 60, 600 and 6000 are indexed by level 0 to 4, and they are loaded
			// only while the window is on its kill tab. For example, a kill of 1200 at level 2
			// shows 20.
			if (productionStatWindow.isKillTab)
			{
				lvDivisors[0] = 1.0;
				lvDivisors[1] = 10.0;
				lvDivisors[2] = 60.0;
				lvDivisors[3] = 600.0;
				lvDivisors[4] = 6000.0;
			}
			num /= lvDivisors[level];
		}
		killText.text = ToLevelString(num, level);
		// Zero or negative kills use zeroColor. Otherwise the flags pick the destroyed, neutral or
		// kill color.
		killText.color = ((entryData.kill > 0) ? (isKill ? (isNeutra ? neutraColor : killColor) : destroyedColor) : zeroColor);
	}

	public string ToLevelString(double value, int level)
	{
		// Large values, totals (level 5) and level 0 go through truncating KMG formatting. If the
		// truncated value is zero or less, the plain number is returned instead.
		if (value >= 10000.0 || level == 5 || level == 0)
		{
			long num = (long)value;
			StringBuilderUtility.WriteKMG(sb1, 8, num, true);
			if (num <= 0)
			{
				return num.ToString();
			}
			return sb1.ToString();
		}
		if (value >= 1000.0)
		{
			return value.ToString("F0");
		}
		if (value >= 100.0 && level != 1)
		{
			return value.ToString("F1");
		}
		// Level 1 always gets one decimal here. Other levels get two, so 12.5 at level 3 prints
		// 12.50.
		if (value > 0.0)
		{
			if (level == 1)
			{
				return value.ToString("F1");
			}
			return value.ToString("F2");
		}
		return value.ToString();
	}

	/// <summary>
	/// _data is a button's bit, which is toggled in the mask: mask 5 with bit 4 gives 1, and with
	/// bit 2 gives 7. The result goes to the window's favorite array by model id.
	/// entryData.favoriteMask stays unchanged here, so the highlight changes only once masks are
	/// copied back from such an array, as SetEntriesFavorite does.
	/// </summary>
	public void OnFavoriteButtonClick(int _data)
	{
		int num = entryData.favoriteMask;
		if ((num & _data) > 0)
		{
			num &= ~_data;
		}
		else
		{
			num |= _data;
		}
		productionStatWindow.killStat.favoriteIds[entryData.modelId] = num;
	}

	public void FavoriteButtonHighlighted()
	{
		int favoriteMask = entryData.favoriteMask;
		// Bits 1, 2 and 4 map to buttons 1 to 3.
		favoriteBtn1.highlighted = ((favoriteMask & 1) > 0);
		favoriteBtn2.highlighted = ((favoriteMask & 2) > 0);
		favoriteBtn3.highlighted = ((favoriteMask & 4) > 0);
	}

	/// <summary>
	/// Same placement as in _OnCreate, but applied without the negative-index check.
	/// </summary>
	public void SetTrans()
	{
		rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, (float)(-index) * rectTransform.rect.height);
	}
}
