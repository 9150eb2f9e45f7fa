/*
 * Animates an editor preview of a Dyson orbit or layer. Callers set targetRadius and
 * targetRotation, and each _OnUpdate eases realRadius and rotation toward them. It then derives
 * the ascending-node longitude and inclination from the current rotation and redraws the node
 * arrow and the inclination-angle gizmos. A target radius of zero, set directly or through
 * ToClose, hides those gizmos, and the preview closes itself once the eased radius drops to 1 or
 * below. _OnCreate clones the materials so the property setters can recolour and rescale this
 * preview alone, and _OnDestroy releases the clones and the render texture.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class UIDysonOrbitPreview : ManualBehaviour
{
    [SerializeField]
    public UIDysonEditor editor;
    [SerializeField]
    public LineRenderer orbitLine;
    [SerializeField]
    public LineRenderer intersectionLine;
    [SerializeField]
    public LineRenderer eclipticLine;
    [SerializeField]
    public LineRenderer incAngLine;
    [SerializeField]
    public LineRenderer incAngLine2;
    [SerializeField]
    public MeshRenderer layerSphere;
    [SerializeField]
    public MeshFilter sphereMesh;
    [SerializeField]
    public Transform eclipticPlane;
    [SerializeField]
    public MeshRenderer ascNodeArrowGizmoRenderer;
    [SerializeField]
    public Transform ascNodeArrow;
    [SerializeField]
    public LineRenderer ascNodeGuideLine;
    [SerializeField]
    public Material gizmoMat;
    [SerializeField]
    public Texture dashLineTex;
    [SerializeField]
    public Texture arrowTex;

    [NonSerialized]
    public Material orbitMat;
    [NonSerialized]
    public Material dashLineMat;
    [NonSerialized]
    public Material incAngleLineMat;
    [NonSerialized]
    public Material eclipticLineMat;
    [NonSerialized]
    public Material layerMat;

    [Header("Inclination Angle Gizmo Group")]
    [SerializeField]
    public Camera gizmoCam;
    [SerializeField]
    public TextMesh incAng3dText;
    [SerializeField]
    public GameObject incAngGizmoGo;
    [SerializeField]
    public MeshRenderer incAngGizmoRenderer;
    [NonSerialized]
    public Material incAngTextGizmoMat;
    /// <summary>
    /// This is the texture that gizmoCam renders into and that incAngTextGizmoMat displays;
    /// CheckOrCreateRTex creates or replaces it and ReleaseRTex frees it.
    /// </summary>
    public RenderTexture incAngGizmoRT { get; private set; }

    public Color[] orbitColors;
    public Color[] layerColors;

    [Header("Runtime")]
    public float targetRadius;
    public Quaternion targetRotation;
    public float anRadius;
    public float longiAsc;
    public float inclination;
    bool closing;

    private int _index;
    private float _radius;
    private int _state;
    /// <summary>
    /// These are per-second rates: lerpCoef1 feeds the radius tween and lerpCoef2 the rotation
    /// blend, and each is multiplied by Time.deltaTime.
    /// </summary>
    private float lerpCoef1 = 600f;
    private float lerpCoef2 = 16f;
    public float fac;
    /// <summary>
    /// When true, the layer sphere mesh is shown; both _OnOpen and every _OnUpdate apply it.
    /// </summary>
    public bool isLayer = true;

    public int index
    {
        get
        {
            return this._index;
        }
        set
        {
            this._index = value;
            // The orbit line uses stencil 100 + index + 1 while the ecliptic line uses 100 +
            // index, so the two values always differ by one.
            this.orbitMat.SetInt("_Stencil", 100 + this._index + 1);
            this.eclipticLineMat.SetInt("_Stencil", 100 + this._index);
        }
    }
    public float radius
    {
        get
        {
            return this._radius;
        }
        set
        {
            this._radius = value;
            // Both line materials get the same radius, and the transform scale turns the unit
            // circles from _OnCreate into circles of this size.
            this.orbitMat.SetFloat("_Radius", this.radius);
            this.eclipticLineMat.SetFloat("_Radius", this.radius);
            transform.localScale = Vector3.one * this.radius;
        }
    }
    public double realRadius
    {
        get
        {
            // Scene units are real units times 0.00025, so a realRadius of 40000 becomes a radius
            // of 10.
            return this._radius / 0.00025;
        }
        set
        {
            this.radius = (float) (value * 0.00025);
        }
    }
    public Quaternion rotation
    {
        get
        {
            return this.transform.rotation;
        }
        set
        {
            this.transform.rotation = value;
            // The quaternion is also passed to the orbit material as a Vector4 in x, y, z, w
            // order.
            this.orbitMat.SetVector("_Rotation", new Vector4(value.x, value.y, value.z, value.w));
        }
    }
    public int state
    {
        get
        {
            return this._state;
        }
        set
        {
            this._state = value;
            if (this.orbitColors != null && this.orbitColors.Length != 0)
            {
                // Every orbit-coloured part uses the same wrapped index, so state 7 with four
                // colours picks colour 3; colour A on both lines is that colour dimmed to 15%.
                this.orbitMat.SetColor("_LineColorA", this.orbitColors[this._state % this.orbitColors.Length] * 0.15f);
                this.orbitMat.SetColor("_LineColorB", this.orbitColors[this._state % this.orbitColors.Length]);
                this.eclipticLineMat.SetColor("_LineColorA", this.orbitColors[this._state % this.orbitColors.Length] * 0.15f);
                
                this.eclipticLineMat.SetColor("_LineColorB", this.orbitColors[this._state % this.orbitColors.Length]);
                dashLineMat.SetColor("_TintColor", this.orbitColors[this._state % this.orbitColors.Length]);
                incAngleLineMat.SetColor("_TintColor", this.orbitColors[this._state % this.orbitColors.Length]);
                incAngTextGizmoMat.SetColor("_TintColor", this.orbitColors[this._state % this.orbitColors.Length]);
            }
            if (this.layerColors != null && this.layerColors.Length != 0)
            {
                // layerMat exists only when a layer sphere was assigned at creation, hence this
                // extra null check.
                if(layerMat != null)
                {
                    layerMat.SetColor("_TintColor", this.layerColors[this._state % this.layerColors.Length]);
                }
            }
        }
    }

    protected override void _OnCreate()
    {
        this.orbitMat = UnityEngine.Object.Instantiate<Material>(this.orbitLine.sharedMaterial);
        this.orbitLine.sharedMaterial = this.orbitMat;
        this.orbitMat.SetFloat("_HasDamping", 0f);
        this.orbitMat.SetFloat("_Multiplier", 15f);

        // orbitLine already holds its clone at this point, so the ecliptic material is a copy of
        // orbitMat with its settings; only damping and the multiplier are then changed.
        this.eclipticLineMat = UnityEngine.Object.Instantiate<Material>(this.orbitLine.sharedMaterial);
        this.eclipticLine.sharedMaterial = this.eclipticLineMat;
        this.eclipticLineMat.SetFloat("_HasDamping", 0f);
        this.eclipticLineMat.SetFloat("_Multiplier", 5f);

        // Each gizmo material is a separate clone of gizmoMat so tint, texture and tiling stay
        // apart; the two inclination lines share one clone, as do the intersection and guide
        // dashed lines.
        incAngleLineMat = UnityEngine.Object.Instantiate(gizmoMat);
        incAngLine.sharedMaterial = incAngleLineMat;
        incAngLine2.sharedMaterial = incAngleLineMat;

        dashLineMat = UnityEngine.Object.Instantiate<Material>(gizmoMat);
        dashLineMat.SetTexture("_MainTex", dashLineTex);
        // Tiling the texture ten times along U repeats the dash pattern along each dashed line.
        dashLineMat.SetTextureScale("_MainTex", new Vector2(10f, 1f));
        intersectionLine.sharedMaterial = dashLineMat;
        ascNodeGuideLine.sharedMaterial = dashLineMat;

        Material matArrrow = UnityEngine.Object.Instantiate<Material>(gizmoMat);
        matArrrow.SetTexture("_MainTex", arrowTex);
        this.ascNodeArrowGizmoRenderer.sharedMaterial = matArrrow;

        incAngTextGizmoMat = UnityEngine.Object.Instantiate(gizmoMat);
        incAngTextGizmoMat.SetFloat("_Multiplier", 1.2f);
        incAngGizmoRenderer.sharedMaterial = incAngTextGizmoMat;

        if (layerSphere != null)
        {
            // The layer sphere gets a mesh built from resource data, and the temporary MeshData is
            // freed once the Mesh has been filled.
            MeshData meshData = MeshData.LoadFromResource("Dyson Sphere/MeshDatas/dyson-grid-nogrid");
            Mesh mesh = new Mesh();
            meshData.FillMesh(mesh);
            meshData.Free();
            sphereMesh.mesh = mesh;
            this.layerMat = UnityEngine.Object.Instantiate<Material>(this.layerSphere.sharedMaterial);
            this.layerSphere.sharedMaterial = this.layerMat;
        }
        if (this.orbitLine.positionCount != 60)
        {
            this.orbitLine.positionCount = 60;
        }
        if (this.eclipticLine.positionCount != 60)
        {
            this.eclipticLine.positionCount = 60;
        }

        if (this.incAngLine.positionCount != 61)
        {
            this.incAngLine.positionCount = 61;
        }
        if (this.incAngLine2.positionCount != 30)
        {
            this.incAngLine2.positionCount = 30;
        }

        if (this.intersectionLine.positionCount != 2)
        {
            this.intersectionLine.positionCount = 2;
        }

        if (ascNodeGuideLine.positionCount != 2)
        {
            ascNodeGuideLine.positionCount = 2;
        }
        for (int i = 0; i < 60; i++)
        {
            float f = i * 0.017453292f * 6f;
            Vector3 pos = new Vector3(Mathf.Cos(f), 0f, Mathf.Sin(f));
            this.orbitLine.SetPosition(i, pos);
            this.eclipticLine.SetPosition(i, pos);
            // Points 15 and 45 lie at 90 and 270 degrees, so the intersection line is a diameter
            // of the unit circle along the Z axis.
            if (i == 15)
                this.intersectionLine.SetPosition(0, pos);
            if (i == 45)
                this.intersectionLine.SetPosition(1, pos);
        }
        this.eclipticLine.widthMultiplier = 0.08f;
        this.orbitLine.widthMultiplier = 0.15f;
        this.intersectionLine.widthMultiplier = 0.1f;
        this.incAngLine.widthMultiplier = 0.05f;
        // This call needs incAngTextGizmoMat, created above, because it assigns the render texture
        // to that material.
        CheckOrCreateRTex();
    }

    protected override void _OnOpen()
    {
        closing = false;
        // Opening starts the preview at zero radius and with no rotation, so it grows and turns
        // toward its targets over the following updates.
        realRadius = 0f;
        rotation = Quaternion.identity;
        ascNodeArrow.gameObject.SetActive(true);
        ascNodeGuideLine.gameObject.SetActive(true);
        incAngGizmoGo.gameObject.SetActive(true);
        incAngLine.gameObject.SetActive(true);
        incAngLine2.gameObject.SetActive(true);
        eclipticPlane.gameObject.SetActive(true);
        eclipticLine.gameObject.SetActive(true);
        sphereMesh.gameObject.SetActive(this.isLayer);
        
    }

    protected override void _OnClose()
    {
        closing = false;
        targetRadius = 0f;
        realRadius = 0f;
        // The targets are cleared as well, so a later update does not ease back toward the
        // previous orbit.
        rotation = this.targetRotation = Quaternion.identity;

        ascNodeArrow.gameObject.SetActive(false);
        incAngGizmoGo.gameObject.SetActive(false);
        incAngLine.gameObject.SetActive(false);
        incAngLine2.gameObject.SetActive(false);
        ascNodeGuideLine.gameObject.SetActive(false);
        eclipticPlane.gameObject.SetActive(false);
        eclipticLine.gameObject.SetActive(false);
        

    }

    protected override void _OnUpdate()
    {
        // closing is recomputed each frame from the target alone, so raising targetRadius above
        // zero brings the gizmos back even after ToClose.
        closing = targetRadius == 0f;
        sphereMesh.gameObject.SetActive(this.isLayer);
        ascNodeArrow.gameObject.SetActive(!closing);
        ascNodeGuideLine.gameObject.SetActive(!closing);
        incAngGizmoGo.gameObject.SetActive(!closing);
        realRadius = Lerp.Tween (realRadius, targetRadius, lerpCoef1 * Time.deltaTime);
        // The blend factor is capped at 0.99 so a long frame cannot land on the target in one
        // step; at 60 fps it is 16/60, about 0.27.
        float t =  lerpCoef2 * Time.deltaTime;
        if(t > 0.99f)
            t = 0.99f;
        rotation = Quaternion.Lerp(rotation, targetRotation, t);
        eclipticLine.transform.localScale = this.transform.localScale;
        eclipticPlane.localScale = this.transform.localScale * 2f;
        this.intersectionLine.widthMultiplier = this.transform.localScale.x * 0.01f;
        this.ascNodeGuideLine.widthMultiplier = this.transform.localScale.x * 0.01f;
        // The longitude comes from the yaw, so a yaw of 90 gives 270. Euler z lies in 0 to 360, so
        // any positive z becomes 360 minus z: a z of 330 gives an inclination of 30.
        longiAsc = 360 - rotation.eulerAngles.y;
        inclination = rotation.eulerAngles.z > 0.0000001 ? 360f - rotation.eulerAngles.z : rotation.eulerAngles.z;
        // Both gizmo updates read the radius, longiAsc and inclination just set, so they must run
        // after those lines.
        UpdateAscNodeGizmos();
        UpdateIncAngGizmos();

        // realRadius is in real units, so the preview closes once the eased radius is within 1
        // real unit of zero.
        if(closing && realRadius <= 1f)
        {
            _Close();
        }
    }

    protected override void _OnDestroy()
    {
        ReleaseRTex();
        if (this.orbitMat != null)
        {
            UnityEngine.Object.Destroy(this.orbitMat);
            this.orbitMat = null;
        }
        if (this.eclipticLineMat != null)
        {
            UnityEngine.Object.Destroy(this.eclipticLineMat);
            this.eclipticLineMat = null;
        }
        if (incAngleLineMat != null)
        {
            UnityEngine.Object.Destroy(incAngleLineMat);
            incAngleLineMat = null;
        }
        if (dashLineMat != null)
        {
            UnityEngine.Object.Destroy(dashLineMat);
            dashLineMat = null;
        }
        if (incAngTextGizmoMat != null)
        {
            UnityEngine.Object.Destroy(incAngTextGizmoMat);
            incAngTextGizmoMat = null;
        }
    }

    /// <summary>
    /// ToClose only sets targets; _OnUpdate then shrinks the preview and calls _Close when the
    /// radius is small enough.
    /// </summary>
    public void ToClose()
    {
        closing = true;
        targetRadius = 0f;
        
        targetRotation = Quaternion.identity;
        
    }

    public void UpdateIncAngGizmos()
    {
        // Three points on the orbit sphere at longitude longiAsc plus 90 degrees. ascending lies
        // on the ecliptic, degend is raised by the full inclination and halfInclination by half of
        // it. For an inclination of 30, their heights are 0, radius·sin 15 and radius·sin 30.
        Vector3 ascending = new Vector3(-radius * Mathf.Sin(Mathf.Deg2Rad * (longiAsc + 90f)), 0f, radius * Mathf.Cos(Mathf.Deg2Rad * (longiAsc + 90f)));
        Vector3 halfInclination = new Vector3(-radius * Mathf.Cos(Mathf.Deg2Rad * inclination / 2f) * Mathf.Sin(Mathf.Deg2Rad * (longiAsc + 90f)),
            radius * Mathf.Sin(Mathf.Deg2Rad * inclination / 2f)
            , radius * Mathf.Cos(Mathf.Deg2Rad * inclination / 2f) * Mathf.Cos(Mathf.Deg2Rad * (longiAsc + 90f)));

        Vector3 degend = new Vector3(-radius * Mathf.Cos(Mathf.Deg2Rad * inclination) * Mathf.Sin(Mathf.Deg2Rad * (longiAsc + 90f)),
                    radius * Mathf.Sin(Mathf.Deg2Rad * inclination)
                    , radius * Mathf.Cos(Mathf.Deg2Rad * inclination) * Mathf.Cos(Mathf.Deg2Rad * (longiAsc + 90f)));
        
        // The 61-point arc is built as two slerped halves that meet at halfInclination at index
        // 30, with the exact end points at indices 0 and 60.
        incAngLine.SetPosition(0, ascending);
        incAngLine.SetPosition(60, degend);
        for (int i = 1; i < 60; i++)
        {
            Vector3 pos;
            if (i < 30)
            {
                pos = Vector3.Slerp(ascending, halfInclination, i / 29f);
            }
            else if (i == 30)
            {
                pos = halfInclination;
            }
            else
            {
                pos = Vector3.Slerp(halfInclination, degend, (i - 30) / 29f);
            }
            this.incAngLine.SetPosition(i, pos);
        }
        this.incAngLine.widthMultiplier = this.transform.localScale.x * 0.01f;

        // The small angle marker sits at the node direction giz_vec0. A sideways offset of 6% of
        // the radius is rotated about giz_vec0 from 0 to minus the inclination, then projected
        // back onto the sphere.
        Vector3 giz_vec0 = new Vector3(-radius * Mathf.Sin(Mathf.Deg2Rad * longiAsc), 0f, radius * Mathf.Cos(Mathf.Deg2Rad * longiAsc));
        Vector3 giz_vec1 = Vector3.Cross(giz_vec0, Vector3.up).normalized;
        Vector3 giz_vec2 = Vector3.zero;
        for (int j = 0; j < 30; j++)
        {
            float f = -((float)j / 29f) * inclination;
            Vector3 pos = giz_vec0 + Quaternion.AngleAxis(f, giz_vec0) * giz_vec1 * radius * 0.06f;
            pos = pos.normalized * radius;
            this.incAngLine2.SetPosition(j, pos);
            // The middle sample, j = 14, gives the mid-angle offset, and the label is later placed
            // twice that far out from the node.
            if (j == 14)
            {
                giz_vec2 = pos - giz_vec0;
            }
        }
        this.incAng3dText.text = this.inclination.ToString("0.0") + "°";

        incAngGizmoGo.transform.position = giz_vec0 + 2f * giz_vec2;
        // The label faces the horizontal direction of the screen camera's position, and its scale
        // is 4% of its distance from the camera controller, so it keeps a similar on-screen size.
        incAngGizmoGo.transform.forward = new Vector3(editor.screenCamera.transform.position.x, 0f, editor.screenCamera.transform.position.z);
        float dis = Vector3.Distance(editor.cameraController.transform.position, incAngGizmoGo.transform.position) * 0.04f;
        incAngGizmoGo.transform.localScale = new Vector3(dis, dis, dis);
        this.incAngLine2.widthMultiplier = this.transform.localScale.x * 0.01f;
    }

    public void UpdateAscNodeGizmos()
    {
        // The arrow sits 15% beyond the largest orbit, converted to scene units, so a
        // maxOrbitRadius of 40000 gives 11.5.
        anRadius = (float)(1.15f * editor.selection.viewDysonSphere.maxOrbitRadius * 0.00025);
        // vec0 is the node on this orbit and vec1 is the same direction at the arrow radius; the
        // dashed guide line joins the two.
        Vector3 vec0 = new Vector3(-radius * Mathf.Sin(Mathf.Deg2Rad * longiAsc), 0f, radius * Mathf.Cos(Mathf.Deg2Rad * longiAsc));
        Vector3 vec1 = new Vector3(-anRadius * Mathf.Sin(Mathf.Deg2Rad * longiAsc), 0f, anRadius * Mathf.Cos(Mathf.Deg2Rad * longiAsc));
        ascNodeArrow.rotation = Quaternion.Euler(90f, 0f, longiAsc);
        ascNodeArrow.position = vec1;
        // The arrow's size follows the compass scale at one eightieth of it.
        ascNodeArrow.localScale = editor.compass.transform.localScale / 80f;
        ascNodeGuideLine.SetPosition(0, vec0);
        ascNodeGuideLine.SetPosition(1, vec1);
    }

    public void ReleaseRTex()
    {
        if(incAngGizmoRT != null)
        {
            // Release frees the GPU memory before the object is destroyed, and nulling the field
            // lets CheckOrCreateRTex build a new texture.
            incAngGizmoRT.Release();
            UnityEngine.Object.Destroy(incAngGizmoRT);
            incAngGizmoRT = null;
        }
        
    }

    public void CheckOrCreateRTex()
    {
        // A new 200 by 200 texture is made when none exists or when its width or height differs
        // from Screen.height. Any old one is released and destroyed first, and the camera and text
        // material are pointed at the new texture.
        if(incAngGizmoRT == null || incAngGizmoRT.width != Screen.height || incAngGizmoRT.height != Screen.height)
        {
            if (incAngGizmoRT != null)
            {
                incAngGizmoRT.Release();
                UnityEngine.Object.Destroy(incAngGizmoRT);
            }
            incAngGizmoRT = new RenderTexture(200, 200, 24, RenderTextureFormat.ARGBHalf);
            incAngGizmoRT.antiAliasing = 4;
            incAngGizmoRT.useMipMap = true;
            gizmoCam.targetTexture = incAngGizmoRT;
            incAngTextGizmoMat.SetTexture("_MainTex", incAngGizmoRT);
        }
    }
}
