/*
 * Places one on-screen marker for an incoming Dark Fog assault whose target is either a ground
 * base or a space hive. The marker slides sideways toward the attack's bearing relative to the
 * player or camera and shows the distance. _OnInit picks the target from data and caches game data
 * and sector. UpdateTrans computes the marker offset, the distance label and the guide line's end
 * point, and returns false once no units are incoming, which makes _OnLateUpdate free the spot. A
 * click toggles a lasting guide line, and hovering shows it for a moment unless a click just
 * turned it off.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using NGPT;

public class UIDarkFogAssaultSpot : ManualBehaviour
{
    public UIDarkFogAssaultTip assaultTip;

    public RectTransform rectTrans;

    public Image spotImage;

    public Text distText;

    public UIButton spotButton;

    public Tweener tweener;

    private DFGBaseComponent targetBase;

    private EnemyDFHiveSystem targetHive;

    public TrackerGizmo guideLine;

    /// <summary>
    /// Persistent guide-line switch, flipped by each click on the spot button.
    /// </summary>
    private bool _show_guide_lines;

    /// <summary>
    /// Hides the hover guide line after a click turned lines off while the pointer is still on the
    /// button; cleared once the pointer leaves.
    /// </summary>
    private bool _tmp_disable_hover_guide_lines;

    private GameData gameData;

    private SpaceSector sector;

    private float _position;

    /// <summary>
    /// Set by the owning tip when it opens this spot and cleared in _OnClose; the tip destroys any
    /// spot whose flag is false.
    /// </summary>
    public bool update_flag;

    /// <summary>
    /// Smoothed bearing to the target in degrees, eased toward the new angle each frame unless an
    /// immediate update snaps it.
    /// </summary>
    private float track_dir;

    /// <summary>
    /// Target position in the frame of gameData.relativePos and relativeRot, used as the guide
    /// line's end point.
    /// </summary>
    private Vector3 track_end_rpos = Vector3.zero;

    public float position
    {
        get
        {
            return _position;
        }
        set
        {
            _position = value;
            // Rounding keeps the marker on whole units horizontally; the vertical offset is fixed
            // at -44.
            rectTrans.anchoredPosition = new Vector2(Mathf.Round(_position), -44f);
        }
    }

    protected override void _OnCreate()
    {

    }

    protected override void _OnDestroy()
    {

    }

    protected override bool _OnInit()
    {
        // Either target kind is accepted; any other data makes init fail.
        if (data is DFGBaseComponent)
        {
            targetBase = data as DFGBaseComponent;
            targetHive = null;
            gameData = targetBase.groundSystem.gameData;
            sector = gameData.spaceSector;
            return true;
        }
        if (data is EnemyDFHiveSystem)
        {
            targetBase = null;
            targetHive = data as EnemyDFHiveSystem;
            gameData = targetHive.gameData;
            sector = gameData.spaceSector;
            return true;
        }
        return false;
    }

    protected override void _OnFree()
    {
        targetBase = null;
        targetHive = null;
        gameData = null;
        sector = null;
    }
    protected override void _OnRegEvent()
    {
        spotButton.onClick += OnSpotClick;
    }

    protected override void _OnUnregEvent()
    {
        spotButton.onClick -= OnSpotClick;
    }

    protected override void _OnOpen()
    {
        // Snapping avoids a newly opened spot sweeping in from a stale bearing.
        UpdateTrans(immediate: true);
    }

    protected override void _OnClose()
    {
        _tmp_disable_hover_guide_lines = false;
        update_flag = false;
        CloseGuideLine();
    }

    protected override void _OnLateUpdate()
    {
        // No valid target or no incoming units left, so the spot frees itself.
        if (!UpdateTrans())
        {
            _Free();
            return;
        }

        if (!spotButton._isPointerEnter)
        {
            _tmp_disable_hover_guide_lines = false;
        }

        // Hover overrides the toggle: with the pointer on the button, lines show unless the last
        // click turned them off.
        bool b = _show_guide_lines;
        if (spotButton._isPointerEnter)
        {
            b = !_tmp_disable_hover_guide_lines;
        }

        if (b)
        {
            OpenGuideLine();
            return;
        }

        CloseGuideLine();
    }

    public void OpenGuideLine()
    {
        Vector3 vector = rectTrans.position;
        Vector3 vector2 = UIRoot.instance.overlayCanvas.worldCamera.WorldToScreenPoint(vector);
        Ray ray = GameCamera.main.ScreenPointToRay(vector2);
        Vector3 from = ray.GetPoint(4.5f);
        Vector3 to = track_end_rpos;
        // The first call creates and opens the gizmo; later calls only move its ends and refresh
        // by hand, since autoRefresh is off.
        if (guideLine == null)
        {
            guideLine = TrackerGizmo.Create(1, from, to);
            guideLine.autoRefresh = false;
            guideLine.multiplier = 1.5f;
            guideLine.alphaMultiplier = 0.4f;
            guideLine.width = 0.15f;
            guideLine.color = Configs.builtin.gizmoColors[3];
            guideLine.spherical = false;
            guideLine.Open();
        }
        else
        {
            guideLine.startPoint = from;
            guideLine.endPoint = to;
            guideLine.ManualRefresh();
        }
    }

    public void CloseGuideLine()
    {
        if (guideLine != null)
        {
            guideLine.Close();
            // Nulling lets the next OpenGuideLine create a fresh gizmo.
            guideLine = null;
        }
    }

    public bool UpdateTrans(bool immediate = false)
    {
        VectorLF3 relativePos = gameData.relativePos;
        Quaternion relativeRot = gameData.relativeRot;
        Vector3 vector = Vector3.zero;
        Vector3 position = gameData.mainPlayer.position;
        Vector3 vector2 = Vector3.up;
        Vector3 vector3 = Vector3.forward;
        double num = 0.0;
        float b = 1f;
        bool result = false;
        if (targetBase != null && targetBase.id > 0)
        {
            PlanetFactory groundSystem = targetBase.groundSystem.factory;
            VectorLF3 vectorLF = targetBase.currentIncomingAssaultingUnitPos;
            // The unit position is planet-local: rotate by the planet's runtime rotation, add its
            // universe position, then map it into the relative frame.
            VectorLF3 vectorLF2 = groundSystem.planet.uPosition + Maths.QRotateLF(groundSystem.planet.runtimeRotation, vectorLF);
            vector = Maths.QInvRotateLF(relativeRot, vectorLF2 - relativePos);
            Vector3 vector4 = Maths.QInvRotateLF(groundSystem.planet.runtimeRotation, gameData.mainPlayer.uPosition - groundSystem.planet.uPosition);
            float magnitude = (float)vectorLF.magnitude;
            float magnitude2 = vector4.magnitude;
            float magnitude3 = GameCamera.main.transform.position.magnitude;
            vector4 = vector4.normalized * magnitude;
            // Surface arc on a sphere of the unit's radius: half the chord over the radius is the
            // sine of half the angle; e.g. chord 200 at radius 200 gives 2·asin(0.5)·200 ≈ 209.
            float f = Mathf.Asin(Mathf.Clamp01((vector4 - (Vector3)vectorLF).magnitude / 2f / magnitude)) * 2f * magnitude;
            float num2 = magnitude2 - magnitude;
            // Distance joins the surface arc and the height difference like a right triangle.
            num = Mathf.Sqrt(f * f + num2 * num2);
            float value = magnitude3 - magnitude;
            // Player height 60 to 200 above the unit radius ramps 0 to 1, camera height 150 to 300
            // likewise, and globe view forces 1; the largest weight tilts the up vector from the
            // player's toward the camera's.
            float value2 = Mathf.Clamp01((num2 - 60f) / 140f);
            float value3 = Mathf.Clamp01((value - 150f) / 150f);
            float value4 = ((UIGame.viewMode == EViewMode.Globe) ? 1f : 0f);
            float num3 = ((value2 > value3) ? value2 : value3);
            num3 = ((num3 > value4) ? num3 : value4);
            vector2 = Vector3.Slerp(gameData.mainPlayer.transform.up, GameCamera.main.transform.up, num3);
            position = Vector3.Lerp(position, GameCamera.main.transform.position, value4);
            // In globe view b magnifies the bearing offset, growing with camera height; e.g.
            // camera 300 above the radius gives b = 1 + 1.5 + 3 = 5.5.
            b = 1f + value4 * (1.5f + Mathf.Max(0f, value / 100f));
            vector3 = GameCamera.main.transform.forward;
            track_end_rpos = vector;
            if (targetBase.currentIncomingAssaultingUnitCount > 0)
            {
                result = true;
            }
        }
        else if (targetHive != null)
        {
            // Hive units are already in universe coordinates; the camera gives the frame and
            // distance is a straight line from the player.
            VectorLF3 currentIncomingAssaultingUnitUPos = targetHive.currentIncomingAssaultingUnitUPos;
            vector = Maths.QInvRotateLF(relativeRot, currentIncomingAssaultingUnitUPos - relativePos);
            vector2 = GameCamera.main.transform.up;
            vector3 = GameCamera.main.transform.forward;
            num = (currentIncomingAssaultingUnitUPos - gameData.mainPlayer.uPosition).magnitude;
            track_end_rpos = vector;
            if (targetHive.currentIncomingAssaultingUnitCount > 0)
            {
                result = true;
            }
        }
        if (result)
        {
            // Forward is made perpendicular to up so LookRotation gets an orthonormal frame; Atan2
            // of x over z in that frame is the bearing, 0 ahead and ±180 behind.
            vector3 = Vector3.Cross(Vector3.Cross(vector2, vector3).normalized, vector2);
            Vector3 vector5 = Maths.QInvRotate(Quaternion.LookRotation(vector3, vector2), vector - position);
            float num4 = Mathf.Atan2(vector5.x, vector5.z) / (float)Math.PI  * 180f;
            track_dir = ((!immediate) ? Lerp.TweenAngle(track_dir, num4, 15f) : num4);
            // Wrap to -180..180, scale to -1..1, then multiply by b.
            float num5 = (Mathf.Repeat(track_dir + 180f, 360f) - 180f) / 180f * b;
            float num6 = Mathf.Abs(num5);
            // Piecewise curve, continuous at 0.3 and mapping 1 to 1: small offsets are stretched
            // 2.5 times, larger ones use a flat slope; e.g. 0.2 becomes 0.5, and 0.5 becomes
            // 0.5/0.7·0.25+0.643 ≈ 0.821.
            num6 *= 2.5f;
            if (num6 > 0.75f)
            {
                num6 /= 2.5f;
                num6 /= 0.7f;
                num6 *= 0.25f;
                num6 += 0.6428571f;
            }
            num5 = Mathf.Pow(num6, 0.8f) * Mathf.Sign(num5);
            num5 *= 420f;
            // b above 1 can push past the range, hence the clamp to ±420.
            num5 = Mathf.Clamp(num5, -420f, 420f);
            this.position = num5;
            // Metres below 8000, then /40000 as AU (two decimals below 399999, one below 1680000),
            // then /2400000 as ly; e.g. 500000 shows 12.5AU.
            if (num < 8000.0)
            {
                distText.text = $"{num:0}m";
            }
            else if (num < 399999.0)
            {
                distText.text = $"{num / 40000.0:0.00}AU";
            }
            else if (num < 1680000.0)
            {
                distText.text = $"{num / 40000.0:0.0}AU";
            }
            else if (num < 2.4e+7)
            {
                distText.text = $"{num / 2400000.0:0.00}ly";
            }
            else
            {
                distText.text = $"{num / 2400000.0:0.0}ly";
            }
        }
        return result;
    }

    private void OnSpotClick(int obj)
    {
        // Turning the toggle off also suppresses the hover line until the pointer leaves, so the
        // click visibly hides it.
        if (!(_show_guide_lines = !_show_guide_lines))
        {
            _tmp_disable_hover_guide_lines = true;
            return;
        }

        _tmp_disable_hover_guide_lines = false;
    }
}
