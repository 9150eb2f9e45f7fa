/*
 * Runs the fleet side panel for the player's mecha. It lists up to eight ground and eight space
 * fleet slots, reads hotkeys and mouse input to launch, command, recycle or dispatch fleets, and
 * shows how many fighters are in the hangar and being carried. _OnInit caches the player, mecha
 * and history and clones one entry per slot, and it must run before open or update, because every
 * later method reads those references. Each frame, _OnUpdate calls RefreshCompletely, which
 * handles input and then lays out the panel. The shared fleetTypeIndex decides whether the
 * hotkeys, buttons and entries act on the ground or the space combat module.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIZS_FleetPanel : ManualBehaviour
{
	/// <summary>
	/// Casts the base data; the result is null when data is not a GameData.
	/// </summary>
	public GameData gameData
	{
		get
		{
			return this.data as GameData;
		}
	}

	/// <summary>
	/// The lists are created once here, filled in _OnInit and emptied in _OnFree, so the panel can
	/// be initialized again after a free.
	/// </summary>
	protected override void _OnCreate()
	{
		this.gFleetEntries = new List<UIZS_FleetEntry>();
		this.sFleetEntries = new List<UIZS_FleetEntry>();
	}

	protected override void _OnDestroy()
	{
		this.gFleetEntries = null;
		this.sFleetEntries = null;
	}

	/// <summary>
	/// Eight entries are cloned per type whatever the current fleetCount, and moduleFleets is read
	/// at indices 0 to 7. RefreshCompletely only touches the first fleetCount entries of each list.
	/// </summary>
	protected override bool _OnInit()
	{
		this.player = this.gameData.mainPlayer;
		this.mecha = this.player.mecha;
		this.history = this.gameData.history;
		for (int i = 0; i < 8; i++)
		{
			// Each clone goes under the template's parent so it shares the template's layout; the
			// template itself is never added to a list.
			UIZS_FleetEntry groundEntry = UnityEngine.Object.Instantiate<UIZS_FleetEntry>(this.groundFleetEntry, this.groundFleetEntry.transform.parent);
			groundEntry._Create();
			// fleetIndex ties the entry to a moduleFleets slot. protoId is cached so that
			// RefreshCompletely can notice when a space slot's prototype changes.
			groundEntry.fleetIndex = i;
			groundEntry.fleetProtoId = this.mecha.groundCombatModule.moduleFleets[i].protoId;
			groundEntry.fleetPanel = this;
			groundEntry._Init(this.gameData);
			// The title gets a 1-based number, so slot 0 shows 1, matching the Alpha1 hotkey.
			groundEntry.commandButton.tips.tipTitle = string.Format(Localization.Translate("Z编队操控提示标题"), i + 1);
			this.gFleetEntries.Add(groundEntry);
		}
		for (int j = 0; j < 8; j++)
		{
			UIZS_FleetEntry spaceEntry = UnityEngine.Object.Instantiate<UIZS_FleetEntry>(this.SpaceFleetEntry, this.SpaceFleetEntry.transform.parent);
			spaceEntry._Create();
			spaceEntry.fleetIndex = j;
			spaceEntry.fleetProtoId = this.mecha.spaceCombatModule.moduleFleets[j].protoId;
			spaceEntry.fleetPanel = this;
			spaceEntry._Init(this.gameData);
			spaceEntry.commandButton.tips.tipTitle = string.Format(Localization.Translate("Z编队操控提示标题"), j + 1);
			this.sFleetEntries.Add(spaceEntry);
		}
		return true;
	}

	/// <summary>
	/// Each entry is freed before it is destroyed. Afterwards the lists are cleared but kept, and
	/// the cached references are nulled, so _OnInit must run again before the panel is reopened.
	/// </summary>
	protected override void _OnFree()
	{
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
		this.player = null;
		this.mecha = null;
		this.history = null;
	}

	protected override void _OnRegEvent()
	{
		// Every handler added here is removed in _OnUnregEvent; the two lists must stay in step.
		this.switchFleetButton.onClick += this.OnSwitchFleetButtonClick;
		this.collapseFleetButton.onClick += this.OnCollapseFleetButtonClick;
		this.enableModuleButton.onClick += this.OnEnableModuleButtonClick;
		this.showFleetFrameButton.onClick += this.OnShowFleetFrameButtonClick;
		this.attackRelayButton.onClick += this.OnAttackRelayButtonClick;
		this.allCommandButton.onClick += this.OnAllCommandButtonClick;
		this.allCommandButton.onRightClick += this.OnAllCommandButtonRightClick;
		this.dispatchButton.onClick += this.OnDispatchButtonClick;
		this.cancelDispatchButton.onClick += this.OnCancelDispatchButtonClick;
	}

	protected override void _OnUnregEvent()
	{
		this.switchFleetButton.onClick -= this.OnSwitchFleetButtonClick;
		this.collapseFleetButton.onClick -= this.OnCollapseFleetButtonClick;
		this.enableModuleButton.onClick -= this.OnEnableModuleButtonClick;
		this.showFleetFrameButton.onClick -= this.OnShowFleetFrameButtonClick;
		this.attackRelayButton.onClick -= this.OnAttackRelayButtonClick;
		this.allCommandButton.onClick -= this.OnAllCommandButtonClick;
		this.allCommandButton.onRightClick -= this.OnAllCommandButtonRightClick;
		this.dispatchButton.onClick -= this.OnDispatchButtonClick;
		this.cancelDispatchButton.onClick -= this.OnCancelDispatchButtonClick;
	}

	protected override void _OnOpen()
	{
		// Opens on the space view only when space fleets exist and movementState is at least 3.
		// For example, movementState 2 with space fleets still opens the ground view.
		bool hasSpaceFleets = this.mecha.spaceCombatModule.fleetCount > 0;
		this.fleetTypeIndex = ((!hasSpaceFleets) ? 0 : (((int)this.player.movementState >= 3) ? 1 : 0));
		// Refreshing at once lays out the first shown frame without waiting for an update.
		this.RefreshCompletely();
	}

	protected override void _OnClose()
	{
		// Closing leaves dispatch mode, clearing both the flag and the button highlight, so a
		// reopened panel starts outside it.
		this.isCommandingSpaceFleets = false;
		this.dispatchButton.highlighted = false;
	}

	protected override void _OnUpdate()
	{
		// Input is polled inside the refresh, so fleet hotkeys only work while this panel is being
		// updated.
		this.RefreshCompletely();
	}

	/// <summary>
	/// Handles input and layout together. When there are no ground fleets, the whole panel is
	/// hidden and nothing below runs, including the space hotkeys, even if space fleets exist.
	/// </summary>
	private void RefreshCompletely()
	{
		bool noLocalPlanet = this.gameData.localPlanet == null;
		// The collapse button's highlight is the only place the collapsed state is stored.
		bool highlighted = this.collapseFleetButton.highlighted;
		bool hasGroundFleets = this.mecha.groundCombatModule.fleetCount > 0;
		bool hasSpaceFleets = this.mecha.spaceCombatModule.fleetCount > 0;
		this.fleetPanelRectTrans.gameObject.SetActive(hasGroundFleets);
		if (this.fleetPanelRectTrans.gameObject.activeSelf)
		{
			bool hasFleetInCommand = (this.fleetTypeIndex == 0) ? this.player.controller.actionCombat.hasGroundFleetInCommand : this.player.controller.actionCombat.hasSpaceFleetInCommand;
			// A left click orders the fleets in command of the shown type, but only when the
			// pointer is not over the GUI. In space, it is also skipped while the z screen is on
			// its command grid.
			if (!VFInput.onGUI && hasFleetInCommand)
			{
				if (Input.GetKeyDown(KeyCode.Mouse0))
				{
					if (this.fleetTypeIndex == 0)
					{
						this.mecha.groundCombatModule.CommandFleets();
					}
					else if (!UIRoot.instance.uiGame.zScreen.onCommandGrid)
					{
						this.mecha.spaceCombatModule.CommandFleets();
					}
				}
				else if (Input.GetKeyUp(KeyCode.Mouse1) && !this.mouseHasMoved && !this.isCommandingSpaceFleets)
				{
					// A right button released without dragging, and outside dispatch mode, cancels
					// every order of the shown type; mouseHasMoved is tracked further down.
					if (this.fleetTypeIndex == 0)
					{
						this.mecha.groundCombatModule.CancelAllFleetsOrder();
					}
					else
					{
						this.mecha.spaceCombatModule.CancelAllFleetsOrder();
					}
				}
			}
			// Alpha1 to Alpha8 map to slots 0 to 7 through consecutive KeyCode values. With
			// LeftControl held, a launched fleet (fleetId > 0) in an enabled slot of an enabled
			// module is recycled.
			for (int i = 0; i < 8; i++)
			{
				if (Input.GetKeyDown(KeyCode.Alpha1 + i))
				{
					if (Input.GetKey(KeyCode.LeftControl))
					{
						if (this.fleetTypeIndex == 0)
						{
							if (this.mecha.groundCombatModule.moduleEnabled && this.mecha.groundCombatModule.moduleFleets[i].fleetEnabled && this.mecha.groundCombatModule.moduleFleets[i].fleetId > 0)
							{
								this.mecha.groundCombatModule.RecycleFleet(i);
							}
						}
						else if (this.mecha.spaceCombatModule.moduleEnabled && this.mecha.spaceCombatModule.moduleFleets[i].fleetEnabled && this.mecha.spaceCombatModule.moduleFleets[i].fleetId > 0)
						{
							this.mecha.spaceCombatModule.RecycleFleet(i);
						}
					}
					else if (this.fleetTypeIndex == 0)
					{
						// A plain digit on a ground slot: when the fleet is unlaunched (fleetId
						// 0), a set command flag is cleared along with the order; otherwise the
						// fleet is launched if it has fighters and the launch check passes, or a
						// popup is shown. A launched fleet just has its command flag toggled.
						ref ModuleFleet fleet = ref this.mecha.groundCombatModule.moduleFleets[i];
						if (this.mecha.groundCombatModule.moduleEnabled && fleet.fleetEnabled)
						{
							if (fleet.fleetId == 0)
							{
								if (fleet.inCommand)
								{
									fleet.inCommand = false;
									this.mecha.groundCombatModule.CancelFleetOrder(i);
								}
								else if (this.mecha.groundCombatModule.FleetHasFighter(i))
								{
									if (this.mecha.CheckLaunchFleetCondition(false))
									{
										// A ground launch passes the player's factory; the space
										// launch below passes null instead.
										this.mecha.groundCombatModule.LaunchFleet(i, this.mecha.player.factory, this.mecha.player);
										fleet.inCommand = true;
									}
								}
								else
								{
									UIRealtimeTip.Popup(Localization.Translate("编队内缺少战斗机"), true, 0);
								}
							}
							else if (fleet.inCommand)
							{
								fleet.inCommand = false;
								this.mecha.groundCombatModule.CancelFleetOrder(i);
							}
							else
							{
								fleet.inCommand = true;
							}
						}
					}
					else
					{
						// Same flow as the ground branch, with the space launch check (true) and
						// no factory.
						ref ModuleFleet fleet = ref this.mecha.spaceCombatModule.moduleFleets[i];
						if (this.mecha.spaceCombatModule.moduleEnabled && fleet.fleetEnabled)
						{
							if (fleet.fleetId == 0)
							{
								if (fleet.inCommand)
								{
									fleet.inCommand = false;
									this.mecha.spaceCombatModule.CancelFleetOrder(i);
								}
								else if (this.mecha.spaceCombatModule.FleetHasFighter(i))
								{
									if (this.mecha.CheckLaunchFleetCondition(true))
									{
										this.mecha.spaceCombatModule.LaunchFleet(i, null, this.mecha.player);
										fleet.inCommand = true;
									}
								}
								else
								{
									UIRealtimeTip.Popup(Localization.Translate("编队内缺少战斗机"), true, 0);
								}
							}
							else if (fleet.inCommand)
							{
								fleet.inCommand = false;
								this.mecha.spaceCombatModule.CancelFleetOrder(i);
							}
							else
							{
								fleet.inCommand = true;
							}
						}
					}
				}
			}
			// Alpha9 stands in for the all-fleets button: with Ctrl held it recycles all fleets,
			// otherwise it commands all of them. The 0 argument is unused by both handlers.
			if (Input.GetKeyDown(KeyCode.Alpha9))
			{
				if (Input.GetKey(KeyCode.LeftControl))
				{
					this.OnAllCommandButtonRightClick(0);
				}
				else
				{
					this.OnAllCommandButtonClick(0);
				}
			}
			int groundFleetCount = this.mecha.groundCombatModule.fleetCount;
			int spaceFleetCount = this.mecha.spaceCombatModule.fleetCount;
			// The shown count follows fleetTypeIndex, so it matches the entries displayed.
			int shownFleetCount = (this.fleetTypeIndex == 1) ? spaceFleetCount : groundFleetCount;
			// The height holds 56 units per shown entry plus two extra rows. For example, 5 fleets
			// gives 56 * 7 = 392.
			this.fleetGroupRectTrans.sizeDelta = new Vector2(this.fleetGroupRectTrans.sizeDelta.x, (float)(56 * (shownFleetCount + 2)));
			// When collapsed, the entries slide 196 units right, and back to 0 when expanded. Each
			// frame moves 20% of the remaining gap and snaps once within 1 unit, so from 0 the x
			// goes to 39.2, 70.56, 95.65 and so on.
			int targetX = highlighted ? 196 : 0;
			if (this.fleetEntriesRectTrans.anchoredPosition.x != (float)targetX)
			{
				float x = Mathf.Lerp(this.fleetEntriesRectTrans.anchoredPosition.x, (float)targetX, 0.2f);
				if ((double)Math.Abs(x - (float)targetX) < 1.0)
				{
					x = (float)targetX;
				}
				this.fleetEntriesRectTrans.anchoredPosition = new Vector2(x, this.fleetEntriesRectTrans.anchoredPosition.y);
			}
			this.switchFleetButtonText.text = ((this.fleetTypeIndex == 0) ? Localization.Translate("切换至太空编队") : Localization.Translate("切换至地面编队"));
			// The switch button appears only when space fleets exist and the panel is expanded.
			this.switchFleetButton.gameObject.SetActive(hasSpaceFleets && !highlighted);
			this.collapseFleetButtonText.text = ((!highlighted) ? Localization.Translate("收起编队") : Localization.Translate("展开编队"));
			this.collapseRight1Image.gameObject.SetActive(!highlighted);
			this.collapseRight2Image.gameObject.SetActive(!highlighted);
			this.collapseLeft1Image.gameObject.SetActive(highlighted);
			this.collapseLeft2Image.gameObject.SetActive(highlighted);
			// readyFleetCount counts the first fleetCount slots that hold fighters. entryOffset
			// places the entries below the main control: -78 under the 76-tall space control, or
			// -56 under the 54-tall ground control.
			int readyFleetCount = 0;
			float entryOffset = 0f;
			if (this.fleetTypeIndex == 1)
			{
				for (int j = 0; j < spaceFleetCount; j++)
				{
					if (this.mecha.spaceCombatModule.FleetHasFighter(j))
					{
						readyFleetCount++;
					}
				}
				this.enableModuleButton.highlighted = this.mecha.spaceCombatModule.moduleEnabled;
				this.showFleetFrameButton.gameObject.SetActive(true);
				// The frame toggle is lit when the model's disableFleet is false.
				this.showFleetFrameButton.highlighted = !this.gameData.spaceSector.model.disableFleet;
				this.attackRelayButton.gameObject.SetActive(true);
				this.attackRelayButton.highlighted = this.mecha.spaceCombatModule.attackRelay;
				this.mainControlRectTrans.sizeDelta = new Vector2(this.mainControlRectTrans.sizeDelta.x, 76f);
				this.mainControlTitle.text = Localization.Translate("全部太空编队");
				entryOffset -= 78f;
			}
			else
			{
				for (int k = 0; k < groundFleetCount; k++)
				{
					if (this.mecha.groundCombatModule.FleetHasFighter(k))
					{
						readyFleetCount++;
					}
				}
				this.enableModuleButton.highlighted = this.mecha.groundCombatModule.moduleEnabled;
				// With no local planet, the ground frame toggle is hidden, because its state comes
				// from localPlanet.factoryModel.
				if (noLocalPlanet)
				{
					this.showFleetFrameButton.gameObject.SetActive(false);
				}
				else
				{
					this.showFleetFrameButton.gameObject.SetActive(true);
					this.showFleetFrameButton.highlighted = !this.gameData.localPlanet.factoryModel.disableFleet;
				}
				this.attackRelayButton.gameObject.SetActive(false);
				this.mainControlRectTrans.sizeDelta = new Vector2(this.mainControlRectTrans.sizeDelta.x, 54f);
				this.mainControlTitle.text = Localization.Translate("全部地面编队");
				entryOffset -= 56f;
			}
			this.moduleEnableOnImage.gameObject.SetActive(this.enableModuleButton.highlighted);
			this.moduleEnableOffImage.gameObject.SetActive(!this.enableModuleButton.highlighted);
			this.fleetFrameEnableOnImage.gameObject.SetActive(this.showFleetFrameButton.highlighted);
			this.fleetFrameEnableOffImage.gameObject.SetActive(!this.showFleetFrameButton.highlighted);
			this.attackRelayOnImage.gameObject.SetActive(this.attackRelayButton.highlighted);
			this.attackRelayOffImage.gameObject.SetActive(!this.attackRelayButton.highlighted);
			// Shows ready over total, such as 3/5, with the total wrapped in a color tag.
			this.mainControlFleetCount.text = string.Format("{0}<color=#fff2>/{1}</color>", readyFleetCount, shownFleetCount);
			PlayerAction_Combat actionCombat = this.player.controller.actionCombat;
			// Dispatch is only offered when off-planet, with space fleets both in command and
			// launched.
			bool canDispatch = GameMain.localPlanet == null && actionCombat.hasSpaceFleetInCommand && actionCombat.hasSpaceFleetLaunched && actionCombat.hasSpaceFleetLaunched;
			this.dispatchButton.gameObject.SetActive(canDispatch && this.fleetTypeIndex == 1);
			this.cancelDispatchButton.gameObject.SetActive(canDispatch && this.fleetTypeIndex == 1);
			if (canDispatch)
			{
				// Until the dispatch button is highlighted by a click, dispatch mode simply
				// follows whether VFInput.control is held. Once highlighted, the flag is left
				// alone here.
				if (!this.dispatchButton.highlighted)
				{
					this.isCommandingSpaceFleets = VFInput.control;
				}
			}
			else
			{
				this.isCommandingSpaceFleets = false;
				this.dispatchButton.highlighted = false;
			}
			// mouseHasMoved resets on a right press and is set when the mouse moves more than th
			// while held. A right click without a drag then leaves dispatch mode here, or cancels
			// orders above when not in dispatch mode.
			if (Input.GetKeyDown(KeyCode.Mouse1))
			{
				this.mouseHasMoved = false;
			}
			if (Input.GetKey(KeyCode.Mouse1) && VFInput.mouseMoveAxis.magnitude > this.th)
			{
				this.mouseHasMoved = true;
			}
			if (this.isCommandingSpaceFleets && Input.GetKeyUp(KeyCode.Mouse1) && !this.mouseHasMoved)
			{
				this.isCommandingSpaceFleets = false;
				this.dispatchButton.highlighted = false;
			}
			// Only the first fleetCount entries are touched. Entries of the type not shown are
			// closed.
			for (int l = 0; l < this.mecha.groundCombatModule.fleetCount; l++)
			{
				UIZS_FleetEntry groundEntry = this.gFleetEntries[l];
				if (this.fleetTypeIndex == 0)
				{
					groundEntry.SetTrans(entryOffset);
					groundEntry._Open();
					groundEntry._Update();
				}
				else
				{
					groundEntry._Close();
				}
			}
			for (int m = 0; m < this.mecha.spaceCombatModule.fleetCount; m++)
			{
				UIZS_FleetEntry spaceEntry = this.sFleetEntries[m];
				// When a space slot's protoId changes, the entry takes the new id and closes, so
				// the _Open that follows in the space view runs with the new prototype.
				if (spaceEntry.fleetProtoId != this.mecha.spaceCombatModule.moduleFleets[spaceEntry.fleetIndex].protoId)
				{
					spaceEntry.fleetProtoId = this.mecha.spaceCombatModule.moduleFleets[spaceEntry.fleetIndex].protoId;
					spaceEntry._Close();
				}
				if (this.fleetTypeIndex == 1)
				{
					spaceEntry.SetTrans(entryOffset);
					spaceEntry._Open();
					spaceEntry._Update();
				}
				else
				{
					spaceEntry._Close();
				}
			}
			// The hangar sits below the main control and the shown entries. For example, the
			// ground view with 4 fleets puts it at -56 - 224 = -280.
			this.hangarRectTrans.anchoredPosition = new Vector2(this.hangarRectTrans.anchoredPosition.x, entryOffset - (float)(shownFleetCount * 56));
			// Index n of kFighterIds must line up with availableFighterImages[n] and
			// availableFighterCountTexts[n]. Fighter kinds that are not unlocked are hidden and
			// their text is not updated.
			int[] fighterIds = ItemProto.kFighterIds;
			for (int n = 0; n < fighterIds.Length; n++)
			{
				bool unlocked = this.history.ItemUnlocked(fighterIds[n]);
				this.availableFighterImages[n].gameObject.SetActive(unlocked);
				if (unlocked)
				{
					int fighterId = fighterIds[n];
					// storedCount sums the mecha's fighter storage. carriedCount sums the player's
					// package, delivery package and the item in hand.
					int storedCount = 0;
					StorageComponent.GRID[] grids = this.mecha.fighterStorage.grids;
					for (int storageIndex = 0; storageIndex < grids.Length; storageIndex++)
					{
						if (grids[storageIndex].itemId == fighterId)
						{
							storedCount += grids[storageIndex].count;
						}
					}
					int carriedCount = 0;
					grids = this.player.package.grids;
					for (int packageIndex = 0; packageIndex < grids.Length; packageIndex++)
					{
						if (grids[packageIndex].itemId == fighterId)
						{
							carriedCount += grids[packageIndex].count;
						}
					}
					DeliveryPackage.GRID[] deliveryGrids = this.player.deliveryPackage.grids;
					for (int deliveryIndex = 0; deliveryIndex < deliveryGrids.Length; deliveryIndex++)
					{
						if (deliveryGrids[deliveryIndex].itemId == fighterId)
						{
							carriedCount += deliveryGrids[deliveryIndex].count;
						}
					}
					if (this.player.inhandItemId == fighterId)
					{
						carriedCount += this.player.inhandItemCount;
					}
					// The text is the stored count followed by "+carried", each in its own color
					// tag, with zero shown through the gray prefix. For example, stored 1500 and
					// carried 0 gives 1k then +0.
					this.availableFighterCountTexts[n].text = "";
					this.availableFighterCountTexts[n].text += ((storedCount > 0) ? (this.blueColorPrefix + this.FighterCountString(storedCount) + this.colorPostfix) : (this.grayColorPrefix + "0" + this.colorPostfix));
					this.availableFighterCountTexts[n].text += ((carriedCount > 0) ? (this.blueColorPrefix + "+" + this.FighterCountString(carriedCount) + this.colorPostfix) : (this.grayColorPrefix + "+0" + this.colorPostfix));
				}
			}
		}
	}

	/// <summary>
	/// Integer division truncates: 1500 gives "1k", 999999 gives "999k", 2500000 gives "2M", and
	/// 1e9 or more gives a "G" value. Negative counts fall into the first branch and print as they
	/// are.
	/// </summary>
	private string FighterCountString(int count)
	{
		if (count < 1000)
		{
			return count.ToString();
		}
		if (count < 1000000)
		{
			return (count / 1000).ToString() + "k";
		}
		if (count < 1000000000)
		{
			return (count / 1000000).ToString() + "M";
		}
		return (count / 1000000000).ToString() + "G";
	}

	/// <summary>
	/// Only the index changes; the next RefreshCompletely relays out the entries and rebinds the
	/// controls.
	/// </summary>
	public void OnSwitchFleetButtonClick(int obj)
	{
		if (this.fleetTypeIndex == 0)
		{
			this.fleetTypeIndex = 1;
		}
		else
		{
			this.fleetTypeIndex = 0;
		}
	}

	public void OnCollapseFleetButtonClick(int obj)
	{
		this.collapseFleetButton.highlighted = !this.collapseFleetButton.highlighted;
	}

	/// <summary>
	/// Toggles the module of the shown type; turning it off also removes all of its fleets
	/// directly.
	/// </summary>
	private void OnEnableModuleButtonClick(int obj)
	{
		CombatModuleComponent combatModule = (this.fleetTypeIndex == 1) ? this.mecha.spaceCombatModule : this.mecha.groundCombatModule;
		combatModule.moduleEnabled = !combatModule.moduleEnabled;
		if (!combatModule.moduleEnabled)
		{
			combatModule.RemoveAllFleetsDirectly();
		}
	}

	/// <summary>
	/// Space toggles the sector model's flag. Ground toggles only when the local planet's factory
	/// is loaded and its model exists; otherwise the click does nothing.
	/// </summary>
	private void OnShowFleetFrameButtonClick(int obj)
	{
		if (this.fleetTypeIndex == 1)
		{
			this.gameData.spaceSector.model.disableFleet = !this.gameData.spaceSector.model.disableFleet;
			return;
		}
		PlanetData localPlanet = this.gameData.localPlanet;
		if (localPlanet != null && localPlanet.factoryLoaded && localPlanet.factoryModel != null)
		{
			localPlanet.factoryModel.disableFleet = !localPlanet.factoryModel.disableFleet;
		}
	}

	private void OnAttackRelayButtonClick(int obj)
	{
		this.mecha.spaceCombatModule.attackRelay = !this.mecha.spaceCombatModule.attackRelay;
	}

	/// <summary>
	/// When the launch check passes, the scan sets needLaunch if any enabled slot with fighters is
	/// unlaunched or its fleet is not dispatched. That case launches every such slot. Otherwise, if
	/// all launched fleets are in command, each enabled slot's command flag is toggled, and any
	/// cleared flag cancels its order; if not, every enabled slot is put in command. A failed
	/// launch check skips the scan, so the toggle branch runs.
	/// </summary>
	private void OnAllCommandButtonClick(int obj)
	{
		if (this.fleetTypeIndex == 1)
		{
			if (this.mecha.spaceCombatModule.moduleEnabled)
			{
				bool needLaunch = false;
				bool allInCommand = true;
				if (this.mecha.CheckLaunchFleetCondition(true))
				{
					for (int i = 0; i < this.mecha.spaceCombatModule.fleetCount; i++)
					{
						ref ModuleFleet fleet = ref this.mecha.spaceCombatModule.moduleFleets[i];
						if (fleet.fleetEnabled && this.mecha.spaceCombatModule.FleetHasFighter(i))
						{
							if (fleet.fleetId == 0)
							{
								needLaunch = true;
							}
							else
							{
								if (!this.gameData.spaceSector.combatSpaceSystem.fleets.buffer[fleet.fleetId].dispatch)
								{
									needLaunch = true;
								}
								if (!fleet.inCommand)
								{
									allInCommand = false;
								}
							}
						}
					}
				}
				if (needLaunch)
				{
					for (int j = 0; j < this.mecha.spaceCombatModule.fleetCount; j++)
					{
						ref ModuleFleet fleet = ref this.mecha.spaceCombatModule.moduleFleets[j];
						if (fleet.fleetEnabled && this.mecha.spaceCombatModule.FleetHasFighter(j))
						{
							// Energy is checked per slot, so the popup can appear once for each
							// slot that is skipped.
							if (!this.mecha.EnergyNearEmpty())
							{
								this.mecha.spaceCombatModule.LaunchFleet(j, null, this.player);
								fleet.inCommand = true;
							}
							else
							{
								UIRealtimeTip.Popup(Localization.Translate("机体能量过低"), true, 0);
							}
						}
					}
					return;
				}
				for (int k = 0; k < this.mecha.spaceCombatModule.fleetCount; k++)
				{
					ref ModuleFleet fleet = ref this.mecha.spaceCombatModule.moduleFleets[k];
					if (fleet.fleetEnabled)
					{
						if (allInCommand)
						{
							fleet.inCommand = !fleet.inCommand;
							if (!fleet.inCommand)
							{
								this.mecha.spaceCombatModule.CancelFleetOrder(k);
							}
						}
						else
						{
							fleet.inCommand = true;
						}
					}
				}
				return;
			}
			else
			{
				UIRealtimeTip.Popup(Localization.Translate("编队未启用"), true, 0);
				return;
			}
		}
		if (this.mecha.groundCombatModule.moduleEnabled)
		{
			bool needLaunch = false;
			bool allInCommand = true;
			if (this.mecha.CheckLaunchFleetCondition(false))
			{
				for (int l = 0; l < this.mecha.groundCombatModule.fleetCount; l++)
				{
					ref ModuleFleet fleet = ref this.mecha.groundCombatModule.moduleFleets[l];
					if (fleet.fleetEnabled && this.mecha.groundCombatModule.FleetHasFighter(l))
					{
						if (fleet.fleetId == 0)
						{
							needLaunch = true;
						}
						else
						{
							// A launched ground fleet's factory is found by fleetAstroId. Only
							// fleets on the player's current planet affect needLaunch and
							// allInCommand.
							PlanetFactory planetFactory = this.gameData.spaceSector.galaxy.astrosFactory[fleet.fleetAstroId];
							if (planetFactory != null && planetFactory.planet.astroId == this.player.factory.planet.astroId)
							{
								if (!planetFactory.combatGroundSystem.fleets.buffer[fleet.fleetId].dispatch)
								{
									needLaunch = true;
								}
								if (!fleet.inCommand)
								{
									allInCommand = false;
								}
							}
						}
					}
				}
			}
			else
			{
				// Unlike the space branch, a failed ground launch check shows a popup, and the
				// toggle branch still runs after it.
				UIRealtimeTip.Popup(Localization.Translate("航行模式无法召出"), true, 0);
			}
			if (needLaunch)
			{
				for (int m = 0; m < this.mecha.groundCombatModule.fleetCount; m++)
				{
					ref ModuleFleet fleet = ref this.mecha.groundCombatModule.moduleFleets[m];
					if (fleet.fleetEnabled && this.mecha.groundCombatModule.FleetHasFighter(m))
					{
						if (!this.mecha.EnergyNearEmpty())
						{
							this.mecha.groundCombatModule.LaunchFleet(m, this.player.factory, this.player);
							fleet.inCommand = true;
						}
						else
						{
							UIRealtimeTip.Popup(Localization.Translate("机体能量过低"), true, 0);
						}
					}
				}
				return;
			}
			for (int n = 0; n < this.mecha.groundCombatModule.fleetCount; n++)
			{
				ref ModuleFleet fleet = ref this.mecha.groundCombatModule.moduleFleets[n];
				if (fleet.fleetEnabled)
				{
					if (allInCommand)
					{
						fleet.inCommand = !fleet.inCommand;
						if (!fleet.inCommand)
						{
							this.mecha.groundCombatModule.CancelFleetOrder(n);
						}
					}
					else
					{
						fleet.inCommand = true;
					}
				}
			}
			return;
		}
		else
		{
			UIRealtimeTip.Popup(Localization.Translate("编队未启用"), true, 0);
			return;
		}
	}

	/// <summary>
	/// Recycles each enabled, launched fleet of the shown type; it does nothing when that module is
	/// disabled.
	/// </summary>
	private void OnAllCommandButtonRightClick(int obj)
	{
		if (this.fleetTypeIndex == 1)
		{
			if (this.mecha.spaceCombatModule.moduleEnabled)
			{
				for (int i = 0; i < this.mecha.spaceCombatModule.fleetCount; i++)
				{
					if (this.mecha.spaceCombatModule.moduleFleets[i].fleetEnabled && this.mecha.spaceCombatModule.moduleFleets[i].fleetId > 0)
					{
						this.mecha.spaceCombatModule.RecycleFleet(i);
					}
				}
				return;
			}
		}
		else if (this.mecha.groundCombatModule.moduleEnabled)
		{
			for (int j = 0; j < this.mecha.groundCombatModule.fleetCount; j++)
			{
				if (this.mecha.groundCombatModule.moduleFleets[j].fleetEnabled && this.mecha.groundCombatModule.moduleFleets[j].fleetId > 0)
				{
					this.mecha.groundCombatModule.RecycleFleet(j);
				}
			}
		}
	}

	private void OnDispatchButtonClick(int obj)
	{
		// The flag and the highlight flip together. While highlighted, RefreshCompletely stops
		// tying the flag to the Ctrl key.
		this.isCommandingSpaceFleets = !this.isCommandingSpaceFleets;
		this.dispatchButton.highlighted = !this.dispatchButton.highlighted;
	}

	private void OnCancelDispatchButtonClick(int obj)
	{
		// Always cancels space orders; the button is only shown in the space view.
		this.mecha.spaceCombatModule.CancelAllFleetsOrder();
	}

	[SerializeField]
	public RectTransform fleetGroupRectTrans;

	[SerializeField]
	public RectTransform fleetPanelRectTrans;

	[SerializeField]
	public RectTransform fleetEntriesRectTrans;

	[SerializeField]
	public RectTransform mainControlRectTrans;

	[SerializeField]
	public RectTransform hangarRectTrans;

	[SerializeField]
	public UIZS_FleetEntry groundFleetEntry;

	[SerializeField]
	public UIZS_FleetEntry SpaceFleetEntry;

	[SerializeField]
	public Text mainControlTitle;

	[SerializeField]
	public Text mainControlFleetCount;

	[SerializeField]
	public UIButton enableModuleButton;

	[SerializeField]
	public Image moduleEnableOnImage;

	[SerializeField]
	public Image moduleEnableOffImage;

	[SerializeField]
	public UIButton showFleetFrameButton;

	[SerializeField]
	public Image fleetFrameEnableOnImage;

	[SerializeField]
	public Image fleetFrameEnableOffImage;

	[SerializeField]
	public UIButton attackRelayButton;

	[SerializeField]
	public Image attackRelayOnImage;

	[SerializeField]
	public Image attackRelayOffImage;

	[SerializeField]
	public UIButton allCommandButton;

	[SerializeField]
	public GameObject allCommandBanner;

	[SerializeField]
	public UIButton dispatchButton;

	[SerializeField]
	public UIButton cancelDispatchButton;

	[SerializeField]
	public UIButton switchFleetButton;

	[SerializeField]
	public Text switchFleetButtonText;

	[SerializeField]
	public UIButton collapseFleetButton;

	[SerializeField]
	public Image collapseRight1Image;

	[SerializeField]
	public Image collapseRight2Image;

	[SerializeField]
	public Image collapseLeft1Image;

	[SerializeField]
	public Image collapseLeft2Image;

	[SerializeField]
	public Text collapseFleetButtonText;

	[SerializeField]
	public Image[] availableFighterImages;

	[SerializeField]
	public Text[] availableFighterCountTexts;

	/// <summary>
	/// Entries are indexed by fleet slot, eight per list after _OnInit.
	/// </summary>
	private List<UIZS_FleetEntry> gFleetEntries;

	private List<UIZS_FleetEntry> sFleetEntries;

	/// <summary>
	/// 0 selects the ground view and 1 the space view.
	/// </summary>
	public int fleetTypeIndex;

	/// <summary>
	/// Dispatch mode; while it is set, a right click does not cancel all orders.
	/// </summary>
	public bool isCommandingSpaceFleets;

	public Player player;

	public Mecha mecha;

	public GameHistoryData history;

	/// <summary>
	/// The prefix and postfix wrap each fighter count in a color tag.
	/// </summary>
	private string blueColorPrefix = "<color=#61D8FFC8>";

	private string grayColorPrefix = "<color=#737373C8>";

	private string colorPostfix = "</color>";

	private bool mouseHasMoved;

	/// <summary>
	/// Mouse movement magnitude above which a held right button counts as a drag.
	/// </summary>
	private float th = 0.1f;
}
