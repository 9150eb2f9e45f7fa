/*
 * Drives the mecha status window. On open it binds five storage grids to the mecha's reactor,
 * warp, ammo, bomb and fighter storages and builds one fleet entry per ground fleet and per space
 * fleet. On every update, RefreshWindowComplete redraws the gauges, button highlights, tooltips
 * and layout from the live Mecha. The text-heavy stat rows are rebuilt every second frame by
 * UpdateProps, and the energy breakdown is built only while its info area is hovered. Fleet
 * configuration uses one combined index, ground fleets first and space fleets offset by the ground
 * count, and its setter opens and closes a popup of type buttons. Button handlers flip flags on
 * the Mecha, and the next refresh reads them back into the UI.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Window component whose data object is the Mecha being shown; every open-state method reads that
/// object through the mecha property.
/// </summary>
public class UIMechaWindow : ManualBehaviour
{
	/// <summary>
	/// Casts the window's data to Mecha and yields null when data is anything else. The refresh and
	/// handler methods below read it without a null check, so the window must be opened with a
	/// Mecha.
	/// </summary>
	public Mecha mecha
	{
		get
		{
			return this.data as Mecha;
		}
	}

	/// <summary>
	/// Info area 1 counts as focused only after the pointer has rested on it for more than 0.23 s.
	/// The same shared mouseHoverInfoTime gates areas 2 to 5 below. Every enter and exit resets it,
	/// so moving straight from one area to another restarts the delay.
	/// </summary>
	private bool focusInfo_1
	{
		get
		{
			return this.mouseHoverInfo_1 && this.mouseHoverInfoTime > 0.23f;
		}
	}

	private bool focusInfo_2
	{
		get
		{
			return this.mouseHoverInfo_2 && this.mouseHoverInfoTime > 0.23f;
		}
	}

	private bool focusInfo_3
	{
		get
		{
			return this.mouseHoverInfo_3 && this.mouseHoverInfoTime > 0.23f;
		}
	}

	private bool focusInfo_4
	{
		get
		{
			return this.mouseHoverInfo_4 && this.mouseHoverInfoTime > 0.23f;
		}
	}

	private bool focusInfo_5
	{
		get
		{
			return this.mouseHoverInfo_5 && this.mouseHoverInfoTime > 0.23f;
		}
	}

	/// <summary>
	/// Combined index of the fleet whose config popup is open, or -1 for none. Values below the
	/// ground module's moduleFleets length are ground fleets; higher values are space fleets,
	/// offset by that length.
	/// </summary>
	public int fleetConfigIndex
	{
		get
		{
			return this._fleetConfigIndex;
		}
		set
		{
			int num = value;
			// A request made while the window is inactive becomes -1, so while inactive the popup
			// can only be closed.
			if (!this.active)
			{
				num = -1;
			}
			// Setting the same value does nothing, so re-selecting the open fleet does not rebuild
			// its buttons.
			if (num != this._fleetConfigIndex)
			{
				// The old popup is torn down before the field changes. Switching straight from one
				// fleet to another therefore destroys the previous type buttons and builds fresh
				// ones for the new fleet's tab.
				if (this._fleetConfigIndex >= 0)
				{
					this.CloseConfigPanel();
				}
				this._fleetConfigIndex = num;
				if (this._fleetConfigIndex >= 0)
				{
					this.OpenConfigPanel();
				}
			}
		}
	}

	/// <summary>
	/// One-time setup: it creates the storage grids and entry lists, sizes the page-button array to
	/// two and the type-button array to four, and clones the page button template into each page
	/// slot.
	/// </summary>
	protected override void _OnCreate()
	{
		this.fuelGrid._Create();
		this.warpGrid._Create();
		this.ammoGrid._Create();
		this.bombGrid._Create();
		this.fighterGrid._Create();
		this.gFleetEntries = new List<UIMechaFleetEntry>();
		this.sFleetEntries = new List<UIMechaFleetEntry>();
		this.fleetPageButtons = new UIButton[2];
		this.fleetTypeButtons = new UIButton[4];
		for (int i = 0; i < this.fleetPageButtons.Length; i++)
		{
			// Each clone shares the template's parent; the template itself is left untouched, and
			// _OnInit numbers the clones later.
			UIButton uibutton = UnityEngine.Object.Instantiate<UIButton>(this.fleetPageButton, this.fleetPageButton.transform.parent);
			this.fleetPageButtons[i] = uibutton;
		}
		// Reusable builders for formatted numbers. Each starts as nine spaces plus a unit letter
		// (J or W), is overwritten later by StringBuilderUtility.WriteKMG with width 8, and is
		// then copied into a Text with ToString.
		this.prop2_1str = new StringBuilder("         J", 15);
		this.prop2_3str = new StringBuilder("         W", 15);
		this.prop2_4str = new StringBuilder("         W", 15);
		this.prop3_1str = new StringBuilder("         J", 15);
		this.prop3_2str = new StringBuilder("         J", 15);
		this.prop3_3str = new StringBuilder("         W", 15);
		this.prop3_4str = new StringBuilder("         W", 15);
		this.laserTip1_str = new StringBuilder("         J", 15);
		this.laserTip2_str = new StringBuilder("         W", 15);
		this.laserTip3_str = new StringBuilder("         J", 15);
		this.laserTip4_str = new StringBuilder("         J", 15);
		this.ammoTip_str = new StringBuilder("         J", 15);
		// These two are seeded ending in a closing color tag. EnergyChangeString opens a color tag
		// just before their text: textBuilderW serves the per-source lines and textBuilderW2 the
		// total line.
		this.textBuilderW = new StringBuilder("         W</color>", 20);
		this.textBuilderW2 = new StringBuilder("         W</color>", 20);
	}

	/// <summary>
	/// Mirrors _OnCreate: the cloned page buttons are destroyed and all four collections dropped.
	/// Fleet entries are destroyed in _OnClose, not here.
	/// </summary>
	protected override void _OnDestroy()
	{
		this.fuelGrid._Destroy();
		this.warpGrid._Destroy();
		this.ammoGrid._Destroy();
		this.bombGrid._Destroy();
		this.fighterGrid._Destroy();
		for (int i = 0; i < this.fleetPageButtons.Length; i++)
		{
			if (this.fleetPageButtons[i] != null)
			{
				UnityEngine.Object.Destroy(this.fleetPageButtons[i].gameObject);
				this.fleetPageButtons[i] = null;
			}
		}
		this.gFleetEntries = null;
		this.sFleetEntries = null;
		this.fleetPageButtons = null;
		this.fleetTypeButtons = null;
	}

	protected override bool _OnInit()
	{
		// Hides the auto-reconstruct button until SetPropsVisibility decides to show it.
		this.autoReconstructButton.gameObject.SetActive(false);
		// Gives each page button a zero-based page number as data and a one-based caption, so the
		// two buttons carry pages 0 and 1 labelled 1 and 2.
		for (int i = 0; i < this.fleetPageButtons.Length; i++)
		{
			UIButton uibutton = this.fleetPageButtons[i];
			uibutton.data = i;
			uibutton.GetComponentInChildren<Text>().text = (i + 1).ToString();
		}
		return true;
	}

	protected override void _OnFree()
	{
		this.fighterGroup.SetActive(false);
		this.fleetGroup.SetActive(false);
		this.infoGroup2.SetActive(false);
		// Resets fleet UI state. Setting fleetConfigIndex through its property closes any open
		// popup.
		this.fleetTabIndex = 0;
		this.fleetPageIndex = 0;
		this.fleetConfigIndex = -1;
	}

	protected override void _OnOpen()
	{
		// Must run before any update, because it caches history, binds the grids and builds the
		// fleet entries that RefreshWindowComplete reads.
		this.frame = 0;
		this.history = GameMain.history;
		this.fuelGrid._Init(this.mecha.reactorStorage);
		this.fuelGrid._Open();
		this.warpGrid._Init(this.mecha.warpStorage);
		// The warp grid opens only once item 1210 is unlocked. RefreshWindowComplete repeats this
		// check every update, so the grid can appear while the window is open.
		if (this.history.ItemUnlocked(1210))
		{
			this.warpGrid._Open();
		}
		this.ammoGrid._Init(this.mecha.ammoStorage);
		this.ammoGrid._Open();
		this.bombGrid._Init(this.mecha.bombStorage);
		this.bombGrid._Open();
		this.fighterGrid._Init(this.mecha.fighterStorage);
		// Builds one entry per ground fleet, cloned from the template. Each entry gets its index
		// and current fleet proto id and is linked back to this window.
		for (int i = 0; i < this.mecha.groundCombatModule.fleetCount; i++)
		{
			UIMechaFleetEntry uimechaFleetEntry = UnityEngine.Object.Instantiate<UIMechaFleetEntry>(this.groundFleetEntry, this.groundFleetEntry.transform.parent);
			uimechaFleetEntry._Create();
			uimechaFleetEntry.fleetIndex = i;
			uimechaFleetEntry.fleetProtoId = this.mecha.groundCombatModule.moduleFleets[i].protoId;
			uimechaFleetEntry.mechaWindow = this;
			uimechaFleetEntry._Init(GameMain.data);
			this.gFleetEntries.Add(uimechaFleetEntry);
		}
		// Same construction for space fleets, into their own list with indices starting at 0.
		for (int j = 0; j < this.mecha.spaceCombatModule.fleetCount; j++)
		{
			UIMechaFleetEntry uimechaFleetEntry2 = UnityEngine.Object.Instantiate<UIMechaFleetEntry>(this.SpaceFleetEntry, this.SpaceFleetEntry.transform.parent);
			uimechaFleetEntry2._Create();
			uimechaFleetEntry2.fleetIndex = j;
			uimechaFleetEntry2.fleetProtoId = this.mecha.spaceCombatModule.moduleFleets[j].protoId;
			uimechaFleetEntry2.mechaWindow = this;
			uimechaFleetEntry2._Init(GameMain.data);
			this.sFleetEntries.Add(uimechaFleetEntry2);
		}
		// Picks the initial tab: space (1) when the mecha has space fleets and there is no local
		// planet, otherwise ground (0). Example: in space with 2 space fleets gives 1; on a planet
		// gives 0.
		int num = ((this.mecha.spaceCombatModule.fleetCount > 0) ? ((GameMain.localPlanet == null) ? 1 : 0) : 0);
		// The page survives only when the tab matches the one from before, so a page number from
		// the other tab is not reused.
		if (this.fleetTabIndex != num)
		{
			this.fleetPageIndex = 0;
		}
		this.fleetTabIndex = num;
		// Fills the whole window once right away, then moves it to the end of its sibling list so
		// it draws above its siblings.
		this.RefreshWindowComplete();
		base.transform.SetAsLastSibling();
	}

	protected override void _OnClose()
	{
		// Clears hover state, closes the config popup and hides both weapon tips before the grids
		// and entries go away.
		this.MouseExitAllInfo();
		this.fleetConfigIndex = -1;
		this.ResetAmmoTip();
		this.ResetLaserTip();
		this.fuelGrid._Free();
		this.warpGrid._Free();
		this.ammoGrid._Free();
		this.bombGrid._Free();
		this.fighterGrid._Free();
		// Entries are freed and destroyed and the lists emptied, so the next _OnOpen rebuilds them
		// from the current fleet counts.
		for (int i = 0; i < this.gFleetEntries.Count; i++)
		{
			this.gFleetEntries[i]._Free();
			this.gFleetEntries[i]._Destroy();
		}
		for (int j = 0; j < this.sFleetEntries.Count; j++)
		{
			this.sFleetEntries[j]._Free();
			this.sFleetEntries[j]._Destroy();
		}
		this.gFleetEntries.Clear();
		this.sFleetEntries.Clear();
		// history is nulled here, so no refresh may run until _OnOpen sets it again.
		this.history = null;
		this.frame = 0;
		this._info2_sens_counter = 0;
	}

	protected override void _OnRegEvent()
	{
		// Subscribes every button. The four auto-replenish buttons share one handler, which tells
		// them apart by its int argument. _OnUnregEvent must remove exactly the same handlers.
		this.shieldRechargeButton.onClick += this.OnShieldRechargeButtonClick;
		this.shieldRechargeSpeedButton.onClick += this.OnShieldRechargeSpeedButtonLeftClick;
		this.shieldRechargeSpeedButton.onRightClick += this.OnShieldRechargeSpeedButtonRightClick;
		this.droneEnableButton.onClick += this.OnDroneEnableButtonClick;
		this.dronePriorityButton.onClick += this.OnDronePriorityButtonClick;
		this.autoReconstructButton.onClick += this.OnAutoReconstructButtonClick;
		this.armorCustomizeButton.onClick += this.OnArmorCustomizeClick;
		this.autoReplenishFuelButton.onClick += this.OnAutoReplenishButtonClick;
		this.autoReplenishAmmoButton.onClick += this.OnAutoReplenishButtonClick;
		this.autoReplenishHangarButton.onClick += this.OnAutoReplenishButtonClick;
		this.autoReplenishFleetButton.onClick += this.OnAutoReplenishButtonClick;
		this.replaceFuelButton.onClick += this.OnReplaceFuelButtonClick;
		this.ammoActiveButton1.onClick += this.OnAmmoActiveButton1Click;
		this.ammoActiveButton2.onClick += this.OnAmmoActiveButton2Click;
		this.ammoActiveButton3.onClick += this.OnAmmoActiveButton3Click;
		this.laserActiveButton.onClick += this.OnLaserActiveButtonClick;
		this.groundFleetButton.onClick += this.OnGroundFleetButtonClick;
		this.spaceFleetButton.onClick += this.OnSpaceFleetButtonClick;
		// Depends on _OnCreate having already cloned the page buttons.
		for (int i = 0; i < this.fleetPageButtons.Length; i++)
		{
			this.fleetPageButtons[i].onClick += this.OnPageButtonClick;
		}
		this.collapseFleetButton.onClick += this.OnCollapseFleetButtonClick;
	}

	protected override void _OnUnregEvent()
	{
		// Exact mirror of _OnRegEvent; keep the two lists in step when adding a button.
		this.shieldRechargeButton.onClick -= this.OnShieldRechargeButtonClick;
		this.shieldRechargeSpeedButton.onClick -= this.OnShieldRechargeSpeedButtonLeftClick;
		this.shieldRechargeSpeedButton.onRightClick -= this.OnShieldRechargeSpeedButtonRightClick;
		this.droneEnableButton.onClick -= this.OnDroneEnableButtonClick;
		this.dronePriorityButton.onClick -= this.OnDronePriorityButtonClick;
		this.autoReconstructButton.onClick -= this.OnAutoReconstructButtonClick;
		this.armorCustomizeButton.onClick -= this.OnArmorCustomizeClick;
		this.autoReplenishFuelButton.onClick -= this.OnAutoReplenishButtonClick;
		this.autoReplenishAmmoButton.onClick -= this.OnAutoReplenishButtonClick;
		this.autoReplenishHangarButton.onClick -= this.OnAutoReplenishButtonClick;
		this.autoReplenishFleetButton.onClick -= this.OnAutoReplenishButtonClick;
		this.replaceFuelButton.onClick -= this.OnReplaceFuelButtonClick;
		this.ammoActiveButton1.onClick -= this.OnAmmoActiveButton1Click;
		this.ammoActiveButton2.onClick -= this.OnAmmoActiveButton2Click;
		this.ammoActiveButton3.onClick -= this.OnAmmoActiveButton3Click;
		this.laserActiveButton.onClick -= this.OnLaserActiveButtonClick;
		this.groundFleetButton.onClick -= this.OnGroundFleetButtonClick;
		this.spaceFleetButton.onClick -= this.OnSpaceFleetButtonClick;
		for (int i = 0; i < this.fleetPageButtons.Length; i++)
		{
			this.fleetPageButtons[i].onClick -= this.OnPageButtonClick;
		}
		this.collapseFleetButton.onClick -= this.OnCollapseFleetButtonClick;
	}

	protected override void _OnUpdate()
	{
		// Per frame: updates the grids, redraws the window, then advances frame. UpdateProps uses
		// frame to run on even frames only, and a feature-key check uses it every 100th frame.
		this.fuelGrid._Update();
		this.warpGrid._Update();
		this.ammoGrid._Update();
		this.bombGrid._Update();
		this.fighterGrid._Update();
		this.RefreshWindowComplete();
		this.frame++;
	}

	/// <summary>
	/// Redraws the window from live mecha state; called from _OnOpen and every _OnUpdate. It covers
	/// the gauges, the fleet entries, paging and the popup's outside-click dismissal. It then calls
	/// SetPropsVisibility, UpdateMechaEnergyChange and, on even frames, UpdateProps, and finally
	/// syncs the button highlights.
	/// </summary>
	private void RefreshWindowComplete()
	{
		if (this.history.ItemUnlocked(1210))
		{
			this.warpGrid._Open();
		}
		// Reactor gauge: one fuel item's full energy is HeatValue scaled by the inc bonus, which
		// applies only to Productive items and is read as per mille. Example: HeatValue 1000 with
		// a table value of 250 gives 1250, so a reactorEnergy of 625 fills the bar halfway.
		ItemProto itemProto = LDB.items.Select((int)this.mecha.reactorItemId);
		double num = 0.0;
		if (itemProto != null)
		{
			this.reactorIconSprite.sprite = itemProto.iconSprite;
			num = (double)itemProto.HeatValue;
			num *= 1.0 + (double)Cargo.incTable[itemProto.Productive ? this.mecha.reactorItemInc : 0] * 0.001;
		}
		else
		{
			this.reactorIconSprite.sprite = null;
		}
		this.reactorIconSprite.enabled = this.reactorIconSprite.sprite != null;
		// With no fuel item or zero heat the bar shows empty instead of dividing by zero.
		if (num > 0.0)
		{
			this.reactorProgress.fillAmount = (float)(this.mecha.reactorEnergy / num);
		}
		else
		{
			this.reactorProgress.fillAmount = 0f;
		}
		// Looks up the inc arrow count for the burning item's inc level; image i lights once the
		// count reaches i + 1.
		int num2 = (int)Cargo.fastIncArrowTable[(int)this.mecha.reactorItemInc];
		this.reactorIncImages[0].enabled = num2 >= 1;
		this.reactorIncImages[1].enabled = num2 >= 2;
		this.reactorIncImages[2].enabled = num2 >= 3;
		int size = this.mecha.reactorStorage.size;
		int num3 = 0;
		int num4 = 0;
		// Scans reactor storage from the last slot backwards to the first non-empty grid. It takes
		// that grid's item and its average inc per item, using integer division (inc 25 over 10
		// items gives 2).
		for (int i = size - 1; i >= 0; i--)
		{
			if (this.mecha.reactorStorage.grids[i].count > 0)
			{
				num3 = this.mecha.reactorStorage.grids[i].itemId;
				num4 = this.mecha.reactorStorage.grids[i].inc / this.mecha.reactorStorage.grids[i].count;
				break;
			}
		}
		// Replace-fuel shows only when something is burning, stored fuel exists, and that stored
		// fuel differs from the burning item in id or in average inc. OnReplaceFuelButtonClick
		// repeats the same test before acting.
		this.replaceFuelButton.gameObject.SetActive(this.mecha.reactorItemId != 0 && num3 != 0 && (num3 != (int)this.mecha.reactorItemId || num4 != (int)this.mecha.reactorItemInc));
		ItemProto itemProto2 = LDB.items.Select((int)this.mecha.ammoItemId);
		if (itemProto2 != null)
		{
			this.ammoIconSprite.sprite = itemProto2.iconSprite;
			int hpMax = itemProto2.HpMax;
			// Ammo capacity is HpMax plus an inc bonus of HpMax times the table value in per
			// mille, truncated after adding 0.1. Example: HpMax 100 with table value 200 gives
			// 20.1, so 20, and 60 bullets fill half of 120.
			int num5 = (int)((double)hpMax * ((double)Cargo.incTable[(int)this.mecha.ammoInc] * 0.001) + 0.1);
			this.ammoProgress.fillAmount = ((this.mecha.ammoBulletCount > 0) ? ((float)this.mecha.ammoBulletCount / (float)(hpMax + num5)) : 0f);
		}
		else
		{
			this.ammoIconSprite.sprite = null;
			this.ammoProgress.fillAmount = 0f;
		}
		// The icon dims to 0.2 alpha when no bullets remain or no slot is selected (ammoSelectSlot
		// 0). In the no-slot case the bar also switches to its disabled color.
		this.ammoIconSprite.color = ((this.mecha.ammoBulletCount == 0 || this.mecha.ammoSelectSlot == 0) ? new Color(1f, 1f, 1f, 0.2f) : Color.white);
		this.ammoIconSprite.enabled = this.ammoIconSprite.sprite != null;
		this.ammoProgress.color = ((this.mecha.ammoSelectSlot == 0) ? this.ammoProgressDisableColor : this.ammoProgressNormalColor);
		int num6 = (int)Cargo.fastIncArrowTable[(int)this.mecha.ammoInc];
		this.ammoIncImages[0].enabled = num6 >= 1;
		this.ammoIncImages[1].enabled = num6 >= 2;
		this.ammoIncImages[2].enabled = num6 >= 3;
		// bombSprite is enabled only while bomb storage is empty.
		if (this.mecha.bombStorage.isEmpty)
		{
			this.bombSprite.enabled = true;
		}
		else
		{
			this.bombSprite.enabled = false;
		}
		// The laser bar shows energy over capacity. Its color has three states: active and not
		// recharging, active but recharging, or inactive.
		this.laserProgress.fillAmount = (float)this.mecha.laserEnergy / (float)this.mecha.laserEnergyCapacity;
		if (this.mecha.laserActive && !this.mecha.laserRecharging)
		{
			this.laserSprite.color = this.laserIconOnColor;
		}
		else
		{
			this.laserSprite.color = this.laserIconOffColor;
		}
		if (this.mecha.laserActive && !this.mecha.laserRecharging)
		{
			this.laserProgress.color = this.laserProgressNormalColor;
		}
		else if (this.mecha.laserActive)
		{
			this.laserProgress.color = this.laserProgressRechargeColor;
		}
		else
		{
			this.laserProgress.color = this.laserProgressDisableColor;
		}
		this.UpdateAmmoTip();
		this.UpdateLaserTip();
		this.UpdateFuelTip();
		// Idle drones over total drones.
		this.droneCountText.text = string.Format("{0} / {1}", this.mecha.constructionModule.droneIdleCount, this.mecha.constructionModule.droneCount);
		// The collapse button's highlighted flag is the collapse state itself;
		// OnCollapseFleetButtonClick only toggles it.
		bool flag = this.collapseFleetButton.highlighted;
		// Layout follows the larger of the two fleet counts.
		int num7 = ((this.mecha.groundCombatModule.fleetCount > this.mecha.spaceCombatModule.fleetCount) ? this.mecha.groundCombatModule.fleetCount : this.mecha.spaceCombatModule.fleetCount);
		// Window height steps by 56 per row of fleets. Up to 2 fleets, or collapsed, gives 484;
		// exactly 3 gives 540; 4 gives 596. More than 4 gives 628 when the tab switch group shows,
		// otherwise 596. The fleet group height follows the same steps from 152.
		// fleetSwitchGroup.activeSelf still holds the previous refresh's value here, since it is
		// set further down.
		int num8 = ((num7 <= 2 || flag) ? 484 : ((num7 < 4) ? 540 : ((num7 > 4 && this.fleetSwitchGroup.activeSelf) ? 628 : 596)));
		int num9 = ((num7 <= 2 || flag) ? 152 : ((num7 < 4) ? 208 : ((num7 > 4 && this.fleetSwitchGroup.activeSelf) ? 296 : 264)));
		this.rectTrans.sizeDelta = new Vector2(this.rectTrans.sizeDelta.x, (float)num8);
		this.fleetGroupRectTrans.sizeDelta = new Vector2(this.fleetGroupRectTrans.sizeDelta.x, (float)num9);
		// The fighter and fleet sections replace their placeholders as soon as any id in
		// ItemProto.kFighterIds is unlocked.
		bool flag2 = false;
		for (int j = 0; j < ItemProto.kFighterIds.Length; j++)
		{
			if (this.history.ItemUnlocked(ItemProto.kFighterIds[j]))
			{
				flag2 = true;
				break;
			}
		}
		if (flag2)
		{
			this.fighterGroupPlaceholder.SetActive(false);
			this.fleetGroupPlaceholder.SetActive(false);
			this.fighterGroup.SetActive(true);
			this.fleetGroup.SetActive(true);
			this.fighterGrid._Open();
		}
		else
		{
			this.fighterGroupPlaceholder.SetActive(true);
			this.fleetGroupPlaceholder.SetActive(true);
			this.fighterGroup.SetActive(false);
			this.fleetGroup.SetActive(false);
		}
		if (flag2)
		{
			// True when the mecha has at least one space fleet. It decides whether the
			// ground/space switch shows and is passed to each entry's SetTrans.
			bool flag3 = this.mecha.spaceCombatModule.fleetCount > 0;
			this.fleetSwitchGroup.SetActive(flag3);
			// Fleet counts can grow while the window is open, so entries are appended for any new
			// fleets. The loop runs zero times when the count is unchanged, and entries are never
			// removed here.
			int count = this.gFleetEntries.Count;
			for (int k = 0; k < this.mecha.groundCombatModule.fleetCount - count; k++)
			{
				UIMechaFleetEntry uimechaFleetEntry = UnityEngine.Object.Instantiate<UIMechaFleetEntry>(this.groundFleetEntry, this.groundFleetEntry.transform.parent);
				uimechaFleetEntry._Create();
				uimechaFleetEntry.fleetIndex = count + k;
				uimechaFleetEntry.fleetProtoId = this.mecha.groundCombatModule.moduleFleets[count + k].protoId;
				uimechaFleetEntry.mechaWindow = this;
				uimechaFleetEntry._Init(GameMain.data);
				this.gFleetEntries.Add(uimechaFleetEntry);
			}
			int count2 = this.sFleetEntries.Count;
			for (int l = 0; l < this.mecha.spaceCombatModule.fleetCount - count2; l++)
			{
				UIMechaFleetEntry uimechaFleetEntry2 = UnityEngine.Object.Instantiate<UIMechaFleetEntry>(this.SpaceFleetEntry, this.SpaceFleetEntry.transform.parent);
				uimechaFleetEntry2._Create();
				uimechaFleetEntry2.fleetIndex = count2 + l;
				uimechaFleetEntry2.fleetProtoId = this.mecha.spaceCombatModule.moduleFleets[count2 + l].protoId;
				uimechaFleetEntry2.mechaWindow = this;
				uimechaFleetEntry2._Init(GameMain.data);
				this.sFleetEntries.Add(uimechaFleetEntry2);
			}
			// A ground entry is open only on the ground tab and on the current page of four
			// (fleetIndex / 4). When collapsed, only the first two slots of that page (fleetIndex
			// % 4 < 2) stay open. Example: fleet 5 is page 1, slot 1, so it stays visible when
			// collapsed.
			for (int m = 0; m < this.gFleetEntries.Count; m++)
			{
				UIMechaFleetEntry uimechaFleetEntry3 = this.gFleetEntries[m];
				if (this.fleetTabIndex == 0 && uimechaFleetEntry3.fleetIndex / 4 == this.fleetPageIndex && (!flag || uimechaFleetEntry3.fleetIndex % 4 < 2))
				{
					uimechaFleetEntry3.SetTrans(flag3);
					uimechaFleetEntry3._Open();
					uimechaFleetEntry3._Update();
				}
				else
				{
					uimechaFleetEntry3._Close();
				}
			}
			for (int n = 0; n < this.sFleetEntries.Count; n++)
			{
				UIMechaFleetEntry uimechaFleetEntry4 = this.sFleetEntries[n];
				// When a space fleet's type has changed, the entry takes the new proto id and is
				// closed first, so any reopening below happens with the updated id.
				if (uimechaFleetEntry4.fleetProtoId != this.mecha.spaceCombatModule.moduleFleets[uimechaFleetEntry4.fleetIndex].protoId)
				{
					uimechaFleetEntry4.fleetProtoId = this.mecha.spaceCombatModule.moduleFleets[uimechaFleetEntry4.fleetIndex].protoId;
					uimechaFleetEntry4._Close();
				}
				// Same page and collapse rule as ground entries, applied on the space tab.
				if (this.fleetTabIndex == 1 && uimechaFleetEntry4.fleetIndex / 4 == this.fleetPageIndex && (!flag || uimechaFleetEntry4.fleetIndex % 4 < 2))
				{
					uimechaFleetEntry4.SetTrans(flag3);
					uimechaFleetEntry4._Open();
					uimechaFleetEntry4._Update();
				}
				else
				{
					uimechaFleetEntry4._Close();
				}
			}
			// Outside-click dismissal: a press of any mouse button outside the popup's rectangle
			// sets fleetConfigIndex to -1; the test uses the overlay canvas camera. The
			// fleetConfigFrame > 0 guard skips the first refresh after OpenConfigPanel, so a press
			// in the frame the popup opened is not read as an outside click.
			if (this.fleetConfigGroupRectTrans.gameObject.activeSelf && this.fleetConfigFrame > 0)
			{
				if (Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Mouse1) || Input.GetKeyDown(KeyCode.Mouse2))
				{
					Camera worldCamera = UIRoot.instance.overlayCanvas.worldCamera;
					if (!RectTransformUtility.RectangleContainsScreenPoint(this.fleetConfigGroupRectTrans, Input.mousePosition, worldCamera))
					{
						this.fleetConfigIndex = -1;
					}
				}
			}
			// Counts refreshes while the popup is visible and resets to zero while it is hidden.
			if (this.fleetConfigGroupRectTrans.gameObject.activeSelf)
			{
				this.fleetConfigFrame++;
			}
			else
			{
				this.fleetConfigFrame = 0;
			}
			// Paging appears only when the fleets are not collapsed and the current tab has more
			// than 4 fleets.
			bool flag4 = !flag && ((this.fleetTabIndex == 0 && this.mecha.groundCombatModule.fleetCount > 4) || (this.fleetTabIndex == 1 && this.mecha.spaceCombatModule.fleetCount > 4));
			this.fleetPageGroup.SetActive(flag4);
			if (flag4)
			{
				for (int num10 = 0; num10 < this.fleetPageButtons.Length; num10++)
				{
					UIButton uibutton = this.fleetPageButtons[num10];
					RectTransform rectTransform = uibutton.transform as RectTransform;
					int num11 = 1;
					if (this.fleetTabIndex == 0)
					{
						// Page count is the ceiling of fleetCount / 4: 6 fleets give 5 / 4 + 1 = 2
						// pages. Buttons whose data reaches that count are hidden.
						num11 = (this.mecha.groundCombatModule.fleetCount - 1) / 4 + 1;
					}
					else if (this.fleetTabIndex == 1)
					{
						num11 = (this.mecha.spaceCombatModule.fleetCount - 1) / 4 + 1;
					}
					uibutton.gameObject.SetActive(uibutton.data < num11);
					uibutton.highlighted = uibutton.data == this.fleetPageIndex;
					// Right-aligns the visible buttons in 26-pixel steps: with 2 pages, button 0
					// sits at x = -26 and button 1 at 0.
					rectTransform.anchoredPosition = new Vector2((float)(-(float)(num11 - uibutton.data - 1) * 26), rectTransform.anchoredPosition.y);
				}
			}
			// The collapse button shows only when some module has more than two fleets and at
			// least one space fleet exists. Its caption and arrow images follow the current
			// collapse state.
			this.collapseFleetButton.gameObject.SetActive((this.mecha.groundCombatModule.fleetCount > 2 || this.mecha.spaceCombatModule.fleetCount > 2) && flag3);
			this.collapseFleetButtonText.text = (flag ? "展开编队".Translate() : "收起编队".Translate());
			this.collapseUp1Image.gameObject.SetActive(!flag);
			this.collapseUp2Image.gameObject.SetActive(!flag);
			this.collapseDown1Image.gameObject.SetActive(flag);
			this.collapseDown2Image.gameObject.SetActive(flag);
		}
		// SetPropsVisibility runs every refresh because it advances the hover timer; UpdateProps
		// formats its text only on even frames.
		this.SetPropsVisibility();
		this.UpdateMechaEnergyChange();
		if (this.frame % 2 == 0)
		{
			this.UpdateProps();
		}
		// Highlights are read back from the mecha on every refresh, so handlers only need to
		// change mecha state. The fleet replenish highlight follows whichever module the current
		// tab shows.
		this.autoReplenishFuelButton.highlighted = this.mecha.autoReplenishFuel;
		this.autoReplenishAmmoButton.highlighted = this.mecha.autoReplenishAmmo;
		this.autoReplenishHangarButton.highlighted = this.mecha.autoReplenishHangar;
		this.autoReplenishFleetButton.highlighted = ((this.fleetTabIndex == 0) ? this.mecha.groundCombatModule.autoReplenishFleet : this.mecha.spaceCombatModule.autoReplenishFleet);
		this.ammoActiveButton1.highlighted = (this.mecha.ammoSelectSlot == 1);
		this.ammoActiveButton2.highlighted = (this.mecha.ammoSelectSlot == 2);
		this.ammoActiveButton3.highlighted = (this.mecha.ammoSelectSlot == 3);
		this.laserActiveButton.highlighted = this.mecha.laserActive;
		this.groundFleetButton.highlighted = (this.fleetTabIndex == 0);
		this.spaceFleetButton.highlighted = (this.fleetTabIndex == 1);
		// These three buttons highlight when their feature is off, not when it is on.
		this.shieldRechargeButton.highlighted = !this.mecha.energyShieldRechargeEnabled;
		this.droneEnableButton.highlighted = !this.mecha.constructionModule.droneEnabled;
		this.autoReconstructButton.highlighted = !this.mecha.constructionModule.autoReconstruct;
		this.dronePriorityButton.gameObject.SetActive(this.mecha.constructionModule.droneEnabled);
		this.RefreshDronePriorityButton();
		// The speed button appears only when shield recharge is both enabled and unlocked.
		this.shieldRechargeSpeedButton.gameObject.SetActive(this.mecha.energyShieldRechargeEnabled && this.mecha.energyShieldUnlocked);
		this.RefreshEnergyShieldRechargeSpeedButton();
	}

	/// <summary>
	/// Decides which info tips and optional rows are visible. It is called every refresh, so the
	/// hover timer advances by frame time here.
	/// </summary>
	private void SetPropsVisibility()
	{
		if (this.mouseHoverInfo_1 || this.mouseHoverInfo_2 || this.mouseHoverInfo_3 || this.mouseHoverInfo_4 || this.mouseHoverInfo_5)
		{
			this.mouseHoverInfoTime += Time.deltaTime;
		}
		this.infoTip_1.gameObject.SetActive(this.focusInfo_1);
		this.infoTip_2.gameObject.SetActive(this.focusInfo_2);
		this.infoTip_3.gameObject.SetActive(this.focusInfo_3);
		this.infoTip_4.gameObject.SetActive(this.focusInfo_4);
		this.infoTip_5.gameObject.SetActive(this.focusInfo_5);
		// Keeps the shield rows visible: the counter is set to 120 whenever the shield is below
		// capacity and drops by one per call, clamped at 0. The recharge row therefore lingers for
		// about 120 refreshes after the shield fills, and it also shows while info area 2 is
		// focused.
		if (this.mecha.energyShieldEnergy < this.mecha.energyShieldCapacity)
		{
			this._info2_sens_counter = 120;
		}
		bool flag = this.focusInfo_2 || this._info2_sens_counter > 0;
		this._info2_sens_counter--;
		if (this._info2_sens_counter < 0)
		{
			this._info2_sens_counter = 0;
		}
		this.armorCustomizeButton.gameObject.SetActive(true);
		this.propLabel2_3.gameObject.SetActive(this.mecha.energyShieldResistCurrent > 0L);
		// The recharge row also stays up whenever recharge is disabled, so the red label
		// UpdateProps writes for that case remains visible.
		this.propLabel2_4.gameObject.SetActive(flag || !this.mecha.energyShieldRechargeEnabled);
		// During the shield restart cooldown both the resist and recharge texts are blanked.
		// UpdateProps repeats this after writing them.
		if (this.mecha.energyShieldRecoverCD > 0)
		{
			this.propLabel2_4.text = "";
			this.propValue2_4.text = "";
			this.propLabel2_3.text = "";
			this.propValue2_3.text = "";
		}
		// The drone toggle appears only when drones exist, and auto-reconstruct only once history
		// gives it a positive speed. The energy breakdown panel follows info area 3 focus.
		this.droneEnableButton.gameObject.SetActive(this.mecha.constructionModule.droneCount > 0);
		this.autoReconstructButton.gameObject.SetActive(this.history.autoReconstructSpeed > 0);
		this.energyDetailTrans.gameObject.SetActive(this.focusInfo_3);
	}

	/// <summary>
	/// Formats every numeric stat row; runs on even frames only. Values go through the preallocated
	/// builders and WriteKMG before being copied into Text components.
	/// </summary>
	private void UpdateProps()
	{
		StringBuilderUtility.WriteKMG(this.prop2_1str, 8, this.mecha.energyShieldEnergy, true);
		StringBuilderUtility.WriteKMG(this.prop2_4str, 8, this.mecha.energyShieldRechargeCurrent, true);
		StringBuilderUtility.WriteKMG(this.prop2_3str, 8, this.mecha.energyShieldResistCurrent, true);
		// Core energy shows the capacity instead of the current value when history has feature key
		// 1100000 and sandbox tools are enabled. Adding 0.1 before the cast keeps a double lying
		// just under a whole number from dropping by one.
		long num = (GameMain.data.history.HasFeatureKey(1100000) && GameMain.sandboxToolsEnabled) ? ((long)(this.mecha.coreEnergyCap + 0.1)) : ((long)(this.mecha.coreEnergy + 0.1));
		StringBuilderUtility.WriteKMG(this.prop3_1str, 8, num, true);
		long num2 = 0L;
		long num3 = 0L;
		// energyChanges holds per-tick values, and multiplying by 60 gives per second. Positives
		// sum into generation and negatives into consumption, each rounded half away from zero.
		// Example: 0.5 and -0.2 give 30 generated and -12 consumed, which is negated to 12 for
		// display.
		for (int i = 0; i < this.mecha.energyChanges.Length; i++)
		{
			if (this.mecha.energyChanges[i] > 0.0)
			{
				num2 += (long)(this.mecha.energyChanges[i] * 60.0 + 0.5);
			}
			else if (this.mecha.energyChanges[i] < 0.0)
			{
				num3 += (long)(this.mecha.energyChanges[i] * 60.0 - 0.5);
			}
		}
		num3 = -num3;
		StringBuilderUtility.WriteKMG(this.prop3_3str, 8, num3, true);
		StringBuilderUtility.WriteKMG(this.prop3_4str, 8, num2, true);
		// Displayed hp is hp / 100, but any positive hp shows at least 1, so hp 50 shows 1 rather
		// than 0.
		int i2 = this.mecha.hp / 100;
		if (i2 < 1 && this.mecha.hp > 0)
		{
			i2 = 1;
		}
		// The color band depends on hp relative to thirds of hpMaxApplied: above two thirds, above
		// one third, or lower. Each variant prefixes the shield amount (energyShieldEnergy /
		// energyShieldEnergyRate / 100) when shield energy is positive. An hp that divides down to
		// 0 shows a literal 0.
		if (this.mecha.hp > this.mecha.hpMaxApplied / 3 * 2)
		{
			this.propValue1_1.text = ((this.mecha.energyShieldEnergy > 0L) ? string.Format("<color='#92E4FFAB'>{0}</color>\u2008+\u2008<color='#7DFF6FAB'>{1}</color>", this.mecha.energyShieldEnergy / this.mecha.energyShieldEnergyRate / 100L, i2) : string.Format("<color='#7DFF6FAB'>{0}</color>", i2));
		}
		else if (this.mecha.hp > this.mecha.hpMaxApplied / 3)
		{
			this.propValue1_1.text = ((this.mecha.energyShieldEnergy > 0L) ? string.Format("<color='#92E4FFAB'>{0}</color>\u2008+\u2008<color='#FDAB5EAF'>{1}</color>", this.mecha.energyShieldEnergy / this.mecha.energyShieldEnergyRate / 100L, i2) : string.Format("<color='#FDAB5EAF'>{0}</color>", i2));
		}
		else if (i2 > 0)
		{
			this.propValue1_1.text = ((this.mecha.energyShieldEnergy > 0L) ? string.Format("<color='#92E4FFAB'>{0}</color>\u2008+\u2008<color='#FF6251B4'>{1}</color>", this.mecha.energyShieldEnergy / this.mecha.energyShieldEnergyRate / 100L, i2) : string.Format("<color='#FF6251B4'>{0}</color>", i2));
		}
		else
		{
			this.propValue1_1.text = ((this.mecha.energyShieldEnergy > 0L) ? string.Format("<color='#92E4FFAB'>{0}</color>\u2008+\u20080", this.mecha.energyShieldEnergy / this.mecha.energyShieldEnergyRate / 100L) : "0");
		}
		// Shield rows exist only when shield capacity is positive; otherwise the group is swapped
		// for its placeholder and its texts are blanked.
		if (this.mecha.energyShieldCapacity > 0L)
		{
			this.infoGroupPlaceHolder2.SetActive(false);
			this.infoGroup2.SetActive(true);
			this.propValue2_1.text = this.prop2_1str.ToString();
			this.propValue2_1.color = ((this.mecha.energyShieldEnergy > 0L) ? this.blue0TextColor : this.grayTextColor);
			// Radius is the base radius times its multiplier, truncated to whole metres.
			this.propValue2_2.text = ((int)(this.mecha.energyShieldRadius * this.mecha.energyShieldRadiusMultiplier)).ToString() + "m";
			this.propValue2_3.text = this.prop2_3str.ToString();
			if (this.mecha.energyShieldRechargeEnabled)
			{
				this.propValue2_4.text = this.prop2_4str.ToString();
			}
			else
			{
				this.propValue2_4.text = "";
			}
		}
		else
		{
			this.infoGroupPlaceHolder2.SetActive(true);
			this.infoGroup2.SetActive(false);
			this.propValue2_1.text = "";
			this.propValue2_2.text = "";
			this.propValue2_3.text = "";
			this.propValue2_4.text = "";
		}
		// Label 2_4 serves two roles. With recharge on it is the recharge label, right-aligned and
		// sized to its text. With recharge off it is a red, left-aligned label in a fixed
		// 24-pixel-wide box.
		if (this.mecha.energyShieldRechargeEnabled)
		{
			this.propLabel2_4.text = "护盾充能".Translate();
			this.propLabel2_4.color = this.blue1TextColor;
			this.propLabel2_4.alignment = TextAnchor.MiddleRight;
			this.propLabel2_4.rectTransform.sizeDelta = new Vector2(this.propLabel2_4.preferredWidth, 20f);
		}
		else
		{
			this.propLabel2_4.text = "护盾充能已关闭".Translate();
			this.propLabel2_4.color = this.redTextColor;
			this.propLabel2_4.alignment = TextAnchor.MiddleLeft;
			this.propLabel2_4.rectTransform.sizeDelta = new Vector2(24f, 20f);
		}
		if (this.mecha.energyShieldRecoverCD > 0)
		{
			this.propLabel2_4.text = "";
			this.propValue2_4.text = "";
			this.propLabel2_3.text = "";
			this.propValue2_3.text = "";
		}
		// During the shield restart cooldown the radius row is swapped for a countdown. The
		// cooldown is divided by 60 before going into the translated format string, so 150 passes
		// 2.5.
		if (this.mecha.energyShieldRecoverCD > 0)
		{
			this.propLabel2_2.gameObject.SetActive(false);
			this.propValue2_2.gameObject.SetActive(false);
			this.propValue2_5.gameObject.SetActive(true);
			this.propValue2_5.text = string.Format("护盾重启时间".Translate(), (float)this.mecha.energyShieldRecoverCD / 60f);
		}
		else
		{
			this.propLabel2_2.gameObject.SetActive(true);
			this.propValue2_2.gameObject.SetActive(true);
			this.propValue2_5.gameObject.SetActive(false);
			this.propValue2_5.text = "";
		}
		this.propValue3_1.text = this.prop3_1str.ToString();
		double d = 0.0;
		// Estimates the energy held in stored fuel. Each item in a reactor grid gets its share of
		// the grid's remaining inc, rounded and capped at 10, and that share is removed before the
		// next item. Example: 3 items with inc 10 get 3, 4 and 3. Each item adds HeatValue times
		// its inc bonus (Productive items only), and the current reactorEnergy is added
		// afterwards.
		for (int j = 0; j < this.mecha.reactorStorage.size; j++)
		{
			StorageComponent.GRID grid = this.mecha.reactorStorage.grids[j];
			if (grid.itemId > 0)
			{
				ItemProto itemProto = LDB.items.Select((int)grid.itemId);
				if (itemProto != null)
				{
					int num4 = grid.inc;
					for (int k = 0; k < grid.count; k++)
					{
						int num5 = grid.count - k;
						int num6 = (int)((float)num4 / (float)num5 + 0.5f);
						num6 = ((num6 > 10) ? 10 : num6);
						d += (double)itemProto.HeatValue * (1.0 + (double)Cargo.incTable[itemProto.Productive ? num6 : 0] * 0.001);
						num4 -= num6;
					}
				}
			}
		}
		d += this.mecha.reactorEnergy;
		StringBuilderUtility.WriteKMG(this.prop3_2str, 8, (long)d, true);
		// The stored-energy row shows only while the reactor is burning; otherwise an alternate
		// label takes its place.
		if (this.mecha.reactorEnergy > 0.0)
		{
			this.propValue3_2.text = this.prop3_2str.ToString();
			this.propLabel3_2.gameObject.SetActive(true);
			this.propLabel3_0.gameObject.SetActive(false);
		}
		else
		{
			this.propValue3_2.text = "";
			this.propLabel3_2.gameObject.SetActive(false);
			this.propLabel3_0.gameObject.SetActive(true);
		}
		// With any fuel energy available, feature key 1000108 is registered. Every 100th frame,
		// key 1000102 is registered too if core energy is under 30% of capacity.
		if (d > 0.0)
		{
			GameMain.history.RegFeatureKey(1000108);
			if (this.frame % 100 == 0 && this.mecha.coreEnergy < this.mecha.coreEnergyCap * 0.30000001192092896)
			{
				GameMain.history.RegFeatureKey(1000102);
			}
		}
		// Consumption row; propValue3_5 is cleared whenever consumption is shown.
		if (num3 > 0L)
		{
			this.propValue3_3.text = this.prop3_3str.ToString();
			this.propValue3_5.text = "";
		}
		else
		{
			this.propValue3_3.text = "";
		}
		// Generation row with the reactor generation ratio as a percent offset, hidden within
		// ±0.1%. Example: a ratio of 1.25 shows (+25%) and 0.9 shows (-10%).
		if (num2 > 0L)
		{
			this.propValue3_4.text = this.prop3_4str.ToString();
			double num7 = this.mecha.reactorPowerGenRatio - 1.0;
			if (num7 > 0.001)
			{
				this.propValue3_6.text = string.Format("(+{0:0}%)", num7 * 100.0);
			}
			else if (num7 < -0.001)
			{
				this.propValue3_6.text = string.Format("({0:0}%)", num7 * 100.0);
			}
			else
			{
				this.propValue3_6.text = "";
			}
		}
		else
		{
			this.propValue3_4.text = "";
		}
		this.propLabel3_3.gameObject.SetActive(num3 > 0L);
		this.propLabel3_4.gameObject.SetActive(num2 > 0L);
		// The speed source depends on movement: warping adds the warp velocity to the sail
		// velocity, sailing uses the sail velocity alone, and otherwise the player's speed is
		// used.
		PlayerMove_Sail actionSail = this.mecha.player.controller.actionSail;
		VectorLF3 visual_uvel = actionSail.visual_uvel;
		double num8 = 0.0;
		if (this.mecha.player.warping)
		{
			num8 = (visual_uvel + actionSail.currentWarpVelocity).magnitude;
		}
		else if (this.mecha.player.sailing)
		{
			num8 = visual_uvel.magnitude;
		}
		else
		{
			num8 = this.mecha.player.speed;
		}
		// Units: under 100 with one decimal; under 10000 as whole m/s; under 600000 in AU/s,
		// counting 40000 m as one AU; beyond that in ly/s, counting 2400000 m as one ly. Example:
		// 20000 m/s shows 0.50 AU/s.
		if (num8 < 10000.0)
		{
			if (num8 >= 100.0)
			{
				this.propValue4_1.text = num8.ToString("0") + " m/s";
			}
			else
			{
				this.propValue4_1.text = num8.ToString("0.0") + " m/s";
			}
		}
		else if (num8 < 600000.0)
		{
			this.propValue4_1.text = (num8 / 40000.0).ToString("0.00") + " AU/s";
		}
		else
		{
			this.propValue4_1.text = (num8 / 2400000.0).ToString("0.00") + " ly/s";
		}
		// Movement state picks the status label and which info-4 tip key applies. The thruster
		// level thresholds are 1 for walk and drift, 2 for fly and 3 for sail. Unlisted states
		// clear the tip.
		switch (this.mecha.player.movementState)
		{
		case EMovementState.Walk:
		{
			PlayerMove_Walk actionWalk = this.mecha.player.controller.actionWalk;
			float jumpedTime = actionWalk.jumpedTime;
			// Counts as jumping when more than 0.01 s into a jump and either airborne more than 1
			// unit above ground or still under 0.7 s into it. Otherwise it shows walking above
			// speed 0.1, else idle.
			if (jumpedTime > 0.01 && ((!actionWalk.isGrounded && actionWalk.groundDist > 1f) || (double)jumpedTime < 0.7))
			{
				this.propLabel4_2.text = "跳跃中".Translate();
			}
			else
			{
				this.propLabel4_2.text = ((num8 > 0.1) ? "步行(字典)".Translate() : "待机".Translate());
			}
			if (this.mecha.thrusterLevel < 1)
			{
				this.infoTip_4.tips.tipText = "机甲面板提示四内容";
			}
			else
			{
				this.infoTip_4.tips.tipText = "机甲面板提示四内容一";
			}
			break;
		}
		case EMovementState.Drift:
			this.propLabel4_2.text = "滑行(字典)".Translate();
			if (this.mecha.thrusterLevel < 1)
			{
				this.infoTip_4.tips.tipText = "机甲面板提示四内容";
			}
			else
			{
				this.infoTip_4.tips.tipText = "机甲面板提示四内容一";
			}
			break;
		case EMovementState.Fly:
			this.propLabel4_2.text = "低空飞行(字典)".Translate();
			if (this.mecha.thrusterLevel < 2)
			{
				this.infoTip_4.tips.tipText = "机甲面板提示四内容二";
			}
			else
			{
				this.infoTip_4.tips.tipText = "机甲面板提示四内容三";
			}
			break;
		case EMovementState.Sail:
			this.propLabel4_2.text = (this.mecha.player.warping ? "曲速中".Translate() : "航行模式(字典)".Translate());
			if (this.mecha.thrusterLevel < 3)
			{
				this.infoTip_4.tips.tipText = "机甲面板提示四内容四";
			}
			else
			{
				this.infoTip_4.tips.tipText = "机甲面板提示四内容五";
			}
			break;
		default:
			this.infoTip_4.tips.tipText = "";
			break;
		}
		// Only a focused tip is refreshed, since its text key may have just changed.
		if (this.focusInfo_4)
		{
			this.infoTip_4.UpdateTip();
		}
		// Construction rows: idle over total drones, the movement value only while drones are
		// enabled, and drone speed.
		this.propValue5_1.text = this.mecha.constructionModule.droneIdleCount.ToString("0") + "\u2008/\u2008" + this.mecha.constructionModule.droneCount.ToString("0");
		this.propValue5_2.text = (this.mecha.constructionModule.droneEnabled ? this.history.constructionDroneMovement.ToString() : "");
		this.propValue5_3.text = this.history.constructionDroneSpeed.ToString("0.0") + " m/s";
		// Auto-reconstruct row: a speed of 999 or more shows the max label, a positive speed shows
		// speed per second, and 0 shows a not-unlocked label. When the feature is switched off, a
		// red disabled label shows regardless of speed.
		if (this.mecha.constructionModule.autoReconstruct)
		{
			if (this.history.autoReconstructSpeed >= 999)
			{
				this.propValue5_4.text = "最大速度".Translate();
				this.propValue5_4.color = this.normalTextColor0;
				this.propLabel5_0.gameObject.SetActive(false);
			}
			else if (this.history.autoReconstructSpeed > 0)
			{
				this.propValue5_4.text = this.history.autoReconstructSpeed.ToString() + "/s";
				this.propValue5_4.color = this.normalTextColor0;
				this.propLabel5_0.gameObject.SetActive(false);
			}
			else
			{
				this.propValue5_4.text = "";
				this.propLabel5_0.color = this.grayTextColor;
				this.propLabel5_0.text = "尚未解锁".Translate();
				this.propLabel5_0.gameObject.SetActive(true);
			}
		}
		else
		{
			this.propValue5_4.text = "";
			this.propLabel5_0.color = this.redTextColor;
			this.propLabel5_0.text = "功能已禁用".Translate();
			this.propLabel5_0.gameObject.SetActive(true);
		}
		this.propLabel5_02.gameObject.SetActive(!this.mecha.constructionModule.droneEnabled);
	}

	/// <summary>
	/// Builds the energy breakdown while info area 3 is focused. The counter resets whenever focus
	/// is lost, so the first focused frame always rebuilds, and every second frame does after that.
	/// </summary>
	private void UpdateMechaEnergyChange()
	{
		if (!this.focusInfo_3)
		{
			this._mecha_energy_detail_frame = 0;
			return;
		}
		bool flag = this._mecha_energy_detail_frame % 2 == 0;
		this._mecha_energy_detail_frame++;
		if (!flag)
		{
			return;
		}
		string text = "";
		bool flag2 = false;
		// Indices 0 to 2 are sources, listed under the generation heading when above 0.017 per
		// tick, about 1 per second after the ×60 scale. The heading is added once, before the
		// first listed entry.
		for (int i = 0; i <= 2; i++)
		{
			if (this.mecha.energyChanges[i] > 0.017)
			{
				if (!flag2)
				{
					string str = text;
					string str2 = "发电".Translate();
					string str3 = "\r\n";
					text = str + str2 + str3;
					flag2 = true;
				}
				text += this.EnergyChangeString(this.mecha, i);
			}
		}
		flag2 = false;
		// Indices 3 to 31 are uses, listed under a second heading when below -0.017. Index 32 is
		// the total and follows a blank line. EnergyChangeString returns an empty string for any
		// value that rounds to 0.
		for (int j = 3; j < 32; j++)
		{
			if (this.mecha.energyChanges[j] < -0.017)
			{
				if (!flag2)
				{
					string str4 = text;
					string str5 = "使用".Translate();
					string str6 = "\r\n";
					text = str4 + str5 + str6;
					flag2 = true;
				}
				text += this.EnergyChangeString(this.mecha, j);
			}
		}
		text += "\r\n";
		text += this.EnergyChangeString(this.mecha, 32);
		this.energyDetailText.text = text;
		// Sizes the panel to the text plus padding (44 wide, 50 high), rounded down to an even
		// number. Example: a preferred width of 101.3 gives 145.3, truncated to 145, then 144.
		this.energyDetailTrans.sizeDelta = new Vector2((float)((int)(this.energyDetailText.preferredWidth + 44f) / 2 * 2), this.energyDetailTrans.sizeDelta.y);
		this.energyDetailTrans.sizeDelta = new Vector2(this.energyDetailTrans.sizeDelta.x, (float)((int)(this.energyDetailText.preferredHeight + 50f) / 2 * 2));
	}

	/// <summary>
	/// Formats one breakdown line. func 0 to 31 reads energyChanges[func] and 32 reads
	/// totalEnergyChange; either is scaled by 60 and rounded half away from zero. A zero result
	/// yields an empty string, so the line is omitted. Negative values take one color tag and
	/// positive another, and each func has its own translated label, with a fallback key for
	/// unlisted indices.
	/// </summary>
	public string EnergyChangeString(Mecha mecha, int func)
	{
		double num = ((func < 32) ? (mecha.energyChanges[func] * 60.0) : (mecha.totalEnergyChange * 60.0));
		bool flag = num < 0.0;
		long num2 = (long)(num + (flag ? -0.5 : 0.5));
		if (num2 == 0L)
		{
			return "";
		}
		// Entries and the total write into separate builders, so the total's text does not
		// overwrite the builder used for the entries.
		StringBuilder sb = ((func < 32) ? this.textBuilderW : this.textBuilderW2);
		StringBuilderUtility.WriteKMG(sb, 8, num2, true);
		// The consumption-ratio suffix (one-decimal percent, hidden within ±0.1%) is appended only
		// for funcs 3, 4, 5, 6, 7, 9 and 15. Example: a ratio of 1.2 gives (+20.0%).
		double num3 = mecha.reactorPowerConsRatio - 1.0;
		string text = "";
		if (num3 > 0.001)
		{
			text = string.Format(" (+{0:0.0}%)", num3 * 100.0);
		}
		else if (num3 < -0.001)
		{
			text = string.Format(" ({0:0.0}%)", num3 * 100.0);
		}
		else
		{
			text = "";
		}
		string text2 = sb.ToString();
		if (flag)
		{
			switch (func)
			{
			case 0:
			{
				string str = "核心发电".Translate();
				string str2 = "<color=\"#FD965EC0\">";
				string text3 = text2;
				string str3 = "\r\n";
				return str + str2 + text3 + str3;
			}
			case 1:
			{
				string str4 = "燃烧室发电".Translate();
				string str5 = "<color=\"#FD965EC0\">";
				string text3 = text2;
				string str3 = "\r\n";
				return str4 + str5 + text3 + str3;
			}
			case 2:
			{
				string str6 = "电网充电".Translate();
				string str7 = "<color=\"#FD965EC0\">";
				string text3 = text2;
				string str3 = "\r\n";
				return str6 + str7 + text3 + str3;
			}
			case 3:
			{
				string str8 = "机体移动".Translate();
				string str9 = "<color=\"#FD965EC0\">";
				string text3 = text2 + text;
				string str3 = "\r\n";
				return str8 + str9 + text3 + str3;
			}
			case 4:
			{
				string str10 = "推进器".Translate();
				string str11 = "<color=\"#FD965EC0\">";
				string text3 = text2 + text;
				string str3 = "\r\n";
				return str10 + str11 + text3 + str3;
			}
			case 5:
			{
				string str12 = "采集作业".Translate();
				string str13 = "<color=\"#FD965EC0\">";
				string text3 = text2 + text;
				string str3 = "\r\n";
				return str12 + str13 + text3 + str3;
			}
			case 6:
			{
				string str14 = "合成器".Translate();
				string str15 = "<color=\"#FD965EC0\">";
				string text3 = text2 + text;
				string str3 = "\r\n";
				return str14 + str15 + text3 + str3;
			}
			case 7:
			{
				string str16 = "实验室".Translate();
				string str17 = "<color=\"#FD965EC0\">";
				string text3 = text2 + text;
				string str3 = "\r\n";
				return str16 + str17 + text3 + str3;
			}
			case 8:
			{
				string str18 = "建设机".Translate();
				string str19 = "<color=\"#FD965EC0\">";
				string text3 = text2;
				string str3 = "\r\n";
				return str18 + str19 + text3 + str3;
			}
			case 9:
			{
				string str20 = "曲率驱动".Translate();
				string str21 = "<color=\"#FD965EC0\">";
				string text3 = text2 + text;
				string str3 = "\r\n";
				return str20 + str21 + text3 + str3;
			}
			case 10:
			{
				string str22 = "能量盾".Translate();
				string str23 = "<color=\"#FD965EC0\">";
				string text3 = text2;
				string str3 = "\r\n";
				return str22 + str23 + text3 + str3;
			}
			case 11:
			{
				string str24 = "激光武器充能".Translate();
				string str25 = "<color=\"#FD965EC0\">";
				string text3 = text2;
				string str3 = "\r\n";
				return str24 + str25 + text3 + str3;
			}
			case 12:
			{
				string str26 = "地面战斗无人机".Translate();
				string str27 = "<color=\"#FD965EC0\">";
				string text3 = text2;
				string str3 = "\r\n";
				return str26 + str27 + text3 + str3;
			}
			case 13:
			{
				string str28 = "太空战斗无人机".Translate();
				string str29 = "<color=\"#FD965EC0\">";
				string text3 = text2;
				string str3 = "\r\n";
				return str28 + str29 + text3 + str3;
			}
			case 14:
			{
				string str30 = "武器射击".Translate();
				string str31 = "<color=\"#FD965EC0\">";
				string text3 = text2;
				string str3 = "\r\n";
				return str30 + str31 + text3 + str3;
			}
			case 15:
			{
				string str32 = "立即建造".Translate();
				string str33 = "<color=\"#FD965EC0\">";
				string text3 = text2 + text;
				string str3 = "\r\n";
				return str32 + str33 + text3 + str3;
			}
			// The total line has no trailing line break, since UpdateMechaEnergyChange places it
			// last.
			case 32:
			{
				string str34 = "总计".Translate();
				string str35 = "<color=\"#FD965EC0\">";
				string text3 = text2;
				return str34 + str35 + text3;
			}
			}
			// Any func without its own case falls back to a generic label but keeps the value and
			// color.
			return "未知用途".Translate() + "<color=\"#FD965EC0\">" + text2 + "\r\n";
		}
		// Positive values reach here and use the same labels and suffix rules as the negative
		// branch, with the other color tag.
		switch (func)
		{
		case 0:
		{
			string str36 = "核心发电".Translate();
			string str37 = "<color=\"#61D8FFC0\">";
			string text3 = text2;
			string str3 = "\r\n";
			return str36 + str37 + text3 + str3;
		}
		case 1:
		{
			string str38 = "燃烧室发电".Translate();
			string str39 = "<color=\"#61D8FFC0\">";
			string text3 = text2;
			string str3 = "\r\n";
			return str38 + str39 + text3 + str3;
		}
		case 2:
		{
			string str40 = "电网充电".Translate();
			string str41 = "<color=\"#61D8FFC0\">";
			string text3 = text2;
			string str3 = "\r\n";
			return str40 + str41 + text3 + str3;
		}
		case 3:
		{
			string str42 = "机体移动".Translate();
			string str43 = "<color=\"#61D8FFC0\">";
			string text3 = text2 + text;
			string str3 = "\r\n";
			return str42 + str43 + text3 + str3;
		}
		case 4:
		{
			string str44 = "推进器".Translate();
			string str45 = "<color=\"#61D8FFC0\">";
			string text3 = text2 + text;
			string str3 = "\r\n";
			return str44 + str45 + text3 + str3;
		}
		case 5:
		{
			string str46 = "采集作业".Translate();
			string str47 = "<color=\"#61D8FFC0\">";
			string text3 = text2 + text;
			string str3 = "\r\n";
			return str46 + str47 + text3 + str3;
		}
		case 6:
		{
			string str48 = "合成器".Translate();
			string str49 = "<color=\"#61D8FFC0\">";
			string text3 = text2 + text;
			string str3 = "\r\n";
			return str48 + str49 + text3 + str3;
		}
		case 7:
		{
			string str50 = "实验室".Translate();
			string str51 = "<color=\"#61D8FFC0\">";
			string text3 = text2 + text;
			string str3 = "\r\n";
			return str50 + str51 + text3 + str3;
		}
		case 8:
		{
			string str52 = "建设机".Translate();
			string str53 = "<color=\"#61D8FFC0\">";
			string text3 = text2;
			string str3 = "\r\n";
			return str52 + str53 + text3 + str3;
		}
		case 9:
		{
			string str54 = "曲率驱动".Translate();
			string str55 = "<color=\"#61D8FFC0\">";
			string text3 = text2 + text;
			string str3 = "\r\n";
			return str54 + str55 + text3 + str3;
		}
		case 10:
		{
			string str56 = "能量盾".Translate();
			string str57 = "<color=\"#61D8FFC0\">";
			string text3 = text2;
			string str3 = "\r\n";
			return str56 + str57 + text3 + str3;
		}
		case 11:
		{
			string str58 = "激光武器充能".Translate();
			string str59 = "<color=\"#61D8FFC0\">";
			string text3 = text2;
			string str3 = "\r\n";
			return str58 + str59 + text3 + str3;
		}
		case 12:
		{
			string str60 = "地面战斗无人机".Translate();
			string str61 = "<color=\"#61D8FFC0\">";
			string text3 = text2;
			string str3 = "\r\n";
			return str60 + str61 + text3 + str3;
		}
		case 13:
		{
			string str62 = "太空战斗无人机".Translate();
			string str63 = "<color=\"#61D8FFC0\">";
			string text3 = text2;
			string str3 = "\r\n";
			return str62 + str63 + text3 + str3;
		}
		case 14:
		{
			string str64 = "武器射击".Translate();
			string str65 = "<color=\"#61D8FFC0\">";
			string text3 = text2;
			string str3 = "\r\n";
			return str64 + str65 + text3 + str3;
		}
		case 15:
		{
			string str66 = "立即建造".Translate();
			string str67 = "<color=\"#61D8FFC0\">";
			string text3 = text2 + text;
			string str3 = "\r\n";
			return str66 + str67 + text3 + str3;
		}
		case 32:
		{
			string str68 = "总计".Translate();
			string str69 = "<color=\"#61D8FFC0\">";
			string text3 = text2;
			return str68 + str69 + text3;
		}
		}
		return "未知用途".Translate() + "<color=\"#61D8FFC0\">" + text2 + "\r\n";
	}

	/// <summary>
	/// Builds the type-choice buttons beside the fleet chosen by fleetConfigIndex. Only the setter
	/// calls it, after CloseConfigPanel has removed the previous set.
	/// </summary>
	private void OpenConfigPanel()
	{
		int num = this.mecha.groundCombatModule.moduleFleets.Length;
		// Indices at or beyond the ground fleet count are space fleets. Their buttons come from
		// FleetProto.kMechaFleetSpaceIds, two per row, 65 pixels apart across and 20 pixels
		// between rows. Example: button 3 sits at +65, -20.
		if (this.fleetConfigIndex >= num)
		{
			int num2 = FleetProto.kMechaFleetSpaceIds.Length;
			for (int i = 0; i < num2; i++)
			{
				UIButton uibutton = UnityEngine.Object.Instantiate<UIButton>(this.spaceFleetTypeButton, this.spaceFleetTypeButton.transform.parent);
				uibutton.data = i;
				RectTransform rectTransform = uibutton.transform as RectTransform;
				rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x + (float)(i % 2 * 65), rectTransform.anchoredPosition.y - (float)(i / 2 * 20));
				uibutton.gameObject.SetActive(true);
				uibutton.onClick += this.OnFleetTypeButtonClick;
				this.fleetTypeButtons[i] = uibutton;
				FleetProto fleetProto = LDB.fleets.Select(FleetProto.kMechaFleetSpaceIds[i]);
				if (fleetProto != null)
				{
					Sprite iconSprite = fleetProto.iconSprite;
					// The icon goes to the second Image found in the button's hierarchy and is
					// hidden when the proto has no sprite.
					Image image = uibutton.GetComponentsInChildren<Image>()[1];
					image.sprite = iconSprite;
					image.enabled = (iconSprite != null);
				}
			}
			// Aligns the popup vertically with the chosen space entry, whose list position is the
			// combined index minus the ground count.
			this.fleetConfigGroupRectTrans.anchoredPosition = new Vector2(this.fleetConfigGroupRectTrans.anchoredPosition.x, this.sFleetEntries[this.fleetConfigIndex - num].rectTrans.anchoredPosition.y);
		}
		else
		{
			// Ground fleets get one button per ItemProto.kFighterGroundIds entry, in a single row
			// 43 pixels apart, each with that fighter id as its tip item.
			int num3 = ItemProto.kFighterGroundIds.Length;
			for (int j = 0; j < num3; j++)
			{
				UIButton uibutton2 = UnityEngine.Object.Instantiate<UIButton>(this.groundFleetTypeButton, this.groundFleetTypeButton.transform.parent);
				uibutton2.data = j;
				uibutton2.tips.itemId = ItemProto.kFighterGroundIds[j];
				RectTransform rectTransform2 = uibutton2.transform as RectTransform;
				rectTransform2.anchoredPosition = new Vector2(rectTransform2.anchoredPosition.x + (float)(j * 43), rectTransform2.anchoredPosition.y);
				uibutton2.gameObject.SetActive(true);
				uibutton2.onClick += this.OnFleetTypeButtonClick;
				this.fleetTypeButtons[j] = uibutton2;
				ItemProto itemProto = LDB.items.Select(ItemProto.kFighterGroundIds[j]);
				if (itemProto != null)
				{
					Sprite iconSprite2 = itemProto.iconSprite;
					Image image2 = uibutton2.GetComponentsInChildren<Image>()[1];
					image2.sprite = iconSprite2;
					image2.enabled = (iconSprite2 != null);
				}
			}
			this.fleetConfigGroupRectTrans.anchoredPosition = new Vector2(this.fleetConfigGroupRectTrans.anchoredPosition.x, this.gFleetEntries[this.fleetConfigIndex].rectTrans.anchoredPosition.y);
		}
		// Resetting fleetConfigFrame arms the one-refresh grace before outside clicks can close
		// the popup. Moving it to the last sibling draws it above the fleet entries.
		this.fleetConfigFrame = 0;
		this.fleetConfigGroupRectTrans.gameObject.SetActive(true);
		this.fleetConfigGroupRectTrans.transform.SetAsLastSibling();
	}

	/// <summary>
	/// Unsubscribes and destroys each type button created so far, skipping null slots, then hides
	/// the popup and resets its frame counter.
	/// </summary>
	private void CloseConfigPanel()
	{
		for (int i = 0; i < this.fleetTypeButtons.Length; i++)
		{
			UIButton uibutton = this.fleetTypeButtons[i];
			if (uibutton != null)
			{
				uibutton.onClick -= this.OnFleetTypeButtonClick;
				UnityEngine.Object.Destroy(uibutton.gameObject);
				uibutton = null;
			}
		}
		this.fleetConfigGroupRectTrans.gameObject.SetActive(false);
		this.fleetConfigFrame = 0;
	}

	/// <summary>
	/// Shows the ammo tooltip once the pointer has rested 0.3 s on an ammo slot or on the
	/// current-ammo icon. The delay restarts when the hovered slot changes, when the slot or
	/// current ammo is empty, while a grid split dialog is open, or while the player holds an item.
	/// </summary>
	private void UpdateAmmoTip()
	{
		int mouseOnGridIndex = this.ammoGrid.mouseOnGridIndex;
		bool flag = false;
		if (mouseOnGridIndex >= 0 || this.hoverCurrentAmmoIcon)
		{
			this.ammoTipDelayTime += Time.deltaTime;
			if (this.ammoTipDelayTime > 0.3f)
			{
				flag = true;
				// A new slot index is stored and the tip suppressed for this frame. The timer also
				// restarts, so the new slot needs its own 0.3 s.
				if (mouseOnGridIndex != this.hoverAmmoIndex)
				{
					flag = false;
					this.hoverAmmoIndex = mouseOnGridIndex;
				}
				else if (this.hoverAmmoIndex >= 0 && this.mecha.ammoStorage.grids[this.hoverAmmoIndex].itemId <= 0)
				{
					flag = false;
				}
				else if (this.hoverCurrentAmmoIcon && this.mecha.ammoItemId <= 0)
				{
					flag = false;
				}
				else if (UIGridSplit.opened)
				{
					flag = false;
				}
				else if (this.mecha.player.inhandItemId > 0)
				{
					flag = false;
				}
				if (!flag)
				{
					this.ammoTipDelayTime = 0f;
				}
			}
		}
		else
		{
			this.ammoTipDelayTime = 0f;
		}
		if (flag)
		{
			// Slot tip: the item tip is placed 50 pixels per slot along and below the grid by 52
			// plus the stats panel height. It is created on first use and re-set only when shown
			// afresh or when the item has changed.
			if (this.hoverAmmoIndex >= 0)
			{
				Vector2 zero = new Vector2((float)(50 * this.hoverAmmoIndex), -52f - this.ammoTipPanel.sizeDelta.y);
				ref StorageComponent.GRID ptr = ref this.mecha.ammoStorage.grids[this.hoverAmmoIndex];
				if (this.ammoItemTip == null)
				{
					this.ammoItemTip = UIItemTip.Create((int)ptr.itemId, 7, zero, this.ammoGrid.transform, (int)ptr.count, (int)ptr.inc, UIButton.ItemTipType.Item, false, false, false, false);
				}
				if (!this.ammoItemTip.gameObject.activeSelf)
				{
					this.ammoItemTip.gameObject.SetActive(true);
					this.ammoItemTip.SetTip((int)ptr.itemId, 7, zero, this.ammoGrid.transform, (int)ptr.count, (int)ptr.inc, UIButton.ItemTipType.Item, false, false, false, false);
				}
				else if (this.ammoItemTip.showingItemId != (int)ptr.itemId)
				{
					this.ammoItemTip.SetTip((int)ptr.itemId, 7, zero, this.ammoGrid.transform, (int)ptr.count, (int)ptr.inc, UIButton.ItemTipType.Item, false, false, false, false);
				}
				if (!this.ammoTipPanel.gameObject.activeSelf)
				{
					this.ammoTipPanel.gameObject.SetActive(true);
					this.ammoTipPanel.SetAsLastSibling();
				}
				// The stats panel takes the width returned by AmmoTipValueToUI and follows the
				// item tip's position adjustment.
				int num = this.AmmoTipValueToUI((int)ptr.itemId, this.hoverAmmoIndex);
				this.ammoTipPanel.sizeDelta = new Vector2((float)num, this.ammoTipPanel.sizeDelta.y);
				this.ammoTipPanel.anchoredPosition = new Vector2((float)(50 * this.hoverAmmoIndex), -52f) + this.ammoItemTip.posAdjustOffset;
				return;
			}
			if (this.hoverCurrentAmmoIcon)
			{
				// The current-ammo tip shows the ammo in use, with count 1 when bullets remain and
				// 0 otherwise, placed under the current-ammo icon. AmmoTipValueToUI gets -1 to
				// mark this case.
				Vector2 zero2 = new Vector2(0f, -52f - this.ammoTipPanel.sizeDelta.y);
				int num2 = (int)this.mecha.ammoItemId;
				int num3 = ((this.mecha.ammoBulletCount > 0) ? 1 : 0);
				if (this.ammoItemTip == null)
				{
					this.ammoItemTip = UIItemTip.Create(num2, 7, zero2, this.currentAmmoTrans.transform, num3, (int)this.mecha.ammoInc, UIButton.ItemTipType.Item, false, false, false, false);
				}
				if (!this.ammoItemTip.gameObject.activeSelf)
				{
					this.ammoItemTip.gameObject.SetActive(true);
					this.ammoItemTip.SetTip(num2, 7, zero2, this.currentAmmoTrans.transform, num3, (int)this.mecha.ammoInc, UIButton.ItemTipType.Item, false, false, false, false);
				}
				else if (this.ammoItemTip.showingItemId != num2)
				{
					this.ammoItemTip.SetTip(num2, 7, zero2, this.currentAmmoTrans.transform, num3, (int)this.mecha.ammoInc, UIButton.ItemTipType.Item, false, false, false, false);
				}
				if (!this.ammoTipPanel.gameObject.activeSelf)
				{
					this.ammoTipPanel.gameObject.SetActive(true);
					this.ammoTipPanel.SetAsLastSibling();
				}
				int num4 = this.AmmoTipValueToUI(num2, -1);
				this.ammoTipPanel.sizeDelta = new Vector2((float)num4, this.ammoTipPanel.sizeDelta.y);
				this.ammoTipPanel.anchoredPosition = new Vector2(-58f, -52f) + this.ammoItemTip.posAdjustOffset;
				return;
			}
		}
		else
		{
			// Hides both tip parts. Clearing showingItemId makes the next show call SetTip again.
			if (this.ammoItemTip != null)
			{
				this.ammoItemTip.showingItemId = 0;
				this.ammoItemTip.gameObject.SetActive(false);
			}
			if (this.ammoTipPanel.gameObject.activeSelf)
			{
				this.ammoTipPanel.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Fills the ammo stats panel for an item and returns the panel width. Damage is the item's
	/// Ability times the mecha's per-type scale, and the history bonus is shown separately as
	/// scaled × history scale − scaled; cannon uses the average of the kinetic and blast scales.
	/// Range, fire timing and energy cost also come per ammo type. An AmmoType matching none of the
	/// four returns 0.
	/// </summary>
	private int AmmoTipValueToUI(int itemId, int ammoGridIndex)
	{
		float num = 0f;
		float num2 = 0f;
		int num3 = 0;
		int num4 = 0;
		int num5 = 0;
		float num6 = 0f;
		int num7 = 1;
		float num8 = 0f;
		ItemProto itemProto = LDB.items.Select(itemId);
		if (itemProto != null)
		{
			num = (float)itemProto.Ability;
			EAmmoType ammoType = itemProto.AmmoType;
			if (ammoType != EAmmoType.Bullet)
			{
				if (ammoType != EAmmoType.Cannon)
				{
					if (ammoType != EAmmoType.Plasma)
					{
						if (ammoType == EAmmoType.Missile)
						{
							num *= this.mecha.missileDamageScale;
							num2 = num * this.history.blastDamageScale - num;
							num3 = this.mecha.missileROF;
							num4 = this.mecha.missileMuzzleInterval;
							num5 = this.mecha.missileRoundInterval;
							num6 = ((GameMain.localPlanet != null) ? this.mecha.missileLocalAttackRange : this.mecha.missileSpaceAttackRange);
							num7 = this.mecha.missileMuzzleCount;
						}
					}
					else
					{
						num *= this.mecha.plasmaDamageScale;
						num2 = num * this.history.energyDamageScale - num;
						num3 = this.mecha.plasmaROF;
						num4 = this.mecha.plasmaMuzzleInterval;
						num5 = this.mecha.plasmaRoundInterval;
						num6 = this.mecha.plasmaSpaceAttackRange;
						num7 = this.mecha.plasmaMuzzleCount;
					}
				}
				else
				{
					num *= this.mecha.cannonDamageScale;
					num2 = num * (this.history.kineticDamageScale * 0.5f + this.history.blastDamageScale * 0.5f) - num;
					num3 = this.mecha.cannonROF;
					num4 = this.mecha.cannonMuzzleInterval;
					num5 = this.mecha.cannonRoundInterval;
					num6 = this.mecha.cannonLocalAttackRange;
					num7 = this.mecha.cannonMuzzleCount;
				}
			}
			else
			{
				num *= this.mecha.bulletDamageScale;
				num2 = num * this.history.kineticDamageScale - num;
				num3 = this.mecha.bulletROF;
				num4 = this.mecha.bulletMuzzleInterval;
				num5 = this.mecha.bulletRoundInterval;
				num6 = this.mecha.bulletLocalAttackRange;
				num7 = this.mecha.bulletMuzzleCount;
			}
			switch (itemProto.AmmoType)
			{
			case EAmmoType.Bullet:
				num8 = (float)Configs.freeMode.mechaBulletEnergyCost;
				break;
			case EAmmoType.Cannon:
				num8 = (float)Configs.freeMode.mechaCannonEnergyCost;
				break;
			case EAmmoType.Plasma:
				num8 = (float)Configs.freeMode.mechaPlasmaEnergyCost;
				break;
			case EAmmoType.Missile:
				num8 = (float)Configs.freeMode.mechaMissileEnergyCost;
				break;
			default:
				return 0;
			}
		}
		// Damage values are divided by 100 for display. Example: Ability 2000 with scale 1.5 gives
		// 30.0 hp.
		num /= 100f;
		num2 /= 100f;
		// ammoGridIndex -1 means the current-ammo icon, which counts as active whenever any slot
		// is selected. Otherwise slot i is active when ammoSelectSlot equals i + 1, since slot
		// numbers are 1-based and 0 means none.
		if (((ammoGridIndex == -1) ? (this.mecha.ammoSelectSlot != 0) : (this.mecha.ammoSelectSlot - 1 == ammoGridIndex)))
		{
			this.ammoTipTitleText.text = "机甲炮台-实弹".Translate() + " (" + "激活中".Translate() + ")";
			this.ammoTipTitleText.color = this.orangeTextColor;
		}
		else
		{
			this.ammoTipTitleText.text = "机甲炮台-实弹".Translate() + " (" + "未激活".Translate() + ")";
			this.ammoTipTitleText.color = this.grayTextColor;
		}
		this.ammoDamageValue.text = ((num2 == 0f) ? (num.ToString("0.0") + " hp") : (num.ToString("0.0") + "<color=#61D8FFB8> + " + num2.ToString("0.0#") + "</color> hp"));
		// Shots per second. With several muzzles: ROF × 60 × muzzles, divided by one round
		// interval plus the gaps between muzzles. With one muzzle: ROF × 60 over the round
		// interval. Example: ROF 1, 2 muzzles, round interval 30 and muzzle gap 5 give 120 / 35 ≈
		// 3.43.
		this.ammoRateValue.text = ((num7 > 1) ? ((float)num3 * 60f * (float)num7 / (float)(num5 + num4 * (num7 - 1))).ToString("0.##") + "发每秒".Translate() : ((float)num3 * 60f / (float)num5).ToString("0.##") + "发每秒".Translate());
		this.ammoRangeValue.text = num6.ToString("0") + "空格米".Translate();
		StringBuilderUtility.WriteKMG(this.ammoTip_str, 8, (long)num8, true);
		this.ammoEnergyCostValue.text = this.ammoTip_str.ToString();
		// Width is the wider of the damage text plus 90 and the title plus 24, never below 200.
		float num9 = Mathf.Max(this.ammoDamageValue.preferredWidth + 90f, this.ammoTipTitleText.preferredWidth + 24f);
		if (num9 < 200f)
		{
			num9 = 200f;
		}
		return (int)num9;
	}

	/// <summary>
	/// Clears all ammo hover state and hides the tip; used on close and when the application loses
	/// focus.
	/// </summary>
	public void ResetAmmoTip()
	{
		this.ammoTipDelayTime = 0f;
		this.hoverAmmoIndex = -1;
		this.hoverCurrentAmmoIcon = false;
		if (this.ammoItemTip != null)
		{
			this.ammoItemTip.showingItemId = 0;
			this.ammoItemTip.gameObject.SetActive(false);
		}
		if (this.ammoTipPanel.gameObject.activeSelf)
		{
			this.ammoTipPanel.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Uses the same 0.3 s hover delay as the ammo tip and is suppressed while a grid split is open
	/// or an item is held. The title shows one of three states: inactive, active, or recharging.
	/// </summary>
	private void UpdateLaserTip()
	{
		bool flag = false;
		if (this.hoverLaserIcon)
		{
			this.laserTipDelayTime += Time.deltaTime;
			if (this.laserTipDelayTime > 0.3f)
			{
				flag = true;
				if (UIGridSplit.opened)
				{
					flag = false;
				}
				else if (this.mecha.player.inhandItemId > 0)
				{
					flag = false;
				}
				if (!flag)
				{
					this.laserTipDelayTime = 0f;
				}
			}
		}
		else
		{
			this.laserTipDelayTime = 0f;
		}
		if (flag)
		{
			if (!this.laserTipPanel.gameObject.activeSelf)
			{
				this.laserTipPanel.gameObject.SetActive(true);
				this.laserTipPanel.SetAsLastSibling();
			}
			if (!this.mecha.laserActive)
			{
				this.laserTipTitleText.text = "机甲炮台-激光".Translate() + " (" + "未激活".Translate() + ")";
				this.laserTipTitleText.color = this.grayTextColor;
			}
			else if (!this.mecha.laserRecharging)
			{
				this.laserTipTitleText.text = "机甲炮台-激光".Translate() + " (" + "激活中".Translate() + ")";
				this.laserTipTitleText.color = this.blue1TextColor;
			}
			else
			{
				this.laserTipTitleText.text = "机甲炮台-激光".Translate() + " (" + "充能中".Translate() + ")";
				this.laserTipTitleText.color = this.blue2TextColor;
			}
			// Damage and range use the local values on a planet and the space values otherwise.
			// The bonus is damage × energyDamageScale − damage.
			bool flag2 = GameMain.localPlanet != null;
			int num = (flag2 ? this.mecha.laserLocalDamage : this.mecha.laserSpaceDamage);
			float num2 = (float)num * this.history.energyDamageScale - (float)num;
			float num3 = (flag2 ? this.mecha.laserLocalAttackRange : this.mecha.laserSpaceAttackRange);
			float num4 = (float)(flag2 ? Configs.freeMode.mechaLocalLaserEnergyCost : Configs.freeMode.mechaSpaceLaserEnergyCost);
			// The recharge estimate scales with core fill as 0.5 × fill + 0.7, capped at 1, so a
			// half-full core gives 0.95. The per-tick rate (weapon power / 60 × factor × 1.8,
			// truncated) is then multiplied by 60 for a per-second figure.
			double num5 = this.mecha.coreEnergy / this.mecha.coreEnergyCap * 0.5 + 0.7;
			if (num5 > 1.0)
			{
				num5 = 1.0;
			}
			long num6 = (long)(this.mecha.reactorPowerForWeaponEnhanced * 0.016666666666666666 * num5 * 1.8 + 0.01);
			num6 *= 60L;
			// Integer division by 100, so the fraction is dropped before the one-decimal format.
			num /= 100;
			num2 /= 100f;
			this.laserDamageValue.text = ((num2 == 0f) ? (num.ToString("0.0") + " hp") : (num.ToString("0.0") + "<color=#61D8FFB8> + " + num2.ToString("0.0#") + "</color> hp"));
			this.laserRangeValue.text = num3.ToString("0") + "空格米".Translate();
			StringBuilderUtility.WriteKMG(this.laserTip1_str, 8, (long)num4, true);
			StringBuilderUtility.WriteKMG(this.laserTip2_str, 8, num6, true);
			StringBuilderUtility.WriteKMG(this.laserTip3_str, 8, (long)this.mecha.laserEnergy, true);
			StringBuilderUtility.WriteKMG(this.laserTip4_str, 8, (long)this.mecha.laserEnergyCapacity, true);
			this.laserEnergyCostValue.text = this.laserTip1_str.ToString();
			this.laserEnergyRechargeValue.text = this.laserTip2_str.ToString();
			// TrimStart with no characters strips leading whitespace from the padded capacity text
			// before it is joined after the current value.
			this.laserEnergyValue.text = "<color=#61D8FFB8>" + this.laserTip3_str.ToString() + " / " + this.laserTip4_str.ToString().TrimStart(Array.Empty<char>()) + "</color>";
			// Panel width is the widest of the damage, energy and title texts plus padding, and at
			// least 200.
			float num7 = Mathf.Max(new float[]
			{
				this.laserDamageValue.preferredWidth + 90f,
				this.laserEnergyValue.preferredWidth + 90f,
				this.laserTipTitleText.preferredWidth + 24f
			});
			if (num7 < 200f)
			{
				num7 = 200f;
			}
			this.laserTipPanel.sizeDelta = new Vector2((float)((int)num7), this.laserTipPanel.sizeDelta.y);
			return;
		}
		this.laserTipPanel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Clears laser hover state and hides its tip.
	/// </summary>
	public void ResetLaserTip()
	{
		this.laserTipDelayTime = 0f;
		this.hoverLaserIcon = false;
		if (this.laserTipPanel.gameObject.activeSelf)
		{
			this.laserTipPanel.gameObject.SetActive(false);
		}
	}

	private void UpdateFuelTip()
	{
		// Points the reactor tip button at the burning item: one unit with its inc.
		this.reactorItemTipButton.tips.itemId = (int)this.mecha.reactorItemId;
		this.reactorItemTipButton.tips.itemCount = 1;
		this.reactorItemTipButton.tips.itemInc = (int)this.mecha.reactorItemInc;
	}

	public void OnAutoReplenishButtonClick(int obj)
	{
		// The int argument picks the flag: 0 fuel, 1 ammo, 2 hangar, 3 the fleet module of the
		// current tab. Any other value does nothing.
		switch (obj)
		{
		case 0:
			this.mecha.autoReplenishFuel = !this.mecha.autoReplenishFuel;
			return;
		case 1:
			this.mecha.autoReplenishAmmo = !this.mecha.autoReplenishAmmo;
			return;
		case 2:
			this.mecha.autoReplenishHangar = !this.mecha.autoReplenishHangar;
			return;
		case 3:
			if (this.fleetTabIndex == 0)
			{
				this.mecha.groundCombatModule.autoReplenishFleet = !this.mecha.groundCombatModule.autoReplenishFleet;
				return;
			}
			this.mecha.spaceCombatModule.autoReplenishFleet = !this.mecha.spaceCombatModule.autoReplenishFleet;
			return;
		default:
			return;
		}
	}

	public void OnReplaceFuelButtonClick(int obj)
	{
		// Repeats the replace-fuel visibility test from RefreshWindowComplete before acting.
		int size = this.mecha.reactorStorage.size;
		int num = 0;
		int num2 = 0;
		for (int i = size - 1; i >= 0; i--)
		{
			if (this.mecha.reactorStorage.grids[i].count > 0)
			{
				num = this.mecha.reactorStorage.grids[i].itemId;
				num2 = this.mecha.reactorStorage.grids[i].inc / this.mecha.reactorStorage.grids[i].count;
				break;
			}
		}
		if (this.mecha.reactorItemId != 0 && num != 0 && (num != (int)this.mecha.reactorItemId || num2 != (int)this.mecha.reactorItemInc))
		{
			// When the burning item is 2207, one item 2206 with the same inc is added to the
			// package and an item-up notice is shown.
			if (this.mecha.reactorItemId == 2207)
			{
				this.mecha.player.TryAddItemToPackage(2206, 1, this.mecha.reactorItemInc, true, 0, false);
				UIItemup.Up(2206, 1);
			}
			// Empties the reactor by zeroing its item, energy and inc together.
			this.mecha.reactorItemId = 0;
			this.mecha.reactorEnergy = 0.0;
			this.mecha.reactorItemInc = 0;
		}
	}

	public void OnAmmoActiveButton1Click(int obj)
	{
		// Toggles slot 1: clicking the active slot clears the selection to 0 (none). The next two
		// handlers do the same for slots 2 and 3.
		this.mecha.ammoSelectSlot = ((this.mecha.ammoSelectSlot == 1) ? 0 : 1);
	}

	public void OnAmmoActiveButton2Click(int obj)
	{
		this.mecha.ammoSelectSlot = ((this.mecha.ammoSelectSlot == 2) ? 0 : 2);
	}

	public void OnAmmoActiveButton3Click(int obj)
	{
		this.mecha.ammoSelectSlot = ((this.mecha.ammoSelectSlot == 3) ? 0 : 3);
	}

	public void OnLaserActiveButtonClick(int obj)
	{
		// Flips the laser; the refresh reads laserActive back into the gauge and highlight.
		this.mecha.laserActive = !this.mecha.laserActive;
	}

	public void OnGroundFleetButtonClick(int obj)
	{
		// Switching tab returns to page 0; clicking the current tab keeps the page.
		if (this.fleetTabIndex != 0)
		{
			this.fleetTabIndex = 0;
			this.fleetPageIndex = 0;
		}
	}

	public void OnSpaceFleetButtonClick(int obj)
	{
		if (this.fleetTabIndex != 1)
		{
			this.fleetTabIndex = 1;
			this.fleetPageIndex = 0;
		}
	}

	public void OnPageButtonClick(int obj)
	{
		// The page becomes the click's int argument; _OnInit numbered the page buttons 0 and 1.
		this.fleetPageIndex = obj;
	}

	public void OnFleetTypeButtonClick(int obj)
	{
		// Applies the chosen type to the fleet under the popup. obj indexes the same id array
		// OpenConfigPanel used for that tab, and for space the combined index is reduced by the
		// ground count to the module's own index.
		if (this.fleetTabIndex == 0)
		{
			this.mecha.groundCombatModule.ChangeFleetConfig(this.fleetConfigIndex, ItemProto.kFighterGroundIds[obj], this.mecha.fighterStorage, this.mecha.player);
		}
		else if (this.fleetTabIndex == 1)
		{
			this.mecha.spaceCombatModule.ChangeFleetConfig(this.fleetConfigIndex - this.mecha.groundCombatModule.moduleFleets.Length, FleetProto.kMechaFleetSpaceIds[obj], this.mecha.fighterStorage, this.mecha.player);
		}
		// Closes the popup through the setter, which destroys the type buttons.
		this.fleetConfigIndex = -1;
	}

	public void OnCollapseFleetButtonClick(int obj)
	{
		// Only flips the highlight; RefreshWindowComplete reads it as the collapse state on the
		// next update.
		this.collapseFleetButton.highlighted = !this.collapseFleetButton.highlighted;
	}

	public void OnShieldRechargeButtonClick(int obj)
	{
		// Ignored until the shield is unlocked.
		if (this.mecha.energyShieldUnlocked)
		{
			this.mecha.energyShieldRechargeEnabled = !this.mecha.energyShieldRechargeEnabled;
		}
	}

	public void OnShieldRechargeSpeedButtonLeftClick(int obj)
	{
		if (this.mecha.energyShieldUnlocked)
		{
			// Steps the speed up 1 → 2 → 3 and wraps to 1. Rounding keeps the float on whole
			// numbers, so the 3.5 wrap test and the 1.5/2.5 refresh thresholds hold.
			this.mecha.energyShieldRechargeSpeed = Mathf.Round(this.mecha.energyShieldRechargeSpeed + 1f);
			if (this.mecha.energyShieldRechargeSpeed > 3.5f)
			{
				this.mecha.energyShieldRechargeSpeed = 1f;
			}
			this.RefreshEnergyShieldRechargeSpeedButton();
		}
	}

	public void OnShieldRechargeSpeedButtonRightClick(int obj)
	{
		if (this.mecha.energyShieldUnlocked)
		{
			// Steps down 3 → 2 → 1 and wraps to 3.
			this.mecha.energyShieldRechargeSpeed = Mathf.Round(this.mecha.energyShieldRechargeSpeed - 1f);
			if (this.mecha.energyShieldRechargeSpeed < 0.5f)
			{
				this.mecha.energyShieldRechargeSpeed = 3f;
			}
			this.RefreshEnergyShieldRechargeSpeedButton();
		}
	}

	/// <summary>
	/// Maps speed to one of three sprites and tip texts, split at 1.5 and 2.5; level 3 uses a
	/// 16-pixel-wide icon.
	/// </summary>
	private void RefreshEnergyShieldRechargeSpeedButton()
	{
		if (this.mecha.energyShieldRechargeSpeed < 1.5f)
		{
			this.shieldRechargeSpeedButtonImage.sprite = this.speed1;
			this.shieldRechargeSpeedButtonRect.sizeDelta = new Vector2(15f, 15f);
			this.shieldRechargeSpeedButton.tips.tipTitle = "能量盾充能速度1标题".Translate();
			this.shieldRechargeSpeedButton.tips.tipText = "能量盾充能速度1描述".Translate();
			this.shieldRechargeSpeedButton.UpdateTip();
			return;
		}
		if (this.mecha.energyShieldRechargeSpeed < 2.5f)
		{
			this.shieldRechargeSpeedButtonImage.sprite = this.speed2;
			this.shieldRechargeSpeedButtonRect.sizeDelta = new Vector2(15f, 15f);
			this.shieldRechargeSpeedButton.tips.tipTitle = "能量盾充能速度2标题".Translate();
			this.shieldRechargeSpeedButton.tips.tipText = "能量盾充能速度2描述".Translate();
			this.shieldRechargeSpeedButton.UpdateTip();
			return;
		}
		this.shieldRechargeSpeedButtonImage.sprite = this.speed3;
		this.shieldRechargeSpeedButtonRect.sizeDelta = new Vector2(16f, 15f);
		this.shieldRechargeSpeedButton.tips.tipTitle = "能量盾充能速度3标题".Translate();
		this.shieldRechargeSpeedButton.tips.tipText = "能量盾充能速度3描述".Translate();
		this.shieldRechargeSpeedButton.UpdateTip();
	}

	public void OnDroneEnableButtonClick(int obj)
	{
		// Flips drone use; the priority button shows only while drones are enabled.
		this.mecha.constructionModule.droneEnabled = !this.mecha.constructionModule.droneEnabled;
	}

	public void OnDronePriorityButtonClick(int obj)
	{
		// Needs a local planet with a loaded factory. It cycles the construct ratio: below 0.25
		// goes to 0.5, below 0.75 goes to 1, and otherwise back to 0.
		if (GameMain.localPlanet == null || !GameMain.localPlanet.factoryLoaded)
		{
			return;
		}
		PlanetFactory factory = GameMain.localPlanet.factory;
		if (this.mecha.constructionModule.dronePriorConstructRatio < 0.25f)
		{
			this.mecha.constructionModule.ChangeDronesPriority(factory, 0.5f);
			return;
		}
		if (this.mecha.constructionModule.dronePriorConstructRatio < 0.75f)
		{
			this.mecha.constructionModule.ChangeDronesPriority(factory, 1f);
			return;
		}
		this.mecha.constructionModule.ChangeDronesPriority(factory, 0f);
	}

	/// <summary>
	/// Uses the same thresholds to pick the icon and tip: below 0.25 the repair icon, below 0.75
	/// the balance icon, else the construct icon.
	/// </summary>
	private void RefreshDronePriorityButton()
	{
		if (this.mecha.constructionModule.dronePriorConstructRatio < 0.25f)
		{
			this.dronePriorityButtonImage.sprite = this.priorRepair;
			this.dronePriorityButton.tips.tipTitle = "建设机优先修理标题".Translate();
			this.dronePriorityButton.tips.tipText = "建设机优先修理描述".Translate();
			this.dronePriorityButton.UpdateTip();
			return;
		}
		if (this.mecha.constructionModule.dronePriorConstructRatio < 0.75f)
		{
			this.dronePriorityButtonImage.sprite = this.priorBalance;
			this.dronePriorityButton.tips.tipTitle = "建设机均衡模式标题".Translate();
			this.dronePriorityButton.tips.tipText = "建设机均衡模式描述".Translate();
			this.dronePriorityButton.UpdateTip();
			return;
		}
		this.dronePriorityButtonImage.sprite = this.priorConstruct;
		this.dronePriorityButton.tips.tipTitle = "建设机优先建造标题".Translate();
		this.dronePriorityButton.tips.tipText = "建设机优先建造描述".Translate();
		this.dronePriorityButton.UpdateTip();
	}

	public void OnAutoReconstructButtonClick(int obj)
	{
		// Toggles only once history has a positive reconstruct speed, and zeroes
		// autoReconstructAcc on every toggle.
		if (this.history.autoReconstructSpeed > 0)
		{
			this.mecha.constructionModule.autoReconstruct = !this.mecha.constructionModule.autoReconstruct;
			this.mecha.constructionModule.autoReconstructAcc = 0f;
		}
	}

	public void OnArmorCustomizeClick(int obj)
	{
		// Pauses the game into the mecha editor.
		DSPGame.PauseGameToMechaEditor();
	}

	public void OnInfo1MouseEnter()
	{
		// The enter and exit handlers for the five info areas each set their own flag and restart
		// the shared hover timer.
		this.mouseHoverInfo_1 = true;
		this.mouseHoverInfoTime = 0f;
	}

	public void OnInfo1MouseExit()
	{
		this.mouseHoverInfo_1 = false;
		this.mouseHoverInfoTime = 0f;
	}

	public void OnInfo2MouseEnter()
	{
		this.mouseHoverInfo_2 = true;
		this.mouseHoverInfoTime = 0f;
	}

	public void OnInfo2MouseExit()
	{
		this.mouseHoverInfo_2 = false;
		this.mouseHoverInfoTime = 0f;
	}

	public void OnInfo3MouseEnter()
	{
		this.mouseHoverInfo_3 = true;
		this.mouseHoverInfoTime = 0f;
	}

	public void OnInfo3MouseExit()
	{
		this.mouseHoverInfo_3 = false;
		this.mouseHoverInfoTime = 0f;
	}

	public void OnInfo4MouseEnter()
	{
		this.mouseHoverInfo_4 = true;
		this.mouseHoverInfoTime = 0f;
	}

	public void OnInfo4MouseExit()
	{
		this.mouseHoverInfo_4 = false;
		this.mouseHoverInfoTime = 0f;
	}

	public void OnInfo5MouseEnter()
	{
		this.mouseHoverInfo_5 = true;
		this.mouseHoverInfoTime = 0f;
	}

	public void OnInfo5MouseExit()
	{
		this.mouseHoverInfo_5 = false;
		this.mouseHoverInfoTime = 0f;
	}

	public void MouseExitAllInfo()
	{
		// Clears every info hover flag and the timer.
		this.mouseHoverInfo_1 = false;
		this.mouseHoverInfo_2 = false;
		this.mouseHoverInfo_3 = false;
		this.mouseHoverInfo_4 = false;
		this.mouseHoverInfo_5 = false;
		this.mouseHoverInfoTime = 0f;
	}

	public void OnCurrentAmmoIconMouseEnter()
	{
		// These four handlers set flags that UpdateAmmoTip and UpdateLaserTip read on each
		// refresh.
		this.hoverCurrentAmmoIcon = true;
	}

	public void OnCurrentAmmoIconMouseExit()
	{
		this.hoverCurrentAmmoIcon = false;
	}

	public void OnLaserIconMouseEnter()
	{
		this.hoverLaserIcon = true;
	}

	public void OnLaserIconMouseExit()
	{
		this.hoverLaserIcon = false;
	}

	/// <summary>
	/// Unity calls this when application focus changes. On losing focus it clears all hover state,
	/// the config popup and both tips, so none of them stays up after the pointer leaves the
	/// application.
	/// </summary>
	private void OnApplicationFocus(bool focus)
	{
		if (!focus)
		{
			this.MouseExitAllInfo();
			this.fleetConfigIndex = -1;
			this.ResetAmmoTip();
			this.ResetLaserTip();
		}
	}

	/// <summary>
	/// Window root; its height is set on each refresh from the fleet count.
	/// </summary>
	[SerializeField]
	public RectTransform rectTrans;

	/// <summary>
	/// Fleet section; its height follows the same steps as the window.
	/// </summary>
	[SerializeField]
	public RectTransform fleetGroupRectTrans;

	/// <summary>
	/// Config popup; outside-click dismissal and fleetConfigFrame both depend on its active state.
	/// </summary>
	[SerializeField]
	public RectTransform fleetConfigGroupRectTrans;

	[SerializeField]
	public Image reactorIconSprite;

	[SerializeField]
	public Image reactorProgress;

	[SerializeField]
	public UIButton reactorItemTipButton;

	/// <summary>
	/// Three images, lit according to the reactor item's inc arrow count.
	/// </summary>
	[SerializeField]
	public Image[] reactorIncImages;

	[SerializeField]
	public Image ammoIconSprite;

	[SerializeField]
	public Image ammoProgress;

	/// <summary>
	/// Three images, lit according to the ammo's inc arrow count.
	/// </summary>
	[SerializeField]
	public Image[] ammoIncImages;

	[SerializeField]
	public Image bombSprite;

	[SerializeField]
	public Image laserSprite;

	[SerializeField]
	public Image laserProgress;

	[SerializeField]
	public GameObject fighterGroup;

	[SerializeField]
	public GameObject fleetGroup;

	[SerializeField]
	public GameObject fighterGroupPlaceholder;

	[SerializeField]
	public GameObject fleetGroupPlaceholder;

	[SerializeField]
	public GameObject fleetSwitchGroup;

	[SerializeField]
	public GameObject fleetPageGroup;

	/// <summary>
	/// Templates cloned per fleet in _OnOpen and RefreshWindowComplete; the templates themselves
	/// are never added to the lists.
	/// </summary>
	[SerializeField]
	public UIMechaFleetEntry groundFleetEntry;

	[SerializeField]
	public UIMechaFleetEntry SpaceFleetEntry;

	[SerializeField]
	public Image collapseUp1Image;

	[SerializeField]
	public Image collapseUp2Image;

	[SerializeField]
	public Image collapseDown1Image;

	[SerializeField]
	public Image collapseDown2Image;

	[SerializeField]
	public RectTransform currentAmmoTrans;

	[SerializeField]
	public RectTransform currentFuelTrans;

	[SerializeField]
	public RectTransform ammoTipPanel;

	[SerializeField]
	public Text ammoDamageValue;

	[SerializeField]
	public Text ammoRateValue;

	[SerializeField]
	public Text ammoRangeValue;

	[SerializeField]
	public Text ammoEnergyCostValue;

	[SerializeField]
	public RectTransform laserTipPanel;

	[SerializeField]
	public Text laserDamageValue;

	[SerializeField]
	public Text laserRangeValue;

	[SerializeField]
	public Text laserEnergyCostValue;

	[SerializeField]
	public Text laserEnergyRechargeValue;

	[SerializeField]
	public Text laserEnergyValue;

	[SerializeField]
	public Text ammoTipTitleText;

	[SerializeField]
	public Text laserTipTitleText;

	[SerializeField]
	public Text droneCountText;

	[SerializeField]
	public Text collapseFleetButtonText;

	[SerializeField]
	public UIButton autoReplenishFuelButton;

	[SerializeField]
	public UIButton autoReplenishAmmoButton;

	[SerializeField]
	public UIButton autoReplenishHangarButton;

	[SerializeField]
	public UIButton autoReplenishFleetButton;

	[SerializeField]
	public UIButton replaceFuelButton;

	[SerializeField]
	public UIButton ammoActiveButton1;

	[SerializeField]
	public UIButton ammoActiveButton2;

	[SerializeField]
	public UIButton ammoActiveButton3;

	[SerializeField]
	public UIButton laserActiveButton;

	[SerializeField]
	public UIButton groundFleetButton;

	[SerializeField]
	public UIButton spaceFleetButton;

	/// <summary>
	/// Template cloned into each page-button slot in _OnCreate.
	/// </summary>
	[SerializeField]
	public UIButton fleetPageButton;

	/// <summary>
	/// Templates for the popup's type buttons, cloned each time the popup opens.
	/// </summary>
	[SerializeField]
	public UIButton groundFleetTypeButton;

	[SerializeField]
	public UIButton spaceFleetTypeButton;

	/// <summary>
	/// Its highlighted flag doubles as the fleet collapse state.
	/// </summary>
	[SerializeField]
	public UIButton collapseFleetButton;

	/// <summary>
	/// Shows hp, optionally prefixed by shield amount, colored by hp band; written in UpdateProps.
	/// </summary>
	[Header("耐久")]
	[SerializeField]
	public Text propValue1_1;

	[SerializeField]
	public UIButton armorCustomizeButton;

	/// <summary>
	/// Info-area tips 1 to 5 are shown only while their area is focused.
	/// </summary>
	[SerializeField]
	public UIButton infoTip_1;

	/// <summary>
	/// Set by the info enter/exit handlers; tip 1 shows once mouseHoverInfoTime exceeds 0.23 s
	/// while this is set.
	/// </summary>
	[SerializeField]
	public bool mouseHoverInfo_1;

	[Header("护盾")]
	[SerializeField]
	public GameObject infoGroup2;

	[SerializeField]
	public GameObject infoGroupPlaceHolder2;

	[SerializeField]
	public Text propValue2_1;

	[SerializeField]
	public Text propValue2_2;

	[SerializeField]
	public Text propValue2_3;

	[SerializeField]
	public Text propValue2_4;

	[SerializeField]
	public Text propValue2_5;

	[SerializeField]
	public Text propLabel2_2;

	[SerializeField]
	public Text propLabel2_3;

	[SerializeField]
	public Text propLabel2_4;

	[SerializeField]
	public UIButton shieldRechargeButton;

	[SerializeField]
	public UIButton shieldRechargeSpeedButton;

	[SerializeField]
	public RectTransform shieldRechargeSpeedButtonRect;

	[SerializeField]
	public Image shieldRechargeSpeedButtonImage;

	[SerializeField]
	public UIButton infoTip_2;

	[SerializeField]
	public bool mouseHoverInfo_2;

	[Header("能量")]
	[SerializeField]
	public Text propValue3_1;

	[SerializeField]
	public Text propValue3_2;

	[SerializeField]
	public Text propValue3_3;

	[SerializeField]
	public Text propValue3_4;

	[SerializeField]
	public Text propValue3_5;

	[SerializeField]
	public Text propValue3_6;

	[SerializeField]
	public Text propLabel3_0;

	[SerializeField]
	public Text propLabel3_2;

	[SerializeField]
	public Text propLabel3_3;

	[SerializeField]
	public Text propLabel3_4;

	[SerializeField]
	public UIButton infoTip_3;

	[SerializeField]
	public bool mouseHoverInfo_3;

	[SerializeField]
	public RectTransform energyDetailTrans;

	[SerializeField]
	public Text energyDetailText;

	[Header("移动状态")]
	[SerializeField]
	public Text propValue4_1;

	[SerializeField]
	public Text propLabel4_2;

	[SerializeField]
	public UIButton infoTip_4;

	[SerializeField]
	public bool mouseHoverInfo_4;

	[Header("建设")]
	[SerializeField]
	public Text propValue5_1;

	[SerializeField]
	public Text propValue5_2;

	[SerializeField]
	public Text propValue5_3;

	[SerializeField]
	public Text propValue5_4;

	[SerializeField]
	public Text propLabel5_0;

	[SerializeField]
	public Text propLabel5_02;

	[SerializeField]
	public UIButton droneEnableButton;

	[SerializeField]
	public UIButton dronePriorityButton;

	[SerializeField]
	public Image dronePriorityButtonImage;

	[SerializeField]
	public UIButton autoReconstructButton;

	[SerializeField]
	public UIButton infoTip_5;

	[SerializeField]
	public bool mouseHoverInfo_5;

	/// <summary>
	/// Seconds the pointer has rested in the current info area. All five areas share it, and every
	/// enter and exit resets it.
	/// </summary>
	private float mouseHoverInfoTime;

	/// <summary>
	/// Bound in _OnOpen to the reactor, warp, ammo, bomb and fighter storages respectively. The
	/// ammo grid's hovered slot also drives the ammo tip.
	/// </summary>
	[SerializeField]
	public UIStorageGrid fuelGrid;

	[SerializeField]
	public UIStorageGrid warpGrid;

	[SerializeField]
	public UIStorageGrid ammoGrid;

	[SerializeField]
	public UIStorageGrid bombGrid;

	[SerializeField]
	public UIStorageGrid fighterGrid;

	[SerializeField]
	public Color normalTextColor0;

	[SerializeField]
	public Color redTextColor;

	[SerializeField]
	public Color grayTextColor;

	[SerializeField]
	public Color blue0TextColor;

	[SerializeField]
	public Color blue1TextColor;

	[SerializeField]
	public Color blue2TextColor;

	[SerializeField]
	public Color orangeTextColor;

	[SerializeField]
	public Color ammoProgressNormalColor;

	[SerializeField]
	public Color ammoProgressDisableColor;

	[SerializeField]
	public Color laserIconOnColor;

	[SerializeField]
	public Color laserIconOffColor;

	[SerializeField]
	public Color laserProgressNormalColor;

	[SerializeField]
	public Color laserProgressRechargeColor;

	[SerializeField]
	public Color laserProgressDisableColor;

	/// <summary>
	/// Shield recharge speed icons for levels 1, 2 and 3.
	/// </summary>
	[SerializeField]
	public Sprite speed1;

	[SerializeField]
	public Sprite speed2;

	[SerializeField]
	public Sprite speed3;

	/// <summary>
	/// Drone priority icons, chosen by the construct ratio.
	/// </summary>
	[SerializeField]
	public Sprite priorConstruct;

	[SerializeField]
	public Sprite priorRepair;

	[SerializeField]
	public Sprite priorBalance;

	/// <summary>
	/// Preallocated builders seeded in _OnCreate, filled by WriteKMG with width 8 and read with
	/// ToString.
	/// </summary>
	private StringBuilder prop2_1str;

	private StringBuilder prop2_3str;

	private StringBuilder prop2_4str;

	private StringBuilder prop3_1str;

	private StringBuilder prop3_2str;

	private StringBuilder prop3_3str;

	private StringBuilder prop3_4str;

	private StringBuilder laserTip1_str;

	private StringBuilder laserTip2_str;

	private StringBuilder laserTip3_str;

	private StringBuilder laserTip4_str;

	private StringBuilder ammoTip_str;

	private StringBuilder textBuilderW;

	private StringBuilder textBuilderW2;

	/// <summary>
	/// 0 for ground and 1 for space. It picks which entries show and which module the fleet
	/// replenish button controls.
	/// </summary>
	private int fleetTabIndex;

	/// <summary>
	/// Zero-based page of four fleets within the current tab.
	/// </summary>
	private int fleetPageIndex;

	/// <summary>
	/// Entries for ground and space fleets, with fleet i at index i; rebuilt on each open.
	/// </summary>
	private List<UIMechaFleetEntry> gFleetEntries;

	private List<UIMechaFleetEntry> sFleetEntries;

	/// <summary>
	/// The two page buttons cloned in _OnCreate, carrying data 0 and 1.
	/// </summary>
	private UIButton[] fleetPageButtons;

	/// <summary>
	/// Four slots for the popup's type buttons, filled by OpenConfigPanel and destroyed by
	/// CloseConfigPanel.
	/// </summary>
	private UIButton[] fleetTypeButtons;

	/// <summary>
	/// -1 means no popup; accessed through fleetConfigIndex.
	/// </summary>
	private int _fleetConfigIndex = -1;

	/// <summary>
	/// Refreshes since the popup became visible; outside-click dismissal waits until it is above 0.
	/// </summary>
	public int fleetConfigFrame;

	/// <summary>
	/// Last ammo slot seen under the pointer, set to -1 by ResetAmmoTip; a change restarts the tip
	/// delay.
	/// </summary>
	private int hoverAmmoIndex;

	/// <summary>
	/// Hover seconds counted toward the 0.3 s tip delay; reset whenever the tip is suppressed.
	/// </summary>
	private float ammoTipDelayTime;

	private float laserTipDelayTime;

	private bool hoverLaserIcon;

	private bool hoverCurrentAmmoIcon;

	/// <summary>
	/// Created on the first ammo tip and reused afterwards; hidden with showingItemId cleared.
	/// </summary>
	private UIItemTip ammoItemTip;

	/// <summary>
	/// Cached from GameMain.history on open and cleared on close.
	/// </summary>
	private GameHistoryData history;

	/// <summary>
	/// Counts updates since open. Its parity gates UpdateProps, and multiples of 100 gate a
	/// feature-key check.
	/// </summary>
	private int frame;

	/// <summary>
	/// Refreshes left to keep the shield recharge row visible after the shield fills.
	/// </summary>
	private int _info2_sens_counter;

	/// <summary>
	/// Counts frames while info area 3 is focused; even values rebuild the breakdown.
	/// </summary>
	private int _mecha_energy_detail_frame;
}
