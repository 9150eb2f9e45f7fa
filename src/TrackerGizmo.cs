/*
 * Draws a line between two world points with a LineRenderer, either as a two-point segment or as a
 * slerped curve, and keeps a shared pool of instances for reuse. Start builds the material once,
 * copying the entry of trackerGizmoMats picked by materialIndex; after that only tint, multiplier
 * and alpha multiplier change. Field changes show after RefreshGeometry or RefreshMaterial, called
 * from Update when autoRefresh is set or through ManualRefresh. Both rebuild positions only when
 * an endpoint moved from its last applied value. Disabling resets all settings to their defaults.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

public class TrackerGizmo : GizmoBase
{
    public Color color = Color.white;
    public float multiplier = 1f;
    public float alphaMultiplier = 1f;
    public float width = 0.5f;

    public bool spherical = true;
    public bool tiling = true;

    public LineRenderer trackerRenderer;
    private Material trackerMaterial;

    /// <summary>
    /// Shared by every TrackerGizmo. Inactive entries are handed out again, and destroyed entries
    /// compare equal to null and get refilled.
    /// </summary>
    private static List<TrackerGizmo> pool;

    public bool autoRefresh;

    public int materialIndex;

    public Vector3 startPoint;
    public Vector3 endPoint;

    private Vector3 startPointApp;
    private Vector3 endPointApp;

    public static TrackerGizmo Create(int texId, Vector3 startPos, Vector3 endPos)
    {
        if (pool == null)
        {
            pool = new List<TrackerGizmo>(20);
        }
        for (int i = 0; i < pool.Count; i++)
        {
            // A reused gizmo comes back still inactive. Its material was chosen at its own Start,
            // so the materialIndex set here does not change that material.
            if (pool[i] != null && !pool[i].gameObject.activeSelf)
            {
                pool[i].transform.position = Vector3.zero;
                pool[i].materialIndex = texId;
                pool[i].startPoint = startPos;
                pool[i].endPoint = endPos;
                return pool[i];
            }
        }
        // Reset runs right after Instantiate, before the caller's values are set. Because Start
        // runs later, the materialIndex written below decides which material gets copied.
        TrackerGizmo item = Instantiate(Configs.builtin.trackerGizmoPrefab, GameGizmo.gizmoGroup);
        item.Reset();
        item.transform.position = Vector3.zero;
        item.materialIndex = texId;
        item.startPoint = startPos;
        item.endPoint = endPos;
        for (int i = 0; i < pool.Count; i++)
        {
            if (pool[i] == null)
            {
                pool[i] = item;
                return item;
            }
        }
        pool.Add(item);
        return item;
    }

    private void Start()
    {
        // The index wraps modulo the number of materials; for example, index 5 with 3 materials
        // picks entry 2. The copy belongs to this instance and OnDestroy frees it.
        this.trackerMaterial = Instantiate(Configs.builtin.trackerGizmoMats[materialIndex % Configs.builtin.trackerGizmoMats.Length]);
        if (trackerRenderer == null)
        {
            this.trackerRenderer = GetComponent<LineRenderer>();
            if (trackerRenderer == null)
            {
                this.trackerRenderer = gameObject.AddComponent<LineRenderer>();
            }
        }
        this.trackerRenderer.sharedMaterial = this.trackerMaterial;
        this.trackerRenderer.shadowCastingMode = ShadowCastingMode.Off;
        this.trackerRenderer.receiveShadows = false;
        this.trackerRenderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
        this.trackerRenderer.useWorldSpace = true;
        InitGeometry();
        RefreshGeometry();
        RefreshMaterial();
    }

    private void OnEnable()
    {
        // On the first enable OnEnable runs before Start, so the material is still null here and
        // Start does the initial refresh.
        if (this.trackerMaterial != null)
        {
            RefreshGeometry();
            RefreshMaterial();
        }
    }

    private void OnDisable()
    {
        // Resetting on disable means a pooled instance comes back with default colour, width and
        // flags.
        Reset();
    }

    public override void Reset()
    {
        base.Reset();
        autoRefresh = false;
        materialIndex = 0;
        color = Color.white;
        multiplier = 1f;
        alphaMultiplier = 1f;
        width = 0.5f;
        spherical = true;
        tiling = true;
        startPoint = Vector3.zero;
        endPoint = Vector3.zero;
    }

    private void OnDestroy()
    {
        if (this.trackerMaterial != null)
        {
            Destroy(this.trackerMaterial);
            this.trackerMaterial = null;
        }
    }

    private void Update()
    {
        if (autoRefresh)
        {
            RefreshMaterial();
            // The squared threshold 1e-8 means endpoint moves under 1e-4 units are ignored, while
            // material values are pushed every frame.
            if ((startPoint - startPointApp).sqrMagnitude > 0.00000001f ||
                (endPoint - endPointApp).sqrMagnitude > 0.00000001f)
            {
                RefreshGeometry();
            }
        }
    }

    public void ManualRefresh()
    {
        RefreshMaterial();
        // This threshold is tighter than Update's: 1e-12 squared, so moves down to 1e-6 units
        // trigger a rebuild.
        if ((startPoint - startPointApp).sqrMagnitude > 0.000000000001f ||
            (endPoint - endPointApp).sqrMagnitude > 0.000000000001f)
        {
            RefreshGeometry();
        }
    }

    public void InitGeometry()
    {
        trackerRenderer.textureMode = tiling ? LineTextureMode.Tile : LineTextureMode.Stretch;
        // Tiling sets the x scale to 1/width, so width 0.5 gives (2, 1). A width of zero or less
        // falls back to (1, 1).
        trackerMaterial.mainTextureScale = tiling && width > 0f ? new Vector2(1f / width, 1f) : new Vector2(1f, 1f);
        trackerRenderer.startWidth = width;
        trackerRenderer.endWidth = width;
    }

    public void RefreshGeometry()
    {
        if (spherical)
        {
            // Uses two segments per degree between the point vectors as seen from the world
            // origin; for example, 30 degrees gives 60 segments and 61 positions. Coincident
            // directions are raised to 1 segment.
            int num = Mathf.CeilToInt(Vector3.Angle(startPoint, endPoint) * 2f);
            if (num < 1)
            {
                num = 1;
            }
            trackerRenderer.positionCount = num + 1;
            for (int c = 0; c <= num; c++)
            {
                // Slerp blends both direction and length, so the curve bends around the world
                // origin.
                trackerRenderer.SetPosition(c, Vector3.Slerp(startPoint, endPoint, (float)c / (float)(num)));
            }
        }
        else
        {
            trackerRenderer.positionCount = 2;
            trackerRenderer.SetPosition(0, startPoint);
            trackerRenderer.SetPosition(1, endPoint);
        }
        LineTextureMode tm = tiling ? LineTextureMode.Tile : LineTextureMode.Stretch;
        if(trackerRenderer.textureMode != tm)
        {
            trackerRenderer.textureMode = tm;
        }
        trackerMaterial.mainTextureScale = tiling && width > 0f ? new Vector2(1f / width, 1f) : new Vector2(1f, 1f);
        trackerRenderer.startWidth = width;
        trackerRenderer.endWidth = width;
        // Records the endpoints just drawn; Update and ManualRefresh compare against these to skip
        // an unchanged rebuild.
        startPointApp = startPoint;
        endPointApp = endPoint;
    }

    public void RefreshMaterial()
    {
        // Unlike LineGizmo, this does not set a texture; only the tint and the two multipliers
        // change after Start.
        trackerMaterial.SetColor("_TintColor", this.color);
        trackerMaterial.SetFloat("_Multiplier", this.multiplier);
        trackerMaterial.SetFloat("_AlphaMultiplier", this.alphaMultiplier);
    }
}
