/*
 * Drives the Dyson sphere editor screen. On open it picks a star to view, then builds the star
 * preview and the camera limits around it. Each frame it routes mouse input, grid gizmos, brushes
 * and the control panel through one shared DESelection. Two selection events feed changes back:
 * OnViewStarChange rebinds the material, camera, brushes and blueprint to the new sphere, and
 * OnSelectionChange refreshes orbit, layer, painting-grid and component highlight gizmos. The
 * active tool is brushMode, whose integer value indexes the brushes array, and layer and
 * swarm-orbit visibility is kept as per-id bit masks on the viewed sphere.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIDysonEditor : ManualBehaviour
{
    [SerializeField]
    public UIDEControlPanel controlPanel;
    [SerializeField]
    public RawImage screenImage;

    [Header("3D objects")]
    [SerializeField]
    public GameObject sceneGroup;
    [SerializeField]
    public Camera screenCamera;
    [SerializeField]
    public DysonMapCamera cameraController;
    [SerializeField]
    public Color bgDefaultColor;
    [SerializeField]
    public Color bgPaintModeColor;
    [SerializeField]
    public Renderer starRenderer;
    [SerializeField]
    public StarMaterialBlender starMats;
    [SerializeField]
    public UIDysonOrbitGizmo orbitGizmoPrefab;
    [SerializeField]
    public UIDysonOrbitPreview orbitPreview;
    [SerializeField]
    public Transform compass;
    /// <summary>
    /// One slot per swarm orbit index. RefreshSwarmOrbitGizmos creates the gizmos lazily and only
    /// fills indices 0 to 20; _OnClose empties all of them.
    /// </summary>
    private UIDysonOrbitGizmo[] swarmOrbitGizmos;
    /// <summary>
    /// Components marked as highlighted on the previous RefreshDysonComponentGizmos call. They are
    /// kept so that call can unmark them even after the selection has changed.
    /// </summary>
    public List<DysonNode> selectedNodeGizmos;
    public List<DysonFrame> selectedFrameGizmos;
    public List<DysonShell> selectedShellGizmos;
    [SerializeField]
    public GameObject drawingGridGroup;
    [SerializeField]
    public GameObject paintingGridGroup;
    [SerializeField]
    public GameObject layerGizmoGroup;
    [SerializeField]
    public UIDysonDrawingGrid[] drawingGrids;
    [SerializeField]
    public UIDysonPaintingGrid[] paintingGrids;
    /// <summary>
    /// Ten clones of drawingGrids[0], one per layer id 1 to 10 at index id - 1. They are shown as
    /// radius rings when several layers are selected.
    /// </summary>
    private UIDysonDrawingGrid[] layerGridGizmos;

    [Header("Brushes")]
    public UIDysonBrush[] brushes;

    /// <summary>
    /// Backing field only. Assigning brushMode instead also closes every brush and opens the new
    /// one.
    /// </summary>
    public EBrushMode _brushMode;
    private int _nodeProtoId;
    private int _frameProtoId;
    private int _shellProtoId;

    /// <summary>
    /// The id is stored only when a brush sits at index 2 (EBrushMode.Node), and it is then pushed
    /// into that brush. If that slot is empty the assignment is dropped and the getter keeps the
    /// old value.
    /// </summary>
    public int nodeProtoId
    {
        get => _nodeProtoId;
        set
        {
            for (int i = 0; i < brushes.Length; i++)
            {
                if (brushes[i] != null && i == 2)
                {
                    var brush = brushes[i] as UIDysonBrush_Node;
                    _nodeProtoId = value;
                    brush.nodeProtoId = this.nodeProtoId;
                }
            }
        }
    }

    /// <summary>
    /// Indices 3 and 4 are the FrameGeo and FrameEuler slots, so both frame brushes receive the
    /// same id.
    /// </summary>
    public int frameProtoId
    {
        get => _frameProtoId;
        set
        {
            for (int i = 0; i < brushes.Length; i++)
            {
                if (brushes[i] != null && (i == 4 || i == 3))
                {
                    var brush = brushes[i] as UIDysonBrush_Frame;
                    _frameProtoId = value;
                    brush.frameProtoId = this.frameProtoId;
                }
            }
        }
    }

    /// <summary>
    /// Index 5 is the Shell slot. As with the other proto setters, nothing is stored when that
    /// brush is missing.
    /// </summary>
    public int shellProtoId
    {
        get => _shellProtoId;
        set
        {
            for (int i = 0; i < brushes.Length; i++)
            {
                if (brushes[i] != null && i == 5)
                {
                    var brush = brushes[i] as UIDysonBrush_Shell;
                    _shellProtoId = value;
                    brush.shellProtoId = this.shellProtoId;
                }
            }
        }
    }

    public EBrushMode brushMode
    {
        get
        {
            return this._brushMode;
        }

        set
        {
            // Reassigning the current mode does nothing, so an already open brush is not closed
            // and reopened.
            if (this._brushMode != value)
            {
                // Every brush is closed before the new one opens, so at most one brush is open
                // after a change.
                for (int i = 0; i < brushes.Length; i++)
                {
                    if (brushes[i] != null)
                    {
                        brushes[i]._Close();
                    }
                }

                this._brushMode = value;

                // Uses the Unity object truth test. A null slot, for example a mode with no brush,
                // leaves all brushes closed.
                if (brushes[(int)this._brushMode])
                {
                    brushes[(int)this._brushMode]._Open();
                }
            }
        }
    }

    public bool isPaintingGridEditing
    {
        get
        {
            // True only while the paint brush is selected and switched to grid mode.
            // UpdatePaintingGrid tests the same pair of conditions.
            return brush_paint.isGridMode && brushMode == EBrushMode.Paint;
        }
    }

    /// <summary>
    /// The visibility masks live on the viewed sphere. With no view star the getters return -1,
    /// which has every bit set, so IsRender reports ids 0 to 30 as visible. The setters write
    /// straight through to viewDysonSphere.
    /// </summary>
    public int currentSphereEditorMaskS
    {
        get
        {
            if (selection.viewStar == null)
            {
                return -1;
            }
            return selection.viewDysonSphere.inEditorRenderMaskS;
        }
        set
        {
            selection.viewDysonSphere.inEditorRenderMaskS = value;
        }
    }

    public int currentSphereEditorMaskL
    {
        get
        {
            if (selection.viewStar == null)
            {
                return -1;
            }
            return selection.viewDysonSphere.inEditorRenderMaskL;
        }
        set
        {
            selection.viewDysonSphere.inEditorRenderMaskL = value;
        }
    }

    /// <summary>
    /// In-game counterparts of the editor masks. SetDisplayTrue, SwitchRenderState and IsRender
    /// choose among the four masks by isSwarm and inEditor.
    /// </summary>
    public int currentSphereGameMaskL
    {
        get
        {
            if (selection.viewStar == null)
            {
                return -1;
            }
            return selection.viewDysonSphere.inGameRenderMaskL;
        }
        set
        {
            selection.viewDysonSphere.inGameRenderMaskL = value;
        }
    }

    public int currentSphereGameMaskS
    {
        get
        {
            if (selection.viewStar == null)
            {
                return -1;
            }
            return selection.viewDysonSphere.inGameRenderMaskS;
        }
        set
        {
            selection.viewDysonSphere.inGameRenderMaskS = value;
        }
    }

    /// <summary>
    /// Paint brush held directly so its grid mode and target filter can be read every frame by
    /// _OnUpdate and the painting-grid logic.
    /// </summary>
    public UIDysonBrush_Paint brush_paint;

    /// <summary>
    /// Per-star material instance owned by this editor. OnViewStarChange destroys the previous one
    /// before it takes the next.
    /// </summary>
    private Material starMaterial;
    public GameData gameData;
    public DESelection selection;
    public DysonBlueprintData blueprint;
    public RectTransform[] guiRects;
    /// <summary>
    /// One bit per layer id whose painting grid is previewed outside paint mode.
    /// SwitchPaintingGridView toggles the bits, and a view star change clears them.
    /// </summary>
    public int previewPaintingGridMask;

    /// <summary>
    /// Converts game-space distances to editor scene units: a radius of 4000 becomes 1.0.
    /// </summary>
    public const double kScaleFactor = 0.00025;
    public const int gridProtoCnt = 5;
    public const int nodeProtoCnt = 1;
    public const int frameProtoCnt = 3;
    public const int shellProtoCnt = 7;

    public static bool hideFarSide;
    public static bool onGUI;
    public static bool onGUIOperate;
    /// <summary>
    /// Overlay canvas camera, used to hit-test guiRects against the mouse position. The new
    /// modifier hides the inherited member.
    /// </summary>
    public new Camera uiCamera;

    protected override void _OnCreate()
    {
        cameraController._Create();

        // The drawing grids get their line segments before drawingGrids[0] is cloned below.
        for (int i = 0; i < drawingGrids.Length; i++)
        {
            drawingGrids[i].InitLineSegs();
        }

        for (int i = 0; i < paintingGrids.Length; i++)
        {
            paintingGrids[i]._Create();
        }

        // Ten gizmos, matching the layer ids 1 to 10 that UpdateLayerGizmos walks.
        layerGridGizmos = new UIDysonDrawingGrid[10];

        for (int i = 0; i < layerGridGizmos.Length; i++)
        {
            UIDysonDrawingGrid uIDysonDrawingGrid = Instantiate<UIDysonDrawingGrid>(drawingGrids[0], layerGizmoGroup.transform);
            layerGridGizmos[i] = uIDysonDrawingGrid;
        }

        // Brush slots may be null, so every brush loop in this class checks for null.
        for (int i = 0; i < brushes.Length; i++)
        {
            if (brushes[i] != null)
            {
                brushes[i]._Create();
            }
        }

        controlPanel._Create();
        orbitPreview._Create();
    }

    /// <summary>
    /// Tears down roughly in the reverse order of _OnCreate. layerGridGizmos is set to null here,
    /// and both _OnClose and UpdateLayerGizmos dereference it.
    /// </summary>
    protected override void _OnDestroy()
    {
        for (int i = 0; i < paintingGrids.Length; i++)
        {
            paintingGrids[i]._Destroy();
        }

        for (int i = 0; i < layerGridGizmos.Length; i++)
        {
            if (layerGridGizmos[i] != null)
            {
                Destroy(layerGridGizmos[i]);
            }
        }

        layerGridGizmos = null;

        for (int i = 0; i < brushes.Length; i++)
        {
            if (brushes[i] != null)
            {
                brushes[i]._Destroy();
            }
        }

        controlPanel._Destroy();
        orbitPreview._Destroy();
        cameraController._Destroy();
    }

    protected override bool _OnInit()
    {
        // If data is not a GameData, init fails and every later field is left unset.
        gameData = this.data as GameData;

        if (gameData == null)
        {
            return false;
        }

        this.uiCamera = UIRoot.instance.overlayCanvas.worldCamera;
        cameraController._Init(this.data);
        // Sized 32, although RefreshSwarmOrbitGizmos fills only slots 0 to 20. _OnClose walks all
        // 32.
        swarmOrbitGizmos = new UIDysonOrbitGizmo[32];
        selectedNodeGizmos = new List<DysonNode>();
        selectedFrameGizmos = new List<DysonFrame>();
        selectedShellGizmos = new List<DysonShell>();

        for (int i = 0; i < brushes.Length; i++)
        {
            if (brushes[i] != null)
            {
                brushes[i]._Init(this.data);
            }
        }

        for (int i = 0; i < paintingGrids.Length; i++)
        {
            // Painting grids start with no data. UpdatePaintingGrid assigns cell colours later,
            // per layer.
            paintingGrids[i]._Init(null);
        }

        // The selection is created here. _OnRegEvent and every per-frame method dereference it, so
        // they depend on this init having succeeded.
        selection = new DESelection();
        selection.Init();
        controlPanel._Init(this.gameData);
        orbitPreview._Init(null);
        orbitPreview.index = 26;
        // Blueprint holder reused for every code generation and clipboard check until _OnFree
        // releases it.
        blueprint = DysonBlueprintData.CreateNew();
        return base._OnInit();
    }

    protected override void _OnFree()
    {
        controlPanel._Free();
        orbitPreview._Free();
        swarmOrbitGizmos = null;
        selectedNodeGizmos = null;
        selectedFrameGizmos = null;
        selectedShellGizmos = null;

        for (int i = 0; i < brushes.Length; i++)
        {
            if (brushes[i] != null)
            {
                brushes[i]._Free();
            }
        }

        for (int i = 0; i < paintingGrids.Length; i++)
        {
            paintingGrids[i]._Free();
        }

        selection.Free();
        selection = null;
        cameraController._Free();
        blueprint.Free();
        blueprint = null;
        gameData = null;
    }

    protected override void _OnRegEvent()
    {
        // Subscribes to the selection made in _OnInit. These two handlers drive every panel and
        // gizmo refresh that follows a change.
        selection.onViewStarChange += OnViewStarChange;
        selection.onSelectionChange += OnSelectionChange;
    }

    protected override void _OnUnregEvent()
    {
        selection.onViewStarChange -= OnViewStarChange;
        selection.onSelectionChange -= OnSelectionChange;
    }

    /// <summary>
    /// Returns false without calling the blueprint when there is no viewed sphere. It also returns
    /// false for a SingleLayer request when no single layer is selected. Every other type passes a
    /// null layer and exports the whole sphere.
    /// </summary>
    public bool GenerateBlueprintCode(EDysonBlueprintType type = EDysonBlueprintType.None)
    {
        if (selection.viewDysonSphere != null)
        {
            if (type != EDysonBlueprintType.SingleLayer)
            {
                return blueprint.GenerateBlueprintCode(type, selection.viewDysonSphere, null);
            }
            else if (selection.singleSelectedLayer != null)
            {
                return blueprint.GenerateBlueprintCode(type, selection.viewDysonSphere, selection.singleSelectedLayer);
            }
        }

        return false;
    }

    protected override void _OnOpen()
    {
        cameraController._Open();
        // Shader globals are reset before a star is chosen, so the first frame has no painting
        // layer and uses the current orbit selection mask.
        Shader.SetGlobalInt("_Global_DS_PaintingLayerId", 0);
        Shader.SetGlobalInt("_Global_DS_SwarmOrbitSelectionMask", selection.swarmOrbitSelection);

        // The view star falls back from the player's local star to the first galaxy star, and to
        // null when the galaxy is empty.
        if (gameData.localStar != null)
        {
            selection.SetViewStar(gameData.localStar);
        }
        else
        {
            if (gameData.galaxy.starCount > 0)
            {
                selection.SetViewStar(gameData.galaxy.stars[0]);
            }
            else
            {
                selection.SetViewStar(null);
            }
        }

        screenImage.gameObject.SetActive(true);
        screenImage.color = Color.white;
        VFAudio.Create("common-popup-4", null, Vector3.zero, true, 2, -1, -1L);
        controlPanel._Open();
        // Passes through the same half-second countdown, so the paste buttons change only once
        // bpCheckTime has run out.
        CheckCopyBoard();
        sceneGroup.SetActive(true);
        UIRoot.instance.uiGame.SendAllHindersToBack();
    }

    protected override void _OnClose()
    {
        sceneGroup.SetActive(false);
        // The scene is hidden and the selection cleared first. Then each transient gizmo is closed
        // or destroyed.
        selection.ClearAllSelection();
        controlPanel._Close();
        orbitPreview._Close();

        for (int i = 0; i < paintingGrids.Length; i++)
        {
            paintingGrids[i]._Close();
        }

        foreach (var gizmo in layerGridGizmos)
        {
            if (gizmo != null)
            {
                gizmo.gameObject.SetActive(false);
            }
        }

        layerGizmoGroup.gameObject.SetActive(false);

        // All 32 swarm-orbit slots are destroyed, so RefreshSwarmOrbitGizmos recreates them on the
        // next open.
        for (int i = 0; i < 32; i++)
        {
            if (swarmOrbitGizmos[i] != null)
            {
                swarmOrbitGizmos[i]._Destroy();
                swarmOrbitGizmos[i] = null;
            }
        }

        // Goes through the brushMode setter, which closes every brush.
        brushMode = EBrushMode.None;
        cameraController._Close();
        screenImage.gameObject.SetActive(false);

        // The fullscreen pause is lifted only when the player is not fast travelling.
        if (!GameMain.mainPlayer.fastTravelling)
        {
            GameMain.isFullscreenPaused = false;
        }
    }

    protected override void _OnUpdate()
    {
        // GetKey is true on every frame the key is held. When DeleteSelectedComponents runs to its
        // end it clears the component selection, so repeats while the key is held find nothing
        // left to delete.
        if (Input.GetKey(KeyCode.Delete))
        {
            DeleteSelectedComponents();
        }

        // Paint mode assumes a single selected layer; UpdateBrushes forces Select whenever there
        // is none, and until that reset a missing layer reads as id 0.
        Shader.SetGlobalInt("_Global_DS_PaintingLayerId", brushMode == EBrushMode.Paint && selection.singleSelectedLayer != null ? selection.singleSelectedLayer.id : 0);
        // The grid-mode flag for the sphere shader is 1 only in Paint mode with bit 0x8 of the
        // paint brush's targetFilter set.
        Shader.SetGlobalInt("_Global_DS_PaintingGridMode", brushMode == EBrushMode.Paint && (brush_paint.targetFilter & 0x8) > 0 ? 1 : 0);
        Shader.SetGlobalInt("_Global_DS_SwarmOrbitSelectionMask", selection.swarmOrbitSelection);
        // Moves the background halfway toward the target colour each frame, so after three frames
        // it is 87.5% of the way there.
        screenCamera.backgroundColor = Color.Lerp(screenCamera.backgroundColor, brushMode == EBrushMode.Paint ? bgPaintModeColor : bgDefaultColor, 0.5f);

        // Clipboard contents of 300000 characters or more are never parsed as blueprints.
        if (GUIUtility.systemCopyBuffer.Length < bpCheckThreshold)
        {
            CheckCopyBoard();
        }

        // UpdateInputState sets onGUI and onGUIOperate before the grids, brushes and panel run in
        // the same frame.
        UpdateInputState();
        UpdateLayerGizmos();
        UpdatePaintingGrid();
        UpdateBrushes();
        controlPanel._Update();
        orbitPreview._Update();
    }

    protected override void _OnLateUpdate()
    {
        // Inactive painting grids skip their late update. The sphere model is drawn last, after
        // the camera controller's late update.
        for (int i = 0; i < paintingGrids.Length; i++)
        {
            if (paintingGrids[i].isActiveAndEnabled)
            {
                paintingGrids[i]._LateUpdate();
            }
        }

        controlPanel._LateUpdate();
        cameraController._LateUpdate();
        DrawDysonSphereMap();
    }

    /// <summary>
    /// onGUI is recomputed every frame from the mouse position. onGUIOperate copies it only while
    /// no mouse button is held, or on the frame a button goes down. A drag that starts over the
    /// scene therefore keeps onGUIOperate false even when the cursor crosses a panel.
    /// </summary>
    public void UpdateInputState()
    {
        onGUI = false;

        for (int i = 0; i < guiRects.Length; i++)
        {
            // A rect counts only when its own GameObject is active, and the first hit ends the
            // scan.
            if (RectTransformUtility.RectangleContainsScreenPoint(guiRects[i], Input.mousePosition, this.uiCamera) && guiRects[i].gameObject.activeSelf)
            {
                onGUI = true;
                break;
            }
        }

        if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1) && !Input.GetMouseButton(2))
        {
            onGUIOperate = onGUI;
        }

        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
        {
            onGUIOperate = onGUI;

            UIRoot.instance.uiGame.SendAllHindersToBack();
        }
    }

    public void DrawDysonSphereMap()
    {
        if (selection.viewDysonSphere != null)
        {
            // The model is drawn only when the sphere's render place is the Dyson map.
            if (DysonSphere.renderPlace == ERenderPlace.Dysonmap)
            {
                selection.viewDysonSphere.DrawModel();
            }
        }
    }

    /// <summary>
    /// Post-render pass. After the sphere's post draw, it draws the active grids using the selected
    /// layer's current rotation: drawing grids outside Paint mode, painting grids in Paint mode.
    /// </summary>
    public void DrawDysonSphereMapPost()
    {
        if (selection.viewDysonSphere != null)
        {
            if (DysonSphere.renderPlace == ERenderPlace.Dysonmap)
            {
                selection.viewDysonSphere.DrawPost();
            }

            if (selection.singleSelectedLayer != null)
            {
                int i;

                if (brushMode != EBrushMode.Paint)
                {
                    for (i = 0; i < drawingGrids.Length; i++)
                    {
                        if (drawingGrids[i].isActiveAndEnabled)
                        {
                            drawingGrids[i].OnCameraPostRender(screenCamera, selection.singleSelectedLayer.currentRotation);
                        }
                    }
                }
                else
                {
                    for (i = 0; i < paintingGrids.Length; i++)
                    {
                        if (paintingGrids[i].isActiveAndEnabled)
                        {
                            paintingGrids[i].OnCameraPostRender(screenCamera, selection.singleSelectedLayer.currentRotation);
                        }
                    }
                }
            }
        }
    }

    private void OnViewStarChange()
    {
        // Rebuilds everything tied to the viewed star: the material, scale, camera limits,
        // brushes, compass, control panel and blueprint.
        if (starMaterial != null)
        {
            Destroy(starMaterial);
            starMaterial = null;
        }

        if (selection.viewStar != null)
        {
            // The returned material is treated as owned and is destroyed on the next star change.
            starMaterial = starMats.GetInstMaterial(selection.viewStar);

            // On its own material instance, a giant star gets three times the noise tiling and a
            // third of the chaos tiling.
            if (selection.viewStar.type == EStarType.GiantStar)
            {
                starMaterial.SetFloat("_NoiseTile", starMaterial.GetFloat("_NoiseTile") * 3f);
                starMaterial.SetFloat("_ChaosTile", starMaterial.GetFloat("_ChaosTile") / 3f);
            }

            // Diameter in scene units: a viewRadius of 4000 gives 4000 * 2 * 0.00025 = 2.0.
            starRenderer.transform.localScale = (float)(selection.viewStar.viewRadius * 2.0 * kScaleFactor) * Vector3.one;
            starRenderer.sharedMaterial = starMaterial;
            starRenderer.enabled = true;
            cameraController.yawWanted = (cameraController.yaw = 0f);
            cameraController.pitchWanted = (cameraController.pitch = 20f);
            // Camera distances derive from dysonRadius. With 10 the camera starts at 900 with a
            // maximum of 1600, and the far clip plane becomes 1920, 20% past maxDist.
            cameraController.distWanted = cameraController.dist = selection.viewStar.dysonRadius * 10f * 9f;
            cameraController.maxDist = selection.viewStar.dysonRadius * 10f * 16f;
            // minDist is the star's physical diameter in scene units, physicsRadius * 0.0005.
            cameraController.minDist = (float)(selection.viewStar.physicsRadius * UIDysonEditor.kScaleFactor * 2.0);
            screenCamera.farClipPlane = cameraController.maxDist * 1.2f;
            // Painting-grid previews are keyed by layer id, so they are reset for the new star.
            previewPaintingGridMask = 0;
        }
        else
        {
            starRenderer.sharedMaterial = null;
            starRenderer.enabled = false;
        }

        // Brushes are detached first, so none keeps the old sphere when the new star has no
        // sphere.
        foreach (var brush in brushes)
        {
            if (brush != null)
            {
                brush.SetDysonSphere(null);
            }
        }

        if (selection.viewDysonSphere != null)
        {
            compass.gameObject.SetActive(true);
            // The compass spans 2.6 times the largest orbit radius in scene units: a radius of
            // 40000 gives 26.
            compass.transform.localScale = Vector3.one * (float)(2.6 * selection.viewDysonSphere.maxOrbitRadius * kScaleFactor);

            foreach (var brush in brushes)
            {
                if (brush != null)
                {
                    brush.SetDysonSphere(selection.viewDysonSphere);
                }
            }
        }
        else
        {
            compass.gameObject.SetActive(false);
        }

        controlPanel.OnViewStarChange(selection.viewDysonSphere);
        // Reset built-in blueprint data when view star changes.
        blueprint.ResetAsEmpty();
        // Fills the freshly emptied blueprint with a whole-sphere code. It returns false and does
        // nothing when there is no viewed sphere.
        GenerateBlueprintCode(EDysonBlueprintType.DysonSphere);
    }

    public void OnSelectionChange()
    {
        // A selection change fans out in this order: panel, orbit gizmos, layer grids, painting
        // grids, and last the component highlights.
        controlPanel.OnSelectionChange();
        RefreshSwarmOrbitGizmos();
        UpdateLayerGizmos();
        UpdatePaintingGrid();
        RefreshDysonComponentGizmos();
    }

    public void RefreshSwarmOrbitGizmos()
    {
        // Does nothing without a viewed sphere, so gizmos from an earlier sphere stay until
        // _OnClose.
        if (selection.viewDysonSphere == null)
        {
            return;
        }

        DysonSwarm swarm = selection.viewDysonSphere.swarm;

        for (int i = 0; i <= 20; i++)
        {
            // A slot is live when its index is below both orbitCursor and orbitCapacity and its
            // stored id equals the index. For example, with orbitCursor 3, slots 0 to 2 qualify if
            // their ids are 0, 1 and 2.
            if (i < swarm.orbitCursor && i < swarm.orbitCapacity && swarm.orbits[i].id == i)
            {
                // Gizmos are created once and then reused. Each refresh closes the gizmo, copies
                // the radius and rotation, and reopens it only if that orbit is selected.
                if (swarmOrbitGizmos[i] == null)
                {
                    swarmOrbitGizmos[i] = Instantiate<UIDysonOrbitGizmo>(orbitGizmoPrefab, orbitGizmoPrefab.transform.parent);
                    swarmOrbitGizmos[i]._Create();
                    swarmOrbitGizmos[i]._Init(swarm);
                }

                swarmOrbitGizmos[i]._Close();
                swarmOrbitGizmos[i].index = i;
                swarmOrbitGizmos[i].realRadius = swarm.orbits[i].radius;
                swarmOrbitGizmos[i].rotation = swarm.orbits[i].rotation;

                if (this.selection.IsSwarmOrbitSelected(i))
                {
                    swarmOrbitGizmos[i]._Open();
                }

                continue;
            }

            // The gizmo of a dead or out-of-range slot is destroyed, so a removed orbit leaves no
            // ring behind.
            if (swarmOrbitGizmos[i] != null)
            {
                swarmOrbitGizmos[i]._Destroy();
                swarmOrbitGizmos[i] = null;
            }
        }
    }

    /// <summary>
    /// With one layer selected, shows the drawing grids at that layer's radius and rotation. With
    /// several selected layers, it shows one ring per selected layer instead.
    /// </summary>
    public void UpdateLayerGizmos()
    {
        if (selection.viewDysonSphere == null)
        {
            return;
        }

        DysonSphereLayer singleSelectedLayer = selection.singleSelectedLayer;

        if (singleSelectedLayer != null)
        {
            layerGizmoGroup.gameObject.SetActive(false);

            for (int i = 0; i < drawingGrids.Length; i++)
            {
                drawingGrids[i].realRadius = singleSelectedLayer.orbitRadius;
            }

            drawingGridGroup.transform.localRotation = singleSelectedLayer.currentRotation;

            if (brushMode == EBrushMode.Node)
            {
                drawingGridGroup.SetActive(true);

                for (int j = 0; j < drawingGrids.Length; j++)
                {
                    // Only the grid whose index equals the layer's drawingGridMode stays visible.
                    drawingGrids[j].gameObject.SetActive(singleSelectedLayer.drawingGridMode == j);
                }
            }
            else if (brushMode == EBrushMode.FrameGeo || brushMode == EBrushMode.FrameEuler)
            {
                drawingGridGroup.SetActive(true);

                for (int j = 0; j < drawingGrids.Length; j++)
                {
                    drawingGrids[j].gameObject.SetActive(singleSelectedLayer.drawingGridMode == j);
                }
            }
            else if (brushMode == EBrushMode.Shell)
            {
                drawingGridGroup.SetActive(true);

                for (int j = 0; j < drawingGrids.Length; j++)
                {
                    // Shell mode always shows grid 0, whatever the layer's drawingGridMode.
                    drawingGrids[j].gameObject.SetActive(j == 0);
                }
            }
            else if (brushMode == EBrushMode.Paint)
            {
                // Paint mode hides the drawing grids, and UpdatePaintingGrid decides what is shown
                // instead.
                drawingGridGroup.SetActive(false);

                foreach (var gizmo in drawingGrids)
                {
                    gizmo.gameObject.SetActive(false);
                }
            }
            else
            {
                drawingGridGroup.SetActive(true);

                for (int j = 0; j < drawingGrids.Length; j++)
                {
                    drawingGrids[j].gameObject.SetActive(singleSelectedLayer.drawingGridMode == j);
                }
            }
        }
        else
        {
            drawingGridGroup.SetActive(false);

            foreach (var gizmo in drawingGrids)
            {
                gizmo.gameObject.SetActive(false);
            }

            if (selection.selectedLayers.Count > 0)
            {
                layerGizmoGroup.gameObject.SetActive(true);

                // Layer ids run 1 to 10 and map to gizmo index id - 1. layersIdBased[i] is
                // dereferenced only for selected layers.
                for (int i = 1; i <= 10; i++)
                {
                    DysonSphereLayer layer = selection.viewDysonSphere.layersIdBased[i];
                    int index = i - 1;

                    if (selection.IsLayerSelected(i) && layerGridGizmos[index] != null)
                    {
                        layerGridGizmos[index].realRadius = layer.orbitRadius;
                        layerGridGizmos[index].gameObject.SetActive(true);
                    }
                    else if (layerGridGizmos[index] != null)
                    {
                        layerGridGizmos[index].gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                layerGizmoGroup.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// With a single selected layer there are three cases: paint-grid editing, a preview of a
    /// toggled layer, or hidden. With no single layer, every open grid drops its colours and
    /// closes.
    /// </summary>
    public void UpdatePaintingGrid()
    {
        if (selection.singleSelectedLayer != null)
        {
            DysonSphereLayer singleSelectedLayer = selection.singleSelectedLayer;

            // In grid editing, the group is only sized and rotated; individual grids are not
            // opened here.
            if (brushMode == EBrushMode.Paint && brush_paint.isGridMode)
            {
                paintingGridGroup.gameObject.SetActive(true);

                for (int i = 0; i < paintingGrids.Length; i++)
                {
                    paintingGrids[i].realRadius = singleSelectedLayer.orbitRadius;
                }

                paintingGridGroup.transform.localRotation = singleSelectedLayer.currentRotation;
            }
            else if (this.IsPreviewPaintingGrid(singleSelectedLayer.id))
            {
                paintingGridGroup.gameObject.SetActive(true);

                for (int i = 0; i < paintingGrids.Length; i++)
                {
                    UIDysonPaintingGrid uIDysonPaintingGrid = paintingGrids[i];
                    uIDysonPaintingGrid.realRadius = singleSelectedLayer.orbitRadius;

                    // Only the grid matching the layer's paintingGridMode opens, and only when the
                    // layer has colours. Every other grid is closed.
                    if (i != (int)singleSelectedLayer.paintingGridMode)
                    {
                        uIDysonPaintingGrid._Close();
                        continue;
                    }
                    else if (singleSelectedLayer.cellColors != null)
                    {
                        // The colour array must have exactly one entry per cell of the chosen
                        // grid.
                        Assert.True(singleSelectedLayer.cellColors.Length == uIDysonPaintingGrid.cellCount);
                        uIDysonPaintingGrid.cellColors = singleSelectedLayer.cellColors;
                        uIDysonPaintingGrid._Open();
                        continue;
                    }

                    uIDysonPaintingGrid._Close();
                }

                paintingGridGroup.transform.localRotation = singleSelectedLayer.currentRotation;
            }
            else
            {
                for (int i = 0; i < paintingGrids.Length; i++)
                {
                    if (paintingGrids[i].active)
                    {
                        paintingGrids[i]._Close();
                    }
                }

                paintingGridGroup.SetActive(false);
            }
        }
        else
        {
            for (int i = 0; i < paintingGrids.Length; i++)
            {
                if (paintingGrids[i].active)
                {
                    paintingGrids[i].cellColors = null;
                    paintingGrids[i]._Close();
                }
            }

            paintingGridGroup.SetActive(false);
        }
    }

    void UpdateBrushes()
    {
        // Runs every frame. It clears the toolbox error and rebinds each brush to the viewed
        // sphere and the selected layer before the mode rules apply.
        controlPanel.toolbox.brushError = "";
        DysonSphereLayer singleSelectedLayer = selection.singleSelectedLayer;

        for (int i = 0; i < brushes.Length; i++)
        {
            if (brushes[i] != null)
            {
                brushes[i].SetDysonSphere(selection.viewDysonSphere);
                brushes[i].layer = singleSelectedLayer;
            }
        }

        // Any mode other than Select needs exactly one selected layer; zero or several force
        // Select.
        if (singleSelectedLayer == null || selection.selectedLayers.Count > 1)
        {
            brushMode = EBrushMode.Select;
        }

        // None, left behind by _OnClose, becomes Select on the first update, so the mode is never
        // None past this point.
        if (brushMode == EBrushMode.None)
        {
            brushMode = EBrushMode.Select;
        }

        // Only the brush at index brushMode is opened if needed and then updated. Every other
        // brush is closed each frame.
        for (int i = 0; i < brushes.Length; i++)
        {
            if (brushes[i] != null)
            {
                if (i != (int)brushMode)
                {
                    brushes[i]._Close();
                }
                else
                {
                    if (!brushes[i].active)
                    {
                        brushes[i]._Open();
                    }

                    brushes[i]._Update();
                }
            }
        }
    }

    public void OnNodeClick(DysonNode node)
    {
        selection.OnNodeClick(node);
    }

    /// <summary>
    /// This overload takes a frame and forwards it to the selection's frame handler.
    /// </summary>
    public void OnNodeClick(DysonFrame frame)
    {
        selection.OnFrameClick(frame);
    }

    public void OnShellClick(DysonShell shell)
    {
        selection.OnShellClick(shell);
    }

    /// <summary>
    /// First unmarks state 2u on the components recorded by the last call. Then it marks the
    /// current selection and records it, so the lists mirror what is marked.
    /// </summary>
    public void RefreshDysonComponentGizmos()
    {
        int i;

        for (i = 0; i < selectedNodeGizmos.Count; i++)
        {
            selection.viewDysonSphere.UpdateStates(selectedNodeGizmos[i], 2u, false, true);
        }

        for (i = 0; i < selectedFrameGizmos.Count; i++)
        {
            selection.viewDysonSphere.UpdateStates(selectedFrameGizmos[i], 2u, false, true);
        }

        for (i = 0; i < selectedShellGizmos.Count; i++)
        {
            selection.viewDysonSphere.UpdateStates(selectedShellGizmos[i], 2u, false, true);
        }

        selectedNodeGizmos.Clear();
        selectedFrameGizmos.Clear();
        selectedShellGizmos.Clear();

        foreach (var node in selection.selectedNodes)
        {
            selection.viewDysonSphere.UpdateStates(node, 2u, true, false);
            selectedNodeGizmos.Add(node);
        }

        foreach (var frame in selection.selectedFrames)
        {
            selection.viewDysonSphere.UpdateStates(frame, 2u, true, false);
            selectedFrameGizmos.Add(frame);
        }

        foreach (var shell in selection.selectedShells)
        {
            selection.viewDysonSphere.UpdateStates(shell, 2u, true, false);
            selectedShellGizmos.Add(shell);
        }
    }

    public void DeleteSelectedComponents()
    {
        // Deletes selected shells, then frames together with the shells that use them, then nodes
        // together with all attached frames and shells, and finally clears the component
        // selection.
        if (selection.selectedShells.Count > 0)
        {
            foreach (var shell in selection.selectedShells)
            {
                if (shell != null)
                {
                    var layer = selection.viewDysonSphere.layersIdBased[shell.layerId];
                    if (layer == null)
                    {
                        // A missing layer returns from the whole method, skipping the remaining
                        // deletions and the selection clear.
                        return;
                    }

                    // Cell points are read before removal. The scenario notice fires only for
                    // shells with more than 20.
                    bool flag = shell.cellPoint > 20;
                    layer.RemoveDysonShell(shell.id);

                    if (flag)
                    {
                        GameMain.gameScenario.NotifyOnDeleteDysonShell();
                    }
                }
            }
        }

        if (selection.selectedFrames.Count > 0)
        {
            foreach (var frame in selection.selectedFrames)
            {
                if (frame != null)
                {
                    var layer = selection.viewDysonSphere.layersIdBased[frame.layerId];

                    // Shells that list this frame are gathered from both end nodes and
                    // deduplicated by id, because a shell on both nodes appears twice.
                    List<int> adjacentShells = new List<int>();
                    var frames1 = frame.nodeA.shells;
                    var frames2 = frame.nodeB.shells;

                    foreach (var frame1 in frames1)
                    {
                        if (frame1.frames.Contains(frame) && !adjacentShells.Contains(frame1.id))
                        {
                            adjacentShells.Add(frame1.id);
                        }
                    }

                    foreach (var frame2 in frames2)
                    {
                        if (frame2.frames.Contains(frame) && !adjacentShells.Contains(frame2.id))
                        {
                            adjacentShells.Add(frame2.id);
                        }
                    }

                    foreach (int shellId in adjacentShells)
                    {
                        layer.RemoveDysonShell(shellId);
                    }

                    // The two sp values are summed before removal. A sum above 20 triggers the
                    // frame notice.
                    bool flag = frame.spA + frame.spB > 20;
                    layer.RemoveDysonFrame(frame.id);

                    if (flag)
                    {
                        GameMain.gameScenario.NotifyOnDeleteDysonFrame();
                    }
                }
            }
        }

        if (selection.selectedNodes.Count > 0)
        {
            foreach (var node in selection.selectedNodes)
            {
                if (node != null)
                {
                    var layer = selection.viewDysonSphere.layersIdBased[node.layerId];
                    if (layer == null)
                    {
                        return;
                    }

                    // A single counter guards both loops. Together they stop after about 4097
                    // removals if the lists never shrink.
                    int loop = 0;

                    // Each pass removes the first frame, and the loop ends only once node.frames
                    // becomes empty.
                    while (node.frames.Count > 0)
                    {
                        layer.RemoveDysonFrame(node.frames[0].id);

                        if (loop++ > 4096)
                        {
                            Assert.CannotBeReached();
                            break;
                        }
                    }

                    while (node.shells.Count > 0)
                    {
                        layer.RemoveDysonShell(node.shells[0].id);

                        if (loop++ > 4096)
                        {
                            Assert.CannotBeReached();
                            break;
                        }
                    }

                    // Only a node whose sp equals spMax triggers the node notice.
                    bool flag = node.sp == node.spMax;
                    layer.RemoveDysonNode(node.id);

                    if (flag)
                    {
                        GameMain.gameScenario.NotifyOnDeleteDysonNode();
                    }
                }
            }
        }

        selection.ClearComponentSelection();
    }

    /// <summary>
    /// Countdown between clipboard parses. Each parse resets it to 0.5 seconds.
    /// </summary>
    float bpCheckTime = 0.5f;
    const int bpCheckThreshold = 300000;

    public void CheckCopyBoard()
    {
        // Throttled to one parse per half second of accumulated frame time. The parsed type
        // enables at most one of the four paste buttons, and none when the clipboard holds no
        // known blueprint type.
        bpCheckTime -= Time.deltaTime;

        if (bpCheckTime <= 0f)
        {
            EDysonBlueprintType eDysonBlueprintType = EDysonBlueprintType.None;
            blueprint.CheckValidType(GUIUtility.systemCopyBuffer, out eDysonBlueprintType);
            controlPanel.hierarchy.layerPanel.bpPasteButton1.button.interactable = eDysonBlueprintType == EDysonBlueprintType.SingleLayer;
            controlPanel.hierarchy.layerPanel.bpPasteButton2.button.interactable = eDysonBlueprintType == EDysonBlueprintType.Layers;
            controlPanel.hierarchy.swarmPanel.bpPasteButton.button.interactable = eDysonBlueprintType == EDysonBlueprintType.SwarmOrbits;
            controlPanel.inspector.overview.bpPasteButton.button.interactable = eDysonBlueprintType == EDysonBlueprintType.DysonSphere;
            bpCheckTime = 0.5f;
        }
    }

    public void SetDisplayTrue(int id, bool isSwarm, bool inEditor)
    {
        // Sets the bit for id in one of four masks, chosen by inEditor and isSwarm. For id 3 the
        // bit is 8, so a mask of 5 becomes 13.
        int value = 1 << id;

        if (inEditor)
        {
            if (isSwarm)
            {
                currentSphereEditorMaskS |= value;
            }
            else
            {
                currentSphereEditorMaskL |= value;
            }

            return;
        }

        if (isSwarm)
        {
            currentSphereGameMaskS |= value;
        }
        else
        {
            currentSphereGameMaskL |= value;
        }
    }

    public void SwitchRenderState(int id, bool isSwarm, bool inEditor)
    {
        // XOR flips visibility. With id 3, a mask of 13 becomes 5, and a second call restores 13.
        int value = 1 << id;

        if (inEditor)
        {
            if (isSwarm)
            {
                currentSphereEditorMaskS ^= value;
            }
            else
            {
                currentSphereEditorMaskL ^= value;
            }

            return;
        }

        if (isSwarm)
        {
            currentSphereGameMaskS ^= value;
        }
        else
        {
            currentSphereGameMaskL ^= value;
        }
    }

    public bool IsRender(int id, bool isSwarm, bool inEditor)
    {
        // Reads the bit from the mask chosen the same way as in SetDisplayTrue. With no view star
        // every mask reads -1.
        int value = 1 << id;

        if (inEditor)
        {
            if (isSwarm)
            {
                return (currentSphereEditorMaskS & value) > 0;
            }
            else
            {
                return (currentSphereEditorMaskL & value) > 0;
            }
        }
        else if (isSwarm)
        {
            return (currentSphereGameMaskS & value) > 0;
        }
        else
        {
            return (currentSphereGameMaskL & value) > 0;
        }
    }

    public void SwitchPaintingGridView(int id)
    {
        // Toggles the preview bit for a layer id. UpdatePaintingGrid checks it through
        // IsPreviewPaintingGrid for the single selected layer.
        int flag = 1 << id;
        previewPaintingGridMask = previewPaintingGridMask ^ flag;
    }

    public bool IsPreviewPaintingGrid(int id)
    {
        int flag = 1 << id;
        return (previewPaintingGridMask & flag) > 0;
    }

    /// <summary>
    /// The numeric values double as indices into brushes: Node is 2, FrameGeo 3, FrameEuler 4 and
    /// Shell 5, matching the proto id setters.
    /// </summary>
    public enum EBrushMode
    {
        None,
        Select,
        Node,
        FrameGeo,
        FrameEuler,
        Shell,
        Paint,
        Remove
    }
}
