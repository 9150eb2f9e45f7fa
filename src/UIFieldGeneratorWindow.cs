/*
 * Shows one planetary shield generator and the planet-wide shield it feeds, and lets the player
 * toggle its alarm, show or hide the shield shape, or jump to the planet map. Opening binds the
 * window to the local planet's factory, shield, power and defense systems, attaches the minimap
 * render texture and syncs the shape flag with the factory model. Setting fGenId checks the
 * generator and writes the title. Every update runs Refresh, which closes the window once the id
 * no longer matches a live generator, and otherwise redraws texts, bars and colors. Closing clears
 * a matching inspect target and drops every reference.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Text;
public class UIFieldGeneratorWindow : ManualBehaviour
{
	[SerializeField]
	public Text titleText;
	[SerializeField]
	public Text genNameText;
	[SerializeField]
	public UIButton alarmSwitchButton;
	[SerializeField]
	public Text alarmSwitchText;
	[SerializeField]
	public UIButton shieldVisibleButton;
	[SerializeField]
	public UIButton mapButton;
	[Header("行星护盾")]
	[SerializeField]
	public Text damageResistanceAmountText;
	[SerializeField]
	public Text currentFieldEnergyText;
	[SerializeField]
	public Text globalCoverageText;
	[SerializeField]
	public Text fieldEnergyCapText;
	[SerializeField]
	public Text resistValueText;
	[SerializeField]
	public Text rechargeValueText;
	[SerializeField]
	public Text recoverValueText;
	[SerializeField]
	public Image fieldEnergyCapImg;
	[SerializeField]
	public Image fieldEnergyImg;
	[SerializeField]
	public Image visibleCheck;
	[SerializeField]
	public bool isShieldVisible;
	[SerializeField]
	public RectTransform fieldImageTrans;
	[SerializeField]
	public RawImage fieldRawImage;
	[Header("行星护盾发生器")]
	[SerializeField]
	public Text fieldHoldingText;
	[SerializeField]
	public Text powerStatText;
	[SerializeField]
	public Text generatorCnt;
	[SerializeField]
	public Text energyValue;
	[SerializeField]
	public Text powerText;
	[SerializeField]
	public Image energyBar;
	[SerializeField]
	public Image arrow;
	[SerializeField]
	public Image arrow_fg;
	[SerializeField]
	public Image noPower;
	[SerializeField]
	public Image powerIcon;
	[Header("颜色")]
	[SerializeField]
	public Color powerFullColor;
	[SerializeField]
	public Color powerInColor;
	[SerializeField]
	public Color powerOutColor;
	[SerializeField]
	public Color powerLowColor;
	[SerializeField]
	public Color powerOutTextColor;
	[SerializeField]
	public Color powerFullTextColor;
	[SerializeField]
	public Color powerLowTextColor;
	[SerializeField]
	public Color energyBarTextColor;
	[SerializeField]
	public Color idleColor;
	public PlanetFactory factory;
	public PlanetATField field;
	public PowerSystem powerSystem;
	public DefenseSystem defenseSystem;
	public FactoryModel factoryModel;
	public Player player;
	public UIMinimap3DControl minimapControl;
	/// <summary>
	/// Set only by the map button, so that _OnClose leaves the shield shape drawn when the view
	/// switches.
	/// </summary>
	private bool isGotoPView;
	private int _fGenId;
	public int fGenId
	{
		get
		{
			return this._fGenId;
		}
		// Only a changed id re-runs the check, so assigning the same id does nothing; _OnOpen
		// therefore calls OnFieldGeneratorIdChange itself.
		set
		{
			if (this._fGenId != value)
			{
				this._fGenId = value;
				this.OnFieldGeneratorIdChange();
			}
		}
	}
	/// <summary>
	/// These builders are reused on every refresh; their padded initial contents are templates that
	/// the StringBuilderUtility calls in Refresh write numbers into.
	/// </summary>
	private StringBuilder powerSB;
	private StringBuilder energySB;
	private StringBuilder energySB_1;
	private StringBuilder damageSB;
	private StringBuilder damageResistSB;
	private StringBuilder resisitRecoverSB;
	private StringBuilder rechargeSB;
	private StringBuilder powerServedSB;
	/// <summary>
	/// Counts updates since opening; Refresh uses it to redraw the rate texts only on every sixth
	/// frame.
	/// </summary>
	private int frame;
	protected override void _OnCreate()
	{
	}
	protected override void _OnDestroy()
	{
	}
	protected override bool _OnInit()
	{
		this.powerSB = new StringBuilder("         J", 10);
		this.energySB = new StringBuilder("         J", 10);
		this.energySB_1 = new StringBuilder("         J", 10);
		this.damageSB = new StringBuilder("         ", 10);
		this.damageResistSB = new StringBuilder("         W", 10);
		this.resisitRecoverSB = new StringBuilder("          ", 10);
		this.rechargeSB = new StringBuilder("         W", 10);
		// The template has nine spaces, a 'W', five spaces and a '%' at index 15; Refresh writes a
		// three-wide percentage at index 12, right before the '%'.
		this.powerServedSB = new StringBuilder("         W     %", 20);
		this.isShieldVisible = true;
		return true;
	}
	protected override void _OnFree()
	{
	}
	protected override void _OnRegEvent()
	{
		this.alarmSwitchButton.onClick += this.OnAlarmSwitchButtonClicked;
		this.shieldVisibleButton.onClick += this.OnShieldVisibleButtonClicked;
		this.mapButton.onClick += this.OnMapButtonClicked;
	}
	protected override void _OnUnregEvent()
	{
		this.alarmSwitchButton.onClick -= this.OnAlarmSwitchButtonClicked;
		this.shieldVisibleButton.onClick -= this.OnShieldVisibleButtonClicked;
		this.mapButton.onClick -= this.OnMapButtonClicked;
	}
	protected override void _OnOpen()
	{
		// Without a local factory nothing is bound, factory stays null, and the first Refresh
		// closes the window.
		if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
		{
			this.factory = GameMain.localPlanet.factory;
			this.field = this.factory.planetATField;
			this.powerSystem = this.factory.powerSystem;
			this.defenseSystem = this.factory.defenseSystem;
			this.factoryModel = this.factory.planet.factoryModel;
			this.player = GameMain.mainPlayer;
			this.frame = 0;
			// If the minimap is inactive it is opened first, then its render texture is assigned.
			if (this.minimapControl.active)
			{
				this.fieldRawImage.texture = this.minimapControl.renderTexture;
			}
			else
			{
				this.minimapControl._Open();
				this.fieldRawImage.texture = this.minimapControl.renderTexture;
			}
			// A shape that is already drawn wins; otherwise the window's remembered flag is pushed
			// into the model.
			if (this.factoryModel.drawATFieldShape)
			{
				this.isShieldVisible = this.factoryModel.drawATFieldShape;
			}
			else
			{
				this.factoryModel.drawATFieldShape = this.isShieldVisible;
			}
			// Called explicitly because the setter returns early while the window is inactive, or
			// may not fire if the id is unchanged.
			this.OnFieldGeneratorIdChange();
			this.Refresh();
		}
		base.transform.SetAsLastSibling();
	}
	protected override void _OnClose()
	{
		if (this.fGenId != 0 && this.factory != null)
		{
			PlayerAction_Inspect actionInspect = this.player.controller.actionInspect;
			// The inspect target is cleared only when it is an entity that belongs to this
			// generator.
			if (actionInspect.inspectId > 0 && actionInspect.inspectType == EObjectType.Entity && this.factory.entityPool[actionInspect.inspectId].fieldGenId == this.fGenId)
			{
				actionInspect.InspectNothing();
			}
		}
		// The shape stays drawn in globe view or when leaving through the map button; otherwise it
		// is hidden.
		if (UIGame.viewMode != EViewMode.Globe && !this.isGotoPView)
		{
			this.factoryModel.drawATFieldShape = false;
		}
		this.fGenId = 0;
		this.factory = null;
		this.field = null;
		this.powerSystem = null;
		this.defenseSystem = null;
		this.factoryModel = null;
		this.player = null;
		this.frame = 0;
		this.isGotoPView = false;
	}
	protected override void _OnUpdate()
	{
		this.Refresh();
		this.frame++;
	}
	public void SetElementVisibility()
	{
		// Same derivation as the recover value in Refresh: recharge 250000 at rate 100 gives 2500,
		// then 25, so the text is shown.
		long num = this.field.atFieldRechargeCurrent / GameMain.history.planetaryATFieldEnergyRate;
		num /= 100L;
		this.resistValueText.gameObject.SetActive(this.field.atFieldResistCurrent > 0L);
		this.rechargeValueText.gameObject.SetActive(this.field.atFieldRechargeCurrent > 0L);
		this.recoverValueText.gameObject.SetActive(num > 0L);
	}
	public void Refresh()
	{
		if (this.fGenId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		// A removed or reused slot holds a different id, which closes the window instead of
		// showing another generator.
		ref FieldGeneratorComponent ptr = ref this.defenseSystem.fieldGenerators.buffer[this.fGenId];
		if (ptr.id != this.fGenId)
		{
			this._Close();
			return;
		}
		bool highlighted = this.factory.entityPool[ptr.entityId].warningId > 0;
		this.alarmSwitchButton.highlighted = highlighted;
		this.alarmSwitchText.text = Localization.Translate((!highlighted) ? "警报关" : "警报开");
		long energy = this.field.energy;
		long energyMax = this.field.energyMax;
		StringBuilderUtility.WriteKMG(this.energySB, 8, energy, true);
		this.currentFieldEnergyText.text = this.energySB.ToString();
		StringBuilderUtility.WriteKMG(this.energySB_1, 8, energyMax, true);
		this.fieldEnergyCapText.text = this.energySB_1.ToString().Trim();
		// Energy 1,200,000 at rate 100 gives 12000, then 120, shown as "120"; above 99999 the
		// value switches to KMG notation.
		long num = energy / GameMain.history.planetaryATFieldEnergyRate;
		num /= 100L;
		this.damageResistanceAmountText.color = ((num > 0L) ? this.powerInColor : this.powerOutTextColor);
		if (num > 99999L)
		{
			StringBuilderUtility.WriteKMG(this.damageSB, 8, num, true);
			this.damageResistanceAmountText.text = this.damageSB.ToString();
		}
		else
		{
			this.damageResistanceAmountText.text = num.ToString();
		}
		// Coverage is the first physics argument divided by the vertex count times 1000: 250000
		// over 500 vertices gives 0.5, shown as "50.00%".
		double num2 = this.field.physicsArgs[0] / ((double)this.field.physicsMeshVertsOriginal.Length * 1000.0);
		this.globalCoverageText.color = ((num2 > 0.0) ? this.powerInColor : this.powerOutTextColor);
		this.globalCoverageText.text = num2.ToString("0.00%");
		// The cap bar spans 430 px scaled by coverage, and the energy bar scales that again by
		// energy/energyMax. Both are rounded to even widths: coverage 0.6 gives 258; with 40%
		// energy, 103.2 becomes 52 and then 104.
		double num3 = num2 * 430.0;
		double sizeDelta = (double)energy / (double)energyMax * num2 * 430.0;
		this.fieldEnergyCapImg.rectTransform.sizeDelta = new Vector2((float)Mathf.RoundToInt((float)num3 / 2f) * 2f, this.fieldEnergyCapImg.rectTransform.sizeDelta.y);
		this.fieldEnergyImg.rectTransform.sizeDelta = new Vector2((float)Mathf.RoundToInt((float)sizeDelta / 2f) * 2f, this.fieldEnergyImg.rectTransform.sizeDelta.y);
		// Frame is 0 on open, so these texts are filled on the first refresh.
		if (this.frame % 6 == 0)
		{
			long num4 = this.field.atFieldRechargeCurrent / GameMain.history.planetaryATFieldEnergyRate;
			num4 /= 100L;
			// A negative recharge shows as "+ 0" rather than a negative recover value.
			if (num4 < 0L)
			{
				num4 = 0L;
			}
			StringBuilderUtility.WriteKMG(this.damageResistSB, 8, this.field.atFieldResistCurrent, false);
			StringBuilderUtility.WriteKMG(this.rechargeSB, 8, this.field.atFieldRechargeCurrent, false);
			StringBuilderUtility.WriteKMG(this.resisitRecoverSB, 8, num4, false);
			this.resistValueText.text = "- " + this.damageResistSB.ToString().Trim();
			this.rechargeValueText.text = "+ " + this.rechargeSB.ToString().Trim();
			this.recoverValueText.text = "+ " + this.resisitRecoverSB.ToString().Trim();
		}
		int count = this.defenseSystem.fieldGenerators.count;
		this.generatorCnt.text = count.ToString();
		StringBuilderUtility.WriteKMG(this.powerSB, 8, ptr.energy, true);
		// The generator's own buffer fill, 0 to 1, drives both the bar and the label position.
		float num5 = (float)ptr.energy / (float)ptr.energyCapacity;
		this.energyValue.text = this.powerSB.ToString().TrimStart();
		this.energyBar.fillAmount = num5;
		float num6 = 428f;
		// Below 12% the label sits past the fill end, otherwise inside it: 0.5 gives 214-30=184,
		// 0.1 gives 42.8+30, rounded to 73.
		if (num5 < 0.12f)
		{
			this.energyValue.rectTransform.anchoredPosition = new Vector2(Mathf.Round(num6 * num5 + 30f), 0f);
			this.energyValue.color = this.powerOutColor;
		}
		else
		{
			this.energyValue.rectTransform.anchoredPosition = new Vector2(Mathf.Round(num6 * num5 - 30f), 0f);
			this.energyValue.color = this.energyBarTextColor;
		}
		// Holding is mapped onto 0.3..1.0, then snapped: zero holding becomes 0 and near-full
		// becomes 1. For example, 0.5 gives 0.65, shown as 65.
		double num7 = ptr.fieldHolding * 0.699999988079071 + 0.3;
		if (num7 < 0.3001)
		{
			num7 = 0.0;
		}
		else if (num7 > 0.99999)
		{
			num7 = 1.0;
		}
		// Truncated, not rounded, to two decimals before scaling to a percentage.
		float num8 = (int)(num7 * 100.0) / 100f;
		this.fieldHoldingText.text = string.Format(Localization.Translate("护盾维护力"), num8 * 100f);
		// The arrow fills at most 88% until holding is essentially complete, then jumps to full.
		float num9 = (float)num7 * 0.88f;
		if (num7 > 0.999)
		{
			num9 = 1f;
		}
		this.arrow_fg.fillAmount = num9;
		PowerConsumerComponent powerConsumerComponent = this.powerSystem.consumerPool[ptr.pcId];
		int networkId = powerConsumerComponent.networkId;
		PowerNetwork powerNetwork = this.powerSystem.netPool[networkId];
		// A null network or network id 0 counts as no supply.
		float num10 = (powerNetwork != null && networkId > 0) ? ((float)powerNetwork.consumerRatio) : 0f;
		// The served figure is requiredEnergy times 60 times the supply ratio: 1000 at ratio 0.5
		// gives 30000.
		long num11 = (long)((double)(powerConsumerComponent.requiredEnergy * 60L) * (double)num10);
		StringBuilderUtility.WriteKMG(this.powerServedSB, 8, num11, false);
		StringBuilderUtility.WriteUInt(this.powerServedSB, 12, 3, (uint)(num10 * 100f), 1, ' ');
		// Exactly full supply, at least 10%, or less: the last case replaces the numbers with an
		// unpowered label.
		if (num10 == 1f)
		{
			this.powerText.text = this.powerServedSB.ToString();
			this.powerIcon.color = this.powerFullColor;
			this.powerText.color = this.powerFullTextColor;
		}
		else if (num10 >= 0.1f)
		{
			this.powerText.text = this.powerServedSB.ToString();
			this.powerIcon.color = this.powerLowColor;
			this.powerText.color = this.powerLowTextColor;
		}
		else
		{
			this.powerText.text = Localization.Translate("未供电");
			this.powerIcon.color = this.powerOutColor;
			this.powerText.color = this.powerOutColor;
		}
		// Re-read every refresh so that changes made elsewhere to the shape flag show in the
		// checkbox.
		this.isShieldVisible = this.factoryModel.drawATFieldShape;
		this.visibleCheck.enabled = this.isShieldVisible;
		this.UpdateDisplayColor(ptr, (float)num7);
		this.SetElementVisibility();
	}
	/// <summary>
	/// fh is the remapped holding from Refresh, so it is either 0 or at least 0.3, and the first
	/// branch means no holding at all. The energy bar color compares the generator's energy with
	/// its two thresholds, energyRequire0 and energyRequire1.
	/// </summary>
	public void UpdateDisplayColor(FieldGeneratorComponent fGen, float fh)
	{
		if (this.field.energy < 0.05)
		{
			this.currentFieldEnergyText.color = this.powerOutTextColor;
		}
		else
		{
			this.currentFieldEnergyText.color = this.powerFullTextColor;
		}
		if (this.field.energyMax < 0.05)
		{
			this.fieldEnergyCapText.color = this.powerOutTextColor;
		}
		else
		{
			this.fieldEnergyCapText.color = this.powerFullTextColor;
		}
		if (fh < 0.3)
		{
			this.fieldHoldingText.color = this.powerOutColor;
			this.noPower.gameObject.SetActive(true);
			this.arrow.gameObject.SetActive(false);
		}
		else if (fGen.fieldHolding < 1.0)
		{
			this.fieldHoldingText.color = this.powerInColor;
			this.noPower.gameObject.SetActive(false);
			this.arrow.gameObject.SetActive(true);
			this.arrow_fg.color = this.powerInColor;
		}
		else
		{
			this.fieldHoldingText.color = this.powerFullTextColor;
			this.noPower.gameObject.SetActive(false);
			this.arrow.gameObject.SetActive(true);
			this.arrow_fg.color = this.powerFullColor;
		}
		if (fGen.energy < fGen.energyRequire0)
		{
			this.energyBar.color = this.powerOutColor;
		}
		else if (fGen.energy < fGen.energyRequire1)
		{
			this.energyBar.color = this.powerInColor;
		}
		else
		{
			this.energyBar.color = this.powerFullColor;
		}
	}
	public void DetermineMaterial()
	{
	}
	private void OnAlarmSwitchButtonClicked(int _)
	{
		// Same checks as Refresh; a click on a stale generator is ignored rather than closing the
		// window.
		if (this.fGenId == 0 || this.factory == null)
		{
			return;
		}
		ref FieldGeneratorComponent ptr = ref this.defenseSystem.fieldGenerators.buffer[this.fGenId];
		if (ptr.id != this.fGenId)
		{
			return;
		}
		// A positive warningId means the alarm is on, so the click flips it.
		if (this.factory.entityPool[ptr.entityId].warningId > 0)
		{
			this.factory.DisableEntityWarning(ptr.entityId);
		}
		else
		{
			this.factory.EnableEntityWarning(ptr.entityId);
		}
	}
	private void OnShieldVisibleButtonClicked(int _)
	{
		if (this.fGenId == 0 || this.factory == null)
		{
			return;
		}
		if (this.defenseSystem.fieldGenerators.buffer[this.fGenId].id != this.fGenId)
		{
			return;
		}
		// The checkbox state is the source here: it flips first, then the flag and the model
		// follow it.
		this.visibleCheck.enabled = !this.visibleCheck.enabled;
		this.isShieldVisible = this.visibleCheck.enabled;
		this.factoryModel.drawATFieldShape = this.isShieldVisible;
	}
	private void OnMapButtonClicked(int _)
	{
		// Set before _Close so that _OnClose keeps the shield shape drawn for the map view.
		this.isGotoPView = true;
		UIRoot.instance.uiGame.On_M_Switch();
		this._Close();
	}
	public void CloseNormal()
	{
		this._Close();
	}
	private void OnFieldGeneratorIdChange()
	{
		// While the window is inactive, id changes only store the value; _OnOpen runs this check
		// once it is bound.
		if (!base.active)
		{
			return;
		}
		if (this.fGenId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		ref FieldGeneratorComponent ptr = ref this.defenseSystem.fieldGenerators.buffer[this.fGenId];
		if (ptr.id != this.fGenId)
		{
			this._Close();
			return;
		}
		// An entity whose proto id has no item entry closes the window instead of showing a title.
		if (LDB.items.Select(this.factory.entityPool[ptr.entityId].protoId) == null)
		{
			this._Close();
			return;
		}
		this.genNameText.text = string.Format(Localization.Translate("护盾发生器号"), this.fGenId.ToString());
	}
}
