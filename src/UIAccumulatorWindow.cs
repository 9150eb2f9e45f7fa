/*
 * Shows a live readout of one power accumulator on the local planet: fill bars, stored energy, and
 * the current power, with the texts tinted by whether power is positive, negative or zero. Opening
 * binds the window to the local planet's factory, its power system and the main player. Changing
 * accId then sets the title from the accumulator's entity. Each update re-reads the accumulator
 * from the pool by id and closes the window when the id is zero, the factory is missing or the
 * pool slot's id no longer matches. Closing clears an inspect selection on an entity tied to this
 * accumulator and drops all references.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIAccumulatorWindow : ManualBehaviour
{
	/// <summary>
	/// Assigning a different id runs OnAccumulatorIdChange to refresh the title or close the
	/// window; assigning the same id does nothing.
	/// </summary>
	public int accId
	{
		get
		{
			return this._accId;
		}
		set
		{
			if (this._accId != value)
			{
				this._accId = value;
				this.OnAccumulatorIdChange();
			}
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
		// The builders are created once and reused by each update's WriteKMG calls; each starts as
		// spaces followed by its unit letter.
		this.powerSB = new StringBuilder("         W", 10);
		this.energySB = new StringBuilder("         J", 10);
		return true;
	}

	protected override void _OnFree()
	{
	}

	protected override void _OnOpen()
	{
		// Without a local planet factory the references stay null, so the first update takes the
		// close path.
		if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
		{
			this.factory = GameMain.localPlanet.factory;
			this.powerSystem = this.factory.powerSystem;
			this.player = GameMain.mainPlayer;
			// Re-runs the title refresh with the newly bound factory, because the id may have been
			// set before the factory was available.
			this.OnAccumulatorIdChange();
		}
		// Moving the window to the last sibling makes it draw above the other children of its
		// parent.
		base.transform.SetAsLastSibling();
	}

	protected override void _OnClose()
	{
		if (this.accId != 0 && this.factory != null)
		{
			PlayerAction_Inspect actionInspect = this.player.controller.actionInspect;
			// The inspect target is cleared only when it is an entity whose powerAccId matches
			// this window's accumulator, so inspecting anything else survives the close.
			if (actionInspect.inspectId > 0 && actionInspect.inspectType == EObjectType.Entity && this.factory.entityPool[actionInspect.inspectId].powerAccId == this.accId)
			{
				actionInspect.InspectNothing();
			}
		}
		this.accId = 0;
		// With the references cleared, later updates and id changes take the close path until the
		// window is opened again.
		this.factory = null;
		this.powerSystem = null;
		this.player = null;
	}

	protected override void _OnUpdate()
	{
		if (this.accId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		PowerAccumulatorComponent powerAccumulatorComponent = this.powerSystem.accPool[this.accId];
		// A mismatch means the slot no longer holds this accumulator, so the window closes rather
		// than show another one.
		if (powerAccumulatorComponent.id != this.accId)
		{
			this._Close();
			return;
		}
		// The fraction is computed in double and then narrowed; for example 30 of 120 energy sets
		// every progress image to 0.25.
		float fillAmount = (float)((double)powerAccumulatorComponent.curEnergy / (double)powerAccumulatorComponent.maxEnergy);
		Image[] array = this.progressImages;
		for (int i = 0; i < array.Length; i++)
		{
			array[i].fillAmount = fillAmount;
		}
		StringBuilderUtility.WriteKMG(this.energySB, 8, powerAccumulatorComponent.curEnergy, false);
		this.energyLabel.text = Localization.Translate("蓄电量");
		this.energyText.text = this.energySB.ToString();
		// Positive curPower uses powerInColor, negative uses powerOutColor, and zero uses
		// idleColor on all four texts.
		if (powerAccumulatorComponent.curPower > 0L)
		{
			this.powerLabel.text = Localization.Translate("充电功率");
			if (powerAccumulatorComponent.curEnergy < powerAccumulatorComponent.maxEnergy)
			{
				// The power is multiplied by 60 for display, so curPower 1000 is written as 60000;
				// a full accumulator shows 0 even while curPower is positive.
				StringBuilderUtility.WriteKMG(this.powerSB, 8, powerAccumulatorComponent.curPower * 60L, false);
			}
			else
			{
				StringBuilderUtility.WriteKMG(this.powerSB, 8, 0L, false);
			}
			this.powerText.text = this.powerSB.ToString();
			this.energyLabel.color = this.powerInColor;
			this.energyText.color = this.powerInColor;
			this.powerLabel.color = this.powerInColor;
			this.powerText.color = this.powerInColor;
			return;
		}
		if (powerAccumulatorComponent.curPower < 0L)
		{
			this.powerLabel.text = Localization.Translate("放电功率");
			if (powerAccumulatorComponent.curEnergy > 0L)
			{
				// The value is negated so a negative curPower displays as a positive amount; an
				// empty accumulator shows 0.
				StringBuilderUtility.WriteKMG(this.powerSB, 8, -powerAccumulatorComponent.curPower * 60L, false);
			}
			else
			{
				StringBuilderUtility.WriteKMG(this.powerSB, 8, 0L, false);
			}
			this.powerText.text = this.powerSB.ToString();
			this.energyLabel.color = this.powerOutColor;
			this.energyText.color = this.powerOutColor;
			this.powerLabel.color = this.powerOutColor;
			this.powerText.color = this.powerOutColor;
			return;
		}
		this.powerLabel.text = Localization.Translate("平衡状态");
		// At zero power a full accumulator shows a translated text instead of 0W.
		if (powerAccumulatorComponent.curEnergy == powerAccumulatorComponent.maxEnergy)
		{
			this.powerText.text = Localization.Translate("已充满");
		}
		else
		{
			this.powerText.text = "0W";
		}
		this.energyLabel.color = this.idleColor;
		this.energyText.color = this.idleColor;
		this.powerLabel.color = this.idleColor;
		this.powerText.color = this.idleColor;
	}

	/// <summary>
	/// Nothing happens while the window is inactive; otherwise this validates the id the same way
	/// _OnUpdate does before setting the title.
	/// </summary>
	private void OnAccumulatorIdChange()
	{
		if (!this.active)
		{
			return;
		}
		if (this.accId == 0 || this.factory == null)
		{
			this._Close();
			return;
		}
		PowerAccumulatorComponent powerAccumulatorComponent = this.powerSystem.accPool[this.accId];
		if (powerAccumulatorComponent.id != this.accId)
		{
			this._Close();
			return;
		}
		// The title comes from the item proto of the accumulator's owning entity, found through
		// that entity's protoId.
		ItemProto itemProto = LDB.items.Select((int)this.factory.entityPool[powerAccumulatorComponent.entityId].protoId);
		this.titleText.text = itemProto.name;
	}

	[SerializeField]
	public Text titleText;

	[SerializeField]
	public Image[] progressImages;

	[SerializeField]
	public Text energyText;

	[SerializeField]
	public Text energyLabel;

	[SerializeField]
	public Text powerText;

	[SerializeField]
	public Text powerLabel;

	[Header("Colors & Settings")]
	[SerializeField]
	public Color powerInColor;

	[SerializeField]
	public Color powerOutColor;

	[SerializeField]
	public Color idleColor;

	/// <summary>
	/// Bound on open and cleared on close; a null value makes the update close the window.
	/// </summary>
	public PlanetFactory factory;

	public PowerSystem powerSystem;

	public Player player;

	/// <summary>
	/// Backing field for accId; zero means no accumulator is shown.
	/// </summary>
	private int _accId;

	private StringBuilder powerSB;

	private StringBuilder energySB;
}
