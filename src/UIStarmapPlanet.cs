/*
 * Shows one planet on the starmap as a thumbnail sphere, an orbit ring and a name label. _OnCreate
 * clones the prefab and builds a 60-point unit circle with its own orbit material. _OnInit binds
 * the PlanetData passed as data, picks a sphere material from the planet's theme and sizes both
 * sphere and ring; _OnFree undoes that material swap. Each late update places sphere and ring
 * relative to the starmap view target and feeds sun direction, rotation and heightmap to the
 * sphere shader. It then projects the sphere to screen to place the label and decides visibility
 * using the planet pin from game history.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIStarmapPlanet : ManualBehaviour
{
    public UIStarmap starmap;
    [SerializeField]
    public GameObject objPrefab;
    [SerializeField]
    public UnityEngine.UI.Text nameText;

    [NonSerialized]
    public GameObject relatedObject;
    public PlanetData planet;

    private GameHistoryData gameHistory;

    public Renderer planetRenderer;
    private LineRenderer orbitRenderer;

    private Material planetMat;
    private Material orbitMat;

    private Material _defMat;

    public Vector2 projectedCoord;
    public bool projected;

    protected override void _OnCreate()
    {
        this.relatedObject = Instantiate(this.objPrefab, this.objPrefab.transform.parent);
        this.planetRenderer = this.relatedObject.GetComponentInChildren<MeshRenderer>(true);
        this.orbitRenderer = this.relatedObject.GetComponentInChildren<LineRenderer>(true);
        // The orbit material is cloned so this planet's shader values do not reach other rings;
        // _OnDestroy destroys the copy.
        this.orbitMat = Instantiate(this.orbitRenderer.sharedMaterial);
        this.orbitRenderer.sharedMaterial = this.orbitMat;
        if (this.orbitRenderer.positionCount != 60)
        {
            this.orbitRenderer.positionCount = 60;
        }
        for (int i = 0; i < 60; i++)
        {
            // This is 6 degrees per step in radians, so the 60 points close a unit circle that the
            // transform later scales to the orbit.
            float num2 = (float)i * 0.017453292f * 6f;
            Vector3 position = new Vector3(Mathf.Cos(num2), 0f, Mathf.Sin(num2));
            this.orbitRenderer.SetPosition(i, position);
        }
    }
    protected override bool _OnInit()
    {
        this.planet = (this.data as PlanetData);
        if (this.planet == null)
        {
            return false;
        }

        // The prefab's material is kept so _OnFree can put it back before it destroys the
        // per-planet copy.
        _defMat = this.planetRenderer.sharedMaterial;
        var theme = LDB.themes.Select(this.planet.theme);
        if (theme != null && theme.thumbMat != null)
        {
            // The style is wrapped by the number of thumbnail materials; with 4 materials, style 6
            // picks index 2. Both branches create a new instance.
            this.planetMat = Instantiate(theme.thumbMat[this.planet.style % theme.thumbMat.Length]);
        }
        else
        {
            this.planetMat = Instantiate(this.planetRenderer.sharedMaterial);
        }
        this.planetRenderer.sharedMaterial = this.planetMat;
        // A moon, which orbits another planet, gets a fixed thin width of 0.1. A planet orbiting
        // the star gets 0.7 times the star's orbit scaler.
        this.orbitRenderer.widthMultiplier = ((this.planet.orbitAroundPlanet == null) ? (0.7f * this.planet.star.orbitScaler) : 0.1f);
        // The sphere's diameter is twice the real radius at the 0.00025 view scale; a radius of
        // 200 gives 0.1.
        this.planetRenderer.transform.localScale = Vector3.one * (float)(this.planet.realRadius * 2.0 * 0.00025);
        this.orbitRenderer.transform.localScale = Vector3.one * (float)(this.planet.orbitRadius * 10.0);
        this.orbitMat.SetFloat("_Radius", this.planet.orbitRadius * 10f);
        this.orbitMat.SetInt("_Stencil", this.planet.index + 101);
        this.nameText.text = this.planet.displayName;
        return true;
    }

    protected override void _OnDestroy()
    {
        Destroy(this.relatedObject);
        Destroy(this.orbitMat);
    }

    protected override void _OnFree()
    {
        this.planet = null;
        gameHistory = null;
        this.nameText.text = "";
        // The default material is restored before planetMat is destroyed, so the renderer is never
        // left on a destroyed material.
        this.planetRenderer.sharedMaterial = _defMat;
        Destroy(this.planetMat);
    }

    protected override void _OnRegEvent()
    {
        // This needs planet to be set already; the handler is removed in _OnUnregEvent through the
        // same field.
        this.planet.onDisplayNameChange += this.OnPlanetDisplayNameChange;
    }
    protected override void _OnUnregEvent()
    {
        this.planet.onDisplayNameChange -= this.OnPlanetDisplayNameChange;
    }

    protected override void _OnOpen()
    {
        this.relatedObject.SetActive(true);
        // gameHistory is fetched here and cleared in _OnFree. _OnLateUpdate reads pins from it, so
        // it must be open first.
        gameHistory = GameMain.history;
    }
    protected override void _OnClose()
    {
        this.relatedObject.SetActive(false);
    }
    protected override void _OnUpdate()
    {
    }
    protected override void _OnLateUpdate()
    {
        Vector3 localPosition = Vector3.zero;
        // The ring is centred on the body being orbited: the parent planet for a moon, otherwise
        // the star.
        if (this.planet.orbitAroundPlanet != null)
        {
            localPosition = (Vector3)((this.planet.orbitAroundPlanet.uPosition - starmap.viewTargetUPos) * 0.00025);
        }
        else
        {
            localPosition = (Vector3)((this.planet.star.uPosition - starmap.viewTargetUPos) * 0.00025);
        }

        Quaternion localRotation = this.planet.runtimeOrbitRotation * Quaternion.Euler(0f, -this.planet.runtimeOrbitPhase, 0f);
        this.orbitRenderer.transform.localPosition = localPosition;
        this.orbitRenderer.transform.localRotation = localRotation;
        this.orbitMat.SetVector("_Position", new Vector4(localPosition.x, localPosition.y, localPosition.z, 1f));
        this.orbitMat.SetVector("_Rotation", new Vector4(localRotation.x, localRotation.y, localRotation.z, localRotation.w));
        // The sun direction is the normalized vector from planet to star; scaling by 0.00025
        // before normalizing does not change it.
        this.planetMat.SetVector("_SunDir", (Vector3)((this.planet.star.uPosition - this.planet.uPosition) * 0.00025).normalized);
        this.planetMat.SetVector("_Rotation", new Vector4(this.planet.runtimeRotation.x, this.planet.runtimeRotation.y, this.planet.runtimeRotation.z, this.planet.runtimeRotation.w));
        this.planetMat.SetTexture("_HeightMap", this.planet.heightmap);

        this.planetRenderer.transform.localPosition = (Vector3)((this.planet.uPosition - starmap.viewTargetUPos) * 0.00025);
        this.planetRenderer.transform.localRotation = this.planet.runtimeRotation;

        Vector2 localPoint = Vector2.zero;
        // While the view switches to the galaxy, nothing is projected, so projected is false and
        // projectedCoord keeps its last value.
        bool flag = !UIStarmap.isChangingToMilkyWay;
        if (flag)
        {
            flag = starmap.WorldPointIntoScreen(this.planetRenderer.transform.position, out localPoint);
            this.projectedCoord = new Vector2(Mathf.Round(localPoint.x), Mathf.Round(localPoint.y));
        }
        this.projected = flag;
        if (flag)
        {
            float magnitude = (starmap.screenCamera.transform.position - this.planetRenderer.transform.position).magnitude;
            // num is the camera distance measured in sphere diameters, at least 1. The label
            // offset 420/num shrinks with it: num = 10 puts the label 5 + 42 = 47 pixels to the
            // right.
            float num = Mathf.Max(1f, magnitude / this.planetRenderer.transform.localScale.x);
            // Past a distance derived from the star's systemRadius, the label is hidden before
            // pins are checked.
            if (magnitude > this.planet.star.systemRadius * 40000.0 * 7.0 * 0.00025)
            {
                flag = false;
            }
            RaycastHit raycastHit;
            // A ray from the camera through the sphere's screen point that first hits a different
            // collider within 100 units means the planet is covered, so the label is hidden.
            if (flag && Physics.Raycast(starmap.screenCamera.ScreenPointToRay(starmap.screenCamera.WorldToScreenPoint(this.planetRenderer.transform.position)), out raycastHit, 100f, 1048576, QueryTriggerInteraction.Ignore) && raycastHit.collider.gameObject != this.planetRenderer.gameObject)
            {
                flag = false;
            }
            // The pin Show forces the label on even when far or covered. Hide shows it only while
            // the mouse hovers this planet. Any other pin keeps the distance and cover result.
            if (this.gameHistory.GetPlanetPin(this.planet.id) == EPin.Show)
            {
                flag = true;
            }
            else if (this.gameHistory.GetPlanetPin(this.planet.id) == EPin.Hide)
            {
                flag = flag && starmap.mouseHoverPlanet == this;
            }
            localPoint.x += 5f + 420f / num;
            localPoint.y += 6f;
            this.nameText.rectTransform.anchoredPosition = localPoint;
        }
        // Labels are also hidden whenever the starmap has a focused planet or star.
        this.nameText.gameObject.SetActive(flag && starmap.focusPlanet == null && starmap.focusStar == null);
    }
    private void OnPlanetDisplayNameChange(PlanetData obj)
    {
        // The event can fire for other planets, so only a matching one updates this label.
        if (planet == obj)
        {
            nameText.text = planet.displayName;
        }
    }
}
