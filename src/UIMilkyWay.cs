/*
 * Renders the galaxy map screen and turns mouse input into hovering, selecting and focusing on
 * star clusters. A dedicated camera draws into a render texture the size of the screen, which is
 * shown through a RawImage, and the canvas group fades toward a target alpha. On init it takes the
 * cluster data and cache from the milky way logic and may add a cluster for the current game. It
 * then builds a spatial hash and three priority lists for the current show mode. Hover picking
 * spreads one mouse ray over three frames, testing the priority lists first and then the clusters
 * in hash cells near points marched along the ray. Name labels for the player's own clusters are
 * kept in one array per show mode, and only the current mode's set is opened and updated.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every cluster index held here (hover, target, hash cells, select levels) points into the
/// clusterPool of the container chosen by showMode. These indices mean something only for the
/// current mode, and they are rebuilt or reset whenever the mode changes.
/// </summary>
public class UIMilkyWay : ManualBehaviour
{
    /// <summary>
    /// Both references are assigned in _OnInit from DSPGame.milkyWayLogic and cleared in _OnFree,
    /// so the detector and label code must run between those two calls.
    /// </summary>
    public MilkyWayData milkyWayData;
    public MilkyWayCache milkyWayCache;
    [SerializeField]
    public Camera screenCamera;
    [SerializeField]
    public RawImage screenImage;
    /// <summary>
    /// CheckOrCreateRTex replaces this texture whenever its size no longer matches Screen.width and
    /// Screen.height.
    /// </summary>
    [field: SerializeField]
    public RenderTexture milkyWayRT { get; private set; }
    [SerializeField]
    public CanvasGroup screenCanvas;
    [SerializeField]
    public GameObject milkyWayGroup;
    [SerializeField]
    public UIButton exitButton;
    [SerializeField]
    public UIMilkyWayStatistics uiStatistics;
    [SerializeField]
    public UIMilkyWayCursorView uiCursorView;
    [SerializeField]
    public UIMilkyWaySearchPanel uiSearchPanel;
    [SerializeField]
    public UIMilkyWayClusterName clusterNamePrefab;

    /// <summary>
    /// Label arrays for show modes 0, 1 and 2, all of length sCursor, where slot i belongs to
    /// selfDatas[i]. For each i only one of clusterNames1 and clusterNames2 is filled, depending on
    /// whether the seed key is a combat one, which is why every loop over them checks for null.
    /// </summary>
    private UIMilkyWayClusterName[] clusterNames;
    private UIMilkyWayClusterName[] clusterNames1;
    private UIMilkyWayClusterName[] clusterNames2;
    public MilkyWayCamera CameraController;

    /// <summary>
    /// Holds the state of one incremental ray pick, which is carried across the DETECT_FRAME frames
    /// of a detection cycle.
    /// </summary>
    private struct RayDetectionState
    {
        public Ray detectionRay;
        public Vector3 pointOnRay;
        /// <summary>
        /// Six hash cell ids. The first half holds cells gathered at the current march step, and
        /// the second half receives a copy of them for the next step to compare against.
        /// </summary>
        public int[] hashDetectedCache;
        public int hitClusterIndex;
        public double hitClusterDis;
        public double hitClusterDot;

        /// <summary>
        /// Resets before each new ray. hitClusterIndex 0 means no hit, because every loop over
        /// clusterPool starts at index 1. hitClusterDis 1E+08 is a distance that any real cluster
        /// beats. The cache is allocated again and filled with -1.
        /// </summary>
        public void SetNull()
        {
            this.detectionRay.origin = Vector3.zero;
            this.detectionRay.direction = Vector3.zero;
            this.pointOnRay = Vector3.zero;
            this.hashDetectedCache = new int[6];
            for (int i = 0; i < this.hashDetectedCache.Length; i++)
            {
                this.hashDetectedCache[i] = -1;
            }
            this.hitClusterIndex = 0;
            this.hitClusterDis = 1E+08;
            this.hitClusterDot = 0.0;
        }

        /// <summary>
        /// Records the best candidate so far. RayHitClusterTest decides whether a cluster replaces
        /// the previous one.
        /// </summary>
        public void HitCluster(int clusterIndex, double clusterDis, double clusterDot)
        {
            this.hitClusterIndex = clusterIndex;
            this.hitClusterDis = clusterDis;
            this.hitClusterDot = clusterDot;
        }
    }

    /// <summary>
    /// Set to 1 by _OnOpen and to 0 by _OnClose. _OnUpdate moves the canvas alpha toward it by
    /// Time.deltaTime each frame, so a full fade takes about one second.
    /// </summary>
    private float targetAlpha;

    private int _showMode;

    /// <summary>
    /// Mode 0 uses clusterContainer, and modes 1 and 2 use containers that InitSeedHash filters to
    /// non-combat and combat seed keys respectively. The setter only rebuilds when the value
    /// changes.
    /// </summary>
    public int showMode
    {
        get
        {
            return _showMode;
        }
        set
        {
            if (_showMode != value)
            {
                _showMode = value;
                // The detector must be rebuilt before the labels, because CreateSelfClusterName
                // appends to selectLevel, which InitSelectLevel has just recreated for the new
                // mode.
                InitCursorDetector();
                InitClusterNameObj();
                Shader.SetGlobalInt("_Global_MilkyWay_ShowMode", _showMode);
                this.milkyWayData.clusterContainer.InitRenderState();
                this.milkyWayData.clusterContainer1.InitRenderState();
                this.milkyWayData.clusterContainer2.InitRenderState();
                this.uiSearchPanel.ResetSearch();
            }
        }
    }

    /// <summary>
    /// 0 means no cluster is hovered or targeted. Both values are reset to 0 by InitCursorDetector.
    /// </summary>
    public int curHoverClusterIndex;
    public int curTargetClusterIndex;
    /// <summary>
    /// Three priority lists of cluster indices. lCursor[level] is the number of entries used and
    /// lCapacity[level] is the allocated length.
    /// </summary>
    public int[][] selectLevel;
    public int[] lCursor;
    public int[] lCapacity;

    private const int LEVEL_NUM = 3;

    /// <summary>
    /// Bounds of the hash box, which is symmetric around the origin. x and z are split into
    /// 500-unit cells: 12000 / 500 = 24 per axis, giving 576 cells. y is not hashed and only limits
    /// the ray march.
    /// </summary>
    private const float MIN_X = -6000f;
    private const float MAX_X = 6000f;
    private const float MIN_Z = -6000f;
    private const float MAX_Z = 6000f;
    private const float MIN_Y = -1500f;
    private const float MAX_Y = 1500f;
    private const float HASH_STEP = 500f;

    /// <summary>
    /// For each hash cell, the indices of the clusters inside it. InitSeedHash trims each array so
    /// its Length equals its count.
    /// </summary>
    private int[][] clusterIndexHash;

    private RayDetectionState rayDetectionState;

    /// <summary>
    /// A hover pick takes this many frames. curHoverClusterIndex is refreshed once per cycle, on
    /// phase 2.
    /// </summary>
    private const int DETECT_FRAME = 3;

    /// <summary>
    /// When true, the remaining march steps of the current cycle are skipped, either because a
    /// priority cluster was hit or because the ray left the box.
    /// </summary>
    private bool earlyEnd = true;
    private float clicked = 0f;
    private float clicktime = 0f;
    /// <summary>
    /// Double-click window in seconds. clicked counts releases inside the window, and clicktime is
    /// when the first of them happened.
    /// </summary>
    private float clickdelay = 0.5f;
    private int firstClickClusterIndex = -1;
    private int secondClickClusterIndex = -1;
    private Vector2 downScreenPos;

    /// <summary>
    /// The mode is written to the backing field rather than through the setter, so the setter's
    /// rebuild, which needs milkyWayData and milkyWayCache, does not run here.
    /// </summary>
    protected override void _OnCreate()
    {
        CheckOrCreateRTex();
        this.uiStatistics._Create();
        this.uiCursorView._Create();
        this.uiSearchPanel._Create();
        _showMode = 0;
        Shader.SetGlobalInt("_Global_MilkyWay_ShowMode", _showMode);
    }

    protected override void _OnDestroy()
    {
        ReleaseRTex();
        this.uiStatistics._Destroy();
        this.uiCursorView._Destroy();
        this.uiSearchPanel._Destroy();
    }

    protected override bool _OnInit()
    {
        HighStopwatch highStopwatch = new HighStopwatch();
        highStopwatch.Begin();
        this.milkyWayData = DSPGame.milkyWayLogic.milkyWayData;
        this.milkyWayCache = DSPGame.milkyWayLogic.milkyWayCache;
        // Subscribed so the labels are rebuilt whenever the logic raises this event. It is
        // unsubscribed in _OnFree.
        DSPGame.milkyWayLogic.onUpdateAllUserDataPlayer += CreateSelfClusterName;
        long clusterSeedKey = GameMain.data.GetClusterSeedKey();
        // GetClusterIndexBySeed returning 0 means the current game's seed is not listed. Outside
        // the menu demo, a cluster for this game is then added, with caps set to the total Dyson
        // sphere generation, num set to 1, and a position generated from the seed and scaled down
        // by 10.
        if (!DSPGame.IsMenuDemo && milkyWayData.clusterContainer.GetClusterIndexBySeed(clusterSeedKey) == 0)
        {
            long dysonSphereTotalGen = (long)GameMain.data.GetDysonSphereTotalGen();
            ClusterData clusterData = default(ClusterData);
            clusterData.seedKey = clusterSeedKey;
            clusterData.caps = dysonSphereTotalGen;
            clusterData.num = 1;
            clusterData.pos = (Vector3)(MilkyWayGenerator.GenerateClusterPosition(898, clusterSeedKey) / 10.0);
            this.milkyWayData.clusterContainer.AddCluster(clusterData);
            this.milkyWayData.clusterContainer.InitRenderState();
            // The same cluster also goes into the peace container (mode 1) or the combat container
            // (mode 2). This matches the seed filter that InitSeedHash applies to those modes.
            if (GameMain.data.gameDesc.isPeaceMode)
            {
                this.milkyWayData.clusterContainer1.AddCluster(clusterData);
                this.milkyWayData.clusterContainer1.InitRenderState();
            }
            else
            {
                this.milkyWayData.clusterContainer2.AddCluster(clusterData);
                this.milkyWayData.clusterContainer2.InitRenderState();
            }
        }
        // The setter does nothing if the mode is already 0, as _OnCreate leaves it. The explicit
        // InitCursorDetector and InitClusterNameObj calls below therefore make sure the detector
        // and labels are always built.
        showMode = 0;
        this.CameraController.Init(milkyWayData);
        InitCursorDetector();
        InitClusterNameObj();
        this.uiStatistics._Init(null);
        this.uiStatistics._Open();
        this.uiCursorView._Init(null);
        this.uiCursorView._Open();
        this.uiSearchPanel._Init(null);
        this.uiSearchPanel._Open();
        // highStopwatch.duration is in seconds, so multiplying by 1000 logs milliseconds.
        Debug.Log(string.Format("银河系UI初始化完毕，耗时：{0}ms", highStopwatch.duration * 1000.0));
        return true;
    }

    protected override void _OnOpen()
    {
        targetAlpha = 1.0f;
        // Starts the canvas fully transparent so that _OnUpdate fades it in toward targetAlpha 1.
        this.screenCanvas.alpha = 0.0f;
        this.milkyWayGroup.SetActive(true);
    }

    protected override void _OnClose()
    {
        targetAlpha = 0.0f;
        this.milkyWayGroup.SetActive(false);
    }

    /// <summary>
    /// Drops the data references and the event subscription before closing and freeing the child
    /// panels. It then destroys every label in all three arrays and releases the hash and level
    /// arrays before forcing a garbage collection.
    /// </summary>
    protected override void _OnFree()
    {
        this.milkyWayData = null;
        this.milkyWayCache = null;
        DSPGame.milkyWayLogic.onUpdateAllUserDataPlayer -= CreateSelfClusterName;
        this.uiStatistics._Close();
        this.uiStatistics._Free();
        this.uiCursorView._Close();
        this.uiCursorView._Free();
        this.uiSearchPanel._Close();
        this.uiSearchPanel._Free();
        if (clusterNames != null)
        {
            for (int i = 0; i < clusterNames.Length; i++)
            {
                if (clusterNames[i] != null)
                {
                    clusterNames[i]._Destroy();
                }
            }
        }
        if (clusterNames1 != null)
        {
            for (int i = 0; i < clusterNames1.Length; i++)
            {
                if (clusterNames1[i] != null)
                {
                    clusterNames1[i]._Destroy();
                }
            }
        }
        if (clusterNames2 != null)
        {
            for (int i = 0; i < clusterNames2.Length; i++)
            {
                if (clusterNames2[i] != null)
                {
                    clusterNames2[i]._Destroy();
                }
            }
        }
        clusterNames = null;
        clusterNames1 = null;
        clusterNames2 = null;
        FreeCursorDetector();
        System.GC.Collect();
    }

    protected override void _OnUpdate()
    {
        // The render texture's size is checked against the screen only once every 160 frames, so
        // after a resize the map may be drawn at the old size for up to 160 frames.
        if (Time.frameCount % 160 == 0)
        {
            CheckOrCreateRTex();
        }

        if (this.screenCamera.isActiveAndEnabled)
        {
            this.CameraController._Update();
        }
        // While the mouse is over the statistics or search panel, picking is skipped, and a hover
        // that is still set is cleared once so the cursor view and search circle move off it.
        if (this.uiStatistics.mouseInGUI || this.uiSearchPanel.mouseInGUI)
        {
            if (this.curHoverClusterIndex > 0)
            {
                this.curHoverClusterIndex = 0;
                this.uiCursorView.UpdatePosition();
                this.uiSearchPanel.UpdateSearchCirclePosition();
            }
        }
        else
        {
            this.MouseHoverCheck();
        }
        this.uiStatistics._Update();
        this.uiSearchPanel._Update();
        // For each of the three label sets, the labels are opened and updated only when their set
        // matches showMode; otherwise they are closed. _OnLateUpdate repeats the same rule.
        if (clusterNames != null)
        {
            for (int i = 0; i < clusterNames.Length; i++)
            {
                if (clusterNames[i] != null)
                {
                    if (showMode == 0)
                    {
                        clusterNames[i]._Open();
                        clusterNames[i]._Update();
                    }
                    else
                    {
                        clusterNames[i]._Close();
                    }
                }
            }
        }
        if (clusterNames1 != null)
        {
            for (int i = 0; i < clusterNames1.Length; i++)
            {
                if (clusterNames1[i] != null)
                {
                    if (showMode == 1)
                    {
                        clusterNames1[i]._Open();
                        clusterNames1[i]._Update();
                    }
                    else
                    {
                        clusterNames1[i]._Close();
                    }
                }
            }
        }
        if (clusterNames2 != null)
        {
            for (int i = 0; i < clusterNames2.Length; i++)
            {
                if (clusterNames2[i] != null)
                {
                    if (showMode == 2)
                    {
                        clusterNames2[i]._Open();
                        clusterNames2[i]._Update();
                    }
                    else
                    {
                        clusterNames2[i]._Close();
                    }
                }
            }
        }
        // A step of deltaTime may overshoot the target. The alpha then moves back and forth around
        // it on later frames rather than settling exactly.
        if (this.screenCanvas.alpha < targetAlpha)
        {
            this.screenCanvas.alpha += Time.deltaTime;
        }
        else if (this.screenCanvas.alpha > targetAlpha)
        {
            this.screenCanvas.alpha -= Time.deltaTime;
        }
        // Once the fade-out has reached exactly zero, the window closes itself.
        if (this.screenCanvas.alpha == 0.0f && targetAlpha <= 0.0f)
        {
            _Close();
        }
        // Runs after MouseHoverCheck, so clicks use the hover index from the most recently
        // completed detection cycle.
        this.InputCheck();
    }

    protected override void _OnLateUpdate()
    {
        if (this.screenCamera.isActiveAndEnabled)
        {
            this.CameraController._LateUpdate();
        }

        // While the camera moves, the projected screen positions of the cursor and the search
        // circle change, so they are refreshed every late update.
        if (this.CameraController.isMoving)
        {
            this.uiCursorView.UpdatePosition();
            this.uiSearchPanel.UpdateSearchCirclePosition();
        }
        if (clusterNames != null)
        {
            for (int i = 0; i < clusterNames.Length; i++)
            {
                if (clusterNames[i] != null)
                {
                    if (showMode == 0)
                    {
                        clusterNames[i]._Open();
                        clusterNames[i]._LateUpdate();
                    }
                    else
                    {
                        clusterNames[i]._Close();
                    }
                }
            }
        }
        if (clusterNames1 != null)
        {
            for (int i = 0; i < clusterNames1.Length; i++)
            {
                if (clusterNames1[i] != null)
                {
                    if (showMode == 1)
                    {
                        clusterNames1[i]._Open();
                        clusterNames1[i]._LateUpdate();
                    }
                    else
                    {
                        clusterNames1[i]._Close();
                    }
                }
            }
        }
        if (clusterNames2 != null)
        {
            for (int i = 0; i < clusterNames2.Length; i++)
            {
                if (clusterNames2[i] != null)
                {
                    if (showMode == 2)
                    {
                        clusterNames2[i]._Open();
                        clusterNames2[i]._LateUpdate();
                    }
                    else
                    {
                        clusterNames2[i]._Close();
                    }
                }
            }
        }
        this.uiCursorView._LateUpdate();
        // Escape is consumed before resuming the game, so no other handler reacts to the same key
        // press.
        if (VFInput.escape)
        {
            VFInput.UseEscape();
            DSPGame.ResumeGameFromMilkyWay();
        }
    }

    protected override void _OnRegEvent()
    {
        this.exitButton.onClick += this.OnClickExit;
    }

    protected override void _OnUnregEvent()
    {
        this.exitButton.onClick -= this.OnClickExit;
    }

    /// <summary>
    /// Takes the screen pixel that screenCamera gives for the world point and casts a ray from the
    /// overlay canvas camera through it. The ray is brought into screenCanvas local space and cut
    /// with the local z = 0 plane, which gives canvas-local coordinates. Using screenCamera pixels
    /// as overlay screen pixels relies on the render texture matching the screen size. The result
    /// is false when the point is behind the camera or the plane is missed, and rectPoint then
    /// stays at (-3000, -3000).
    /// </summary>
    public bool WorldPointIntoScreen(Vector3 worldPoint, out Vector2 rectPoint)
    {
        rectPoint = new Vector2(-3000.0f, -3000.0f);
        Vector3 screenPoint = screenCamera.WorldToScreenPoint(worldPoint);
        if (screenPoint.z < 0.001f)
        {
            return false;
        }
        Ray ray = UIRoot.instance.overlayCanvas.worldCamera.ScreenPointToRay(screenPoint);
        RectTransform rectTransform = this.screenCanvas.transform as RectTransform;
        ray.origin = rectTransform.InverseTransformPoint(ray.origin);
        ray.direction = rectTransform.InverseTransformVector(ray.direction);
        float distance;
        Plane plane = new Plane(Vector3.forward, 0.0f);
        if (plane.Raycast(ray, out distance))
        {
            if (distance < 0.001f)
            {
                return false;
            }
            rectPoint.x = ray.origin.x + ray.direction.x * distance;
            rectPoint.y = ray.origin.y + ray.direction.y * distance;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Reports whether a label in the current mode's set belongs to the given seed. It returns
    /// false if any of the three arrays is null, since CreateSelfClusterName creates all three
    /// together.
    /// </summary>
    public bool IsHighlightClusterSeed(long seedKey)
    {
        if (clusterNames == null)
        {
            return false;
        }
        if (clusterNames1 == null)
        {
            return false;
        }
        if (clusterNames2 == null)
        {
            return false;
        }
        if (showMode == 0)
        {
            for (int i = 0; i < clusterNames.Length; i++)
            {
                if (clusterNames[i] != null)
                {
                    if (!clusterNames[i].clusterPlayer.IsNull())
                    {
                        if (clusterNames[i].clusterPlayer.seedKey == seedKey)
                        {
                            return true;
                        }
                    }
                }
            }
        }
        else if (showMode == 1)
        {
            for (int i = 0; i < clusterNames1.Length; i++)
            {
                if (clusterNames1[i] != null)
                {
                    if (!clusterNames1[i].clusterPlayer.IsNull())
                    {
                        if (clusterNames1[i].clusterPlayer.seedKey == seedKey)
                        {
                            return true;
                        }
                    }
                }
            }
        }
        else if (showMode == 2)
        {
            for (int i = 0; i < clusterNames2.Length; i++)
            {
                if (clusterNames2[i] != null)
                {
                    if (!clusterNames2[i].clusterPlayer.IsNull())
                    {
                        if (clusterNames2[i].clusterPlayer.seedKey == seedKey)
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Recreates the texture when it is missing or differs from the screen size. The old texture is
    /// released and destroyed first. The new one has a 24-bit depth buffer, a half-float ARGB
    /// format and 4x MSAA. The camera is enabled only if creation succeeded.
    /// </summary>
    private void CheckOrCreateRTex()
    {
        if (milkyWayRT == null || milkyWayRT.width != Screen.width || milkyWayRT.height != Screen.height)
        {
            if (milkyWayRT != null)
            {
                milkyWayRT.Release();
                Destroy(milkyWayRT);
            }
            milkyWayRT = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGBHalf);
            milkyWayRT.antiAliasing = 4;
            milkyWayRT.Create();
            this.screenCamera.targetTexture = milkyWayRT;
            if (this.screenImage != null)
            {
                this.screenImage.texture = this.milkyWayRT;
            }
            this.screenCamera.enabled = this.milkyWayRT != null && this.milkyWayRT.IsCreated();
        }
    }

    private void ReleaseRTex()
    {
        if (milkyWayRT != null)
        {
            milkyWayRT.Release();
            Destroy(milkyWayRT);
            milkyWayRT = null;
        }
    }

    /// <summary>
    /// Copies the hovered cluster when the index is inside (0, cCursor) of the current container.
    /// Otherwise it returns a default ClusterData marked by SetNull, which callers check with
    /// IsNull.
    /// </summary>
    public void GetCurHoverCluster(out ClusterData data)
    {
        if (this.inited && this.curHoverClusterIndex > 0 && this.curHoverClusterIndex < this.milkyWayData.GetClusterContainerByShowMode(this.showMode).cCursor)
        {
            data = this.milkyWayData.GetClusterContainerByShowMode(this.showMode).clusterPool[this.curHoverClusterIndex];
            return;
        }
        data = default(ClusterData);
        data.SetNull();
    }

    public void GetCurTargetCluster(out ClusterData data)
    {
        if (this.inited && this.curTargetClusterIndex > 0 && this.curTargetClusterIndex < this.milkyWayData.GetClusterContainerByShowMode(this.showMode).cCursor)
        {
            data = this.milkyWayData.GetClusterContainerByShowMode(this.showMode).clusterPool[this.curTargetClusterIndex];
            return;
        }
        data = default(ClusterData);
        data.SetNull();
    }

    /// <summary>
    /// Reallocates one level list, keeping min(old length, new length) entries. For example,
    /// growing from 200 to 400 copies the 200 existing indices. lCursor is not changed.
    /// </summary>
    private void SetLevelCapacity(int level, int newCapacity)
    {
        int[] array = selectLevel[level];
        selectLevel[level] = new int[newCapacity];
        if (array != null)
        {
            System.Array.Copy(array, selectLevel[level], newCapacity > array.Length ? array.Length : newCapacity);
        }
        lCapacity[level] = newCapacity;
    }

    /// <summary>
    /// Appends only if the index is not already present, using a linear search. When the list
    /// becomes full, its capacity is doubled, so there is always a free slot for the next append.
    /// For example, the 200th add on capacity 200 grows the list to 400.
    /// </summary>
    private void AddLevelIndex(int level, int cIndex)
    {
        for (int i = 0; i < lCursor[level]; i++)
        {
            if (selectLevel[level][i] == cIndex)
            {
                return;
            }
        }
        selectLevel[level][lCursor[level]++] = cIndex;
        if (lCursor[level] >= lCapacity[level])
        {
            SetLevelCapacity(level, lCapacity[level] * 2);
        }
    }

    /// <summary>
    /// Rebuilds the three priority lists for the current container. Level 0 takes indices up to
    /// top10Num, the player's own seeds and clusters with num of at least 1000. Level 1 takes
    /// indices up to top100Num or num of at least 40. Level 2 takes indices up to top1000Num or num
    /// of at least 5. For example, with top100Num 100 and top1000Num 1000, index 150 with num 3
    /// goes to level 2. Clusters that match no rule can only be found through the hash march.
    /// </summary>
    private void InitSelectLevel()
    {
        selectLevel = new int[LEVEL_NUM][];
        lCursor = new int[LEVEL_NUM];
        lCapacity = new int[LEVEL_NUM];
        SetLevelCapacity(0, 200);
        SetLevelCapacity(1, 1000);
        SetLevelCapacity(2, 2000);
        int top10Num = milkyWayData.GetClusterContainerByShowMode(showMode).top10Num;
        int top100Num = milkyWayData.GetClusterContainerByShowMode(showMode).top100Num;
        int top1000Num = milkyWayData.GetClusterContainerByShowMode(showMode).top1000Num;
        ClusterData[] clusterPool = milkyWayData.GetClusterContainerByShowMode(showMode).clusterPool;
        int cCursor = milkyWayData.GetClusterContainerByShowMode(showMode).cCursor;
        ClusterPlayerData[] selfDatas = milkyWayCache.selfDatas;
        for (int i = 1; i < cCursor; i++)
        {
            if (!clusterPool[i].IsNull())
            {
                bool flag = false;
                if (selfDatas != null)
                {
                    // Checks every own seed for every cluster, so the work grows with cCursor
                    // times sCursor.
                    for (int j = 0; j < milkyWayCache.sCursor; j++)
                    {
                        if (clusterPool[i].seedKey == selfDatas[j].seedKey)
                        {
                            flag = true;
                            break;
                        }
                    }
                }
                if (i <= top10Num || flag || clusterPool[i].num >= 1000)
                {
                    AddLevelIndex(0, i);
                }
                else if (i <= top100Num || clusterPool[i].num >= 40)
                {
                    AddLevelIndex(1, i);
                }
                else if (i <= top1000Num || clusterPool[i].num >= 5)
                {
                    AddLevelIndex(2, i);
                }
            }
        }
    }

    /// <summary>
    /// Offsets x and z to start at 0, clamps them to [0, 12000] and returns hz * 24 + hx, ignoring
    /// y. For example, (-5800, y, 250) gives fx 200 and hx 0, and fz 6250 and hz 12, so the cell is
    /// 288. Callers check the result against the hash size.
    /// </summary>
    public int HashPos(Vector3 pos)
    {
        float fx = pos.x - MIN_X;
        if (fx < 0f)
        {
            fx = 0f;
        }
        if (fx > (MAX_X - MIN_X))
        {
            fx = (MAX_X - MIN_X);
        }
        float fz = pos.z - MIN_Z;
        if (fz < 0f)
        {
            fz = 0f;
        }
        if (fz > (MAX_Z - MIN_Z))
        {
            fz = (MAX_Z - MIN_Z);
        }
        int hx = (int)(fx / HASH_STEP);
        int hz = (int)(fz / HASH_STEP);
        return hz * (int)((MAX_Z - MIN_Z) / HASH_STEP) + hx;
    }

    /// <summary>
    /// Starts each of the 576 cells with 5 slots and doubles a cell's array when it fills. At the
    /// end each array is trimmed to its count, because DetectClusterNearPointOnRay iterates up to
    /// Length.
    /// </summary>
    private void InitSeedHash()
    {
        int hx = (int)((MAX_X - MIN_X) / HASH_STEP);
        int hz = (int)((MAX_Z - MIN_Z) / HASH_STEP);
        int hashSize = hx * hz;
        clusterIndexHash = new int[hashSize][];
        for (int i = 0; i < hashSize; i++)
        {
            clusterIndexHash[i] = new int[5];
        }
        int[] hcur = new int[hashSize];
        int[] hcap = new int[hashSize];
        for (int i = 0; i < hashSize; i++)
        {
            hcap[i] = 5;
        }
        int cCursor = this.milkyWayData.GetClusterContainerByShowMode(this.showMode).cCursor;
        ClusterData[] clusterPool = this.milkyWayData.GetClusterContainerByShowMode(this.showMode).clusterPool;
        for (int i = 1; i < cCursor; i++)
        {
            // Mode 1 skips combat seed keys and mode 2 skips all others, while mode 0 keeps every
            // cluster. Index 0 is skipped by the loop start.
            if ((showMode == 1 && GameDesc.IsCombatModeSeedKey(clusterPool[i].seedKey)) ||
                    (showMode == 2 && !GameDesc.IsCombatModeSeedKey(clusterPool[i].seedKey)))
            {
                continue;
            }
            int hp = HashPos(clusterPool[i].pos);
            if (hp >= 0 && hp < hashSize)
            {
                if (hcur[hp] >= hcap[hp])
                {
                    hcap[hp] = 2 * hcap[hp];
                    System.Array.Resize<int>(ref clusterIndexHash[hp], hcap[hp]);
                }
                if (hcur[hp] < clusterIndexHash[hp].Length && hcur[hp] >= 0)
                {
                    clusterIndexHash[hp][hcur[hp]] = i;
                }
                hcur[hp]++;
            }
        }
        for (int i = 0; i < hashSize; i++)
        {
            if (hcur[i] < hcap[i])
            {
                System.Array.Resize<int>(ref clusterIndexHash[i], hcur[i]);
            }
        }
    }

    /// <summary>
    /// Advances the point by 500 units along the normalized ray direction. If that lands outside
    /// the box, it keeps stepping until it enters the box, for at most 13 steps (6500 units) per
    /// call, which lets a camera outside the box reach it.
    /// </summary>
    private void CalNextRayPoint()
    {
        int num = 0;
        Vector3 normalized = this.rayDetectionState.detectionRay.direction.normalized;
        do
        {
            this.rayDetectionState.pointOnRay += normalized * HASH_STEP;
            if (this.IsRayPointInHashBox())
            {
                break;
            }
        }
        while (num++ < 12);
    }

    private bool IsRayPointInHashBox()
    {
        return Mathf.Abs(this.rayDetectionState.pointOnRay.x) <= MAX_X && Mathf.Abs(this.rayDetectionState.pointOnRay.y) <= MAX_Y && Mathf.Abs(this.rayDetectionState.pointOnRay.z) <= MAX_Z;
    }

    /// <summary>
    /// True only when the point is on or past a face of the box and the ray still points outward. A
    /// point outside the box that is heading inward therefore keeps marching.
    /// </summary>
    private bool IsRayPointGoOutHashBox()
    {
        return this.rayDetectionState.pointOnRay.y >= MAX_Y && this.rayDetectionState.detectionRay.direction.y > 0.0 ||
            this.rayDetectionState.pointOnRay.y <= MIN_Y && this.rayDetectionState.detectionRay.direction.y < 0.0 ||
            this.rayDetectionState.pointOnRay.x >= MAX_X && this.rayDetectionState.detectionRay.direction.x > 0.0 ||
            this.rayDetectionState.pointOnRay.x <= MIN_X && this.rayDetectionState.detectionRay.direction.x < 0.0 ||
            this.rayDetectionState.pointOnRay.z >= MAX_Z && this.rayDetectionState.detectionRay.direction.z > 0.0 ||
            this.rayDetectionState.pointOnRay.z <= MIN_Z && this.rayDetectionState.detectionRay.direction.z < 0.0;
    }

    /// <summary>
    /// Resets hover and target, clears the ray state and then rebuilds the hash and the priority
    /// lists for the current showMode.
    /// </summary>
    private void InitCursorDetector()
    {
        this.earlyEnd = false;
        this.curHoverClusterIndex = 0;
        this.curTargetClusterIndex = 0;
        rayDetectionState.SetNull();
        InitSeedHash();
        InitSelectLevel();
    }

    private void FreeCursorDetector()
    {
        this.clusterIndexHash = null;
        this.selectLevel = null;
        this.lCapacity = null;
        this.lCursor = null;
    }

    /// <summary>
    /// Phase 0 of each cycle casts a fresh ray from the mouse. Each frame runs up to 15 steps,
    /// numbered phase * 15 + i, from 0 to 44. Steps 0 to 2 test priority levels 0 to 2 and end the
    /// cycle early on a hit. The remaining 42 steps test nearby hash cells and then advance along
    /// the ray. For example, phase 1 runs steps 15 to 29. Phase 2 publishes the best hit as the
    /// hover index.
    /// </summary>
    private void MouseHoverCheck()
    {
        int num = Time.frameCount % DETECT_FRAME;
        if (num == 0)
        {
            this.rayDetectionState.SetNull();
            this.rayDetectionState.detectionRay = this.screenCamera.ScreenPointToRay(Input.mousePosition);
            this.rayDetectionState.pointOnRay = this.rayDetectionState.detectionRay.origin;
            this.earlyEnd = false;
        }
        for (int localInnerIndex = 0; localInnerIndex < 15; localInnerIndex++)
        {
            if (this.earlyEnd)
            {
                break;
            }
            int num2 = num * 15 + localInnerIndex;
            // The assignment is intentional: leaving the box both breaks this loop and marks the
            // rest of the cycle as finished.
            if (this.earlyEnd = this.IsRayPointGoOutHashBox())
            {
                break;
            }
            if (num2 < DETECT_FRAME)
            {
                this.DetectHighPriorityCluster(num2);
                this.earlyEnd = (this.rayDetectionState.hitClusterIndex > 0);
            }
            else
            {
                this.DetectClusterNearPointOnRay();
                this.CalNextRayPoint();
            }
        }
        if (num == 2)
        {
            this.curHoverClusterIndex = this.rayDetectionState.hitClusterIndex;
            this.uiCursorView.UpdatePosition();
            this.uiSearchPanel.UpdateSearchCirclePosition();
        }
    }

    private void DetectHighPriorityCluster(int priority)
    {
        for (int i = 0; i < this.lCursor[priority]; i++)
        {
            this.RayHitClusterTest(this.selectLevel[priority][i]);
        }
    }

    /// <summary>
    /// Does nothing when the point is outside the box. It gathers the point's cell and the cells of
    /// points 200 units away in plus and minus x and z, skipping those equal to the centre cell.
    /// For example, with fx 4950 (cell column 9), +200 reaches column 10 and is added, while -200
    /// stays in column 9 and is skipped.
    /// </summary>
    private void DetectClusterNearPointOnRay()
    {
        if (!this.IsRayPointInHashBox())
        {
            return;
        }
        int[] array = this.rayDetectionState.hashDetectedCache;
        int num = array.Length / 2;
        for (int i = 0; i < num; i++)
        {
            array[i] = -1;
        }
        float num2 = 200f;
        Vector3 vector = num2 * Vector3.right;
        Vector3 vector2 = num2 * Vector3.forward;
        Vector3 vector3 = this.rayDetectionState.pointOnRay;
        int num3 = 0;
        array[num3++] = this.HashPos(vector3);
        int num4 = this.HashPos(vector3 + vector);
        if (num4 != array[0])
        {
            array[num3++] = num4;
        }
        num4 = this.HashPos(vector3 - vector);
        if (num4 != array[0])
        {
            array[num3++] = num4;
        }
        num4 = this.HashPos(vector3 + vector2);
        if (num4 != array[0])
        {
            array[num3++] = num4;
        }
        num4 = this.HashPos(vector3 - vector2);
        if (num4 != array[0])
        {
            array[num3++] = num4;
        }
        // A gathered cell is tested only if its id is not found in the second half of the cache.
        // The copy after the loop moves the first half into that second half for the next step.
        for (int i = 0; i < num3; i++)
        {
            bool flag = false;
            for (int j = num; j < array.Length; j++)
            {
                if (array[i] == array[j])
                {
                    flag = true;
                    break;
                }
            }
            if (!flag)
            {
                int num5 = array[i];
                if (num5 >= 0 && num5 < this.clusterIndexHash.Length)
                {
                    int[] array2 = this.clusterIndexHash[num5];
                    for (int k = 0; k < array2.Length; k++)
                    {
                        this.RayHitClusterTest(array2[k]);
                    }
                }
            }
        }
        System.Array.Copy(array, 0, array, num, num);
    }

    /// <summary>
    /// Measures from the camera position to the cluster and takes the cosine between that direction
    /// and the ray. A cluster qualifies only if the cosine is above 0.99989 (roughly 0.85 degrees)
    /// and is better aligned than the current best. If the best is already within 0.99998 (roughly
    /// 0.36 degrees), a farther candidate does not replace it, so among well-aligned clusters the
    /// nearer one is kept.
    /// </summary>
    private void RayHitClusterTest(int clusterIndex)
    {
        Vector3 vector = this.milkyWayData.GetClusterContainerByShowMode(this.showMode).clusterPool[clusterIndex].pos - this.screenCamera.transform.position;
        double magnitude = vector.magnitude;
        double num = Vector3.Dot(this.rayDetectionState.detectionRay.direction.normalized, vector.normalized);
        if (num > 0.9998900294303894 && num > this.rayDetectionState.hitClusterDot)
        {
            if (this.rayDetectionState.hitClusterDot > 0.9999799728393555 && magnitude > this.rayDetectionState.hitClusterDis)
            {
                return;
            }
            this.rayDetectionState.HitCluster(clusterIndex, magnitude, num);
        }
    }

    private void InputCheck()
    {
        // The down and up positions pass through the same WorldToScreenPoint call. A release more
        // than 3 units away from the press (squared distance above 9) counts as a drag and is
        // ignored.
        if (Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.Mouse2))
        {
            downScreenPos = screenCamera.WorldToScreenPoint(Input.mousePosition);
        }
        if (Input.GetKeyUp(KeyCode.Mouse0))
        {
            Vector2 upScreenPos = screenCamera.WorldToScreenPoint(Input.mousePosition);
            if ((downScreenPos - upScreenPos).sqrMagnitude > 9f)
            {
                return;
            }
            bool flag = false;
            // A release more than 0.5 s after the first click starts a new sequence. For example,
            // releases over cluster 42 at t = 10.0 and t = 10.3 form a double-click, while a
            // release at t = 11.0 counts as a new first click.
            if (Time.time - this.clicktime > this.clickdelay)
            {
                this.clicked = 0f;
            }
            this.clicked += 1f;
            if (this.clicked == 1f)
            {
                this.firstClickClusterIndex = this.curHoverClusterIndex;
                this.clicktime = Time.time;
            }
            if (this.clicked > 1f && Time.time - this.clicktime <= this.clickdelay)
            {
                this.secondClickClusterIndex = this.curHoverClusterIndex;
                this.clicked = 0f;
                if (this.secondClickClusterIndex == this.firstClickClusterIndex)
                {
                    flag = true;
                }
                else if (this.secondClickClusterIndex == -1)
                {
                    this.OnBlankClick();
                }
            }
            // On a double-click over a cluster, the cursor goes to the high level, the camera view
            // target moves to that cluster, and it becomes the target.
            if (flag)
            {
                if (this.secondClickClusterIndex > 0)
                {
                    this.uiCursorView.level = UIMilkyWayCursorView.Level.high;
                    this.CameraController.SetViewTarget(this.milkyWayData.GetClusterContainerByShowMode(this.showMode).clusterPool[this.secondClickClusterIndex].pos);
                    this.curTargetClusterIndex = this.curHoverClusterIndex;
                }
            }
            else if (this.firstClickClusterIndex > 0)
            {
                if (this.curHoverClusterIndex != this.curTargetClusterIndex)
                {
                    VFAudio.Create("ui-click-1", null, Vector3.zero, true);
                    this.uiCursorView.level = UIMilkyWayCursorView.Level.mid;
                    this.curTargetClusterIndex = this.curHoverClusterIndex;
                }
            }
            else
            {
                this.OnBlankClick();
            }
        }
        else if (Input.GetKeyUp(KeyCode.Mouse1))
        {
            this.OnBlankClick();
        }
        else if (Input.GetKeyUp(KeyCode.Mouse2))
        {
            Vector2 upScreenPos = screenCamera.WorldToScreenPoint(Input.mousePosition);
            if ((downScreenPos - upScreenPos).sqrMagnitude > 9f)
            {
                return;
            }
            // A middle-click pans to the hovered cluster if there is one. Otherwise it pans to
            // where the mouse ray meets the galactic plane.
            this.GetCurHoverCluster(out ClusterData clusterPlayer);
            if (!clusterPlayer.IsNull())
            {
                this.CameraController.LookAt(clusterPlayer.pos);
            }
            else
            {
                Ray mouseRay = this.screenCamera.ScreenPointToRay(Input.mousePosition);
                Vector3 origin = mouseRay.origin;
                Vector3 normalized = mouseRay.direction.normalized;
                // Intersects the mouse ray with the plane y = 0. The camera pans there only if the
                // point is within 6000 of the origin, because 36000000 is 6000 squared.
                if (origin.y != 0.0 && normalized.y != 0.0)
                {
                    float distance = -origin.y / normalized.y;
                    if (distance > 0.0)
                    {
                        Vector3 vector3 = origin + normalized * distance;
                        if (vector3.sqrMagnitude < 36000000.0)
                        {
                            this.CameraController.LookAt(vector3);
                        }
                    }
                }
            }
        }
        // Refreshed after every non-drag path, so selection changes appear in the same frame.
        this.uiCursorView.UpdatePosition();
        this.uiSearchPanel.UpdateSearchCirclePosition();
    }

    /// <summary>
    /// Clears the target and lowers the cursor view to the low level. Right-click releases, blank
    /// left-clicks, and some double-click sequences call it.
    /// </summary>
    public void OnBlankClick()
    {
        this.curTargetClusterIndex = 0;
        this.uiCursorView.level = UIMilkyWayCursorView.Level.low;
    }

    /// <summary>
    /// The button's int argument is ignored; any exit click resumes the game.
    /// </summary>
    public void OnClickExit(int i)
    {
        DSPGame.ResumeGameFromMilkyWay();
    }

    /// <summary>
    /// Builds labels right away when the cache already holds own cluster data. Otherwise it asks
    /// the logic to fetch the data. CreateSelfClusterName is also subscribed to
    /// onUpdateAllUserDataPlayer in _OnInit.
    /// </summary>
    private void InitClusterNameObj()
    {
        if (this.milkyWayCache.sCursor > 0)
        {
            this.CreateSelfClusterName();
        }
        else
        {
            DSPGame.milkyWayLogic.AsyncGetSelfClusterData();
        }
    }

    /// <summary>
    /// Destroys all existing labels and allocates three arrays of sCursor slots. Every own cluster
    /// gets a mode-0 label, plus a mode-1 label for a non-combat seed or a mode-2 label for a
    /// combat seed. Each label is instantiated from the prefab under the prefab's parent. The
    /// cluster index of every label in the current mode is added to priority level 0, so own
    /// clusters are tested first. This needs selectLevel to exist already, and AddLevelIndex
    /// ignores duplicates.
    /// </summary>
    public void CreateSelfClusterName()
    {
        if (clusterNames != null)
        {
            for (int i = 0; i < clusterNames.Length; i++)
            {
                if (clusterNames[i] != null)
                {
                    clusterNames[i]._Destroy();
                }
            }
        }
        if (clusterNames1 != null)
        {
            for (int i = 0; i < clusterNames1.Length; i++)
            {
                if (clusterNames1[i] != null)
                {
                    clusterNames1[i]._Destroy();
                }
            }
        }
        if (clusterNames2 != null)
        {
            for (int i = 0; i < clusterNames2.Length; i++)
            {
                if (clusterNames2[i] != null)
                {
                    clusterNames2[i]._Destroy();
                }
            }
        }
        clusterNames = null;
        clusterNames1 = null;
        clusterNames2 = null;
        clusterNames = new UIMilkyWayClusterName[this.milkyWayCache.sCursor];
        clusterNames1 = new UIMilkyWayClusterName[this.milkyWayCache.sCursor];
        clusterNames2 = new UIMilkyWayClusterName[this.milkyWayCache.sCursor];
        for (int i = 0; i < this.milkyWayCache.sCursor; i++)
        {
            int mode = GameDesc.IsCombatModeSeedKey(this.milkyWayCache.selfDatas[i].seedKey) ? 2 : 1;
            UIMilkyWayClusterName uImilkyWayClusterName = GameObject.Instantiate<UIMilkyWayClusterName>(this.clusterNamePrefab, this.clusterNamePrefab.transform.parent);
            uImilkyWayClusterName._Create();
            uImilkyWayClusterName.uiMilkyWay = this;
            uImilkyWayClusterName.clusterPlayer = this.milkyWayCache.selfDatas[i];
            uImilkyWayClusterName.showMode = 0;
            this.clusterNames[i] = uImilkyWayClusterName;
            this.clusterNames[i]._Init(null);
            this.clusterNames[i]._Open();
            // clusterIndex is read after _Init, so the label has been initialised when its index
            // is added to level 0.
            if (showMode == 0)
            {
                AddLevelIndex(0, this.clusterNames[i].clusterIndex);
            }

            if (mode == 1)
            {
                UIMilkyWayClusterName uImilkyWayClusterName1 = GameObject.Instantiate<UIMilkyWayClusterName>(this.clusterNamePrefab, this.clusterNamePrefab.transform.parent);
                uImilkyWayClusterName1._Create();
                uImilkyWayClusterName1.uiMilkyWay = this;
                uImilkyWayClusterName1.clusterPlayer = this.milkyWayCache.selfDatas[i];
                uImilkyWayClusterName1.showMode = 1;
                this.clusterNames1[i] = uImilkyWayClusterName1;
                this.clusterNames1[i]._Init(null);
                this.clusterNames1[i]._Open();
                if (showMode == 1)
                {
                    AddLevelIndex(0, this.clusterNames1[i].clusterIndex);
                }
            }
            else if (mode == 2)
            {
                UIMilkyWayClusterName uImilkyWayClusterName2 = GameObject.Instantiate<UIMilkyWayClusterName>(this.clusterNamePrefab, this.clusterNamePrefab.transform.parent);
                uImilkyWayClusterName2._Create();
                uImilkyWayClusterName2.uiMilkyWay = this;
                uImilkyWayClusterName2.clusterPlayer = this.milkyWayCache.selfDatas[i];
                uImilkyWayClusterName2.showMode = 2;
                this.clusterNames2[i] = uImilkyWayClusterName2;
                this.clusterNames2[i]._Init(null);
                this.clusterNames2[i]._Open();
                if (showMode == 2)
                {
                    AddLevelIndex(0, this.clusterNames2[i].clusterIndex);
                }
            }
        }
    }
}
