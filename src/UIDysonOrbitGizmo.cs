/*
 * Draws a single Dyson orbit ring. _OnCreate clones the line and swarm-area materials so that each
 * gizmo can be tinted and sized on its own, then fills the line with a unit circle. The index,
 * radius, rotation and state setters write straight into those clones and the transform, so they
 * must not be used before _OnCreate has run. _OnDestroy frees the clones.
 */
using System;
using UnityEngine;

public class UIDysonOrbitGizmo : ManualBehaviour
{
    [SerializeField]
    public UIDysonEditor editor;
    [SerializeField]
    public LineRenderer orbitLine;
    [SerializeField]
    public MeshRenderer swarmArea;
    [NonSerialized]
    public Material orbitMat;
    [NonSerialized]
    public Material swarmAreaMaterial;
    public Color[] orbitColors;
    public Color[] swarmColors;
    public Color[] layerColors;

    private int _index = 0;
    private float _radius;
    private int _state = 0;
    bool closing;

    public float degree;
    public float inclination;
    public int index
    {
        get
        {
            return this._index;
        }
        set
        {
            this._index = value;
            // The stencil reference is offset by 100 and then one more, so index 0 writes 101.
            this.orbitMat.SetInt("_Stencil", 100 + this._index + 1);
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
            this.orbitMat.SetFloat("_Radius", this.radius);
            // The circle is drawn with radius 1, so scaling the transform by radius gives the ring
            // its real size in the scene.
            transform.localScale = Vector3.one * this.radius;
        }
    }
    public double realRadius
    {
        get
        {
            // Scene radius is the real radius times 0.00025, so a realRadius of 4000 gives a
            // radius and local scale of 1.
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
                // The state is wrapped by the palette length, so state 4 with three colours picks
                // colour 1; colour A is the same colour dimmed to 15%.
                this.orbitMat.SetColor("_LineColorA", this.orbitColors[this._state % this.orbitColors.Length] * 0.15f);
                this.orbitMat.SetColor("_LineColorB", this.orbitColors[this._state % this.orbitColors.Length]);
            }
            if (this.swarmColors != null && this.swarmColors.Length != 0)
            {
                this.swarmAreaMaterial.SetColor("_TintColor", this.swarmColors[this._state % this.swarmColors.Length]);
            }
        }
    }

    protected override void _OnCreate()
    {
        // Cloning before reassigning keeps this gizmo's colour and radius changes from reaching
        // other renderers that share the material asset.
        this.orbitMat = UnityEngine.Object.Instantiate<Material>(this.orbitLine.sharedMaterial);
        this.orbitLine.sharedMaterial = this.orbitMat;
        this.orbitMat.SetFloat("_HasDamping", 1f);
        this.swarmAreaMaterial = UnityEngine.Object.Instantiate<Material>(this.swarmArea.sharedMaterial);
        this.swarmArea.sharedMaterial = this.swarmAreaMaterial;
        if (this.orbitLine.positionCount != 60)
        {
            this.orbitLine.positionCount = 60;
        }
        for (int i = 0; i < 60; i++)
        {
            // Sixty points 6 degrees apart cover 0 to 354 degrees of a unit circle in the XZ
            // plane.
            float f = i * 0.017453292f * 6f;
            Vector3 pos = new Vector3(Mathf.Cos(f), 0f, Mathf.Sin(f));
            this.orbitLine.SetPosition(i, pos);
        }
        this.orbitLine.widthMultiplier = 0.1f;
    }

    protected override void _OnOpen()
    {
    }

    protected override void _OnClose()
    {
    }

    protected override void _OnUpdate()
    {
    }

    protected override void _OnDestroy()
    {
        // Only the cloned materials are destroyed, and nulling the fields makes a second call do
        // nothing.
        if (this.orbitMat != null)
        {
            UnityEngine.Object.Destroy(this.orbitMat);
            this.orbitMat = null;
        }
        if (this.swarmAreaMaterial != null)
        {
            UnityEngine.Object.Destroy(this.swarmAreaMaterial);
            this.swarmAreaMaterial = null;
        }
    }
}
