/*
 * Lets the player view and edit the enemy combat settings for a new game before it starts, working
 * on a copy taken from gameDesc when the panel opens. Each slider steps through a fixed list of
 * values. Its handler turns the step into a setting value and then calls
 * UpdateUIParametersDisplay, which turns every setting back into a step and rewrites all labels,
 * the difficulty readout and the multiplier text. ApplySettings writes the copy and the advisor
 * choice back, and CancelSettingsQuery closes without saving, asking first if anything changed.
 * Opening hides the galaxy-select panels and closing shows them again.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Panel state is held in four non-serialized fields: the target GameDesc, the galaxy-select screen
/// it covers, the working combat settings and the nullable advisor choice.
/// </summary>
public class UICombatSettingsDF : ManualBehaviour
{
	protected override void _OnCreate()
	{
		base._OnCreate();
		// With no combat games played yet, the advisor defaults to on. Otherwise advisorEnabled
		// stays null, which later means "follow the global advisorTips option".
		if (DSPGame.CombatPlayedCount() == 0)
		{
			this.advisorEnabled = new bool?(true);
		}
		// Defaults are loaded at creation, but _OnOpen replaces them with gameDesc.combatSettings
		// on every open.
		this.combatSettings.SetDefault();
	}

	protected override void _OnDestroy()
	{
		base._OnDestroy();
	}

	protected override bool _OnInit()
	{
		return base._OnInit();
	}

	protected override void _OnFree()
	{
		// gameDesc is dropped on free. It has to be set again before the next open, because
		// _OnOpen, UpdateUIParametersDisplay and ApplySettings all read it.
		this.gameDesc = null;
	}

	protected override void _OnRegEvent()
	{
		this.backBtn.onClick += this.OnBackButtonClicked;
		this.resetBtn.onClick += this.OnDefaultButtonClicked;
		// Each slider handler ignores its float argument and reads the slider's value property
		// directly.
		this.aggresiveSlider.onValueChanged.AddListener(new UnityAction<float>(this.OnAggresiveSliderChanged));
		this.initLevelSlider.onValueChanged.AddListener(new UnityAction<float>(this.OnInitLevelSliderChanged));
		this.initGrowthSlider.onValueChanged.AddListener(new UnityAction<float>(this.OnInitGrowthSliderChanged));
		this.initOccupiedSlider.onValueChanged.AddListener(new UnityAction<float>(this.OnInitOccupiedSliderChanged));
		this.maxDensitySlider.onValueChanged.AddListener(new UnityAction<float>(this.OnMaxDensitySliderChanged));
		this.growthSpeedSlider.onValueChanged.AddListener(new UnityAction<float>(this.OnGrowthSpeedSliderChanged));
		this.powerThreatSlider.onValueChanged.AddListener(new UnityAction<float>(this.OnPowerThreatSliderChanged));
		this.combatThreatSlider.onValueChanged.AddListener(new UnityAction<float>(this.OnCombatThreatSliderChanged));
		this.DFExpSlider.onValueChanged.AddListener(new UnityAction<float>(this.OnEXPSliderChanged));
	}

	protected override void _OnUnregEvent()
	{
		this.backBtn.onClick -= this.OnBackButtonClicked;
		this.resetBtn.onClick -= this.OnDefaultButtonClicked;
		// RemoveListener gets a new UnityAction, but delegates made from the same method on the
		// same instance compare equal, so the listeners added in _OnRegEvent are removed.
		this.aggresiveSlider.onValueChanged.RemoveListener(new UnityAction<float>(this.OnAggresiveSliderChanged));
		this.initLevelSlider.onValueChanged.RemoveListener(new UnityAction<float>(this.OnInitLevelSliderChanged));
		this.initGrowthSlider.onValueChanged.RemoveListener(new UnityAction<float>(this.OnInitGrowthSliderChanged));
		this.initOccupiedSlider.onValueChanged.RemoveListener(new UnityAction<float>(this.OnInitOccupiedSliderChanged));
		this.maxDensitySlider.onValueChanged.RemoveListener(new UnityAction<float>(this.OnMaxDensitySliderChanged));
		this.growthSpeedSlider.onValueChanged.RemoveListener(new UnityAction<float>(this.OnGrowthSpeedSliderChanged));
		this.powerThreatSlider.onValueChanged.RemoveListener(new UnityAction<float>(this.OnPowerThreatSliderChanged));
		this.combatThreatSlider.onValueChanged.RemoveListener(new UnityAction<float>(this.OnCombatThreatSliderChanged));
		this.DFExpSlider.onValueChanged.RemoveListener(new UnityAction<float>(this.OnEXPSliderChanged));
	}

	protected override void _OnOpen()
	{
		// Closes the starmap and hides the galaxy-select panels and every entry in grids so this
		// panel is shown alone. _OnClose undoes each step.
		this.galaxySelect.starmap._Close();
		this.galaxySelect.leftGroupRect.gameObject.SetActive(false);
		this.galaxySelect.rightGroupRect.gameObject.SetActive(false);
		this.galaxySelect.settingGroupRect.gameObject.SetActive(false);
		this.galaxySelect.randBtnRect.gameObject.SetActive(false);
		this.galaxySelect.backBtnRect.gameObject.SetActive(false);
		Transform[] array = this.grids;
		for (int i = 0; i < array.Length; i++)
		{
			array[i].gameObject.SetActive(false);
		}
		// The working copy is refreshed from gameDesc on every open, so edits from an earlier open
		// that was cancelled are thrown away.
		this.combatSettings = this.gameDesc.combatSettings;
		this.UpdateUIParametersDisplay();
		UIToggle uitoggle = this.advisorToggle;
		bool? flag = this.advisorEnabled;
		// A null advisorEnabled falls back to the global advisorTips option; otherwise the stored
		// choice is shown.
		uitoggle.isOn = ((flag == null) ? DSPGame.globalOption.advisorTips : flag.GetValueOrDefault());
	}

	protected override void _OnClose()
	{
		// Reopens the starmap and refreshes its galaxy before showing the panels again.
		this.galaxySelect.starmap._Open();
		this.galaxySelect.SetStarmapGalaxy();
		this.galaxySelect.leftGroupRect.gameObject.SetActive(true);
		this.galaxySelect.rightGroupRect.gameObject.SetActive(true);
		this.galaxySelect.settingGroupRect.gameObject.SetActive(true);
		this.galaxySelect.randBtnRect.gameObject.SetActive(true);
		this.galaxySelect.backBtnRect.gameObject.SetActive(true);
		Transform[] array = this.grids;
		for (int i = 0; i < array.Length; i++)
		{
			array[i].gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Rewrites all sliders and labels from combatSettings. Setting Slider.value raises
	/// onValueChanged when the value changes, which re-enters a handler. For the values the
	/// handlers write, that handler maps the step back to the same value, so the second pass leaves
	/// the sliders unchanged.
	/// </summary>
	public void UpdateUIParametersDisplay()
	{
		// The local named aggressiveness is reused as a scratch variable that holds each setting
		// in turn.
		float aggressiveness = this.combatSettings.aggressiveness;
		string text = "";
		// Each threshold sits 0.01 above a value the handler can write, so small float error still
		// lands on the right step. Example: aggressiveness 0.5 fails < 0.01 and passes < 0.51,
		// which gives step 2.
		if (aggressiveness < -0.99f)
		{
			this.aggresiveSlider.value = 0f;
		}
		else if (aggressiveness < 0.01f)
		{
			this.aggresiveSlider.value = 1f;
		}
		else if (aggressiveness < 0.51f)
		{
			this.aggresiveSlider.value = 2f;
		}
		else if (aggressiveness < 1.01f)
		{
			this.aggresiveSlider.value = 3f;
		}
		else if (aggressiveness < 2.01f)
		{
			this.aggresiveSlider.value = 4f;
		}
		else
		{
			this.aggresiveSlider.value = 5f;
		}
		// Adding 0.5 before the int cast rounds the slider value to the nearest step. For step 2
		// this gives (int)2.5 = 2, which picks the third localization key.
		switch ((int)(this.aggresiveSlider.value + 0.5f))
		{
		case 0:
			text = Localization.Translate("活靶子");
			break;
		case 1:
			text = Localization.Translate("被动");
			break;
		case 2:
			text = Localization.Translate("消极");
			break;
		case 3:
			text = Localization.Translate("正常");
			break;
		case 4:
			text = Localization.Translate("积极");
			break;
		case 5:
			text = Localization.Translate("狂暴");
			break;
		}
		this.aggresiveText.text = text;
		// Initial level uses steps 0 to 10 and matches the whole-number values 0 to 10 one to one.
		aggressiveness = this.combatSettings.initialLevel;
		text = "";
		if (aggressiveness < 0.01f)
		{
			this.initLevelSlider.value = 0f;
		}
		else if (aggressiveness < 1.01f)
		{
			this.initLevelSlider.value = 1f;
		}
		else if (aggressiveness < 2.01f)
		{
			this.initLevelSlider.value = 2f;
		}
		else if (aggressiveness < 3.01f)
		{
			this.initLevelSlider.value = 3f;
		}
		else if (aggressiveness < 4.01f)
		{
			this.initLevelSlider.value = 4f;
		}
		else if (aggressiveness < 5.01f)
		{
			this.initLevelSlider.value = 5f;
		}
		else if (aggressiveness < 6.01f)
		{
			this.initLevelSlider.value = 6f;
		}
		else if (aggressiveness < 7.01f)
		{
			this.initLevelSlider.value = 7f;
		}
		else if (aggressiveness < 8.01f)
		{
			this.initLevelSlider.value = 8f;
		}
		else if (aggressiveness < 9.01f)
		{
			this.initLevelSlider.value = 9f;
		}
		else
		{
			this.initLevelSlider.value = 10f;
		}
		// The label shows the raw setting rather than the step, so a value of 3 reads "3".
		text = aggressiveness.ToString();
		this.initLevelText.text = text;
		aggressiveness = this.combatSettings.initialGrowth;
		text = "";
		if (aggressiveness < 0.01f)
		{
			this.initGrowthSlider.value = 0f;
		}
		else if (aggressiveness < 0.26f)
		{
			this.initGrowthSlider.value = 1f;
		}
		else if (aggressiveness < 0.51f)
		{
			this.initGrowthSlider.value = 2f;
		}
		else if (aggressiveness < 0.76f)
		{
			this.initGrowthSlider.value = 3f;
		}
		else if (aggressiveness < 1.01f)
		{
			this.initGrowthSlider.value = 4f;
		}
		else if (aggressiveness < 1.51f)
		{
			this.initGrowthSlider.value = 5f;
		}
		else
		{
			this.initGrowthSlider.value = 6f;
		}
		// Fractions are shown as percentages, so an initialGrowth of 0.25 reads "25%".
		text = (aggressiveness * 100f).ToString() + "%";
		this.initGrowthText.text = text;
		aggressiveness = this.combatSettings.initialColonize;
		text = "";
		// The lowest step's threshold is 0.02 rather than 0.01 because the handler's lowest value
		// here is 0.01, not 0.
		if (aggressiveness < 0.02f)
		{
			this.initOccupiedSlider.value = 0f;
		}
		else if (aggressiveness < 0.26f)
		{
			this.initOccupiedSlider.value = 1f;
		}
		else if (aggressiveness < 0.51f)
		{
			this.initOccupiedSlider.value = 2f;
		}
		else if (aggressiveness < 0.76f)
		{
			this.initOccupiedSlider.value = 3f;
		}
		else if (aggressiveness < 1.01f)
		{
			this.initOccupiedSlider.value = 4f;
		}
		else if (aggressiveness < 1.51f)
		{
			this.initOccupiedSlider.value = 5f;
		}
		else
		{
			this.initOccupiedSlider.value = 6f;
		}
		text = (aggressiveness * 100f).ToString() + "%";
		this.initOccupiedText.text = text;
		aggressiveness = this.combatSettings.maxDensity;
		text = "";
		// Max density steps are 1, 1.5, 2, 2.5 and 3. The label appends "x", so 1.5 reads "1.5x".
		if (aggressiveness < 1.01f)
		{
			this.maxDensitySlider.value = 0f;
		}
		else if (aggressiveness < 1.51f)
		{
			this.maxDensitySlider.value = 1f;
		}
		else if (aggressiveness < 2.01f)
		{
			this.maxDensitySlider.value = 2f;
		}
		else if (aggressiveness < 2.51f)
		{
			this.maxDensitySlider.value = 3f;
		}
		else
		{
			this.maxDensitySlider.value = 4f;
		}
		text = aggressiveness.ToString() + "x";
		this.maxDensityText.text = text;
		aggressiveness = this.combatSettings.growthSpeedFactor;
		text = "";
		// Growth speed steps are 0.25, 0.5, 1, 2 and 3. A setting of 3 falls to the final else and
		// gives step 4.
		if (aggressiveness < 0.26f)
		{
			this.growthSpeedSlider.value = 0f;
		}
		else if (aggressiveness < 0.51f)
		{
			this.growthSpeedSlider.value = 1f;
		}
		else if (aggressiveness < 1.01f)
		{
			this.growthSpeedSlider.value = 2f;
		}
		else if (aggressiveness < 2.01f)
		{
			this.growthSpeedSlider.value = 3f;
		}
		else
		{
			this.growthSpeedSlider.value = 4f;
		}
		text = (aggressiveness * 100f).ToString() + "%";
		this.growthSpeedText.text = text;
		aggressiveness = this.combatSettings.powerThreatFactor;
		text = "";
		// The three threat and experience factors share nine steps: 0.01, 0.1, 0.2, 0.5, 1, 2, 5,
		// 8 and 10. Each threshold is 0.01 above its step value, as the float literal 0.21000001
		// shows for 0.2.
		if (aggressiveness < 0.02f)
		{
			this.powerThreatSlider.value = 0f;
		}
		else if (aggressiveness < 0.11f)
		{
			this.powerThreatSlider.value = 1f;
		}
		else if (aggressiveness < 0.21000001f)
		{
			this.powerThreatSlider.value = 2f;
		}
		else if (aggressiveness < 0.51f)
		{
			this.powerThreatSlider.value = 3f;
		}
		else if (aggressiveness < 1.01f)
		{
			this.powerThreatSlider.value = 4f;
		}
		else if (aggressiveness < 2.01f)
		{
			this.powerThreatSlider.value = 5f;
		}
		else if (aggressiveness < 5.01f)
		{
			this.powerThreatSlider.value = 6f;
		}
		else if (aggressiveness < 8.01f)
		{
			this.powerThreatSlider.value = 7f;
		}
		else
		{
			this.powerThreatSlider.value = 8f;
		}
		text = (aggressiveness * 100f).ToString() + "%";
		this.powerThreatText.text = text;
		aggressiveness = this.combatSettings.battleThreatFactor;
		text = "";
		if (aggressiveness < 0.02f)
		{
			this.combatThreatSlider.value = 0f;
		}
		else if (aggressiveness < 0.11f)
		{
			this.combatThreatSlider.value = 1f;
		}
		else if (aggressiveness < 0.21000001f)
		{
			this.combatThreatSlider.value = 2f;
		}
		else if (aggressiveness < 0.51f)
		{
			this.combatThreatSlider.value = 3f;
		}
		else if (aggressiveness < 1.01f)
		{
			this.combatThreatSlider.value = 4f;
		}
		else if (aggressiveness < 2.01f)
		{
			this.combatThreatSlider.value = 5f;
		}
		else if (aggressiveness < 5.01f)
		{
			this.combatThreatSlider.value = 6f;
		}
		else if (aggressiveness < 8.01f)
		{
			this.combatThreatSlider.value = 7f;
		}
		else
		{
			this.combatThreatSlider.value = 8f;
		}
		text = (aggressiveness * 100f).ToString() + "%";
		this.combatThreatText.text = text;
		aggressiveness = this.combatSettings.battleExpFactor;
		text = "";
		if (aggressiveness < 0.02f)
		{
			this.DFExpSlider.value = 0f;
		}
		else if (aggressiveness < 0.11f)
		{
			this.DFExpSlider.value = 1f;
		}
		else if (aggressiveness < 0.21000001f)
		{
			this.DFExpSlider.value = 2f;
		}
		else if (aggressiveness < 0.51f)
		{
			this.DFExpSlider.value = 3f;
		}
		else if (aggressiveness < 1.01f)
		{
			this.DFExpSlider.value = 4f;
		}
		else if (aggressiveness < 2.01f)
		{
			this.DFExpSlider.value = 5f;
		}
		else if (aggressiveness < 5.01f)
		{
			this.DFExpSlider.value = 6f;
		}
		else if (aggressiveness < 8.01f)
		{
			this.DFExpSlider.value = 7f;
		}
		else
		{
			this.DFExpSlider.value = 8f;
		}
		text = (aggressiveness * 100f).ToString() + "%";
		this.DFExpText.text = text;
		GameDesc gameDesc = new GameDesc();
		float difficulty = this.combatSettings.difficulty;
		// Difficulty gets two decimals from 9.9999 up and three below it, so 12.3456 reads "12.35"
		// and 3.2 reads "3.200".
		string str = (difficulty >= 9.9999f) ? difficulty.ToString("0.00") : difficulty.ToString("0.000");
		// The formatted difficulty fills the placeholder in the localized template.
		this.difficultyText.text = string.Format(Localization.Translate("难度系数值"), str);
		// && binds tighter than ||, so the warning shows when the level is Rampage with difficulty
		// above 4.5, or at any level with difficulty above 6.
		this.difficultTipGroupDF.SetActive(this.combatSettings.aggressiveLevel == EAggressiveLevel.Rampage && difficulty > 4.5f || difficulty > 6f);
		// The multiplier is read from a scratch GameDesc that copies gameDesc and then takes the
		// working settings, so the preview reflects unsaved edits while gameDesc stays untouched.
		this.gameDesc.CopyTo(gameDesc);
		gameDesc.combatSettings = this.combatSettings;
		// The "0%" format multiplies by 100 and rounds, so a multiplier of 1.5 reads "150%".
		this.propertyMultiplierText.text = Localization.Translate("元数据生成倍率") + " " + gameDesc.propertyMultiplier.ToString("0%");
	}

	/// <summary>
	/// Maps aggressiveness steps 0 to 5 to the values -1, 0, 0.5, 1, 2 and 3 by rounding to the
	/// nearest step.
	/// </summary>
	private void OnAggresiveSliderChanged(float arg0)
	{
		float value = this.aggresiveSlider.value;
		if (value < 0.5f)
		{
			this.combatSettings.aggressiveness = -1f;
		}
		else if (value < 1.5f)
		{
			this.combatSettings.aggressiveness = 0f;
		}
		else if (value < 2.5f)
		{
			this.combatSettings.aggressiveness = 0.5f;
		}
		else if (value < 3.5f)
		{
			this.combatSettings.aggressiveness = 1f;
		}
		else if (value < 4.5f)
		{
			this.combatSettings.aggressiveness = 2f;
		}
		else
		{
			this.combatSettings.aggressiveness = 3f;
		}
		// Each handler ends with a full redraw because a change to any one setting can change the
		// difficulty and multiplier readouts.
		this.UpdateUIParametersDisplay();
	}

	/// <summary>
	/// Battle experience uses the same nine-value table as the two threat sliders; a slider value
	/// of 3.2 rounds to step 3, which gives 0.5.
	/// </summary>
	private void OnEXPSliderChanged(float arg0)
	{
		float value = this.DFExpSlider.value;
		if (value < 0.5f)
		{
			this.combatSettings.battleExpFactor = 0.01f;
		}
		else if (value < 1.5f)
		{
			this.combatSettings.battleExpFactor = 0.1f;
		}
		else if (value < 2.5f)
		{
			this.combatSettings.battleExpFactor = 0.2f;
		}
		else if (value < 3.5f)
		{
			this.combatSettings.battleExpFactor = 0.5f;
		}
		else if (value < 4.5f)
		{
			this.combatSettings.battleExpFactor = 1f;
		}
		else if (value < 5.5f)
		{
			this.combatSettings.battleExpFactor = 2f;
		}
		else if (value < 6.5f)
		{
			this.combatSettings.battleExpFactor = 5f;
		}
		else if (value < 7.5f)
		{
			this.combatSettings.battleExpFactor = 8f;
		}
		else
		{
			this.combatSettings.battleExpFactor = 10f;
		}
		this.UpdateUIParametersDisplay();
	}

	private void OnCombatThreatSliderChanged(float arg0)
	{
		float value = this.combatThreatSlider.value;
		if (value < 0.5f)
		{
			this.combatSettings.battleThreatFactor = 0.01f;
		}
		else if (value < 1.5f)
		{
			this.combatSettings.battleThreatFactor = 0.1f;
		}
		else if (value < 2.5f)
		{
			this.combatSettings.battleThreatFactor = 0.2f;
		}
		else if (value < 3.5f)
		{
			this.combatSettings.battleThreatFactor = 0.5f;
		}
		else if (value < 4.5f)
		{
			this.combatSettings.battleThreatFactor = 1f;
		}
		else if (value < 5.5f)
		{
			this.combatSettings.battleThreatFactor = 2f;
		}
		else if (value < 6.5f)
		{
			this.combatSettings.battleThreatFactor = 5f;
		}
		else if (value < 7.5f)
		{
			this.combatSettings.battleThreatFactor = 8f;
		}
		else
		{
			this.combatSettings.battleThreatFactor = 10f;
		}
		this.UpdateUIParametersDisplay();
	}

	private void OnPowerThreatSliderChanged(float arg0)
	{
		float value = this.powerThreatSlider.value;
		if (value < 0.5f)
		{
			this.combatSettings.powerThreatFactor = 0.01f;
		}
		else if (value < 1.5f)
		{
			this.combatSettings.powerThreatFactor = 0.1f;
		}
		else if (value < 2.5f)
		{
			this.combatSettings.powerThreatFactor = 0.2f;
		}
		else if (value < 3.5f)
		{
			this.combatSettings.powerThreatFactor = 0.5f;
		}
		else if (value < 4.5f)
		{
			this.combatSettings.powerThreatFactor = 1f;
		}
		else if (value < 5.5f)
		{
			this.combatSettings.powerThreatFactor = 2f;
		}
		else if (value < 6.5f)
		{
			this.combatSettings.powerThreatFactor = 5f;
		}
		else if (value < 7.5f)
		{
			this.combatSettings.powerThreatFactor = 8f;
		}
		else
		{
			this.combatSettings.powerThreatFactor = 10f;
		}
		this.UpdateUIParametersDisplay();
	}

	/// <summary>
	/// Growth speed steps 0 to 4 give 0.25, 0.5, 1, 2 and 3; step 2 (1 = 100%) is the middle of the
	/// range.
	/// </summary>
	private void OnGrowthSpeedSliderChanged(float arg0)
	{
		float value = this.growthSpeedSlider.value;
		if (value < 0.5f)
		{
			this.combatSettings.growthSpeedFactor = 0.25f;
		}
		else if (value < 1.5f)
		{
			this.combatSettings.growthSpeedFactor = 0.5f;
		}
		else if (value < 2.5f)
		{
			this.combatSettings.growthSpeedFactor = 1f;
		}
		else if (value < 3.5f)
		{
			this.combatSettings.growthSpeedFactor = 2f;
		}
		else
		{
			this.combatSettings.growthSpeedFactor = 3f;
		}
		this.UpdateUIParametersDisplay();
	}

	private void OnMaxDensitySliderChanged(float arg0)
	{
		float value = this.maxDensitySlider.value;
		if (value < 0.5f)
		{
			this.combatSettings.maxDensity = 1f;
		}
		else if (value < 1.5f)
		{
			this.combatSettings.maxDensity = 1.5f;
		}
		else if (value < 2.5f)
		{
			this.combatSettings.maxDensity = 2f;
		}
		else if (value < 3.5f)
		{
			this.combatSettings.maxDensity = 2.5f;
		}
		else
		{
			this.combatSettings.maxDensity = 3f;
		}
		this.UpdateUIParametersDisplay();
	}

	/// <summary>
	/// The lowest colonize step writes 0.01 rather than 0, and the display's 0.02 threshold maps it
	/// back to step 0.
	/// </summary>
	private void OnInitOccupiedSliderChanged(float arg0)
	{
		float value = this.initOccupiedSlider.value;
		if (value < 0.5f)
		{
			this.combatSettings.initialColonize = 0.01f;
		}
		else if (value < 1.5f)
		{
			this.combatSettings.initialColonize = 0.25f;
		}
		else if (value < 2.5f)
		{
			this.combatSettings.initialColonize = 0.5f;
		}
		else if (value < 3.5f)
		{
			this.combatSettings.initialColonize = 0.75f;
		}
		else if (value < 4.5f)
		{
			this.combatSettings.initialColonize = 1f;
		}
		else if (value < 5.5f)
		{
			this.combatSettings.initialColonize = 1.5f;
		}
		else
		{
			this.combatSettings.initialColonize = 2f;
		}
		this.UpdateUIParametersDisplay();
	}

	/// <summary>
	/// Unlike colonize, the lowest growth step writes exactly 0, and the display's &lt; 0.01 test
	/// catches it.
	/// </summary>
	private void OnInitGrowthSliderChanged(float arg0)
	{
		float value = this.initGrowthSlider.value;
		if (value < 0.5f)
		{
			this.combatSettings.initialGrowth = 0f;
		}
		else if (value < 1.5f)
		{
			this.combatSettings.initialGrowth = 0.25f;
		}
		else if (value < 2.5f)
		{
			this.combatSettings.initialGrowth = 0.5f;
		}
		else if (value < 3.5f)
		{
			this.combatSettings.initialGrowth = 0.75f;
		}
		else if (value < 4.5f)
		{
			this.combatSettings.initialGrowth = 1f;
		}
		else if (value < 5.5f)
		{
			this.combatSettings.initialGrowth = 1.5f;
		}
		else
		{
			this.combatSettings.initialGrowth = 2f;
		}
		this.UpdateUIParametersDisplay();
	}

	/// <summary>
	/// The eleven level steps map straight to whole numbers, so step 7 gives initialLevel 7.
	/// </summary>
	private void OnInitLevelSliderChanged(float arg0)
	{
		float value = this.initLevelSlider.value;
		if (value < 0.5f)
		{
			this.combatSettings.initialLevel = 0f;
		}
		else if (value < 1.5f)
		{
			this.combatSettings.initialLevel = 1f;
		}
		else if (value < 2.5f)
		{
			this.combatSettings.initialLevel = 2f;
		}
		else if (value < 3.5f)
		{
			this.combatSettings.initialLevel = 3f;
		}
		else if (value < 4.5f)
		{
			this.combatSettings.initialLevel = 4f;
		}
		else if (value < 5.5f)
		{
			this.combatSettings.initialLevel = 5f;
		}
		else if (value < 6.5f)
		{
			this.combatSettings.initialLevel = 6f;
		}
		else if (value < 7.5f)
		{
			this.combatSettings.initialLevel = 7f;
		}
		else if (value < 8.5f)
		{
			this.combatSettings.initialLevel = 8f;
		}
		else if (value < 9.5f)
		{
			this.combatSettings.initialLevel = 9f;
		}
		else
		{
			this.combatSettings.initialLevel = 10f;
		}
		this.UpdateUIParametersDisplay();
	}

	/// <summary>
	/// Commits the working settings and the toggle state. From then on advisorEnabled is non-null,
	/// so later opens show the stored choice instead of the global option.
	/// </summary>
	public void ApplySettings()
	{
		this.gameDesc.combatSettings = this.combatSettings;
		this.advisorEnabled = new bool?(this.advisorToggle.isOn);
		this._Close();
	}

	public void CancelSettingsQuery()
	{
		bool? flag = this.advisorEnabled;
		// Compares the working settings and toggle against what is stored: the global advisorTips
		// option when advisorEnabled is null, otherwise the stored choice. Any difference triggers
		// a confirmation prompt.
		if ((flag == null) ? (this.gameDesc.combatSettings != this.combatSettings || DSPGame.globalOption.advisorTips != this.advisorToggle.isOn) : ((this.gameDesc.combatSettings != this.combatSettings || flag.GetValueOrDefault() != this.advisorToggle.isOn)))
		{
			// CancelSettings is passed as the message box's response handler; nothing is written
			// back on this path.
			UIMessageBox.Show(Localization.Translate("返回主界面"), Localization.Translate("黑雾设置退出提示"), Localization.Translate("取消"), Localization.Translate("确定"), 1, null, new UIMessageBox.Response(this.CancelSettings));
			return;
		}
		this.CancelSettings();
	}

	public void CancelSettings()
	{
		this._Close();
	}

	private void OnBackButtonClicked(int obj)
	{
		this.CancelSettingsQuery();
	}

	/// <summary>
	/// Resets only the working copy. gameDesc changes only if ApplySettings is called afterward.
	/// </summary>
	private void OnDefaultButtonClicked(int obj)
	{
		this.combatSettings.SetDefault();
		// Mirrors the first-combat rule in _OnCreate: the toggle is forced on with no combat games
		// played, and otherwise follows the global option.
		if (DSPGame.CombatPlayedCount() == 0)
		{
			this.advisorToggle.isOn = true;
		}
		else
		{
			this.advisorToggle.isOn = DSPGame.globalOption.advisorTips;
		}
		this.UpdateUIParametersDisplay();
		this.galaxySelect.autoCameraYaw = true;
		// Resets the galaxy-select camera: auto yaw on, and the last, wanted and current yaw all
		// set to 50 in one chained assignment.
		this.galaxySelect.lastCameraYaw = (this.galaxySelect.cameraPoser.yawWanted = (this.galaxySelect.cameraPoser.yaw = 50f));
		this.galaxySelect.dfDemo1Anim.time = 0.2f;
	}

	[SerializeField]
	public UIButton backBtn;

	[SerializeField]
	public UIButton resetBtn;

	[SerializeField]
	public Transform[] grids;

	[SerializeField]
	public Slider aggresiveSlider;

	[SerializeField]
	public Text aggresiveText;

	[SerializeField]
	public Slider initLevelSlider;

	[SerializeField]
	public Text initLevelText;

	[SerializeField]
	public Slider initGrowthSlider;

	[SerializeField]
	public Text initGrowthText;

	[SerializeField]
	public Slider initOccupiedSlider;

	[SerializeField]
	public Text initOccupiedText;

	[SerializeField]
	public Slider maxDensitySlider;

	[SerializeField]
	public Text maxDensityText;

	[SerializeField]
	public Slider growthSpeedSlider;

	[SerializeField]
	public Text growthSpeedText;

	[SerializeField]
	public Slider powerThreatSlider;

	[SerializeField]
	public Text powerThreatText;

	[SerializeField]
	public Slider combatThreatSlider;

	[SerializeField]
	public Text combatThreatText;

	[SerializeField]
	public Slider DFExpSlider;

	[SerializeField]
	public Text DFExpText;

	[SerializeField]
	public Text difficultyText;

	[SerializeField]
	public GameObject difficultTipGroupDF;

	[SerializeField]
	public UIToggle advisorToggle;

	[SerializeField]
	public Text propertyMultiplierText;

	/// <summary>
	/// The game description being configured; it must be assigned before the panel opens and is
	/// cleared in _OnFree.
	/// </summary>
	public GameDesc gameDesc;

	public UIGalaxySelect galaxySelect;

	/// <summary>
	/// The working copy edited by the sliders; it is written to gameDesc only by ApplySettings.
	/// </summary>
	public CombatSettings combatSettings;

	/// <summary>
	/// A null value means no choice has been stored yet, and the global advisorTips option is used
	/// in its place.
	/// </summary>
	public bool? advisorEnabled;
}
