using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The new-game screen: it makes a fresh game description with a random seed, previews the
/// galaxy that seed makes, lets the player type or reroll the seed, change the star count (within
/// its slider's range), the resource multiplier, peace or combat and its settings, and sandbox,
/// and starts the game. The preview camera turns slowly while it is left alone.
/// </summary>
public class UIGalaxySelect : ManualBehaviour
{
	/// <summary>Whether a new game begins with the opening cutscene; set from the options.</summary>
	public static bool isPlayCutScene;

	public UIVirtualStarmap starmap;

	public UICombatSettingsDF combatSettings;

	public RectTransform leftGroupRect;

	public RectTransform rightGroupRect;

	public RectTransform settingGroupRect;

	public RectTransform randBtnRect;

	public RectTransform backBtnRect;

	public ThirdPersonPoser cameraPoser;

	public SampleAnimation dfDemo1Anim;

	public InputField seedInput;

	public Slider starCountSlider;

	/// <summary>The multipliers on offer, each item's data in tenths (1000 is infinite).</summary>
	public UIComboBox resourceMultiplierBox;

	public Toggle combatToggle;

	public Toggle sandboxToggle;

	public Button randomButton;

	public Button combatSettingsButton;

	/// <summary>The combat settings screen's apply button.</summary>
	public Button combatApplyButton;

	public Button startButton;

	public Button backButton;

	/// <summary>While set, the preview camera keeps turning; dragging the view clears it.</summary>
	public bool autoCameraYaw;

	public float lastCameraYaw;

	/// <summary>Degrees per second the preview turns by itself.</summary>
	private const float kAutoYawSpeed = 3f;

	public GameDesc gameDesc;

	private System.Random random;

	protected override void _OnCreate()
	{
		this.random = new System.Random();
		if (this.starmap != null)
		{
			this.starmap._Create();
		}
		if (this.combatSettings != null)
		{
			this.combatSettings._Create();
		}
	}

	protected override void _OnDestroy()
	{
		if (this.starmap != null)
		{
			this.starmap._Destroy();
		}
		if (this.combatSettings != null)
		{
			this.combatSettings._Destroy();
		}
	}

	protected override bool _OnInit()
	{
		if (this.starmap != null)
		{
			this.starmap._Init(null);
		}
		if (this.combatSettings != null)
		{
			this.combatSettings._Init(null);
		}
		return true;
	}

	protected override void _OnRegEvent()
	{
		this.seedInput.onEndEdit.AddListener(new UnityAction<string>(this.OnSeedInputEndEdit));
		this.starCountSlider.onValueChanged.AddListener(new UnityAction<float>(this.OnStarCountChange));
		this.resourceMultiplierBox.onItemIndexChange.AddListener(new UnityAction(this.OnResourceMultiplierChange));
		this.combatToggle.onValueChanged.AddListener(new UnityAction<bool>(this.OnCombatToggleChange));
		this.sandboxToggle.onValueChanged.AddListener(new UnityAction<bool>(this.OnSandboxToggleChange));
		this.randomButton.onClick.AddListener(new UnityAction(this.OnRandomSeedClick));
		this.combatSettingsButton.onClick.AddListener(new UnityAction(this.OnCombatSettingsClick));
		this.combatApplyButton.onClick.AddListener(new UnityAction(this.combatSettings.ApplySettings));
		this.startButton.onClick.AddListener(new UnityAction(this.OnStartClick));
		this.backButton.onClick.AddListener(new UnityAction(this.OnBackClick));
	}

	protected override void _OnUnregEvent()
	{
		this.seedInput.onEndEdit.RemoveAllListeners();
		this.starCountSlider.onValueChanged.RemoveAllListeners();
		this.resourceMultiplierBox.onItemIndexChange.RemoveAllListeners();
		this.combatToggle.onValueChanged.RemoveAllListeners();
		this.sandboxToggle.onValueChanged.RemoveAllListeners();
		this.randomButton.onClick.RemoveAllListeners();
		this.combatSettingsButton.onClick.RemoveAllListeners();
		this.combatApplyButton.onClick.RemoveAllListeners();
		this.startButton.onClick.RemoveAllListeners();
		this.backButton.onClick.RemoveAllListeners();
	}

	protected override void _OnFree()
	{
		if (this.starmap != null)
		{
			this.starmap._Free();
		}
		if (this.combatSettings != null)
		{
			this.combatSettings._Free();
		}
		this.gameDesc = null;
	}

	protected override void _OnOpen()
	{
		this.gameDesc = new GameDesc();
		this.gameDesc.galaxySeed = this.random.Next(100000000);
		// The controls show the fresh description.
		this.seedInput.text = this.gameDesc.galaxySeed.ToString();
		this.starCountSlider.value = this.gameDesc.starCount;
		this.resourceMultiplierBox.itemIndex = this.resourceMultiplierBox.ItemsData.IndexOf((int)(this.gameDesc.resourceMultiplier * 10f + 0.5f));
		this.combatToggle.isOn = this.gameDesc.isCombatMode;
		this.sandboxToggle.isOn = this.gameDesc.isSandboxMode;
		this.autoCameraYaw = true;
		if (this.cameraPoser != null)
		{
			this.lastCameraYaw = this.cameraPoser.yawWanted;
		}
		if (this.starmap != null)
		{
			this.starmap._Open();
		}
		this.SetStarmapGalaxy();
	}

	protected override void _OnClose()
	{
		if (this.combatSettings != null)
		{
			this.combatSettings._Close();
		}
		if (this.starmap != null)
		{
			this.starmap.galaxyData = null;
			this.starmap._Close();
		}
	}

	protected override void _OnUpdate()
	{
		if (this.cameraPoser != null)
		{
			// A yaw changed by anything but the auto turn means the player took the camera.
			if (Mathf.Abs(this.cameraPoser.yawWanted - this.lastCameraYaw) > 0.001f)
			{
				this.autoCameraYaw = false;
			}
			if (this.autoCameraYaw)
			{
				this.cameraPoser.yawWanted = Mathf.Repeat(this.cameraPoser.yawWanted + UIGalaxySelect.kAutoYawSpeed * Time.deltaTime, 360f);
			}
			this.lastCameraYaw = this.cameraPoser.yawWanted;
		}
		if (this.starmap != null)
		{
			this.starmap._Update();
		}
		if (this.combatSettings != null)
		{
			this.combatSettings._Update();
		}
	}

	protected override void _OnLateUpdate()
	{
		if (this.starmap != null)
		{
			this.starmap._LateUpdate();
		}
		if (this.combatSettings != null)
		{
			this.combatSettings._LateUpdate();
		}
	}

	/// <summary>
	/// Builds the galaxy of the current game description and shows it in the preview.
	/// </summary>
	public void SetStarmapGalaxy()
	{
		if (this.starmap == null || this.gameDesc == null)
		{
			return;
		}
		this.starmap.galaxyData = UniverseGen.CreateGalaxy(this.gameDesc);
	}

	public void OnRandomSeedClick()
	{
		this.gameDesc.galaxySeed = this.random.Next(100000000);
		this.seedInput.text = this.gameDesc.galaxySeed.ToString();
		this.SetStarmapGalaxy();
	}

	/// <summary>
	/// A typed seed is taken when it is a number of at most eight digits; the field then shows the
	/// seed in use either way.
	/// </summary>
	public void OnSeedInputEndEdit(string text)
	{
		int seed;
		if (int.TryParse(text, out seed) && seed >= 0 && seed < 100000000)
		{
			this.gameDesc.galaxySeed = seed;
			this.SetStarmapGalaxy();
		}
		this.seedInput.text = this.gameDesc.galaxySeed.ToString();
	}

	public void OnStarCountChange(float value)
	{
		this.gameDesc.starCount = Mathf.RoundToInt(value);
		this.SetStarmapGalaxy();
	}

	public void OnResourceMultiplierChange()
	{
		int index = this.resourceMultiplierBox.itemIndex;
		if (index >= 0)
		{
			this.gameDesc.resourceMultiplier = this.resourceMultiplierBox.ItemsData[index] / 10f;
		}
	}

	public void OnCombatToggleChange(bool isOn)
	{
		this.gameDesc.isPeaceMode = !isOn;
	}

	public void OnSandboxToggleChange(bool isOn)
	{
		this.gameDesc.isSandboxMode = isOn;
	}

	public void OnCombatSettingsClick()
	{
		if (this.combatSettings != null)
		{
			this.combatSettings.gameDesc = this.gameDesc;
			this.combatSettings._Open();
		}
	}

	public void OnStartClick()
	{
		GameDesc desc = this.gameDesc;
		this._Close();
		if (UIGalaxySelect.isPlayCutScene && desc.isCombatMode)
		{
			UIRoot.instance.StartCombatCutscene(desc);
		}
		else if (UIGalaxySelect.isPlayCutScene)
		{
			DSPGame.StartGame(desc);
		}
		else
		{
			DSPGame.StartGameSkipPrologue(desc);
		}
	}

	public void OnBackClick()
	{
		this._Close();
		UIRoot.instance.OpenMainMenuUI();
	}
}
