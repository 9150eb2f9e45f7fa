/*
 * Shows a floating brief-info panel beside one entity of a planet factory: its icon and name, a
 * power gauge, a grid of item icons, readings and a key tip. SetInfo picks the target, then closes
 * and reopens the panel when the factory or entity changes. _OnOpen queries entityInfo once and
 * keeps a copy of its resource bundle. _OnUpdate counts frames; after frame 15 it re-queries
 * entityInfo every frame and places the panel on screen, and it rebuilds the content on frame 16
 * and on every fourth frame after that. The content pass picks a layout from prefab flags, fills
 * the icon slots that _OnCreate cloned, and sizes the panel from a grid of 46-pixel cells.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Panel behaviour driven through the ManualBehaviour hooks below. The target comes in through
/// SetInfo, and the per-frame work is all in _OnUpdate.
/// </summary>
public class UIEntityBriefInfo : ManualBehaviour
{
    /// <summary>
    /// Content panel that gets moved, re-pivoted and resized. The component's own transform is a
    /// different rect: it is the reference area that screen points are mapped into.
    /// </summary>
    [SerializeField] public RectTransform rectTrans;
    [SerializeField] public RectTransform infoContentTrans;
    [SerializeField] public RectTransform recipeTrans;
    [SerializeField] public RectTransform iconsTrans;
    [SerializeField] public RectTransform powerTrans;
    [SerializeField] public RectTransform powerLineTrans;
    [SerializeField] public RectTransform readingTrans;
    [SerializeField] public RectTransform readingSepTrans;
    [SerializeField] public RectTransform stateTrans;
    [SerializeField] public RectTransform farTipTrans;
    [SerializeField] public RectTransform extraStateTrans;
    [SerializeField] public Image entityIconImage;
    [SerializeField] public Text entityNameText;
    [SerializeField] public Text entityIdText;
    [SerializeField] public Image recipeIconImage;
    /// <summary>
    /// Pool of icon slots. Only element 0 needs to be assigned in the inspector; _OnCreate fills
    /// the rest with clones. Every layout loop is bounded by icons.Length.
    /// </summary>
    [SerializeField] public UIIconCountInc[] icons;
    [SerializeField] public Image powerSignImage;
    [SerializeField] public Image powerCircleBg;
    [SerializeField] public Image powerCircleFg;
    [SerializeField] public Image powerRoundFg;
    [SerializeField] public Text powerText;
    [SerializeField] public Text reading0Text;
    [SerializeField] public Text reading1Text;
    [SerializeField] public Text reading2Text;
    [SerializeField] public Text reading3Text;
    [SerializeField] public Text extraText;
    [SerializeField] public Text stateText;
    [SerializeField] public Text keyTipText;
    /// <summary>
    /// Four colour sets, chosen by powerState 0 to 3 in the power switch. Generator, consumer and
    /// photon branches pick 1 when the ratio is fully met, 2 for a ratio of at least 0.1 and 3
    /// below that. State 0 covers over-generation and zero exchange.
    /// </summary>
    public Color powerSignColor0;
    public Color powerSignColor1;
    public Color powerSignColor2;
    public Color powerSignColor3;
    public Color powerCircleBgColor0;
    public Color powerCircleBgColor1;
    public Color powerCircleBgColor2;
    public Color powerCircleBgColor3;
    public Color powerCircleFgColor0;
    public Color powerCircleFgColor1;
    public Color powerCircleFgColor2;
    public Color powerCircleFgColor3;
    public Color powerRoundFgColor0;
    public Color powerRoundFgColor1;
    public Color powerRoundFgColor2;
    public Color powerRoundFgColor3;
    public Color powerTextColor0;
    public Color powerTextColor1;
    public Color powerTextColor2;
    public Color powerTextColor3;
    /// <summary>
    /// Colours for the field generator's extra text, chosen from powerAccumulateRatio: below 0.301
    /// gives low, above 0.999 gives full, anything between gives the in colour.
    /// </summary>
    public Color holdingLowColor;
    public Color holdingInColor;
    public Color holdingFullColor;
    /// <summary>
    /// Matches the literal 46 that the layout code uses for cell pitch, column count and panel
    /// size. Those lines use the literal, so changing this constant alone changes nothing.
    /// </summary>
    public const int GRIDSIZE = 46;
    /// <summary>
    /// Current target. SetInfo and _OnClose keep the pair consistent: either a factory with a
    /// positive id, or null with 0.
    /// </summary>
    [NonSerialized] public PlanetFactory factory;
    [NonSerialized] public int entityId;
    /// <summary>
    /// entityInfo is re-queried while the panel is open. entityResource is a copy of its resource
    /// bundle taken at open, and belts read that copy instead of the live entityInfo.resource.
    /// </summary>
    [NonSerialized] public EntityBriefInfo entityInfo;
    [NonSerialized] public ItemBundle entityResource;
    /// <summary>
    /// Updates since the last open or close. It gates the far tip (above 4), positioning and
    /// content (above 15) and the refresh cadence.
    /// </summary>
    private int frame;
    /// <summary>
    /// Reusable number buffers, so repeated refreshes build no new StringBuilders. Each starts as
    /// nine spaces plus a unit letter: W for the power-rate pair, J for the stored-energy pair. sb
    /// starts as ten spaces. Every writer call passes 8 as the width.
    /// </summary>
    private StringBuilder sbw;
    private StringBuilder sbw2;
    private StringBuilder sbj;
    private StringBuilder sbj2;
    private StringBuilder sb;
    /// <summary>
    /// Scratch list that SortIdByCount fills, giving storage prefabs their icon order.
    /// </summary>
    private List<int> _tmp_sort_list;
    /// <summary>
    /// These three setters write sizeDelta only when the value differs, and the single-axis
    /// versions keep the other axis unchanged.
    /// </summary>
    public Vector2 contentSize { get => rectTrans.sizeDelta; set { if (value != rectTrans.sizeDelta) { rectTrans.sizeDelta = value; } } }
    public float contentWidth { get => rectTrans.sizeDelta.x; set { if (value != rectTrans.sizeDelta.x) { rectTrans.sizeDelta = new Vector2(value, rectTrans.sizeDelta.y); } } }
    public float contentHeight { get => rectTrans.sizeDelta.y; set { if (value != rectTrans.sizeDelta.y) { rectTrans.sizeDelta = new Vector2(rectTrans.sizeDelta.x, value); } } }
    /// <summary>
    /// One-time setup: allocates the bundles and buffers, then clones slot 0 into every other slot
    /// under the same parent. Every slot starts hidden, and positions are assigned later on each
    /// refresh.
    /// </summary>
    protected override void _OnCreate()
    {
        entityInfo = new EntityBriefInfo();
        entityResource = new ItemBundle();
        sbw = new StringBuilder("         W", 16);
        sbw2 = new StringBuilder("         W", 16);
        sbj = new StringBuilder("         J", 16);
        sbj2 = new StringBuilder("         J", 16);
        sb = new StringBuilder("          ", 16);
        _tmp_sort_list = new List<int>();
        icons[0].visible = false;
        for (int i = 1; i < icons.Length; i++) {
            UIIconCountInc icon = Instantiate(icons[0], icons[0].transform.parent);
            // Resets the clone's local transform so all slots start from the same base before
            // update sets each icon position.
            CommonUtils.SetTransformIdentity(icon);
            icon.visible = false;
            icons[i] = icon;
        }
    }
    protected override void _OnDestroy()
    {
        // Frees both bundles and drops the references. Any later open or update would then have no
        // entityInfo to fill.
        entityInfo.Free();
        entityResource.Free();
        entityInfo = null;
        entityResource = null;
    }
    protected override bool _OnInit()
    {
        // Needs no setup, so initialisation always succeeds.
        return true;
    }
    protected override void _OnFree()
    {
    }
    /// <summary>
    /// Normalises the input first. A null factory forces id 0, and an id of 0 or less forces a null
    /// factory, so SetInfo(f, -3) becomes (null, 0). Calling twice with the same pair does nothing.
    /// Any change closes the panel and reopens it only for a real target.
    /// </summary>
    public void SetInfo(PlanetFactory _factory, int _entityId)
    {
        if (_factory == null) {
            _entityId = 0;
        }
        if (_entityId <= 0) {
            _factory = null;
            _entityId = 0;
        }
        if (_factory != factory || _entityId != entityId) {
            // Close runs before the new target is stored because _OnClose clears factory and
            // entityId. Assigning first would have the close wipe the new target.
            _Close();
            factory = _factory;
            entityId = _entityId;
            if (factory != null && entityId > 0) {
                _Open();
            }
        }
    }
    protected override void _OnOpen()
    {
        // Fills both the basic and the extra info once at open. Later updates call only
        // SetBriefInfo.
        entityInfo.SetBriefInfo(factory, entityId);
        entityInfo.SetBriefInfoExtra(factory, entityId);
        // Copies the resource bundle into the belt copy. The count is reset so the first content
        // refresh waits another 16 frames.
        entityInfo.resource.CopyTo(entityResource);
        frame = 0;
        // Translates the two key-tip strings once per open. The refresh then only assigns the
        // cached text.
        _key_tip_str1 = Localization.Translate("物品简报按键提示1");
        _key_tip_str2 = Localization.Translate("物品简报按键提示2");
    }
    protected override void _OnClose()
    {
        // Clears the info and the copy and resets the target and counter. An update on the next
        // frame would then begin again from frame 1.
        entityInfo.Reset();
        entityResource.Clear();
        factory = null;
        entityId = 0;
        frame = 0;
    }
    protected override void _OnUpdate()
    {
        // Counted before any test, so the first update after an open sees frame 1.
        frame++;
        bool onScreen = false;
        // For the first 15 frames nothing is queried or moved, and onScreen stays false. That
        // keeps both the content and the far tip hidden.
        if (frame > 15) {
            // Re-queries each frame. A returned entityId of 0 means the entity is gone, so the
            // panel closes and the update stops here.
            entityInfo.SetBriefInfo(factory, entityId);
            if (entityInfo.entityId == 0) {
                _Close();
                return;
            }
            // Anchors the panel at the midpoint of the two entity positions. When the build
            // collider has height, the point is pushed outward along its own direction by that
            // half-height, capped at 6. For example, a magnitude of 200 with ext.y 10 becomes 206.
            // If there is no collider height, a sign position with w above 0 and a nonzero xyz is
            // used instead.
            Vector3 worldPos = (entityInfo.pos + entityInfo.pos2) * 0.5f;
            if (entityInfo.prefabDesc != null && entityInfo.prefabDesc.buildCollider.ext.y > 0.0) {
                worldPos = worldPos.normalized * (worldPos.magnitude + Mathf.Min(6f, entityInfo.prefabDesc.buildCollider.ext.y));
            }
            else if (entityInfo.sign.w > 0.0 && (entityInfo.sign.x != 0.0 || entityInfo.sign.y != 0.0 || entityInfo.sign.z != 0.0)) {
                worldPos.x = entityInfo.sign.x;
                worldPos.y = entityInfo.sign.y;
                worldPos.z = entityInfo.sign.z;
            }
            RectTransform rectTransform = (RectTransform)transform;
            Rect rect = rectTransform.rect;
            // A screen z of 0 or less means the point is behind the camera. The point is then
            // mapped into this component's rect through the overlay canvas camera and rounded to
            // whole pixels.
            Vector3 screenPos = GameCamera.main.WorldToScreenPoint(worldPos);
            Vector2 localPoint = Vector2.zero;
            onScreen = screenPos.z > 0.0 && RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPos, UIRoot.instance.overlayCanvas.worldCamera, out localPoint);
            localPoint.x = Mathf.Round(localPoint.x);
            localPoint.y = Mathf.Round(localPoint.y);
            // The default is pivot top-left with the panel 45 right and 20 above the point. Past
            // 30% of the rect width the pivot moves to the right edge and the panel sits 45 to the
            // left. For a 1920-wide rect that threshold is 576. Below minus 25% of the height the
            // pivot moves to the bottom and the y offset is dropped.
            Vector2 pivot = new Vector2(0.0f, 1f);
            Vector2 offset = new Vector2(45f, 20f);
            if (localPoint.x > rect.width * 0.3f) {
                pivot.x = 1f;
                offset.x = -45f;
            }
            if (localPoint.y < -rect.height * 0.25f) {
                pivot.y = 0.0f;
                offset.y = 0.0f;
            }
            rectTrans.anchoredPosition = localPoint + offset;
            rectTrans.pivot = pivot;
        }
        // Content is shown only after frame 15 with the point on screen. The far-tip test below
        // also needs onScreen, so it waits for frame 16 as well, despite its own frame > 4 check.
        bool showContent = onScreen && frame > 15;
        infoContentTrans.gameObject.SetActive(showContent);
        Player player = GameMain.mainPlayer;
        PlayerAction_Build actionBuild = player.controller.actionBuild;
        PlayerAction_Inspect actionInspect = player.controller.actionInspect;
        farTipTrans.gameObject.SetActive(onScreen && actionInspect.hoveringTooFar && frame > 4);
        if (showContent) {
            // An entity whose item proto or prefab is missing closes the panel in the else branch
            // at the end.
            ItemProto itemProto = entityInfo.itemProto;
            PrefabDesc prefabDesc = itemProto?.prefabDesc;
            if (prefabDesc != null) {
                bool refresh = true;
                // Rebuilds on frame 16 (the first shown frame) and on every frame divisible by 4
                // after that: 20, 24 and so on. Other frames only run the key toggle below.
                if (frame % 4 != 0 && frame > 16) {
                    refresh = false;
                }
                if (refresh) {
                    entityIconImage.sprite = entityInfo.itemProto.iconSprite;
                    // Name suffixes: a gamma-ray receiver in mode 2 gets a translated suffix. For
                    // a splitter, the entity's model index minus the prefab's base index picks the
                    // letter: 1 gives [B], 2 gives [C], any other value gives [A]. With base 100
                    // and entity model 101 the name ends in [B].
                    if (prefabDesc.gammaRayReceiver && entityInfo.parameter0 == 2) {
                        entityNameText.text = entityInfo.itemProto.name + " - " + Localization.Translate("光子生成简");
                    }
                    else if (prefabDesc.isSplitter) {
                        int splitterSlot = factory.entityPool[entityId].modelIndex - prefabDesc.modelIndex;
                        entityNameText.text = ((splitterSlot != 1) ? ((splitterSlot == 2) ? (entityInfo.itemProto.name + " [C]") : (entityInfo.itemProto.name + " [A]")) : (entityInfo.itemProto.name + " [B]"));
                    }
                    else {
                        entityNameText.text = entityInfo.itemProto.name;
                    }
                    // minWidth is the name's preferred width plus 60, capped at 320. A 150-wide
                    // name gives 210, and a 300-wide name gives 320.
                    int extraWidth = 0;
                    float preferredWidth = entityNameText.preferredWidth;
                    float minWidth = preferredWidth + 60f;
                    if (minWidth > 320.0) {
                        minWidth = 320f;
                    }
                    // Sorts the entity into one power role. Node and consumer flags can both be
                    // set, so the branch order below decides the role: generator first, then
                    // consumer, then exchanger or accumulator, then photon receiver.
                    bool showPower = false;
                    bool isGenerator = false;
                    bool isConsumer = false;
                    bool isExchangerOrAccumulator = false;
                    bool isPhotonReceiver = false;
                    bool isExchanger = false;
                    if (prefabDesc.isPowerNode) {
                        showPower = true;
                        if (prefabDesc.isPowerExchanger || prefabDesc.isAccumulator) {
                            isExchangerOrAccumulator = true;
                            isExchanger = prefabDesc.isPowerExchanger;
                        }
                        else if (prefabDesc.gammaRayReceiver && entityInfo.parameter0 == 2) {
                            isPhotonReceiver = true;
                        }
                        else {
                            isGenerator = true;
                        }
                    }
                    if (prefabDesc.isPowerConsumer) {
                        showPower = true;
                        isConsumer = true;
                    }
                    float powerWidth = 0.0f;
                    powerTrans.gameObject.SetActive(showPower);
                    if (showPower) {
                        // Reserves 98 pixels of width for the power block. That width is taken out
                        // of the column estimate and added to the panel width.
                        powerWidth = 98f;
                        powerRoundFg.fillAmount = (float)entityInfo.powerAccumulateRatio;
                        int powerState = 0;
                        float genRatio = (float)entityInfo.powerGeneraterRatio;
                        float consRatio = (float)entityInfo.powerConsumerRatio;
                        string powerStr = "";
                        long energyPerTick = entityInfo.energyPerTick;
                        long energyCapPerTick = entityInfo.energyCapPerTick;
                        long energyAccumulated = entityInfo.energyAccumulated;
                        // Magnitudes are used for display. The exchanger branch still tests the
                        // sign on the unmodified entityInfo.energyCapPerTick.
                        if (energyPerTick < 0L) {
                            energyPerTick = -energyPerTick;
                        }
                        if (energyCapPerTick < 0L) {
                            energyCapPerTick = -energyCapPerTick;
                        }
                        // For a generator, an unmet consumer ratio takes priority and shows as
                        // partial. A ratio up to 1 shows state 1 filled to genRatio, or zero
                        // output when there is no capacity: state 3 for isPowerGen, 0 otherwise. A
                        // genRatio above 1 shows an empty state 0. Per-tick energies are scaled by
                        // 60, so 5000 per tick is written as 300000.
                        if (isGenerator) {
                            if (consRatio < 1f) {
                                powerCircleFg.fillAmount = consRatio;
                                powerState = ((consRatio >= 0.1f) ? 2 : 3);
                                StringBuilderUtility.WriteKMG1000(sbw, 8, energyPerTick * 60L, true);
                                StringBuilderUtility.WriteKMG1000(sbw2, 8, energyCapPerTick * 60L, true);
                                powerStr = sbw.ToString() + "\r\n" + sbw2.ToString();
                            }
                            else if (genRatio <= 1f) {
                                if (energyCapPerTick == 0L) {
                                    powerCircleFg.fillAmount = 0f;
                                    powerState = (prefabDesc.isPowerGen ? 3 : 0);
                                    powerStr = "0 W\r\n0 W";
                                }
                                else {
                                    powerCircleFg.fillAmount = genRatio;
                                    powerState = 1;
                                    StringBuilderUtility.WriteKMG1000(sbw, 8, energyPerTick * 60L, true);
                                    StringBuilderUtility.WriteKMG1000(sbw2, 8, energyCapPerTick * 60L, true);
                                    powerStr = sbw.ToString() + "\r\n" + sbw2.ToString();
                                }
                            }
                            else {
                                powerCircleFg.fillAmount = 0f;
                                powerState = 0;
                                StringBuilderUtility.WriteKMG1000(sbw, 8, energyPerTick * 60L, true);
                                StringBuilderUtility.WriteKMG1000(sbw2, 8, energyCapPerTick * 60L, true);
                                powerStr = sbw.ToString() + "\r\n" + sbw2.ToString();
                            }
                        }
                        else if (isConsumer) {
                            // A consumer with a fully met ratio shows a full ring in state 1.
                            // Anything less fills to consRatio, with state 2 at or above 0.1 and
                            // state 3 below.
                            if (consRatio >= 1f) {
                                powerCircleFg.fillAmount = 1f;
                                powerState = 1;
                                StringBuilderUtility.WriteKMG1000(sbw, 8, energyPerTick * 60L, true);
                                StringBuilderUtility.WriteKMG1000(sbw2, 8, energyCapPerTick * 60L, true);
                                powerStr = sbw.ToString() + "\r\n" + sbw2.ToString();
                            }
                            else {
                                powerCircleFg.fillAmount = consRatio;
                                powerState = ((consRatio >= 0.1f) ? 2 : 3);
                                StringBuilderUtility.WriteKMG1000(sbw, 8, energyPerTick * 60L, true);
                                StringBuilderUtility.WriteKMG1000(sbw2, 8, energyCapPerTick * 60L, true);
                                powerStr = sbw.ToString() + "\r\n" + sbw2.ToString();
                            }
                        }
                        else if (isExchangerOrAccumulator) {
                            // The sign of the raw capacity picks the mode. Positive fills to
                            // genRatio in state 2; negative fills to consRatio in state 1.
                            // Exchangers show two W lines. Accumulators show the W line plus the
                            // stored energy from sbj, which is not scaled by 60.
                            if (entityInfo.energyCapPerTick > 0) {
                                powerCircleFg.fillAmount = genRatio;
                                powerState = 2;
                                if (isExchanger) {
                                    StringBuilderUtility.WriteKMG1000(sbw, 8, energyPerTick * 60L, true);
                                    StringBuilderUtility.WriteKMG1000(sbw2, 8, energyCapPerTick * 60L, true);
                                    powerStr = sbw.ToString() + "\r\n" + sbw2.ToString();
                                }
                                else {
                                    StringBuilderUtility.WriteKMG1000(sbw, 8, energyPerTick * 60L, true);
                                    StringBuilderUtility.WriteKMG1000(sbj, 8, energyAccumulated, true);
                                    powerStr = sbw.ToString() + "\r\n" + sbj.ToString();
                                }
                            }
                            else if (entityInfo.energyCapPerTick < 0) {
                                powerCircleFg.fillAmount = consRatio;
                                powerState = 1;
                                if (isExchanger) {
                                    StringBuilderUtility.WriteKMG1000(sbw, 8, energyPerTick * 60L, true);
                                    StringBuilderUtility.WriteKMG1000(sbw2, 8, energyCapPerTick * 60L, true);
                                    powerStr = sbw.ToString() + "\r\n" + sbw2.ToString();
                                }
                                else {
                                    StringBuilderUtility.WriteKMG1000(sbw, 8, energyPerTick * 60L, true);
                                    StringBuilderUtility.WriteKMG1000(sbj, 8, energyAccumulated, true);
                                    powerStr = sbw.ToString() + "\r\n" + sbj.ToString();
                                }
                            }
                            else {
                                // With no exchange, the ring is shown full only when the
                                // accumulate ratio is effectively 1, and empty otherwise.
                                powerCircleFg.fillAmount = (float)((entityInfo.powerAccumulateRatio > 0.999999999) ? 1 : 0);
                                powerState = 0;
                                if (isExchanger) {
                                    powerStr = "0 W";
                                }
                                else {
                                    StringBuilderUtility.WriteKMG1000(sbj, 8, energyAccumulated, true);
                                    powerStr = "0 W\r\n" + sbj.ToString();
                                }
                            }
                        }
                        else if (isPhotonReceiver) {
                            // The photon receiver uses the same fill and state rules as a
                            // consumer.
                            if (consRatio >= 1f) {
                                powerCircleFg.fillAmount = 1f;
                                powerState = 1;
                                StringBuilderUtility.WriteKMG1000(sbw, 8, energyPerTick * 60L, true);
                                StringBuilderUtility.WriteKMG1000(sbw2, 8, energyCapPerTick * 60L, true);
                                powerStr = sbw.ToString() + "\r\n" + sbw2.ToString();
                            }
                            else {
                                powerCircleFg.fillAmount = consRatio;
                                powerState = ((consRatio >= 0.1f) ? 2 : 3);
                                StringBuilderUtility.WriteKMG1000(sbw, 8, energyPerTick * 60L, true);
                                StringBuilderUtility.WriteKMG1000(sbw2, 8, energyCapPerTick * 60L, true);
                                powerStr = sbw.ToString() + "\r\n" + sbw2.ToString();
                            }
                        }
                        // powerState stays 0 if no role branch matched, so the first colour set is
                        // the fallback.
                        powerText.text = powerStr;
                        switch (powerState) {
                            case 0:
                                powerSignImage.color = powerSignColor0;
                                powerCircleBg.color = powerCircleBgColor0;
                                powerCircleFg.color = powerCircleFgColor0;
                                powerRoundFg.color = powerRoundFgColor0;
                                powerText.color = powerTextColor0;
                                break;
                            case 1:
                                powerSignImage.color = powerSignColor1;
                                powerCircleBg.color = powerCircleBgColor1;
                                powerCircleFg.color = powerCircleFgColor1;
                                powerRoundFg.color = powerRoundFgColor1;
                                powerText.color = powerTextColor1;
                                break;
                            case 2:
                                powerSignImage.color = powerSignColor2;
                                powerCircleBg.color = powerCircleBgColor2;
                                powerCircleFg.color = powerCircleFgColor2;
                                powerRoundFg.color = powerRoundFgColor2;
                                powerText.color = powerTextColor2;
                                break;
                            case 3:
                                powerSignImage.color = powerSignColor3;
                                powerCircleBg.color = powerCircleBgColor3;
                                powerCircleFg.color = powerCircleFgColor3;
                                powerRoundFg.color = powerRoundFgColor3;
                                powerText.color = powerTextColor3;
                                break;
                        }
                    }
                    // Estimates how many 46-pixel columns fit in minWidth after the power block
                    // and 16 pixels of margin, rounding up from .8. With minWidth 210 and power
                    // 98, (210 - 98 - 16) / 46 + 0.2 = 2.29, which gives 2. Without power it gives
                    // 4. Fractionators, spraycoasters and fuelled prefabs then force their own
                    // minimum.
                    int minColumns = (int)((minWidth - powerWidth - 16f) / 46f + 0.2f);
                    if (prefabDesc.isFractionator) {
                        minColumns = 3;
                    }
                    else if (prefabDesc.isSpraycoster) {
                        minColumns = 2;
                    }
                    else if (prefabDesc.fuelMask > 0) {
                        minColumns = 2;
                    }
                    // An ejector with an orbit number in parameter0 shows it in the state line and
                    // adds 16 width. A silo always shows a state line: the auto node for
                    // parameter0 when the sphere has any auto nodes, otherwise a "no node" text,
                    // plus 28 width.
                    if (prefabDesc.isEjector) {
                        if (entityInfo.parameter0 > 0) {
                            minColumns = 2;
                            stateText.text = string.Format(Localization.Translate("轨道号"), entityInfo.parameter0);
                            stateTrans.gameObject.SetActive(value: true);
                            extraWidth += 16;
                        }
                        else {
                            stateText.text = "";
                            stateTrans.gameObject.SetActive(value: false);
                        }
                    }
                    else if (prefabDesc.isSilo) {
                        minColumns = 2;
                        DysonNode dysonNode = null;
                        if (factory.dysonSphere != null && factory.dysonSphere.GetAutoNodeCount() > 0) {
                            dysonNode = factory.dysonSphere.GetAutoDysonNode(entityInfo.parameter0);
                        }
                        stateText.text = ((dysonNode != null) ? string.Format(Localization.Translate("戴森球节点号"), dysonNode.layerId, dysonNode.id) : Localization.Translate("无节点"));
                        extraWidth += 28;
                        stateTrans.gameObject.SetActive(value: true);
                    }
                    else {
                        stateText.text = "";
                        stateTrans.gameObject.SetActive(value: false);
                    }
                    bool showRecipe = false;
                    // The recipe icon's signal type depends on the prefab: monitors use None, labs
                    // in mode 2 use Tech, everything else uses Recipe. Several layout branches
                    // below hide the icon again.
                    if (entityInfo.recipeId > 0) {
                        ESignalType type = ESignalType.Recipe;
                        if (prefabDesc.isMonitor) {
                            type = ESignalType.None;
                        }
                        else if (prefabDesc.isLab && entityInfo.parameter0 == 2) {
                            type = ESignalType.Tech;
                        }
                        recipeIconImage.sprite = LDB.signals.IconSprite(SignalProtoSet.SignalId(type, entityInfo.recipeId));
                        showRecipe = true;
                    }
                    else {
                        recipeIconImage.sprite = null;
                    }
                    // Defaults that branches without their own layout keep.
                    int columns = 3;
                    int rows = 1;
                    int iconCount = 0;
                    // Stations, except vein collectors and collect stations, show one slot per
                    // storage entry. Empty entries use item 511 with the last Set flag on. After
                    // storage the slot count is rounded up to a whole row so equipment starts on a
                    // new row. The recipe icon is always hidden here.
                    if (prefabDesc.isStation && !prefabDesc.isVeinCollector && !prefabDesc.isCollectStation) {
                        StationComponent stationComponent = factory.transport.stationPool[factory.entityPool[entityId].stationId];
                        if (stationComponent != null) {
                            ItemBundleInc equipment = entityInfo.equipment;
                            ItemBundleInc storageItems = entityInfo.storage;
                            StationStore[] storage = stationComponent.storage;
                            for (int i = 0; i < storage.Length; i++) {
                                if (i >= icons.Length) {
                                    break;
                                }
                                if (storage[i].itemId > 0) {
                                    int itemId = storage[i].itemId;
                                    icons[i].Set(itemId, storageItems.GetCount(itemId), storageItems.GetIncLevel(itemId), false, false);
                                    icons[i].bgVisible = false;
                                    icons[i].visible = true;
                                }
                                else {
                                    icons[i].Set(511, 0, 0, false, true);
                                    icons[i].bgVisible = false;
                                    icons[i].visible = true;
                                }
                            }
                            // Non-stellar stations lay out 4 columns, stellar ones keep 3.
                            if (!stationComponent.isStellar) {
                                columns = 4;
                            }
                            int slotCount = storage.Length;
                            // Rounds up to the next multiple of columns. With 5 storage entries
                            // and 4 columns, (4) / 4 * 4 + 4 = 8, so slots 5 to 7 are hidden. With
                            // 3 entries and 3 columns, the result stays 3 and leaves no gap.
                            slotCount = (slotCount - 1) / columns * columns + columns;
                            for (int j = storage.Length; j < slotCount; j++) {
                                icons[j].visible = false;
                            }
                            using (Dictionary<int, CountInc>.Enumerator enumerator = equipment.items.GetEnumerator()) {
                                while (enumerator.MoveNext()) {
                                    KeyValuePair<int, CountInc> pair = enumerator.Current;
                                    if (slotCount >= icons.Length) {
                                        break;
                                    }
                                    icons[slotCount].Set(pair.Key, pair.Value.count, 0, true, false);
                                    icons[slotCount].bgVisible = false;
                                    icons[slotCount].visible = true;
                                    slotCount++;
                                }
                            }
                            for (int l = slotCount; l < icons.Length; l++) {
                                icons[l].visible = false;
                            }
                            // For example, 8 slots plus 2 equipment items gives 10 icons and (9) /
                            // 4 + 1 = 3 rows with 4 columns.
                            rows = (slotCount - 1) / columns + 1;
                            iconCount = slotCount;
                        }
                        showRecipe = false;
                    }
                    else if (prefabDesc.isDispenser) {
                        // Slot 0 shows the dispenser filter and its equipment count, or item 511
                        // when there is no filter. A count of 0 sets the last flag, and this slot
                        // keeps its background. Resource items follow from slot 1.
                        DispenserComponent dispenserComponent = factory.transport.dispenserPool[factory.entityPool[entityId].dispenserId];
                        if (dispenserComponent != null) {
                            int filterCount = (dispenserComponent.filter > 0) ? entityInfo.equipment.GetCount(dispenserComponent.filter) : 0;
                            int incLevel = (dispenserComponent.filter > 0) ? entityInfo.equipment.GetIncLevel(dispenserComponent.filter) : 0;
                            ItemBundle resource = entityInfo.resource;
                            icons[0].Set((dispenserComponent.filter > 0) ? dispenserComponent.filter : 511, filterCount, incLevel, false, filterCount == 0);
                            icons[0].bgVisible = true;
                            icons[0].visible = true;
                            int index = 1;
                            foreach (KeyValuePair<int, int> item in resource.items) {
                                if (index >= icons.Length) {
                                    break;
                                }
                                icons[index].Set(item.Key, item.Value, 0, true, false);
                                icons[index].bgVisible = false;
                                icons[index].visible = true;
                                index++;
                            }
                            // Storage items always start at slot 3, whatever was written to slots
                            // 1 and 2, giving a 3-column grid. With no storage the grid is 2
                            // columns.
                            if (entityInfo.storage.items.Count > 0) {
                                columns = 3;
                                index = 3;
                                foreach (KeyValuePair<int, CountInc> item2 in entityInfo.storage.items) {
                                    if (index >= icons.Length) {
                                        break;
                                    }
                                    icons[index].Set(item2.Key, item2.Value.count, item2.Value.incLevel, true, false);
                                    icons[index].bgVisible = false;
                                    icons[index].visible = true;
                                    index++;
                                }
                            }
                            else {
                                columns = 2;
                            }
                            for (int m = index; m < icons.Length; m++) {
                                icons[m].visible = false;
                            }
                            rows = (index - 1) / columns + 1;
                            iconCount = index;
                        }
                    }
                    else if (prefabDesc.isMonitor) {
                        // Monitors show no icons and no grid rows, so only the name line and
                        // readings size the panel.
                        iconCount = 0;
                        for (int n = 0; n < icons.Length; n++) {
                            icons[n].visible = false;
                        }
                        rows = 0;
                        showRecipe = false;
                    }
                    else if (prefabDesc.isFieldGenerator) {
                        // Field generators show no icons but keep a 2 by 1 area for their
                        // readings. The reading code can still clear columns later.
                        iconCount = 0;
                        for (int i = 0; i < icons.Length; i++) {
                            icons[i].visible = false;
                        }
                        columns = 2;
                        rows = 1;
                        showRecipe = false;
                    }
                    else {
                        // Labs start at slot 3 so that their first row of three stays hidden.
                        // Belts read the copy taken at open and stop two slots before the end.
                        int iconIndex = 0;
                        if (prefabDesc.isLab) {
                            iconIndex = 3;
                        }
                        bool wrapped = false;
                        ItemBundle itemBundle = prefabDesc.isBelt ? entityResource : entityInfo.resource;
                        using (Dictionary<int, int>.Enumerator enumerator3 = itemBundle.items.GetEnumerator()) {
                            while (enumerator3.MoveNext()) {
                                KeyValuePair<int, int> pair = enumerator3.Current;
                                if (iconIndex >= icons.Length) {
                                    break;
                                }
                                if (prefabDesc.isBelt && iconIndex >= icons.Length - 2) {
                                    break;
                                }
                                // For fuelled prefabs the stage value is passed as the inc level.
                                // The last flag is on unless this is a vein miner or a turret.
                                icons[iconIndex].Set(pair.Key, pair.Value, prefabDesc.fuelMask > 0 ? entityInfo.stage : 0, false, prefabDesc.minerType != EMinerType.Vein && !prefabDesc.isTurret);
                                icons[iconIndex].bgVisible = true;
                                iconIndex++;
                            }
                        }
                        using (Dictionary<int, CountInc>.Enumerator enumerator4 = entityInfo.equipment.items.GetEnumerator()) {
                            while (enumerator4.MoveNext()) {
                                KeyValuePair<int, CountInc> pair = enumerator4.Current;
                                if (iconIndex >= icons.Length) {
                                    break;
                                }
                                // Vein and oil miners show equipment as vein icons with
                                // backgrounds. Others show normal counts. Spraycoaster counts get
                                // a " pt" suffix appended to their text.
                                if (prefabDesc.minerType == EMinerType.Vein || prefabDesc.minerType == EMinerType.Oil) {
                                    icons[iconIndex].SetVeinIcon(pair.Key, pair.Value.count);
                                    icons[iconIndex].bgVisible = true;
                                }
                                else {
                                    icons[iconIndex].Set(pair.Key, pair.Value.count, pair.Value.incLevel, true, false);
                                    icons[iconIndex].bgVisible = false;
                                }
                                if (prefabDesc.isSpraycoster) {
                                    icons[iconIndex].countText.text = icons[iconIndex].countText.text + " pt";
                                }
                                iconIndex++;
                            }
                        }
                        ItemBundleInc itemBundleInc = entityInfo.storage;
                        // Storage prefabs list items ordered by count through the scratch list.
                        // Other prefabs use dictionary order.
                        if (prefabDesc.isStorage) {
                            itemBundleInc.SortIdByCount(_tmp_sort_list);
                            for (int i = 0; i < _tmp_sort_list.Count; i++) {
                                if (iconIndex >= icons.Length) {
                                    break;
                                }
                                int key = _tmp_sort_list[i];
                                icons[iconIndex].Set(key, itemBundleInc.GetCount(key), itemBundleInc.GetIncLevel(key), true, false);
                                icons[iconIndex].bgVisible = false;
                                iconIndex++;
                            }
                        }
                        else {
                            using (Dictionary<int, CountInc>.Enumerator enumerator5 = itemBundleInc.items.GetEnumerator()) {
                                while (enumerator5.MoveNext()) {
                                    KeyValuePair<int, CountInc> pair = enumerator5.Current;
                                    // When a lab runs out of slots, the next storage item is
                                    // written once into slot 2, which is otherwise hidden. The
                                    // index is then set to the end, so every slot counts as used
                                    // and filling stops. Non-labs simply stop.
                                    if (iconIndex >= icons.Length) {
                                        if (!prefabDesc.isLab) {
                                            break;
                                        }
                                        iconIndex = 2;
                                        wrapped = true;
                                    }
                                    icons[iconIndex].Set(pair.Key, pair.Value.count, pair.Value.incLevel, true, false);
                                    icons[iconIndex].bgVisible = false;
                                    if (wrapped) {
                                        iconIndex = icons.Length;
                                        break;
                                    }
                                    iconIndex++;
                                }
                            }
                        }
                        // Shows every used slot and hides the rest. Labs then hide their first
                        // three slots again and show slot 2 only if it received an overflow item.
                        for (int i = 0; i < iconIndex; i++) {
                            icons[i].visible = true;
                        }
                        for (int i = iconIndex; i < icons.Length; i++) {
                            icons[i].visible = false;
                        }
                        if (prefabDesc.isLab) {
                            for (int i = 0; i < 3 && i < icons.Length; i++) {
                                icons[i].visible = false;
                            }
                            if (wrapped) {
                                icons[2].visible = true;
                            }
                        }
                        iconCount = iconIndex;
                        // Grid shape by icon count: up to 3 in one row, 4 as 2 by 2, 5 to 6 in 3
                        // columns, 7 to 8 in 4 columns, 9 or more in 3 columns. The result is then
                        // raised to at least 1 and to minColumns. Labs are always 3 columns.
                        if (iconCount <= 3) {
                            columns = iconCount;
                        }
                        else if (iconCount == 4) {
                            columns = 2;
                        }
                        else if (iconCount <= 6) {
                            columns = 3;
                        }
                        else if (iconCount <= 8) {
                            columns = 4;
                        }
                        else {
                            columns = 3;
                        }
                        if (columns < 1) {
                            columns = 1;
                        }
                        if (columns < minColumns) {
                            columns = minColumns;
                        }
                        if (prefabDesc.isLab) {
                            columns = 3;
                        }
                        // Rows round up; 7 icons in 4 columns gives 2 rows. Integer division
                        // truncates, so 0 icons also yields 1 row. Splitters and monitors then
                        // drop that to 0, while other prefabs keep 1.
                        rows = (iconCount - 1) / columns + 1;
                        if (iconCount > 0) {
                            if (!prefabDesc.isLab) {
                                // Icons take the place of the recipe icon except for labs, which
                                // show both.
                                showRecipe = false;
                            }
                        }
                        else if (!prefabDesc.isSplitter && !prefabDesc.isMonitor) {
                            rows = 1;
                        }
                        else {
                            rows = 0;
                        }
                    }
                    recipeIconImage.gameObject.SetActive(showRecipe);
                    iconsTrans.gameObject.SetActive(iconCount > 0);
                    if (iconCount > 0) {
                        for (int i = 0; i < iconCount; i++) {
                            // Cells start at (30, -25) and step 46 right and down. Icon 5 in 4
                            // columns is column 1, row 1, so it sits at (76, -71).
                            icons[i].position = new Vector2(30 + i % columns * 46, -25 - i / columns * 46);
                        }
                    }
                    float extraHeight = 0.0f;
                    float powerLineOffset = 0.0f;
                    // By default readings sit below the grid, 46 per row. Each branch below may
                    // move them, add height or hide them.
                    float readingOffset = rows * 46;
                    if (prefabDesc.isMonitor) {
                        readingTrans.gameObject.SetActive(value: true);
                        readingSepTrans.gameObject.SetActive(value: false);
                        // Monitors show a per-minute rate and a translated total count. The rate
                        // colour is a palette entry picked by parameter0. It is desaturated by
                        // blending 65% of the way from its luminance grey (weights 0.299, 0.587,
                        // 0.114) back to the colour, with alpha 0.4 for entry 0 and 0.6 otherwise.
                        reading0Text.text = $"{entityInfo.reading0:0.0} / min";
                        reading1Text.text = string.Format(Localization.Translate("共通过货物"), entityInfo.reading1);
                        reading0Text.fontSize = 22;
                        reading2Text.text = "";
                        reading3Text.text = "";
                        Color color = Configs.builtin.colorPalette256[entityInfo.parameter0];
                        float gray = color.r * 0.299f + color.g * 0.587f + color.b * 0.114f;
                        color = Color.Lerp(new Color(gray, gray, gray, gray), color, 0.65f);
                        color.a = ((entityInfo.parameter0 == 0) ? 0.4f : 0.6f);
                        reading0Text.color = color;
                        reading1Text.fontSize = 12;
                        readingOffset = 9f;
                        powerLineOffset = 9f;
                        extraHeight = 72f;
                    }
                    else if (prefabDesc.isFieldGenerator) {
                        if (entityInfo.reading0 > 0.0) {
                            readingTrans.gameObject.SetActive(value: true);
                            extraStateTrans.gameObject.SetActive(value: true);
                            readingSepTrans.gameObject.SetActive(value: true);
                            // With a positive reading0, a field generator shows it as a percentage
                            // and shows the accumulate ratio in a colour from the holding
                            // thresholds. reading1 and reading2 are written into the J buffers and
                            // trimmed, and reading1 is tinted when above 0.
                            reading0Text.text = string.Format("{0:0.00%}", entityInfo.reading0);
                            reading0Text.color = new Color(1f, 1f, 1f, 0.4f);
                            double powerAccumulateRatio = entityInfo.powerAccumulateRatio;
                            extraText.text = Localization.Translate("支撑") + powerAccumulateRatio.ToString("0%");
                            if (powerAccumulateRatio < 0.301) {
                                extraText.color = holdingLowColor;
                            }
                            else if (powerAccumulateRatio > 0.999) {
                                extraText.color = holdingFullColor;
                            }
                            else {
                                extraText.color = holdingInColor;
                            }
                            StringBuilderUtility.WriteKMG(sbj, 8, (long)entityInfo.reading1, false);
                            StringBuilderUtility.WriteKMG(sbj2, 8, (long)entityInfo.reading2, false);
                            if (entityInfo.reading1 > 0.0) {
                                reading1Text.text = "<color='#92E4FFA8'>" + sbj.ToString().TrimStart() + "</color> | " + sbj2.ToString().TrimStart();
                            }
                            else {
                                reading1Text.text = sbj.ToString().TrimStart() + " | " + sbj2.ToString().TrimStart();
                            }
                            long hp = (long)entityInfo.reading3;
                            // HP values above 99999 are shortened through the KMG writer into sb;
                            // smaller values print as a plain integer.
                            if (hp > 99999) {
                                StringBuilderUtility.WriteKMG(sb, 8, hp, true);
                                reading2Text.text = "HP " + sb;
                            }
                            else {
                                reading2Text.text = "HP " + hp;
                            }
                            reading0Text.fontSize = 22;
                            reading1Text.fontSize = 12;
                            reading2Text.fontSize = 12;
                            readingOffset = 0.0f;
                            powerLineOffset = 0.0f;
                            extraHeight = 18f;
                        }
                        else {
                            readingTrans.gameObject.SetActive(value: true);
                            extraStateTrans.gameObject.SetActive(value: false);
                            readingSepTrans.gameObject.SetActive(value: false);
                            reading0Text.text = string.Format("{0:0.00%}", entityInfo.reading0);
                            reading0Text.color = new Color(1f, 1f, 1f, 0.1f);
                            reading0Text.fontSize = 26;
                            reading1Text.text = "";
                            reading2Text.text = "";
                            reading3Text.text = "";
                            extraText.text = "";
                            // With no reading, the layout drops to zero columns, so the width
                            // becomes the power block plus margin or minWidth.
                            columns = 0;
                            readingOffset = 10f;
                            extraHeight = 0.0f;
                        }
                        // Replaces any earlier extra width: 35 when the name is narrower than 133,
                        // otherwise 0.
                        extraWidth = ((!(preferredWidth >= 133.0)) ? 35 : 0);
                    }
                    else if (prefabDesc.isFractionator) {
                        // Fractionators show a whole-number per-minute rate only while reading0 is
                        // positive, 4 pixels lower and with 30 extra height. Otherwise the
                        // readings are hidden.
                        if (entityInfo.reading0 > 0.0) {
                            readingTrans.gameObject.SetActive(value: true);
                            readingSepTrans.gameObject.SetActive(value: false);
                            reading0Text.text = $"{entityInfo.reading0:0} / min";
                            reading0Text.color = new Color(1f, 1f, 1f, 0.4f);
                            reading1Text.text = "";
                            reading2Text.text = "";
                            reading3Text.text = "";
                            readingOffset += 4f;
                            extraHeight = 30f;
                            reading0Text.fontSize = 18;
                            reading1Text.fontSize = 12;
                        }
                        else {
                            readingTrans.gameObject.SetActive(value: false);
                            readingSepTrans.gameObject.SetActive(value: false);
                            reading0Text.text = "";
                            reading1Text.text = "";
                            reading2Text.text = "";
                            reading3Text.text = "";
                        }
                    }
                    else if (prefabDesc.isPowerGen && (prefabDesc.windForcedPower || prefabDesc.photovoltaic || prefabDesc.geothermal)) {
                        readingTrans.gameObject.SetActive(value: true);
                        readingSepTrans.gameObject.SetActive(value: false);
                        extraStateTrans.gameObject.SetActive(value: false);
                        reading0Text.text = string.Format("{0:0.0} %", entityInfo.reading0 * 100.0);
                        reading0Text.color = new Color(1f, 1f, 1f, 0.4f);
                        reading1Text.text = Localization.Translate("产率");
                        reading2Text.text = "";
                        reading3Text.text = "";
                        extraText.text = "";
                        readingOffset = 0.0f;
                        extraHeight = 0.0f;
                        reading0Text.fontSize = 16;
                    }
                    else {
                        // Every other prefab hides and clears all reading fields so no text is
                        // left from an earlier target.
                        readingTrans.gameObject.SetActive(value: false);
                        readingSepTrans.gameObject.SetActive(value: false);
                        extraStateTrans.gameObject.SetActive(value: false);
                        reading0Text.text = "";
                        reading1Text.text = "";
                        reading2Text.text = "";
                        reading3Text.text = "";
                        extraText.text = "";
                    }
                    readingTrans.anchoredPosition = new Vector2(0.0f, 0.0f - readingOffset);
                    powerLineTrans.anchoredPosition = new Vector2(0.0f, 0.0f - powerLineOffset);
                    Vector2 size = Vector2.zero;
                    // Width is columns times 46 plus 18 plus the power block, but at least
                    // minWidth, then plus extraWidth. Height is rows times 46 plus 38, or 28 with
                    // no rows, then plus extraHeight. For 3 columns with power: 138 + 18 + 98 =
                    // 254 wide; 1 row gives 84 high.
                    size.x = columns * 46 + 18 + powerWidth;
                    size.y = ((rows > 0) ? (rows * 46 + 38) : 28);
                    size.x = ((size.x > (double)minWidth) ? size.x : minWidth);
                    size.x += extraWidth;
                    size.y += extraHeight;
                    // Rounds both sides to even pixels. The added 0.1 stops Mathf.Round's
                    // half-to-even rule from rounding down, so odd sizes always go up: 253 becomes
                    // 254, not 252.
                    size.x = Mathf.Round((size.x + 0.1f) / 2f) * 2f;
                    size.y = Mathf.Round((size.y + 0.1f) / 2f) * 2f;
                    // The reading block spans the panel width minus the power block.
                    readingTrans.sizeDelta = new Vector2(size.x - powerWidth, readingTrans.sizeDelta.y);
                    contentSize = size;
                    // While feature key 1000114 is not registered, a tip is chosen. Build mode
                    // with an empty hand shows the second tip. Assemblers, miners, belts,
                    // ejectors, silos, labs, storages and fuelled prefabs show the first tip.
                    // Everything else shows none.
                    if (!GameMain.history.HasFeatureKey(1000114)) {
                        if (actionBuild.active && player.inhandItemId == 0) {
                            keyTipText.text = _key_tip_str2;
                        }
                        else if (prefabDesc.isAssembler || prefabDesc.minerType != 0 || prefabDesc.isBelt || prefabDesc.isEjector || prefabDesc.isSilo || prefabDesc.isLab || prefabDesc.isStorage || prefabDesc.fuelMask > 0) {
                            keyTipText.text = _key_tip_str1;
                        }
                        else {
                            keyTipText.text = "";
                        }
                    }
                    else {
                        keyTipText.text = "";
                    }
                }
                // Runs every shown frame, not just on refresh frames. Slash or keypad divide,
                // pressed while no text input is active, toggles registration of the feature key.
                // The tip text follows on the next refresh.
                if (!GameMain.history.HasFeatureKey(1000114)) {
                    if ((Input.GetKeyDown(KeyCode.Slash) || Input.GetKeyDown(KeyCode.KeypadDivide)) && !VFInput.inputing) {
                        GameMain.history.RegFeatureKey(1000114);
                    }
                }
                else if ((Input.GetKeyDown(KeyCode.Slash) || Input.GetKeyDown(KeyCode.KeypadDivide)) && !VFInput.inputing) {
                    GameMain.history.UnregFeatureKey(1000114);
                }
            }
            else {
                // No prefab description for the current item closes the panel.
                _Close();
            }
        }
    }
    /// <summary>
    /// Translated at each open; empty until the first open.
    /// </summary>
    private string _key_tip_str1 = "";
    private string _key_tip_str2 = "";
}
