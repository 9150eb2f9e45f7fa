/*
 * Shows one fleet in the mecha window: a title lettered from fleetIndex, a loaded-to-capacity
 * count, and one UIMechaFighterEntry per fighter slot. _OnOpen clones the template fighter entry
 * for each slot, and _OnClose frees and destroys the clones. Each update recomputes how many slots
 * are unlocked and pushes that count into every child before updating it. The config button
 * toggles mechaWindow.fleetConfigIndex, with space fleets numbered after all ground fleets, and a
 * deployed fleet cannot be configured.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIMechaFleetEntry : ManualBehaviour
{
    protected override void _OnCreate()
    {
        this.fighterEntries = new List<UIMechaFighterEntry>();
    }

    protected override void _OnDestroy()
    {
        if (this.fighterEntries != null)
        {
            this.fighterEntries = null;
        }
    }

    protected override bool _OnInit()
    {
        this.gameData = (this.data as GameData);
        this.mecha = this.gameData.mainPlayer.mecha;
        if (this.isSpace)
        {
            this.fleet = this.mecha.spaceCombatModule.moduleFleets[this.fleetIndex];
        }
        else
        {
            this.fleet = this.mecha.groundCombatModule.moduleFleets[this.fleetIndex];
        }
        return true;
    }

    protected override void _OnFree()
    {
        this.gameData = null;
        this.mecha = null;
        this.mechaWindow = null;
        this.fleetIndex = 0;
        this.isSpace = false;
    }

    protected override void _OnRegEvent()
    {
        this.configBtn.onMouseDown += this.OnConfigButtonClick;
    }

    protected override void _OnUnregEvent()
    {
        this.configBtn.onMouseDown -= this.OnConfigButtonClick;
    }

    protected override void _OnOpen()
    {
        if (this.isSpace)
        {
            this.fleet = this.mecha.spaceCombatModule.moduleFleets[this.fleetIndex];
        }
        else
        {
            this.fleet = this.mecha.groundCombatModule.moduleFleets[this.fleetIndex];
        }
        ModuleFighter[] fighters = this.fleet.fighters;
        for (int i = 0; i < fighters.Length; i++)
        {
            UIMechaFighterEntry uimechaFighterEntry = UnityEngine.Object.Instantiate<UIMechaFighterEntry>(this.fighterEntry, this.fighterEntry.transform.parent);
            uimechaFighterEntry._Create();
            // fleetIndex and fighterIndex must be set before _Init, which looks up the fighter
            // from them. isSpace selects whether these entries read the space or ground fleet.
            uimechaFighterEntry.isSpace = this.isSpace;
            uimechaFighterEntry.fleetIndex = this.fleetIndex;
            uimechaFighterEntry.fighterIndex = i;
            uimechaFighterEntry._Init(this.gameData);
            // SetTrans runs after _Init because it reads the fighter's row, column and size.
            uimechaFighterEntry.SetTrans();
            uimechaFighterEntry._Open();
            this.fighterEntries.Add(uimechaFighterEntry);
        }
    }

    protected override void _OnClose()
    {
        for (int i = 0; i < this.fighterEntries.Count; i++)
        {
            // Each clone is freed and then destroyed, and the list is emptied, so the next _OnOpen
            // rebuilds the entries from the current fleet.
            this.fighterEntries[i]._Free();
            this.fighterEntries[i]._Destroy();
        }
        this.fighterEntries.Clear();
    }

    protected override void _OnUpdate()
    {
        if (this.isSpace)
        {
            this.fleet = this.mecha.spaceCombatModule.moduleFleets[this.fleetIndex];
        }
        else
        {
            this.fleet = this.mecha.groundCombatModule.moduleFleets[this.fleetIndex];
        }
        // Letters the fleet from 65: index 0 gives A, index 1 gives B.
        char c = (char)(this.fleetIndex + 65);
        this.titleText.text = string.Format("编队标题".Translate(), c);
        // A fleetId above zero means the fleet is deployed, and the title is highlighted.
        this.titleBg.color = ((this.fleet.fleetId > 0) ? this.titleHighlightColor : this.titleNormalColor);
        int num;
        if (this.isSpace)
        {
            // Space fleet
            ModuleFighter[] fighters = this.fleet.fighters;
            num = fighters.Length;
            int num2 = 0;
            for (int i = 0; i < fighters.Length; i++)
            {
                // Small slots take one port and large slots take four. The unlocked count stops at
                // the first slot whose running total exceeds the space port count. With 6 ports
                // and sizes Large, Small, Small, Large, the totals are 4, 5, 6 and 10, so 3 slots
                // are unlocked. If no total exceeds the count, every slot is unlocked.
                switch (fighters[i].size)
                {
                    // Small
                    case ECraftSize.Small:
                        num2++;
                        break;
                    // Large
                    case ECraftSize.Large:
                        num2 += 4;
                        break;
                }
                if (num2 > this.gameData.history.spaceFleetPortCount)
                {
                    num = i;
                    break;
                }
            }
            this.countText.text = string.Format("{0}<color=#fff2><size=12> / {1}</size></color>", this.fleet.fighterCount, num);
        }
        else
        {
            // Ground fleet
            num = this.gameData.history.groundFleetPortCount;
            this.countText.text = string.Format("{0}<color=#fff2><size=12> / {1}</size></color>", this.fleet.fighterCount, num);
        }
        for (int j = 0; j < this.fighterEntries.Count; j++)
        {
            // unlockedFighterCount must be set before _Update, which uses it for locking.
            this.fighterEntries[j].unlockedFighterCount = num;
            this.fighterEntries[j]._Update();
        }

        // If fleet is being used in combat, prevent reconfiguring
        if (this.fleet.fleetId > 0)
        {
            this.configBtn.button.interactable = false;
            // Space fleets are numbered after every ground fleet: with 2 ground fleets, space
            // fleet 0 is 2. If the window is configuring this now-deployed fleet, that
            // configuration is closed.
            int activeFleetIndex = this.isSpace ? (this.fleetIndex + this.mecha.groundCombatModule.moduleFleets.Length) : this.fleetIndex;
            if (this.mechaWindow.fleetConfigIndex == activeFleetIndex)
            {
                this.mechaWindow.fleetConfigIndex = -1;
                return;
            }
        }
        else
        {
            this.configBtn.button.interactable = true;
        }
    }

    protected override void _OnLateUpdate()
    {
    }

    public void OnConfigButtonClick(int obj, PointerEventData.InputButton mouseButton)
    {
        // Clicking the config button of the fleet already being configured closes it; any other
        // fleet's button switches the window to that fleet.
        int num = this.isSpace ? (this.fleetIndex + this.mecha.groundCombatModule.moduleFleets.Length) : this.fleetIndex;
        if (this.mechaWindow.fleetConfigIndex == num)
        {
            this.mechaWindow.fleetConfigIndex = -1;
            return;
        }
        this.mechaWindow.fleetConfigIndex = num;
    }

    public void SetTrans(bool withSwitchGroup)
    {
        // Rows repeat every 4 fleets, 56 units apart, and start lower when a switch group is
        // shown: fleetIndex 5 with the switch group gives y = -37 - 56 = -93.
        int num = withSwitchGroup ? -37 : -5;
        this.rectTrans.anchoredPosition = new Vector2(this.rectTrans.anchoredPosition.x, (float)(num - this.fleetIndex % 4 * 56));
    }

    public GameData gameData;

    public Mecha mecha;

    public ModuleFleet fleet;

    public UIMechaWindow mechaWindow;

    [SerializeField]
    public RectTransform rectTrans;

    [SerializeField]
    public Text titleText;

    [SerializeField]
    public Text countText;

    [SerializeField]
    public Image titleBg;

    [SerializeField]
    public Color titleNormalColor;

    [SerializeField]
    public Color titleHighlightColor;

    [SerializeField]
    public UIMechaFighterEntry fighterEntry;

    [SerializeField]
    public UIButton configBtn;

    public bool isSpace;

    public int fleetIndex;

    public int fleetProtoId;

    private List<UIMechaFighterEntry> fighterEntries;
}
