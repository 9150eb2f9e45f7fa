/*
 * Runs a combat-settings window where the player spends items to raise or lower enemy
 * aggressiveness and buys truce time with a chosen matrix item. Each frame, _OnUpdate calls
 * DetermineBtnInteractable and then UpdateUIElement. These refresh the labels, tooltips, button
 * states and slider range from history and DSPGame.propertySystem. UpdateTimer then recomputes
 * timerChange, and the truce button later spends that value. The per-property slider amounts live
 * in countOpt, indexed by propertyIndex, and they carry over when the player switches properties.
 * Sandbox mode drops every cost to zero and treats the selectable stock as 600.
 */
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIDFCommunicatorWindow : ManualBehaviour
{
	[SerializeField]
	private RectTransform conmmunicator;

	[SerializeField]
	private UIButton aggressiveIncBtn;

	[SerializeField]
	private UIButton aggressiveDecBtn;

	[SerializeField]
	private UIButton poseponeBtn;

	[SerializeField]
	private UIButton withdrawBtn;

	[SerializeField]
	private UIButton metaChooseBtn;

	[SerializeField]
	private UIButton[] propertyBtns;

	[SerializeField]
	private Image incBtnBg;

	[SerializeField]
	private Image decBtnBg;

	[SerializeField]
	private Image currentSelectIcon;

	[SerializeField]
	private Text costCnt;

	[SerializeField]
	private Text currentAggStateText;

	[SerializeField]
	private Text incCostCount;

	[SerializeField]
	private Text decCostCount;

	[SerializeField]
	private Text[] propertyCntTexts;

	[SerializeField]
	private Text currentAggValue;

	[SerializeField]
	private Text minimalDifficultyValue;

	[SerializeField]
	private Slider leveragePropSlider;

	[SerializeField]
	private Text leverageCntText;

	[SerializeField]
	private Text timerText;

	[SerializeField]
	private Text timerIncText;

	[Header("Color & Settings")]
	[SerializeField]
	private Color activeColor;

	[SerializeField]
	private Color inactiveColor;

	[SerializeField]
	private Color itemEnoughTextColor;

	[SerializeField]
	private Color itemLackTextColor;

	[SerializeField]
	private Color itemEnoughColor;

	[SerializeField]
	private Color itemLackColor;

	[SerializeField]
	private Color changingTextColor;

	[SerializeField]
	private Color normalTimerTextColor;

	[SerializeField]
	private float speed;

	private bool isSandBox;

	private long dfTruceTimer;

	private long timerChange;

	private int propertyIndex;

	private int matchIndex;

	private int costIndex;

	private GameData gameData;

    private GameHistoryData history;

    /// <summary>
    /// Slider amount chosen for each property, indexed by propertyIndex. It is allocated in
    /// _OnCreate and _OnFree does not clear it, so choices survive a free and re-init.
    /// </summary>
    private int[] countOpt;

	/// <summary>
	/// Reused buffer that StringBuilderUtility.WriteKMG formats each property total into before it
	/// is trimmed into a label.
	/// </summary>
	private StringBuilder sb1;

	private UIMessageBox messageBox;

	/// <summary>
	/// Indexed by propertyIndex; CalculateTimeChange multiplies each full six-unit group of the
	/// slider amount by this value.
	/// </summary>
	private int[] standardPropertyCost = new int[6] { 1, 2, 5, 15, 30, 60 };

	/// <summary>
	/// Cost to raise aggressiveness, indexed by costIndex or by the current level in
	/// OnAggressiveIncButtonClicked. The last entry is 0 because the top level cannot rise further.
	/// </summary>
	private int[] riseDiffPropertyCost = new int[6] { 15, 15, 30, 60, 60, 0 };

	/// <summary>
	/// Cost to lower aggressiveness. The first entry is 0 because the bottom level cannot drop.
	/// </summary>
	private int[] lowerDiffPropertyCost = new int[6] { 0, 60, 120, 180, 180, 180 };

	private const int kMetaverseItemId = 6006;

	protected override bool _OnInit()
	{
		gameData = data as GameData;
		history = gameData.history;
		// propertyIndex is 0 on first init and after _OnFree, so this highlights the first
		// property button.
		propertyBtns[propertyIndex].highlighted = true;
		costIndex = 0;
		dfTruceTimer = 0L;
		timerChange = 0L;
		return true;
	}

	protected override void _OnFree()
	{
		gameData = null;
		history = null;
		propertyIndex = 0;
		costIndex = 0;
		dfTruceTimer = 0L;
		timerChange = 0L;
	}

	protected override void _OnRegEvent()
	{
		aggressiveIncBtn.onClick += OnAggressiveIncButtonClicked;
		aggressiveDecBtn.onClick += OnAggressiveDecButtonClicked;
		poseponeBtn.onClick += OnTruceButtonClicked;
		withdrawBtn.onClick += OnWithdrawButtonClicked;
		// The slider writes into countOpt; the other handlers receive an int from UIButton.
		leveragePropSlider.onValueChanged.AddListener(OnLeverageSliderValueChanged);
		for (int i = 0; i < propertyBtns.Length; i++)
		{
			// Each property button's int argument is used directly as an index into matrixIds and
			// propertyBtns, so it must be in range.
			propertyBtns[i].onClick += OnPropertyBtnClicked;
		}
	}

	protected override void _OnUnregEvent()
	{
		aggressiveIncBtn.onClick -= OnAggressiveIncButtonClicked;
		aggressiveDecBtn.onClick -= OnAggressiveDecButtonClicked;
		poseponeBtn.onClick -= OnTruceButtonClicked;
		withdrawBtn.onClick -= OnWithdrawButtonClicked;
		leveragePropSlider.onValueChanged.RemoveListener(OnLeverageSliderValueChanged);
		for (int i = 0; i < propertyBtns.Length; i++)
		{
			propertyBtns[i].onClick -= OnPropertyBtnClicked;
		}
	}

	protected override void _OnCreate()
	{
		countOpt = new int[6];
		sb1 = new StringBuilder("         ", 12);
	}

	protected override void _OnDestroy()
	{
		countOpt = null;
	}

	protected override void _OnUpdate()
	{
		DetermineBtnInteractable();
		UpdateUIElement();
	}

	protected override void _OnOpen()
	{
		// isSandBox must be set before the refreshes below, because both read it.
		isSandBox = gameData.gameDesc.isSandboxMode;
		timerText.color = normalTimerTextColor;
		UpdateUIElement();
		DetermineBtnInteractable();
		// Re-applies the stored selection, which sets the highlight, slider range, slider value
		// and icon.
		OnPropertyBtnClicked(propertyIndex);
	}

	protected override void _OnClose()
	{
		timerText.color = normalTimerTextColor;
		timerChange = 0L;
		dfTruceTimer = 0L;
	}

	public void UpdateUIElement()
	{
		int num = countOpt[propertyIndex];
		leverageCntText.text = num.ToString();
		PropertySystem propertySystem = DSPGame.propertySystem;
		int num2 = PropertySystem.matrixIds[propertyIndex];
		int num3 = propertySystem.GetItemTotalProperty(num2);
		if (isSandBox)
		{
			// Sandbox ignores real stock and caps the slider at 600.
			num3 = 600;
		}
		for (int i = 0; i < propertyCntTexts.Length; i++)
		{
			int num4 = PropertySystem.matrixIds[i];
			int itemTotalProperty = propertySystem.GetItemTotalProperty(num4);
			StringBuilderUtility.WriteKMG(sb1, 8, itemTotalProperty, true);
			propertyCntTexts[i].text = sb1.ToString().Trim();
		}
		// The slider maximum is stock capped at 600. For example, 1500 in stock gives 600, and 240
		// gives 240.
		int num5 = ((num3 > 600) ? 600 : num3);
		leveragePropSlider.maxValue = num5;
		UpdateTimer();
	}

	private void OnTruceButtonClicked(int obj)
	{
		// Truce time can only be bought in combat mode when the aggressiveness enum value is above
		// 10.
		if (!gameData.gameDesc.isCombatMode || (int)history.combatSettings.aggressiveLevel <= 10)
		{
			return;
		}
		long clusterSeedKey = GameMain.data.GetClusterSeedKey();
		int num = PropertySystem.matrixIds[propertyIndex];
		int num2 = countOpt[propertyIndex];
		// timerChange comes from the last UpdateTimer call. A zero result, such as a slider amount
		// under 6, buys nothing unless sandbox is on.
		if ((DSPGame.propertySystem.GetItemTotalProperty(num) >= num2 && timerChange > 0) || isSandBox)
		{
			// Sandbox records a consumption of zero items but still adds the full truce time.
			int num3 = (isSandBox ? 0 : num2);
			DSPGame.propertySystem.AddItemConsumption(clusterSeedKey, num, num3);
			GameMain.data.history.AddPropertyItemConsumption(num, num3, banAchievement: false);
			history.AddTruceTime(timerChange);
		}
	}

	private void OnPropertyBtnClicked(int obj)
	{
		if (!gameData.gameDesc.isCombatMode)
		{
			return;
		}
		int num = PropertySystem.matrixIds[obj];
		for (int i = 0; i < propertyBtns.Length; i++)
		{
			propertyBtns[i].highlighted = false;
		}
		propertyIndex = obj;
		propertyBtns[propertyIndex].highlighted = true;
		ItemProto itemProto = LDB.items.Select(num);
		int itemTotalProperty = DSPGame.propertySystem.GetItemTotalProperty(num);
		if (isSandBox)
		{
			itemTotalProperty = 600;
		}
		int num2 = ((itemTotalProperty > 600) ? 600 : itemTotalProperty);
		leveragePropSlider.maxValue = num2;
		// Restores this property's saved amount, clamped by the new maximum set just above.
		leveragePropSlider.value = countOpt[propertyIndex];
		currentSelectIcon.sprite = itemProto.propertyIconSpriteSmall;
	}

	private void OnAggressiveIncButtonClicked(int obj)
	{
		if (!gameData.gameDesc.isCombatMode)
		{
			return;
		}
		EAggressiveLevel aggressiveLevel = history.combatSettings.aggressiveLevel;
		int aCount = 0;
		switch (aggressiveLevel)
		{
		case EAggressiveLevel.Dummy:
			aCount = riseDiffPropertyCost[0];
			break;
		case EAggressiveLevel.Passive:
			aCount = riseDiffPropertyCost[1];
			break;
		case EAggressiveLevel.Torpid:
			aCount = riseDiffPropertyCost[2];
			break;
		case EAggressiveLevel.Normal:
			aCount = riseDiffPropertyCost[3];
			break;
		case EAggressiveLevel.Sharp:
			aCount = riseDiffPropertyCost[4];
			break;
		}
		if (isSandBox)
		{
			aCount = 0;
		}
		// 6006 equals kMetaverseItemId; history receives the item id and the cost.
		history.IncreaseDFAggressiveness(6006, aCount);
	}

	private void OnAggressiveDecButtonClicked(int obj)
	{
		if (!gameData.gameDesc.isCombatMode)
		{
			return;
		}
		EAggressiveLevel aggressiveLevel = history.combatSettings.aggressiveLevel;
		int aCount = 0;
		switch (aggressiveLevel)
		{
		case EAggressiveLevel.Passive:
			aCount = lowerDiffPropertyCost[1];
			break;
		case EAggressiveLevel.Torpid:
			aCount = lowerDiffPropertyCost[2];
			break;
		case EAggressiveLevel.Normal:
			aCount = lowerDiffPropertyCost[3];
			break;
		case EAggressiveLevel.Sharp:
			aCount = lowerDiffPropertyCost[4];
			break;
		case EAggressiveLevel.Rampage:
			aCount = lowerDiffPropertyCost[5];
			break;
		}
		if (isSandBox)
		{
			aCount = 0;
		}
		history.DecreaseDFAggressiveness(6006, aCount);
	}

	private void OnLeverageSliderValueChanged(float value)
	{
		if (gameData.gameDesc.isCombatMode)
		{
			// The float is truncated, so 12.7 is stored as 12.
			countOpt[propertyIndex] = (int)value;
		}
	}

	private void OnWithdrawButtonClicked(int obj)
	{
		if (gameData.gameDesc.isCombatMode && history.dfTruceTimer > 0)
		{
			// WithdrawTruceConfirm is passed as the message box callback; the truce is cleared
			// only through it.
			UIMessageBox.Show("撕毁停战协议标题".Translate(), "撕毁停战协议文字".Translate(), "否".Translate(), "是".Translate(), 1, null, WithdrawTruceConfirm);
		}
	}

	private void WithdrawTruceConfirm()
	{
		history.dfTruceTimer = 0L;
	}

	public void UpdateTimer()
	{
		dfTruceTimer = history.dfTruceTimer;
		// Caches the truce gain so OnTruceButtonClicked can spend the same figure that was
		// displayed.
		timerChange = CalculateTimeChange();
		string text = TicksToTime(timerChange);
		timerText.text = string.Format("当前时间".Translate(), TicksToTime(dfTruceTimer)) + " + " + text;
		timerText.color = normalTimerTextColor;
	}

	public long CalculateTimeChange()
	{
		// Integer division comes before the multiplication. With 600 units at index 2 the sum is
		// 600/6*5 = 500, giving 1,800,000 at coefficient 1 or 3,600,000 at Torpid's 0.5. An amount
		// of 5 yields 0.
		int num = countOpt[propertyIndex] / 6 * standardPropertyCost[propertyIndex];
		float diffCoefficient = GetDiffCoefficient();
		return (long)((float)num * 3600f / diffCoefficient);
	}

	private float GetDiffCoefficient()
	{
		EAggressiveLevel aggressiveLevel = history.combatSettings.aggressiveLevel;
		float result = 1f;
		switch (aggressiveLevel)
		{
		case EAggressiveLevel.Torpid:
			result = 0.5f;
			break;
		case EAggressiveLevel.Sharp:
			result = 1.5f;
			break;
		case EAggressiveLevel.Rampage:
			result = 2f;
			break;
		}
		return result;
	}

	public void DetermineBtnInteractable()
	{
		float aggressiveness = history.combatSettings.aggressiveness;
		PropertySystem propertySystem = DSPGame.propertySystem;
		int num = countOpt[propertyIndex];
		leverageCntText.text = num.ToString();
		int num2 = PropertySystem.matrixIds[propertyIndex];
		int num3 = propertySystem.GetItemTotalProperty(num2);
		string text;
		string text2;
		string text3;
		// Maps aggressiveness to costIndex 0–5 together with the current, next-up and next-down
		// labels. For example, 0.3 gives costIndex 2, a raise cost of 30 and a lowering cost of
		// 120.
		if (aggressiveness < -0.99f)
		{
			costIndex = 0;
			text = "活靶子".Translate();
			text2 = "被动".Translate();
			text3 = "黑雾无法降低攻击性".Translate();
		}
		else if (aggressiveness < 0.01f)
		{
			costIndex = 1;
			text = "被动".Translate();
			text2 = "消极".Translate();
			text3 = "活靶子".Translate();
		}
		else if (aggressiveness < 0.51f)
		{
			costIndex = 2;
			text = "消极".Translate();
			text2 = "正常".Translate();
			text3 = "被动".Translate();
		}
		else if (aggressiveness < 1.01f)
		{
			costIndex = 3;
			text = "正常".Translate();
			text2 = "积极".Translate();
			text3 = "消极".Translate();
		}
		else if (aggressiveness < 2.01f)
		{
			costIndex = 4;
			text = "积极".Translate();
			text2 = "狂暴".Translate();
			text3 = "正常".Translate();
		}
		else
		{
			costIndex = 5;
			text = "狂暴".Translate();
			text2 = "黑雾无法提升攻击性".Translate();
			text3 = "积极".Translate();
		}
		int num4 = riseDiffPropertyCost[costIndex];
		int num5 = lowerDiffPropertyCost[costIndex];
		currentAggStateText.text = "黑雾当前攻击性".Translate();
		currentAggValue.text = text;
		float minimalDifficulty = history.minimalDifficulty;
		// Uses three decimals below 9.9999 and two at or above it, so 3.14159 shows "3.142" and
		// 12.3456 shows "12.35".
		minimalDifficultyValue.text = ((!(minimalDifficulty >= 9.9999f)) ? minimalDifficulty.ToString("0.000") : minimalDifficulty.ToString("0.00"));
		// Both raise and lower costs are checked against this item's stock, not against the
		// selected property.
		int itemTotalProperty = propertySystem.GetItemTotalProperty(6006);
		aggressiveIncBtn.tips.tipText = string.Format("提升黑雾至下一等级攻击性".Translate(), text2);
		aggressiveDecBtn.tips.tipText = string.Format("降低黑雾至下一等级攻击性".Translate(), text3);
		poseponeBtn.tips.tipText = "推迟进攻描述".Translate();
		if (isSandBox)
		{
			num4 = 0;
			num5 = 0;
			aggressiveIncBtn.tips.tipText += "沙盒模式无消耗".Translate();
			aggressiveDecBtn.tips.tipText += "沙盒模式无消耗".Translate();
			poseponeBtn.tips.tipText += "沙盒模式无消耗".Translate();
		}
		incCostCount.text = num4.ToString();
		decCostCount.text = num5.ToString();
		incCostCount.gameObject.SetActive(!isSandBox);
		decCostCount.gameObject.SetActive(!isSandBox);
		// At either end, these tooltips replace any sandbox suffix appended above.
		if (costIndex == 0)
		{
			aggressiveDecBtn.tips.tipText = "黑雾无法降低攻击性".Translate();
		}
		else if (costIndex == 5)
		{
			aggressiveIncBtn.tips.tipText = "黑雾无法提升攻击性".Translate();
		}
		aggressiveIncBtn.UpdateTip();
		aggressiveDecBtn.UpdateTip();
		poseponeBtn.UpdateTip();
		// At costIndex 5 the raise cost is 0, so affordability passes, and the aggressiveness
		// check is what disables the button.
		if (itemTotalProperty >= num4)
		{
			if (aggressiveness > 2.01f)
			{
				aggressiveIncBtn.button.interactable = false;
			}
			else
			{
				aggressiveIncBtn.button.interactable = true;
			}
			incCostCount.color = itemEnoughTextColor;
		}
		else
		{
			aggressiveIncBtn.button.interactable = false;
			incCostCount.color = itemLackTextColor;
		}
		if (itemTotalProperty >= num5)
		{
			if (aggressiveness < -0.99f)
			{
				aggressiveDecBtn.button.interactable = false;
			}
			else
			{
				aggressiveDecBtn.button.interactable = true;
			}
			decCostCount.color = itemEnoughTextColor;
		}
		else
		{
			aggressiveDecBtn.button.interactable = false;
			decCostCount.color = itemLackTextColor;
		}
		// num3 is real stock and is not capped by sandbox, so the sandbox test lets any amount
		// through.
		if (history.combatSettings.isEnemyPassive || (num > num3 && !isSandBox))
		{
			poseponeBtn.button.interactable = false;
		}
		else
		{
			poseponeBtn.button.interactable = true;
		}
		if (history.dfTruceTimer > 0)
		{
			withdrawBtn.button.interactable = true;
		}
		else
		{
			withdrawBtn.button.interactable = false;
		}
	}

	private static string TicksToTime(long ticks)
	{
		// Divides by 60 three times and reports hours, minutes and seconds. For example, 216,000
		// ticks gives 3600, then 60, then 1, which prints "01:00:00".
		long num = ticks / 60;
		long num2 = num / 60;
		long num3 = num2 / 60;
		long num4 = num2 % 60;
		long num5 = num % 60;
		return $"{num3:00}:{num4:00}:{num5:00}";
	}

	public void Determine()
	{
		// Nothing is checked while the window is inactive or the player has no local star.
		if (!active)
		{
			return;
		}
		Player mainPlayer = gameData.mainPlayer;
		if (gameData.localStar == null)
		{
			return;
		}
		CosmicMessageData[] messages = GameMain.gameScenario.cosmicMessageManager.messages;
		// Scanning starts at index 1, so element 0 is never tested. The first matching message
		// with doodadProtoId 5 that lies more than 2000 units from the player closes the window,
		// even if another matching message is nearby.
		for (int i = 1; i < messages.Length; i++)
		{
			CosmicMessageData cosmicMessageData = messages[i];
			if (cosmicMessageData.doodadProtoId == 5)
			{
				VectorLF3 vectorLF = cosmicMessageData.uPosition;
				VectorLF3 vectorLF2 = mainPlayer.uPosition;
				if ((vectorLF - vectorLF2).magnitude > 2000.0)
				{
					_Close();
					return;
				}
			}
		}
	}
}
