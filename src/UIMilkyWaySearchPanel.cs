/*
 * Lets the player choose a galaxy seed, star count, resource multiplier and optional combat
 * difficulty, then finds that galaxy's cluster on the map and marks it with a circle. The five
 * select fields hold the current choice. seedKey packs them into one long, which is looked up in
 * the cluster container for the map's current show mode. When no stored cluster matches, a
 * position is generated from the same key instead. _OnCreate and _OnInit load starting values from
 * saves or the running game, _OnOpen wires every control that _OnClose unwires, and _OnUpdate runs
 * the slide-in tween, the idle auto-hide and the button highlights.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIMilkyWaySearchPanel : ManualBehaviour, IPointerEnterHandler, IEventSystemHandler, IPointerExitHandler
{
	/// <summary>
	/// Reflects only the pointer-over flag set by the event handlers; focus in an input field is
	/// not counted here.
	/// </summary>
	public bool mouseInGUI
	{
		get
		{
			return this.isPointerEnter;
		}
	}

	/// <summary>
	/// Packs the selection into decimal slots: seed times 10^8, star count times 10^5, multiplier
	/// times 1000, mode times 100, plus difficulty only when mode is nonzero. Seed 1234, 64 stars,
	/// multiplier 10, mode 1, difficulty 5 gives 123,400,000,000 + 6,400,000 + 10,000 + 100 + 5 =
	/// 123,406,410,105. The input handlers cap star count at 999 and multiplier and difficulty at
	/// 99, which keeps those values inside their slots.
	/// </summary>
	private long seedKey
	{
		get
		{
			return (long)this.selectSeed * 100000000L + (long)this.selectStarCnt * 100000L + (long)this.selectResMulti * 1000L + (long)this.selectMode * 100L + (long)((this.selectMode != 0) ? this.selectCombatDiff : 0);
		}
	}

	protected override void _OnCreate()
	{
		// Remembers the panel's resting x so _OnClose can put it back.
		this.oriSearchPanelPosX = this.searchPanelRt.anchoredPosition.x;
		// Defaults for when no last-exit save loads: seed 0, 64 stars, multiplier 99 (the infinite
		// setting) and combat mode off.
		this.selectSeed = 0;
		this.selectStarCnt = 64;
		this.selectResMulti = 99;
		this.selectMode = 0;
		this.selectCombatDiff = 99;
		GameDesc gameDesc = GameSave.LoadGameDesc(GameSave.LastExit);
		if (gameDesc != null)
		{
			this.SetSelectValueFormGameDesc(gameDesc);
		}
	}

	protected override void _OnDestroy()
	{
		this.oriSearchPanelPosX = 0f;
		this.selectSeed = 0;
		this.selectStarCnt = 0;
		this.selectResMulti = 0;
		this.selectMode = 0;
		this.selectCombatDiff = 0;
	}

	protected override bool _OnInit()
	{
		this.milkyWayData = DSPGame.milkyWayLogic.milkyWayData;
		GameData data = GameMain.data;
		// In a running game that is not the menu demo, the selection mirrors the current game's
		// settings and the circle shows at once.
		if (data != null && !GameMain.instance.isMenuDemo)
		{
			GameDesc gameDesc = data.gameDesc;
			this.SetSelectValueFormGameDesc(gameDesc);
			this.searchCircle.enabled = true;
		}
		long num = this.seedKey;
		// Index 0 and any index at or past cCursor mean no stored cluster matched the key.
		this.clusterIndex = this.milkyWayData.GetClusterContainerByShowMode(this.uiMilkyWay.showMode).GetClusterIndexBySeed(num);
		if (this.clusterIndex < 1 || this.clusterIndex >= this.milkyWayData.GetClusterContainerByShowMode(this.uiMilkyWay.showMode).cCursor)
		{
			// With no match, a position generated from the key and divided by 10 (as in
			// OnSearchButtonClick) gives the circle a point to mark.
			this.virtualClusterPos = MilkyWayGenerator.GenerateClusterPosition(898, num);
			this.virtualClusterPos = new VectorLF3(this.virtualClusterPos.x / 10.0, this.virtualClusterPos.y / 10.0, this.virtualClusterPos.z / 10.0);
		}
		return true;
	}

	protected override void _OnFree()
	{
	}

	protected override void _OnOpen()
	{
		this.poppingUp = false;
		this.tweener.normalizedTime = 0f;
		// Switching infinite off before any edit returns to 10, shown as "1.0x".
		this.resMultiBeforeClick = 10;
		// Each handler added here is removed in _OnClose, so open and close calls must alternate
		// or handlers fire twice.
		this.showModeBtn0.onClick += this.OnShowModeButtonClick;
		this.showModeBtn1.onClick += this.OnShowModeButtonClick;
		this.showModeBtn2.onClick += this.OnShowModeButtonClick;
		this.searchBtn.onClick += this.OnSearchButtonClick;
		this.infiniteBtn.onClick += this.OnInfiniteButtonClick;
		this.enableCombatModeBt.onClick += this.OnEnableCombatModeButtonClick;
		this.starCntMinusBtn.onClick += this.OnStarCntMinusOrPlusClick;
		this.starCntPlusBtn.onClick += this.OnStarCntMinusOrPlusClick;
		this.resMultiMinusBtn.onClick += this.OnResMultiMinusOrPlusClick;
		this.resMultiPlusBtn.onClick += this.OnResMultiMinusOrPlusClick;
		this.combatDiffMinusBtn.onClick += this.OnCombatDiffMinusOrPlusClick;
		this.combatDiffPlusBtn.onClick += this.OnCombatDiffMinusOrPlusClick;
		this.seedInput.onEndEdit.AddListener(new UnityAction<string>(this.OnSeedInputSubmit));
		this.seedInput.onValueChanged.AddListener(new UnityAction<string>(this.OnSeedInputValueChange));
		this.starCntInput.onEndEdit.AddListener(new UnityAction<string>(this.OnStarCntInputSubmit));
		this.starCntInput.onValueChanged.AddListener(new UnityAction<string>(this.OnStarCntInputValueChange));
		this.resMultiInput.onEndEdit.AddListener(new UnityAction<string>(this.OnResMultiInputSubmit));
		this.resMultiInput.onValueChanged.AddListener(new UnityAction<string>(this.OnResMultiInputValueChange));
		this.combatDiffInput.onEndEdit.AddListener(new UnityAction<string>(this.OnCombatDiffInputSubmit));
		this.combatDiffInput.onValueChanged.AddListener(new UnityAction<string>(this.OnCombatDiffInputValueChange));
		// A multiplier of 99 or more shows the infinite label in place of the numeric text.
		if (this.selectResMulti >= 99)
		{
			this.resMultiInfiniteText.SetActive(true);
			this.resMultiInputText.SetActive(false);
		}
		else
		{
			this.resMultiInfiniteText.SetActive(false);
			this.resMultiInputText.SetActive(true);
		}
		this.RefreshInputText();
	}

	protected override void _OnClose()
	{
		this.poppingUp = false;
		this.tweener.normalizedTime = 0f;
		this.resMultiBeforeClick = 0;
		this.showModeBtn0.onClick -= this.OnShowModeButtonClick;
		this.showModeBtn1.onClick -= this.OnShowModeButtonClick;
		this.showModeBtn2.onClick -= this.OnShowModeButtonClick;
		this.searchBtn.onClick -= this.OnSearchButtonClick;
		this.infiniteBtn.onClick -= this.OnInfiniteButtonClick;
		this.enableCombatModeBt.onClick -= this.OnEnableCombatModeButtonClick;
		this.starCntMinusBtn.onClick -= this.OnStarCntMinusOrPlusClick;
		this.starCntPlusBtn.onClick -= this.OnStarCntMinusOrPlusClick;
		this.resMultiMinusBtn.onClick -= this.OnResMultiMinusOrPlusClick;
		this.resMultiPlusBtn.onClick -= this.OnResMultiMinusOrPlusClick;
		this.combatDiffMinusBtn.onClick -= this.OnCombatDiffMinusOrPlusClick;
		this.combatDiffPlusBtn.onClick -= this.OnCombatDiffMinusOrPlusClick;
		// A new UnityAction for the same method on this instance compares equal to the one that
		// was added, so RemoveListener finds it.
		this.seedInput.onEndEdit.RemoveListener(new UnityAction<string>(this.OnSeedInputSubmit));
		this.seedInput.onValueChanged.RemoveListener(new UnityAction<string>(this.OnSeedInputValueChange));
		this.starCntInput.onEndEdit.RemoveListener(new UnityAction<string>(this.OnStarCntInputSubmit));
		this.starCntInput.onValueChanged.RemoveListener(new UnityAction<string>(this.OnStarCntInputValueChange));
		this.resMultiInput.onEndEdit.RemoveListener(new UnityAction<string>(this.OnResMultiInputSubmit));
		this.resMultiInput.onValueChanged.RemoveListener(new UnityAction<string>(this.OnResMultiInputValueChange));
		this.combatDiffInput.onEndEdit.RemoveListener(new UnityAction<string>(this.OnCombatDiffInputSubmit));
		this.combatDiffInput.onValueChanged.RemoveListener(new UnityAction<string>(this.OnCombatDiffInputValueChange));
		// Restores the x recorded in _OnCreate.
		this.searchPanelRt.anchoredPosition = new Vector2(this.oriSearchPanelPosX, this.searchPanelRt.anchoredPosition.y);
		this.searchCircle.enabled = false;
	}

	public void ResetSearch()
	{
		// Index 0 counts as no match, so any later circle placement falls back to
		// virtualClusterPos.
		this.clusterIndex = 0;
		this.searchCircle.enabled = false;
	}

	protected override void _OnUpdate()
	{
		// Hovering or typing in any field holds the idle timer at zero.
		if (this.isPointerEnter || this.seedInput.isFocused || this.starCntInput.isFocused || this.resMultiInput.isFocused || this.combatDiffInput.isFocused)
		{
			this.currDwellTime = 0f;
		}
		// While the multiplier field has focus, its numeric text shows even at the infinite
		// setting, so it can be typed over.
		if (this.resMultiInput.isFocused)
		{
			this.resMultiInputText.SetActive(true);
			this.resMultiInfiniteText.SetActive(false);
		}
		// Idle time only accrues once the tween is fully open. After 8 idle seconds the panel
		// slides back.
		if (this.tweener.normalizedTime > 0.999999f)
		{
			this.poppingUp = false;
			this.currDwellTime += Time.deltaTime;
			if (this.currDwellTime >= 8f)
			{
				this.PopBack();
			}
		}
		this.showModeBtn0.highlighted = (this.uiMilkyWay.showMode == 0);
		this.showModeBtn1.highlighted = (this.uiMilkyWay.showMode == 1);
		this.showModeBtn2.highlighted = (this.uiMilkyWay.showMode == 2);
		this.infiniteBtn.highlighted = (this.selectResMulti >= 99);
		// Difficulty controls appear only when mode is above 0, which matches seedKey ignoring
		// difficulty in mode 0.
		if (this.selectMode > 0)
		{
			this.enableCombatModeBt.highlighted = true;
			this.enableCombatModeText.text = "开启战斗模式搜索".Translate();
			this.combatDiffInput.gameObject.SetActive(true);
			this.combatDiffMinusBtn.gameObject.SetActive(true);
			this.combatDiffPlusBtn.gameObject.SetActive(true);
		}
		else
		{
			this.enableCombatModeBt.highlighted = false;
			this.enableCombatModeText.text = "关闭战斗模式搜索".Translate();
			this.combatDiffInput.gameObject.SetActive(false);
			this.combatDiffMinusBtn.gameObject.SetActive(false);
			this.combatDiffPlusBtn.gameObject.SetActive(false);
		}
		// A right mouse press hides the search circle.
		if (Input.GetKeyDown(KeyCode.Mouse1))
		{
			this.searchCircle.enabled = false;
		}
	}

	public void OnShowModeButtonClick(int _data)
	{
		// _data is the button's value; the highlights in _OnUpdate expect 0, 1 or 2.
		this.uiMilkyWay.showMode = _data;
	}

	public void OnSearchButtonClick(int _data)
	{
		long num = this.seedKey;
		this.searchCircle.enabled = true;
		// A valid index (1 to cCursor - 1) centres the camera on the stored cluster. Any other
		// index centres it on the generated position for the same key, divided by 10 as in
		// _OnInit.
		this.clusterIndex = this.milkyWayData.GetClusterContainerByShowMode(this.uiMilkyWay.showMode).GetClusterIndexBySeed(num);
		if (this.clusterIndex > 0 && this.clusterIndex < this.milkyWayData.GetClusterContainerByShowMode(this.uiMilkyWay.showMode).cCursor)
		{
			this.virtualClusterPos = (VectorLF3)this.milkyWayData.GetClusterContainerByShowMode(this.uiMilkyWay.showMode).clusterPool[this.clusterIndex].pos;
		}
		else
		{
			this.virtualClusterPos = MilkyWayGenerator.GenerateClusterPosition(898, num) / 10.0;
		}
		this.uiMilkyWay.CameraController.SetViewTarget((Vector3)this.virtualClusterPos);
	}

	/// <summary>
	/// Toggles between infinite (99) and the last finite value. Turning infinite on saves the
	/// current value in resMultiBeforeClick, and turning it off restores that value and rewrites
	/// the field.
	/// </summary>
	public void OnInfiniteButtonClick(int _data)
	{
		if (this.selectResMulti == 99)
		{
			this.selectResMulti = this.resMultiBeforeClick;
			// D2 pads to two digits, and a point goes before the last digit to show tenths: 5
			// becomes "05" and then "0.5x", and 15 becomes "1.5x".
			string text = this.selectResMulti.ToString("D2");
			this.resMultiInput.text = ((text.Length == 1) ? (text + "x") : (text.Insert(text.Length - 1, ".") + "x"));
			this.resMultiInfiniteText.SetActive(false);
			this.resMultiInputText.SetActive(true);
			return;
		}
		this.resMultiBeforeClick = this.selectResMulti;
		this.selectResMulti = 99;
		this.resMultiInfiniteText.SetActive(true);
		this.resMultiInputText.SetActive(false);
	}

	public void OnEnableCombatModeButtonClick(int _data)
	{
		// Cycles selectMode between 0 and 1.
		this.selectMode++;
		if (this.selectMode > 1)
		{
			this.selectMode = 0;
		}
	}

	/// <summary>
	/// Reads the field's text rather than the argument. A parsed number is made non-negative and
	/// capped at 99999999, the eight digits of the seed slot in seedKey. Text that does not parse
	/// keeps the old seed. Either way the field is rewritten as two groups of four digits, so 1234
	/// becomes "0000 1234".
	/// </summary>
	public void OnSeedInputSubmit(string value)
	{
		int num = -1;
		if (int.TryParse(this.seedInput.text, out num))
		{
			if (num < 0)
			{
				num = -num;
			}
			if (num > 99999999)
			{
				num = 99999999;
			}
			this.selectSeed = num;
		}
		this.seedInput.text = this.selectSeed.ToString("0000 0000");
	}

	public void OnSeedInputValueChange(string value)
	{
		// Caps typed input at eight characters, the seed's digit count. Only text changed while
		// the field has focus is cut.
		if (this.seedInput.isFocused && this.seedInput.text.Length > 8)
		{
			this.seedInput.text = this.seedInput.text.Substring(0, 8);
		}
	}

	public void OnSeedInputSelect()
	{
		// Replaces the formatted text with the bare number for editing, so the field shows 1234
		// rather than "0000 1234".
		this.seedInput.text = this.selectSeed.ToString("0");
	}

	public void OnStarCntInputSubmit(string value)
	{
		int num = 0;
		// A negative value becomes positive and 0 keeps the previous count. Values above 999 cap
		// at 999, the star-count slot's width in seedKey. Unparsable text keeps the previous
		// count.
		if (int.TryParse(this.starCntInput.text, out num))
		{
			if (num < 0)
			{
				num = -num;
			}
			if (num == 0)
			{
				num = this.selectStarCnt;
			}
			if (num > 999)
			{
				num = 999;
			}
			this.selectStarCnt = num;
		}
		this.starCntInput.text = this.selectStarCnt.ToString();
	}

	public void OnStarCntInputValueChange(string value)
	{
		if (this.starCntInput.isFocused && this.starCntInput.text.Length > 3)
		{
			this.starCntInput.text = this.starCntInput.text.Substring(0, 3);
		}
	}

	public void OnResMultiInputSubmit(string value)
	{
		float num = 0f;
		string text = this.resMultiInput.text;
		int length = text.Length;
		// The length check keeps Substring from running on empty text. One trailing x or X is
		// dropped before parsing.
		if (length != 0 && string.Equals(text.Substring(length - 1, 1).ToUpper(), "X"))
		{
			text = text.Remove(text.Length - 1);
		}
		// Stores the value in tenths, so 1.5 becomes 15. A negative value is made positive, 0
		// keeps the current value, and anything over 9.9 caps at 9.9, which is the infinite
		// setting 99.
		if (float.TryParse(text, out num))
		{
			if (num < 0f)
			{
				num = -num;
			}
			if (num == 0f)
			{
				num = (float)this.selectResMulti / 10f;
			}
			if (num > 9.9f)
			{
				num = 9.9f;
			}
			// RoundToInt absorbs float error, so 0.3 lands on 3.
			this.selectResMulti = Mathf.RoundToInt(num * 10f);
		}
		// A finite result becomes the value the infinite toggle returns to.
		if (this.selectResMulti < 99)
		{
			this.resMultiBeforeClick = this.selectResMulti;
		}
		// Same tenths formatting as OnInfiniteButtonClick, so 99 shows as "9.9x".
		text = this.selectResMulti.ToString("D2");
		this.resMultiInput.text = ((text.Length == 1) ? (text + "x") : (text.Insert(text.Length - 1, ".") + "x"));
	}

	public void OnResMultiInputValueChange(string value)
	{
		// Three characters fit a typed value such as "1.5".
		if (this.resMultiInput.isFocused && this.resMultiInput.text.Length > 3)
		{
			this.resMultiInput.text = this.resMultiInput.text.Substring(0, 3);
		}
	}

	public void OnCombatDiffInputSubmit(string value)
	{
		int num = 0;
		// Difficulty is clamped to 0..99, the two digits seedKey gives it. Unparsable text keeps
		// the old value.
		if (int.TryParse(this.combatDiffInput.text, out num))
		{
			if (num < 0)
			{
				num = 0;
			}
			if (num > 99)
			{
				num = 99;
			}
			this.selectCombatDiff = num;
		}
		this.combatDiffInput.text = this.selectCombatDiff.ToString();
	}

	public void OnCombatDiffInputValueChange(string value)
	{
		if (this.combatDiffInput.isFocused && this.combatDiffInput.text.Length > 2)
		{
			this.combatDiffInput.text = this.combatDiffInput.text.Substring(0, 2);
		}
	}

	public void OnResMultiInputSelect()
	{
		// Shows the tenths as a decimal without the x for editing, so 15 appears as "1.5".
		this.resMultiInput.text = ((double)this.selectResMulti / 10.0).ToString("0.0");
	}

	public void OnStarCntMinusOrPlusClick(int _data)
	{
		// _data is the step carried by the pressed button. The sum is capped at 999 before the
		// field is refreshed.
		this.selectStarCnt += _data;
		if (this.selectStarCnt < 0)
		{
			this.selectStarCnt = 0;
		}
		else if (this.selectStarCnt < 1)
		{
			this.selectStarCnt = 1;
		}
		else if (this.selectStarCnt > 999)
		{
			this.selectStarCnt = 999;
		}
		this.starCntInput.text = this.selectStarCnt.ToString();
	}

	public void OnCombatDiffMinusOrPlusClick(int _data)
	{
		// _data is the step carried by the pressed button; the result is clamped to 0..99.
		this.selectCombatDiff += _data;
		if (this.selectCombatDiff < 0)
		{
			this.selectCombatDiff = 0;
		}
		else if (this.selectCombatDiff > 99)
		{
			this.selectCombatDiff = 99;
		}
		this.combatDiffInput.text = this.selectCombatDiff.ToString();
	}

	/// <summary>
	/// Steps along the fixed ladder 1, 5, 8, 10, 15, 20, 30, 50, 80, 99 in tenths. A positive _data
	/// goes to the first rung above the value, and anything else goes to the first rung below. A
	/// value between rungs snaps in the chosen direction, so 12 goes up to 15 or down to 10. Going
	/// up at 99, or down at 1 or less, changes nothing.
	/// </summary>
	public void OnResMultiMinusOrPlusClick(int _data)
	{
		int num = Mathf.RoundToInt(1f);
		int num2 = Mathf.RoundToInt(5f);
		int num3 = Mathf.RoundToInt(8f);
		int num4 = Mathf.RoundToInt(10f);
		int num5 = Mathf.RoundToInt(15f);
		int num6 = Mathf.RoundToInt(20f);
		int num7 = Mathf.RoundToInt(30f);
		int num8 = Mathf.RoundToInt(50f);
		int num9 = Mathf.RoundToInt(80f);
		int num10 = Mathf.RoundToInt(99f);
		if (_data > 0)
		{
			if (this.selectResMulti < num)
			{
				this.selectResMulti = num;
			}
			else if (this.selectResMulti < num2)
			{
				this.selectResMulti = num2;
			}
			else if (this.selectResMulti < num3)
			{
				this.selectResMulti = num3;
			}
			else if (this.selectResMulti < num4)
			{
				this.selectResMulti = num4;
			}
			else if (this.selectResMulti < num5)
			{
				this.selectResMulti = num5;
			}
			else if (this.selectResMulti < num6)
			{
				this.selectResMulti = num6;
			}
			else if (this.selectResMulti < num7)
			{
				this.selectResMulti = num7;
			}
			else if (this.selectResMulti < num8)
			{
				this.selectResMulti = num8;
			}
			else if (this.selectResMulti < num9)
			{
				this.selectResMulti = num9;
			}
			else if (this.selectResMulti < num10)
			{
				this.selectResMulti = num10;
			}
		}
		else if (this.selectResMulti > num10)
		{
			this.selectResMulti = num10;
		}
		else if (this.selectResMulti > num9)
		{
			this.selectResMulti = num9;
		}
		else if (this.selectResMulti > num8)
		{
			this.selectResMulti = num8;
		}
		else if (this.selectResMulti > num7)
		{
			this.selectResMulti = num7;
		}
		else if (this.selectResMulti > num6)
		{
			this.selectResMulti = num6;
		}
		else if (this.selectResMulti > num5)
		{
			this.selectResMulti = num5;
		}
		else if (this.selectResMulti > num4)
		{
			this.selectResMulti = num4;
		}
		else if (this.selectResMulti > num3)
		{
			this.selectResMulti = num3;
		}
		else if (this.selectResMulti > num2)
		{
			this.selectResMulti = num2;
		}
		else if (this.selectResMulti > num)
		{
			this.selectResMulti = num;
		}
		// The final clamp keeps the result within 0..99.
		if (this.selectResMulti <= 0)
		{
			this.selectResMulti = 0;
		}
		else if (this.selectResMulti > 99)
		{
			this.selectResMulti = 99;
		}
		// Only 99 shows the infinite label, and stepping down from it gives 80.
		if (this.selectResMulti != 99)
		{
			this.resMultiInputText.SetActive(true);
			this.resMultiInfiniteText.SetActive(false);
		}
		else
		{
			this.resMultiInputText.SetActive(false);
			this.resMultiInfiniteText.SetActive(true);
		}
		string text = this.selectResMulti.ToString("D2");
		this.resMultiInput.text = ((text.Length == 1) ? (text + "x") : (text.Insert(text.Length - 1, ".") + "x"));
	}

	/// <summary>
	/// Writes all four fields from the select values in their display formats. _OnOpen calls it so
	/// the fields match values loaded in _OnCreate or _OnInit.
	/// </summary>
	public void RefreshInputText()
	{
		this.seedInput.text = this.selectSeed.ToString("0000 0000");
		this.starCntInput.text = this.selectStarCnt.ToString();
		string text = this.selectResMulti.ToString("D2");
		this.resMultiInput.text = ((text.Length == 1) ? (text + "x") : (text.Insert(text.Length - 1, ".") + "x"));
		this.combatDiffInput.text = this.selectCombatDiff.ToString();
	}

	public void PopUp()
	{
		// The position is read before Play0To1 and written back afterwards, so the slide continues
		// from its current point.
		float normalizedTime = this.tweener.normalizedTime;
		this.tweener.Play0To1();
		this.tweener.normalizedTime = normalizedTime;
	}

	public void PopBack()
	{
		this.tweener.Play1To0();
	}

	public void SetSelectValueFormGameDesc(GameDesc gameDesc)
	{
		this.selectSeed = gameDesc.galaxySeed;
		this.selectStarCnt = gameDesc.starCount;
		// Converts to tenths with rounding: 1.5 gives 15.5, which truncates to 15. 0.04 gives 0.9,
		// truncates to 0 and is then raised to 1.
		int num = (int)(gameDesc.resourceMultiplier * 10f + 0.5);
		if (num > 99)
		{
			num = 99;
		}
		else if (num < 1)
		{
			num = 1;
		}
		this.selectResMulti = num;
		this.selectMode = (gameDesc.isCombatMode ? 1 : 0);
		if (gameDesc.isCombatMode)
		{
			this.selectMode = 1;
			this.selectCombatDiff = gameDesc.combatModeDifficultyNumber;
			return;
		}
		// Outside combat mode the difficulty is 0, which seedKey ignores in mode 0.
		this.selectMode = 0;
		this.selectCombatDiff = 0;
	}

	/// <summary>
	/// Places the circle over the searched cluster on screen. It uses the same index test as the
	/// search: a stored cluster's position when the index is valid, and virtualClusterPos
	/// otherwise. Coordinates are rounded to whole pixels. A point that cannot be projected moves
	/// the circle to (-3000, -3000), and a null stored cluster leaves the circle where it is.
	/// </summary>
	public void UpdateSearchCirclePosition()
	{
		if (this.searchCircle.enabled)
		{
			if (this.clusterIndex < 1 || this.clusterIndex >= this.milkyWayData.GetClusterContainerByShowMode(this.uiMilkyWay.showMode).cCursor)
			{
				Vector2 p = Vector2.zero;
				if (this.uiMilkyWay.WorldPointIntoScreen((Vector3)this.virtualClusterPos, out p))
				{
					this.searchCircleRt.anchoredPosition = new Vector2(Mathf.Round(p.x), Mathf.Round(p.y));
					return;
				}
				this.searchCircleRt.anchoredPosition = new Vector2(-3000f, -3000f);
				return;
			}
			else
			{
				ClusterData clusterData = this.milkyWayData.GetClusterContainerByShowMode(this.uiMilkyWay.showMode).clusterPool[this.clusterIndex];
				if (!clusterData.IsNull())
				{
					Vector2 p2 = Vector2.zero;
					if (this.uiMilkyWay.WorldPointIntoScreen(clusterData.pos, out p2))
					{
						this.searchCircleRt.anchoredPosition = new Vector2(Mathf.Round(p2.x), Mathf.Round(p2.y));
						return;
					}
					this.searchCircleRt.anchoredPosition = new Vector2(-3000f, -3000f);
				}
			}
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		// Hovering starts the slide-in, and isPointerEnter keeps _OnUpdate's idle timer at zero.
		if (!this.poppingUp)
		{
			this.PopUp();
		}
		this.isPointerEnter = true;
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		this.isPointerEnter = false;
	}

	private MilkyWayData milkyWayData;

	[SerializeField]
	public UIMilkyWay uiMilkyWay;

	[SerializeField]
	public InputField seedInput;

	[SerializeField]
	public InputField starCntInput;

	[SerializeField]
	public InputField resMultiInput;

	[SerializeField]
	public InputField combatDiffInput;

	[SerializeField]
	public GameObject resMultiInputText;

	[SerializeField]
	public GameObject resMultiInfiniteText;

	[SerializeField]
	public UIButton showModeBtn0;

	[SerializeField]
	public UIButton showModeBtn1;

	[SerializeField]
	public UIButton showModeBtn2;

	[SerializeField]
	public UIButton infiniteBtn;

	[SerializeField]
	public UIButton enableCombatModeBt;

	[SerializeField]
	public UIButton searchBtn;

	[SerializeField]
	public UIButton starCntMinusBtn;

	[SerializeField]
	public UIButton starCntPlusBtn;

	[SerializeField]
	public UIButton resMultiMinusBtn;

	[SerializeField]
	public UIButton resMultiPlusBtn;

	[SerializeField]
	public UIButton combatDiffMinusBtn;

	[SerializeField]
	public UIButton combatDiffPlusBtn;

	[SerializeField]
	public Text enableCombatModeText;

	[SerializeField]
	public NGPT.Tweener tweener;

	[SerializeField]
	public RectTransform searchPanelRt;

	[SerializeField]
	public RectTransform searchCircleRt;

	[SerializeField]
	public Image searchCircle;

	private const float DWELL_TIME = 8f;

	/// <summary>
	/// Seconds the fully open panel has gone without hover or field focus.
	/// </summary>
	private float currDwellTime;

	private int selectSeed;

	private int selectStarCnt;

	/// <summary>
	/// Resource multiplier in tenths (10 means 1.0x); 99 is the infinite setting.
	/// </summary>
	private int selectResMulti;

	private int selectMode;

	private int selectCombatDiff;

	private float oriSearchPanelPosX;

	/// <summary>
	/// Last finite multiplier, restored when infinite is switched off.
	/// </summary>
	private int resMultiBeforeClick;

	private bool poppingUp;

	/// <summary>
	/// Index into the show mode's clusterPool. It is valid only from 1 to cCursor - 1; otherwise
	/// virtualClusterPos is used.
	/// </summary>
	private int clusterIndex;

	private VectorLF3 virtualClusterPos;

	public bool isPointerEnter;
}
