/*
 * Shows live statistics for one Dyson sphere: sail and node counts, swarm and shell power, a
 * histogram of remaining sail lifetimes, and a two-colour bar that splits the sails by
 * absorb-order state. _OnInit binds the sphere passed as data and builds the histogram's colour
 * strip. _OnUpdate then rewrites the texts every frame and redraws the histogram on a countdown.
 * The countdown's length depends on how long the previous redraw took. Once a redraw costs more
 * than 30 ms, automatic redraws stop and the refresh button is enabled instead. The sail buttons
 * change the swarm and redraw the histogram at once.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIDESphereInfo : ManualBehaviour
{
	protected override void _OnCreate()
	{
		sbw = new StringBuilder("          W", 16);
		powerDesc._Create();
		sailHistogram._Create();
	}

	protected override void _OnDestroy()
	{
		powerDesc._Destroy();
		sailHistogram._Destroy();
	}

	protected override bool _OnInit()
	{
		// Init fails and nothing else is set up when data is not a DysonSphere.
		dysonSphere = (data as DysonSphere);
		if (dysonSphere == null)
		{
			return false;
		}
		powerDesc._Free();
		powerDesc._Init(dysonSphere);
		InitSailHistogram();
		histoDiv = sailHistogram.division;
		// The first automatic redraw waits a full interval, because the histogram is drawn just
		// below whenever sails exist.
		histoRefreshCd = histoRefreshInterval;
		if (dysonSphere.swarm.sailCount > 0)
		{
			sailHistogram._Open();
			RefreshSailHistogram();
			barRect.gameObject.SetActive(true);
			RefreshSailStateStats();
		}
		else
		{
			sailHistogram._Close();
			barRect.gameObject.SetActive(false);
		}
		// This is the only place manual mode is cleared, so once switched on it lasts until the
		// next _OnInit.
		manualRefreshHisto = false;
		return true;
	}

	protected override void _OnFree()
	{
		dysonSphere = null;
		powerDesc._Free();
		sailHistogram._Free();
	}

	protected override void _OnRegEvent()
	{
		refreshButton.onClick += OnRefreshButtonClick;
	}

	protected override void _OnUnregEvent()
	{
		refreshButton.onClick -= OnRefreshButtonClick;
	}

	protected override void _OnOpen()
	{
		powerDesc._Open();
	}

	protected override void _OnClose()
	{
		// Closing frees the panel itself, so reopening needs a fresh _Init with a sphere.
		powerDesc._Free();
		sailHistogram._Free();
		_Free();
	}

	protected override void _OnUpdate()
	{
		sailCntText.text = dysonSphere.swarm.sailCount.ToString();
		// Per-tick energy is scaled by 60, the same ticks-per-second factor used below to turn
		// sail life into ticks.
		StringBuilderUtility.WriteKMG(sbw, 9, dysonSphere.energyGenCurrentTick_Swarm * 60L, true);
		swarmGenText.text = sbw.ToString();
		nodeCntText.text = dysonSphere.totalNodeCount.ToString();
		StringBuilderUtility.WriteKMG(sbw, 9, dysonSphere.energyGenCurrentTick_Layers * 60L, true);
		shellGenText.text = sbw.ToString();
		StringBuilderUtility.WriteKMG(sbw, 9, dysonSphere.energyReqCurrentTick * 60L, true);
		powerDesc._Update();
		if (dysonSphere.swarm.sailCount > 0)
		{
			if (!manualRefreshHisto)
			{
				refreshButton.button.interactable = false;
				// The countdown runs in real seconds, independent of game ticks.
				histoRefreshCd -= Time.deltaTime;
				if (histoRefreshCd <= 0f)
				{
					if (!sailHistogram.active)
					{
						sailHistogram._Open();
					}
					// The redraw is timed so that its cost can set the next interval.
					HighStopwatch stopwatch = new HighStopwatch();
					stopwatch.Begin();
					RefreshSailHistogram();
					double duration = stopwatch.duration;
					// The stopwatch duration is in seconds and SetHistoRefreshInterval expects
					// milliseconds.
					SetHistoRefreshInterval((float)duration * 1000f);
					histoRefreshCd = histoRefreshInterval;
				}
				barRect.gameObject.SetActive(true);
				RefreshSailStateStats();
			}
			else
			{
				refreshButton.button.interactable = true;
			}
		}
		else
		{
			sailHistogram._Close();
			barRect.gameObject.SetActive(false);
		}
		sailHistogram._Update();
		if (GameMain.sandboxToolsEnabled)
		{
			eternalButton.gameObject.SetActive(!dysonSphere.swarm.eternal);
		}
		else
		{
			eternalButton.gameObject.SetActive(false);
		}
		eternalTipText.gameObject.SetActive(dysonSphere.swarm.eternal);
	}

	protected override void _OnLateUpdate()
	{
	}

	public void InitSailHistogram()
	{
		sailHistogram._Init(null);
		sailHistogram.uiCamera = editor.uiCamera;
		// Builds a one-pixel-high strip, graph_width wide, where pixel i samples the gradient at
		// i/width; for example, pixel 100 of 200 samples 0.5.
		Texture2D texture2D = new Texture2D(sailHistogram.graph_width, 1, TextureFormat.ARGB32, false);
		for (int i = 0; i < sailHistogram.graph_width; i++)
		{
			texture2D.SetPixel(i, 0, histogradient.Evaluate((float)i / (float)sailHistogram.graph_width));
		}
		texture2D.Apply();
		sailHistogram.SetHistogram(texture2D, "空格秒", null);
	}

	public float[] CalculateSailLifeDistribution(int division, out float maxCount)
	{
		maxCount = 0f;
		// Returns null for fewer than two bins or a missing swarm, leaving maxCount at 0.
		if (division <= 1 || dysonSphere.swarm == null)
		{
			return null;
		}
		ExpiryOrder[] expiryOrder = dysonSphere.swarm.expiryOrder;
		// The sail life is converted to ticks and split into division equal bins of num2 ticks
		// each.
		float num = GameMain.history.solarSailLife * 60f;
		long gameTick = GameMain.gameTick;
		float[] array = new float[division + 1];
		float num2 = num / (float)division;
		for (int i = 0; i < expiryOrder.Length; i++)
		{
			// Entries whose index and time are both zero are empty slots and are not counted.
			if (expiryOrder[i].index != 0 || expiryOrder[i].time != 0L)
			{
				// Remaining ticks are capped at 1000 bins before the cast, then the bin is clamped
				// to 0..division. Example: life 100 s gives 6000 ticks; with 10 bins each bin is
				// 600 ticks, so 1300 ticks left goes to bin 2 and 9000 goes to bin 10.
				float num3 = (float)(expiryOrder[i].time - gameTick);
				if (num3 > num2 * 1000f)
				{
					num3 = num2 * 1000f;
				}
				int num4 = (int)(num3 / num2);
				if (num4 >= array.Length)
				{
					num4 = array.Length - 1;
				}
				else if (num4 < 0)
				{
					num4 = 0;
				}
				array[num4] += 1f;
			}
		}
		float[] array2 = new float[division];
		for (int j = 0; j < array2.Length; j++)
		{
			array2[j] = array[j];
		}
		// The extra overflow bin is folded into the last visible bar.
		array2[division - 1] += array[division];
		for (int k = 0; k < array2.Length; k++)
		{
			// maxCount is the tallest bin and gives the histogram its vertical scale.
			maxCount = ((maxCount > array2[k]) ? maxCount : array2[k]);
		}
		return array2;
	}

	public void RefreshSailHistogram()
	{
		histoDiv = sailHistogram.division;
		float num;
		float[] data = CalculateSailLifeDistribution(histoDiv, out num);
		sailHistogram.SetData(data, GameMain.history.solarSailLife, num);
	}

	public void RefreshSailStateStats()
	{
		// Absorb orders with a positive time are counted on the left; the rest of sailCount is
		// shown on the right.
		AbsorbOrder[] absorbOrder = dysonSphere.swarm.absorbOrder;
		int num = 0;
		for (int i = 0; i < absorbOrder.Length; i++)
		{
			if (absorbOrder[i].time > 0L)
			{
				num++;
			}
		}
		float num2 = 0f;
		if (dysonSphere.swarm.sailCount > 0)
		{
			num2 = (float)num / (float)dysonSphere.swarm.sailCount;
		}
		// Blue gets at least 2% so a small nonzero share stays visible, and orange fills the rest
		// minus a 0.005 gap. Example: 1 of 1000 gives 0.001, so blue is 0.02 and orange 0.975.
		// With no entries, orange fills the bar.
		blueBarImg.fillAmount = ((num2 > 0f) ? Mathf.Max(num2, 0.02f) : 0f);
		orangeBarImg.fillAmount = ((num2 > 0f) ? (1f - blueBarImg.fillAmount - 0.005f) : 1f);
		blueBarImg.color = new Color(blueBarImg.color.r, blueBarImg.color.g, blueBarImg.color.b, 0.6f);
		orangeBarImg.color = new Color(orangeBarImg.color.r, orangeBarImg.color.g, orangeBarImg.color.b, 0.5f);
		Text text = leftLabelText;
		Text text2 = rightLabelText;
		Text text3 = leftValueText;
		Text text4 = rightValueText;
		// All labels are reset to half alpha on every call, which clears the hover highlight from
		// the previous frame.
		Color color = new Color(leftLabelText.color.r, leftLabelText.color.g, leftLabelText.color.b, 0.5f);
		text4.color = color;
		text3.color = color;
		Color color2 = color;
		text2.color = color2;
		text.color = color2;
		rightValueText.text = (dysonSphere.swarm.sailCount - num).ToString();
		leftValueText.text = num.ToString();
		Vector2 vector;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(barRect, Input.mousePosition, editor.uiCamera, out vector);
		// The mouse is hovering the blue part when its local x, taken as a fraction of the bar
		// width, is below the blue fill.
		if (barRect.rect.Contains(vector))
		{
			if (vector.x / barRect.rect.width < blueBarImg.fillAmount)
			{
				blueBarImg.color = new Color(blueBarImg.color.r, blueBarImg.color.g, blueBarImg.color.b, 0.7f);
				Text text5 = leftLabelText;
				Text text6 = leftValueText;
				Color color3 = new Color(leftLabelText.color.r, leftLabelText.color.g, leftLabelText.color.b, 0.7f);
				text6.color = color3;
				text5.color = color3;
				// Returning here keeps the orange half from being highlighted as well.
				return;
			}
			orangeBarImg.color = new Color(orangeBarImg.color.r, orangeBarImg.color.g, orangeBarImg.color.b, 0.6f);
			Text text7 = rightLabelText;
			Text text8 = rightValueText;
			Color color4 = new Color(rightLabelText.color.r, rightLabelText.color.g, rightLabelText.color.b, 0.7f);
			text8.color = color4;
			text7.color = color4;
		}
	}

	public void SetHistoRefreshInterval(float timeCost)
	{
		// Costs up to 5 ms redraw every 0.1 s. Costs from 5 to 30 ms map linearly to 1..60 s, so
		// 17.5 ms gives 30.5 s. Above 30 ms the interval is left unchanged and manual mode is
		// switched on.
		if (timeCost <= 5f)
		{
			histoRefreshInterval = 0.1f;
			return;
		}
		if (timeCost <= 30f)
		{
			histoRefreshInterval = (timeCost - 5f) / 25f * 59f + 1f;
			return;
		}
		manualRefreshHisto = true;
	}

	public void OnRefreshButtonClick(int obj)
	{
		RefreshSailHistogram();
	}

	public void OnSolarSailArrageButtonClick()
	{
		if (dysonSphere != null)
		{
			// The histogram is redrawn immediately instead of waiting for the countdown, here and
			// in the other sail buttons.
			dysonSphere.swarm.RemoveSailsByOrbit(0);
			RefreshSailHistogram();
		}
	}

	public void OnSolarSailRemove30ButtonClick()
	{
		if (dysonSphere != null)
		{
			dysonSphere.swarm.RemoveSailsByOrbit(30);
			RefreshSailHistogram();
		}
	}

	public void OnSolarSailRemoveAllButtonClick()
	{
		if (dysonSphere != null)
		{
			dysonSphere.swarm.RemoveSailsByOrbit(-1);
			RefreshSailHistogram();
		}
	}

	public void OnSolarSailEternalButtonClick()
	{
		if (dysonSphere != null)
		{
			dysonSphere.swarm.SetAllSailsEternal();
			RefreshSailHistogram();
		}
	}

	[SerializeField]
	public UIDysonEditor editor;

	[SerializeField]
	public RectTransform selfRect;

	[SerializeField]
	public Text nodeCntText;

	[SerializeField]
	public Text shellGenText;

	[SerializeField]
	public Text sailCntText;

	[SerializeField]
	public Text swarmGenText;

	[SerializeField]
	public UIDEPowerDesc powerDesc;

	[SerializeField]
	public UIHistogram sailHistogram;

	[SerializeField]
	public Gradient histogradient;

	[SerializeField]
	public UIButton refreshButton;

	[SerializeField]
	public RectTransform barRect;

	[SerializeField]
	public Image blueBarImg;

	[SerializeField]
	public Image orangeBarImg;

	[SerializeField]
	public Text leftLabelText;

	[SerializeField]
	public Text rightLabelText;

	[SerializeField]
	public Text leftValueText;

	[SerializeField]
	public Text rightValueText;

	[SerializeField]
	public UIButton eternalButton;

	[SerializeField]
	public Text eternalTipText;

	/// <summary>
	/// When true, _OnUpdate skips automatic redraws and the sail-state bar, and enables the refresh
	/// button.
	/// </summary>
	private bool manualRefreshHisto;

	/// <summary>
	/// Seconds left until the next automatic histogram redraw.
	/// </summary>
	private float histoRefreshCd;

	private float histoRefreshInterval = 1f;

	private int histoDiv;

	private DysonSphere dysonSphere;

	private StringBuilder sbw;
}
