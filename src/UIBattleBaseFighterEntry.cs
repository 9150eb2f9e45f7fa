/*
 * Drives one fighter slot in a battle base's combat module as a clickable UI entry. Initialisation
 * resolves the base, its module, its storage and the slot's fighter from the PlanetFactory passed
 * as data. Each update redraws the icon, the lock state and the HP bar, and closes the type picker
 * when the mouse is pressed outside it. Clicks move fighters between the slot, the player's hand,
 * the base storage and the player package. A pop-out panel of cloned buttons lets the player
 * choose which ground fighter type the slot accepts. Only fleet 0 of the module is ever read or
 * changed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIBattleBaseFighterEntry : ManualBehaviour
{
    public PlanetFactory factory;

    public Player player;

    /// <summary>
    /// Index into the factory's battle base pool; it must be set before _OnInit runs.
    /// </summary>
    public int battleBaseId;

    [SerializeField]
    public RectTransform rectTrans;

    [SerializeField]
    public RectTransform portConfigGroupRectTrans;

    [SerializeField]
    public UIButton fighterButton;

    [SerializeField]
    public UIButton portTypeButton;

    [SerializeField]
    public Image lockedBgImage;

    [SerializeField]
    public Image fighterIconSprite;

    [SerializeField]
    public Image fighterHpFill;

    [SerializeField]
    public Color fighterIconOnColor;

    [SerializeField]
    public Color fighterIconOffColor;

    [SerializeField]
    public Color fullHpColor;

    [SerializeField]
    public Color highHpColor;

    [SerializeField]
    public Color mediumHpColor;

    [SerializeField]
    public Color lowHpColor;

    /// <summary>
    /// Slot index within fleet 0; it must be set before _OnInit runs.
    /// </summary>
    public int fighterIndex;

    /// <summary>
    /// Slots whose index is at or above this count are treated as locked.
    /// </summary>
    public int unlockedFighterCount;

    public ModuleFighter fighter;

    /// <summary>
    /// Holds the clones made by OpenPortConfigPanel, so that ClosePortConfigPanel can unhook and
    /// destroy them.
    /// </summary>
    public List<UIButton> portTypeButtons;

    public BattleBaseComponent battleBase;

    public CombatModuleComponent combatModule;

    public StorageComponent storage;

    protected override void _OnCreate()
    {
        portTypeButtons = new List<UIButton>();
    }

    protected override void _OnDestroy()
    {
        if(portTypeButtons != null) portTypeButtons = null;
    }

    protected override bool _OnInit()
    {
        // The entry expects a PlanetFactory as data; it also needs battleBaseId and fighterIndex
        // to be set before this point.
        factory = data as PlanetFactory;
        player = factory.gameData.mainPlayer;
        battleBase = factory.defenseSystem.battleBases.buffer[battleBaseId];
        combatModule = battleBase.combatModule;
        storage = battleBase.storage;
        fighter = combatModule.moduleFleets[0].fighters[fighterIndex];
        return true;
    }

    protected override void _OnFree()
    {
        factory = null;
        player = null;
        battleBase = null;
        combatModule = null;
        storage = null;
        fighterIndex = 0;
        unlockedFighterCount = 0;
    }

    protected override void _OnRegEvent()
    {
        fighterButton.onClick += OnFighterButtonClick;
        fighterButton.onRightClick += OnFighterButtonRightClick;
    }

    protected override void _OnUnregEvent()
    {
        fighterButton.onClick -= OnFighterButtonClick;
        fighterButton.onRightClick -= OnFighterButtonRightClick;
    }

    protected override void _OnOpen()
    {
    }

    protected override void _OnClose()
    {
    }

    protected override void _OnUpdate()
    {
        // The slot is read again every frame, so the icon and HP bar follow changes made by clicks
        // or by the simulation.
        fighter = combatModule.moduleFleets[0].fighters[fighterIndex];
        var itemProto = LDB.items.Select(fighter.itemId);
        bool locked = fighterIndex >= unlockedFighterCount;
        fighterButton.button.interactable = !locked;
        this.lockedBgImage.enabled = locked;
        if (itemProto != null && !locked)
        {
            fighterIconSprite.sprite = itemProto.iconSprite;
            fighterIconSprite.color = fighter.count > 0 ? fighterIconOnColor : fighterIconOffColor;
        }
        else
        {
            fighterIconSprite.sprite = null;
        }
        fighterIconSprite.enabled = !locked && fighterIconSprite.sprite != null;
        // Clearing the tip item on a locked slot keeps its tooltip empty.
        fighterButton.tips.itemId = locked ? 0 : fighter.itemId;
        fighterHpFill.enabled = fighter.count > 0;
        if (fighter.craftId > 0)
        {
            // A fighter with a craftId has a live craft, and its HP comes from the craft's combat
            // stat.
            if (factory == null) return;
            int num = factory.craftPool[fighter.craftId].combatStatId;
            // A combat stat id of 0 means the craft has no stat record yet, so the bar shows full
            // in highHpColor.
            if (num == 0)
            {
                fighterHpFill.color = this.highHpColor;
                fighterHpFill.fillAmount = 1f;
            }
            else
            {
                var combatStat = factory.gameData.spaceSector.skillSystem.combatStats.buffer[num];
                // A zero maximum would divide by zero, so the method returns here, which also
                // skips the outside-click check below.
                if (combatStat.hpMax == 0) return;
                float num2 = (float)combatStat.hp / (float)combatStat.hpMax;
                // Thresholds split the bar into thirds, e.g. hp 50 of hpMax 120 gives 0.417, which
                // is medium colour with fill 0.417.
                if (num2 > 0.6666667f)
                {
                    fighterHpFill.color = this.highHpColor;
                }
                else if (num2 > 0.33333334f)
                {
                    fighterHpFill.color = this.mediumHpColor;
                }
                else
                {
                    fighterHpFill.color = this.lowHpColor;
                }
                fighterHpFill.fillAmount = num2;
            }
        }
        else
        {
            // A fighter without a craft is docked, so the bar shows full in fullHpColor.
            fighterHpFill.color = this.fullHpColor;
            fighterHpFill.fillAmount = 1f;
        }
        // Any mouse button pressed outside the type picker closes it; presses inside are left to
        // the picker's own buttons.
        if (Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Mouse1) || Input.GetKeyDown(KeyCode.Mouse2))
        {
            var cam = UIRoot.instance.overlayCanvas.worldCamera;
            if (!RectTransformUtility.RectangleContainsScreenPoint(this.portConfigGroupRectTrans, Input.mousePosition, cam))
            {
                ClosePortConfigPanel();
            }
        }
    }

    protected override void _OnLateUpdate()
    {
    }

    /// <summary>
    /// Left click; the action depends on whether the hand is empty, whether the slot holds
    /// fighters, and whether Ctrl is held. Nothing can be taken out while the fleet has a fleetId,
    /// meaning it is deployed.
    /// </summary>
    public void OnFighterButtonClick(int obj)
    {
        bool ctrl = VFInput.control;
        var inhandItemId = player.inhandItemId;
        var inhandItemCount = player.inhandItemCount;
        ref var fleet = ref combatModule.moduleFleets[0];
        bool fighting = fleet.fleetId > 0;
        if (inhandItemCount == 0 || inhandItemId == 0)
        {
            if (fighter.count > 0)
            {
                if (fighting)
                {
                    UIRealtimeTip.Popup("无法取出正在出击的战斗机".Translate());
                    return;
                }
                if (!ctrl)
                {
                    HandTakeOne(fighterIndex);
                    return;
                }
                // With Ctrl held, every unlocked slot holding the same item type is emptied into
                // the hand.
                for (int i = 0; i < unlockedFighterCount; i++)
                {
                    if (fleet.fighters[i].itemId == fighter.itemId)
                    {
                        HandTakeOne(i);
                    }
                }
                return;
            }
            if (!ctrl)
            {
                // An empty slot clicked with an empty hand opens the type picker, and the entry is
                // moved to the last sibling so the picker draws above the neighbouring entries.
                OpenPortConfigPanel();
                this.rectTrans.transform.SetAsLastSibling();
                return;
            }
            if (fighting)
            {
                UIRealtimeTip.Popup("无法取出正在出击的战斗机".Translate());
                return;
            }
            // Ctrl with an empty hand on an empty slot empties every unlocked slot into base
            // storage; whatever storage does not accept goes to the player package.
            for (int i = 0; i < unlockedFighterCount; i++)
            {
                int itemId = 0;
                int itemCount = 0;
                fleet.TakeFighterFromPort(i, ref itemId, ref itemCount);
                if(itemId > 0 && itemCount > 0)
                {
                    int item1 = storage.AddItemStacked(itemId, itemCount, 0, out int _);
                    // Each storage grid's filter is set to the item it now holds.
                    for (int j = 0; j < storage.size; j++) storage.SetFilter(j, storage.grids[j].itemId);
                    // The value returned by AddItemStacked is treated as the amount stored; the
                    // rest is the overflow.
                    itemCount -= item1;
                    if (itemCount > 0)
                    {
                        player.TryAddItemToPackage(itemId, itemCount, 0, true, 0, false);
                    }
                }
            }
        }
        else
        {
            if (fighter.count > 0)
            {
                if (fighting)
                {
                    UIRealtimeTip.Popup("无法取出正在出击的战斗机".Translate());
                    return;
                }
                if (fighter.itemId == inhandItemId)
                {
                    if (!ctrl)
                    {
                        HandTakeOne(fighterIndex);
                        return;
                    }
                    var fighters = fleet.fighters;
                    // This loop runs over every slot in the fleet rather than only the unlocked
                    // ones, unlike the other Ctrl loops.
                    for (int i = 0; i < fighters.Length; i++)
                    {
                        if (fighters[i].itemId == fighter.itemId)
                        {
                            HandTakeOne(i);
                        }
                    }
                }
                else
                {
                    // With a single different fighter in hand, the slot's contents and the hand
                    // are swapped. If the hand item cannot be placed, the taken item id is given
                    // back to the slot through AddFighterToPort.
                    if (inhandItemCount == 1)
                    {
                        int itemId = 0;
                        int itemCount = 0;
                        fleet.TakeFighterFromPort(fighterIndex, ref itemId, ref itemCount);
                        if (HandPutOne(fighterIndex))
                        {
                            // After the swap the hand holds the old fighters with no increment
                            // value.
                            player.SetHandItemId_Unsafe(itemId);
                            player.SetHandItemCount_Unsafe(itemCount);
                            player.SetHandItemInc_Unsafe(0);
                        }
                        else
                        {
                            fleet.AddFighterToPort(fighterIndex, itemId);
                        }
                    }
                    else
                    {
                        int itemId = 0;
                        int itemCount = 0;
                        fleet.TakeFighterFromPort(fighterIndex, ref itemId, ref itemCount);
                        HandPutOne(fighterIndex);
                        HandTakeOne(fighterIndex);
                        fleet.AddFighterToPort(fighterIndex, itemId);
                    }
                }
                return;
            }
            if (!ctrl)
            {
                HandPutOne(fighterIndex);
                return;
            }
            // Ctrl with a loaded hand fills each unlocked empty slot whose type is unset or
            // matches the hand item, one fighter per slot. Once the hand is empty, HandPutOne
            // returns false for the remaining slots.
            for (int i = 0; i < unlockedFighterCount; i++)
            {
                var item = fleet.fighters[i];
                if (item.count == 0)
                {
                    if (item.itemId == 0 || item.itemId == inhandItemId)
                    {
                        HandPutOne(i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Right click does nothing on locked slots. With an empty hand it empties the slot into
    /// storage, overflowing into the package, and then clears its count and type; a slot that is
    /// already empty only has its type cleared. With a loaded hand, the whole hand stack goes to
    /// storage or the package together with its increment value.
    /// </summary>
    public void OnFighterButtonRightClick(int obj)
    {
        if (fighterIndex >= unlockedFighterCount) return;

        var inhandItemId = player.inhandItemId;
        var inhandItemCount = player.inhandItemCount;
        var inhandItemInc = player.inhandItemInc;
        ref var fleet = ref combatModule.moduleFleets[0];
        bool fighting = fleet.fleetId > 0;
        if (inhandItemCount == 0 || inhandItemId == 0)
        {
            if (fighter.count > 0)
            {
                if (fighting)
                {
                    UIRealtimeTip.Popup("无法取出正在出击的战斗机".Translate());
                    return;
                }
                int num = storage.AddItemStacked(fighter.itemId, fighter.count, 0, out int num2);
                for (int i = 0; i < storage.size; i++) storage.SetFilter(i, storage.grids[i].itemId);
                if (fighter.count - num > 0)
                {
                    player.TryAddItemToPackage(fighter.itemId, fighter.count - num, 0, true, 0, false);
                }
                fleet.fighters[fighterIndex].count = 0;
                fleet.SetItemId(fighterIndex, 0);
                return;
            }
            if (fighter.itemId > 0)
            {
                fleet.SetItemId(fighterIndex, 0);
                return;
            }
        }
        else
        {
            int item1 = storage.AddItemStacked(inhandItemId, inhandItemCount, inhandItemInc, out int _);
            for (int i = 0; i < storage.size; i++) storage.SetFilter(i, storage.grids[i].itemId);
            if (inhandItemCount - item1 > 0)
            {
                player.TryAddItemToPackage(inhandItemId, inhandItemCount - item1, inhandItemInc, true, 0, false);
            }
            player.SetHandItemId_Unsafe(0);
            player.SetHandItemCount_Unsafe(0);
            player.SetHandItemInc_Unsafe(0);
        }
    }

    /// <summary>
    /// Places one fighter from the hand into an empty slot and returns whether it succeeded. An
    /// empty hand is reset to all zeros and gives false, which the swap path and the Ctrl fill loop
    /// rely on.
    /// </summary>
    private bool HandPutOne(int _fighterIndex)
    {
        var inhandItemId = player.inhandItemId;
        var inhandItemCount = player.inhandItemCount;
        if (inhandItemId == 0 || inhandItemCount == 0)
        {
            player.SetHandItemId_Unsafe(0);
            player.SetHandItemCount_Unsafe(0);
            player.SetHandItemInc_Unsafe(0);
            return false;
        }
        ref var fleet = ref combatModule.moduleFleets[0];
        // Callers must only pass a slot whose count is zero.
        Assert.Zero(fleet.fighters[_fighterIndex].count);
        if (fleet.AddFighterToPort(_fighterIndex, inhandItemId))
        {
            var n = player.inhandItemInc;
            // Only the local copy of the count is changed by split_inc; the hand's increment value
            // is reduced by the share of the one fighter removed, and that share is not passed to
            // the port.
            split_inc(ref inhandItemCount, ref n, 1);
            player.AddHandItemCount_Unsafe(-1);
            player.SetHandItemInc_Unsafe(n);
            // Once the last item leaves the hand, the hand's id and increment value are also
            // cleared.
            if (player.inhandItemCount <= 0)
            {
                player.SetHandItemId_Unsafe(0);
                player.SetHandItemCount_Unsafe(0);
                player.SetHandItemInc_Unsafe(0);
            }
            return true;
        }
        // AddFighterToPort rejected the hand item; the tip shown is the one used for items that
        // are not accepted.
        UIRealtimeTip.Popup("只能放入地面战斗机".Translate());
        return false;
    }

    /// <summary>
    /// Moves the slot's fighters into the hand when the hand is empty or holds the same item. If
    /// the hand holds a different item, nothing happens. The local fighter here hides the field of
    /// the same name.
    /// </summary>
    private void HandTakeOne(int _fighterIndex)
    {
        ref var fleet = ref combatModule.moduleFleets[0];
        var fighter = fleet.fighters[_fighterIndex];
        if (fighter.count <= 0 || fighter.itemId <= 0) return;

        if (player.inhandItemCount == 0 || player.inhandItemId == 0)
        {
            int itemId = 0;
            int itemCount = 0;
            fleet.TakeFighterFromPort(_fighterIndex, ref itemId, ref itemCount);
            player.SetHandItemId_Unsafe(itemId);
            player.SetHandItemCount_Unsafe(itemCount);
            player.SetHandItemInc_Unsafe(0);
            return;
        }
        if (player.inhandItemId == fighter.itemId)
        {
            int itemId = 0;
            int itemCount = 0;
            fleet.TakeFighterFromPort(_fighterIndex, ref itemId, ref itemCount);
            // The taken amount is added to the hand stack, and the hand's increment value is left
            // as it was.
            player.SetHandItemCount_Unsafe(player.inhandItemCount + itemCount);
            player.SetHandItemInc_Unsafe(player.inhandItemInc);
        }
    }

    /// <summary>
    /// Builds the picker only when it is hidden, so repeated clicks never duplicate buttons. Each
    /// clone stores its ground fighter item id in data, and that id is what OnPortTypeButtonClick
    /// receives.
    /// </summary>
    public void OpenPortConfigPanel()
    {
        if (!portConfigGroupRectTrans.gameObject.activeSelf)
        {
            int num = ItemProto.kFighterGroundIds.Length;

            for (int i = 0; i < num; i++)
            {
                UIButton instance = UnityEngine.Object.Instantiate(portTypeButton, portTypeButton.transform.parent);
                instance.data = ItemProto.kFighterGroundIds[i];
                instance.tips.itemId = ItemProto.kFighterGroundIds[i];

                (instance.transform as RectTransform).anchoredPosition = new Vector2((instance.transform as RectTransform).anchoredPosition.x + i * 27, (instance.transform as RectTransform).anchoredPosition.y);

                instance.gameObject.SetActive(true);
                instance.onClick += OnPortTypeButtonClick;
                portTypeButtons.Add(instance);

                var item = LDB.items.Select(ItemProto.kFighterGroundIds[i]);
                if (item != null)
                {
                    var sprite = item.iconSprite;
                    // The icon is drawn by the second Image found under the clone; the first one
                    // belongs to the button itself.
                    var img = instance.GetComponentsInChildren<Image>()[1];
                    img.sprite = sprite;
                    img.enabled = sprite != null;
                }
            }
            // Panel width is 5 px plus 27 px per type, e.g. three types give 86 px.
            int num2 = 5 + num * 27;
            portConfigGroupRectTrans.sizeDelta = new Vector2((float)num2, portConfigGroupRectTrans.sizeDelta.y);
            portConfigGroupRectTrans.gameObject.SetActive(true);
        }
    }

    public void ClosePortConfigPanel()
    {
        if (portConfigGroupRectTrans.gameObject.activeSelf)
        {
            // Handlers are removed before each clone is destroyed, and the list is cleared, so the
            // next open starts fresh.
            for (int i = 0; i < this.portTypeButtons.Count; i++)
            {
                UIButton uibutton = this.portTypeButtons[i];
                if (uibutton != null)
                {
                    uibutton.onClick -= OnPortTypeButtonClick;
                    UnityEngine.Object.Destroy(uibutton.gameObject);
                    uibutton = null;
                }
            }
            portTypeButtons.Clear();
            portConfigGroupRectTrans.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// obj is the item id stored in the clicked clone's data; it becomes the slot's configured
    /// type.
    /// </summary>
    public void OnPortTypeButtonClick(int obj)
    {
        combatModule.moduleFleets[0].fighters[fighterIndex].itemId = obj;
        ClosePortConfigPanel();
    }

    public void SetTrans()
    {
        // Slots are laid out on a 30 by 28 px grid with a 2 px margin, e.g. column 2, row 1 gives
        // (62, -30).
        this.rectTrans.anchoredPosition = new Vector2((float)(2 + this.fighter.colInUI * 30), (float)(-2 - this.fighter.rowInUI * 28));
    }

    /// <summary>
    /// Takes the increment share of p items out of a stack of n items whose total increment value
    /// is m, and returns that share. n is reduced by p, and m by the share. Example: n=4, m=10
    /// gives a base of 2 and a remainder of 2; n becomes 3, and 2-3 is not positive, so the share
    /// is 2 and m becomes 8.
    /// </summary>
    private int split_inc(ref int n, ref int m, int p)
    {
        int num = m / n;
        int num2 = m - num * n;
        n -= p;
        num2 -= n;
        num = ((num2 > 0) ? (num * p + num2) : (num * p));
        m -= num;
        return num;
    }
}
