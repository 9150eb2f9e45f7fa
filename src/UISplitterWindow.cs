/*
 * Shows a live window for one belt splitter. A dedicated camera renders the splitter's model into
 * a render texture, and four belt circles, A to D, are placed around it following the main
 * camera's yaw; each circle is coloured from the splitter's connections, priorities and output
 * filter. _OnOpen takes the local factory, traffic and player and subscribes the click handlers.
 * Assigning splitterId runs OnSplitterIdChange to pick the model and layout, _OnUpdate re-reads
 * the splitter each frame and redraws from it, and _OnClose unsubscribes and clears that state.
 * Click handlers change the pooled splitter, tooltips and item picker but not circles or colours,
 * so those follow on the next _OnUpdate.
 */
#pragma warning disable CS0649

using UnityEngine;
using UnityEngine.UI;
using System;

public class UISplitterWindow : ManualBehaviour
{
    /// <summary>
    /// Root rect of the window. OnSplitterIdChange resizes it per splitter type, and
    /// OnCircleFilterClick opens the item picker at an offset from its anchored position.
    /// </summary>
    [SerializeField]
    public RectTransform windowTrans;

    /// <summary>
    /// Set in OnSplitterIdChange to the name of the item proto of the splitter's entity.
    /// </summary>
    [SerializeField]
    public Text titleText;

    /// <summary>
    /// Clickable circle for belt slot A. While the window is open, left click goes to OnCircleClick
    /// and right click to OnCircleRightClick, and _OnUpdate writes the slot index into its data.
    /// The B, C and D fields below repeat this for slots 1 to 3.
    /// </summary>
    [SerializeField]
    public UIButton beltACircle;

    /// <summary>
    /// Outer circle for slot A that shows output priority or the filter item. It is wired to
    /// OnCircleFilterClick and OnCircleFilterRightClick, and _OnUpdate sets its data only when slot
    /// A is the priority output.
    /// </summary>
    [SerializeField]
    public UIButton beltAFilterCircle;

    [SerializeField]
    public UIButton beltBCircle;

    [SerializeField]
    public UIButton beltBFilterCircle;

    [SerializeField]
    public UIButton beltCCircle;

    [SerializeField]
    public UIButton beltCFilterCircle;

    [SerializeField]
    public UIButton beltDCircle;

    [SerializeField]
    public UIButton beltDFilterCircle;

    /// <summary>
    /// Container of the circles, moved down 75 for splitter type 1 and back to the origin for the
    /// other types.
    /// </summary>
    [SerializeField]
    public RectTransform splitterCircleTrans;

    /// <summary>
    /// Rect of circle A, placed by _OnUpdate every frame; the filter-circle rects and the other
    /// slots' rects are placed the same way.
    /// </summary>
    [SerializeField]
    public RectTransform beltACircleTrans;

    [SerializeField]
    public RectTransform beltAFilterCircleTrans;

    [SerializeField]
    public RectTransform beltBCircleTrans;

    [SerializeField]
    public RectTransform beltBFilterCircleTrans;

    [SerializeField]
    public RectTransform beltCCircleTrans;

    [SerializeField]
    public RectTransform beltCFilterCircleTrans;

    [SerializeField]
    public RectTransform beltDCircleTrans;

    [SerializeField]
    public RectTransform beltDFilterCircleTrans;

    /// <summary>
    /// Object shown for a plain or input-priority slot A. For a connected slot, the SetCircle
    /// methods leave exactly one of this and filterCircleA active, and neither when the slot has no
    /// connection.
    /// </summary>
    [SerializeField]
    public GameObject circleA;

    [SerializeField]
    public GameObject filterCircleA;

    [SerializeField]
    public GameObject circleB;

    [SerializeField]
    public GameObject filterCircleB;

    [SerializeField]
    public GameObject circleC;

    [SerializeField]
    public GameObject filterCircleC;

    [SerializeField]
    public GameObject circleD;

    [SerializeField]
    public GameObject filterCircleD;

    /// <summary>
    /// Text inside filter circle A, enabled for output priority without a filter and disabled when
    /// a filter item is set; filterAIcon does the opposite.
    /// </summary>
    [SerializeField]
    public Text filterAText;

    [SerializeField]
    public Text filterBText;

    [SerializeField]
    public Text filterCText;

    [SerializeField]
    public Text filterDText;

    /// <summary>
    /// Icon of slot A's filter item, with its sprite taken from the item proto in
    /// SetCircleOutputFilter.
    /// </summary>
    [SerializeField]
    public Image filterAIcon;

    [SerializeField]
    public Image filterBIcon;

    [SerializeField]
    public Image filterCIcon;

    [SerializeField]
    public Image filterDIcon;

    /// <summary>
    /// Direction arrow of slot A. It is coloured by the slot's mode, disabled by SetCircleNoConn,
    /// enabled by the other SetCircle methods, and rotated by _OnUpdate to point in or out.
    /// </summary>
    [SerializeField]
    public Image arrowA;

    [SerializeField]
    public Image arrowB;

    [SerializeField]
    public Image arrowC;

    [SerializeField]
    public Image arrowD;

    /// <summary>
    /// Rect of arrow A, positioned on the arrow radius and rotated every frame.
    /// </summary>
    [SerializeField]
    public RectTransform arrowATrans;

    [SerializeField]
    public RectTransform arrowBTrans;

    [SerializeField]
    public RectTransform arrowCTrans;

    [SerializeField]
    public RectTransform arrowDTrans;

    /// <summary>
    /// Rect that shows rtex, the splitter camera's output; its size when _OnCreate runs fixes the
    /// texture size.
    /// </summary>
    [SerializeField]
    public RectTransform splitterImageTrans;

    [SerializeField]
    public RawImage splitterImage;

    /// <summary>
    /// Legend block, moved down 150 for splitter type 1. legend1 and legend3 swap depending on
    /// whether any slot is an input, and legend2 and legend4 depending on whether any slot is an
    /// output.
    /// </summary>
    [SerializeField]
    public RectTransform legendsTrans;

    [SerializeField]
    public Image legend1;

    [SerializeField]
    public Image legend2;

    [SerializeField]
    public Text legend3;

    [SerializeField]
    public Text legend4;

    /// <summary>
    /// Normal colours for plain input and output circles and arrows; the priority colours replace
    /// them on priority or filtered slots.
    /// </summary>
    [SerializeField]
    public Color inputColor;

    [SerializeField]
    public Color outputColor;

    [SerializeField]
    public Color inPriorityColor;

    [SerializeField]
    public Color outPriorityColor;

    /// <summary>
    /// Hover and press colours written into the circle buttons' transitions; input priority slots
    /// reuse the input pair.
    /// </summary>
    [SerializeField]
    public Color inputMouseoverColor;

    [SerializeField]
    public Color inputPressedColor;

    [SerializeField]
    public Color outputMouseoverColor;

    [SerializeField]
    public Color outputPressedColor;


    /// <summary>
    /// Factory of the local planet, set in _OnOpen and cleared in _OnClose. While it is null, every
    /// handler bails out and _OnUpdate closes the window.
    /// </summary>
    public PlanetFactory factory;

    /// <summary>
    /// Cargo traffic of that factory, whose splitterPool is indexed by splitterId.
    /// </summary>
    public CargoTraffic traffic;

    /// <summary>
    /// Main player, used in _OnClose to drop an inspection of this splitter.
    /// </summary>
    public Player player;

    /// <summary>
    /// Tooltip for a plain input slot. outputString, priorityString and filterString below are the
    /// tooltips for a plain output slot, a slot holding priority and a filtered slot.
    /// </summary>
    private string inputString = "接口输入";

    private string outputString = "接口输出";

    private string priorityString = "接口取消优先";

    private string filterString = "取消过滤器";


    /// <summary>
    /// Root of the model preview, turned on in _OnOpen when a factory exists and off in _OnClose.
    /// </summary>
    [SerializeField]
    public GameObject splitterShot;
    /// <summary>
    /// Renders into rtex; _OnUpdate sets its local rotation and position every frame.
    /// </summary>
    [SerializeField]
    public Camera splitterCamera;
    /// <summary>
    /// Model objects for splitter types 0, 1 and 2; OnSplitterIdChange shows one and hides the
    /// previous one.
    /// </summary>
    [SerializeField]
    public GameObject splitter_a_ui;
    [SerializeField]
    public GameObject splitter_b_ui;
    [SerializeField]
    public GameObject splitter_c_ui;

    /// <summary>
    /// Entity model index minus 38, set in OnSplitterIdChange. The values 0, 1 and 2 select the
    /// model and layout, and 1 uses the paired circle layout in _OnUpdate.
    /// </summary>
    private int splitterType;
    /// <summary>
    /// Model object currently shown, hidden before OnSplitterIdChange switches to another.
    /// </summary>
    private GameObject splitterGo;

    /// <summary>
    /// Render target created in _OnCreate and destroyed in _OnDestroy, shared by the camera and the
    /// RawImage.
    /// </summary>
    private RenderTexture rtex;

    /// <summary>
    /// Backing field; 0 means no splitter.
    /// </summary>
    private int _splitterId;
    /// <summary>
    /// Setting a different id runs OnSplitterIdChange. Assigning the same id again does nothing, so
    /// re-selecting the current splitter triggers no rebuild.
    /// </summary>
    public int splitterId
    {
        get { return _splitterId; }
        set
        {
            if (_splitterId != value)
            {
                _splitterId = value;
                OnSplitterIdChange();
            }
        }
    }

    protected override void _OnCreate()
    {
        // Sizes the texture from the image rect at this moment, truncated to whole pixels, with a
        // 24-bit depth buffer. A later resize of splitterImageTrans does not resize the texture.
        rtex = new RenderTexture((int)splitterImageTrans.rect.width, (int)splitterImageTrans.rect.height, 24);
        splitterCamera.targetTexture = rtex;
        splitterImage.texture = rtex;
    }

    protected override void _OnDestroy()
    {
        // Camera and image are detached before the texture is destroyed, so neither keeps pointing
        // at it; the null check lets a second call skip the destroy.
        splitterCamera.targetTexture = null;
        splitterImage.texture = null;
        if (rtex != null)
        {
            UnityEngine.Object.Destroy(rtex);
            rtex = null;
        }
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
        // Binds to a factory only when the player is on a planet that has one. Otherwise factory
        // stays null, and the first _OnUpdate closes the window.
        if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
        {
            factory = GameMain.localPlanet.factory;
            traffic = factory.cargoTraffic;
            player = GameMain.mainPlayer;
            splitterShot.SetActive(true);
            // Rebuilds model and layout here because OnSplitterIdChange does nothing for an id set
            // while active was false.
            OnSplitterIdChange();
        }

        // Handlers are added on every open and removed in _OnClose, so each stays registered once;
        // without the matching removal, clicks would fire twice after reopening.
        beltACircle.onClick += OnCircleClick;
        beltBCircle.onClick += OnCircleClick;
        beltCCircle.onClick += OnCircleClick;
        beltDCircle.onClick += OnCircleClick;
        beltACircle.onRightClick += OnCircleRightClick;
        beltBCircle.onRightClick += OnCircleRightClick;
        beltCCircle.onRightClick += OnCircleRightClick;
        beltDCircle.onRightClick += OnCircleRightClick;

        beltAFilterCircle.onClick += OnCircleFilterClick;
        beltBFilterCircle.onClick += OnCircleFilterClick;
        beltCFilterCircle.onClick += OnCircleFilterClick;
        beltDFilterCircle.onClick += OnCircleFilterClick; 
        beltAFilterCircle.onRightClick += OnCircleFilterRightClick;
        beltBFilterCircle.onRightClick += OnCircleFilterRightClick;
        beltCFilterCircle.onRightClick += OnCircleFilterRightClick;
        beltDFilterCircle.onRightClick += OnCircleFilterRightClick;

        // Draws the window above its sibling UI elements.
        transform.SetAsLastSibling();
        // The item picker's showAll flag follows the sandbox tools setting.
        UIItemPicker.showAll = GameMain.sandboxToolsEnabled;
    }

    protected override void _OnClose()
    {
        if (splitterId != 0 && player != null && factory != null)
        {
            // If the player is inspecting the entity that owns this splitter, the inspection is
            // cleared together with the window.
            PlayerAction_Inspect actionInspect = player.controller.actionInspect;
            if (actionInspect.inspectId > 0 && actionInspect.inspectType == EObjectType.Entity && (factory.entityPool[actionInspect.inspectId].splitterId == splitterId))
            {
                actionInspect.InspectNothing();
            }
        }
        // Assigning 0 goes through the property, so OnSplitterIdChange runs when the id was
        // nonzero.
        splitterId = 0;
        factory = null;
        traffic = null;
        player = null;
        // splitterGo is only assigned in OnSplitterIdChange, so closing before any splitter was
        // shown would reach this line with it unset; it is checked first.
        if (splitterGo != null)
        {
            splitterGo.SetActive(false);
        }
        splitterShot.SetActive(false);

        // Mirrors the subscriptions in _OnOpen; each += there needs its -= here.
        beltACircle.onClick -= OnCircleClick;
        beltBCircle.onClick -= OnCircleClick;
        beltCCircle.onClick -= OnCircleClick;
        beltDCircle.onClick -= OnCircleClick;

        beltACircle.onRightClick -= OnCircleRightClick;
        beltBCircle.onRightClick -= OnCircleRightClick;
        beltCCircle.onRightClick -= OnCircleRightClick;
        beltDCircle.onRightClick -= OnCircleRightClick; 

        beltAFilterCircle.onClick -= OnCircleFilterClick;
        beltBFilterCircle.onClick -= OnCircleFilterClick;
        beltCFilterCircle.onClick -= OnCircleFilterClick;
        beltDFilterCircle.onClick -= OnCircleFilterClick;

        beltAFilterCircle.onRightClick -= OnCircleFilterRightClick;
        beltBFilterCircle.onRightClick -= OnCircleFilterRightClick;
        beltCFilterCircle.onRightClick -= OnCircleFilterRightClick;
        beltDFilterCircle.onRightClick -= OnCircleFilterRightClick;
    }

    protected override void _OnUpdate()
    {
        // Closes when no splitter is selected or no factory is bound.
        if (splitterId == 0 || factory == null)
        {
            _Close();
            return;
        }
        SplitterComponent splitter = traffic.splitterPool[splitterId];
        // A pool entry whose id differs from splitterId means the splitter at that index is gone
        // or replaced, so the window closes instead of showing another splitter.
        if (splitter.id != splitterId)
        {
            _Close();
            return;
        }

        // Moves the main camera's rotation into the splitter entity's local frame, so the preview
        // shows the model from the same side as the main view.
        Quaternion q = GameCamera.main.transform.rotation;
        q = Quaternion.Inverse((factory.entityPool[traffic.splitterPool[splitterId].entityId]).rot) * q;
        // The local rotation is set once so its euler angles can be read, then replaced by the
        // clamped version.
        splitterCamera.transform.localRotation = q;
        Vector3 v = q.eulerAngles;
        // Pitch is kept only when strictly between 30 and 90 degrees, and anything else becomes
        // 30. eulerAngles run from 0 to 360, so a pitch of 45 stays, 10 becomes 30 and an upward
        // 350 also becomes 30.
        v.x = (v.x > 30 && v.x < 90) ? v.x : 30;
        splitterCamera.transform.localRotation = Quaternion.Euler(v);
        Vector3 forward = splitterCamera.transform.forward;
        // The camera sits up along the model's up axis and back along its own forward axis: 0.25
        // and 1.75 for type 0, and 0.35 and 1.95 for the others.
        if (splitterType == 0)
        {
            splitterCamera.transform.localPosition = splitterGo.transform.up * 0.25f - forward * 1.75f;
        }
        else
        {
            splitterCamera.transform.localPosition = splitterGo.transform.up * 0.35f - forward * 1.95f;
        }

        // rotScreen is the preview camera's yaw; adding 90 puts slot A at the top when the yaw is
        // 0.
        float rotScreen = splitterCamera.transform.localEulerAngles.y;
        float rotArrow = rotScreen + 90;
        float cos1 = 0f;
        float cos2 = 0f;
        // Types 0 and 2 put the slots on circles, each slot 90 degrees clockwise from the previous
        // one. With rotScreen 0, angleA is 90 degrees, giving A (0,119), B (119,0), C (0,-119) and
        // D (-119,0); filter circles use radius 136 and arrows 88. Rounding keeps positions on
        // whole pixels and turns the tiny float cosine of 90 degrees into 0.
        if (splitterType == 0 || splitterType == 2)
        {
            float angleA = (rotArrow) * Mathf.Deg2Rad;
            float angleB = angleA - Mathf.PI / 2;
            float angleC = angleB - Mathf.PI / 2;
            float angleD = angleC - Mathf.PI / 2;
            Vector2 pA1 = new Vector2(Mathf.Round((float)(SMALL_RADIUS * Mathf.Cos(angleA))), Mathf.Round((float)(SMALL_RADIUS * Mathf.Sin(angleA))));
            Vector2 pB1 = new Vector2(Mathf.Round((float)(SMALL_RADIUS * Mathf.Cos(angleB))), Mathf.Round((float)(SMALL_RADIUS * Mathf.Sin(angleB))));
            Vector2 pC1 = new Vector2(Mathf.Round((float)(SMALL_RADIUS * Mathf.Cos(angleC))), Mathf.Round((float)(SMALL_RADIUS * Mathf.Sin(angleC))));
            Vector2 pD1 = new Vector2(Mathf.Round((float)(SMALL_RADIUS * Mathf.Cos(angleD))), Mathf.Round((float)(SMALL_RADIUS * Mathf.Sin(angleD))));
            Vector2 pA2 = new Vector2(Mathf.Round((float)(LARGE_RADIUS * Mathf.Cos(angleA))), Mathf.Round((float)(LARGE_RADIUS * Mathf.Sin(angleA))));
            Vector2 pB2 = new Vector2(Mathf.Round((float)(LARGE_RADIUS * Mathf.Cos(angleB))), Mathf.Round((float)(LARGE_RADIUS * Mathf.Sin(angleB))));
            Vector2 pC2 = new Vector2(Mathf.Round((float)(LARGE_RADIUS * Mathf.Cos(angleC))), Mathf.Round((float)(LARGE_RADIUS * Mathf.Sin(angleC))));
            Vector2 pD2 = new Vector2(Mathf.Round((float)(LARGE_RADIUS * Mathf.Cos(angleD))), Mathf.Round((float)(LARGE_RADIUS * Mathf.Sin(angleD))));
            Vector2 pA3 = new Vector2(Mathf.Round((float)(ARROW_RADIUS * Mathf.Cos(angleA))), Mathf.Round((float)(ARROW_RADIUS * Mathf.Sin(angleA))));
            Vector2 pB3 = new Vector2(Mathf.Round((float)(ARROW_RADIUS * Mathf.Cos(angleB))), Mathf.Round((float)(ARROW_RADIUS * Mathf.Sin(angleB))));
            Vector2 pC3 = new Vector2(Mathf.Round((float)(ARROW_RADIUS * Mathf.Cos(angleC))), Mathf.Round((float)(ARROW_RADIUS * Mathf.Sin(angleC))));
            Vector2 pD3 = new Vector2(Mathf.Round((float)(ARROW_RADIUS * Mathf.Cos(angleD))), Mathf.Round((float)(ARROW_RADIUS * Mathf.Sin(angleD))));
            beltACircleTrans.anchoredPosition = pA1;
            beltBCircleTrans.anchoredPosition = pB1;
            beltCCircleTrans.anchoredPosition = pC1;
            beltDCircleTrans.anchoredPosition = pD1;
            beltAFilterCircleTrans.anchoredPosition = pA2;
            beltBFilterCircleTrans.anchoredPosition = pB2;
            beltCFilterCircleTrans.anchoredPosition = pC2;
            beltDFilterCircleTrans.anchoredPosition = pD2;
            arrowATrans.anchoredPosition = pA3;
            arrowBTrans.anchoredPosition = pB3;
            arrowCTrans.anchoredPosition = pC3;
            arrowDTrans.anchoredPosition = pD3;
        }
        else if (splitterType == 1)
        {
            // Type 1 pairs the slots: A and B share one point on an ellipse and C and D the
            // opposite point. The ellipse's vertical radius is 164 and its horizontal radius is
            // 0.85 times that, about 139. With rotScreen 0 and a circle 40 wide, A is (0,132), B
            // (0,196), C (0,-196) and D (0,-132).
            float angleA = (rotArrow) * Mathf.Deg2Rad;
            float angleC = angleA - Mathf.PI;
            // Half a circle's width plus 12, so the two circles of a pair end up one circle width
            // plus 24 apart vertically.
            float xzRadio = (beltACircleTrans.rect.width + 24f) * 0.5f;
            float yRadio = 150f + 14f;
            float yRadio1 = yRadio;
            float yRadio2 = 0.85f * yRadio;
            // cos1 and cos2 are kept for the arrow tilt further down.
            cos1 = (float)Mathf.Cos(angleA);
            cos2 = (float)Mathf.Cos(angleC);
            float pX1 = Mathf.Round((float)yRadio2 * cos1);
            float pY1 = Mathf.Round((float)yRadio1 * Mathf.Sin(angleA));
            float pX2 = Mathf.Round((float)yRadio2 * cos2);
            float pY2 = Mathf.Round((float)yRadio1 * Mathf.Sin(angleC));
            Vector2 pA = new Vector2(pX1, pY1 - xzRadio);
            Vector2 pB = new Vector2(pX1, pY1 + xzRadio);
            Vector2 pC = new Vector2(pX2, pY2 - xzRadio);
            Vector2 pD = new Vector2(pX2, pY2 + xzRadio);

            beltACircleTrans.anchoredPosition = pA;
            beltBCircleTrans.anchoredPosition = pB;
            beltCCircleTrans.anchoredPosition = pC;
            beltDCircleTrans.anchoredPosition = pD; 
            // In this layout the filter circles sit exactly on the belt circles.
            beltAFilterCircleTrans.anchoredPosition = new Vector2(pX1, pY1 - xzRadio);
            beltBFilterCircleTrans.anchoredPosition = new Vector2(pX1, pY1 + xzRadio);
            beltCFilterCircleTrans.anchoredPosition = new Vector2(pX2, pY2 - xzRadio);
            beltDFilterCircleTrans.anchoredPosition = new Vector2(pX2, pY2 + xzRadio);

            // Arrows go at radius 88 in the direction of each belt circle from the centre.
            float arrowRadio = ARROW_RADIUS;
            Vector2 pA1 = pA.normalized * arrowRadio;
            Vector2 pB1 = pB.normalized * arrowRadio;
            Vector2 pC1 = pC.normalized * arrowRadio;
            Vector2 pD1 = pD.normalized * arrowRadio;
            arrowATrans.anchoredPosition = pA1;
            arrowBTrans.anchoredPosition = pB1;
            arrowCTrans.anchoredPosition = pC1;
            arrowDTrans.anchoredPosition = pD1;
        }

        // Reads connection slots 0 to 3 of the splitter entity: an objId above 0 means something
        // is attached, and isOutput gives its direction. The third result is unused, so one
        // variable takes all four.
        int objId1A;
        int objId1B;
        int objId1C;
        int objId1D;
        bool isOutput1A;
        bool isOutput1B;
        bool isOutput1C;
        bool isOutput1D;
        int otherObjId1;
        factory.ReadObjectConn(splitter.entityId, 0, out isOutput1A, out objId1A, out otherObjId1);
        factory.ReadObjectConn(splitter.entityId, 1, out isOutput1B, out objId1B, out otherObjId1);
        factory.ReadObjectConn(splitter.entityId, 2, out isOutput1C, out objId1C, out otherObjId1);
        factory.ReadObjectConn(splitter.entityId, 3, out isOutput1D, out objId1D, out otherObjId1);
        int index0 = 0;
        bool inputArrow = false;
        bool outputArrow = false;
        // Maximum tilt in degrees for type 1 arrows, scaled by the cosine of their pair's angle.
        float w = 12f;
        // Each slot block has the same shape. An output that is output0 with outPriority gets the
        // filter circle, with priority text when outFilter is 0 and the item icon otherwise. Any
        // other output gets the plain output look, an input that is input0 with inPriority gets
        // the priority look, and any other input the plain input look. inputArrow and outputArrow
        // record whether any slot is an input or an output.
        if (objId1A > 0)//A
        {
            index0 = 0;
            if (isOutput1A)
            {
                outputArrow = true;

                if (splitter.output0 == splitter.beltA && splitter.outPriority)
                {


                    if (splitter.outFilter == 0)
                    {
                        SetCircleOutputPriority(index0);
                    }
                    else
                    {
                        SetCircleOutputFilter(index0, splitter.outFilter);
                    }
                    // Only the button actually shown gets its data set.
                    beltAFilterCircle.data = index0;
                }
                else
                {
                    SetCircleOutput(index0);
                    beltACircle.data = index0;
                }
                // In type 1, A and B share base angles of -270 out and -90 in, tilted by cos1
                // times w in opposite directions; C and D below use the reversed bases with cos2.
                if (splitterType == 1)
                {
                    arrowATrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -270 + rotScreen - cos1 * w));
                }
                else
                {
                    // For types 0 and 2, output bases step by -90 per slot (A -270, B 0, C -90, D
                    // -180), following the 90-degree placement; each input angle differs by 180,
                    // so the arrow flips.
                    arrowATrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -270 + rotScreen));
                }

            }
            else
            {
                inputArrow = true;
                if (splitter.input0 == splitter.beltA && splitter.inPriority)
                {
                    SetCircleInputPriority(index0);
                    beltACircle.data = index0;
                }
                else
                {
                    SetCircleInput(index0);
                    beltACircle.data = index0;
                }
                if (splitterType == 1)
                {
                    arrowATrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -90 + rotScreen - cos1 * w));
                }
                else
                {
                    arrowATrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -90 + rotScreen));
                }
            }
            // Both buttons of a connected slot get updating set, whichever of them is shown.
            beltACircle.updating = true;
            beltAFilterCircle.updating = true;
        }
        else
        {
            index0 = 0;
            // An unconnected slot hides both circles and its arrow.
            SetCircleNoConn(index0);
        }
        if (objId1B > 0)//B
        {
            index0 = 1;
            if (isOutput1B)
            {
                outputArrow = true;

                if (splitter.output0 == splitter.beltB && splitter.outPriority)
                {
                    if (splitter.outFilter == 0)
                    {
                        SetCircleOutputPriority(index0);
                    }
                    else
                    {
                        SetCircleOutputFilter(index0, splitter.outFilter);
                    }
                    beltBFilterCircle.data = index0;
                }
                else
                {
                    SetCircleOutput(index0);
                    beltBCircle.data = index0;
                }
                if (splitterType == 1)
                {
                    arrowBTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -270 + rotScreen + cos1 * w));
                }
                else
                {
                    arrowBTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0 + rotScreen));
                }
            }
            else
            {
                inputArrow = true;

                if (splitter.input0 == splitter.beltB && splitter.inPriority)
                {
                    SetCircleInputPriority(index0);
                    beltBCircle.data = index0;
                }
                else
                {
                    SetCircleInput(index0);
                    beltBCircle.data = index0;
                }
                if (splitterType == 1)
                {
                    arrowBTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -90 + rotScreen + cos1 * w));
                }
                else
                {
                    arrowBTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -180 + rotScreen));
                }
            }
            beltBCircle.updating = true;
            beltBFilterCircle.updating = true;
        }
        else
        {
            index0 = 1;
            SetCircleNoConn(index0);
        }
        if (objId1C > 0)//C
        {
            index0 = 2;
            if (isOutput1C)
            {
                outputArrow = true;

                if (splitter.output0 == splitter.beltC && splitter.outPriority)
                {

                    if (splitter.outFilter == 0)
                    {
                        SetCircleOutputPriority(index0);
                    }
                    else
                    {
                        SetCircleOutputFilter(index0, splitter.outFilter);
                    }
                    beltCFilterCircle.data = index0;
                }
                else
                {
                    SetCircleOutput(index0);
                    beltCCircle.data = index0;
                }
                if (splitterType == 1)
                {
                    arrowCTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -90 + rotScreen - cos2 * w));
                }
                else
                {
                    arrowCTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -90 + rotScreen));
                }
            }
            else
            {
                inputArrow = true;
                if (splitter.input0 == splitter.beltC && splitter.inPriority)
                {
                    SetCircleInputPriority(index0);
                    beltCCircle.data = index0;
                }
                else
                {
                    SetCircleInput(index0);
                    beltCCircle.data = index0;
                }
                if (splitterType == 1)
                {
                    arrowCTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -270 + rotScreen - cos2 * w));
                }
                else
                {
                    arrowCTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -270 + rotScreen));
                }
            }
            beltCCircle.updating = true;
            beltCFilterCircle.updating = true;
        }
        else
        {
            index0 = 2;
            SetCircleNoConn(index0);
        }
        if (objId1D > 0)//D
        {
            index0 = 3;
            if (isOutput1D)
            {
                outputArrow = true;
                if (splitter.output0 == splitter.beltD && splitter.outPriority)
                {
                    if (splitter.outFilter == 0)
                    {
                        SetCircleOutputPriority(index0);
                    }
                    else
                    {
                        SetCircleOutputFilter(index0, splitter.outFilter);
                    }
                    beltDFilterCircle.data = index0;
                }
                else
                {
                    SetCircleOutput(index0);
                    beltDCircle.data = index0;
                }
                if (splitterType == 1)
                {
                    arrowDTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -90 + rotScreen + cos2 * w));
                }
                else
                {
                    arrowDTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -180 + rotScreen));
                }
            }
            else
            {
                inputArrow = true;
                if (splitter.input0 == splitter.beltD && splitter.inPriority)
                {
                    SetCircleInputPriority(index0);
                    beltDCircle.data = index0;
                }
                else
                {
                    SetCircleInput(index0);
                    beltDCircle.data = index0;
                }
                if (splitterType == 1)
                {
                    arrowDTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -270 + rotScreen + cos2 * w));
                }
                else
                {
                    arrowDTrans.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0 + rotScreen));
                }
            }
            beltDCircle.updating = true;
            beltDFilterCircle.updating = true;
        }
        else
        {
            index0 = 3;
            SetCircleNoConn(index0);
        }

        // legend1 shows when at least one slot is an input, otherwise legend3 takes its place;
        // legend2 and legend4 do the same for outputs.
        if (inputArrow)
        {
            legend1.gameObject.SetActive(true);
            legend3.enabled = false;
        }
        else
        {
            legend1.gameObject.SetActive(false);
            legend3.enabled = true;
        }

        if (outputArrow)
        {
            legend2.gameObject.SetActive(true);
            legend4.enabled = false;
        }
        else
        {
            legend2.gameObject.SetActive(false);
            legend4.enabled = true;
        }

    }

    /// <summary>
    /// Switches a slot to the plain input look: filter circle hidden, circle shown, arrow and all
    /// button transitions in input colours, input tooltip. The active checks skip redundant
    /// SetActive calls on the per-frame path. The arrow is re-enabled together with the circle,
    /// which covers a slot coming back from SetCircleNoConn. Slots outside 0 to 3 are ignored.
    /// </summary>
    public void SetCircleInput(int slot)
    {

        if (slot == 0)
        {
            if (filterCircleA.activeSelf)
            {
                filterCircleA.SetActive(false);
            }
            if (!circleA.activeSelf)
            {
                circleA.SetActive(true);

                arrowA.enabled = true;
            }
            arrowA.color = inputColor;
            // Every transition state of the button gets the same three colours.
            for (int index = 0; index < beltACircle.transitions.Length; index++)
            {
                beltACircle.transitions[index].normalColor = inputColor;
                beltACircle.transitions[index].mouseoverColor = inputMouseoverColor;
                beltACircle.transitions[index].pressedColor = inputPressedColor;
            }
            beltACircle.tips.tipText = inputString;
        }
        else if (slot == 1)
        {
            if (filterCircleB.activeSelf)
            {
                filterCircleB.SetActive(false);
            }
            if (!circleB.activeSelf)
            {
                circleB.SetActive(true);

                arrowB.enabled = true;
            }
            arrowB.color = inputColor;
            for (int index = 0; index < beltBCircle.transitions.Length; index++)
            {
                beltBCircle.transitions[index].normalColor = inputColor;
                beltBCircle.transitions[index].mouseoverColor = inputMouseoverColor;
                beltBCircle.transitions[index].pressedColor = inputPressedColor;
            }
            beltBCircle.tips.tipText = inputString;
        }
        else if (slot == 2)
        {
            if (filterCircleC.activeSelf)
            {
                filterCircleC.SetActive(false);
            }
            if (!circleC.activeSelf)
            {
                circleC.SetActive(true);

                arrowC.enabled = true;
            }
            arrowC.color = inputColor;
            for (int index = 0; index < beltCCircle.transitions.Length; index++)
            {
                beltCCircle.transitions[index].normalColor = inputColor;
                beltCCircle.transitions[index].mouseoverColor = inputMouseoverColor;
                beltCCircle.transitions[index].pressedColor = inputPressedColor;
            }
            beltCCircle.tips.tipText = inputString;
        }
        else if (slot == 3)
        {
            if (filterCircleD.activeSelf)
            {
                filterCircleD.SetActive(false);
            }
            if (!circleD.activeSelf)
            {
                circleD.SetActive(true);

                arrowD.enabled = true;
            }
            arrowD.color = inputColor;
            for (int index = 0; index < beltDCircle.transitions.Length; index++)
            {
                beltDCircle.transitions[index].normalColor = inputColor;
                beltDCircle.transitions[index].mouseoverColor = inputMouseoverColor;
                beltDCircle.transitions[index].pressedColor = inputPressedColor;
            }
            beltDCircle.tips.tipText = inputString;
        }
    }

    /// <summary>
    /// Same steps as SetCircleInput but with the output colours and outputString; _OnUpdate uses it
    /// for any output slot that is not the priority output.
    /// </summary>
    public void SetCircleOutput(int slot)
    {
        if (slot == 0)
        {
            if (filterCircleA.activeSelf)
            {
                filterCircleA.SetActive(false);
            }
            if (!circleA.activeSelf)
            {
                circleA.SetActive(true);

                arrowA.enabled = true;
            }
            arrowA.color = outputColor;
            for (int index = 0; index < beltACircle.transitions.Length; index++)
            {
                beltACircle.transitions[index].normalColor = outputColor;
                beltACircle.transitions[index].mouseoverColor = outputMouseoverColor;
                beltACircle.transitions[index].pressedColor = outputPressedColor;
            }
            beltACircle.tips.tipText = outputString;
        }
        else if (slot == 1)
        {
            if (filterCircleB.activeSelf)
            {
                filterCircleB.SetActive(false);
            }
            if (!circleB.activeSelf)
            {
                circleB.SetActive(true);

                arrowB.enabled = true;
            }
            arrowB.color = outputColor;
            for (int index = 0; index < beltBCircle.transitions.Length; index++)
            {
                beltBCircle.transitions[index].normalColor = outputColor;
                beltBCircle.transitions[index].mouseoverColor = outputMouseoverColor;
                beltBCircle.transitions[index].pressedColor = outputPressedColor;
            }
            beltBCircle.tips.tipText = outputString;
        }
        else if (slot == 2)
        {
            if (filterCircleC.activeSelf)
            {
                filterCircleC.SetActive(false);
            }
            if (!circleC.activeSelf)
            {
                circleC.SetActive(true);

                arrowC.enabled = true;
            }
            arrowC.color = outputColor;
            for (int index = 0; index < beltCCircle.transitions.Length; index++)
            {
                beltCCircle.transitions[index].normalColor = outputColor;
                beltCCircle.transitions[index].mouseoverColor = outputMouseoverColor;
                beltCCircle.transitions[index].pressedColor = outputPressedColor;
            }
            beltCCircle.tips.tipText = outputString;
        }
        else if (slot == 3)
        {
            if (filterCircleD.activeSelf)
            {
                filterCircleD.SetActive(false);
            }
            if (!circleD.activeSelf)
            {
                circleD.SetActive(true);

                arrowD.enabled = true;
            }
            arrowD.color = outputColor;
            for (int index = 0; index < beltDCircle.transitions.Length; index++)
            {
                beltDCircle.transitions[index].normalColor = outputColor;
                beltDCircle.transitions[index].mouseoverColor = outputMouseoverColor;
                beltDCircle.transitions[index].pressedColor = outputPressedColor;
            }
            beltDCircle.tips.tipText = outputString;
        }
    }

    /// <summary>
    /// Input priority look: circle shown with inPriorityColor as its normal colour but the ordinary
    /// input hover and press colours. Both the circle and the filter circle get priorityString,
    /// though the filter circle stays hidden.
    /// </summary>
    public void SetCircleInputPriority(int slot)
    {
        if (slot == 0)
        {
            if (filterCircleA.activeSelf)
            {
                filterCircleA.SetActive(false);
            }
            if (!circleA.activeSelf)
            {
                circleA.SetActive(true);

                arrowA.enabled = true;
            }
            arrowA.color = inPriorityColor;
            for (int index = 0; index < beltACircle.transitions.Length; index++)
            {
                beltACircle.transitions[index].normalColor = inPriorityColor;
                beltACircle.transitions[index].mouseoverColor = inputMouseoverColor;
                beltACircle.transitions[index].pressedColor = inputPressedColor;
            }
            beltACircle.tips.tipText = priorityString;
            beltAFilterCircle.tips.tipText = priorityString;
        }
        else if (slot == 1)
        {
            if (filterCircleB.activeSelf)
            {
                filterCircleB.SetActive(false);
            }
            if (!circleB.activeSelf)
            {
                circleB.SetActive(true);

                arrowB.enabled = true;
            }
            arrowB.color = inPriorityColor;
            for (int index = 0; index < beltBCircle.transitions.Length; index++)
            {
                beltBCircle.transitions[index].normalColor = inPriorityColor;
                beltBCircle.transitions[index].mouseoverColor = inputMouseoverColor;
                beltBCircle.transitions[index].pressedColor = inputPressedColor;
            }
            beltBCircle.tips.tipText = priorityString;
            beltBFilterCircle.tips.tipText = priorityString;
        }
        else if (slot == 2)
        {
            if (filterCircleC.activeSelf)
            {
                filterCircleC.SetActive(false);
            }
            if (!circleC.activeSelf)
            {
                circleC.SetActive(true);

                arrowC.enabled = true;
            }
            arrowC.color = inPriorityColor;
            for (int index = 0; index < beltCCircle.transitions.Length; index++)
            {
                beltCCircle.transitions[index].normalColor = inPriorityColor;
                beltCCircle.transitions[index].mouseoverColor = inputMouseoverColor;
                beltCCircle.transitions[index].pressedColor = inputPressedColor;
            }
            beltCCircle.tips.tipText = priorityString;
            beltCFilterCircle.tips.tipText = priorityString;
        }
        else if (slot == 3)
        {
            if (filterCircleD.activeSelf)
            {
                filterCircleD.SetActive(false);
            }
            if (!circleD.activeSelf)
            {
                circleD.SetActive(true);

                arrowD.enabled = true;
            }
            arrowD.color = inPriorityColor;
            for (int index = 0; index < beltDCircle.transitions.Length; index++)
            {
                beltDCircle.transitions[index].normalColor = inPriorityColor;
                beltDCircle.transitions[index].mouseoverColor = inputMouseoverColor;
                beltDCircle.transitions[index].pressedColor = inputPressedColor;
            }
            beltDCircle.tips.tipText = priorityString;
            beltDFilterCircle.tips.tipText = priorityString;
        }
    }

    /// <summary>
    /// Output priority without a filter: hides the plain circle and shows the filter circle with
    /// its text and no icon, and puts the arrow in outPriorityColor. Unlike the input methods, it
    /// leaves button transition colours untouched, and it sets the tooltip on both buttons.
    /// </summary>
    public void SetCircleOutputPriority(int slot)
    {
        if (slot == 0)
        {
            if (circleA.activeSelf)
            {
                circleA.SetActive(false);
            }
            filterAIcon.enabled = false;
            if (!filterCircleA.activeSelf)
            {
                filterCircleA.SetActive(true);
            }
            // Text and arrow are set on every call, outside any active check, because
            // SetCircleOutputFilter may have switched the text off on an earlier frame.
            filterAText.enabled = true;
            arrowA.enabled = true;
            arrowA.color = outPriorityColor;
            beltACircle.tips.tipText = priorityString;
            beltAFilterCircle.tips.tipText = priorityString;
        }
        else if (slot == 1)
        {
            if (circleB.activeSelf)
            {
                circleB.SetActive(false);
            }
            filterBIcon.enabled = false;
            if (!filterCircleB.activeSelf)
            {
                filterCircleB.SetActive(true);
            }
            filterBText.enabled = true;
            arrowB.enabled = true;
            arrowB.color = outPriorityColor;
            beltBCircle.tips.tipText = priorityString;
            beltBFilterCircle.tips.tipText = priorityString;
        }
        else if (slot == 2)
        {
            if (circleC.activeSelf)
            {
                circleC.SetActive(false);
            }
            filterCIcon.enabled = false;
            if (!filterCircleC.activeSelf)
            {
                filterCircleC.SetActive(true);
            }
            filterCText.enabled = true;
            arrowC.enabled = true;
            arrowC.color = outPriorityColor;
            beltCCircle.tips.tipText = priorityString;
            beltCFilterCircle.tips.tipText = priorityString;
        }
        else if (slot == 3)
        {
            if (circleD.activeSelf)
            {
                circleD.SetActive(false);
            }
            filterDIcon.enabled = false;
            if (!filterCircleD.activeSelf)
            {
                filterCircleD.SetActive(true);
            }
            filterDText.enabled = true;
            arrowD.enabled = true;
            arrowD.color = outPriorityColor;
            beltDCircle.tips.tipText = priorityString;
            beltDFilterCircle.tips.tipText = priorityString;
        }
    }

    /// <summary>
    /// Filtered output: the same swap to the filter circle, but with the icon showing itemId's
    /// sprite and the text hidden. SetActive runs unconditionally, on every frame while the filter
    /// is set. A null proto gives a null sprite, and only the filter circle's tooltip changes.
    /// </summary>
    public void SetCircleOutputFilter(int slot, int itemId)
    {
        if (slot == 0)
        {
            circleA.SetActive(false);
            filterCircleA.SetActive(true);
            filterAText.enabled = false;
            filterAIcon.enabled = true;
            var itemProto = LDB.items.Select(itemId);
            filterAIcon.sprite = itemProto == null ? null : itemProto.iconSprite;
            arrowA.enabled = true;
            arrowA.color = outPriorityColor;
            beltAFilterCircle.tips.tipText = filterString;
        }
        else if (slot == 1)
        {
            circleB.SetActive(false);
            filterCircleB.SetActive(true);
            filterBText.enabled = false;
            filterBIcon.enabled = true;
            var itemProto = LDB.items.Select(itemId);
            filterBIcon.sprite = itemProto == null ? null : itemProto.iconSprite;
            arrowB.enabled = true;
            arrowB.color = outPriorityColor;
            beltBFilterCircle.tips.tipText = filterString;
        }
        else if (slot == 2)
        {
            circleC.SetActive(false);
            filterCircleC.SetActive(true);
            filterCText.enabled = false;
            filterCIcon.enabled = true;
            var itemProto = LDB.items.Select(itemId);
            filterCIcon.sprite = itemProto == null ? null : itemProto.iconSprite;
            arrowC.enabled = true;
            arrowC.color = outPriorityColor;
            beltCFilterCircle.tips.tipText = filterString;
        }
        else if (slot == 3)
        {
            circleD.SetActive(false);
            filterCircleD.SetActive(true);
            filterDText.enabled = false;
            filterDIcon.enabled = true;
            var itemProto = LDB.items.Select(itemId);
            filterDIcon.sprite = itemProto == null ? null : itemProto.iconSprite;
            arrowD.enabled = true;
            arrowD.color = outPriorityColor;
            beltDFilterCircle.tips.tipText = filterString;
        }
    }

    /// <summary>
    /// Hides both circles and the arrow of an unconnected slot; _OnUpdate calls it on every frame
    /// for such slots.
    /// </summary>
    public void SetCircleNoConn(int slot)
    {
        if (slot == 0)
        {
            circleA.SetActive(false);
            filterCircleA.SetActive(false);
            arrowA.enabled = false;
        }
        else if (slot == 1)
        {
            circleB.SetActive(false);
            filterCircleB.SetActive(false);
            arrowB.enabled = false;
        }
        else if (slot == 2)
        {
            circleC.SetActive(false);
            filterCircleC.SetActive(false);
            arrowC.enabled = false;
        }
        else if (slot == 3)
        {
            circleD.SetActive(false);
            filterCircleD.SetActive(false);
            arrowD.enabled = false;
        }
    }

    /// <summary>
    /// Left click on a belt circle gives that slot priority. It does nothing if the slot is
    /// unconnected or is already the priority input or priority output. Otherwise it calls
    /// SetPriority with the current outFilter passed back in, then sets the tooltip to
    /// priorityString, or to filterString for a filtered output. The circle's new look appears on
    /// the next _OnUpdate.
    /// </summary>
    public void OnCircleClick(int slot)
    {
        if (splitterId == 0 || factory == null)
        {
            _Close();
            return;
        }
        // Same validity checks as _OnUpdate, closing the window on failure.
        SplitterComponent splitter = traffic.splitterPool[splitterId];
        if (splitter.id != splitterId)
        {
            _Close();
            return;
        }

        // Connections are read at click time rather than taken from the last _OnUpdate.
        int objId1A;
        int objId1B;
        int objId1C;
        int objId1D;
        bool isOutput1A;
        bool isOutput1B;
        bool isOutput1C;
        bool isOutput1D;
        int otherObjId1;
        factory.ReadObjectConn(splitter.entityId, 0, out isOutput1A, out objId1A, out otherObjId1);
        factory.ReadObjectConn(splitter.entityId, 1, out isOutput1B, out objId1B, out otherObjId1);
        factory.ReadObjectConn(splitter.entityId, 2, out isOutput1C, out objId1C, out otherObjId1);
        factory.ReadObjectConn(splitter.entityId, 3, out isOutput1D, out objId1D, out otherObjId1);

        if (slot == 0)
        {
            if (objId1A > 0)
            {
                if (splitter.input0 == splitter.beltA && splitter.inPriority)
                {
                    return;
                }
                if (splitter.output0 == splitter.beltA && splitter.outPriority)
                {
                    return; 
                }
                // Passing splitter.outFilter keeps the current filter item through the priority
                // change.
                traffic.splitterPool[splitterId].SetPriority(slot, true, splitter.outFilter);

                // An output slot's tooltip goes on the filter circle and an input slot's on the
                // circle.
                if (isOutput1A)
                {
                    if (splitter.outFilter > 0)
                    {
                        beltAFilterCircle.tips.tipText = filterString;
                    }
                    else
                    {
                        beltAFilterCircle.tips.tipText = priorityString;
                    }
                }
                else
                {
                    beltACircle.tips.tipText = priorityString;
                }

                beltACircle.UpdateTip();
                return;
            }
        }
        else if (slot == 1)
        {
            if (objId1B > 0)
            {
                if (splitter.input0 == splitter.beltB && splitter.inPriority)
                {
                    return;
                }
                if (splitter.output0 == splitter.beltB && splitter.outPriority)
                {
                    return;
                }

                traffic.splitterPool[splitterId].SetPriority(slot, true, splitter.outFilter);
                if (isOutput1B)
                {
                    if (splitter.outFilter > 0)
                    {
                        beltBFilterCircle.tips.tipText = filterString;
                    }
                    else
                    {
                        beltBFilterCircle.tips.tipText = priorityString;
                    }
                }
                else
                {
                    beltBCircle.tips.tipText = priorityString;
                }

                beltBCircle.UpdateTip();
                return;
            }
        }
        else if (slot == 2)
        {
            if (objId1C > 0)
            {
                if (splitter.input0 == splitter.beltC && splitter.inPriority)
                {
                    return;
                }
                if (splitter.output0 == splitter.beltC && splitter.outPriority)
                {
                    return;
                }

                traffic.splitterPool[splitterId].SetPriority(slot, true, splitter.outFilter);
                if (isOutput1C)
                {
                    if (splitter.outFilter > 0)
                    {
                        beltCFilterCircle.tips.tipText = filterString;
                    }
                    else
                    {
                        beltCFilterCircle.tips.tipText = priorityString;
                    }
                }
                else
                {
                    beltCCircle.tips.tipText = priorityString;
                }

                beltCCircle.UpdateTip();
                return;
            }
        }
        else if (slot == 3)
        {
            if (objId1D > 0)
            {
                if (splitter.input0 == splitter.beltD && splitter.inPriority)
                {
                    return;
                }
                if (splitter.output0 == splitter.beltD && splitter.outPriority)
                {
                    return;
                }

                traffic.splitterPool[splitterId].SetPriority(slot, true, splitter.outFilter);
                if (isOutput1D)
                {
                    if (splitter.outFilter > 0)
                    {
                        beltDFilterCircle.tips.tipText = filterString;
                    }
                    else
                    {
                        beltDFilterCircle.tips.tipText = priorityString;
                    }
                }
                else
                {
                    beltDCircle.tips.tipText = priorityString;
                }

                beltDCircle.UpdateTip();
                return;
            }
        }
    }

    /// <summary>
    /// Left click on a filter circle toggles the item picker: it closes an open picker, or opens
    /// one at a fixed offset from the window's anchored position with OnItemPickerReturn as the
    /// callback. Unlike the other handlers, an invalid splitter makes it return without closing the
    /// window. The slot only picks which tooltip becomes filterString.
    /// </summary>
    public void OnCircleFilterClick(int slot)
    {
        if (splitterId == 0 || factory == null)
        {
            return;
        }
        if (traffic.splitterPool[splitterId].id != splitterId)
        {
            return;
        }

        if (UIItemPicker.isOpened)
        {
            UIItemPicker.Close();
        }
        else
        {
            UIItemPicker.Popup(windowTrans.anchoredPosition + new Vector2(-305, 225), OnItemPickerReturn);
        }

        if (slot == 0)
        {
            beltAFilterCircle.tips.tipText = filterString;
            beltAFilterCircle.UpdateTip();
        }
        else if (slot == 1)
        {
            beltBFilterCircle.tips.tipText = filterString;
            beltBFilterCircle.UpdateTip();
        }
        else if (slot == 2)
        {
            beltCFilterCircle.tips.tipText = filterString;
            beltCFilterCircle.UpdateTip();
        }
        else if (slot == 3)
        {
            beltDFilterCircle.tips.tipText = filterString;
            beltDFilterCircle.UpdateTip();
        }
    }

    /// <summary>
    /// Stores the picked item's ID as outFilter through a ref into the pool, so the change lands in
    /// the pooled entry. The splitter has one outFilter and no slot is passed here; _OnUpdate shows
    /// it on whichever slot is the priority output. A null item leaves the filter unchanged.
    /// </summary>
    private void OnItemPickerReturn(ItemProto item)
    {
        if (splitterId == 0 || factory == null)
        {
            return;
        }
        if (traffic.splitterPool[splitterId].id != splitterId)
        {
            return;
        }

        if (item == null)
        {
            return;
        }
        ref SplitterComponent splitter = ref traffic.splitterPool[splitterId];
        splitter.outFilter = item == null ? 0 : item.ID;
    }

    /// <summary>
    /// Right click on a belt circle clears priority on that slot with SetPriority(slot, false, 0),
    /// then resets the tooltip to inputString or outputString by direction. It acts only when the
    /// slot is connected and the splitter's input0 is this slot's belt; the check compares input0
    /// alone.
    /// </summary>
    public void OnCircleRightClick(int slot)
    {
        if (splitterId == 0 || factory == null)
        {
            _Close();
            return;
        }
        SplitterComponent splitter = traffic.splitterPool[splitterId];
        if (splitter.id != splitterId)
        {
            _Close();
            return;
        }

        int objId1A;
        int objId1B;
        int objId1C;
        int objId1D;
        bool isOutput1A;
        bool isOutput1B;
        bool isOutput1C;
        bool isOutput1D;
        int otherObjId1;
        factory.ReadObjectConn(splitter.entityId, 0, out isOutput1A, out objId1A, out otherObjId1);
        factory.ReadObjectConn(splitter.entityId, 1, out isOutput1B, out objId1B, out otherObjId1);
        factory.ReadObjectConn(splitter.entityId, 2, out isOutput1C, out objId1C, out otherObjId1);
        factory.ReadObjectConn(splitter.entityId, 3, out isOutput1D, out objId1D, out otherObjId1);

        if (slot == 0)
        {
            if (objId1A > 0)
            {
                if (splitter.input0 != splitter.beltA)
                {
                    return;
                }
                traffic.splitterPool[splitterId].SetPriority(slot, false, 0);

                if (isOutput1A)
                {
                    beltACircle.tips.tipText = outputString;
                }
                else
                {
                    beltACircle.tips.tipText = inputString;
                }

                beltACircle.UpdateTip();
                return;
            }
        }
        else if (slot == 1)
        {
            if (objId1B > 0)
            {
                if (splitter.input0 != splitter.beltB)
                {
                    return;
                }

                traffic.splitterPool[splitterId].SetPriority(slot, false, 0);

                if (isOutput1B)
                {
                    beltBCircle.tips.tipText = outputString;
                }
                else
                {
                    beltBCircle.tips.tipText = inputString;
                }

                beltBCircle.UpdateTip();
                return;
            }
        }
        else if (slot == 2)
        {
            if (objId1C > 0)
            {
                if (splitter.input0 != splitter.beltC)
                {
                    return;
                }

                traffic.splitterPool[splitterId].SetPriority(slot, false, 0);

                if (isOutput1C)
                {
                    beltCCircle.tips.tipText = outputString;
                }
                else
                {
                    beltCCircle.tips.tipText = inputString;
                }

                beltCCircle.UpdateTip();
                return;
            }
        }
    
        else if (slot == 3)
        {
            if (objId1D > 0)
            {
                if (splitter.input0 != splitter.beltD)
                {
                    return;
                }

                traffic.splitterPool[splitterId].SetPriority(slot, false, 0);

                if (isOutput1D)
                {
                    beltDCircle.tips.tipText = outputString;
                }
                else
                {
                    beltDCircle.tips.tipText = inputString;
                }

                beltDCircle.UpdateTip();
                return;
            }
        }
    }

    /// <summary>
    /// Right click on a filter circle undoes output settings in two steps, and only when this
    /// slot's belt is output0. With a filter set, only outFilter is zeroed and the tooltip becomes
    /// priorityString. Without one, SetPriority(slot, false, 0) drops priority and the circle's
    /// tooltip becomes outputString. So the first right-click removes the item and the second
    /// removes priority.
    /// </summary>
    public void OnCircleFilterRightClick(int slot)
    {
        if (splitterId == 0 || factory == null)
        {
            _Close();
            return;
        }
        SplitterComponent splitter = traffic.splitterPool[splitterId];
        if (splitter.id != splitterId)
        {
            _Close();
            return;
        }

        int objId1A;
        int objId1B;
        int objId1C;
        int objId1D;
        bool isOutput1A;
        bool isOutput1B;
        bool isOutput1C;
        bool isOutput1D;
        int otherObjId1;
        factory.ReadObjectConn(splitter.entityId, 0, out isOutput1A, out objId1A, out otherObjId1);
        factory.ReadObjectConn(splitter.entityId, 1, out isOutput1B, out objId1B, out otherObjId1);
        factory.ReadObjectConn(splitter.entityId, 2, out isOutput1C, out objId1C, out otherObjId1);
        factory.ReadObjectConn(splitter.entityId, 3, out isOutput1D, out objId1D, out otherObjId1);


        if (slot == 0)
        {
            if (objId1A > 0)
            {
                if (splitter.output0 != splitter.beltA)
                {
                    return;
                }
                if (splitter.outFilter == 0)
                {
                    traffic.splitterPool[splitterId].SetPriority(slot, false, 0);
                    beltACircle.tips.tipText = outputString;
                }
                else
                {
                    // Writing straight into the pool entry clears the filter without touching
                    // priority.
                    traffic.splitterPool[splitterId].outFilter = 0;
                    beltAFilterCircle.tips.tipText = priorityString;
                }

                beltAFilterCircle.UpdateTip();
                return;
            }
        }
        else if (slot == 1)
        {
            if (objId1B > 0)
            {
                if (splitter.output0 != splitter.beltB)
                {
                    return;
                }
                if (splitter.outFilter == 0)
                {
                    traffic.splitterPool[splitterId].SetPriority(slot, false, 0);
                    beltBCircle.tips.tipText = outputString;
                }
                else
                {
                    traffic.splitterPool[splitterId].outFilter = 0;
                    beltBFilterCircle.tips.tipText = priorityString;
                }

                beltBFilterCircle.UpdateTip();
                return;
            }
        }
        else if (slot == 2)
        {
            if (objId1C > 0)
            {
                if (splitter.output0 != splitter.beltC)
                {
                    return;
                }
                if (splitter.outFilter == 0)
                {
                    traffic.splitterPool[splitterId].SetPriority(slot, false, 0);
                    beltCCircle.tips.tipText = outputString;
                }
                else
                {
                    traffic.splitterPool[splitterId].outFilter = 0;
                    beltCFilterCircle.tips.tipText = priorityString;
                }

                beltCFilterCircle.UpdateTip();
                return;
            }
        }
        else if (slot == 3)
        {
            if (objId1D > 0)
            {
                if (splitter.output0 != splitter.beltD)
                {
                    return;
                }
                if (splitter.outFilter == 0)
                {
                    traffic.splitterPool[splitterId].SetPriority(slot, false, 0);
                    beltDCircle.tips.tipText = outputString;
                }
                else
                {
                    traffic.splitterPool[splitterId].outFilter = 0;
                    beltDFilterCircle.tips.tipText = priorityString;
                }

                beltDFilterCircle.UpdateTip();
                return;
            }
        }
    }

    /// <summary>
    /// Rebuilds title, model and window layout for the current splitterId, but only while active;
    /// it closes the window for id 0, a missing factory or a pool entry holding a different id.
    /// Types 0 and 2 use a 390 by 438 window with everything centred. Type 1 uses 420 by 588, with
    /// circles and image moved down 75 and the legends down 150.
    /// </summary>
    public void OnSplitterIdChange()
    {
        if (active)
        {
            if (splitterId == 0 || factory == null)
            {
                _Close();
                return;
            }
            SplitterComponent splitter = traffic.splitterPool[splitterId];
            if (splitter.id != splitterId)
            {
                _Close();
                return;
            }

            ItemProto itemProto = LDB.items.Select(factory.entityPool[splitter.entityId].protoId);
            titleText.text = itemProto.name;
            // The result drives both the model choice here and the circle layout and arrow angles
            // in _OnUpdate.
            splitterType = factory.entityPool[splitter.entityId].modelIndex - 38;
            // The previous model is hidden before the new one is picked, so switching splitter
            // types does not leave the old model showing.
            if (splitterGo != null)
            {
                splitterGo.SetActive(false);
            }
            if (splitterType == 0)
            {
                splitterGo = splitter_a_ui;
                windowTrans.sizeDelta = new Vector2(390, 438);
                legendsTrans.anchoredPosition = Vector2.zero;

                splitterCircleTrans.anchoredPosition = Vector2.zero;
                splitterImageTrans.anchoredPosition = Vector2.zero;
            }
            else if (splitterType == 1)
            {
                splitterGo = splitter_b_ui;
                windowTrans.sizeDelta = new Vector2(420, 588);
                legendsTrans.anchoredPosition = new Vector2(0, -150);
              
                splitterCircleTrans.anchoredPosition = new Vector2(0, -75);
                splitterImageTrans.anchoredPosition = new Vector2(0, -75);

            }
            else if (splitterType == 2)
            {
                splitterGo = splitter_c_ui;

                windowTrans.sizeDelta = new Vector2(390, 438);
                legendsTrans.anchoredPosition = Vector2.zero;
                splitterCircleTrans.anchoredPosition = Vector2.zero;
                splitterImageTrans.anchoredPosition = Vector2.zero;

            }
            splitterGo.SetActive(true);
        }
    }


    /// <summary>
    /// Radii in UI units for types 0 and 2: belt circles at 119, filter circles just outside at
    /// 136, arrows inside at 88. Type 1 uses only ARROW_RADIUS.
    /// </summary>
    public const float SMALL_RADIUS = 119f;
    public const float LARGE_RADIUS = 136f;
    public const float ARROW_RADIUS = 88f;
}
