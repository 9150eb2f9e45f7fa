using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The in-game UI root held by UIRoot. It creates, inits, updates and frees every in-game panel
/// and window, works out the current view mode and the open-panel mask each frame, handles the
/// panel hotkeys, and opens the entity window that matches what the player inspects.
/// </summary>
public class UIGame : ManualBehaviour
{
	/// <summary>The view the game is shown in: normal, build, globe, starmap or sail.</summary>
	public static EViewMode viewMode;

	/// <summary>True once the view has finished switching to viewMode.</summary>
	public static bool viewModeReady;

	/// <summary>Bits of the panels open this frame.</summary>
	public static EUIPanel uiPanelActiveMask;

	[Header("Groups")]
	public CanvasGroup canvasGroup;

	public RectTransform lowGroup;

	public RectTransform windowGroup;

	[Header("HUD")]
	public UIGameMenu gameMenu;

	public UIPlanetGlobe planetGlobe;

	public UIGlobemap globemap;

	public UIStarmap starmap;

	public UIZScreen zScreen;

	/// <summary>The cockpit board shown while sailing, also outside the combat screen.</summary>
	public UIZS_HUD sailHud;

	public UIFunctionPanel functionPanel;

	public UIBuildMenu buildMenu;

	public UISandboxMenu sandboxMenu;

	public UIGeneralTips generalTips;

	public UIHandTip handTip;

	public UIKeyTips keyTips;

	public UIFpsStat fpsStat;

	public UIItemup itemupTips;

	public UIResourceTip resourceTip;

	public UIMechaEnergy mechaEnergy;

	public UIMechaLab mechaLab;

	public UIResearchQueue researchQueue;

	public UIPlanetDetail planetDetail;

	public UIShieldDetail shieldDetail;

	public UIVeinDetail veinDetail;

	public UISpaceGuide spaceGuide;

	public UIPowerGizmo powerGizmo;

	public UIDefenseGizmo defenseGizmo;

	public UISpaceCommandGizmo spaceCommandGizmo;

	public UISailPanel sailPanel;

	public UISailIndicator sailIndicator;

	public UITrashPanel trashPanel;

	public UIZoomWatcher zoomWatcher;

	public UIAutoSave autoSave;

	public UIRemoveBasePitButton removeBasePitBtn;

	public UIBeltBuildTip beltBuildTip;

	public UIInserterBuildTip inserterBuildTip;

	public UISandUpTip sandUpTip;

	public UIDarkFogMonitor dfMonitor;

	public UIDarkFogAssaultTip dfAssaultTip;

	public UICommunicatorIndicator communicatorIndicator;

	public UIVariousPopupGroup variousPopupGroup;

	[Header("Tips and guides")]
	public UIAdvisorTip advisorTip;

	public UITutorialTip tutorialTip;

	public UIPointerMask pointerMask;

	public UIAbnormalityTip abnormalityTip;

	public UIResearchResultWindow researchResultTip;

	public UIPrologueScanner prologueScanner;

	public UIPrologueSubtitle prologueSubtitle;

	public UIDeathPanel deathPanel;

	public UIEscMenu escMenu;

	[Header("Pickers")]
	public UIItemPicker itemPicker;

	public UIRecipePicker recipePicker;

	public UISignalPicker signalPicker;

	public UIColor256Picker color256Picker;

	public UILootFilter lootFilter;

	public UISlotPicker slotPicker;

	public UIGridSplit gridSplit;

	[Header("Function windows")]
	public UIInventoryWindow inventoryWindow;

	public UIReplicatorWindow replicator;

	public UIMechaWindow mechaWindow;

	public UITechTree techTree;

	public UIStatisticsWindow statWindow;

	public UIDysonEditor dysonEditor;

	public UITutorialWindow tutorialWindow;

	public UIBlueprintBrowser blueprintBrowser;

	public UIBlueprintInspector blueprintCopyInspector;

	public UIBlueprintInspector blueprintPasteInspector;

	public UIColorPalettePanel colorPalettePanel;

	public UIWarningWindow warningWindow;

	public UIDFCommunicatorWindow dfCommunicatorWindow;

	[Header("Entity windows")]
	public UIStationWindow stationWindow;

	public UIAssemblerWindow assemblerWindow;

	public UIMinerWindow minerWindow;

	public UIFractionatorWindow fractionatorWindow;

	public UILabWindow labWindow;

	public UIEjectorWindow ejectorWindow;

	public UISiloWindow siloWindow;

	public UITurretWindow turretWindow;

	public UIFieldGeneratorWindow fieldGeneratorWindow;

	public UIPowerGeneratorWindow generatorWindow;

	public UIPowerExchangerWindow exchangerWindow;

	public UIAccumulatorWindow accumulatorWindow;

	public UIPowerNodeWindow powerNodeWindow;

	public UIStorageWindow storageWindow;

	public UITankWindow tankWindow;

	public UISplitterWindow splitterWindow;

	public UIInserterWindow inserterWindow;

	public UIBeltWindow beltWindow;

	public UISpraycoaterWindow spraycoaterWindow;

	public UISpeakerPanel speakerPanel;

	[Header("Detail overlays")]
	public bool dfVeinOn;

	public bool dfSpaceGuideOn;

	/// <summary>Which veins the planet detail counts (0 all, 1 those with amount, 2 harvestable).</summary>
	public int veinAmountDisplayFilter;

	private GameData gameData;

	private Player player;

	private List<ManualBehaviour> children;

	private List<ManualBehaviour> entityWindows;

	private List<ManualBehaviour> functionWindows;

	/// <summary>The vein overlay shows while switched on and the UI is not hidden.</summary>
	public bool dfVeinOnFinal => this.dfVeinOn && !this.uiHidden;

	/// <summary>The detailed space guide shows while switched on and the UI is not hidden.</summary>
	public bool dfSpaceGuideOnFinal => this.dfSpaceGuideOn && !this.uiHidden;

	public bool inZScreen => this.zScreen != null && this.zScreen.active;

	public bool isAnyFunctionWindowActive
	{
		get
		{
			foreach (ManualBehaviour window in this.functionWindows)
			{
				if (window != null && window.active)
				{
					return true;
				}
			}
			foreach (ManualBehaviour window in this.entityWindows)
			{
				if (window != null && window.active)
				{
					return true;
				}
			}
			return false;
		}
	}

	private bool uiHidden => this.canvasGroup != null && this.canvasGroup.alpha <= 0f;

	protected override void _OnCreate()
	{
		this.entityWindows = new List<ManualBehaviour>
		{
			this.stationWindow, this.assemblerWindow, this.minerWindow, this.fractionatorWindow, this.labWindow, this.ejectorWindow,
			this.siloWindow, this.turretWindow, this.fieldGeneratorWindow, this.generatorWindow, this.exchangerWindow,
			this.accumulatorWindow, this.powerNodeWindow, this.storageWindow, this.tankWindow, this.splitterWindow,
			this.inserterWindow, this.beltWindow, this.spraycoaterWindow, this.speakerPanel
		};
		this.functionWindows = new List<ManualBehaviour>
		{
			this.inventoryWindow, this.replicator, this.mechaWindow, this.statWindow, this.tutorialWindow,
			this.blueprintBrowser, this.dfCommunicatorWindow
		};
		// Children are created, inited and updated in this order; pickers and tips come last so
		// they draw over the windows.
		this.children = new List<ManualBehaviour>
		{
			this.gameMenu, this.planetGlobe, this.globemap, this.starmap, this.zScreen, this.sailHud, this.functionPanel, this.buildMenu,
			this.sandboxMenu, this.generalTips, this.keyTips, this.fpsStat, this.mechaEnergy, this.mechaLab,
			this.researchQueue, this.warningWindow, this.planetDetail, this.shieldDetail, this.veinDetail, this.spaceGuide, this.powerGizmo,
			this.defenseGizmo, this.spaceCommandGizmo, this.sailPanel, this.sailIndicator, this.trashPanel, this.zoomWatcher,
			this.autoSave, this.removeBasePitBtn, this.beltBuildTip, this.inserterBuildTip, this.sandUpTip, this.dfMonitor,
			this.dfAssaultTip, this.communicatorIndicator, this.variousPopupGroup, this.techTree, this.dysonEditor,
			this.blueprintCopyInspector, this.blueprintPasteInspector
		};
		this.children.AddRange(this.functionWindows);
		this.children.AddRange(this.entityWindows);
		this.children.AddRange(new ManualBehaviour[]
		{
			this.advisorTip, this.tutorialTip, this.pointerMask, this.abnormalityTip, this.researchResultTip,
			this.prologueScanner, this.prologueSubtitle, this.deathPanel, this.escMenu, this.itemPicker, this.recipePicker,
			this.signalPicker, this.color256Picker, this.lootFilter, this.slotPicker, this.gridSplit, this.itemupTips, this.resourceTip, this.handTip
		});
		this.children.RemoveAll((ManualBehaviour child) => child == null);
		this.entityWindows.RemoveAll((ManualBehaviour child) => child == null);
		this.functionWindows.RemoveAll((ManualBehaviour child) => child == null);
		foreach (ManualBehaviour child in this.children)
		{
			child._Create();
		}
	}

	protected override void _OnDestroy()
	{
		foreach (ManualBehaviour child in this.children)
		{
			child._Destroy();
		}
		this.children = null;
		this.entityWindows = null;
		this.functionWindows = null;
	}

	/// <summary>
	/// Fails without GameData. Every panel but the mecha's gets the same GameData.
	/// </summary>
	protected override bool _OnInit()
	{
		this.gameData = base.data as GameData;
		if (this.gameData == null)
		{
			return false;
		}
		this.player = this.gameData.mainPlayer;
		UIGame.viewMode = default(EViewMode);
		UIGame.viewModeReady = false;
		UIGame.uiPanelActiveMask = default(EUIPanel);
		foreach (ManualBehaviour child in this.children)
		{
			// The mecha's panels show the main player's mecha; the others read the game data.
			child._Init((child == this.mechaEnergy || child == this.mechaWindow) ? (object)this.player.mecha : this.gameData);
		}
		return true;
	}

	protected override void _OnFree()
	{
		foreach (ManualBehaviour child in this.children)
		{
			child._Free();
		}
		UIGame.viewMode = default(EViewMode);
		UIGame.viewModeReady = false;
		UIGame.uiPanelActiveMask = default(EUIPanel);
		this.gameData = null;
		this.player = null;
	}

	protected override void _OnRegEvent()
	{
		if (this.player != null && this.player.controller != null)
		{
			this.player.controller.actionInspect.onInspecteeChange += this.OnPlayerInspecteeChange;
			this.player.controller.actionInspect.onDoodadClicked += this.OnPlayerDoodadClicked;
		}
	}

	protected override void _OnUnregEvent()
	{
		if (this.player != null && this.player.controller != null)
		{
			this.player.controller.actionInspect.onInspecteeChange -= this.OnPlayerInspecteeChange;
			this.player.controller.actionInspect.onDoodadClicked -= this.OnPlayerDoodadClicked;
		}
	}

	protected override void _OnOpen()
	{
		if (this.canvasGroup != null)
		{
			this.canvasGroup.alpha = 1f;
		}
	}

	protected override void _OnClose()
	{
		foreach (ManualBehaviour child in this.children)
		{
			child._Close();
		}
	}

	/// <summary>
	/// The always-shown HUD opens once the game has begun; windows stay closed until asked for.
	/// </summary>
	public void OnGameBegin()
	{
		this.OpenHud(this.gameMenu);
		this.OpenHud(this.planetGlobe);
		this.OpenHud(this.generalTips);
		this.OpenHud(this.keyTips);
		this.OpenHud(this.handTip);
		this.OpenHud(this.mechaEnergy);
		this.OpenHud(this.itemupTips);
		this.OpenHud(this.planetDetail);
		this.OpenHud(this.veinDetail);
		this.OpenHud(this.spaceGuide);
		this.OpenHud(this.powerGizmo);
		this.OpenHud(this.defenseGizmo);
		this.OpenHud(this.sailPanel);
		this.OpenHud(this.zoomWatcher);
		this.OpenHud(this.autoSave);
		this.OpenHud(this.removeBasePitBtn);
		this.OpenHud(this.dfMonitor);
		this.OpenHud(this.dfAssaultTip);
		this.OpenHud(this.communicatorIndicator);
		this.OpenHud(this.variousPopupGroup);
		this.OpenHud(this.advisorTip);
		this.OpenHud(this.tutorialTip);
		this.OpenHud(this.functionPanel);
		this.OpenHud(this.buildMenu);
		// The statistics window's achievement panel builds its entries from the achievement record.
		this.statWindow.OnGameBegin();
		if (GameMain.sandboxToolsEnabled)
		{
			this.OpenHud(this.sandboxMenu);
		}
	}

	public void OnGameEnd()
	{
		this.ShutAllFunctionWindow();
		this.CloseGridSplit();
		if (this.starmap != null)
		{
			this.starmap._Close();
		}
		if (this.globemap != null)
		{
			this.globemap._Close();
		}
		if (this.dysonEditor != null)
		{
			this.dysonEditor._Close();
		}
		if (this.techTree != null)
		{
			this.techTree._Close();
		}
		if (this.zScreen != null)
		{
			this.zScreen._Close();
		}
	}

	private void OpenHud(ManualBehaviour hud)
	{
		if (hud != null)
		{
			hud._Open();
		}
	}

	/// <summary>
	/// Fixed-step work of the panels: the view mode is kept current between frames, so game ticks
	/// read the view the player sees.
	/// </summary>
	public void _OnFixedUpdate()
	{
		this.DetermineViewMode();
	}

	protected override void _OnUpdate()
	{
		if (this.gameData == null || this.player == null)
		{
			return;
		}
		this.HandleKeys();
		this.DetermineViewMode();
		this.DetermineVisibles();
		if (this.removeBasePitBtn != null)
		{
			// The base pit button looks for pits in the factory of the planet the player is on.
			this.removeBasePitBtn.SetLocalFactory(this.player.factory);
		}
		foreach (ManualBehaviour child in this.children)
		{
			child._Update();
		}
		// Escape is taken from the frame before, after the game tick and the panels above had
		// their turn at it: whatever used it (a build tool, the globe view, a sub-panel) has
		// cleared it by now.
		if (VFInput.delayedEscape)
		{
			VFInput.UseEscape();
			this.OnEscape();
		}
		this.DeterminePanelMask();
	}

	protected override void _OnLateUpdate()
	{
		if (this.children == null)
		{
			return;
		}
		foreach (ManualBehaviour child in this.children)
		{
			child._LateUpdate();
		}
	}

	private void DetermineViewMode()
	{
		if (this.player == null)
		{
			return;
		}
		if (this.starmap != null && this.starmap.active)
		{
			UIGame.viewMode = EViewMode.Starmap;
			UIGame.viewModeReady = this.starmap.isFullOpened;
		}
		else if (this.globemap != null && this.globemap.active)
		{
			UIGame.viewMode = EViewMode.Globe;
			UIGame.viewModeReady = this.globemap.modeReady;
		}
		else if (this.player.sailing)
		{
			UIGame.viewMode = EViewMode.Sail;
			UIGame.viewModeReady = true;
		}
		else if (this.player.controller != null && this.player.controller.cmd.type == ECommand.Build)
		{
			UIGame.viewMode = EViewMode.Build;
			UIGame.viewModeReady = true;
		}
		else
		{
			UIGame.viewMode = default(EViewMode);
			UIGame.viewModeReady = true;
		}
	}

	/// <summary>
	/// Panels that decide for themselves whether they show are asked once per frame.
	/// </summary>
	private void DetermineVisibles()
	{
		if (this.mechaLab != null)
		{
			this.mechaLab.DetermineVisible();
		}
		if (this.researchQueue != null)
		{
			this.researchQueue.DetermineVisible();
		}
		if (this.sailIndicator != null)
		{
			this.sailIndicator.DetermineVisible();
		}
		if (this.sailHud != null)
		{
			this.sailHud.DetermineVisible();
		}
		if (this.spaceCommandGizmo != null)
		{
			this.spaceCommandGizmo.DetermineVisible();
		}
		if (this.trashPanel != null)
		{
			this.trashPanel.DetermineVisible();
		}
		if (this.deathPanel != null)
		{
			this.deathPanel.Determine();
		}
		if (this.abnormalityTip != null)
		{
			this.abnormalityTip.Determine();
		}
		if (this.advisorTip != null)
		{
			this.advisorTip.Determine();
		}
		if (this.tutorialTip != null)
		{
			this.tutorialTip.Determine();
		}
		if (this.tutorialWindow != null)
		{
			this.tutorialWindow.Determine();
		}
		if (this.dfMonitor != null)
		{
			this.dfMonitor.Determine();
		}
		if (this.dfAssaultTip != null)
		{
			this.dfAssaultTip.Determine();
		}
		if (this.dfCommunicatorWindow != null)
		{
			this.dfCommunicatorWindow.Determine();
		}
		if (this.slotPicker != null)
		{
			this.slotPicker.Determine();
		}
		if (this.variousPopupGroup != null)
		{
			this.variousPopupGroup.Determine();
		}
		if (this.warningWindow != null)
		{
			this.warningWindow.Determine();
		}
		// The resource tip stays open only while its callers show it each tick.
		if (this.resourceTip != null && this.resourceTip.willShow != this.resourceTip.active)
		{
			if (this.resourceTip.willShow)
			{
				this.resourceTip._Open();
			}
			else
			{
				this.resourceTip._Close();
			}
		}
		if (this.planetDetail != null)
		{
			// The starmap details the planet picked on it; the globe view and the Z screen the local planet.
			PlanetData planet = null;
			if (this.starmap != null && this.starmap.active)
			{
				planet = (this.starmap.focusPlanet != null) ? this.starmap.focusPlanet.planet : null;
			}
			else if ((this.globemap != null && this.globemap.active) || this.inZScreen)
			{
				planet = this.gameData.localPlanet;
			}
			if (planet != null)
			{
				this.planetDetail.planet = planet;
				if (!this.planetDetail.active)
				{
					this.planetDetail._Open();
				}
			}
			else if (this.planetDetail.active)
			{
				this.planetDetail._Close();
			}
		}
	}

	private void DeterminePanelMask()
	{
		EUIPanel mask = default(EUIPanel);
		if (this.assemblerWindow != null && this.assemblerWindow.active)
		{
			mask |= EUIPanel.Assembler;
		}
		if (this.minerWindow != null && this.minerWindow.active)
		{
			mask |= EUIPanel.Miner;
		}
		if (this.generatorWindow != null && this.generatorWindow.active)
		{
			mask |= EUIPanel.PowerGenerator;
		}
		if (this.techTree != null && this.techTree.active)
		{
			mask |= EUIPanel.TechTree;
		}
		if (this.replicator != null && this.replicator.active)
		{
			mask |= EUIPanel.Replicator;
		}
		if (this.statWindow != null && this.statWindow.active)
		{
			mask |= EUIPanel.Statistics;
		}
		if (this.dysonEditor != null && this.dysonEditor.active)
		{
			mask |= EUIPanel.DysonEditor;
		}
		UIGame.uiPanelActiveMask = mask;
	}

	/// <summary>
	/// Panel hotkeys; none act while typing.
	/// </summary>
	private void HandleKeys()
	{
		if (VFInput.inputing)
		{
			return;
		}
		if (VFInput._hideUI && this.canvasGroup != null)
		{
			this.canvasGroup.alpha = (this.canvasGroup.alpha > 0f) ? 0f : 1f;
		}
		if (VFInput._showFPS && this.fpsStat != null)
		{
			if (this.fpsStat.active)
			{
				this.fpsStat._Close();
			}
			else
			{
				this.fpsStat._Open();
			}
		}
		bool entityWindowOpen = this.entityWindows.Exists((ManualBehaviour window) => window.active);
		if (VFInput._closePanelE && entityWindowOpen)
		{
			// An entity window shows the inventory inside it, so E closes the window instead of
			// toggling the inventory.
			foreach (ManualBehaviour window in this.entityWindows)
			{
				window._Close();
			}
		}
		else if (VFInput._openInventoryPanel)
		{
			this.On_E_Switch();
		}
		else if (VFInput._openReplicatorPanel)
		{
			this.On_F_Switch();
		}
		else if (VFInput._openMechaPanel)
		{
			this.On_C_Switch();
		}
		else if (VFInput._openProductionPanel)
		{
			this.On_P_Switch();
		}
		else if (VFInput._openTechTree)
		{
			this.On_T_Switch();
		}
		else if (VFInput._openDetailFunc)
		{
			this.On_H_Switch();
		}
		else if (VFInput._openPlanetView)
		{
			this.On_M_Switch();
		}
		else if (VFInput._openStarmap)
		{
			this.On_V_Switch();
		}
		else if (VFInput._openDysonEditor)
		{
			this.On_Y_Switch();
		}
		else if (VFInput._openBlueprintLibrary)
		{
			this.ToggleBlueprintBrowser();
		}
		else if (VFInput._zScreenKey && this.zScreen != null)
		{
			if (this.zScreen.active)
			{
				this.zScreen._Close();
			}
			else if (this.player.isAlive)
			{
				this.zScreen._Open();
			}
		}
	}

	/// <summary>
	/// Escape closes the innermost thing first and opens the pause menu only when nothing else
	/// was open.
	/// </summary>
	private void OnEscape()
	{
		if (UIMessageBox.CloseTopMessage())
		{
			return;
		}
		if (this.gridSplit != null && this.gridSplit.active)
		{
			this.CloseGridSplit();
			return;
		}
		if (this.escMenu != null && this.escMenu.active)
		{
			this.escMenu._Close();
			GameMain.Resume();
			return;
		}
		if (this.isAnyFunctionWindowActive)
		{
			this.ShutAllFunctionWindow();
			this.ShutPlayerInventory();
			return;
		}
		if (this.dysonEditor != null && this.dysonEditor.active)
		{
			this.dysonEditor._Close();
			return;
		}
		if (this.techTree != null && this.techTree.active)
		{
			this.techTree._Close();
			return;
		}
		if (this.starmap != null && this.starmap.active)
		{
			this.starmap.FadeOut();
			return;
		}
		if (this.globemap != null && this.globemap.active)
		{
			this.globemap.FadeOut();
			return;
		}
		if (this.zScreen != null && this.zScreen.active)
		{
			this.zScreen._Close();
			return;
		}
		if (this.escMenu != null)
		{
			GameMain.Pause();
			this.escMenu._Open();
		}
	}

	private void ToggleWindow(ManualBehaviour window)
	{
		if (window == null)
		{
			return;
		}
		if (window.active)
		{
			window._Close();
			return;
		}
		this.ShutAllFunctionWindow();
		window._Open();
	}

	/// <summary>Inventory (E).</summary>
	public void On_E_Switch()
	{
		if (this.inventoryWindow == null)
		{
			return;
		}
		if (this.inventoryWindow.active)
		{
			this.inventoryWindow._Close();
		}
		else
		{
			this.inventoryWindow._Open();
		}
	}

	/// <summary>Replicator (F), shown beside the inventory.</summary>
	public void On_F_Switch()
	{
		if (this.replicator == null)
		{
			return;
		}
		if (this.replicator.active)
		{
			this.replicator._Close();
			return;
		}
		this.ShutAllFunctionWindow();
		this.replicator._Open();
	}

	/// <summary>Mecha window (C).</summary>
	public void On_C_Switch()
	{
		this.ToggleWindow(this.mechaWindow);
	}

	/// <summary>Production statistics (P).</summary>
	public void On_P_Switch()
	{
		this.ToggleWindow(this.statWindow);
	}

	/// <summary>Tech tree (T), a full-screen view that closes the windows under it.</summary>
	public void On_T_Switch()
	{
		if (this.techTree == null)
		{
			return;
		}
		if (this.techTree.active)
		{
			this.techTree._Close();
			return;
		}
		this.ShutAllFunctionWindow();
		this.ShutPlayerInventory();
		this.techTree._Open();
	}

	/// <summary>Detail function buttons of the menu bar (H).</summary>
	public void On_H_Switch()
	{
		if (this.gameMenu != null && this.gameMenu.detailFuncGroup != null)
		{
			GameObject group = this.gameMenu.detailFuncGroup.gameObject;
			group.SetActive(!group.activeSelf);
		}
	}

	/// <summary>Planet view (M): fades the globe view in or out.</summary>
	public void On_M_Switch()
	{
		if (this.globemap == null)
		{
			return;
		}
		if (this.globemap.active)
		{
			this.globemap.FadeOut();
		}
		else if (this.player != null && this.player.planetData != null && (this.starmap == null || !this.starmap.active))
		{
			this.globemap.FadeIn();
		}
	}

	/// <summary>Starmap (V).</summary>
	public void On_V_Switch()
	{
		if (this.starmap == null)
		{
			return;
		}
		if (this.starmap.active)
		{
			this.starmap.FadeOut();
			return;
		}
		this.OpenStarmap();
	}

	/// <summary>Dyson sphere editor (Y).</summary>
	public void On_Y_Switch()
	{
		if (this.dysonEditor == null)
		{
			return;
		}
		if (this.dysonEditor.active)
		{
			this.dysonEditor._Close();
		}
		else
		{
			this.OpenDysonEditor();
		}
	}

	private void OpenStarmap()
	{
		this.ShutAllFunctionWindow();
		if (this.globemap != null && this.globemap.active)
		{
			this.globemap._Close();
		}
		this.starmap.FadeIn();
	}

	/// <summary>
	/// Zooming out of the globe view leaves it for the starmap.
	/// </summary>
	public void OpenStarmapWithCurrentLocation()
	{
		if (this.starmap != null && !this.starmap.active)
		{
			this.OpenStarmap();
		}
	}

	public void StarmapChangingToMilkyWay()
	{
		if (this.starmap != null)
		{
			this.starmap.ChangingToMilkyWay();
		}
	}

	public void OpenDysonEditor()
	{
		if (this.dysonEditor == null)
		{
			return;
		}
		this.ShutAllFunctionWindow();
		this.ShutPlayerInventory();
		this.dysonEditor._Open();
	}

	public void ToggleVeinDistributionDetail()
	{
		this.dfVeinOn = !this.dfVeinOn;
	}

	public void ToggleStarGuideDetail()
	{
		this.dfSpaceGuideOn = !this.dfSpaceGuideOn;
	}

	public void OpenProductionWindow()
	{
		if (this.statWindow != null && !this.statWindow.active)
		{
			this.ShutAllFunctionWindow();
			this.statWindow._Open();
		}
	}

	public void OpenTutorialWindow(int tutorialId)
	{
		if (this.tutorialWindow == null)
		{
			return;
		}
		this.ShutAllFunctionWindow();
		this.tutorialWindow._Open();
		if (tutorialId > 0)
		{
			this.tutorialWindow.tutorialId = tutorialId;
		}
	}

	public void OpenBlueprintBrowser()
	{
		if (this.blueprintBrowser != null && !this.blueprintBrowser.active)
		{
			this.ShutAllFunctionWindow();
			this.blueprintBrowser._Open();
		}
	}

	public void ToggleBlueprintBrowser()
	{
		if (this.blueprintBrowser == null)
		{
			return;
		}
		if (this.blueprintBrowser.active)
		{
			this.blueprintBrowser._Close();
		}
		else
		{
			this.OpenBlueprintBrowser();
		}
	}

	/// <summary>
	/// Opens the replicator with the recipe that makes the item picked.
	/// </summary>
	public void FocusOnReplicate(int itemId)
	{
		if (this.replicator == null)
		{
			return;
		}
		if (!this.replicator.active)
		{
			this.ShutAllFunctionWindow();
			this.replicator._Open();
		}
		this.replicator.SetSelectedItem(itemId);
	}

	public void RequestAdvisorTip(int id)
	{
		if (this.advisorTip != null)
		{
			this.advisorTip.RequestAdvisorTip(id);
		}
	}

	/// <summary>
	/// Closes every function and entity window (the inventory stays; ShutPlayerInventory closes
	/// it) and the pop-up pickers over them.
	/// </summary>
	public void ShutAllFunctionWindow()
	{
		if (this.functionWindows == null)
		{
			return;
		}
		foreach (ManualBehaviour window in this.functionWindows)
		{
			if (window != this.inventoryWindow)
			{
				window._Close();
			}
		}
		foreach (ManualBehaviour window in this.entityWindows)
		{
			window._Close();
		}
		this.SendAllHindersToBack();
	}

	public void ShutPlayerInventory()
	{
		if (this.inventoryWindow != null)
		{
			this.inventoryWindow._Close();
		}
	}

	/// <summary>
	/// Closes the pop-up pickers and the split slider, which would otherwise stand in front of
	/// the panel the player has just clicked.
	/// </summary>
	public void SendAllHindersToBack()
	{
		if (this.itemPicker != null && this.itemPicker.active)
		{
			UIItemPicker.Close();
		}
		if (this.recipePicker != null && this.recipePicker.active)
		{
			UIRecipePicker.Close();
		}
		if (this.signalPicker != null && this.signalPicker.active)
		{
			UISignalPicker.Close();
		}
		if (this.color256Picker != null && this.color256Picker.active)
		{
			UIColor256Picker.Close();
		}
		if (this.lootFilter != null && this.lootFilter.active)
		{
			UILootFilter.Close();
		}
		if (this.gridSplit != null && this.gridSplit.active)
		{
			this.CloseGridSplit();
		}
	}

	/// <summary>
	/// Opens the split slider for count items of itemId at the screen position, one stack being
	/// the item's stack size.
	/// </summary>
	public void OpenGridSplit(int itemId, int count, Vector3 screenPos)
	{
		if (this.gridSplit == null)
		{
			return;
		}
		this.gridSplit._Close();
		ItemProto itemProto = LDB.items.Select(itemId);
		this.gridSplit.maxCount = count;
		this.gridSplit.stackCount = (itemProto != null && itemProto.StackSize > 0) ? itemProto.StackSize : 1;
		RectTransform rect = this.gridSplit.transform as RectTransform;
		if (rect != null && rect.parent is RectTransform parentRect && UIRoot.ScreenPointIntoRect(screenPos, parentRect, out Vector2 rectPoint))
		{
			rect.anchoredPosition = rectPoint;
		}
		this.gridSplit._Open();
	}

	/// <summary>
	/// Closes the split slider and returns the count it was set to (0 when it was not open).
	/// </summary>
	public int CloseGridSplit()
	{
		if (this.gridSplit == null || !this.gridSplit.active)
		{
			return 0;
		}
		int value = this.gridSplit.value;
		this.gridSplit._Close();
		return value;
	}

	public void OpenBeltBuildTip()
	{
		if (this.beltBuildTip != null)
		{
			this.beltBuildTip._Open();
		}
	}

	public void CloseBeltBuildTip()
	{
		if (this.beltBuildTip != null)
		{
			this.beltBuildTip._Close();
		}
	}

	public void OpenInserterBuildTip()
	{
		if (this.inserterBuildTip != null)
		{
			this.inserterBuildTip._Open();
		}
	}

	public void CloseInserterBuildTip()
	{
		if (this.inserterBuildTip != null)
		{
			this.inserterBuildTip._Close();
		}
	}

	/// <summary>
	/// The galaxy view replaces the game UI; it is hidden, not freed, and comes back as it was.
	/// </summary>
	public void OnEnterToMilkyWay()
	{
		if (this.canvasGroup != null)
		{
			this.canvasGroup.alpha = 0f;
		}
	}

	public void OnExitFromMilkyWay()
	{
		if (this.canvasGroup != null)
		{
			this.canvasGroup.alpha = 1f;
		}
		if (this.starmap != null)
		{
			this.starmap.OnExitFromMilkyWay();
		}
	}

	/// <summary>
	/// The mecha editor covers the game UI: windows close and the UI is hidden until it exits.
	/// </summary>
	public void OnEnterToMechaEditor()
	{
		this.ShutAllFunctionWindow();
		this.ShutPlayerInventory();
		if (this.canvasGroup != null)
		{
			this.canvasGroup.alpha = 0f;
		}
	}

	public void OnExitFromMechaEditor()
	{
		if (this.canvasGroup != null)
		{
			this.canvasGroup.alpha = 1f;
		}
	}

	/// <summary>
	/// A click on the Dark Fog communicator in space opens its window.
	/// </summary>
	private void OnPlayerDoodadClicked(int doodadId)
	{
		if (doodadId == DoodadProto.kDFCommunicatorID && this.dfCommunicatorWindow != null)
		{
			this.dfCommunicatorWindow._Open();
		}
	}

	/// <summary>
	/// Inspecting an entity opens the window of its first matching component; inspecting nothing
	/// (or anything else) closes the entity windows.
	/// </summary>
	private void OnPlayerInspecteeChange(EObjectType objType, int objId)
	{
		foreach (ManualBehaviour window in this.entityWindows)
		{
			window._Close();
		}
		PlanetFactory factory = this.player.factory;
		if (objType != EObjectType.Entity || objId <= 0 || factory == null || objId >= factory.entityCursor)
		{
			return;
		}
		ref EntityData entity = ref factory.entityPool[objId];
		if (entity.id != objId)
		{
			return;
		}
		if (entity.stationId > 0 && this.stationWindow != null)
		{
			this.stationWindow.stationId = entity.stationId;
			this.stationWindow._Open();
		}
		else if (entity.assemblerId > 0 && this.assemblerWindow != null)
		{
			this.assemblerWindow.assemblerId = entity.assemblerId;
			this.assemblerWindow._Open();
		}
		else if (entity.minerId > 0 && this.minerWindow != null)
		{
			this.minerWindow.minerId = entity.minerId;
			this.minerWindow._Open();
		}
		else if (entity.fractionatorId > 0 && this.fractionatorWindow != null)
		{
			this.fractionatorWindow.fractionatorId = entity.fractionatorId;
			this.fractionatorWindow._Open();
		}
		else if (entity.labId > 0 && this.labWindow != null)
		{
			this.labWindow.labId = entity.labId;
			this.labWindow._Open();
		}
		else if (entity.ejectorId > 0 && this.ejectorWindow != null)
		{
			this.ejectorWindow.ejectorId = entity.ejectorId;
			this.ejectorWindow._Open();
		}
		else if (entity.siloId > 0 && this.siloWindow != null)
		{
			this.siloWindow.siloId = entity.siloId;
			this.siloWindow._Open();
		}
		else if (entity.turretId > 0 && this.turretWindow != null)
		{
			this.turretWindow.turretId = entity.turretId;
			this.turretWindow._Open();
		}
		else if (entity.fieldGenId > 0 && this.fieldGeneratorWindow != null)
		{
			this.fieldGeneratorWindow.fGenId = entity.fieldGenId;
			this.fieldGeneratorWindow._Open();
		}
		else if (entity.powerGenId > 0 && this.generatorWindow != null)
		{
			this.generatorWindow.generatorId = entity.powerGenId;
			this.generatorWindow._Open();
		}
		else if (entity.powerExcId > 0 && this.exchangerWindow != null)
		{
			this.exchangerWindow.exchangerId = entity.powerExcId;
			this.exchangerWindow._Open();
		}
		else if (entity.powerAccId > 0 && this.accumulatorWindow != null)
		{
			this.accumulatorWindow.accId = entity.powerAccId;
			this.accumulatorWindow._Open();
		}
		else if (entity.powerNodeId > 0 && this.powerNodeWindow != null)
		{
			this.powerNodeWindow.nodeId = entity.powerNodeId;
			this.powerNodeWindow._Open();
		}
		else if (entity.storageId > 0 && this.storageWindow != null)
		{
			this.storageWindow.storageId = entity.storageId;
			this.storageWindow._Open();
		}
		else if (entity.tankId > 0 && this.tankWindow != null)
		{
			this.tankWindow.tankId = entity.tankId;
			this.tankWindow._Open();
		}
		else if (entity.splitterId > 0 && this.splitterWindow != null)
		{
			this.splitterWindow.splitterId = entity.splitterId;
			this.splitterWindow._Open();
		}
		else if (entity.inserterId > 0 && this.inserterWindow != null)
		{
			this.inserterWindow.inserterId = entity.inserterId;
			this.inserterWindow._Open();
		}
		else if (entity.spraycoaterId > 0 && this.spraycoaterWindow != null)
		{
			this.spraycoaterWindow.spraycoaterId = entity.spraycoaterId;
			this.spraycoaterWindow._Open();
		}
		else if (entity.speakerId > 0 && this.speakerPanel != null)
		{
			this.speakerPanel.speakerId = entity.speakerId;
			this.speakerPanel._Open();
		}
		else if (entity.beltId > 0 && this.beltWindow != null)
		{
			this.beltWindow.beltId = entity.beltId;
			this.beltWindow._Open();
		}
	}
}
