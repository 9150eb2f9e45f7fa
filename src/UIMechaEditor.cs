/*
 * Runs the mecha appearance editor by driving input, camera, left-panel groups, color pickers,
 * voxel toolbox, material panels, transform gizmos and brushes through their create, init, open,
 * update, close, free and destroy calls. Shared state is the selection, the current brush mode and
 * the gizmo transform type. Each update handles input, then hover and selection, then the active
 * brush, then clicks on empty space, and then group visibility. Each late update lays out the left
 * panel, sizes its scroll content and fades the scrollbar. Edits go to mecha.diyAppearance, and
 * applying copies them to mecha.appearance after charging the difference in material items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class UIMechaEditor : ManualBehaviour
{
    // -------- Nested Types --------

    public enum EBrushMode
    {
        /// <summary>
        /// Each value is cast to int to index brushes and brushTips, so the enum order must match
        /// the array slots: None is slot 0, and the brush_* accessors read slots 1 to 3 directly.
        /// </summary>
        None,
        CreateBone,
        SelectVoxel,
        AlterVoxel,
    }

    /// <summary>
    /// Set by the Q, W, E and R keys in UpdateGizmoInput, and it picks which one of the three
    /// gizmos is opened while no brush is active.
    /// </summary>
    public enum ETransformType
    {
        None,
        Move,
        Rotate,
        Scale,
    }

    // -------- Fields --------

    public static bool isOpened;

    // SceneExtern
    [SerializeField] public GameObject editorScene;
    [SerializeField] public MechaEditorCamera cameraController;
    [SerializeField] public UIMechaEditorInput input;

    // UIs
    [Header("UIs")]
    [SerializeField] public RawImage screenImage;
    [SerializeField] public ScrollRect leftPanelScrollRect;
    [SerializeField] public RectTransform leftPanelContentRect;
    [SerializeField] public Image leftPanelScrollBar;
    [SerializeField] public Text titleText;
    [SerializeField] public UIMechaTitleGroup titleGroup;
    [SerializeField] public UIMechaPartGroup partGroup;
    [SerializeField] public UIMechaBoneGroup boneGroup;
    [SerializeField] public UIMechaMatsGroup matsGroup;
    [SerializeField] public UIMechaPropGroup propGroup;
    [SerializeField] public UIMechaSaveGroup saveGroup;
    [SerializeField] public UIMechaLoadGroup loadGroup;
    [SerializeField] public UIMechaEditorColorPicker leftColorPicker;
    [SerializeField] public UIMechaEditorColorPicker bottomColorPicker;
    [SerializeField] public UIMechaVoxelToolbox voxelToolBox;
    [SerializeField] public UIMechaMaterialPanel materialPanel;
    [SerializeField] public UIMechaMaterialLibrary materialLibrary;

    // Gizmos
    [Header("Gizmos")]
    [SerializeField] public MovingGizmo movingGizmo;
    [SerializeField] public RotatingGizmo rotatingGizmo;
    [SerializeField] public ScalingGizmo scalingGizmo;
    /// <summary>
    /// This is cleared on close but kept while a brush is active; the gizmos are closed then and
    /// reopen when the brush mode returns to None.
    /// </summary>
    public ETransformType transGizmoType;
    /// <summary>
    /// Rebuilt every frame from the armor object of the selected bone, and null when that bone has
    /// no armor object.
    /// </summary>
    public Transform transGizmoTarget;

    // Brushes
    [Header("Brushes")]
    public EBrushMode _brushMode;
    /// <summary>
    /// Indexed by (int)EBrushMode, and every loop skips null entries. UpdateBrushes reads
    /// brush_AlterVoxel.active without a null check, so slot 3 must hold a UIMechaBrush_AlterVoxel.
    /// </summary>
    public UIMechaBrush[] brushes;
    /// <summary>
    /// Indexed the same way as brushes; the slot of the current mode is shown and every other
    /// non-null tip is hidden.
    /// </summary>
    public GameObject[] brushTips;
    

    // Mechas
    public string mechaFilename;
    public Player player;
    public Mecha mecha;
    public MechaAppearance mechaAppearance;
    public MechaArmor mechaArmor;
    /// <summary>
    /// Computed from the applied appearance and the player's armor model, so it describes what the
    /// mecha currently wears; its durability and consumption are pushed into the mecha.
    /// </summary>
    public MechaArmorPropertyDesc mechaProperty;
    /// <summary>
    /// Computed from the edited diyAppearance and the editor's own armor model; its costItems are
    /// compared with mechaProperty's when applying.
    /// </summary>
    public MechaArmorPropertyDesc diyProperty;
    /// <summary>
    /// Built in _OnInit and released in _OnFree, so it and mechaArmorModel are usable only between
    /// those calls.
    /// </summary>
    [NonSerialized] public MechaDIY mechaDIY;
    
    // Masters
    public MechaEditorSelection selection;

    // Global Variables
    public BoneArmor boneClipboard;

    /// <summary>
    /// Scroll position from the previous late update, used to detect that the left panel moved.
    /// </summary>
    private float _last_left_scroll_vpos;
    /// <summary>
    /// Set to 4 on scroll and lowered by 3 per second, while the bar alpha is capped at 0.4. The
    /// bar therefore stays at full strength for about 1.2 s and then fades out in about 0.13 s.
    /// </summary>
    private float _left_bar_alpha;
    /// <summary>
    /// High-water mark of the left content height, which stops the content from shrinking while it
    /// is taller than the viewport. It is reset to 0 on open, close, new, load and revert.
    /// </summary>
    private float _left_content_height_max;
    /// <summary>
    /// These two fields track the last left release over a bone, for double-click detection in
    /// UpdateAfterBrushes.
    /// </summary>
    private int lastClickHoverBone;
    private double lastClickTime;

    // -------- Main Properties --------

    public Vector2 screenSize => screenImage.rectTransform.rect.size;

    public EBrushMode brushMode
    {
        get => _brushMode;
        set 
        {
            // Assigning the current mode does nothing. A change closes every non-null brush first,
            // so only the new mode's brush is then opened.
            if (_brushMode != value)
            {
                for (int i = 0; i < brushes.Length; ++i)
                {
                    if (brushes[i] != null)
                    {
                        brushes[i]._Close();
                    }
                }

                _brushMode = value;

                // Mode None opens slot 0 if that slot holds a brush.
                if (brushes[(int)_brushMode] != null)
                {
                    brushes[(int)_brushMode]._Open();
                }
            }
        }
    }

    /// <summary>
    /// Unlike the brushMode setter, this runs even when the mode is unchanged. _OnClose uses it so
    /// that every brush gets closed even if the mode is already None.
    /// </summary>
    public void SetBrushMode(EBrushMode _next_mode)
    {
        for (int i = 0; i < brushes.Length; ++i)
        {
            if (brushes[i] != null)
            {
                brushes[i]._Close();
            }
        }

        _brushMode = _next_mode;

        if (brushes[(int)_brushMode] != null)
        {
            brushes[(int)_brushMode]._Open();
        }
    }

    /// <summary>
    /// The slots are fixed by EBrushMode, and the as cast yields null if a slot holds a brush of
    /// another type.
    /// </summary>
    public UIMechaBrush_CreateBone brush_CreateBone => brushes[1] as UIMechaBrush_CreateBone;

    public UIMechaBrush_SelectVoxel brush_SelectVoxel => brushes[2] as UIMechaBrush_SelectVoxel;

    public UIMechaBrush_AlterVoxel brush_AlterVoxel => brushes[3] as UIMechaBrush_AlterVoxel;

    /// <summary>
    /// Throws if read while mechaDIY is null, which is before _OnInit or after _OnFree.
    /// </summary>
    public MechaArmorModel mechaArmorModel => mechaDIY.mechaArmorModel;

    // -------- Main Methods --------

    protected override void _OnCreate()
    {
        // Input and the selection come first. The gizmos are both created and initialized here,
        // unlike the other components, which are initialized in _OnInit.
        input._Create();
        selection = new MechaEditorSelection();

        cameraController._Create();
        titleGroup._Create();
        partGroup._Create();
        boneGroup._Create();
        matsGroup._Create();
        propGroup._Create();
        saveGroup._Create();
        loadGroup._Create();
        leftColorPicker._Create();
        bottomColorPicker._Create();
        voxelToolBox._Create();
        materialPanel._Create();
        materialLibrary._Create();

        movingGizmo._Create();
        rotatingGizmo._Create();
        scalingGizmo._Create();
        movingGizmo._Init(data);
        rotatingGizmo._Init(data);
        scalingGizmo._Init(data);

        for (int i = 0; i < brushes.Length; ++i)
        {
            if (brushes[i] != null)
            {
                brushes[i]._Create();
            }
        }

        // Both descriptors are allocated once and refilled in place by every CalculateProperty
        // call.
        mechaProperty = new MechaArmorPropertyDesc();
        diyProperty = new MechaArmorPropertyDesc();
    }

    /// <summary>
    /// Brushes and gizmos are torn down before the panel groups, and input is destroyed last.
    /// </summary>
    protected override void _OnDestroy()
    {
        for (int i = 0; i < brushes.Length; ++i)
        {
            if (brushes[i] != null)
            {
                brushes[i]._Destroy();
            }
        }

        movingGizmo._Destroy();
        rotatingGizmo._Destroy();
        scalingGizmo._Destroy();

        cameraController._Destroy();
        titleGroup._Destroy();
        partGroup._Destroy();
        boneGroup._Destroy();
        matsGroup._Destroy();
        propGroup._Destroy();
        saveGroup._Destroy();
        loadGroup._Destroy();
        leftColorPicker._Destroy();
        bottomColorPicker._Destroy();
        voxelToolBox._Destroy();
        materialPanel._Destroy();
        materialLibrary._Destroy();

        selection = null;

        input._Destroy();

        mechaProperty = null;
        diyProperty = null;
    }

    protected override bool _OnInit()
    {
        // Binds the editor to the main player. The DIY scene object is built under editorScene
        // before any component's _Init, and CalcDIYProperty at the end reads its armor model.
        player = GameMain.mainPlayer;
        mecha = player.mecha;
        mechaDIY = MechaDIY.CreateDIY(player, this, editorScene.transform);
        mechaAppearance = mecha.diyAppearance;
        mechaArmor = mechaAppearance.customArmor;

        input._Init(data);
        cameraController._Init(data);
        titleGroup._Init(data);
        partGroup._Init(data);
        boneGroup._Init(data);
        matsGroup._Init(data);
        propGroup._Init(data);
        saveGroup._Init(data);
        loadGroup._Init(data);
        // The color pickers get null rather than the editor data.
        leftColorPicker._Init(null);
        bottomColorPicker._Init(null);
        voxelToolBox._Init(data);
        materialPanel._Init(data);
        materialLibrary._Init(data);

        selection.Init();

        for (int i = 0; i < brushes.Length; ++i)
        {
            if (brushes[i] != null)
            {
                brushes[i]._Init(data);
            }
        }

        // Both descriptors are filled before the first open, so the groups have values to show.
        CalcMechaProperty();
        CalcDIYProperty();

        return true;
    }

    protected override void _OnFree()
    {
        for (int i = 0; i < brushes.Length; ++i)
        {
            if (brushes[i] != null)
            {
                brushes[i]._Free();
            }
        }

        cameraController._Free();
        titleGroup._Free();
        partGroup._Free();
        boneGroup._Free();
        matsGroup._Free();
        propGroup._Free();
        saveGroup._Free();
        loadGroup._Free();
        input._Free();
        leftColorPicker._Free();
        bottomColorPicker._Free();
        voxelToolBox._Free();
        materialPanel._Free();
        materialLibrary._Free();

        selection.Free();

        // After this, mechaArmorModel and the other DIY accessors cannot be used until the next
        // _OnInit builds a new DIY.
        MechaDIY.DestroyDIY(ref mechaDIY);
        mechaFilename = "";
        player = null;
        mecha = null;
        mechaArmor = null;
        mechaAppearance = null;
    }

    protected override void _OnRegEvent()
    {
        // Each gizmo operation routes to a handler that writes the selected bone model's transform
        // back into armor data. _OnUnregEvent must remove exactly these handlers.
        movingGizmo.OnTargetMove += this.OnMovingGizmoOperate;
        rotatingGizmo.OnTargetRotate += this.OnRotatingGizmoOperate;
        scalingGizmo.OnTargetScale += this.OnScalingGizmoOperate;
    }

    protected override void _OnUnregEvent()
    {
        movingGizmo.OnTargetMove -= this.OnMovingGizmoOperate;
        rotatingGizmo.OnTargetRotate -= this.OnRotatingGizmoOperate;
        scalingGizmo.OnTargetScale -= this.OnScalingGizmoOperate;
    }

    protected override void _OnOpen()
    {
        // Both descriptors are recomputed on each open so the panels reflect the current applied
        // and edited appearances.
        CalcMechaProperty();
        CalcDIYProperty();

        editorScene.gameObject.SetActive(true);
        screenImage.gameObject.SetActive(true);
        screenImage.color = Color.white;
        mechaDIY.animator._Open();
        mechaDIY.mechaArmorModel._Open();
        cameraController._Open();
        titleGroup._Open();
        partGroup._Open();
        boneGroup._Open();
        matsGroup._Open();
        propGroup._Open();
        saveGroup._Open();
        loadGroup._Open();
        // (0, 1) is left and top, so the panel opens scrolled to the top.
        leftPanelScrollRect.normalizedPosition = new Vector2(0f, 1f);
        // Recording the position here means the first late update sees no scroll change and does
        // not flash the scrollbar.
        _last_left_scroll_vpos = leftPanelScrollRect.verticalNormalizedPosition;
        _left_content_height_max = 0f;
        selection.ClearSelection();
        input._Open();
        // A static flag, so it reflects whether any instance of the editor is open.
        isOpened = true;
        VFAudio.Create("common-popup-4", null, Vector3.zero, true);
    }

    protected override void _OnClose()
    {
        CalcDIYProperty();
        isOpened = false;
        input._Close();
        selection.ClearSelection();
        // Closes all brushes even when the mode is already None, which the brushMode setter would
        // skip.
        SetBrushMode(EBrushMode.None);
        // Resetting this means the next open starts with no gizmo shown.
        transGizmoType = ETransformType.None;
        cameraController._Close();
        titleGroup._Close();
        partGroup._Close();
        boneGroup._Close();
        matsGroup._Close();
        propGroup._Close();
        saveGroup._Close();
        loadGroup._Close();
        mechaDIY.animator._Close();
        mechaDIY.mechaArmorModel._Close();
        UIMechaEditorColorPicker.CloseCurrent();
        screenImage.gameObject.SetActive(false);
        editorScene.gameObject.SetActive(false);
        _left_content_height_max = 0f; 
        VFAudio.Create("common-popup-4", null, Vector3.zero, true);
    }

    protected override void _OnUpdate()
    {
        // Order matters. Leftover brushes are closed first, then input runs, which can switch to
        // AlterVoxel on Enter. Hover and selection follow, then the active brush, then blank-click
        // and double-click handling, which can also change the brush mode.
        UpdateClosingBrushes();
        UpdateInput();
        UpdateBeforeBrushes();
        UpdateBrushes();
        UpdateAfterBrushes();

        // The material, property, save and load groups are shown only when no part or bone is
        // selected and no brush is active. They are opened or closed every frame on this test, and
        // the test is repeated in _OnLateUpdate.
        bool mainPart_visibility = (selection.boneId == 0) && (selection.partId == 0) && (brushMode == EBrushMode.None);

        titleGroup._Update();
        partGroup._Update();
        boneGroup._Update();

        if (mainPart_visibility)
        {
            matsGroup._Open();
            matsGroup._Update();
            propGroup._Open();
            propGroup._Update();
            saveGroup._Open();
            saveGroup._Update();
            loadGroup._Open();
            loadGroup._Update();
        }
        else
        {
            matsGroup._Close();
            propGroup._Close();
            saveGroup._Close();
            loadGroup._Close();
        }

        materialLibrary._Update();
        materialPanel._Update();
        voxelToolBox._Update();

        // DIY scene updates run after all UI updates, so they see this frame's selection and brush
        // changes.
        mechaDIY.UpdateBakingPartColliders();
        mechaDIY.animator._Update();
        mechaDIY.mechaArmorModel._Update();
    }

    protected override void _OnLateUpdate()
    {
        // The animator and armor model finish their late updates before UpdateSelectStates runs.
        mechaDIY.animator._LateUpdate();
        mechaDIY.mechaArmorModel._LateUpdate();
        mechaDIY.UpdateSelectStates();

        bool mainPart_visibility = (selection.boneId == 0) && (selection.partId == 0) && (brushMode == EBrushMode.None);

        partGroup._LateUpdate();
        boneGroup._LateUpdate();

        if (mainPart_visibility)
        {
            matsGroup._Open();
            matsGroup._LateUpdate();
            propGroup._Open();
            propGroup._LateUpdate();
            saveGroup._Open();
            saveGroup._LateUpdate();
            loadGroup._Open();
            loadGroup._LateUpdate();
        }
        else
        {
            matsGroup._Close();
            propGroup._Close();
            saveGroup._Close();
            loadGroup._Close();
        }

        voxelToolBox._LateUpdate();
        materialPanel._LateUpdate();
        materialLibrary._LateUpdate();
        cameraController._LateUpdate();

        // update groups before change content rect height
        titleGroup.posY = 0f;
        // Stacks the groups downward from 0 with a 10-unit gap. For example, a title height of 40
        // puts the part group at -50, and a part height of 100 puts the bone group at -160.
        partGroup.posY = (titleGroup.posY - titleGroup.height - 10f);
        boneGroup.posY = (partGroup.posY - partGroup.height - 10f);
        matsGroup.posY = (boneGroup.posY - boneGroup.height - 10f);
        propGroup.posY = (matsGroup.posY - matsGroup.height - 10f);
        saveGroup.posY = (propGroup.posY - propGroup.height - 10f);
        loadGroup.posY = (saveGroup.posY - saveGroup.height - 10f);

        // update height and scroll
        float newHeight = 0f;
        if (mainPart_visibility)
        {
            // Content height runs to the bottom of the last visible group plus 20. For example, a
            // loadGroup at posY -600 with height 80 gives 700; when the main groups are hidden,
            // the bone group is the last one.
            newHeight = -loadGroup.posY + loadGroup.height + 20f;
        }
        else
        {
            newHeight = -boneGroup.posY + boneGroup.height + 20f;
        }

        // If the content fits in the viewport, the high-water mark drops to that height, so the
        // panel can shrink back.
        if (newHeight < leftPanelScrollRect.viewport.rect.height)
        {
            _left_content_height_max = newHeight;
        }

        // Otherwise the content only grows. A height at or below the mark keeps the mark, so the
        // scroll range does not jump while groups change size.
        if (newHeight <= _left_content_height_max)
        {
            newHeight = _left_content_height_max;
        }
        else
        {
            // Growth of more than 0.5 adds 150 of slack, which is recorded as the new mark. For
            // example, with mark 700 and viewport 500, a new height of 720 becomes 870, and later
            // heights up to 870 reuse it.
            if (newHeight > _left_content_height_max + 0.5f)
            {
                newHeight += 150f;
            }
            _left_content_height_max = newHeight;
        }
        leftPanelContentRect.sizeDelta = new Vector2(leftPanelContentRect.sizeDelta.x, newHeight);

        float n_vpos_diff = leftPanelScrollRect.verticalNormalizedPosition - _last_left_scroll_vpos;
        _left_bar_alpha = Mathf.MoveTowards(_left_bar_alpha, 0f, Time.deltaTime * 3f);
        // Any scroll movement above 0.0001 in normalized position restarts the scrollbar fade.
        if (Mathf.Abs(n_vpos_diff) > 0.0001f)
        {
            _left_bar_alpha = 4f;
        }
        leftPanelScrollBar.color = new Color(1f, 1f, 1f, Mathf.Min(0.4f, _left_bar_alpha));
        _last_left_scroll_vpos = leftPanelScrollRect.verticalNormalizedPosition;

        movingGizmo._LateUpdate();
        rotatingGizmo._LateUpdate();
        scalingGizmo._LateUpdate();

        // Runs the closing pass again, so no brush other than the current mode is left open at
        // frame end. Brush _Close is therefore called repeatedly on brushes that are already
        // closed.
        UpdateClosingBrushes();
        // An escape still unclaimed at this point, for example one not used to close a message
        // box, leaves the editor. Input states are cleared only after that check.
        QuitInputLogic();
        input.ClearStatesAfterFrame();
    }

    // -------- Public Methods --------

    public void NewMechaAppearance()
    {
        // Selection is cleared and the save group is closed before the appearance changes, and the
        // save group is reopened after the models are rebuilt.
        selection.ClearSelection();
        saveGroup._Close();
        mechaAppearance.ResetAppearance();
        mechaFilename = "";
        mechaArmorModel.RefreshAllPartObjects();
        mechaArmorModel.RefreshAllBoneObjects();
        mecha.diyAppearance.NotifyAllEvents();
        _left_content_height_max = 0f;
        SetLeftScrollTop();
        saveGroup._Open();
    }

    public bool LoadMechaAppearance(string path)
    {
        selection.ClearSelection();
        saveGroup._Close();
        // Both branches rebuild the part and bone objects, notify listeners and reset the panel,
        // so the scene matches whatever diyAppearance holds after the attempt. Only success
        // records the path as mechaFilename.
        if (mechaAppearance.LoadFromFile(path))
        {
            mechaFilename = path;
            mechaArmorModel.RefreshAllPartObjects();
            mechaArmorModel.RefreshAllBoneObjects();
            mecha.diyAppearance.NotifyAllEvents();
            _left_content_height_max = 0f;
            SetLeftScrollTop();
            saveGroup._Open();
            Debug.Log("Loaded Mecha Appearance From " + path);
            return true;
        }
        else
        {
            mechaArmorModel.RefreshAllPartObjects();
            mechaArmorModel.RefreshAllBoneObjects();
            mecha.diyAppearance.NotifyAllEvents();
            _left_content_height_max = 0f;
            SetLeftScrollTop();
            saveGroup._Open();
            Debug.LogError("Load Mecha Appearance Failed!\r\n" + path);
        }
        return false;
    }

    public bool SaveMechaAppearance(string path)
    {
        // mechaFilename changes only on a successful save.
        if (mechaAppearance.SaveToFile(path))
        {
            mechaFilename = path;
            Debug.Log("Saved Mecha Appearance To " + path);
            return true;
        }
        else
        {
            Debug.LogError("Save Mecha Appearance Failed!\r\n" + path);
        }
        return false;
    }

    public void RevertMechaAppearance()
    {
        selection.ClearSelection();
        saveGroup._Close();
        // Overwrites the edited appearance with the applied one, which discards the edits and
        // clears the filename.
        mecha.appearance.CopyTo(mecha.diyAppearance);
        mechaFilename = "";
        mechaArmorModel.RefreshAllPartObjects();
        mechaArmorModel.RefreshAllBoneObjects();
        mecha.diyAppearance.NotifyAllEvents();
        _left_content_height_max = 0f;
        SetLeftScrollTop();
        saveGroup._Open();
    }

    public void ApplyMechaAppearance()
    {
        // A first pass checks every material before anything is changed, so a shortfall leaves
        // storage untouched. For example, with storage 5, applied cost 3 and edited cost 10, the
        // check gives 5 + (3 - 10) = -2 < 0, and the method returns without applying.
        bool itemsEnough = true;
        var matItemIds = ItemProto.mechaMaterials;
        for (int i = 0; i < matItemIds.Length; ++i)
        {
            int itemId = matItemIds[i];
            int itemCountInStorage = mecha.diyItems.GetCount(itemId);
            int itemCostDIY = diyProperty.costItems.GetCount(itemId);
            int itemCostApply = mechaProperty.costItems.GetCount(itemId);
            if (itemCountInStorage + (itemCostApply - itemCostDIY) < 0)
            {
                itemsEnough = false;
                break;
            }
        }

        if (!itemsEnough)
        {
            // not enough
            return;
        }

        // Refunds the cost of the old appearance and charges the new one as one net change per
        // item. For example, an applied cost of 3 and an edited cost of 10 alter storage by -7.
        for (int i = 0; i < matItemIds.Length; ++i)
        {
            int itemId = matItemIds[i];
            int itemCostDIY = diyProperty.costItems.GetCount(itemId);
            int itemCostApply = mechaProperty.costItems.GetCount(itemId);
            mecha.diyItems.Alter(itemId, itemCostApply - itemCostDIY);
        }

        // The edited appearance becomes the applied one, and the player's armor model is rebuilt
        // from it, not the editor's model.
        mecha.diyAppearance.CopyTo(mecha.appearance);
        player.mechaArmorModel.RefreshAllPartObjects();
        player.mechaArmorModel.RefreshAllBoneObjects();
        mecha.appearance.NotifyAllEvents();

        CalcMechaProperty();
    }

    public void CalcMechaProperty()
    {
        // Group refreshes run only for active groups, so hidden panels are not updated here.
        mecha.appearance.CalculateProperty(player.mechaArmorModel.boneModels, mechaProperty);
        if (matsGroup.active)
        {
            matsGroup.UpdateStorageItems(false);
        }
        if (propGroup.active)
        {
            propGroup.UpdateProperty();
        }

        // apply property
        double hpRateFormer = (double)mecha.hp / (double)mecha.hpMaxApplied;
        mecha.hpMax = (int)(mechaProperty.durability + 0.5);
        mecha.hp = (int)(mecha.hpMaxApplied * hpRateFormer + 0.5);
        if (mecha.hp > mecha.hpMaxApplied)
        {
            mecha.hp = mecha.hpMaxApplied;
        }
        mecha.energyConsumptionCoef = mechaProperty.consumption;
    }

    public void CalcDIYProperty()
    {
        // Uses the editor's DIY armor model, not the player's, so the result describes the
        // unapplied edit.
        mecha.diyAppearance.CalculateProperty(mechaDIY.mechaArmorModel.boneModels, diyProperty);
        if (matsGroup.active)
        {
            matsGroup.UpdateStorageItems(false);
        }
        if (propGroup.active)
        {
            propGroup.UpdateProperty();
        }
    }

    public void SetLeftScrollTop()
    {
        leftPanelScrollRect.verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// A desiredHeight of 0 means the group's own rect height is used. bottomExpand adds extra
    /// space below the group that must also become visible.
    /// </summary>
    public void EnsureGroupBottomInViewport(RectTransform groupRect, int desiredHeight, int bottomExpand)
    {
        float itemHeight = desiredHeight;
        if (itemHeight == 0f)
        {
            itemHeight = groupRect.rect.height;
        }
        // The group's bottom edge, measured downward from the top of the content.
        float desiredHeightFromTop = -groupRect.anchoredPosition.y + itemHeight + bottomExpand;
        float contentHeight = leftPanelContentRect.rect.height;
        float viewportHeight = leftPanelScrollRect.viewport.rect.height;
        float endOfScrollHeight = contentHeight;
        float wantedPosition = 1f;
        if (endOfScrollHeight > viewportHeight)
        {
            // Maps the bottom edge to a normalized scroll position, where the viewport height
            // gives 1 (top) and the content height gives 0. For example, with content 1000,
            // viewport 400 and a bottom edge at 700, the result is 0.5, which shows 300 to 700.
            wantedPosition = Mathf.InverseLerp(endOfScrollHeight, viewportHeight, desiredHeightFromTop);
        }
        wantedPosition = Mathf.Clamp01(wantedPosition);
        // Only scrolls downward, and a group that is already visible keeps the current position.
        if (leftPanelScrollRect.verticalNormalizedPosition > wantedPosition)
        {
            leftPanelScrollRect.verticalNormalizedPosition = wantedPosition;
        }
    }

    public void UpdateClosingBrushes()
    {
        // Closes every non-null brush except the one at the current mode's index.
        for (int i = 0; i < brushes.Length; ++i)
        {
            if (brushes[i] != null)
            {
                if (i == (int)_brushMode)
                {
                    continue;
                }
                brushes[i]._Close();
            }
        }
    }

    public void UpdateGizmoInput()
    {
        transGizmoTarget = null;
        // Bone id 0, which means no selection, still indexes slot 0 of boneModels.
        var selectedBoneModel = mechaArmorModel.boneModels[selection.boneId];
        if (selectedBoneModel != null && selectedBoneModel.hasArmorObject)
        {
            transGizmoTarget = selectedBoneModel.armorObject.transform;
        }

        if (transGizmoTarget == null)
        {
            movingGizmo.Targets.Clear();
            rotatingGizmo.Targets.Clear();
            scalingGizmo.Targets.Clear();
        }
        else
        {
            // Each gizmo keeps exactly one target in slot 0; a null placeholder is added before it
            // is overwritten.
            if (movingGizmo.Targets.Count == 0)
            {
                movingGizmo.Targets.Add(null);
            }
            if (rotatingGizmo.Targets.Count == 0)
            {
                rotatingGizmo.Targets.Add(null);
            }
            if (scalingGizmo.Targets.Count == 0)
            {
                scalingGizmo.Targets.Add(null);
            }
            movingGizmo.Targets[0] = transGizmoTarget;
            rotatingGizmo.Targets[0] = transGizmoTarget;
            scalingGizmo.Targets[0] = transGizmoTarget;
        }

        if (brushMode == EBrushMode.None)
        {
            // These keys are read before input._Update in UpdateInput, so input.inputing still
            // holds the previous frame's value. Q clears the transform type even without a target,
            // while W, E and R need one.
            if (Input.GetKeyDown(KeyCode.Q) && !input.inputing)
            {
                transGizmoType = ETransformType.None;
            }

            if (transGizmoTarget != null)
            {
                if (Input.GetKeyDown(KeyCode.W) && !input.inputing)
                {
                    transGizmoType = ETransformType.Move;
                }
                if (Input.GetKeyDown(KeyCode.E) && !input.inputing)
                {
                    transGizmoType = ETransformType.Rotate;
                }
                if (Input.GetKeyDown(KeyCode.R) && !input.inputing)
                {
                    transGizmoType = ETransformType.Scale;
                }
            }
        }

        // Only the gizmo matching transGizmoType opens, and only with a target. While a brush is
        // active, all three gizmos close but the chosen type is kept.
        if (brushMode == EBrushMode.None)
        {
            if (transGizmoType == ETransformType.Move && transGizmoTarget != null)
            {
                movingGizmo._Open();
            }
            else
            {
                movingGizmo._Close();
            }
            if (transGizmoType == ETransformType.Rotate && transGizmoTarget != null)
            {
                rotatingGizmo._Open();
            }
            else
            {
                rotatingGizmo._Close();
            }
            if (transGizmoType == ETransformType.Scale && transGizmoTarget != null)
            {
                scalingGizmo._Open();
            }
            else
            {
                scalingGizmo._Close();
            }
            movingGizmo._Update();
            rotatingGizmo._Update();
            scalingGizmo._Update();
        }
        else
        {
            movingGizmo._Close();
            rotatingGizmo._Close();
            scalingGizmo._Close();
        }
    }

    public void UpdateInput()
    {
        UpdateGizmoInput();

        input.ClearStatesBeforeFrame();
        input._Update();

        // Escape is offered to the message boxes first. If one closes, the escape is used up, so
        // QuitInputLogic at frame end does not leave the editor.
        if (input.escape)
        {
            if (UIMessageBox.CloseTopMessage())
            {
                input.UseEscape();
            }
        }

        // short keys
        if (selection.boneId > 0 && Input.GetKeyDown(KeyCode.Return) && !input.inputing)
        {
            transGizmoType = ETransformType.None;
            boneGroup.inspector.functionIndex = 1;
            brushMode = EBrushMode.AlterVoxel;
        }
    }

    public void UpdateBeforeBrushes()
    {
        // Hover is tracked only with no brush active, with the pointer off the GUI and gizmos and
        // with no drag in progress. Otherwise hover is zeroed, which also blocks the double-click
        // path in UpdateAfterBrushes.
        if (brushMode == EBrushMode.None && !input.onGui && !input.onGizmo &&
            !input.leftDragging && !input.rightDragging)
        {
            selection.hoverPartId = input.hoverPartId;
            selection.hoverBoneId = input.hoverBoneId;
            if (input.confirm)
            {
                input.UseConfirm();
                // A confirm copies the hovered part and bone into the selection and consumes the
                // confirm.
                selection.partId = selection.hoverPartId;
                selection.boneId = selection.hoverBoneId;
                return;
            }
        }
        else
        {
            selection.hoverPartId = 0;
            selection.hoverBoneId = 0;
        }
    }

    public void UpdateAfterBrushes()
    {
        // A click on empty space clears the selection (except while editing voxels), closes any
        // open color picker and resets the material transfer. Each action that applies consumes
        // the click.
        if (input.blankClick)
        {
            if (brushMode != EBrushMode.AlterVoxel)
            {
                selection.ClearSelection();
                input.UseBlankClick();
            }
            if (UIMechaEditorColorPicker.current != null)
            {
                UIMechaEditorColorPicker.CloseCurrent();
                input.UseBlankClick();
            }
            if (matsGroup.active)
            {
                matsGroup.ResetTransfer();
                input.UseBlankClick();   
            }
        }

        // Click to change Brush Mode
        if (brushMode == EBrushMode.None &&
            selection.hoverBoneId > 0 && !input.onGui && !input.onGizmo &&
            !input.leftDragging && !input.rightDragging)
        {
            if (input.leftUp)
            {
                // A second release on a bone that is already selected within 0.3 s enters
                // AlterVoxel. For example, clicking bone 5 at t=10.0 selects it and records (5,
                // 10.0), and releasing over it again at t=10.2 qualifies.
                if (lastClickHoverBone == selection.hoverBoneId
                    && lastClickHoverBone == selection.boneId
                    && selection.boneId > 0
                    && GlobalObject.timeSinceStart - lastClickTime < 0.3)
                {
                    transGizmoType = ETransformType.None;
                    boneGroup.inspector.functionIndex = 1;
                    brushMode = EBrushMode.AlterVoxel;
                    lastClickHoverBone = selection.hoverBoneId;
                    lastClickTime = 0;
                    return;
                }
                lastClickHoverBone = selection.hoverBoneId;
                lastClickTime = GlobalObject.timeSinceStart;
            }
        }
        else
        {
            // Leaving the qualifying conditions resets the click tracking, so a pause over the GUI
            // breaks a double click.
            lastClickHoverBone = 0;
            lastClickTime = 0;
        }
    }

    public void UpdateBrushes()
    {
        // Shows the tip for the current mode and hides every other non-null tip.
        if (brushTips[(int)_brushMode] != null)
        {
            brushTips[(int)_brushMode].SetActive(true);
        }
        for (int i = 0; i < brushTips.Length; ++i)
        {
            if (i != (int)_brushMode && brushTips[i] != null)
            {
                brushTips[i].SetActive(false);
            }
        }

        // The current brush is opened and updated every frame.
        if (brushes[(int)_brushMode] != null)
        {
            brushes[(int)_brushMode]._Open();
            brushes[(int)_brushMode]._Update();
        }

        // The voxel toolbox is visible exactly while the AlterVoxel brush is active.
        if (brush_AlterVoxel.active)
        {
            voxelToolBox._Open();
        }
        else
        {
            voxelToolBox._Close();
        }
    }

    public void SetTitle(String text, bool translate = true)
    {
        if (translate)
        {
            titleText.text = Localization.Translate(text);
        }
        else
        {
            titleText.text = text;
        }
        // The check uses the untranslated text: an empty title gives a camera bias of 0, and any
        // other title gives 45.
        if (string.IsNullOrEmpty(text))
        {
            cameraController.viewCenterPixelBiasYWanted = 0f;
        }
        else
        {
            cameraController.viewCenterPixelBiasYWanted = 45f;
        }
    }

    public void OpenMaterialPanel()
    {
        materialPanel._Open();
    }

    public void ShutMaterialPanel()
    {
        materialPanel._Close();
    }

    public void OpenMaterialLibrary()
    {
        materialLibrary._Open();
    }

    public void ShutMaterialLibrary()
    {
        materialLibrary._Close();
    }

    public void QuitInputLogic()
    {
        // Called at the end of each late update, after every earlier consumer has had a chance to
        // use the escape.
        if (input.escape)
        {
            input.UseEscape();
            // quit editor
            DSPGame.ResumeGameFromMechaEditor();
            return;
        }
    }

    public void MarkUsedInHistory()
    {
        // Registers the feature key only when a game history exists and the game is not the menu
        // demo.
        if (GameMain.history != null)
        {
            if (!GameMain.instance.isMenuDemo)
            {
                const int FEATURE_KEY = 1000113;
                GameMain.history.RegFeatureKey(FEATURE_KEY);
            }
        }
    }

    // -------- Background Methods --------

    void OnMovingGizmoOperate(Vector3 p)
    {
        int boneId = selection.boneId;
        var boneArmor = mechaArmor.boneArmors[boneId];
        if (boneArmor == null)
        {
            boneId = 0;
        }
        // Runs only when armor data exists for the selected bone. It then calls
        // ApplyTransformToData on the matching bone model of the editor's armor model.
        if (boneArmor != null)
        {
            this.mechaArmorModel.boneModels[boneId].ApplyTransformToData(
                );
        }
    }

    void OnRotatingGizmoOperate(Quaternion q)
    {
        int boneId = selection.boneId;
        var boneArmor = mechaArmor.boneArmors[boneId];
        if (boneArmor == null)
        {
            boneId = 0;
        }
        // Same lookup and write-back as the move handler.
        if (boneArmor != null)
        {
            this.mechaArmorModel.boneModels[boneId].ApplyTransformToData(
                );
        }
    }

    void OnScalingGizmoOperate(Vector3 s)
    {
        int boneId = selection.boneId;
        var boneArmor = mechaArmor.boneArmors[boneId];
        if (boneArmor == null)
        {
            boneId = 0;
        }
        // Same lookup and write-back as the move handler.
        if (boneArmor != null)
        {
            this.mechaArmorModel.boneModels[boneId].ApplyTransformToData(
                );
        }
    }

    public void SetShaderSpecularEnable(bool enable)
    {
        // The value is inverted: enable writes 0 and disable writes 1 to a global shader float,
        // which affects every shader that reads it.
        Shader.SetGlobalFloat("_Global_ShutEditorSpecular", enable ? 0f : 1f);
    }

    // static
    public static Color ToUIColor(Color color)
    {
        Color.RGBToHSV(color, out var h, out var s, out var v);// 新的饱和度和亮度
        // Boosts saturation by a factor that grows with brightness, blending v with its smoothstep
        // (3 - 2v)v². For example, v = 1 gives a factor of 1.3, and v = 0.5 gives 0.5^0.6 × 1.3 ≈
        // 0.86.
        s *= Mathf.Pow(Mathf.Lerp(v, (3f - v - v) * v * v, 0.7f), 0.6f) * 1.3f;
        if (s > 1f) s = 1f;
        // After clamping to 1, saturation is curved and scaled, so it never exceeds 0.9.
        s = Mathf.Pow(s, 0.8f) * 0.9f;
        // A weighted luminance whose weights sum to 1. For example, a gray of 0.5 gives Y = 0.5,
        // and pure blue gives 0.25.
        float Y = color.r * 0.32f + color.g * 0.43f + color.b * 0.25f;
        // Scales brightness by 0.85·v/Y, and the 0.001 keeps black from dividing by zero. For
        // example, gray 0.5 gives v ≈ 0.425, while pure blue gives 3.4, since v is not clamped.
        float v2 = 0.85f * v / (Y + 0.001f);
        v *= v2;
        // Compresses brightness toward the top of the range, so black ends at 0.8 and gray 0.5 at
        // about 0.885.
        v = 0.2f * v + 0.8f;
        Color result = Color.HSVToRGB(h, s, v);
        // The output is always opaque, whatever the input alpha.
        result.a = 1f;
        return result;
    }

    // static
    public static Color ToUIColor5x(Color color, float em = 0f)
    {
        Color.RGBToHSV(color, out var h, out var s, out var v);// 新的饱和度和亮度
        // Hue and saturation are computed the same way as in ToUIColor.
        s *= Mathf.Pow(Mathf.Lerp(v, (3f - v - v) * v * v, 0.7f), 0.6f) * 1.3f;
        if (s > 1f) s = 1f;
        s = Mathf.Pow(s, 0.8f) * 0.9f;
        float Y = color.r * 0.32f + color.g * 0.43f + color.b * 0.25f;
        float v2 = 0.85f * v / (Y + 0.001f);
        v *= v2;
        // Brightness is remapped more gently than in ToUIColor, then scaled by 0.75 and capped at
        // 0.85. For example, black gives 0.68 × 0.75 = 0.51.
        v = 0.32f * v + 0.68f;
        v *= 0.75f;
        if (v > 0.85f) v = 0.85f;
        Color result = Color.HSVToRGB(h, s, v);
        // Alpha starts at 0.5 and rises by 0.25 per unit of em; for example, em = 1 gives 0.75 and
        // em = 2 gives 1.0.
        result.a = 0.5f;
        result.a += em * 0.25f;
        return result;
    }
}
