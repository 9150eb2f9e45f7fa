/*
 * Draws a line between two world points with a LineRenderer, either as a straight two-point
 * segment or as a curve built by slerping between the points, and keeps a shared pool of instances
 * for reuse. Start gives each instance its own material copy, then applies geometry and material
 * once. Later field changes only show after RefreshGeometry or RefreshMaterial, which Update calls
 * when autoRefresh is set and ManualRefresh calls on demand. Both compare the endpoints with the
 * last applied copies and rebuild positions only when they moved. Disabling resets every setting
 * to its default, so a pooled instance comes back clean.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

public class LineGizmo : GizmoBase
{
    public Color color = Color.white;
    public float multiplier = 1f;
    public float alphaMultiplier = 1f;
    public float width = 0.5f;

    public bool spherical = true;
    public bool tiling = true;

    public LineRenderer lineRenderer;
    private Material lineMaterial;

    /// <summary>
    /// Shared by every LineGizmo. An inactive entry counts as free, and a destroyed entry compares
    /// equal to null so its slot can be refilled.
    /// </summary>
    private static List<LineGizmo> pool;

    public bool autoRefresh;

    public int textureIndex;

    public Vector3 startPoint;
    public Vector3 endPoint;

    private Vector3 startPointApp;
    private Vector3 endPointApp;

    public static LineGizmo Create(int texId, Vector3 startPos, Vector3 endPos)
    {
        if (pool == null)
        {
            pool = new List<LineGizmo>(20);
        }
        for (int i = 0; i < pool.Count; i++)
        {
            // A reused gizmo is returned still inactive, because Create does not activate it. Its
            // other settings hold the defaults that Reset wrote in OnDisable.
            if (pool[i] != null && !pool[i].gameObject.activeSelf)
            {
                pool[i].transform.position = Vector3.zero;
                pool[i].textureIndex = texId;
                pool[i].startPoint = startPos;
                pool[i].endPoint = endPos;
                return pool[i];
            }
        }
        // A fresh instance is reset before the caller's values are applied, so any
        // prefab-serialized settings are overwritten with defaults.
        LineGizmo item = Instantiate(Configs.builtin.lineGizmoPrefab, GameGizmo.gizmoGroup);
        item.Reset();
        item.transform.position = Vector3.zero;
        item.textureIndex = texId;
        item.startPoint = startPos;
        item.endPoint = endPos;
        // Fills a slot left by a destroyed gizmo before growing the list.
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
        // A per-instance copy lets tint, texture and scale differ between lines without touching
        // the shared asset; OnDestroy frees it.
        this.lineMaterial = Instantiate(Configs.builtin.lineGizmoMat);
        if (lineRenderer == null)
        {
            this.lineRenderer = GetComponent<LineRenderer>();
            if (lineRenderer == null)
            {
                this.lineRenderer = gameObject.AddComponent<LineRenderer>();
            }
        }
        this.lineRenderer.sharedMaterial = this.lineMaterial;
        this.lineRenderer.shadowCastingMode = ShadowCastingMode.Off;
        this.lineRenderer.receiveShadows = false;
        this.lineRenderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
        this.lineRenderer.useWorldSpace = true;
        InitGeometry();
        RefreshGeometry();
        RefreshMaterial();
    }

    private void OnEnable()
    {
        // On the first enable, OnEnable runs before Start, so lineMaterial is still null here and
        // Start does the initial refresh instead.
        if (this.lineMaterial != null)
        {
            RefreshGeometry();
            RefreshMaterial();
        }
    }

    private void OnDisable()
    {
        Reset();
    }

    public override void Reset()
    {
        base.Reset();
        autoRefresh = false;
        textureIndex = 0;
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
        if (this.lineMaterial != null)
        {
            Destroy(this.lineMaterial);
            this.lineMaterial = null;
        }
    }

    private void Update()
    {
        if (autoRefresh)
        {
            RefreshMaterial();
            // The squared threshold 1e-8 means endpoint moves shorter than 1e-4 units do not
            // rebuild the positions, while material values are pushed every frame.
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
        lineRenderer.textureMode = tiling ? LineTextureMode.Tile : LineTextureMode.Stretch;
        // In tile mode the x scale is 1/width, so width 0.5 gives (2, 1). A width of zero or less
        // falls back to (1, 1) and avoids dividing by zero.
        lineMaterial.mainTextureScale = tiling && width > 0f ? new Vector2(1f / width, 1f) : new Vector2(1f, 1f);
        lineRenderer.startWidth = width;
        lineRenderer.endWidth = width;
    }

    public void RefreshGeometry()
    {
        if (spherical)
        {
            // Uses two segments per degree of angle between the point vectors as seen from the
            // world origin. For example, 10 degrees gives 20 segments and 21 positions, and an
            // angle of 0 is raised to 1 segment, which gives 2 positions.
            int num = Mathf.CeilToInt(Vector3.Angle(startPoint, endPoint) * 2f);
            if (num < 1)
            {
                num = 1;
            }
            lineRenderer.positionCount = num + 1;
            for (int c = 0; c <= num; c++)
            {
                // Slerp blends both direction and length, so the points curve around the world
                // origin instead of running straight.
                lineRenderer.SetPosition(c, Vector3.Slerp(startPoint, endPoint, (float)c / (float)(num)));
            }
        }
        else
        {
            lineRenderer.positionCount = 2;
            lineRenderer.SetPosition(0, startPoint);
            lineRenderer.SetPosition(1, endPoint);
        }
        LineTextureMode tm = tiling ? LineTextureMode.Tile : LineTextureMode.Stretch;
        if(lineRenderer.textureMode != tm)
        {
            lineRenderer.textureMode = tm;
        }
        lineMaterial.mainTextureScale = tiling && width > 0f ? new Vector2(1f / width, 1f) : new Vector2(1f, 1f);
        lineRenderer.startWidth = width;
        lineRenderer.endWidth = width;
        // Records the endpoints just drawn; Update and ManualRefresh compare against these to skip
        // rebuilding an unchanged line.
        startPointApp = startPoint;
        endPointApp = endPoint;
    }

    public void RefreshMaterial()
    {
        // textureIndex is used directly as an index into lineTextures, so it must be within that
        // array's range.
        lineMaterial.mainTexture = Configs.builtin.lineTextures[this.textureIndex];
        lineMaterial.SetColor("_TintColor", this.color);
        lineMaterial.SetFloat("_Multiplier", this.multiplier);
        lineMaterial.SetFloat("_AlphaMultiplier", this.alphaMultiplier);
    }
}
