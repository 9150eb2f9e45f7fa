/*
 * Drives one cell of a grid that shows an item's property figures and lets the player turn
 * available property into inventory items. SetData fixes the item and the grid position and
 * decides whether the extra mode buttons appear. Each update rereads the figures, sizes the slider
 * and redraws the mode checkboxes. Clicking realize first closes the slider group on every cell of
 * the owning window, then opens it on this cell; OK or cancel closes it again. The slider and the
 * text box write to each other, and a flag ensures each change is handled only once.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIPropertyEntry : ManualBehaviour
{
	public int index
	{
		get
		{
			return this._index;
		}
		// Places the cell in a three-column grid: column = index % 3, row = index / 3, x = column
		// * width + leftPadding, y = -(row * height + topPadding). Index 4 gives column 1 and row
		// 1, so x = 374 and y = -342. Assigning the current value does nothing; _index starts at
		// -1, so index 0 still moves the cell.
		set
		{
			if (value == this.index)
			{
				return;
			}
			this._index = value;
			int num = this.index % 3;
			int num2 = Mathf.FloorToInt((float)this.index / 3f);
			int num3 = num * this.width + this.leftPadding;
			int num4 = -(num2 * this.height + this.topPadding);
			this.selfRect.anchoredPosition = new Vector2((float)num3, (float)num4);
		}
	}

	protected override void _OnCreate()
	{
	}

	protected override void _OnDestroy()
	{
	}

	protected override bool _OnInit()
	{
		// UpdateUIElements reads this GameData on every frame.
		this.gameData = (this.data as GameData);
		this.countSlider.minValue = 0f;
		return true;
	}

	protected override void _OnFree()
	{
	}

	protected override void _OnRegEvent()
	{
		this.realizeButton.onClick += this.OnRealizeButtonClick;
		this.okButton.onClick += this.OnOkClick;
		this.cancelButton.onClick += this.OnCancelClick;
		this.countSlider.onValueChanged.AddListener(new UnityAction<float>(this.OnSliderChange));
		this.countInput.onEndEdit.AddListener(new UnityAction<string>(this.OnInputValueEnd));
		// The mode buttons are wired only when SetData has already set is6006; _OnUnregEvent tests
		// the same flag, so it must not change between registration and removal.
		if (this.is6006)
		{
			this.realizeDefaultModeButton.onClick += this.OnRealizeDefaultModeClick;
			this.realize6006ModeButton.onClick += this.OnRealize6006ModeClick;
			this.realizeDFMatrixButton.onClick += this.OnRealizeDFMatrixModeClick;
			this.realizeEnergyFragmentButton.onClick += this.OnRealizeEnergyFragmentModeClick;
			this.realizeDFVariousButton.onClick += this.OnRealizeVariousDFModeClick;
			this.realizeVirtualPaticleButton.onClick += this.OnRealizeVirtualParticleModeClick;
		}
	}

	protected override void _OnUnregEvent()
	{
		this.realizeButton.onClick -= this.OnRealizeButtonClick;
		this.okButton.onClick -= this.OnOkClick;
		this.cancelButton.onClick -= this.OnCancelClick;
		// RemoveAllListeners drops every listener on the slider and the input, not only the ones
		// added here.
		this.countSlider.onValueChanged.RemoveAllListeners();
		this.countInput.onEndEdit.RemoveAllListeners();
		if (this.is6006)
		{
			this.realizeDefaultModeButton.onClick -= this.OnRealizeDefaultModeClick;
			this.realize6006ModeButton.onClick -= this.OnRealize6006ModeClick;
			this.realizeDFMatrixButton.onClick -= this.OnRealizeDFMatrixModeClick;
			this.realizeEnergyFragmentButton.onClick -= this.OnRealizeEnergyFragmentModeClick;
			this.realizeDFVariousButton.onClick -= this.OnRealizeVariousDFModeClick;
			this.realizeVirtualPaticleButton.onClick -= this.OnRealizeVirtualParticleModeClick;
		}
	}

	protected override void _OnOpen()
	{
		this.ResetRealizeMode();
	}

	protected override void _OnClose()
	{
	}

	protected override void _OnUpdate()
	{
		this.UpdateUIElements();
		if (this.hasGlow)
		{
			this.UpdateGlow();
		}
	}

	protected override void _OnLateUpdate()
	{
	}

	public void SetData(int _itemId, int _index)
	{
		this.itemId = _itemId;
		this.index = _index;
		this.is6006 = (this.itemId == 6006);
		ItemProto itemProto = LDB.items.Select(this.itemId);
		this.icon_base.sprite = ((itemProto != null) ? itemProto.propertyIconSprite : null);
		this.titleText.text = ((itemProto != null) ? itemProto.propertyName : "");
		Color color = PropertySystem.glowColors[this.index];
		// hasGlow is forced on, so the small icon and both glow images are always shown.
		this.hasGlow = true;
		if (this.hasGlow)
		{
			this.icon_top.sprite = ((itemProto != null) ? itemProto.propertyIconSpriteSmall : null);
		}
		this.icon_top.gameObject.SetActive(this.hasGlow);
		this.glow0.gameObject.SetActive(this.hasGlow);
		this.glow1.gameObject.SetActive(this.hasGlow);
		// The six mode buttons are shown only when itemId is 6006.
		this.realize6006ModeButton.gameObject.SetActive(this.is6006);
		this.realizeDefaultModeButton.gameObject.SetActive(this.is6006);
		this.realizeDFMatrixButton.gameObject.SetActive(this.is6006);
		this.realizeEnergyFragmentButton.gameObject.SetActive(this.is6006);
		this.realizeDFVariousButton.gameObject.SetActive(this.is6006);
		this.realizeVirtualPaticleButton.gameObject.SetActive(this.is6006);
	}

	public void UpdateUIElements()
	{
		PropertySystem propertySystem = DSPGame.propertySystem;
		// Available amount and cluster production are looked up by cluster seed key and item,
		// while total property and cluster consumption are looked up by item alone.
		long clusterSeedKey = this.gameData.GetClusterSeedKey();
		int itemTotalProperty = propertySystem.GetItemTotalProperty(this.itemId);
		int itemAvaliableProperty = propertySystem.GetItemAvaliableProperty(clusterSeedKey, this.itemId);
		this.totalText.text = itemTotalProperty.ToString("N0");
		this.totalText.color = ((itemTotalProperty > 0) ? this.highTextColor : this.zeroTextColor);
		this.gamesaveProductionText.text = this.gameData.history.GetPropertyItemProduction(this.itemId).ToString("N0");
		this.clusterProductionText.text = propertySystem.GetItemProduction(clusterSeedKey, this.itemId).ToString("N0");
		this.avaliableText.text = itemAvaliableProperty.ToString("N0");
		this.avaliableText.color = ((itemAvaliableProperty > 0) ? this.highTextColor : this.zeroTextColor);
		this.gamesaveConsText.text = this.gameData.history.GetPropertyItemComsumption(this.itemId).ToString("N0");
		this.clusterConsText.text = propertySystem.GetItemTotalConsumption(this.itemId).ToString("N0");
		// Both rate labels get the same text; a multiplier of 0.5 shows as "( x 50% )".
		this.productionRateText1.text = (this.productionRateText0.text = string.Format("( x {0:0%} )", this.gameData.history.minimalPropertyMultiplier));
		// The slider never exceeds 2000, even when more is available.
		this.countSlider.maxValue = (float)((itemAvaliableProperty > 2000) ? 2000 : itemAvaliableProperty);
		this.realizationGroup.SetActive(this.showSliderGroup);
		this.realizeButton.gameObject.SetActive(!this.showSliderGroup);
		// Realizing is enabled only outside sandbox mode, with the main player alive and a
		// positive available amount.
		this.realizeButton.button.interactable = (!this.gameData.gameDesc.isSandboxMode && GameMain.mainPlayer.isAlive && itemAvaliableProperty > 0);
		if (this.is6006)
		{
			// Each checkbox shows the on sprite only for the current realizeMode.
			this.realizeDefaultModeImage.sprite = ((this.realizeMode == EPropertyRealizeMode.Default) ? this.check_on_sprite : this.check_off_sprite);
			this.realize6006ModeImage.sprite = ((this.realizeMode == EPropertyRealizeMode.Various6006) ? this.check_on_sprite : this.check_off_sprite);
			this.realizeDFMatrixImage.sprite = ((this.realizeMode == EPropertyRealizeMode.DFMatrix) ? this.check_on_sprite : this.check_off_sprite);
			this.realizeEnergyFragmentImage.sprite = ((this.realizeMode == EPropertyRealizeMode.EnergyFragment) ? this.check_on_sprite : this.check_off_sprite);
			this.realizeDFVariousImage.sprite = ((this.realizeMode == EPropertyRealizeMode.VariousDF) ? this.check_on_sprite : this.check_off_sprite);
			this.realizeVirtualPaticleImage.sprite = ((this.realizeMode == EPropertyRealizeMode.VirtualParticle) ? this.check_on_sprite : this.check_off_sprite);
		}
	}

	public void UpdateGlow()
	{
		// Rotate adds to the current angle on each call, so rot0 and rot1 act as per-frame steps
		// that turn the two glows in opposite directions; the scales are set, not added.
		this.glow0Rect.Rotate(0f, 0f, this.propertyWindow.rot0);
		this.glow1Rect.Rotate(0f, 0f, -this.propertyWindow.rot1);
		this.glow0Rect.localScale = new Vector3(this.propertyWindow.scale0, this.propertyWindow.scale0, this.propertyWindow.scale0);
		this.glow1Rect.localScale = new Vector3(this.propertyWindow.scale1, this.propertyWindow.scale1, this.propertyWindow.scale1);
		// glowColors is indexed by the grid index, so every index used must fall inside that
		// table.
		this.glow0.color = (this.glow1.color = PropertySystem.glowColors[this.index]);
	}

	public void ResetRealizeMode()
	{
		this.realizeMode = EPropertyRealizeMode.Default;
	}

    public void OnRealizeButtonClick(int obj)
    {
        // Ignored while fullscreen-paused. Closing every group first, this one included, leaves
        // only this cell's group open.
        if (!GameMain.isFullscreenPaused)
        {
            this.propertyWindow.CloseAllEntriesExchangeGroup();
            // Starts the slider near half its maximum, as a multiple of 10. A maximum of 2000
            // gives 100.5, which truncates to 100 and becomes 1000; a maximum of 35 gives 2.25,
            // then 2, then 20. Setting the value also fires OnSliderChange, which updates the
            // input text.
            int num = (int)(this.countSlider.maxValue / 20f + 0.5f) * 10;
            if (num > REALIZE_MAX_COUNT)
            {
                num = REALIZE_MAX_COUNT;
            }
            this.countSlider.value = (float)num;
            this.showSliderGroup = true;
            this.realizeMode = EPropertyRealizeMode.Default;
        }
    }

	public void OnOkClick(int obj)
	{
		// Until the history flag is set, realizing goes through a confirmation box whose response
		// calls DoRealize; on that path the group stays open and the mode is kept.
		if (!GameMain.data.history.hasUsedPropertyBanAchievement)
		{
			UIMessageBox.Show(Localization.Translate("初次使用元数据标题"), Localization.Translate("初次使用元数据描述"), Localization.Translate("取消"), Localization.Translate("确定"), 2, null, new UIMessageBox.Response(this.DoRealize));
		}
		else
		{
			this.DoRealize();
			this.showSliderGroup = false;
			this.ResetRealizeMode();
		}
	}

	public void DoRealize()
	{
		// The slider value is truncated to a whole count.
		int num = (int)this.countSlider.value;
		long clusterSeedKey = GameMain.data.GetClusterSeedKey();
		// Default mode realizes for any item; every other mode also needs is6006, and without it
		// nothing is realized.
		if (this.realizeMode == EPropertyRealizeMode.Default)
		{
			DSPGame.propertySystem.RealizePropertyToInventory(clusterSeedKey, this.itemId, num);
			return;
		}
		if (this.realizeMode == EPropertyRealizeMode.Various6006 && this.is6006)
		{
			DSPGame.propertySystem.Realize6006AsVariousMatrixToInventory(clusterSeedKey, num);
			return;
		}
		if (this.realizeMode == EPropertyRealizeMode.DFMatrix && this.is6006)
		{
			DSPGame.propertySystem.Realize6006AsOtherItemToInventory(clusterSeedKey, DFMATRIX_ITEM_ID, num, DFMATRIX_RATE);
			return;
		}
		if (this.realizeMode == EPropertyRealizeMode.EnergyFragment && this.is6006)
		{
			DSPGame.propertySystem.Realize6006AsOtherItemToInventory(clusterSeedKey, ENERGYFRAGMENT_ITEM_ID, num, ENERGYFRAGMENT_RATE);
			return;
		}
		if (this.realizeMode == EPropertyRealizeMode.VariousDF && this.is6006)
		{
			// VariousDF makes three calls, each with the full count and the same rate.
			DSPGame.propertySystem.Realize6006AsOtherItemToInventory(clusterSeedKey, SILICONNEURON_ITEM_ID, num, DFVARIOUS_RATE);
			DSPGame.propertySystem.Realize6006AsOtherItemToInventory(clusterSeedKey, REASSEMBLE_ITEM_ID, num, DFVARIOUS_RATE);
			DSPGame.propertySystem.Realize6006AsOtherItemToInventory(clusterSeedKey, NEGENTROPY_ITEM_ID, num, DFVARIOUS_RATE);
			return;
		}
		if (this.realizeMode == EPropertyRealizeMode.VirtualParticle && this.is6006)
		{
			DSPGame.propertySystem.Realize6006AsOtherItemToInventory(clusterSeedKey, VIRTUALPARTICLE_ITEM_ID, num, VIRTUALPARTICLE_RATE);
		}
	}

	/// <summary>
	/// The mode handlers only store the choice; the checkbox sprites change on the next
	/// UpdateUIElements.
	/// </summary>
	public void OnRealizeDefaultModeClick(int obj)
	{
		this.realizeMode = EPropertyRealizeMode.Default;
	}

	public void OnRealize6006ModeClick(int obj)
	{
		this.realizeMode = EPropertyRealizeMode.Various6006;
	}

	public void OnRealizeDFMatrixModeClick(int obj)
	{
		this.realizeMode = EPropertyRealizeMode.DFMatrix;
	}

	public void OnRealizeEnergyFragmentModeClick(int obj)
	{
		this.realizeMode = EPropertyRealizeMode.EnergyFragment;
	}

	public void OnRealizeVariousDFModeClick(int obj)
	{
		this.realizeMode = EPropertyRealizeMode.VariousDF;
	}

	public void OnRealizeVirtualParticleModeClick(int obj)
	{
		this.realizeMode = EPropertyRealizeMode.VirtualParticle;
	}

	public void OnCancelClick(int obj)
	{
		this.showSliderGroup = false;
		this.ResetRealizeMode();
	}

	public void OnSliderChange(float val)
	{
		// Setting countSlider.value below raises onValueChanged again, and the lock makes that
		// nested call return at once.
		if (this.sliderEventLock)
		{
			return;
		}
		this.sliderEventLock = true;
		// Values within 0.5 of the maximum snap to it, so a maximum that is not a multiple of 10
		// stays reachable; other values round to the nearest 10. Rounding can pass the maximum,
		// and the clamp handles that: with a maximum of 1236, 1235.4 rounds to 1240 and is clamped
		// to 1236.
		if (val >= this.countSlider.maxValue - 0.5f)
		{
			val = this.countSlider.maxValue;
		}
		else
		{
			val = Mathf.Round(val / 10f) * 10f;
		}
		val = Mathf.Clamp(val, 0f, this.countSlider.maxValue);
		this.countSlider.value = val;
		this.countInput.text = val.ToString("0");
		this.sliderEventLock = false;
	}

	public void OnInputValueEnd(string val)
	{
		// The lock stops OnSliderChange from snapping this change to tens, so a typed 1234 stays
		// 1234 when the range allows it.
		this.sliderEventLock = true;
		float num = 0f;
		if (float.TryParse(val, out num))
		{
			// Typed values above 2000 are capped, then clamped to the slider's range and
			// truncated. Text that does not parse leaves the slider unchanged, and the box is
			// reset to the slider's value.
			if (num > 2000f)
			{
				num = 2000f;
			}
			this.countSlider.value = (float)((int)Mathf.Clamp(num, this.countSlider.minValue, this.countSlider.maxValue));
		}
		else
		{
			num = this.countSlider.value;
		}
		this.countInput.text = this.countSlider.value.ToString();
		this.sliderEventLock = false;
	}

    [SerializeField]
    public UIPropertyWindow propertyWindow;
    [SerializeField]
    public RectTransform selfRect;
    [SerializeField]
    public Image icon_base;
    [SerializeField]
    public Image icon_top;
    [SerializeField]
    public Image glow0;
    [SerializeField]
    public Image glow1;
    [SerializeField]
    public RectTransform glow0Rect;
    [SerializeField]
    public RectTransform glow1Rect;
    [SerializeField]
    public Text titleText;
    [SerializeField]
    public Text totalText;
    [SerializeField]
    public Text avaliableText;
    [SerializeField]
    public Text gamesaveProductionText;
    [SerializeField]
    public Text clusterProductionText;
    [SerializeField]
    public Text gamesaveConsText;
    [SerializeField]
    public Text clusterConsText;
    [SerializeField]
    public Text productionRateText0;
    [SerializeField]
    public Text productionRateText1;
    [SerializeField]
    public GameObject realizationGroup;
    [SerializeField]
    public InputField countInput;
    [SerializeField]
    public Slider countSlider;
    [SerializeField]
    public UIButton realizeButton;
    [SerializeField]
    public UIButton okButton;
    [SerializeField]
    public UIButton cancelButton;
    [SerializeField]
    public UIButton realizeDefaultModeButton;
    [SerializeField]
    public UIButton realize6006ModeButton;
    [SerializeField]
    public UIButton realizeDFMatrixButton;
    [SerializeField]
    public UIButton realizeEnergyFragmentButton;
    [SerializeField]
    public UIButton realizeDFVariousButton;
    [SerializeField]
    public UIButton realizeVirtualPaticleButton;
    [SerializeField]
    public Image realizeDefaultModeImage;
    [SerializeField]
    public Image realize6006ModeImage;
    [SerializeField]
    public Image realizeDFMatrixImage;
    [SerializeField]
    public Image realizeEnergyFragmentImage;
    [SerializeField]
    public Image realizeDFVariousImage;
    [SerializeField]
    public Image realizeVirtualPaticleImage;
    [SerializeField]
    public Sprite check_off_sprite;
    [SerializeField]
    public Sprite check_on_sprite;
	public bool hasGlow;
	public Color highTextColor;
	public Color zeroTextColor;
	/// <summary>
	/// Set by SetData; it controls the extra mode buttons and which modes DoRealize acts on.
	/// </summary>
	public bool is6006;
	/// <summary>
	/// True while the slider group replaces the realize button; OK, cancel and the window's
	/// close-all clear it.
	/// </summary>
	public bool showSliderGroup;
	public EPropertyRealizeMode realizeMode;
	private GameData gameData;

	public int itemId;

	private int _index = -1;

	/// <summary>
	/// Cell size and paddings used by the index setter.
	/// </summary>
	private int width = 354;

	private int height = 342;

	private int topPadding;

	private int leftPadding = 20;

    /// <summary>
    /// Caps the slider value chosen when the group opens.
    /// </summary>
    private const int REALIZE_MAX_COUNT = 2000;

    /// <summary>
    /// Target item ids that the non-default modes pass to the property system.
    /// </summary>
    private const int DFMATRIX_ITEM_ID = 5201;

    private const int SILICONNEURON_ITEM_ID = 5202;

    private const int REASSEMBLE_ITEM_ID = 5203;

    private const int NEGENTROPY_ITEM_ID = 5204;

    private const int VIRTUALPARTICLE_ITEM_ID = 5205;

    private const int ENERGYFRAGMENT_ITEM_ID = 5206;

    /// <summary>
    /// Rates passed with those ids; VariousDF uses one rate for all three of its calls.
    /// </summary>
    private const int DFMATRIX_RATE = 20;

    private const int ENERGYFRAGMENT_RATE = 60;

    private const int VIRTUALPARTICLE_RATE = 10;

    private const int DFVARIOUS_RATE = 10;

	private bool sliderEventLock;
}
