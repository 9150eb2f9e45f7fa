/*
 * Drives an inspector window for one fractionator on the local planet's factory. Setting
 * fractionatorId refreshes the title, and opening binds the factory, power system and player, then
 * hooks both output buttons. Each update re-reads the fractionator from the pool by id and closes
 * the window if the slot no longer matches. It then redraws the power, speed-arrow, increment,
 * count, probability, history and state displays from that copy. Clicking an output button moves
 * items between that output buffer and the player's hand or inventory, and closing unhooks the
 * buttons and clears every binding.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIFractionatorWindow : ManualBehaviour
{
    // windows - header
    [SerializeField] public Text titleText;
    
    // windows - stats
    [SerializeField] public Image needIcon;
    [SerializeField] public Image[] needIncs;
    [SerializeField] public Image productIcon;
    [SerializeField] public Image oriProductIcon;
    [SerializeField] public Image[] oriProductIncs;
    [SerializeField] public Text needCountText;
    [SerializeField] public Text productCountText;
    [SerializeField] public Text oriProductCountText;
    [SerializeField] public UIButton productButton;
    [SerializeField] public UIButton oriProductButton;
    [SerializeField] public Image[] speedArrows;
    [SerializeField] public Text productProbText;
    [SerializeField] public Text oriProductProbText;
    [SerializeField] public Image powerIcon;
    [SerializeField] public Text powerText;
    [SerializeField] public Text stateText;
    [SerializeField] public Text inputTitleText;
    [SerializeField] public Text speedText;
    [SerializeField] public Text historyText;
    [SerializeField] public Image sepLine0;
    [SerializeField] public Image sepLine1;
    [SerializeField] public GameObject productBox;
    [SerializeField] public GameObject oriProductBox;
    /// <summary>
    /// Shown only while no input fluid is set; the update step toggles it opposite to all the stats
    /// widgets.
    /// </summary>
    [SerializeField] public Text remindText;  // 输入原材料后有提示消失

    [SerializeField] public Color marqueeOnColor;
    [SerializeField] public Color marqueeOffColor;
    [SerializeField] public Color powerNormalColor;   // 有电
    [SerializeField] public Color powerLowColor;
    [SerializeField] public Color powerNormalIconColor;
    [SerializeField] public Color powerLowIconColor;
    [SerializeField] public Color powerOffColor;
    [SerializeField] public Color idleColor;  // 待机及状态颜色
    [SerializeField] public Color workNormalColor; // 运行有电状态颜色
    [SerializeField] public Color workStoppedColor;
    public PlanetFactory factory;
    public FactorySystem factorySystem;
    public PowerSystem powerSystem;
    public Player player;

    /// <summary>
    /// Fixed-width text buffer allocated in _OnInit; each update overwrites the power value at
    /// offset 8 and the percentage at offset 12 instead of building a new string.
    /// </summary>
    private StringBuilder powerServedSB;
    
    // object binding
    int _fractionatorId;
    /// <summary>
    /// The setter only reacts to a real change, so assigning the same id again does not refresh the
    /// title.
    /// </summary>
    public int fractionatorId
    {
        get { return _fractionatorId; }
        set
        {
            if (_fractionatorId != value)
            {
                _fractionatorId = value;
                OnFractionatorIdChange();
            }
        }
    }
    
    #region methods

    protected override void _OnCreate() { }

    protected override void _OnDestroy() { }

    protected override bool _OnInit()
    {
        // Capacity 20 covers the template, which the WriteKMG and WriteUInt calls in _OnUpdate
        // fill in place.
        powerServedSB = new StringBuilder("         W     %", 20);
        return true;
    }

    protected override void _OnFree() { }

    protected override void _OnOpen()
    {
        if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
        {
            factory = GameMain.localPlanet.factory;
            factorySystem = factory.factorySystem;
            powerSystem = factory.powerSystem;
            player = GameMain.mainPlayer;
            // The pool slot is trusted only when its stored id equals the requested id; otherwise
            // the window stays without button handlers or title.
            var fractionator = factorySystem.fractionatorPool[fractionatorId];
            if (fractionator.id != fractionatorId)
            {
                return;
            }
            // Each button's data holds the item it represents, and that item is passed to
            // OnProductUIButtonClick as itemId.
            productButton.data = fractionator.productId;
            oriProductButton.data = fractionator.fluidId;
            productButton.onClick += OnProductUIButtonClick;
            oriProductButton.onClick += OnProductUIButtonClick;
            OnFractionatorIdChange();
        }
        else
        {
            // 无可打开之物
            this._Close();
            return;
        }
        // Moves the window to the top of its siblings so it draws above other UI.
        transform.SetAsLastSibling();
    }

    protected override void _OnClose()
    {
        if (fractionatorId != 0 && player != null && factory != null)
        {
            PlayerAction_Inspect action = player.controller.actionInspect;
            // Stops the player's inspection only if it still points at the entity owning this
            // fractionator, so closing does not cancel an unrelated inspection.
            if (action.inspectId > 0 && action.inspectType == EObjectType.Entity &&
                factory.entityPool[action.inspectId].fractionatorId == (fractionatorId))
            {
                action.InspectNothing();
            }
        }
        // Routed through the property, so OnFractionatorIdChange runs if the id was non-zero.
        fractionatorId = 0;
        factory = null;
        factorySystem = null;
        powerSystem = null;
        player = null;
        // Handlers are removed on every close; removing one that was never added has no effect on
        // the event.
        productButton.onClick -= OnProductUIButtonClick;
        oriProductButton.onClick -= OnProductUIButtonClick;
    }

    protected override void _OnUpdate()
    {
        // Guards every frame against a lost binding or a recycled pool slot before any pool data
        // is read.
        if (fractionatorId == 0 || factory == null)
        {
            this._Close();
            return;
        }
        FractionatorComponent fractionator = factorySystem.fractionatorPool[fractionatorId];
        if (fractionator.id != fractionatorId)
        {
            this._Close();
            return;
        }
        // Button data is refreshed each frame so a click always uses the fractionator's current
        // product and fluid ids.
        productButton.data = fractionator.productId;
        oriProductButton.data = fractionator.fluidId;
        PowerConsumerComponent consumer = powerSystem.consumerPool[fractionator.pcId];
        
        int networkId = consumer.networkId;
        PowerNetwork pnetwork = powerSystem.netPool[networkId];
        // A missing network or network id 0 counts as no power, which selects the unpowered branch
        // below.
        float consumerRatio = pnetwork != null && networkId > 0 ? (float)pnetwork.consumerRatio : 0f;
        // Scales the consumer's required energy by 60 and by the served ratio, e.g. 1000 × 60 ×
        // 0.5 gives 30000 for WriteKMG.
        long requiredEnergy = (long)((double)(consumer.requiredEnergy * 60L) * consumerRatio);
        StringBuilderUtility.WriteKMG(powerServedSB, 8, requiredEnergy, false);
        StringBuilderUtility.WriteUInt(powerServedSB, 12, 3, (uint)(consumerRatio * 100f));
        // Exactly 1 is full power; above 0.1 is low power; 0.1 or below shows the unpowered text
        // with the icon hidden.
        if (consumerRatio == 1f)
        {
            powerText.text = powerServedSB.ToString();
            powerIcon.color = powerNormalIconColor;
            powerText.color = powerNormalColor;
        }
        else if (consumerRatio > 0.1f)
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
        // Splits the arrows into halves, e.g. 6 arrows give (int)3.006 = 3 and 5 arrows give
        // (int)2.505 = 2.
        int fastEffThreshold = (int)(speedArrows.Length * 0.501f);
        // A successful fraction lights the first half of the arrows and any other result lights
        // the rest, and only while working with more than 0.1 power.
        if (fractionator.fractionSuccess)
        {
            for (int i = 0; i < speedArrows.Length; i++)
            {
                speedArrows[i].color = (i < fastEffThreshold && fractionator.isWorking && consumerRatio > 0.1f) ? marqueeOnColor : marqueeOffColor;
            }
        }
        else
        {
            for (int i = 0; i < speedArrows.Length; i++)
            {
                speedArrows[i].color = (i >= fastEffThreshold && fractionator.isWorking && consumerRatio > 0.1f) ? marqueeOnColor : marqueeOffColor;
            }
        }
        ItemProto productNeed = LDB.items.Select(fractionator.fluidId);
        ItemProto productOut = LDB.items.Select(fractionator.productId);
        // Item id 0 means no input fluid is set, so the whole stats area is hidden and the
        // reminder is shown instead.
        if (fractionator.fluidId > 0)
        {
            needIcon.enabled = true;
            productIcon.enabled = true;
            oriProductIcon.enabled = true;
            needCountText.enabled = true;
            inputTitleText.enabled = true;
            speedText.enabled = true;
            historyText.enabled = true;
            productCountText.enabled = true;
            oriProductCountText.enabled = true;
            productProbText.enabled = true;
            oriProductProbText.enabled = true;
            sepLine0.enabled = true;
            sepLine1.enabled = true;
            productBox.SetActive(true);
            oriProductBox.SetActive(true);
            remindText.enabled = false;
            for (int i = 0; i < speedArrows.Length; i++)
            {
                speedArrows[i].enabled = true;
            }
            needIcon.sprite = productNeed.iconSprite;
            // Mean increment per input item as an integer quotient, 0 when either count or
            // increment is 0; e.g. 25 over 10 items gives 2.
            int needIncMeanTenths = fractionator.fluidInputCount > 0 && fractionator.fluidInputInc > 0 ? fractionator.fluidInputInc / fractionator.fluidInputCount : 0;
            // The mean is capped at 10 before indexing Cargo.fastIncArrowTable, so the lookup
            // never reads past index 10.
            int needFastIncTableLevel = Cargo.fastIncArrowTable[needIncMeanTenths > 10 ? 10 : needIncMeanTenths];
            // Input arrows use equality, so exactly one of the three icons shows for levels 1 to
            // 3.
            needIncs[0].enabled = needFastIncTableLevel == 1;
            needIncs[1].enabled = needFastIncTableLevel == 2;
            needIncs[2].enabled = needFastIncTableLevel == 3;
            productIcon.sprite = productOut.iconSprite;
            // The leftover output is the input fluid itself, so it shares the input's icon.
            oriProductIcon.sprite = productNeed.iconSprite;
            int outputIncMeanTenths = fractionator.fluidOutputCount > 0 && fractionator.fluidOutputInc > 0 ? fractionator.fluidOutputInc / fractionator.fluidOutputCount : 0;
            int fastIncArrowTableLevel = Cargo.fastIncArrowTable[outputIncMeanTenths > 10 ? 10 : outputIncMeanTenths];
            // Output arrows use >=, so level 2 lights the first two icons and level 3 lights all
            // three.
            oriProductIncs[0].enabled = fastIncArrowTableLevel >= 1;
            oriProductIncs[1].enabled = fastIncArrowTableLevel >= 2;
            oriProductIncs[2].enabled = fastIncArrowTableLevel >= 3;
            needCountText.text = fractionator.fluidInputCount.ToString();
            productCountText.text = fractionator.productOutputCount.ToString();
            oriProductCountText.text = fractionator.fluidOutputCount.ToString();
            double multiple = 1;
            // With no input items the cargo count is zeroed on the local copy, so the rate below
            // comes out 0.
            if (fractionator.fluidInputCount == 0)
            {
                fractionator.fluidInputCargoCount = 0;
            }
            else
            {
                // Items per cargo unit, e.g. 40 items over 10 cargo gives 4; a cargo count at or
                // below 1e-7 falls back to 4.
                multiple = fractionator.fluidInputCargoCount > 0.0000001f ? fractionator.fluidInputCount / fractionator.fluidInputCargoCount : 4;
            }
            // Rate per minute, e.g. ratio 1, cargo 10, multiple 4 gives 1 × 10 × 4 × 60 = 2400;
            // cargo above 30 is treated as 30.
            double m = consumerRatio * (fractionator.fluidInputCargoCount < 30f ? fractionator.fluidInputCargoCount : 30f) * multiple * 60;
            if (!fractionator.isWorking)
            {
                m = 0;
            }
            m = Math.Round(m);
            speedText.text = string.Format(Localization.Translate("次分馏每分"), m);
            // Base probability raised by the increment bonus and shown as a percent, e.g. 0.01 ×
            // (1 + 0.25) × 100 = 1.25; the leftover label shows 100 minus it.
            float prob = fractionator.produceProb * (1 + fractionator.extraIncProduceProb) * 100;
            productProbText.text = prob + "%";
            oriProductProbText.text = (100 - prob) + "%";
            int sumOutput = fractionator.productOutputTotal + fractionator.fluidOutputTotal;
            // Skipping a zero total avoids dividing by zero in the success-rate line.
            if (sumOutput > 0)
            {
                // Shows product total over all outputs, then that ratio as a percent with three
                // decimals.
                historyText.text = $"<color=#FD965EB4>{fractionator.productOutputTotal}</color> / {sumOutput}\r\n<size=13>{(double)fractionator.productOutputTotal / sumOutput:0.000 %}</size> ";
            }
            else
            {
                historyText.text = "";
            }
        }
        else
        {
            needIcon.enabled = false;
            needIncs[0].enabled = false;
            needIncs[1].enabled = false;
            needIncs[2].enabled = false;
            productIcon.enabled = false;
            oriProductIcon.enabled = false;
            oriProductIncs[0].enabled = false;
            oriProductIncs[1].enabled = false;
            oriProductIncs[2].enabled = false;
            needCountText.enabled = false;
            inputTitleText.enabled = false;
            speedText.enabled = false;
            historyText.enabled = false;
            productCountText.enabled = false;
            oriProductCountText.enabled = false;
            productProbText.enabled = false;
            oriProductProbText.enabled = false;
            sepLine0.enabled = false;
            sepLine1.enabled = false;
            productBox.SetActive(false);
            oriProductBox.SetActive(false);
            remindText.enabled = true;
            for (int i = 0; i < this.speedArrows.Length; i++)
            {
                speedArrows[i].enabled = false;
            }
        }
        // While working with an empty input count, none of the branches below runs and stateText
        // keeps its previous text and color.
        if (fractionator.isWorking)
        {
            if (fractionator.fluidInputCount > 0)
            {
                if (consumerRatio == 1f)
                {
                    stateText.text = Localization.Translate("正常运转");
                    stateText.color = workNormalColor;
                }
                else if (consumerRatio > 0.1f)
                {
                    stateText.text = Localization.Translate("电力不足");
                    stateText.color = powerLowColor;
                }
                else
                {
                    stateText.text = Localization.Translate("停止运转");
                    stateText.color = powerOffColor;
                }
            }
        }
        else
        {
            // A full output buffer takes priority over missing input when the fractionator is
            // stopped.
            if (fractionator.productOutputCount >= fractionator.productOutputMax || fractionator.fluidOutputCount >= fractionator.fluidOutputMax)
            {
                stateText.text = Localization.Translate("产物堆积");
                stateText.color = workStoppedColor;
            }
            else if (fractionator.fluidId > 0)
            {
                stateText.text = Localization.Translate("缺少原材料");
                stateText.color = workStoppedColor;
            }
            else
            {
                stateText.text = Localization.Translate("待机");
                stateText.color = idleColor;
            }
        }
    }

    /// <summary>
    /// Handles clicks on either output button: a held matching item is put into that buffer, and an
    /// empty hand takes the whole buffer.
    /// </summary>
    public void OnProductUIButtonClick(int itemId)
    {
        if (fractionatorId == 0 || factory == null || player == null)
        {
            return;
        }
        FractionatorComponent fractionator = factorySystem.fractionatorPool[fractionatorId];
        if (fractionator.id != fractionatorId)
        {
            return;
        }
        // A held item with count 0 is cleared from the hand and nothing else happens on this
        // click.
        if (player.inhandItemId > 0 && player.inhandItemCount == 0)
        {
            player.SetHandItems(0, 0);
            return;
        }
        if (player.inhandItemId > 0 && player.inhandItemCount > 0)
        {
            // Only the same item as the clicked buffer can be put in, so a mismatched held item is
            // ignored.
            if (player.inhandItemId != itemId)
            {
                return;
            }
            int space = 0;
            if (itemId == fractionator.productId)
            {
                space = fractionator.productOutputMax - fractionator.productOutputCount;
            }
            else if (itemId == fractionator.fluidId)
            {
                space = fractionator.fluidOutputMax - fractionator.fluidOutputCount;
            }
            // Clamped so a buffer already over its maximum gives 0 space, which shows the
            // full-slot popup.
            if (space < 0)
            {
                space = 0;
            }
            // Moves the smaller of held count and free space, e.g. 30 held with 20 space moves 20.
            int moveCount = player.inhandItemCount < space ? player.inhandItemCount : space;
            if (moveCount <= 0)
            {
                UIRealtimeTip.Popup(Localization.Translate("栏位已满"), true, 0);
                return;
            }
            int handCount = player.inhandItemCount;
            int handInc = player.inhandItemInc;
            int count = moveCount;
            // handCount and handInc are local copies; the hand is updated through the Unsafe
            // setters afterwards.
            int incMoved = split_inc(ref handCount, ref handInc, count);
            // Only the fluid buffer tracks increments, so a product put in adds its count but not
            // its increment.
            if (itemId == fractionator.productId)
            {
                factorySystem.fractionatorPool[fractionatorId].productOutputCount = count + fractionator.productOutputCount;
            }
            else if (itemId == fractionator.fluidId)
            {
                factorySystem.fractionatorPool[fractionatorId].fluidOutputCount = count + fractionator.fluidOutputCount;
                factorySystem.fractionatorPool[fractionatorId].fluidOutputInc = incMoved + fractionator.fluidOutputInc;
            }
            player.AddHandItemCount_Unsafe(-count);
            player.SetHandItemInc_Unsafe(player.inhandItemInc - incMoved);
            // An emptied hand is fully reset to id, count and increment 0.
            if (player.inhandItemCount <= 0)
            {
                player.SetHandItemId_Unsafe(0);
                player.SetHandItemCount_Unsafe(0);
                player.SetHandItemInc_Unsafe(0);
                return;
            }
        }
        else if (player.inhandItemId == 0 && player.inhandItemCount == 0)
        {
            // The product buffer carries no increment, so taking from it gives 0 increment.
            int takeCount = itemId == fractionator.productId ? fractionator.productOutputCount : fractionator.fluidOutputCount;
            int takeInc = itemId == fractionator.productId ? 0 : fractionator.fluidOutputInc;
            if (takeCount == 0)
            {
                return;
            }
            // Ctrl or Shift sends the stack to the inventory, and the pickup notice appears only
            // if some items were added; otherwise the whole stack goes to the hand.
            if (VFInput.control || VFInput.shift)
            {
                int added = player.TryAddItemToPackage(itemId, takeCount, takeInc, false);
                if (added > 0)
                {
                    UIItemup.Up(itemId, added);
                }
            }
            else
            {
                player.SetHandItemId_Unsafe(itemId);
                player.SetHandItemCount_Unsafe(takeCount);
                player.SetHandItemInc_Unsafe(takeInc);
            }
            // The buffer is emptied after either path, whatever count TryAddItemToPackage
            // returned.
            if (itemId == fractionator.productId)
            {
                factorySystem.fractionatorPool[fractionatorId].productOutputCount = 0;
                return;
            }
            if (itemId == fractionator.fluidId)
            {
                factorySystem.fractionatorPool[fractionatorId].fluidOutputCount = 0;
                factorySystem.fractionatorPool[fractionatorId].fluidOutputInc = 0;
            }
        }
    }

    /// <summary>
    /// Refreshes the window title from the prototype of the entity owning the fractionator; it does
    /// nothing while the window is inactive.
    /// </summary>
    public void OnFractionatorIdChange()
    {
        if (active)
        {
            if (fractionatorId == 0 || factory == null)
            {
                this._Close();
                return;
            }
            FractionatorComponent fractionator = factorySystem.fractionatorPool[fractionatorId];
            if (fractionator.id != fractionatorId)
            {
                this._Close();
                return;
            }
            // The title comes from the entity's prototype, found through the fractionator's
            // entityId.
            ItemProto itemProto = LDB.items.Select(factory.entityPool[fractionator.entityId].protoId);
            titleText.text = itemProto.name;
        }
    }
    
    /// <summary>
    /// Moves p items out of a stack of n with total increment m, lowering n and m in place and
    /// returning the increment moved. The even per-item share goes with each moved item, and any
    /// remainder beyond what the items left behind can hold also moves. For example, n=10, m=25,
    /// p=8: average 2, remainder 5, 2 items stay, 5−2=3 &gt; 0, so it returns 16+3=19 and leaves
    /// m=6. With p=4, 6 stay, 5−6 &lt; 0, so it returns 8 and leaves m=17.
    /// </summary>
    private int split_inc(ref int n, ref int m, int p)
    {
        // An empty stack returns 0 before the division by n.
        if (n == 0)
        {
            return 0;
        }
        int incAverage = m / n;
        int incRemainder = m - incAverage * n;
        n -= p;
        incRemainder -= n;
        incAverage = (incRemainder > 0) ? (incAverage * p + incRemainder) : (incAverage * p);
        m -= incAverage;
        return incAverage;
    }

    #endregion
}
