/*
 * Shows on-screen hints for the keys and mouse buttons that apply to the player's current action;
 * each hint slides in from the right and stacks downward. UIKeyTips creates its named hint nodes
 * when opened, through the RegisterTip overloads and CreateTip, and keeps them in allTips. Each
 * frame it recomputes every named node's desired flag from the controller, the player and the open
 * windows. It queues newly desired nodes in slideIns, slides out unwanted ones, gives desired
 * nodes stacking indices, and releases queued nodes one at a time with a cooldown. Each
 * UIKeyTipNode eases its own slide and height, and closes once fully slid out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIKeyTipNode : ManualBehaviour
{
    public UIKeyTips tipManager;

    [SerializeField]
    public RectTransform rectTrans;

    [SerializeField]
    public RectTransform codeGroup;

    [SerializeField]
    public Image mouseImageGroup;

    [SerializeField]
    public Image mouseButtonImage;

    [SerializeField]
    public Text mouseButtonText;

    [SerializeField]
    public Image keyImageGroup;

    [SerializeField]
    public Text keyCodeText;

    [SerializeField]
    public Image combineMouseImageGroup;

    [SerializeField]
    public Image combineMouseButtonImage;

    [SerializeField]
    public Text combineMouseButtonText;

    [SerializeField]
    public Text combineKeyCodeText;

    [SerializeField]
    public Text tipTextComp;

    [SerializeField]
    public Sprite mouseLeftButton;

    [SerializeField]
    public Sprite mouseRightButton;

    [SerializeField]
    public Sprite mouseMiddleButton;

    /// <summary>
    /// Slot assigned by UIKeyTips; the target y is index * -50, so slot 2 sits at -100.
    /// </summary>
    public int index;

    /// <summary>
    /// 0 means hidden at x 280 and 1 means fully shown at x 0; targetSlide is the value slide moves
    /// toward.
    /// </summary>
    private float slide;

    private float targetSlide;

    /// <summary>
    /// Written each frame by UIKeyTips.UpdateTipDesiredState and read by UIKeyTips._OnUpdate, which
    /// decides whether to slide the node in or out.
    /// </summary>
    public bool desired;

    private float yPos;

    /// <summary>
    /// Opening places the node at its slot, off to the right, before targetSlide starts moving it
    /// in.
    /// </summary>
    public void SlideIn()
    {
        this._Open();
        this.targetSlide = 1f;
    }

    /// <summary>
    /// The node stays active and keeps updating until slide reaches 0; then _OnUpdate closes it.
    /// </summary>
    public void SlideOut()
    {
        this.targetSlide = 0f;
    }

    /// <summary>
    /// Turns on the key group and sizes it 40 by 40 inside a 50-wide code area; the mouse groups
    /// are not touched here.
    /// </summary>
    public void SetKeyTip(string key, string tipText)
    {
        this.codeGroup.sizeDelta = new Vector2(50f, 0f);
        this.keyImageGroup.rectTransform.sizeDelta = new Vector2(40f, 40f);
        this.tipTextComp.text = tipText;
        this.keyImageGroup.gameObject.SetActive(true);
        this.keyCodeText.text = key;
    }

    /// <summary>
    /// Buttons 0, 1 and 2 map to the left, right and middle sprites and the letters L, R and M. Any
    /// other value leaves the button image and letter as they were.
    /// </summary>
    public void SetMouseTip(int mouseButton, string tipText)
    {
        this.codeGroup.sizeDelta = new Vector2(50f, 0f);
        this.tipTextComp.text = tipText;
        this.mouseImageGroup.gameObject.SetActive(true);
        if (mouseButton == 0)
        {
            this.mouseButtonImage.sprite = this.mouseLeftButton;
            this.mouseButtonText.text = "L";
            return;
        }
        if (mouseButton == 1)
        {
            this.mouseButtonImage.sprite = this.mouseRightButton;
            this.mouseButtonText.text = "R";
            return;
        }
        if (mouseButton == 2)
        {
            this.mouseButtonImage.sprite = this.mouseMiddleButton;
            this.mouseButtonText.text = "M";
        }
    }

    /// <summary>
    /// Both keys share the single key label as holdkey+key: CTRL and C show "CTRL+C". The key image
    /// is 80 wide inside a 90-wide code area.
    /// </summary>
    public void SetCombineKeyTip(string holdkey, string key, string tipText)
    {
        this.codeGroup.sizeDelta = new Vector2(90f, 0f);
        this.keyImageGroup.rectTransform.sizeDelta = new Vector2(80f, 40f);
        this.tipTextComp.text = tipText;
        this.keyImageGroup.gameObject.SetActive(true);
        this.keyCodeText.text = holdkey + "+" + key;
    }

    /// <summary>
    /// Uses the same button mapping as SetMouseTip, but on the combined group, with the key in its
    /// own label and a 100-wide code area.
    /// </summary>
    public void SetCombineKeyMouseTip(string key, int mouseButton, string tipText)
    {
        this.codeGroup.sizeDelta = new Vector2(100f, 0f);
        this.tipTextComp.text = tipText;
        this.combineMouseImageGroup.gameObject.SetActive(true);
        this.combineKeyCodeText.text = key;
        if (mouseButton == 0)
        {
            this.combineMouseButtonImage.sprite = this.mouseLeftButton;
            this.combineMouseButtonText.text = "L";
            return;
        }
        if (mouseButton == 1)
        {
            this.combineMouseButtonImage.sprite = this.mouseRightButton;
            this.combineMouseButtonText.text = "R";
            return;
        }
        if (mouseButton == 2)
        {
            this.combineMouseButtonImage.sprite = this.mouseMiddleButton;
            this.combineMouseButtonText.text = "M";
        }
    }

    protected override void _OnCreate()
    {
        // Starts off to the right at x 280, the same offset that a slide of 0 gives.
        this.rectTrans.anchoredPosition = new Vector2(280f, 0f);
    }

    protected override void _OnDestroy()
    {
    }

    protected override bool _OnInit()
    {
        return true;
    }

    protected override void _OnFree()
    {
    }

    protected override void _OnOpen()
    {
        // Snaps y straight to the slot, so a node sliding in does not also glide vertically from
        // an older position.
        this.yPos = (float)this.index * -50f;
        this.rectTrans.anchoredPosition = new Vector2(280f, (float)this.index * -50f);
    }

    protected override void _OnClose()
    {
    }

    protected override void _OnUpdate()
    {
        // Both values move toward their targets through Lerp.Tween at rate 12. The applied
        // position is rounded to whole units.
        this.slide = Lerp.Tween(this.slide, this.targetSlide, 12f);
        this.yPos = Lerp.Tween(this.yPos, (float)this.index * -50f, 12f);
        // x goes from 280 at slide 0 to 0 at slide 1; a slide of 0.5 gives 140.
        this.rectTrans.anchoredPosition = new Vector2(Mathf.Round(Mathf.Lerp(280f, 0f, this.slide)), Mathf.Round(this.yPos));
        // Closes only when slide equals 0 exactly while heading out; a node that is still sliding
        // out stays active.
        if (this.targetSlide == 0f && this.slide == 0f)
        {
            this._Close();
            return;
        }
    }
}

public class UIKeyTips : ManualBehaviour
{
    [SerializeField]
    public RectTransform rectTrans;

    [SerializeField]
    public UIKeyTipNode prefab;

    /// <summary>
    /// Every node made by CreateTip, in registration order; desired nodes stack in this order.
    /// </summary>
    private List<UIKeyTipNode> allTips;

    /// <summary>
    /// Desired but inactive nodes waiting to slide in, oldest first; the Contains check keeps any
    /// node from being queued twice.
    /// </summary>
    private List<UIKeyTipNode> slideIns;

    private Player player;

    private PlayerController controller;

    private UIGame uiGame;

    /// <summary>
    /// Seconds until the next queued node may slide in. It is held at kFirstCoolDown while the
    /// queue is empty, so the first tip of a burst waits 0.8 s and later ones follow 0.15 s apart.
    /// </summary>
    private float cdTime;

    private const float kCoolDown = 0.15f;

    private const float kFirstCoolDown = 0.8f;

    /// <summary>
    /// Each of these fields holds one node set in RegisterAllTips and switched by name in
    /// UpdateTipDesiredState.
    /// </summary>
    [NonSerialized]
    public UIKeyTipNode mouseLeftInPackageEmptyHand;

    [NonSerialized]
    public UIKeyTipNode mouseRightInPackageEmptyHand;

    [NonSerialized]
    public UIKeyTipNode shiftInPackageEmptyHand;

    [NonSerialized]
    public UIKeyTipNode ctrlInPackageEmptyHand;

    [NonSerialized]
    public UIKeyTipNode shiftTransPackageEmptyHand;

    [NonSerialized]
    public UIKeyTipNode ctrlTransPackageEmptyHand;

    [NonSerialized]
    public UIKeyTipNode mouseRightInBuildMode0;

    [NonSerialized]
    public UIKeyTipNode mouseLeftInBuildMode1;

    [NonSerialized]
    public UIKeyTipNode mouseLeftDragInBuildMode1;

    [NonSerialized]
    public UIKeyTipNode rKeyInBuildMode1;

    [NonSerialized]
    public UIKeyTipNode rKeyInBuildMode2;

    [NonSerialized]
    public UIKeyTipNode tabInBuildMode1;

    [NonSerialized]
    public UIKeyTipNode tabGapInBuildMode1;

    [NonSerialized]
    public UIKeyTipNode plusGapInBuildMode1;

    [NonSerialized]
    public UIKeyTipNode minusGapInBuildMode1;

    [NonSerialized]
    public UIKeyTipNode removeInserterInBuildMode1;

    [NonSerialized]
    public UIKeyTipNode shiftInBuildMode0;

    [NonSerialized]
    public UIKeyTipNode shiftInBuildMode1;

    [NonSerialized]
    public UIKeyTipNode shiftInBuildModeU;

    [NonSerialized]
    public UIKeyTipNode shiftInBuildModeX;

    [NonSerialized]
    public UIKeyTipNode shiftInBuildMode2;

    [NonSerialized]
    public UIKeyTipNode mouseLeftInBuildMode2Stage0;

    [NonSerialized]
    public UIKeyTipNode mouseLeftInBuildMode2Stage1;

    [NonSerialized]
    public UIKeyTipNode mouseRightInBuildMode2Stage1;

    [NonSerialized]
    public UIKeyTipNode mouseLeftInBuildMode3Stage0;

    [NonSerialized]
    public UIKeyTipNode mouseLeftInBuildMode3Stage1;

    [NonSerialized]
    public UIKeyTipNode mouseRightInBuildMode3Stage1;

    [NonSerialized]
    public UIKeyTipNode mouseLeftInBuildModeX;

    [NonSerialized]
    public UIKeyTipNode mouseRightInBuildModeX;

    [NonSerialized]
    public UIKeyTipNode mouseLeftInBuildModeU;

    [NonSerialized]
    public UIKeyTipNode mouseRightInBuildModeU;

    [NonSerialized]
    public UIKeyTipNode upKeyInBuildModeU;

    [NonSerialized]
    public UIKeyTipNode downKeyInBuildModeU;

    [NonSerialized]
    public UIKeyTipNode upKeyInBuildMode2;

    [NonSerialized]
    public UIKeyTipNode downKeyInBuildMode2;

    [NonSerialized]
    public UIKeyTipNode zeroKeyInBuildMode2;

    [NonSerialized]
    public UIKeyTipNode plusKeyInBuildMode4;

    [NonSerialized]
    public UIKeyTipNode minusKeyInBuildMode4;

    [NonSerialized]
    public UIKeyTipNode putBackKeyInHand;

    [NonSerialized]
    public UIKeyTipNode deleteKeyInHand;

    [NonSerialized]
    public UIKeyTipNode altKeyWhenFly;

    [NonSerialized]
    public UIKeyTipNode mouseRightGlobeMap;

    [NonSerialized]
    public UIKeyTipNode shiftInPlantMode;

    [NonSerialized]
    public UIKeyTipNode rKeyInPlantMode;

    /// <summary>
    /// Counts consecutive frames with items in hand, and resets to 0 on any frame with none.
    /// </summary>
    private int handItemCounter;

    /// <summary>
    /// Returns null without creating a node until this component is initialised.
    /// </summary>
    public UIKeyTipNode RegisterTip(string key, string tipText)
    {
        if (!this.inited)
        {
            return null;
        }
        UIKeyTipNode tip = this.CreateTip();
        tip.SetKeyTip(key, tipText);
        return tip;
    }

    /// <summary>
    /// mouseButton follows SetMouseTip: 0 is left, 1 is right, 2 is middle.
    /// </summary>
    public UIKeyTipNode RegisterTip(int mouseButton, string tipText)
    {
        if (!this.inited)
        {
            return null;
        }
        UIKeyTipNode tip = this.CreateTip();
        tip.SetMouseTip(mouseButton, tipText);
        return tip;
    }

    public UIKeyTipNode RegisterTip(string holdkey, string key, string tipText)
    {
        if (!this.inited)
        {
            return null;
        }
        UIKeyTipNode tip = this.CreateTip();
        tip.SetCombineKeyTip(holdkey, key, tipText);
        return tip;
    }

    /// <summary>
    /// A key held with a mouse button, such as SHIFT with 0 for shift plus left click.
    /// </summary>
    public UIKeyTipNode RegisterTip(string key, int mouseButton, string tipText)
    {
        if (!this.inited)
        {
            return null;
        }
        UIKeyTipNode tip = this.CreateTip();
        tip.SetCombineKeyMouseTip(key, mouseButton, tipText);
        return tip;
    }

    /// <summary>
    /// Each copy of the prefab goes under the prefab's parent and is initialised with this
    /// component's data. It stays closed until SlideIn opens it.
    /// </summary>
    public UIKeyTipNode CreateTip()
    {
        UIKeyTipNode tip = UnityEngine.Object.Instantiate<UIKeyTipNode>(this.prefab, this.prefab.transform.parent);
        tip._Create();
        tip._Init(this.data);
        this.allTips.Add(tip);
        return tip;
    }

    protected override void _OnCreate()
    {
        this.allTips = new List<UIKeyTipNode>();
        this.slideIns = new List<UIKeyTipNode>();
    }

    protected override void _OnDestroy()
    {
        this.allTips = null;
        this.slideIns = null;
    }

    /// <summary>
    /// data must be a GameData whose mainPlayer has a controller. Player, controller and uiGame are
    /// cached here for UpdateTipDesiredState.
    /// </summary>
    protected override bool _OnInit()
    {
        this.player = (this.data as GameData).mainPlayer;
        this.controller = this.player.controller;
        this.uiGame = UIRoot.instance.uiGame;
        return true;
    }

    /// <summary>
    /// Destroys every created node and drops the references cached in _OnInit.
    /// </summary>
    protected override void _OnFree()
    {
        for (int i = 0; i < this.allTips.Count; i++)
        {
            if (this.allTips[i] != null)
            {
                this.allTips[i]._Destroy();
            }
        }
        this.allTips.Clear();
        this.slideIns.Clear();
        this.player = null;
        this.controller = null;
        this.uiGame = null;
    }

    /// <summary>
    /// Nodes are made on open rather than on create, because RegisterTip returns null until the
    /// component is initialised.
    /// </summary>
    protected override void _OnOpen()
    {
        this.RegisterAllTips();
    }

    protected override void _OnUpdate()
    {
        // Desired flags are refreshed first, because the queueing, sliding out and indexing below
        // all read them.
        this.UpdateTipDesiredState();
        this.UpdateRectTrans();
        for (int i = 0; i < this.allTips.Count; i++)
        {
            UIKeyTipNode tip = this.allTips[i];
            if (tip == null)
            {
                continue;
            }
            // A player who is not alive hides every tip, whatever its desired flag.
            if (tip.desired && this.player.isAlive)
            {
                // A node that is still active while sliding out is not requeued until it has fully
                // closed.
                if (!tip.active && !this.slideIns.Contains(tip))
                {
                    this.slideIns.Add(tip);
                }
            }
            else
            {
                if (this.slideIns.Contains(tip))
                {
                    this.slideIns.Remove(tip);
                }
                if (tip.active)
                {
                    tip.SlideOut();
                }
            }
        }
        // Indices count only desired nodes, in allTips order, so hidden nodes leave no gaps: if
        // the first and third nodes are desired they get 0 and 1. Nodes sliding out keep their old
        // index.
        int index = 0;
        for (int j = 0; j < this.allTips.Count; j++)
        {
            UIKeyTipNode tip = this.allTips[j];
            if (tip != null && tip.desired)
            {
                tip.index = index;
                index++;
            }
        }
        // At most one queued node is released per frame, followed by a wait of kCoolDown.
        if (this.cdTime <= 0f && this.slideIns.Count > 0)
        {
            this.slideIns[0].SlideIn();
            this.slideIns.RemoveAt(0);
            this.cdTime = kCoolDown;
            base.transform.SetAsLastSibling();
        }
        this.cdTime -= Time.deltaTime;
        // With a queue, cdTime counts down and is clamped at 0. An empty queue resets it to
        // kFirstCoolDown, so the next batch starts 0.8 s later.
        if (this.slideIns.Count == 0)
        {
            this.cdTime = kFirstCoolDown;
        }
        if (this.cdTime < 0f)
        {
            this.cdTime = 0f;
        }
        // Nodes are updated here, including those sliding out, so they can finish moving and
        // close.
        for (int k = 0; k < this.allTips.Count; k++)
        {
            if (this.allTips[k] != null)
            {
                this.allTips[k]._Update();
            }
        }
    }

    /// <summary>
    /// Globe view puts the panel at y 330, normal play at 300, and the combat screen GUI at -220.
    /// </summary>
    public void UpdateRectTrans()
    {
        if (UIGame.viewMode == EViewMode.Globe)
        {
            this.rectTrans.anchoredPosition = new Vector2(0f, 330f);
            return;
        }
        if (!VFInput.inCombatScreenGUI)
        {
            this.rectTrans.anchoredPosition = new Vector2(0f, 300f);
            return;
        }
        this.rectTrans.anchoredPosition = new Vector2(0f, -220f);
    }

    /// <summary>
    /// Each field gets one node with translated text, and the order of these calls fixes the order
    /// in which desired tips stack. The text arguments are lookup keys for Localization.Translate.
    /// </summary>
    private void RegisterAllTips()
    {
        this.mouseLeftInPackageEmptyHand = this.RegisterTip(0, Localization.Translate("拿起物品"));
        this.mouseRightInPackageEmptyHand = this.RegisterTip(1, Localization.Translate("拆分物品"));
        this.shiftInPackageEmptyHand = this.RegisterTip("SHIFT", 0, Localization.Translate("拿起多格同类物品"));
        this.ctrlInPackageEmptyHand = this.RegisterTip("CTRL", 0, Localization.Translate("拿起全部同类物品"));
        this.shiftTransPackageEmptyHand = this.RegisterTip("SHIFT", 0, Localization.Translate("转移一组物品"));
        this.ctrlTransPackageEmptyHand = this.RegisterTip("CTRL", 0, Localization.Translate("转移全部物品"));
        this.mouseRightInBuildMode0 = this.RegisterTip(1, Localization.Translate("退出建造模式"));
        this.mouseLeftInBuildMode1 = this.RegisterTip(0, Localization.Translate("确定建造"));
        this.mouseLeftDragInBuildMode1 = this.RegisterTip(0, Localization.Translate("拖动批量建造"));
        this.rKeyInBuildMode1 = this.RegisterTip("R", Localization.Translate("旋转建筑"));
        this.tabInBuildMode1 = this.RegisterTip("TAB", Localization.Translate("切换样式"));
        this.tabGapInBuildMode1 = this.RegisterTip("TAB", Localization.Translate("调整间隔"));
        this.plusGapInBuildMode1 = this.RegisterTip("+", Localization.Translate("扩大间隔"));
        this.minusGapInBuildMode1 = this.RegisterTip("-", Localization.Translate("缩小间隔"));
        this.removeInserterInBuildMode1 = this.RegisterTip("`", Localization.Translate("去除分拣器"));
        this.shiftInBuildMode0 = this.RegisterTip("SHIFT", Localization.Translate("建造模式下移动"));
        this.shiftInBuildMode1 = this.RegisterTip("SHIFT", Localization.Translate("按住忽略吸附"));
        this.mouseLeftInBuildMode2Stage0 = this.RegisterTip(0, Localization.Translate("确定起始点"));
        this.mouseLeftInBuildMode2Stage1 = this.RegisterTip(0, Localization.Translate("确定线路"));
        this.mouseRightInBuildMode2Stage1 = this.RegisterTip(1, Localization.Translate("重新绘制"));
        this.mouseLeftInBuildMode3Stage0 = this.RegisterTip(0, Localization.Translate("点击确定起始点"));
        this.mouseLeftInBuildMode3Stage1 = this.RegisterTip(0, Localization.Translate("确定建造"));
        this.mouseRightInBuildMode3Stage1 = this.RegisterTip(1, Localization.Translate("返回上一步"));
        this.mouseLeftInBuildModeX = this.RegisterTip(0, Localization.Translate("点击建筑确认拆除"));
        this.shiftInBuildModeX = this.RegisterTip("SHIFT", 0, Localization.Translate("连锁拆除"));
        this.mouseRightInBuildModeX = this.RegisterTip(1, Localization.Translate("退出拆除模式"));
        this.mouseLeftInBuildModeU = this.RegisterTip(0, Localization.Translate("点击建筑确认升级"));
        this.shiftInBuildModeU = this.RegisterTip("SHIFT", 0, Localization.Translate("连锁升级"));
        this.mouseRightInBuildModeU = this.RegisterTip(1, Localization.Translate("退出升级模式"));
        this.rKeyInBuildMode2 = this.RegisterTip("R", Localization.Translate("切换路径"));
        this.shiftInBuildMode2 = this.RegisterTip("SHIFT", Localization.Translate("按住忽略建筑吸附"));
        this.upKeyInBuildModeU = this.RegisterTip("↑", Localization.Translate("升级建筑提示"));
        this.downKeyInBuildModeU = this.RegisterTip("↓", Localization.Translate("降级建筑提示"));
        this.upKeyInBuildMode2 = this.RegisterTip("↑", Localization.Translate("升高一级"));
        this.downKeyInBuildMode2 = this.RegisterTip("↓", Localization.Translate("下降一级"));
        this.zeroKeyInBuildMode2 = this.RegisterTip("0", Localization.Translate("重置至地面"));
        this.plusKeyInBuildMode4 = this.RegisterTip("+", Localization.Translate("扩大光标"));
        this.minusKeyInBuildMode4 = this.RegisterTip("-", Localization.Translate("缩小光标"));
        this.putBackKeyInHand = this.RegisterTip(1, Localization.Translate("放回物品"));
        this.deleteKeyInHand = this.RegisterTip("Delete", Localization.Translate("丢弃物品"));
        this.altKeyWhenFly = this.RegisterTip("ALT", Localization.Translate("返回陆地"));
        this.mouseRightGlobeMap = this.RegisterTip(1, Localization.Translate("快速移动"));
        this.shiftInPlantMode = this.RegisterTip("SHIFT", Localization.Translate("按住忽略吸附"));
        this.rKeyInPlantMode = this.RegisterTip("R", Localization.Translate("旋转矿物"));
    }

    /// <summary>
    /// Derives the mode flags once from the controller's command, then sets every named node's
    /// desired flag. Nothing here opens or closes nodes.
    /// </summary>
    private void UpdateTipDesiredState()
    {
        // Within a Build command, a cmd.mode of 0 or more is normal building unless a blueprint
        // mode is set, -1 is dismantling and -2 is upgrading. Blueprint mode is any Build command
        // whose blueprint mode is not None.
        bool inBuildMode = this.controller.cmd.type == ECommand.Build && this.controller.cmd.mode >= 0 && this.controller.actionBuild.blueprintMode == EBlueprintMode.None;
        bool inDismantleMode = this.controller.cmd.type == ECommand.Build && this.controller.cmd.mode == -1;
        bool inUpgradeMode = this.controller.cmd.type == ECommand.Build && this.controller.cmd.mode == -2;
        bool inBlueprintMode = this.controller.cmd.type == ECommand.Build && this.controller.actionBuild.blueprintMode != EBlueprintMode.None;
        bool inPlantMode = this.controller.cmd.type == ECommand.Plant && this.controller.actionPlant.plantMode;
        bool inRemovalMode = this.controller.cmd.type == ECommand.Plant && this.controller.actionPlant.removalMode;
        bool onGUI = VFInput.onGUI;
        int buildMode = this.controller.cmd.mode;
        int buildStage = this.controller.cmd.stage;
        // The hand counts as empty only when both the item id and the count are 0.
        bool handEmpty = this.player.inhandItemId == 0 && this.player.inhandItemCount == 0;
        bool inventoryOpened = this.uiGame.inventoryWindow.active;
        bool storageOpened = this.uiGame.storageWindow.active;
        bool multiStorages = UIStorageGrid.openedStorages.Count > 1;
        bool functionWindowOpened = this.uiGame.isAnyFunctionWindowActive && !storageOpened;
        bool storageHasItem = false;
        ItemProto handProto = LDB.items.Select(this.player.inhandItemId);
        // Scans the opened storages until any grid slot has a positive count. Storages whose data
        // is not a StorageComponent are skipped.
        for (int i = 0; i < UIStorageGrid.openedStorages.Count; i++)
        {
            StorageComponent storage = UIStorageGrid.openedStorages[i].data as StorageComponent;
            if (storage != null)
            {
                for (int j = 0; j < storage.size; j++)
                {
                    if (storage.grids[j].count > 0)
                    {
                        storageHasItem = true;
                        break;
                    }
                }
            }
            if (storageHasItem)
            {
                break;
            }
        }
        // Package tips need stored items, an empty hand, the inventory open, no building and no
        // other function window. The middle term holds when more than one grid is open and the
        // storage window is active, or when at most one grid is open and the storage window is
        // not; two grids with the storage window shut fails it.
        bool packageTips = !inBuildMode && !inBlueprintMode && storageHasItem && handEmpty && inventoryOpened && ((multiStorages && storageOpened) || (!multiStorages && !storageOpened)) && !functionWindowOpened;
        if (this.player.inhandItemCount > 0)
        {
            this.handItemCounter++;
        }
        else
        {
            this.handItemCounter = 0;
        }
        // Globe view or a later view mode, or the combat screen, turns off every tip that tests
        // hideTips. Several build tips below test only inCombat, or neither.
        bool hideTips = UIGame.viewMode >= EViewMode.Globe || VFInput.inCombatScreenGUI;
        bool inCombat = VFInput.inCombatScreenGUI;
        this.mouseLeftInPackageEmptyHand.desired = packageTips && !hideTips;
        this.mouseRightInPackageEmptyHand.desired = packageTips && !hideTips;
        // Without the storage window, the SHIFT and CTRL tips describe picking up; with it, the
        // transfer variants show instead.
        this.shiftInPackageEmptyHand.desired = packageTips && !storageOpened && !hideTips;
        this.ctrlInPackageEmptyHand.desired = packageTips && !storageOpened && !hideTips;
        this.shiftTransPackageEmptyHand.desired = packageTips && storageOpened && !hideTips;
        this.ctrlTransPackageEmptyHand.desired = packageTips && storageOpened && !hideTips;
        this.mouseRightInBuildMode0.desired = inBuildMode && buildMode == 0 && !hideTips;
        this.mouseLeftInBuildMode1.desired = inBuildMode && buildMode == 1 && !onGUI && !hideTips;
        // The drag hint shows only before the first click (stage 0), and only for items whose
        // prefab allows drag building. The gap tips below cover stage 1.
        this.mouseLeftDragInBuildMode1.desired = inBuildMode && buildMode == 1 && !onGUI && !hideTips && buildStage == 0 && handProto != null && handProto.prefabDesc.dragBuild;
        this.rKeyInBuildMode1.desired = inBuildMode && buildMode == 1 && !onGUI && !hideTips;
        this.tabInBuildMode1.desired = inBuildMode && buildMode == 1 && handProto != null && handProto.ModelCount > 1 && !onGUI && !hideTips;
        this.tabGapInBuildMode1.desired = inBuildMode && buildMode == 1 && buildStage == 1 && handProto != null && handProto.prefabDesc.dragBuild && !inCombat;
        // tabGapInBuildMode1 already requires !inCombat, so these two follow it exactly.
        this.plusGapInBuildMode1.desired = this.tabGapInBuildMode1.desired && !inCombat;
        this.minusGapInBuildMode1.desired = this.tabGapInBuildMode1.desired && !inCombat;
        // Shown while the build preview holds two or more templates.
        this.removeInserterInBuildMode1.desired = inBuildMode && buildMode == 1 && this.controller.actionBuild.templatePreviews != null && this.controller.actionBuild.templatePreviews.Count >= 2 && !inCombat;
        // The snap-ignore SHIFT hint shows for vein miners or geothermal items in mode 1, and for
        // belts in mode 2.
        this.shiftInBuildMode1.desired = inBuildMode && buildMode == 1 && handProto != null && (handProto.prefabDesc.minerType == EMinerType.Vein || handProto.prefabDesc.geothermal);
        this.shiftInBuildMode2.desired = inBuildMode && buildMode == 2 && handProto != null && handProto.prefabDesc.isBelt;
        // The generic SHIFT hint gives way to the mode 1 and mode 2 SHIFT hints, so at most one of
        // the three is desired at a time. It also hides while PlayerController.operationWhenBuild
        // is set.
        this.shiftInBuildMode0.desired = (inBuildMode || inDismantleMode || inUpgradeMode) && !this.shiftInBuildMode1.desired && !this.shiftInBuildMode2.desired && !PlayerController.operationWhenBuild;
        this.shiftInBuildModeU.desired = inUpgradeMode && !onGUI && !hideTips;
        this.shiftInBuildModeX.desired = inDismantleMode && !onGUI && !hideTips;
        this.rKeyInBuildMode2.desired = inBuildMode && buildMode == 2 && buildStage == 1 && !onGUI && !hideTips;
        this.mouseLeftInBuildMode2Stage0.desired = inBuildMode && buildMode == 2 && buildStage == 0 && !onGUI && !hideTips;
        this.mouseLeftInBuildMode2Stage1.desired = inBuildMode && buildMode == 2 && buildStage == 1 && !onGUI && !hideTips;
        this.mouseRightInBuildMode2Stage1.desired = inBuildMode && buildMode == 2 && buildStage == 1 && !onGUI && !hideTips;
        this.mouseLeftInBuildMode3Stage0.desired = inBuildMode && buildMode == 3 && buildStage == 0 && !onGUI && !hideTips;
        this.mouseLeftInBuildMode3Stage1.desired = inBuildMode && buildMode == 3 && buildStage == 1 && !onGUI && !hideTips;
        this.mouseRightInBuildMode3Stage1.desired = inBuildMode && buildMode == 3 && buildStage == 1 && !onGUI && !hideTips;
        this.mouseLeftInBuildModeX.desired = inDismantleMode && !onGUI && !hideTips;
        this.mouseRightInBuildModeX.desired = inDismantleMode && !onGUI && !hideTips;
        this.mouseLeftInBuildModeU.desired = inUpgradeMode && !onGUI && !hideTips;
        this.mouseRightInBuildModeU.desired = inUpgradeMode && !onGUI && !hideTips;
        this.upKeyInBuildModeU.desired = inUpgradeMode && !onGUI && !hideTips;
        this.downKeyInBuildModeU.desired = inUpgradeMode && !onGUI && !hideTips;
        this.upKeyInBuildMode2.desired = inBuildMode && buildMode == 2 && !onGUI && !hideTips;
        this.downKeyInBuildMode2.desired = inBuildMode && buildMode == 2 && !onGUI && !hideTips;
        this.zeroKeyInBuildMode2.desired = inBuildMode && buildMode == 2 && !onGUI && !hideTips;
        // The cursor size keys show in build mode 4, or in upgrade or dismantle when that tool's
        // cursorType is 1. Plant removal with removalCursorType 1 turns them on through the |=
        // lines below.
        bool cursorSizeTips = (inBuildMode && buildMode == 4) || (inUpgradeMode && this.controller.actionBuild.upgradeTool.cursorType == 1) || (inDismantleMode && this.controller.actionBuild.dismantleTool.cursorType == 1);
        bool removalCursorTips = inRemovalMode && this.controller.actionPlant.removalCursorType == 1 && !onGUI && !hideTips;
        this.plusKeyInBuildMode4.desired = cursorSizeTips && !onGUI && !hideTips;
        this.plusKeyInBuildMode4.desired |= removalCursorTips;
        this.minusKeyInBuildMode4.desired = cursorSizeTips && !onGUI && !hideTips;
        this.minusKeyInBuildMode4.desired |= removalCursorTips;
        // Put-back shows while an item is held outside building and blueprints, or during a Build
        // command with mode above 0 at stage 0.
        this.putBackKeyInHand.desired = this.player.inhandItemId > 0 && ((!inBuildMode && !inBlueprintMode) || (buildMode > 0 && buildStage == 0)) && !onGUI && !hideTips;
        // The delete hint needs items in hand for more than two frames in a row, so it does not
        // flash for a held item that lasts one or two frames.
        this.deleteKeyInHand.desired = this.handItemCounter > 2 && !onGUI && !hideTips;
        // The ALT hint shows only while flying over a local planet that is not a gas planet, and
        // outside building.
        this.altKeyWhenFly.desired = this.player.movementState == EMovementState.Fly && !inBuildMode && !inBlueprintMode && !hideTips && GameMain.localPlanet != null && GameMain.localPlanet.type != EPlanetType.Gas;
        // The globe right-click hint needs sandbox tools, globe view and a movement state at or
        // below Fly.
        this.mouseRightGlobeMap.desired = this.player.movementState <= EMovementState.Fly && UIGame.viewMode == EViewMode.Globe && GameMain.sandboxToolsEnabled && !inCombat;
        // The plant mode tips show only with sandbox tools enabled and outside the combat screen.
        this.shiftInPlantMode.desired = inPlantMode && GameMain.sandboxToolsEnabled && !inCombat;
        this.rKeyInPlantMode.desired = inPlantMode && GameMain.sandboxToolsEnabled && !inCombat;
    }
}
