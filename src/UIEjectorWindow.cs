/*
 * Shows one mass-driver-style ejector from the local planet's factory and lets the player edit it,
 * as a Unity window built on ManualBehaviour lifecycle hooks. Setting ejectorId while the window
 * is open rebinds it; _OnOpen first caches the factory, power system, player and Dyson swarm, and
 * _OnClose clears them again. The bullet slot is mirrored into a one-slot StorageComponent shown
 * by servingBox: each frame, before manual edits and on fast fill, the ejector's values are copied
 * into it, and onStorageChange writes the count and inc back. _OnUpdate reads the live ejector
 * every frame to draw power, charge progress, status, aim angles and sail count, and pushes the
 * orbit and sandbox boost choices.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIEjectorWindow : ManualBehaviour
{
    /// <summary>
    /// Assigning this rebinds the window at once through OnEjectorIdChange, which does nothing
    /// while the window is inactive and closes it for id 0 or a stale pool slot.
    /// </summary>
    public int ejectorId
    {
        get => this._ejectorId;
        set
        {
            _ejectorId = value;
            OnEjectorIdChange();
        }
    }

    [SerializeField] public RectTransform windowTrans;
    [SerializeField] public Text titleText;
    [SerializeField] public Image powerIcon;
    [SerializeField] public Text powerText;
    [SerializeField] public Text stateText;
    [SerializeField] public Text valueText1;
    [SerializeField] public Text valueText2;
    [SerializeField] public Text valueText3;
    [SerializeField] public Text valueText4;
    [SerializeField] public Text valueText5;
    [SerializeField] public Text valueText6;
    [SerializeField] public RectTransform servingGroup;
    [SerializeField] public UIStorageGrid servingBox;
    [SerializeField] public Image chargeFg;
    [SerializeField] public UIOrbitPicker orbitPicker;
    [SerializeField] public UISwitch boostSwitch;
    [Header("Colors & Settings")]
    [SerializeField] public Color powerNormalColor;
    [SerializeField] public Color powerLowColor;
    [SerializeField] public Color powerNormalIconColor;
    [SerializeField] public Color powerLowIconColor;
    [SerializeField] public Color powerOffColor;
    [SerializeField] public Color idleColor;
    [SerializeField] public Color workNormalColor;
    [SerializeField] public Color workStoppedColor;
    [SerializeField] public Color chargeColor;
    [SerializeField] public Color coldColor;

    /// <summary>
    /// Zero means no ejector is bound; _OnClose resets it to 0 directly so the setter's rebinding
    /// logic does not run.
    /// </summary>
    private int _ejectorId;
    public PlanetFactory factory;
    public FactorySystem factorySystem;
    public PowerSystem powerSystem;
    public Player player;
    public DysonSwarm dysonSwarm;
    /// <summary>
    /// Single-slot proxy for the ejector's bullet slot, created in OnServingBoxChange and released
    /// in FreeServingBox; null while no valid ejector is bound.
    /// </summary>
    StorageComponent servingStorage = null;
    /// <summary>
    /// Fixed-width template whose number slots are rewritten in place each frame before ToString.
    /// </summary>
    StringBuilder powerServedSB;

    protected override void _OnCreate()
    {
        this.servingBox._Create();
    }

    protected override void _OnDestroy()
    {
        this.servingBox._Destroy();
    }

    protected override bool _OnInit()
    {
        // The writes in _OnUpdate target fixed offsets 8 and 12, so the template must be long
        // enough to hold them.
        this.powerServedSB = new StringBuilder("         W     %", 20);

        return true;
    }

    protected override void _OnFree()
    {
        this.servingBox._Close();
        this.servingBox._Free();
    }

    protected override void _OnRegEvent()
    {
        // Refreshes the mirror from the ejector just before the player edits the grid, so the edit
        // starts from current counts rather than last frame's copy.
        this.servingBox.beforeManualChange += new Action(SyncServingStorage);
    }

    protected override void _OnUnregEvent()
    {
        this.servingBox.beforeManualChange -= new Action(SyncServingStorage);
    }

    protected override void _OnOpen()
    {
        // With no local factory the cached references stay null, and later handlers see factory ==
        // null and close or ignore input.
        if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
        {
            this.factory = GameMain.localPlanet.factory;
            this.factorySystem = this.factory.factorySystem;
            this.powerSystem = this.factory.powerSystem;
            this.player = GameMain.mainPlayer;
            this.dysonSwarm = factory.dysonSphere == null ? null : factory.dysonSphere.swarm;
            if (player != null)
            {
                // Empties the player's hand items when the window opens.
                this.player.SetHandItems(0, 0, 0);
                // Fast fill changes the ejector outside the grid, so the mirror is refreshed from
                // the ejector afterwards.
                player.controller.actionInspect.onFastFillIn += SyncServingStorage;
            }

            // Runs only after the cached systems are set, because the rebind reads factorySystem
            // and dysonSwarm.
            this.OnEjectorIdChange();

            this.orbitPicker.RegInnerEvents();
            this.orbitPicker.onOrbitButtonClick += OnSetOrbit;
            this.orbitPicker.onOrbitEditClick += OnEditOrbitClick;
        }

        // Moves the window last among its siblings so it draws above the other windows.
        this.transform.SetAsLastSibling();
    }

    protected override void _OnClose()
    {
        if (player != null)
        {
            player.controller.actionInspect.onFastFillIn -= SyncServingStorage;
        }

        if (ejectorId != 0 && player != null && factory != null)
        {
            PlayerAction_Inspect inspect = player.controller.actionInspect;
            // Clears the inspect target only when the inspected entity is this ejector, so closing
            // the window also deselects it without touching another selection.
            if (inspect.inspectId > 0 && inspect.inspectType == EObjectType.Entity && factory.entityPool[inspect.inspectId].ejectorId == ejectorId)
            {
                inspect.InspectNothing();
            }
        }

        this.orbitPicker.UnregInnerEvents();
        this.orbitPicker.onOrbitButtonClick -= OnSetOrbit;
        this.orbitPicker.onOrbitEditClick -= OnEditOrbitClick;
        // Detaches the proxy storage's change handler before the pool references are cleared
        // below.
        this.FreeServingBox();

        this._ejectorId = 0;
        this.factory = null;
        this.factorySystem = null;
        this.powerSystem = null;
        this.player = null;
        this.dysonSwarm = null;
    }

    private void OnEjectorIdChange()
    {
        if (!active) return;

        if (ejectorId == 0 || factory == null)
        {
            this._Close();
            return;
        }

        // A pool slot whose id differs from its index is treated as removed, which is why every
        // handler repeats this check.
        EjectorComponent ejector = this.factorySystem.ejectorPool[ejectorId];
        if (ejector.id != ejectorId)
        {
            this._Close();
            return;
        }

        ItemProto itemProto = LDB.items.Select(factory.entityPool[ejector.entityId].protoId);
        this.titleText.text = itemProto.name;

        // Rebuilds the proxy storage for the newly bound ejector before the orbit picker and boost
        // switch are synced.
        OnServingBoxChange();
        this.orbitPicker.orbitId = ejector.orbitId;
        this.orbitPicker.UpdateEnables(this.dysonSwarm == null ? null : this.dysonSwarm.orbits, this.dysonSwarm == null ? 0 : this.dysonSwarm.orbitCursor);
        // The boost switch is shown only with sandbox tools on; SetToggleNoEvent loads its state
        // without raising a toggle event.
        this.boostSwitch.gameObject.SetActive(GameMain.sandboxToolsEnabled);
        this.boostSwitch.SetToggleNoEvent(ejector.boost);
    }

    private void FreeServingBox()
    {
        if (this.servingStorage != null)
        {
            this.servingStorage.onStorageChange -= OnManualServingContentChange;
            this.servingStorage.Free();
            this.servingStorage = null;
        }

        this.servingBox._Free();
    }

    public void SyncServingStorage()
    {
        if (!active) return;

        if (ejectorId == 0 || factory == null) return;

        EjectorComponent ejector = this.factorySystem.ejectorPool[ejectorId];
        if (ejector.id != ejectorId) return;
        if (this.servingStorage == null) return;

        if (servingStorage != null)
        {
            // Overwrites the proxy slot with the ejector's current bullet type, count and inc; the
            // stack size of 20 matches the filter set in OnServingBoxChange.
            servingStorage.grids[0].filter = ejector.bulletId;
            servingStorage.grids[0].itemId = ejector.bulletId;
            servingStorage.grids[0].stackSize = 20;
            servingStorage.grids[0].count = ejector.bulletCount;
            servingStorage.grids[0].inc = ejector.bulletInc;

            this.servingBox.OnStorageContentChanged();
        }
    }

    public void OnManualServingContentChange()
    {
        if (ejectorId == 0 || factory == null) return;
        if (this.factorySystem.ejectorPool[ejectorId].id != ejectorId) return;

        if (this.servingStorage == null) return;

        // Only count and inc are written back; the bullet type stays under the ejector's control
        // because the slot is filtered to ejector.bulletId.
        factorySystem.ejectorPool[ejectorId].bulletCount = servingStorage.grids[0].count;
        factorySystem.ejectorPool[ejectorId].bulletInc = servingStorage.grids[0].inc;
    }

    private void OnServingBoxChange()
    {
        // Always frees the previous proxy first, so an invalid id leaves the grid freed and
        // servingStorage null.
        FreeServingBox();

        if (ejectorId == 0 || factory == null) return;

        EjectorComponent ejector = this.factorySystem.ejectorPool[ejectorId];
        if (ejector.id != ejectorId) return;

        // A filtered storage with one grid, filtered to the ejector's bullet with stack size 20,
        // so the grid UI accepts only that item.
        this.servingStorage = new StorageComponent(1);
        this.servingStorage.type = EStorageType.Filtered;
        this.servingStorage.SetFilterDirect(0, ejector.bulletId, 20);
        this.servingStorage.grids[0].count = ejector.bulletCount;
        this.servingStorage.grids[0].inc = ejector.bulletInc;
        // Subscribed after the initial count and inc are set, so that setup does not write back
        // into the ejector.
        this.servingStorage.onStorageChange += OnManualServingContentChange;
        this.servingBox.colCount = 1;
        this.servingBox._Init(servingStorage);
        this.servingBox._Open();
        this.servingBox.OnStorageContentChanged();
    }

    protected override void _OnUpdate()
    {
        if (ejectorId == 0 || factory == null)
        {
            this._Close();
            return;
        }

        EjectorComponent ejector = this.factorySystem.ejectorPool[ejectorId];
        if (ejector.id != ejectorId)
        {
            this._Close();
            return;
        }

        PowerConsumerComponent pc = this.powerSystem.consumerPool[ejector.pcId];
        int networkId = pc.networkId;
        PowerNetwork network = this.powerSystem.netPool[networkId];
        // A network id of 0 or a missing network counts as unpowered, giving ratio 0.
        float consumerRatio = network != null && networkId > 0 ? (float)network.consumerRatio : 0;
        // Served power is the required energy scaled by 60 and the satisfaction ratio; for example
        // 5000 × 60 × 0.5 gives 150000.
        long servedPower = (long)(pc.requiredEnergy * 60L * (double)consumerRatio);
        StringBuilderUtility.WriteKMG(powerServedSB, 8, servedPower, false);
        // Writes the ratio as a whole percentage, three characters wide from index 12; for example
        // 0.5 becomes 50.
        StringBuilderUtility.WriteUInt(powerServedSB, 12, 3, (uint)(consumerRatio * 100f), 1, ' ');

        // Full power uses the normal colours, a ratio above 0.1 shows the number in the low
        // colours, and anything lower replaces the number with the unpowered text and hides the
        // icon.
        if (consumerRatio == 1f)
        {
            this.powerText.text = this.powerServedSB.ToString();
            this.powerIcon.color = this.powerNormalIconColor;
            this.powerText.color = this.powerNormalColor;
        }
        else if (consumerRatio > 0.1f)
        {
            this.powerText.text = this.powerServedSB.ToString();
            this.powerIcon.color = this.powerLowIconColor;
            this.powerText.color = this.powerLowColor;
        }
        else
        {
            this.powerText.text = "未供电".Translate();
            this.powerIcon.color = Color.clear;
            this.powerText.color = this.powerOffColor;
        }

        // Copies the live ejector into the proxy every frame, so bullets added or used by the
        // factory show up in the grid.
        if (servingStorage != null)
        {
            servingStorage.grids[0].filter = ejector.bulletId;
            servingStorage.grids[0].itemId = ejector.bulletId;
            servingStorage.grids[0].stackSize = 20;
            servingStorage.grids[0].count = ejector.bulletCount;
            servingStorage.grids[0].inc = ejector.bulletInc;

            servingBox.OnStorageContentChanged();
        }
        servingBox._Update();

        int direction = ejector.direction;
        // Shots per minute from the charge plus cool time, then scaled by the proliferation table
        // and boost; for example a total of 12000000 gives 60 / 12000000 × 600000 = 3.0, which
        // stays 3.0 when the table entry is 0 and becomes 30.0 with boost.
        float speed = 60f / (ejector.chargeSpend + ejector.coldSpend) * 600000;
        speed *= (float)(Cargo.accTableMilli[ejector.incLevel] + 1);
        if (ejector.boost) speed *= 10;
        if (direction > 0)  // 充能
        {
            this.chargeFg.color = chargeColor;
        }
        else if (direction < 0)   // 冷却
        {
            this.chargeFg.color = coldColor;
        }
        else
        {
            this.chargeFg.color = idleColor;
        }

        valueText5.text = speed.ToString("0.0") + "每分钟".Translate();
        // Progress measures charge time while charging and cool time otherwise; for example time
        // 3000 with chargeSpend 6000 fills half the bar.
        float progress = (direction > 0) ? Mathf.Clamp01((float)ejector.time / (float)ejector.chargeSpend) : Mathf.Clamp01((float)ejector.time / (float)ejector.coldSpend);
        this.chargeFg.fillAmount = progress;

        // Status is chosen by priority: an unset orbit first, then no bullets, then power below
        // 0.1, then the target state, and finally whether the ejector is charging or cooling.
        if (ejector.orbitId == 0)
        {
            stateText.text = "轨道未设置".Translate();
            stateText.color = idleColor;
            valueText1.text = "-";
            valueText2.text = "-";
            valueText2.color = idleColor;
            valueText3.color = idleColor;
        }
        else if (ejector.bulletCount == 0)
        {
            stateText.text = "缺少弹射物".Translate();
            stateText.color = workStoppedColor;
            valueText1.text  = "-";
            valueText2.text  = "-";
            valueText2.color = idleColor;
            // With no bullets the elevation text still turns to the stopped colour when the target
            // is angle-limited.
            valueText3.color = ejector.targetState == EjectorComponent.ETargetState.AngleLimit ? workStoppedColor : idleColor;
        }
        else if (consumerRatio < 0.1f)
        {
            stateText.text = "电力不足".Translate();
            stateText.color = powerOffColor;
            valueText1.text  = "-";
            valueText2.text  = "-";
            valueText2.color = idleColor;
            valueText3.color = idleColor;
            // Dims the charge bar to half of the power-off colour, overriding the colour picked
            // from direction above.
            this.chargeFg.color = powerOffColor * 0.5f;
        }
        else if (ejector.targetState == EjectorComponent.ETargetState.None)
        {
            stateText.text = "待机".Translate();
            stateText.color = workStoppedColor;
            valueText1.text  = "-";
            valueText2.text  = "-";
            valueText2.color = idleColor;
            valueText3.color = idleColor;
        }
        else if (ejector.targetState == EjectorComponent.ETargetState.Blocked)
        {
            stateText.text = "路径被遮挡".Translate();
            stateText.color = workStoppedColor;
            // Distance is shown as targetDist divided by 40000 with the AU suffix; for example
            // 80000 shows "2.00 AU".
            valueText1.text  = (ejector.targetDist / 40000.0).ToString("0.00 AU");
            valueText2.text  = "路径被遮挡".Translate();
            valueText2.color = workStoppedColor;
            valueText3.color = idleColor;
        }
        else if (ejector.targetState == EjectorComponent.ETargetState.AngleLimit)
        {
            stateText.text = "俯仰限制".Translate();
            stateText.color = workStoppedColor;
            valueText1.text  = (ejector.targetDist / 40000.0).ToString("0.00 AU");
            valueText2.text  = "俯仰限制".Translate();
            valueText2.color = workStoppedColor;
            valueText3.color = workStoppedColor;
        }
        else if (ejector.direction != 0)
        {
            // While charging or cooling, anything below full power replaces the charge or cool
            // text with the low-power status.
            if (consumerRatio == 1)
            {
                stateText.text = ejector.direction > 0 ? "充能中".Translate() : "冷却中".Translate();
                stateText.color = workNormalColor;
            }
            else
            {
                stateText.text = "电力不足".Translate();
                stateText.color = powerLowColor;
            }
            valueText1.text = (ejector.targetDist / 40000.0).ToString("0.00 AU");
            valueText2.text = "可弹射".Translate();
            valueText2.color = idleColor;
            valueText3.color = idleColor;
        }
        else
        {
            stateText.text = "待机".Translate();
            stateText.color = idleColor;
            valueText1.text = "-";
            valueText2.text = "-";
            valueText2.color = idleColor;
            valueText3.color = idleColor;
        }
        // Converts the ejector's scaled local direction into degree and minute parts; the sign
        // flag is added by hand because only the magnitude parts are formatted.
        Maths.GetLatitudeLongitudeSpace(ejector.localDir * 10f, out int latD, out int latF, out int longD, out int longF, out _, out _, out bool isNegative);
        if (isNegative)
        {
            this.valueText3.text = $"-{latD}° {latF:00}′";
        }
        else
        {
            this.valueText3.text = $"{latD}° {latF:00}′";
        }
        this.valueText4.text = $"{longD}° {longF:00}′";
        if (this.dysonSwarm != null)
        {
            // Available sails are the distance between the swarm's sail cursor and its recycle
            // cursor.
            int avaliableSail = this.dysonSwarm.sailCursor - this.dysonSwarm.sailRecycleCursor;
            this.valueText6.text = avaliableSail.ToString();
        }
        else
        {
            this.valueText6.text = "0";
        }

        this.orbitPicker.orbitId = ejector.orbitId;
        // Re-syncs the picker every frame so orbits added or disabled in the swarm are reflected
        // while the window stays open.
        this.orbitPicker.UpdateEnables(this.dysonSwarm == null ? null : this.dysonSwarm.orbits, this.dysonSwarm == null ? 0 : this.dysonSwarm.orbitCursor);

        if (GameMain.sandboxToolsEnabled)
        {
            // In sandbox mode the switch state is pushed into the ejector every frame instead of
            // through a toggle event.
            this.factorySystem.ejectorPool[this.ejectorId].SetBoost(this.boostSwitch.isOn);
        }
    }

    private void OnEditOrbitClick()
    {
        // Shuts the inventory and all function windows, this one included, before opening the
        // Dyson editor.
        UIRoot.instance.uiGame.ShutPlayerInventory();
        UIRoot.instance.uiGame.ShutAllFunctionWindow();
        UIRoot.instance.uiGame.OpenDysonEditor();
    }

    private void OnSetOrbit(int orbitId)
    {
        if (ejectorId == 0 || factory == null) return;

        EjectorComponent ejector = this.factorySystem.ejectorPool[ejectorId];
        if (ejector.id != ejectorId) return;

        // Without a swarm every orbit choice, clearing included, is ignored.
        if (this.dysonSwarm == null) return;

        // A zero or negative id clears the orbit; a positive id is applied only if it is below
        // orbitCursor, its slot's id matches and the orbit is enabled, and otherwise the click
        // does nothing.
        if (orbitId <= 0)
        {
            this.factorySystem.ejectorPool[ejectorId].SetOrbit(0);
        }
        else if (orbitId < this.dysonSwarm.orbitCursor && orbitId == this.dysonSwarm.orbits[orbitId].id && this.dysonSwarm.orbits[orbitId].enabled)
        {
            this.factorySystem.ejectorPool[ejectorId].SetOrbit(orbitId);
        }
    }
}
