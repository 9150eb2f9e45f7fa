/*
 * Shows and edits the state of one inserter on the local planet's factory, chosen by setting
 * inserterId. Opening binds the window to the local factory, its systems and the main player, and
 * closing clears them all again. Each update reads the inserter from the factory system's pool and
 * refreshes the power line, reach, round-trip rate, state text, held item and filter display. The
 * button handlers write changes back into the same pool and the entity sign pool. Every entry
 * point first checks that inserterId is nonzero, that a factory is bound and that the pool slot
 * still holds an inserter with that id, and does nothing or closes the window otherwise.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIInserterWindow : ManualBehaviour
{
    [SerializeField] public RectTransform windowTrans;
    [SerializeField] public Text titleText;
    [SerializeField] public Image powerIcon;
    [SerializeField] public Text powerText;
    [SerializeField] public Text stateText;
    [SerializeField] public Text lengthText;
    [SerializeField] public Text rttText;
    [SerializeField] public UIButton filterButton;
    [SerializeField] public Image filterIcon;
    [SerializeField] public Image[] filterIncs;
    [SerializeField] public Text filterText;
    [SerializeField] public Text stackCountText;
    [SerializeField] public UIButton resetFilterButton;
    [SerializeField] public UIButton takeBackButton;

    [SerializeField]
    [Header("Colors & Settings")]
    public Color powerNormalColor;
    [SerializeField] public Color powerLowColor;
    [SerializeField] public Color powerNormalIconColor;
    [SerializeField] public Color powerLowIconColor;
    [SerializeField] public Color powerOffColor;
    [SerializeField] public Color idleColor;
    [SerializeField] public Color workNormalColor;
    [SerializeField] public Color workStoppedColor;

    public PlanetFactory factory;
    public FactorySystem factorySystem;
    public PowerSystem powerSystem;
    public Player player;
    /// <summary>
    /// Writing through the property, not this field, is what refreshes the title and closes the
    /// window when the id is invalid.
    /// </summary>
    private int _inserterId; //When changed, OnInserterIdChange is called

    public int inserterId
    {
        get => _inserterId;
        set
        {
            // Setting the same id again does nothing, so the title is only rebuilt when the id
            // actually changes.
            if (_inserterId != value)
            {
                _inserterId = value;
                OnInserterIdChange();
            }
        }
    }

    private StringBuilder powerServedSB;

    protected override void _OnCreate() { }

    protected override void _OnDestroy() { }

    protected override bool _OnInit()
    {
        // Reused every frame as a fixed-width template: the power value and the percentage are
        // overwritten in place at fixed offsets.
        powerServedSB = new StringBuilder("         W     %", 20);
        return true;
    }

    protected override void _OnFree() { }

    protected override void _OnRegEvent()
    {
        filterButton.button.onClick.AddListener(OnSelectFilterClick);
        resetFilterButton.button.onClick.AddListener(OnResetFilterButtonClick);
        takeBackButton.button.onClick.AddListener(OnTakeBackButtonClick);
    }

    protected override void _OnUnregEvent()
    {
        filterButton.button.onClick.RemoveListener(OnSelectFilterClick);
        resetFilterButton.button.onClick.RemoveListener(OnResetFilterButtonClick);
        takeBackButton.button.onClick.RemoveListener(OnTakeBackButtonClick);
    }

    protected override void _OnOpen()
    {
        if (GameMain.localPlanet != null)
        {
            if (GameMain.localPlanet.factory != null)
            {
                factory = GameMain.localPlanet.factory;
                factorySystem = factory.factorySystem;
                powerSystem = factory.powerSystem;
                player = GameMain.mainPlayer;
                // The setter only reacts to a change of id, so the title is refreshed here
                // explicitly now that factory and factorySystem are bound.
                OnInserterIdChange();
            }
        }

        base.transform.SetAsLastSibling();
        UIItemPicker.showAll = GameMain.sandboxToolsEnabled;
    }

    protected override void _OnClose()
    {
        if (UIItemPicker.isOpened)
        {
            UIItemPicker.Close();
        }
        resetFilterButton.button.interactable = false;

        // Inspect mode is cleared only when the inspected entity is this inserter; the check reads
        // player and factory, so it must run before they are nulled below.
        if (inserterId != 0)
        {
            PlayerAction_Inspect action_Inspect = player.controller.actionInspect;
            if (action_Inspect.inspectId > 0 && action_Inspect.inspectType == 0 && factory.entityPool[action_Inspect.inspectId].inserterId == inserterId)
            {
                action_Inspect.InspectNothing();
            }
        }

        inserterId = 0;

        factory = null;
        factorySystem = null;
        powerSystem = null;
        player = null;
    }

    protected override void _OnUpdate()
    {
        // Closes itself when the id was cleared or no factory is bound, so a stale window never
        // reads the pools.
        if (inserterId == 0 || factory == null)
        {
            _Close();
            return;
        }

        InserterComponent inserter = factorySystem.inserterPool[inserterId];

        // A slot whose id differs from inserterId no longer holds this inserter, so the window
        // closes instead of showing another one.
        if (inserter.id != inserterId)
        {
            _Close();
            return;
        }

        PowerConsumerComponent pcPool = powerSystem.consumerPool[inserter.pcId];
        int netId = pcPool.networkId;
        PowerNetwork net = powerSystem.netPool[netId];
        // Network id 0 or a missing network counts as unpowered, giving a ratio of 0.
        float servedRatio = net != null && netId > 0 ? (float)net.consumerRatio : 0;
        // Example: requiredEnergy 1000 at a ratio of 0.5 gives 1000 * 60 * 0.5 = 30000, written at
        // offset 8, and 50 is written as the three-digit percentage at offset 12.
        long servedEnergy = (long)(pcPool.requiredEnergy * 60 * (double)servedRatio);
        StringBuilderUtility.WriteKMG(powerServedSB, 8, servedEnergy);
        StringBuilderUtility.WriteUInt(powerServedSB, 12, 3, (uint)(servedRatio * 100f));
        // Only a full ratio of exactly 1 gets the normal colors; above 0.1 gets the low colors; at
        // or below 0.1 the numbers are replaced by a fixed translated label and the icon is
        // hidden.
        if (servedRatio == 1.0f)
        {
            powerText.text = powerServedSB.ToString();
            powerIcon.color = powerNormalIconColor;
            powerText.color = powerNormalColor;
        }
        else if (servedRatio > 0.1f)
        {
            powerText.text = powerServedSB.ToString();
            powerIcon.color = powerLowIconColor;
            powerText.color = powerLowColor;
        }
        else
        {
            powerText.text = Localization.Translate("未供电");
            powerIcon.color = Color.clear;
            powerText.color = powerOffColor;
        }

        // Fallback base value, used when the entity's proto cannot be found.
        int stt = 200000;
        ItemProto entityDesc = LDB.items.Select(factory.entityPool[inserter.entityId].protoId);
        if (entityDesc != null)
        {
            stt = entityDesc.prefabDesc.inserterSTT;
        }
        // Integer division: an inserter stt of 400000 over a base of 200000 shows 2; any remainder
        // is dropped.
        int mul = inserter.stt / stt;
        lengthText.text = Localization.Translate("分拣长度") + mul.ToString("0") + Localization.Translate("网格单位");
        // Example: an stt of 150000 gives 300000 / 150000 = 2.00.
        rttText.text = (300000.0 / inserter.stt).ToString("0.00") + Localization.Translate("往返每秒");

        switch (inserter.stage)
        {
            case EInserterStage.Idle:
                stateText.color = idleColor;
                // When the inserter does not care about the target's needs, idle is always shown
                // with the first waiting label.
                if (inserter.careNeeds == false)
                {
                    stateText.text = Localization.Translate("等待货物"); break;
                }
                bool hasDemand = false;
                // A target without a needs array counts as having demand; otherwise any positive
                // entry does, and with none the idle shows the second label.
                int[] inputNeeds = factory.entityNeeds[inserter.insertTarget];
                if (inputNeeds != null)
                {
                    foreach (int need in inputNeeds)
                        if (need > 0) { hasDemand = true; break; }
                }
                else
                {
                    hasDemand = true;
                }
                if (hasDemand)
                {
                    stateText.text = Localization.Translate("等待货物"); break;
                }
                stateText.text = Localization.Translate("待机中"); break;
            case EInserterStage.Sending:
                stateText.text = Localization.Translate("运送中");
                stateText.color = workNormalColor; break;
            case EInserterStage.Inserting:
                stateText.text = Localization.Translate("等待卸货");
                stateText.color = workStoppedColor; break;
            case EInserterStage.Returning:
                stateText.text = Localization.Translate("返回中");
                stateText.color = idleColor; break;
        }
        // Runs after the stage switch on purpose, so a missing pick or insert target overrides
        // whatever stage text was set above.
        if (inserter.pickTarget == 0 && inserter.insertTarget != 0)
        {
            stateText.text = Localization.Translate("输入端失效");
            stateText.color = workStoppedColor;
        }
        else if (inserter.insertTarget == 0 && inserter.pickTarget != 0)
        {
            stateText.text = Localization.Translate("输出端失效");
            stateText.color = workStoppedColor;
        }
        else if (inserter.insertTarget == 0 && inserter.pickTarget == 0)
        {
            stateText.text = Localization.Translate("连接失效");
            stateText.color = workStoppedColor;
        }

        ItemProto filterItem = LDB.items.Select(inserter.filter);
        ItemProto itemCountProto = LDB.items.Select(inserter.itemId);

        // Any nonzero stackCount shows itemCount, not stackCount.
        if (inserter.stackCount == 0)
            stackCountText.text = "";
        else
            stackCountText.text = inserter.itemCount.ToString();

        // The item being carried takes priority over the filter item for the icon; with neither,
        // the icon is disabled.
        filterIcon.sprite = itemCountProto != null
            ? (itemCountProto.iconSprite)
            : (filterItem != null ? filterItem.iconSprite : null);
        filterIcon.enabled = filterIcon.sprite != null;

        // Average inc per carried item by integer division, e.g. itemInc 8 over itemCount 4 gives
        // 2; an empty hand gives 0.
        int speed = inserter.itemCount > 0 && inserter.itemInc > 0
            ? inserter.itemInc / inserter.itemCount
            : 0;

        // Clamped to 10 before indexing the table; the result enables zero to three arrow icons.
        int logicCount = Cargo.fastIncArrowTable[Mathf.Min(10, speed)];
        filterIncs[0].enabled = logicCount >= 1;
        filterIncs[1].enabled = logicCount >= 2;
        filterIncs[2].enabled = logicCount >= 3;

        // Tip item follows the same priority as the icon: carried item first, then filter, else 0.
        takeBackButton.tips.itemId = itemCountProto != null
            ? itemCountProto.ID
            : (filterItem != null ? filterItem.ID : 0);
        takeBackButton.tips.itemInc = inserter.itemInc;
        takeBackButton.tips.itemCount = inserter.itemCount;
        takeBackButton.tips.type = UIButton.ItemTipType.Item;
        takeBackButton.tips.corner = 2;
        takeBackButton.tips.delay = 0.3f;
        if (inserter.filter == 0)
        {
            filterText.text = Localization.Translate("设置过滤器");
            resetFilterButton.button.interactable = false;
        }
        else if (filterItem != null)
        {
            filterText.text = filterItem.name;
            resetFilterButton.button.interactable = true;
        }
        else
        {
            // A filter id with no matching proto is still shown, as its raw number, and can still
            // be reset.
            filterText.text = inserter.filter.ToString();
            resetFilterButton.button.interactable = true;
        }
    }

    private void OnInserterIdChange()
    {
        // Does nothing while the window is inactive; _OnOpen calls this again once the factory is
        // bound.
        if (active)
        {
            if (inserterId == 0 || factory == null)
            {
                _Close();
                return;
            }

            InserterComponent inserter = factorySystem.inserterPool[inserterId];

            if (inserter.id != inserterId)
            {
                _Close();
                return;
            }

            if (UIItemPicker.isOpened)
            {
                UIItemPicker.Close();
            }

            // Title comes from the inserter entity's item proto.
            ItemProto protoInUI = LDB.items.Select(factory.entityPool[inserter.entityId].protoId);
            titleText.text = protoInUI.name;
        }
    }

    private void OnSelectFilterClick()
    {
        if (inserterId == 0 || factory == null)
        {
            return;
        }

        InserterComponent inserter = factorySystem.inserterPool[inserterId];

        if (inserter.id != inserterId)
        {
            return;
        }

        // Clicking while the picker is open acts as a toggle and just closes it.
        if (UIItemPicker.isOpened)
        {
            UIItemPicker.Close();
            return;
        }
        UIItemPicker.Popup(windowTrans.anchoredPosition + new Vector2(-300f, 235f), OnItemPickerReturn);
    }

    private void OnItemPickerReturn(ItemProto item)
    {
        if (inserterId == 0 || factory == null)
        {
            return;
        }

        InserterComponent inserter = factorySystem.inserterPool[inserterId];

        if (inserter.id != inserterId)
        {
            return;
        }

        // A null pick leaves the filter unchanged, so filterId is always the chosen item's ID from
        // here on.
        if (item == null)
        {
            return;
        }
        int filterId = item == null ? 0 : item.ID;
        factorySystem.inserterPool[inserterId].filter = filterId;

        //Client side icon
        int entityId = factorySystem.inserterPool[inserterId].entityId;
        // Mirrors the filter onto the entity's sign: the filter id as its icon, with icon type 1
        // for a positive id and 0 otherwise.
        factory.entitySignPool[entityId].iconId0 = (uint)filterId;
        factory.entitySignPool[entityId].iconType = filterId > 0 ? 1U : 0U;
    }

    private void OnResetFilterButtonClick()
    {
        if (inserterId == 0 || factory == null)
        {
            return;
        }
        InserterComponent inserter = factorySystem.inserterPool[inserterId];

        if (inserter.id != inserterId)
        {
            return;
        }

        factorySystem.inserterPool[inserterId].filter = 0;

        //Client side icon
        int entityId = factorySystem.inserterPool[inserterId].entityId;
        // Clears the sign icon to match the cleared filter.
        factory.entitySignPool[entityId].iconId0 = 0U;
        factory.entitySignPool[entityId].iconType = 0U;
    }

    private void OnTakeBackButtonClick()
    {
        if (inserterId == 0 || factory == null)
        {
            return;
        }

        InserterComponent inserter = factorySystem.inserterPool[inserterId];

        if (inserter.id != inserterId)
        {
            return;
        }

        // Hands the inserter's held items over to the bound player.
        factorySystem.TakeBackItems_Inserter(player, inserterId);
    }
}
