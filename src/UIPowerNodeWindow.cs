/*
 * Window for inspecting one power node on the local planet, with a UIPowerNetworkDesc child that
 * shows the node's network. Opening captures the local factory, power system and player. Setting
 * nodeId lays out the window for a charger or a plain node. Each update checks that the node still
 * exists, points the child at the node's network, fills in the charger state and forwards the
 * update. The window height then eases toward 20 units taller while the network exports energy.
 * Closing stops any inspection of this node's entity and clears every reference.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIPowerNodeWindow : ManualBehaviour
{
    [SerializeField]
    public UIPowerNetworkDesc powerNetworkDesc;

    [SerializeField]
    public Text titleText;

    [SerializeField]
    public RectTransform chargeGroup;
    [SerializeField]
    public RectTransform nodeGroup;
    [SerializeField]
    public RectTransform windowTrans;

    [SerializeField]
    public Text chargePowerLabelText;
    [SerializeField]
    public Text chargePowerValueText;
    [SerializeField]
    public Text chargeStateValueText;
    [SerializeField]
    public Color chargeColor;
    [SerializeField]
    public Color idleColor;

    public PlanetFactory factory;
    public PowerSystem powerSystem;
    public Player player;

    private float defaultHeight;
    private float fadeTarget;
    private float fade;

    private float toHeight;
    private int _nodeId;

    private StringBuilder sb;

    /// <summary>
    /// Changing the id reruns the layout, but only on a real change, so assigning the same id does
    /// nothing.
    /// </summary>
    public int nodeId
    {
        get
        {
            return this._nodeId;
        }
        set
        {
            if (this._nodeId != value)
            {
                this._nodeId = value;
                this.OnNodeIdChange();
            }
        }
    }

    protected override void _OnCreate()
    {
        this.sb = new StringBuilder("         W", 12);

        // Every lifecycle step is forwarded to the embedded network panel, so the panel is
        // created, opened, closed and freed together with the window.
        this.powerNetworkDesc._Create();
    }
    protected override void _OnDestroy()
    {
        this.powerNetworkDesc._Destroy();
    }

    protected override bool _OnInit()
    {
        this.powerNetworkDesc._Init(data);

        return true;
    }

    protected override void _OnFree()
    {
        this.powerNetworkDesc._Free();
    }

    protected override void _OnOpen()
    {
        if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
        {
            this.factory = GameMain.localPlanet.factory;
            this.powerSystem = this.factory.powerSystem;
            this.player = GameMain.mainPlayer;
            // Layout is rerun here because the setter only applies it while the window is active.
            this.OnNodeIdChange();
        }
        this.powerNetworkDesc._Open();

        this.transform.SetAsLastSibling();
        this.toHeight = 0f;
    }

    protected override void _OnClose()
    {
        this.powerNetworkDesc._Close();

        // If the player is inspecting an entity (inspectType 0) whose power node is this node,
        // that inspection is cleared, so closing the window also ends the selection.
        if (this.nodeId != 0 && this.factory != null)
        {
            PlayerAction_Inspect actionInspect = this.player.controller.actionInspect;
            if (actionInspect.inspectId > 0 && actionInspect.inspectType == 0
                && this.factory.entityPool[actionInspect.inspectId].powerNodeId == this.nodeId)
            {
                actionInspect.InspectNothing();
            }
        }

        this.nodeId = 0;
        this.factory = null;
        this.powerSystem = null;
        this.player = null;

        this.defaultHeight = 0f;
    }
    protected override void _OnUpdate()
    {
        if (this.nodeId == 0 || this.factory == null)
        {
            this._Close();
            return;
        }

        // The pool slot is read by id, and its stored id must still match. A mismatch means the
        // slot no longer holds this node, so the window closes.
        PowerNodeComponent powerNode = this.powerSystem.nodePool[this.nodeId];

        if (powerNode.id != this.nodeId)
        {
            this._Close();
            return;
        }

        PowerNetwork powerNetwork = this.powerSystem.netPool[powerNode.networkId];
        this.powerNetworkDesc.powerNetwork = powerNetwork;
        Assert.NotNull(powerNetwork);
        if (powerNetwork == null)
        {
            this._Close();
            return;
        }

        if (powerNode.isCharger)
        {
            // The label reads as charging only when the node needs more than its idle draw and
            // entry 2 of the mecha's energyChanges is positive. Otherwise it shows the standby
            // text and idleColor.
            if (powerNode.requiredEnergy > powerNode.idleEnergyPerTick && this.player.mecha.energyChanges[2] > 0d)
            {
                this.chargePowerLabelText.text = Localization.Translate("运行能耗");
                this.chargeStateValueText.color = this.chargeColor;
                this.chargeStateValueText.text = Localization.Translate("正在充电");
            }
            else
            {
                this.chargePowerLabelText.text = Localization.Translate("待机能耗");
                this.chargeStateValueText.color = this.idleColor;
                this.chargeStateValueText.text = Localization.Translate("待机中");
            }
            StringBuilderUtility.WriteKMG(sb, 8, powerNode.requiredEnergy * 60, true);
            this.chargePowerValueText.text = sb.ToString();
        }

        this.powerNetworkDesc._Update();

        // A positive export makes the fade target 1, which grows the window to make room for the
        // export row shown by the child panel.
        this.fadeTarget = (powerNetwork.energyExport <= 0) ? 0 : 1;

        this.DoFade();

        this.windowTrans.sizeDelta = new Vector2(420f, Mathf.Round(this.toHeight));
    }

    public void DoFade()
    {
        // fade moves 20% of the way to its target on each call. From 0 toward 1 it goes 0.2, 0.36,
        // 0.488, so a 270-high window becomes 274, 277.2, 279.76 and approaches 290.
        this.fade = Mathf.Lerp(this.fade, this.fadeTarget, 0.2f);
        this.toHeight = this.defaultHeight + (this.fade - 0f) * 20f;
    }

    private void OnNodeIdChange()
    {
        if (this.active)
        {
            if (this.nodeId == 0 || this.factory == null)
            {
                this._Close();
                return;
            }

            PowerNodeComponent powerNode = this.powerSystem.nodePool[this.nodeId];

            if (powerNode.id != this.nodeId)
            {
                this._Close();
                return;
            }

            // The title comes from the item prototype of the node's entity.
            ItemProto itemProto = LDB.items.Select((int)this.factory.entityPool[powerNode.entityId].protoId);
            this.titleText.text = itemProto.name;

            // A charger shows the charge group and needs a 360-high window with the node group
            // lower down. Other nodes hide the group and use 270. defaultHeight is the base height
            // for the fade.
            if (powerNode.isCharger)
            {
                this.chargeGroup.gameObject.SetActive(true);
                this.nodeGroup.anchoredPosition = new Vector2(0f, -140f);
                this.windowTrans.sizeDelta = new Vector2(420f, 360f);
                this.defaultHeight = 360f;
            }
            else
            {
                this.chargeGroup.gameObject.SetActive(false);
                this.nodeGroup.anchoredPosition = new Vector2(0f, -55f);
                this.windowTrans.sizeDelta = new Vector2(420f, 270f);
                this.defaultHeight = 270f;
            }
        }
    }
}
