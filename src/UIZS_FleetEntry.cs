/*
 * Drives one fleet row of a fleet panel, bound to either the space or the ground combat module by
 * isSpace and to one fleet by fleetIndex. Both fields must be set before init and open, because
 * init copies fleetIndex into the fighter entries it clones and open reads the fleet's fighters
 * array. Each update rereads the fleet and refreshes the title, dispatch highlight, command
 * banner, enable toggle and count text, then hands the unlocked count to every fighter entry. Left
 * click launches, dispatches or toggles command of the fleet, and right click recycles it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIZS_FleetEntry : ManualBehaviour
{
    public GameData gameData;
    public Mecha mecha;
    public ModuleFleet moduleFleet;
    public UIZS_FleetPanel fleetPanel;

    [SerializeField]
    public RectTransform rectTrans;
    [SerializeField]
    public Text titleText;
    [SerializeField]
    public Text countText;
    [SerializeField]
    public UIButton enableFleetButton;
    [SerializeField]
    public Image fleetEnableOnImage;
    [SerializeField]
    public Image fleetEnableOffImage;
    [SerializeField]
    public UIButton commandButton;
    [SerializeField]
    public GameObject commandBanner;
    [SerializeField]
    public TranslucentImage entryBgImage;
    [SerializeField]
    public Color entryBgNormalColor;
    [SerializeField]
    public Color entryBgDispatchColor;
    [SerializeField]
    public Color entryBgRecycleColor;
    [SerializeField]
    public UIZS_FighterEntry fighterEntry;

    public bool isSpace;

    /// <summary>
    /// Dispatch state seen on the previous update, so commandButton.updating is set only on the
    /// frame the state changes.
    /// </summary>
    public bool previousDispatch;
    /// <summary>
    /// Index into moduleFleets of the chosen module; it also picks the title letter and the row's
    /// vertical offset.
    /// </summary>
    public int fleetIndex;
    public int fleetProtoId;

    /// <summary>
    /// Holds the twelve fighter entries cloned in _OnInit; it is created once in _OnCreate and
    /// emptied, not replaced, in _OnFree.
    /// </summary>
    List<UIZS_FighterEntry> fighterEntries;

    protected override void _OnCreate()
    {
        fighterEntries = new List<UIZS_FighterEntry>();
    }

    protected override void _OnDestroy()
    {
        if (fighterEntries != null)
        {
            fighterEntries = null;
        }
    }

    protected override bool _OnInit()
    {
        // data must be a GameData with a main player, or the next line throws.
        gameData = data as GameData;
        mecha = gameData.mainPlayer.mecha;

        // The count of twelve is fixed here and again in _OnOpen and _OnClose, which index entries
        // 0 to 11, so all three loops must agree.
        for (int i = 0; i < 12; i++)
        {
            // Each clone is parented next to the template entry, under the same transform.
            var entry = Instantiate(fighterEntry, fighterEntry.transform.parent);
            entry._Create();
            entry.fleetIndex = fleetIndex;
            entry.fighterIndex = i;
            entry._Init(gameData);
            fighterEntries.Add(entry);
        }

        return true;
    }

    protected override void _OnFree()
    {
        // Each entry is freed before it is destroyed, and the list is then cleared so a later
        // _OnInit appends a new set of twelve.
        for (int i = 0; i < fighterEntries.Count; i++)
        {
            fighterEntries[i]._Free();
            fighterEntries[i]._Destroy();
        }
        fighterEntries.Clear();

        gameData = null;
        mecha = null;
        fleetPanel = null;
        fleetIndex = 0;
        isSpace = false;
    }

    protected override void _OnRegEvent()
    {
        enableFleetButton.onClick += OnFleetEnableButtonClick;
        commandButton.onClick += OnCommandButtonClick;
        commandButton.onRightClick += OnCommandButtonRightClick;
    }

    protected override void _OnUnregEvent()
    {
        enableFleetButton.onClick -= OnFleetEnableButtonClick;
        commandButton.onClick -= OnCommandButtonClick;
        commandButton.onRightClick -= OnCommandButtonRightClick;
    }

    protected override void _OnOpen()
    {
        // Slots beyond the fleet's fighters array are closed, so a fleet with 5 fighters opens
        // entries 0 to 4 and closes 5 to 11.
        for (int i = 0; i < 12; i++)
        {
            if (isSpace)
            {
                if (i < mecha.spaceCombatModule.moduleFleets[fleetIndex].fighters.Length)
                {
                    fighterEntries[i].SetTrans();
                    fighterEntries[i]._Open();
                }
                else
                {
                    fighterEntries[i]._Close();
                }
            }
            else
            {
                if (i < mecha.groundCombatModule.moduleFleets[fleetIndex].fighters.Length)
                {
                    fighterEntries[i].SetTrans();
                    fighterEntries[i]._Open();
                }
                else
                {
                    fighterEntries[i]._Close();
                }
            }
        }
    }

    protected override void _OnClose()
    {
        for (int i = 0; i < 12; i++)
        {
            fighterEntries[i]._Close();
        }
    }

    protected override void _OnUpdate()
    {
        // The fleet is looked up again every frame, so a change to isSpace or fleetIndex shows on
        // the next update.
        moduleFleet = isSpace ? mecha.spaceCombatModule.moduleFleets[fleetIndex] : mecha.groundCombatModule.moduleFleets[fleetIndex];

        // Adds the code of 'A', so index 0 gives A and index 2 gives C.
        char c = (char)(fleetIndex + 65);

        titleText.text = string.Format(Localization.Translate("编队标题"), c);

        // A fleetId above 0 marks a launched fleet that has a component in a fleets buffer; 0
        // means not launched, as the click handler also assumes.
        if (moduleFleet.fleetId > 0)
        {
            bool dispatch;
            if (isSpace)
            {
                // Space fleets live in the sector's combat space system, while ground fleets live
                // in the combat ground system of the factory at fleetAstroId.
                dispatch = gameData.spaceSector.combatSpaceSystem.fleets.buffer[moduleFleet.fleetId].dispatch;
            }
            else
            {
                dispatch = gameData.spaceSector.skillSystem.astroFactories[moduleFleet.fleetAstroId].combatGroundSystem
                    .fleets.buffer[moduleFleet.fleetId].dispatch;
            }
            // The highlight colour shows whether the launched fleet is dispatched or not.
            commandButton.transitions[0].highlightColorOverride = dispatch ? entryBgDispatchColor : entryBgRecycleColor;
            commandButton.highlighted = true;

            // updating is raised only when the dispatch state differs from the one stored last
            // frame.
            if (previousDispatch != dispatch)
            {
                commandButton.updating = true;
                previousDispatch = dispatch;
            }
        }
        else
        {
            commandButton.highlighted = false;
        }

        commandBanner.SetActive(moduleFleet.inCommand);

        // The button highlight mirrors fleetEnabled, and the on and off images follow the
        // highlight.
        enableFleetButton.highlighted = isSpace ? mecha.spaceCombatModule.moduleFleets[fleetIndex].fleetEnabled : mecha.groundCombatModule.moduleFleets[fleetIndex].fleetEnabled;

        fleetEnableOnImage.gameObject.SetActive(enableFleetButton.highlighted);
        fleetEnableOffImage.gameObject.SetActive(!enableFleetButton.highlighted);

        int count;

        // For space fleets, slot cost is added fighter by fighter (Small 1, Large 4, any other
        // size 0), and the first fighter that pushes the total past spaceFleetPortCount sets count
        // to its index. With 6 ports and sizes Large, Small, Large the totals are 4, 5, 9, so
        // count becomes 2; if the total never goes past the ports, count stays fighters.Length.
        if (isSpace)
        {
            var fighters = moduleFleet.fighters;
            count = fighters.Length;
            int occupiedSlotCount = 0;
            for (int i = 0; i < fighters.Length; i++)
            {
                switch (fighters[i].size)
                {
                    case ECraftSize.Small:
                        occupiedSlotCount++;
                        break;
                    case ECraftSize.Large:
                        occupiedSlotCount += 4;
                        break;
                }

                if (occupiedSlotCount > gameData.history.spaceFleetPortCount)
                {
                    count = i;
                    break;
                }
            }
            // Shows current fighters over the limit, with the limit in a dimmed rich-text colour.
            countText.text = $"{moduleFleet.fighterCount}<color=#fff2>/{count}</color>";
        }
        else
        {
            // Ground fleets use the ground port count as the limit directly.
            count = gameData.history.groundFleetPortCount;
            countText.text = $"{moduleFleet.fighterCount}<color=#fff2>/{count}</color>";
        }
            

        for (int i = 0; i < fighterEntries.Count; i++)
        {
            // The limit is set on each fighter entry before its update runs.
            fighterEntries[i].unlockedFighterCount = count;
            fighterEntries[i]._Update();
        }
    }

    public void SetTrans(float entriesOffset)
    {
        // Rows are 56 units apart, so fleetIndex 2 with an offset of 0 gives a y of -112.
        rectTrans.anchoredPosition = new Vector2(rectTrans.anchoredPosition.x, entriesOffset - fleetIndex * 56);
    }

    private void OnFleetEnableButtonClick(int obj)
    {
        // Disabling a fleet also removes it at once through RemoveFleetDirectly; enabling only
        // sets the flag.
        var combatModule = isSpace ? mecha.spaceCombatModule : mecha.groundCombatModule;

        combatModule.moduleFleets[fleetIndex].fleetEnabled = !combatModule.moduleFleets[fleetIndex].fleetEnabled;

        if (!combatModule.moduleFleets[fleetIndex].fleetEnabled)
        {
            combatModule.RemoveFleetDirectly(fleetIndex);
        }
    }

    /// <summary>
    /// One click moves a fleet through a cycle: an unlaunched fleet is launched after checks, a
    /// launched but undispatched fleet is dispatched and taken into command, and a dispatched fleet
    /// has inCommand toggled, with its order cancelled when command is dropped.
    /// </summary>
    private void OnCommandButtonClick(int obj)
    {
        if (isSpace)
        {
            // Taken by ref so writes to inCommand go to the element held in moduleFleets.
            ref var fleet = ref mecha.spaceCombatModule.moduleFleets[fleetIndex];

            if (mecha.spaceCombatModule.moduleEnabled && fleet.fleetEnabled)
            {
                if (fleet.fleetId == 0)
                {
                    if (mecha.spaceCombatModule.FleetHasFighter(fleetIndex))
                    {
                        // When this launch condition fails for a space fleet, nothing is shown
                        // here.
                        if (mecha.CheckLaunchFleetCondition(true))
                        {
                            if (!mecha.EnergyNearEmpty())
                            {
                                // A space launch passes null for the factory, while a ground
                                // launch passes the player's factory.
                                mecha.spaceCombatModule.LaunchFleet(fleetIndex, null, mecha.player);
                                fleet.inCommand = true;
                            }
                            else
                            {
                                UIRealtimeTip.Popup(Localization.Translate("机体能量过低"));
                            }
                        }
                    }
                    else
                    {
                        UIRealtimeTip.Popup(Localization.Translate("编队内缺少战斗机"));
                    }
                }
                else
                {
                    // Taken by ref so setting dispatch changes the component held in the buffer.
                    ref var fleetComponent = ref gameData.spaceSector.combatSpaceSystem.fleets.buffer[fleet.fleetId];
                    if (!fleetComponent.dispatch)
                    {
                        fleetComponent.dispatch = true;
                        fleet.inCommand = true;
                    }
                    else
                    {
                        if (fleet.inCommand)
                        {
                            fleet.inCommand = false;

                            mecha.spaceCombatModule.CancelFleetOrder(fleetIndex);
                        }
                        else
                        {
                            fleet.inCommand = true;
                        }
                    }
                }
            }
            else
            {
                UIRealtimeTip.Popup(Localization.Translate("编队未启用"));
            }
        }
        else
        {
            ref var fleet = ref mecha.groundCombatModule.moduleFleets[fleetIndex];

            if (mecha.groundCombatModule.moduleEnabled && fleet.fleetEnabled)
            {
                if (fleet.fleetId == 0)
                {
                    if (mecha.groundCombatModule.FleetHasFighter(fleetIndex))
                    {
                        if (mecha.CheckLaunchFleetCondition(false))
                        {
                            if (!mecha.EnergyNearEmpty())
                            {
                                mecha.groundCombatModule.LaunchFleet(fleetIndex, mecha.player.factory, mecha.player);
                                fleet.inCommand = true;
                            }
                            else
                            {
                                UIRealtimeTip.Popup(Localization.Translate("机体能量过低"));
                            }
                        }
                        else
                        {
                            UIRealtimeTip.Popup(Localization.Translate("航行模式无法召出"));
                        }
                    }
                    else
                    {
                        UIRealtimeTip.Popup(Localization.Translate("编队内缺少战斗机"));
                    }
                }
                else
                {
                    // A launched ground fleet can be dispatched or commanded only while the
                    // player's factory is on the same planet as the fleet; otherwise the click
                    // does nothing.
                    var remoteFactory = gameData.spaceSector.galaxy.astrosFactory[fleet.fleetAstroId];
                    var facFactory = mecha.player.factory;
                    if (remoteFactory != null && facFactory != null && remoteFactory.planet.astroId == facFactory.planet.astroId)
                    {
                        ref var fleetComponent = ref remoteFactory.combatGroundSystem.fleets.buffer[fleet.fleetId];
                        if (!fleetComponent.dispatch)
                        {
                            fleetComponent.dispatch = true;
                            fleet.inCommand = true;
                        }
                        else
                        {
                            if (fleet.inCommand)
                            {
                                fleet.inCommand = false;

                                mecha.groundCombatModule.CancelFleetOrder(fleetIndex);
                            }
                            else
                            {
                                fleet.inCommand = true;
                            }
                        }
                    }
                }
            }
            else
            {
                UIRealtimeTip.Popup(Localization.Translate("编队未启用"));
            }
        }
    }

    /// <summary>
    /// Right click recycles only a launched fleet (fleetId above 0) whose module and fleet are both
    /// enabled; in any other case it does nothing.
    /// </summary>
    private void OnCommandButtonRightClick(int obj)
    {
        if (isSpace)
        {
            if (mecha.spaceCombatModule.moduleEnabled && mecha.spaceCombatModule.moduleFleets[fleetIndex].fleetEnabled
                && mecha.spaceCombatModule.moduleFleets[fleetIndex].fleetId > 0)
            {
                mecha.spaceCombatModule.RecycleFleet(fleetIndex);
            }
        }
        else
        {
            if (mecha.groundCombatModule.moduleEnabled && mecha.groundCombatModule.moduleFleets[fleetIndex].fleetEnabled
                && mecha.groundCombatModule.moduleFleets[fleetIndex].fleetId > 0)
            {
                mecha.groundCombatModule.RecycleFleet(fleetIndex);
            }
        }
    }
}
