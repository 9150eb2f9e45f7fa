/*
 * Shows one star on the starmap with its name label and leaves the star's visuals to a cloned
 * UIStarmapStarObject. Each lifecycle call here forwards to the same call on that object. Each
 * late update first lets the object refresh vpos, vdist and vscale. It then uses vpos to project
 * the star to screen, check whether the star is covered, and choose label visibility from the star
 * pin, hover and view state. The display-name event keeps the label text current.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIStarmapStar : ManualBehaviour
{
    public UIStarmap starmap;
    [SerializeField]
    public UIStarmapStarObject objPrefab;
    [SerializeField]
    public UnityEngine.UI.Text nameText;

    [NonSerialized]
    public UIStarmapStarObject starObject;
    public StarData star;

    private GameHistoryData gameHistory;

    [NonSerialized]
    public Vector2 projectedCoord;
    [NonSerialized]
    public bool projected;

    private Camera cam;

    protected override void _OnCreate()
    {
        this.starObject = Instantiate(this.objPrefab, this.objPrefab.transform.parent);
        this.starObject._Create();
    }
    protected override bool _OnInit()
    {
        this.star = (this.data as StarData);
        // The star object gets the same data, so both bind the same StarData.
        this.starObject._Init(data);
        this.cam = starmap.screenCamera;
        this.nameText.text = this.star.displayName;
        return true;
    }
    protected override void _OnDestroy()
    {
        this.starObject._Destroy();
    }
    protected override void _OnFree()
    {
        this.starObject._Free();
        this.star = null;
        this.cam = null;
        this.gameHistory = null;
        this.nameText.text = "";
    }
    protected override void _OnRegEvent()
    {
        this.star.onDisplayNameChange += this.OnStarDisplayNameChange;
    }
    protected override void _OnUnregEvent()
    {
        star.onDisplayNameChange -= this.OnStarDisplayNameChange;
    }
    protected override void _OnOpen()
    {
        this.starObject._Open();
        this.gameHistory = GameMain.history;
    }
    protected override void _OnClose()
    {
        this.starObject._Close();
    }
    protected override void _OnLateUpdate()
    {
        // This runs first so that vpos, vdist and vscale below are this frame's values.
        this.starObject._LateUpdate();
        Vector2 localPoint = Vector2.zero;

        // No projection is done while switching to the galaxy view; localPoint then stays zero, so
        // projectedCoord becomes (0, 0).
        bool flag = !UIStarmap.isChangingToMilkyWay && starmap.WorldPointIntoScreen(this.starObject.vpos, out localPoint);
        RaycastHit raycastHit;
        // The star counts as covered when a ray through its screen point first hits another
        // collider within 200 units.
        if (flag && Physics.Raycast(this.cam.ScreenPointToRay(this.cam.WorldToScreenPoint(this.starObject.vpos)), out raycastHit, 200f, 1048576, QueryTriggerInteraction.Ignore) && raycastHit.collider.gameObject != this.starObject.gameObject)
        {
            flag = false;
        }
        this.projected = flag;
        this.projectedCoord = new Vector2(Mathf.Round(localPoint.x), Mathf.Round(localPoint.y));
        if (flag)
        {
            // With Auto, the label shows while hovered, or when this is the viewed star or star
            // system and the camera is within a distance derived from systemRadius. With Show it
            // always shows. Any other pin shows it only while hovered.
            if (this.gameHistory.GetStarPin(this.star.id) == EPin.Auto)
            {
                flag = starmap.mouseHoverStar == this || ((this.star == starmap.viewStar || this.star == starmap.viewStarSystem) && this.cam.transform.localPosition.magnitude < this.star.systemRadius * 40000.0 * 12.0 * 0.00025);
            }
            else if (this.gameHistory.GetStarPin(this.star.id) == EPin.Show)
            {
                flag = true;
            }
            else
            {
                flag = starmap.mouseHoverStar == this;
            }
        }
        if (flag)
        {
            // vdist over vscale.x is the distance in drawn diameters, at least 1; a value of 30
            // moves the label 8 + 20 = 28 pixels right.
            float num = Mathf.Max(1f, this.starObject.vdist / this.starObject.vscale.x);
            localPoint.x += 8f + 600f / num;
            localPoint.y += 4f;
            this.nameText.rectTransform.anchoredPosition = localPoint;
        }
        this.nameText.gameObject.SetActive(flag && starmap.focusPlanet == null && starmap.focusStar == null);
    }
    private void OnStarDisplayNameChange(StarData obj)
    {
        // Names of other stars are ignored.
        if (this.star == obj)
        {
            this.nameText.text = this.star.displayName;
        }
    }
}
