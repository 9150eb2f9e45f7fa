/*
 * Drives one fighter slot button in the mecha fleet window. It reads a ModuleFighter from the main
 * player's space or ground fleet, chosen by isSpace, fleetIndex and fighterIndex. Each update
 * redraws the slot's icon, lock state and HP bar. Left and right clicks move fighters between the
 * slot, the player's hand, the mecha's fighter storage and the player's package, with HandPutOne
 * and HandTakeOne doing the single-slot moves. Slots at or past unlockedFighterCount, which the
 * owning fleet entry sets before each update, are shown locked. On ground entries, a left click on
 * an empty slot with an empty hand opens a row of type buttons that sets the slot's item id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIMechaFighterEntry : ManualBehaviour
{
    protected override void _OnCreate()
    {
        // The list holds the type buttons that OpenPortConfigPanel clones; ClosePortConfigPanel
        // empties it each time the selector closes.
        this.portTypeButtons = new List<UIButton>();
    }

    protected override void _OnDestroy()
    {
        if (this.portTypeButtons != null)
        {
            this.portTypeButtons = null;
        }
    }

    protected override bool _OnInit()
    {
        // isSpace, fleetIndex and fighterIndex must already be set when this runs, because the
        // fighter lookup below uses them; data is expected to be the GameData.
        this.gameData = (this.data as GameData);
        this.mecha = this.gameData.mainPlayer.mecha;
        this.player = this.gameData.mainPlayer;
        if (this.isSpace)
        {
            this.fighter = this.mecha.spaceCombatModule.moduleFleets[this.fleetIndex].fighters[this.fighterIndex];
        }
        else
        {
            this.fighter = this.mecha.groundCombatModule.moduleFleets[this.fleetIndex].fighters[this.fighterIndex];
        }
        this.fighterStorage = this.mecha.fighterStorage;
        return true;
    }

    /// <summary>
    /// Clears references and indices so a freed entry keeps no link to the mecha; the fleet entry
    /// calls this just before _Destroy.
    /// </summary>
    protected override void _OnFree()
    {
        this.gameData = null;
        this.mecha = null;
        this.player = null;
        this.isSpace = false;
        this.fleetIndex = 0;
        this.fighterIndex = 0;
        this.unlockedFighterCount = 0;
        this.fighterStorage = null;
    }

    protected override void _OnRegEvent()
    {
        this.fighterButton.onClick += this.OnFighterButtonClick;
        this.fighterButton.onRightClick += this.OnFighterButtonRightClick;
    }

    protected override void _OnUnregEvent()
    {
        this.fighterButton.onClick -= this.OnFighterButtonClick;
        this.fighterButton.onRightClick -= this.OnFighterButtonRightClick;
    }

    protected override void _OnOpen()
    {
    }

    protected override void _OnClose()
    {
    }

    protected override void _OnUpdate()
    {
        // Refresh fighter reference
        if (this.isSpace)
        {
            // Re-read every frame so that counts and craft ids changed by clicks or combat since
            // the last update are shown.
            this.fighter = this.mecha.spaceCombatModule.moduleFleets[this.fleetIndex].fighters[this.fighterIndex];
        }
        else
        {
            this.fighter = this.mecha.groundCombatModule.moduleFleets[this.fleetIndex].fighters[this.fighterIndex];
        }

        // Set proper sprite
        ItemProto itemProto = LDB.items.Select(this.fighter.itemId);
        // A slot is locked when its index is at or beyond unlockedFighterCount: with 3 unlocked,
        // indices 0 to 2 are usable and index 3 gets a disabled button and the locked background.
        bool fighterLocked = this.fighterIndex >= this.unlockedFighterCount;
        this.fighterButton.button.interactable = !fighterLocked;
        this.lockedBgImage.enabled = fighterLocked;
        if (itemProto != null && !fighterLocked)
        {
            this.fighterIconSprite.sprite = itemProto.iconSprite;
            // A slot that has a type but no fighters loaded shows its icon in the off colour.
            this.fighterIconSprite.color = ((this.fighter.count > 0) ? this.fighterIconOnColor : this.fighterIconOffColor);
        }
        else
        {
            this.fighterIconSprite.sprite = null;
        }
        this.fighterIconSprite.enabled = !fighterLocked && (this.fighterIconSprite.sprite != null);
        // Locked slots set a tip item id of 0 instead of the fighter's item.
        this.fighterButton.tips.itemId = (fighterLocked ? 0 : this.fighter.itemId);

        // Update HP bar
        this.fighterHpFill.enabled = (this.fighter.count > 0);
        // A craftId above zero means the fighter has a craft out in the world, and its HP is read
        // through that craft's combat stat. Without one, the bar shows full in fullHpColor.
        if (this.fighter.craftId > 0)
        {
            if (this.isSpace)
            {
                // Space fleet
                int combatStatId = this.gameData.spaceSector.craftPool[this.fighter.craftId].combatStatId;
                // A combat stat id of 0 means no stat is tracked for the craft, so the bar is
                // drawn full in the high colour.
                if (combatStatId == 0)
                {
                    this.fighterHpFill.color = this.highHpColor;
                    this.fighterHpFill.fillAmount = 1f;
                }
                else
                {
                    CombatStat combatStat = this.gameData.spaceSector.skillSystem.combatStats.buffer[combatStatId];
                    // Returning here avoids dividing by zero, but it also skips the outside-click
                    // check at the end of this method for the frame.
                    if (combatStat.hpMax == 0)
                    {
                        return;
                    }
                    // The ratio is split into thirds. For example, hp 50 of hpMax 120 gives
                    // 0.4167, which is above 1/3 but not above 2/3, so the bar gets the medium
                    // colour; the fill amount is the ratio itself.
                    float num = (float)combatStat.hp / (float)combatStat.hpMax;
                    if (num > 0.6666667f)
                    {
                        this.fighterHpFill.color = this.highHpColor;
                    }
                    else if (num > 0.33333334f)
                    {
                        this.fighterHpFill.color = this.mediumHpColor;
                    }
                    else
                    {
                        this.fighterHpFill.color = this.lowHpColor;
                    }
                    this.fighterHpFill.fillAmount = num;
                }
            }
            else
            {
                // Ground fleet
                PlanetFactory planetFactory = this.gameData.galaxy.astrosFactory[this.mecha.groundCombatModule.moduleFleets[this.fleetIndex].fleetAstroId];
                // A ground fleet's craft lives in the planet factory of the fleet's astro id. With
                // no factory there, the bar keeps its last state and the outside-click check is
                // skipped this frame.
                if (planetFactory == null)
                {
                    return;
                }
                int combatStatId = planetFactory.craftPool[this.fighter.craftId].combatStatId;
                if (combatStatId == 0)
                {
                    this.fighterHpFill.color = this.highHpColor;
                    this.fighterHpFill.fillAmount = 1f;
                }
                else
                {
                    CombatStat combatStat = this.gameData.spaceSector.skillSystem.combatStats.buffer[combatStatId];
                    if (combatStat.hpMax == 0)
                    {
                        return;
                    }
                    float num = (float)combatStat.hp / (float)combatStat.hpMax;
                    if (num > 0.6666667f)
                    {
                        this.fighterHpFill.color = this.highHpColor;
                    }
                    else if (num > 0.33333334f)
                    {
                        this.fighterHpFill.color = this.mediumHpColor;
                    }
                    else
                    {
                        this.fighterHpFill.color = this.lowHpColor;
                    }
                    this.fighterHpFill.fillAmount = num;
                }
            }
        }
        else
        {
            this.fighterHpFill.color = this.fullHpColor;
            this.fighterHpFill.fillAmount = 1f;
        }

        // Close port selector when clicking outside
        if (Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Mouse1) || Input.GetKeyDown(KeyCode.Mouse2))
        {
            // A press of any mouse button outside the port config group closes the type selector,
            // while a press inside leaves it open so its buttons can be clicked; closing does
            // nothing if the selector is already hidden.
            Camera uicamera = UIRoot.instance.overlayCanvas.worldCamera;
            if (!RectTransformUtility.RectangleContainsScreenPoint(this.portConfigGroupRectTrans, Input.mousePosition, uicamera))
            {
                this.ClosePortConfigPanel();
            }
        }
    }

    protected override void _OnLateUpdate()
    {
    }

    /// <summary>
    /// Left-click handler. The outcome depends on whether the hand is empty, whether this slot
    /// holds fighters, whether the hand holds the slot's item and whether Ctrl is held. A fleet
    /// whose fleetId is above zero is deployed, and fighters cannot be taken out of it.
    /// </summary>
    public void OnFighterButtonClick(int obj)
    {
        bool controlDown = VFInput.control;
        int inhandItemId = this.player.inhandItemId;
        int inhandItemCount = this.player.inhandItemCount;
        // moduleFleet is a ref to the array element, so TakeFighterFromPort and AddFighterToPort
        // below change the mecha's own fleet rather than a copy.
        ref ModuleFleet moduleFleet = ref this.mecha.groundCombatModule.moduleFleets[this.fleetIndex];
        if (this.isSpace)
        {
            moduleFleet = ref this.mecha.spaceCombatModule.moduleFleets[this.fleetIndex];
        }
        bool fleetInCombat = moduleFleet.fleetId > 0;

        // Hand empty
        if (inhandItemCount == 0 || inhandItemId == 0)
        {
            // Take if not empty
            if (this.fighter.count > 0)
            {
                if (fleetInCombat)
                {
                    UIRealtimeTip.Popup("无法取出正在出击的战斗机".Translate(), true, 0);
                    return;
                }

                if (!controlDown)
                {
                    this.HandTakeOne(this.fighterIndex);
                    return;
                }

                // Ctrl key is down. Take all if not empty
                for (int i = 0; i < this.unlockedFighterCount; i++)
                {
                    if (moduleFleet.fighters[i].itemId == this.fighter.itemId)
                    {
                        this.HandTakeOne(i);
                    }
                }
                return;
            }

            // Open port selector if empty
            if (!controlDown)
            {
                // Moving the entry to the last sibling draws it, and its selector, above the
                // neighbouring slot entries.
                this.OpenPortConfigPanel();
                this.rectTrans.transform.SetAsLastSibling();
                return;
            }

            // Ctrl is down, take out all fighters from port
            if (fleetInCombat)
            {
                UIRealtimeTip.Popup("无法取出正在出击的战斗机".Translate(), true, 0);
                return;
            }

            // Ctrl-click on an empty slot with an empty hand unloads every unlocked slot of the
            // fleet into fighter storage.
            for (int i = 0; i < this.unlockedFighterCount; i++)
            {
                int itemId = 0, itemCount = 0;
                moduleFleet.TakeFighterFromPort(i, ref itemId, ref itemCount);

                if (itemId > 0 && itemCount > 0)
                {
                    int num, num2;
                    // AddItemStacked returns how many items storage took; that amount is
                    // subtracted below, and the rest goes to the package.
                    num = this.fighterStorage.AddItemStacked(itemId, itemCount, 0, out num2);

                    // Correct filters
                    for (int j = 0; j < this.fighterStorage.size; j++)
                    {
                        this.fighterStorage.SetFilter(j, this.fighterStorage.grids[j].itemId);
                    }
                    itemCount -= num;

                    // If there was any leftover drop it to player's package
                    if (itemCount > 0)
                    {
                        this.player.TryAddItemToPackage(itemId, itemCount, 0, true, 0, false);
                    }
                }

            }
            return;
        }

        // Hand not empty, port not empty
        if (this.fighter.count > 0)
        {
            if (fleetInCombat)
            {
                UIRealtimeTip.Popup("无法取出正在出击的战斗机".Translate(), true, 0);
                return;
            }

            ModuleFighter[] sortedPort;
            // Same fighter type in hand: take port fighters
            if (this.fighter.itemId == inhandItemId)
            {
                // Without Ctrl, only this slot's fighters join the hand stack.
                if (!controlDown)
                {
                    this.HandTakeOne(this.fighterIndex);
                    return;
                }

                // This loop runs over every slot of the fleet, not only the unlocked ones as in
                // the empty-hand case.
                sortedPort = this.isSpace ? this.mecha.spaceCombatModule.moduleFleets[this.fleetIndex].fighters : this.mecha.groundCombatModule.moduleFleets[this.fleetIndex].fighters;
                for (int i = 0; i < sortedPort.Length; i++)
                {
                    if (sortedPort[i].itemId == this.fighter.itemId)
                    {
                        this.HandTakeOne(i);
                    }
                }
                return;
            }

            // Hand has 1 item and it's a different itemId : switch hand and port fighter
            if (inhandItemCount == 1)
            {
                // Swap: the slot is emptied first so HandPutOne can place the single hand item. On
                // success the taken fighters become the hand; on failure they are put back into
                // the slot.
                int itemId = 0;
                int itemCount = 0;
                moduleFleet.TakeFighterFromPort(this.fighterIndex, ref itemId, ref itemCount);
                if (this.HandPutOne(this.fighterIndex))
                {
                    this.player.SetHandItemId_Unsafe(itemId);
                    this.player.SetHandItemCount_Unsafe(itemCount);
                    this.player.SetHandItemInc_Unsafe(0);
                }
                else
                {
                    // Failed to put fighter in hand in port, so give it back
                    moduleFleet.AddFighterToPort(this.fighterIndex, itemId);
                }
                return;
            }

            // Hand has MORE THAN 1 item and it's a different itemId : swap port fighter with a single hand item
            else
            {
                // With more than one item in hand, one item goes into the slot and the rest stay
                // in hand. The displaced fighters go to fighter storage, with any overflow sent to
                // the package.
                int itemId = 0;
                int itemCount = 0;
                moduleFleet.TakeFighterFromPort(this.fighterIndex, ref itemId, ref itemCount);
                if (!this.HandPutOne(this.fighterIndex))
                {
                    moduleFleet.AddFighterToPort(this.fighterIndex, itemId);
                    return;
                }
                if (itemId > 0 && itemCount > 0)
                {
                    int num, num2;
                    num = this.fighterStorage.AddItemStacked(itemId, itemCount, 0, out num2);
                    for (int j = 0; j < this.fighterStorage.size; j++)
                    {
                        this.fighterStorage.SetFilter(j, this.fighterStorage.grids[j].itemId);
                    }
                    if (itemCount - num > 0)
                    {
                        this.player.TryAddItemToPackage(itemId, itemCount - num, 0, true, 0, false);
                    }
                }
                return;
            }
        }

        // Port is empty, hand is not
        if (!controlDown)
        {
            // Without Ctrl, one hand item goes into this slot.
            this.HandPutOne(this.fighterIndex);
            return;
        }

        // Put all into every empty port slot
        for (int i = 0; i < this.unlockedFighterCount; i++)
        {
            ModuleFighter fighter = moduleFleet.fighters[i];
            if (fighter.count == 0)
            {
                if (fighter.itemId == 0 || fighter.itemId == inhandItemId)
                {
                    this.HandPutOne(i);
                }
            }
        }
    }

    /// <summary>
    /// Right-click handler, ignored on locked slots. With an empty hand it returns the slot's
    /// fighters to storage and, on ground slots, clears the slot's type. With something in hand it
    /// stores the whole hand stack, including its inc, and empties the hand.
    /// </summary>
    public void OnFighterButtonRightClick(int obj)
    {
        if (this.fighterIndex >= this.unlockedFighterCount)
        {
            return;
        }
        int inhandItemId = this.player.inhandItemId;
        int inhandItemCount = this.player.inhandItemCount;
        int inhandItemInc = this.player.inhandItemInc;
        ref ModuleFleet moduleFleet = ref this.mecha.groundCombatModule.moduleFleets[this.fleetIndex];
        if (this.isSpace)
        {
            moduleFleet = ref this.mecha.spaceCombatModule.moduleFleets[this.fleetIndex];
        }
        // True when the fleet is deployed, which blocks unloading.
        bool flag = moduleFleet.fleetId > 0;

        // Hand empty
        if (inhandItemCount == 0 || inhandItemId == 0)
        {
            // Empty whole port
            if (this.fighter.count > 0)
            {
                if (flag)
                {
                    UIRealtimeTip.Popup("无法取出正在出击的战斗机".Translate(), true, 0);
                    return;
                }

                // Try to put port fighters back into fighter storage
                int num, num2;
                // Storage takes what it can of the slot's count; the difference goes to the
                // package.
                num = this.fighterStorage.AddItemStacked(this.fighter.itemId, this.fighter.count, 0, out num2);

                // Correct filters
                for (int i = 0; i < this.fighterStorage.size; i++)
                {
                    this.fighterStorage.SetFilter(i, this.fighterStorage.grids[i].itemId);
                }
                if (this.fighter.count - num > 0)
                {
                    this.player.TryAddItemToPackage(this.fighter.itemId, this.fighter.count - num, 0, true, 0, false);
                }

                // Empty port fighter count
                moduleFleet.fighters[this.fighterIndex].count = 0;

                // If ground fleet, reset item as well
                if (!this.isSpace)
                {
                    // Ground slots also lose their assigned type, while space slots keep theirs.
                    moduleFleet.SetItemId(this.fighterIndex, 0);
                }
            }

            // Reset ground port fighterId
            else if (this.fighter.itemId > 0 && !this.isSpace)
            {
                // On a ground slot with a type but no fighters, a right click only clears the
                // type.
                moduleFleet.SetItemId(this.fighterIndex, 0);
            }
            return;
        }

        // Hand is not empty: store the whole hand stack
        int num3, num4;
        num3 = this.fighterStorage.AddItemStacked(inhandItemId, inhandItemCount, inhandItemInc, out num4);

        // Correct filters
        for (int i = 0; i < this.fighterStorage.size; i++)
        {
            this.fighterStorage.SetFilter(i, this.fighterStorage.grids[i].itemId);
        }
        // The part storage did not take goes to the package with the hand's inc, and the hand is
        // cleared afterwards.
        if (inhandItemCount - num3 > 0)
        {
            this.player.TryAddItemToPackage(inhandItemId, inhandItemCount - num3, inhandItemInc, true, 0, false);
        }
        this.player.SetHandItemId_Unsafe(0);
        this.player.SetHandItemCount_Unsafe(0);
        this.player.SetHandItemInc_Unsafe(0);
    }

    /// <summary>
    /// Places one hand item into the given slot. It returns false and clears the hand when the hand
    /// is empty. It returns false with a size tip when AddFighterToPort rejects the item. It
    /// returns true after one item leaves the hand.
    /// </summary>
    private bool HandPutOne(int _fighterIndex)
    {
        int inhandItemId = this.player.inhandItemId;
        int inhandItemCount = this.player.inhandItemCount;
        if (inhandItemId == 0 || inhandItemCount == 0)
        {
            this.player.SetHandItemId_Unsafe(0);
            this.player.SetHandItemCount_Unsafe(0);
            this.player.SetHandItemInc_Unsafe(0);
            return false;
        }
        ref ModuleFleet moduleFleet = ref this.mecha.groundCombatModule.moduleFleets[this.fleetIndex];
        if (this.isSpace)
        {
            moduleFleet = ref this.mecha.spaceCombatModule.moduleFleets[this.fleetIndex];
        }
        ModuleFighter moduleFighter = moduleFleet.fighters[_fighterIndex];
        // Callers must pass a slot with no fighters in it.
        Assert.Zero(moduleFighter.count);
        if (moduleFleet.AddFighterToPort(_fighterIndex, inhandItemId))
        {
            int num = this.player.inhandItemInc;
            // split_inc gives the placed item its share of the hand's inc and leaves num holding
            // the inc of the remaining items, which becomes the hand's new inc.
            this.split_inc(ref inhandItemCount, ref num, 1);
            this.player.AddHandItemCount_Unsafe(-1);
            this.player.SetHandItemInc_Unsafe(num);
            // Placing the last item clears the hand completely.
            if (this.player.inhandItemCount <= 0)
            {
                this.player.SetHandItemId_Unsafe(0);
                this.player.SetHandItemCount_Unsafe(0);
                this.player.SetHandItemInc_Unsafe(0);
            }
            return true;
        }
        // For space slots the tip depends on the slot's size; ground slots share one tip.
        if (this.isSpace)
        {
            if (moduleFighter.size == ECraftSize.Small)
            {
                UIRealtimeTip.Popup("只能放入小型太空战斗机".Translate(), true, 0);
            }
            if (moduleFighter.size == ECraftSize.Large)
            {
                UIRealtimeTip.Popup("只能放入大型太空战斗机".Translate(), true, 0);
            }
        }
        else
        {
            UIRealtimeTip.Popup("只能放入地面战斗机".Translate(), true, 0);
        }
        return false;
    }

    /// <summary>
    /// Moves what TakeFighterFromPort removes from the slot into the hand, either into an empty
    /// hand or onto a hand already holding the same item id. In every other case, including an
    /// empty slot, nothing changes.
    /// </summary>
    private void HandTakeOne(int _fighterIndex)
    {
        ref ModuleFleet moduleFleet = ref this.mecha.groundCombatModule.moduleFleets[this.fleetIndex];
        if (this.isSpace)
        {
            moduleFleet = ref this.mecha.spaceCombatModule.moduleFleets[this.fleetIndex];
        }
        ModuleFighter moduleFighter = moduleFleet.fighters[_fighterIndex];
        if (moduleFighter.count > 0 && moduleFighter.itemId > 0)
        {
            if (this.player.inhandItemCount == 0 || this.player.inhandItemId == 0)
            {
                int itemId = 0, itemCount = 0;
                moduleFleet.TakeFighterFromPort(_fighterIndex, ref itemId, ref itemCount);
                this.player.SetHandItemId_Unsafe(itemId);
                this.player.SetHandItemCount_Unsafe(itemCount);
                // A fresh hand gets an inc of 0.
                this.player.SetHandItemInc_Unsafe(0);
                return;
            }
            if (this.player.inhandItemId == moduleFighter.itemId)
            {
                int itemId = 0, itemCount = 0;
                moduleFleet.TakeFighterFromPort(_fighterIndex, ref itemId, ref itemCount);
                this.player.SetHandItemCount_Unsafe(this.player.inhandItemCount + itemCount);
                this.player.SetHandItemInc_Unsafe(this.player.inhandItemInc);
            }
        }
    }

    public void OpenPortConfigPanel()
    {
        // Works only on ground entries whose selector is not already open, so repeated clicks do
        // not clone the buttons twice.
        if (this.portConfigGroupRectTrans.gameObject.activeSelf || isSpace)
        {
            return;
        }

        // Get proper size
        int length = ItemProto.kFighterGroundIds.Length;
        for (int i = 0; i < length; i++)
        {
            // The template is cloned once per ground fighter id, and each clone is shifted 27
            // units right per index from the template's position.
            UIButton uibutton = UnityEngine.Object.Instantiate<UIButton>(this.portTypeButton, this.portTypeButton.transform.parent);
            // The item id is stored as the button's data and tip; OnPortTypeButtonClick writes its
            // obj argument as the slot's item id.
            uibutton.data = ItemProto.kFighterGroundIds[i];
            uibutton.tips.itemId = ItemProto.kFighterGroundIds[i];
            RectTransform rectTransform = uibutton.transform as RectTransform;
            rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x + i * 27, rectTransform.anchoredPosition.y);
            uibutton.gameObject.SetActive(true);
            uibutton.onClick += this.OnPortTypeButtonClick;
            this.portTypeButtons.Add(uibutton);

            ItemProto itemProto = LDB.items.Select(ItemProto.kFighterGroundIds[i]);
            if (itemProto != null)
            {
                Sprite sprite = itemProto.iconSprite;
                // Index 1 picks the second Image found under the clone, which receives the icon.
                Image image = uibutton.GetComponentsInChildren<Image>()[1];
                image.sprite = sprite;
                image.enabled = (sprite != null);
            }
        }

        // The group is widened to fit the buttons: 3 ids give 5 + 3 * 27 = 86.
        int configGroupWidth = 5 + length * 27;
        this.portConfigGroupRectTrans.sizeDelta = new Vector2(configGroupWidth, this.portConfigGroupRectTrans.sizeDelta.y);
        this.portConfigGroupRectTrans.gameObject.SetActive(true);
    }

    public void ClosePortConfigPanel()
    {
        // Does nothing for space entries or when the selector is already hidden, so the per-update
        // outside-click call is cheap.
        if (!this.portConfigGroupRectTrans.gameObject.activeSelf || isSpace)
        {
            return;
        }
        for (int i = 0; i < this.portTypeButtons.Count; i++)
        {
            UIButton uibutton = this.portTypeButtons[i];
            if (uibutton != null)
            {
                // The click handler is unhooked before the clone is destroyed.
                uibutton.onClick -= this.OnPortTypeButtonClick;
                UnityEngine.Object.Destroy(uibutton.gameObject);
                uibutton = null;
            }
        }
        this.portTypeButtons.Clear();
        this.portConfigGroupRectTrans.gameObject.SetActive(false);
    }

    public void OnPortTypeButtonClick(int obj)
    {
        if (!isSpace)
        {
            // The chosen id is written directly into the slot in the mecha's ground fleet array.
            this.mecha.groundCombatModule.moduleFleets[this.fleetIndex].fighters[this.fighterIndex].itemId = obj;
        }
        this.ClosePortConfigPanel();
    }

    public void SetTrans()
    {
        // Places the entry on a grid from the fighter's column and row: column 2, row 1 gives (6 +
        // 66, -6 - 24) = (72, -30).
        this.rectTrans.anchoredPosition = new Vector2(6 + this.fighter.colInUI * 33, -6 - this.fighter.rowInUI * 24);
        RectTransform rectTransform = this.fighterIconSprite.transform as RectTransform;
        switch (this.fighter.size)
        {
            // Small
            case ECraftSize.Small:
                // Small slots are 29x22 inside 33x24 cells, with a 20x20 icon.
                this.rectTrans.sizeDelta = new Vector2(29f, 22f);
                rectTransform.anchoredPosition = new Vector2(2f, 0f);
                rectTransform.sizeDelta = new Vector2(20f, 20f);
                break;
            // Large
            case ECraftSize.Large:
                // Large slots are 62x46 with a 40x40 icon shifted 10 units right.
                this.rectTrans.sizeDelta = new Vector2(62f, 46f);
                rectTransform = (this.fighterIconSprite.transform as RectTransform);
                rectTransform.anchoredPosition = new Vector2(49f - 39f, 0f);
                rectTransform.sizeDelta = new Vector2(40f, 40f);
                break;
        }
    }

    /// <summary>
    /// Splits an inc m spread over n items when p items are removed: it returns the inc that goes
    /// with the p items and leaves n and m holding the rest. Each item gets q = m / n. The
    /// remainder r = m - q * n goes to the removed items only as far as it exceeds the new n. For
    /// n=5, m=12, p=1: q=2, r=2, n becomes 4, r-4 is negative, so it returns 2 and m becomes 10. n
    /// must be above zero.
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

    public GameData gameData;

    public Mecha mecha;

    public Player player;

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
    /// Selects the space fleets when true and the ground fleets otherwise; it must be set before
    /// _Init.
    /// </summary>
    public bool isSpace;

    public int fleetIndex;

    public int fighterIndex;

    /// <summary>
    /// Number of usable slots from the start of the fleet; the fleet entry writes it before each
    /// _Update.
    /// </summary>
    public int unlockedFighterCount;

    /// <summary>
    /// The slot's fighter, re-read from the fleet each update.
    /// </summary>
    public ModuleFighter fighter;

    public List<UIButton> portTypeButtons;

    /// <summary>
    /// The mecha's fighter storage, where unloaded fighters go first before any overflow reaches
    /// the package.
    /// </summary>
    public StorageComponent fighterStorage;
}
