/*
 * Camera posers that each compute a CameraPose for a game camera, mostly from mouse, zoom or
 * joystick input eased toward "wanted" values, or from the pose of another poser. RTSPoser and
 * ThirdPersonPoser orbit the pose of a target poser at a yaw, pitch and distance. SailPoser orbits
 * a player position in a relative frame and adjusts distance, field of view and near plane for
 * warping. ShakeFXPoser and SphereCollisionPoser move their own transform and copy fov, near and
 * far from prevPoser, which must be assigned before Calculate runs. SmoothFollowPoser eases its
 * transform toward a followed Transform.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class RTSPoser : CameraPoser
{
    /// <summary>
    /// When useGlobal is true, nothing is reset and the current yaw, pitch and distance carry over.
    /// </summary>
    public void ResetVars()
    {
        if (!useGlobal)
        {
            this.yaw = (this.yawWanted = this.yawBegin);
            this.pitchCoef = (this.pitchCoefWanted = this.pitchCoefBegin);
            this.distCoef = (this.distCoefWanted = this.distCoefBegin);
            // Uses distCoef linearly, while Calculate squares it, so the first Calculate after a
            // reset can change dist even with no input.
            this.dist = Mathf.Lerp(this.distMin, this.distMax, this.distCoef);
            this.pitch = Mathf.Lerp(this.pitchMinCurve.Evaluate(this.distCoef), this.pitchMaxCurve.Evaluate(this.distCoef), this.pitchCoef);
        }
    }

    /// <summary>
    /// Resets, then re-derives only the yaw from the live camera's rotation relative to the target
    /// pose, so taking over the view keeps the current heading; pitch and distance come from the
    /// begin values.
    /// </summary>
    public void Sync()
    {
        this.ResetVars();
        this.ToWanted();
        // Needs target to be set, unlike Calculate, which falls back to the origin when it is
        // null.
        Quaternion quaternion = Quaternion.Inverse(this.target.cameraPose.rotation) * GameCamera.main.transform.rotation;
        Vector3 eulerAngles = quaternion.eulerAngles;
        eulerAngles.y = Mathf.Repeat(eulerAngles.y, 360f);
        eulerAngles.x = Mathf.Repeat(eulerAngles.x, 360f);
        eulerAngles.z = Mathf.Repeat(eulerAngles.z, 360f);
        // Moves pitch from [0, 360) into (-180, 180]; e.g. 350 becomes -10.
        if (eulerAngles.x > 180f)
        {
            eulerAngles.x -= 360f;
        }
        // A pitch past vertical is reflected and the yaw negated; e.g. x = 120 becomes 60.
        if (eulerAngles.x > 90f)
        {
            eulerAngles.x = 180f - eulerAngles.x;
            eulerAngles.y = -eulerAngles.y;
        }
        if (eulerAngles.x < -90f)
        {
            eulerAngles.x = -180f - eulerAngles.x;
            eulerAngles.y = -eulerAngles.y;
        }
        this.yaw = (this.yawWanted = eulerAngles.y);
        this.Calculate();
    }
    public override void Init()
    {
        this.ResetVars();
    }

    public void ToWanted()
    {
        this.yaw = this.yawWanted;
        this.pitchCoef = this.pitchCoefWanted;
        this.distCoef = this.distCoefWanted;
        this.Calculate();
    }

    public override void Calculate()
    {
        float num = 0f;
        float num2 = 0f;
        // Mouse rotation counts only while the rotate button is held and no fullscreen GUI is
        // open; weight scales both axes.
        if (VFInput._cameraRTSRotateButton.pressing && !VFInput.inFullscreenGUI)
        {
            num += VFInput.mouseMoveAxis.x * 5f * this.mouseRotateXSens * GameCamera.camRotSensX * this.weight;
            num2 += VFInput.mouseMoveAxis.y * 5f * this.mouseRotateYSens * GameCamera.camRotSensY * this.weight;
        }
        this.yawWanted += num;
        this.yawWanted = Mathf.Repeat(this.yawWanted, 360f);
        this.yaw = Lerp.TweenAngle(this.yaw, this.yawWanted, this.damp * 100f);
        float num3 = GameCamera.camZoomSens;
        // Zoom slows near the closest distance: distCoefWanted 0 gives a factor of 0.1, and 0.6 or
        // more gives the full 1.0.
        num3 *= Mathf.Clamp01(this.distCoefWanted * 1.5f + 0.1f);
        this.distCoefWanted -= ((!VFInput.inFullscreenGUI && !this.disableDist) ? ((VFInput._cameraZoomIn + VFInput._cameraZoomOut) * num3) : 0f);
        this.distCoefWanted = Mathf.Clamp01(this.distCoefWanted);
        this.distCoef = Lerp.Tween(this.distCoef, this.distCoefWanted, this.damp * 100f);
        // Squaring the coefficient spends more of the range on close distances; with the defaults,
        // distCoef 0.5 gives 7 + 50 * 0.25 = 19.5.
        this.dist = Mathf.Lerp(this.distMin, this.distMax, this.distCoef * this.distCoef);
        float num4 = this.pitchMinCurve.Evaluate(this.distCoef);
        float num5 = this.pitchMaxCurve.Evaluate(this.distCoef);
        // Dividing by the pitch span turns vertical input into roughly degrees of pitch; with the
        // default -70 and -40 the divisor is 30.1, so 1 unit moves the coefficient about 0.033.
        // The 0.1 avoids dividing by zero when both curves match.
        this.pitchCoefWanted += num2 / (Mathf.Abs(num5 - num4) + 0.1f);
        this.pitchCoefWanted = Mathf.Clamp01(this.pitchCoefWanted);
        this.pitchCoef = Lerp.Tween(this.pitchCoef, this.pitchCoefWanted, this.damp * 100f);
        this.pitch = Mathf.Lerp(this.pitchMinCurve.Evaluate(this.distCoef), this.pitchMaxCurve.Evaluate(this.distCoef), this.pitchCoef);
        Vector3 vector = Vector3.zero;
        Quaternion quaternion = Quaternion.identity;
        if (this.target != null)
        {
            vector = this.target.cameraPose.position;
            quaternion = this.target.cameraPose.rotation;
        }
        // The camera sits dist units back along its own forward axis from the target's pose, so
        // the target point stays centred.
        Quaternion rotation = quaternion * Quaternion.Euler(-this.pitch, this.yaw, 0f);
        Vector3 vector2 = rotation * Vector3.forward;
        Vector3 position = vector - vector2 * this.dist;
        // The fov curve is sampled at pitch / 35 clamped to [0, 1], so any negative pitch, as with
        // the default curves, samples it at 0.
        this.cameraPose = new CameraPose(position, rotation, this.fovPitchCurve.Evaluate(Mathf.Clamp01(this.pitch / 35f)) * this.normalFov, this.near, this.far);
    }

    [Range(-4f, 4f)]
    public float mouseRotateXSens = 1f;

    [Range(-4f, 4f)]
    public float mouseRotateYSens = 1f;

    [Range(0.005f, 1f)]
    public float damp = 0.1f;

    public float distMin = 7f;

    public float distMax = 57f;

    public float normalFov = 60f;

    public AnimationCurve pitchMinCurve = AnimationCurve.Constant(0f, 1f, -70f);

    public AnimationCurve pitchMaxCurve = AnimationCurve.Constant(0f, 1f, -40f);

    public AnimationCurve fovPitchCurve = AnimationCurve.Constant(0f, 1f, 1f);
    public CameraPoser target;

    [Range(-180f, 180f)]
    public float yawBegin;

    [Range(0f, 1f)]
    public float pitchCoefBegin = 0.7f;

    [Range(0f, 1f)]
    public float distCoefBegin = 0.5f;

    [NonSerialized]
    public float yaw;

    [NonSerialized]
    public float pitch;

    [NonSerialized]
    public float dist;

    /// <summary>
    /// Multiplies all mouse rotation.
    /// </summary>
    [NonSerialized]
    public float weight = 1f;

    [NonSerialized]
    public float yawWanted;

    /// <summary>
    /// The coefficients are normalized 0 to 1 positions: pitchCoef between the two pitch curves,
    /// distCoef between distMin and distMax.
    /// </summary>
    public float pitchCoef = 0.7f;

    public float distCoef = 0.5f;

    public float pitchCoefWanted = 0.7f;

    public float distCoefWanted = 0.5f;

    public bool useGlobal;

    public bool lockCursor;

    public bool disableDist;
}
public class SailPoser : CameraPoser
{
    /// <summary>
    /// Returns to the begin distance and an identity orientation; it does not touch targetUPos.
    /// </summary>
    public void ResetVars()
    {
        this.distCoef = (this.distCoefWanted = this.distCoefBegin);
        this.targetURot = (this.targetURotWanted = Quaternion.identity);
    }

    public void Sync()
    {
        this.ResetVars();
        // targetUPos is set here and read by Calculate, which does not update it itself; the
        // camera aims at the animation transform's offset, rotated into the player's orientation.
        this.targetUPos = this.player.uPosition + this.player.uRotation * this.targetAnimationTrans.localPosition;
        // relRot times the camera's local rotation gives the orientation in the same frame in
        // which Calculate undoes relRot, so the first pose matches the current view.
        this.targetURot = (this.targetURotWanted = this.relRot * GameCamera.main.transform.localRotation);
        this.fov = GameCamera.main.fieldOfView;
        this.Calculate();
    }
    public override void Init()
    {
        this.ResetVars();
    }

    public void ToWanted()
    {
        this.distCoef = this.distCoefWanted;
        this.targetURot = this.targetURotWanted;
        this.Calculate();
    }

    public override void Calculate()
    {
        // With no player the previous cameraPose is left unchanged.
        if (this.player == null)
        {
            return;
        }
        float num = 0f;
        float num2 = 0f;
        float aZRollSpeed = 0f;
        float num3 = 0f;
        // Input is ignored while weight is 0.2 or less, so a poser being blended out does not
        // react.
        if (!VFInput.inFullscreenGUI && this.weight > 0.2f)
        {
            if (VFInput._cameraRTSRotateButton.pressing || (UICursor.locked && !VFInput._cameraRTSRollButton.pressing))
            {
                Vector3 v = VFInput.mouseMoveAxis;
                float magnitude = v.magnitude;
                // Quadratic dead zone: below magnitude 0.2 the input is scaled by magnitude
                // squared over 0.04, so 0.1 becomes 0.025, while 0.2 and above pass unchanged.
                if (magnitude < 0.2f)
                {
                    v *= magnitude * magnitude / 0.04f;
                }
                num += v.x * 5f * this.mouseRotateXSens * GameCamera.camRotSensX * this.weight;
                num2 += v.y * 5f * this.mouseRotateYSens * GameCamera.camRotSensY * this.weight;
            }
            if (VFInput._cameraRTSRollButton.pressing)
            {
                Vector3 v2 = VFInput.mouseMoveAxis;
                float magnitude2 = v2.magnitude;
                if (magnitude2 < 0.2f)
                {
                    v2 *= magnitude2 * magnitude2 / 0.04f;
                }
                // The roll button rotates around the view axis instead of the pitch and yaw axes,
                // and with the cursor locked it also suppresses rotation above.
                aZRollSpeed += v2.x * -5f * this.mouseRotateXSens * GameCamera.camRotSensX * this.weight;
            }
            num3 = -(VFInput._cameraZoomIn + VFInput._cameraZoomOut) * 0.35f * GameCamera.camZoomSens * this.weight;
        }
        Vector3 vector = this.targetURot * Vector3.right;
        Vector3 vector2 = this.targetURot * Vector3.up;
        Vector3 vector3 = this.targetURot * Vector3.forward;
        // The angle is the combined input length, and the axis is perpendicular to the input
        // direction in view space, so dragging turns the view freely without a fixed up direction.
        float num4 = Mathf.Sqrt(num * num + num2 * num2);
        if (this.disableRot)
        {
            num4 = 0f;
            aZRollSpeed = 0f;
        }
        if (this.disableDist)
        {
            num3 = 0f;
        }
        if (num4 > 0f)
        {
            Quaternion quaternion = Quaternion.AngleAxis(num4, (vector2 * num - vector * num2).normalized);
            this.targetURotWanted = quaternion * this.targetURotWanted;
        }
        if (aZRollSpeed != 0f)
        {
            Quaternion quaternion2 = Quaternion.AngleAxis(aZRollSpeed, vector3);
            this.targetURotWanted = quaternion2 * this.targetURotWanted;
        }
        // Rotation and distance use damp directly, unlike RTSPoser, which scales its damp by 100.
        this.targetURot = Lerp.Tween(this.targetURot, this.targetURotWanted, this.damp);
        this.distCoefWanted += num3;
        this.distCoefWanted = Mathf.Clamp01(this.distCoefWanted);
        if (this.localPlanet != null)
        {
            // Altitude above the planet surface caps the zoom: the cap is 0.33 up to 50 units, and
            // at 450 units it is 0.33 + 0.5 = 0.83.
            float num5 = (float)(this.targetUPos - this.localPlanet.uPosition).magnitude - this.localPlanet.realRadius;
            float num6 = 1f;
            num6 = 0.33f + Mathf.Max(0f, (num5 - 50f) / 800f);
            this.distCoefWanted = Mathf.Min(this.distCoefWanted, num6);
        }
        if (GameMain.data != null && GameMain.data.guideRunning)
        {
            float num7 = GameMain.data.guideMission.elapseTime;
            // During the guide mission, elapsed time 10 to 30 maps to 0 to 1 and lowers the cap
            // from 1 to 0.3; at 20 the cap is 0.65.
            num7 = Mathf.Clamp01((num7 - 10f) / 20f);
            this.distCoefWanted = Mathf.Min(this.distCoefWanted, Mathf.Lerp(1f, 0.3f, num7));
        }
        this.distCoef = Lerp.Tween(this.distCoef, this.distCoefWanted, this.damp);
        float num8 = this.distCurve.Evaluate(this.distCoef);
        // Warping blends the distance toward 11 along warpDistCurve.
        num8 = Mathf.Lerp(num8, 11f, this.warpDistCurve.Evaluate(this.player.warpState));
        if (this.player.warpState > 0.4f)
        {
            // This runs after the tween, so the reset to 0.1 only takes effect from the next call.
            this.distCoefWanted = 0.1f;
        }
        // warpedInOut trails warpState and is pinned to 1 or 0 at the ends. Mid-warp it is near 0
        // when entering from rest and near 1 when leaving full warp, selecting the in or out fov
        // curve.
        this.warpedInOut = Lerp.Tween(this.warpedInOut, this.player.warpState, 0.7f);
        if (!this.disableFov)
        {
            if (this.player.warpState < 1f && this.player.warpState > 0f)
            {
                float num9 = Mathf.Lerp(this.warpInFovCurve.Evaluate(this.player.warpState), this.warpOutFovCurve.Evaluate(this.player.warpState), this.warpedInOut);
                this.fov = num9;
            }
            else if (this.player.warpState == 1f)
            {
                float b = this.warpInFovCurve.Evaluate(1f);
                this.fov = Lerp.Tween(this.fov, b, this.damp);
                this.warpedInOut = 1f;
            }
            else
            {
                // Outside warp the fov eases back to 55.
                float b2 = 55f;
                this.fov = Lerp.Tween(this.fov, b2, this.damp);
                this.warpedInOut = 0f;
            }
        }
        // The near plane shrinks from 0.2 at rest to 0.001 at full warp.
        this.near = Mathf.Lerp(0.2f, 0.001f, this.player.warpState);
        Vector3 lhs = Maths.QInvRotate(this.relRot, this.targetUPos - this.relPos);
        Quaternion rotation = Quaternion.Inverse(this.relRot) * this.targetURot;
        Vector3 vector4 = rotation * Vector3.up;
        Vector3 vector5 = rotation * Vector3.forward;
        // Positions are in the relPos/relRot frame; the camera sits num8 back along its forward
        // and 0.15 * num8 up, so a distance of 10 gives 1.5 units of lift.
        Vector3 position = lhs - vector5 * num8 + vector4 * num8 * 0.15f;
        if (!this.disablePose)
        {
            // With disablePose set, all state still updates but the pose is not published.
            this.cameraPose = new CameraPose(position, rotation, this.fov, this.near, this.far);
        }
    }

    [Range(-4f, 4f)]
    public float mouseRotateXSens = 1f;

    [Range(-4f, 4f)]
    public float mouseRotateYSens = 1f;

    [Range(0.1f, 100f)]
    public float damp = 10f;

    public float distCoefBegin = 0.2f;

    public float distCoef;

    public float distCoefWanted;

    public AnimationCurve distCurve;

    public AnimationCurve warpDistCurve;

    public AnimationCurve warpInFovCurve;

    public AnimationCurve warpOutFovCurve;

    public Transform targetAnimationTrans;

    [NonSerialized]
    public Player player;

    [NonSerialized]
    public PlanetData localPlanet;

    [NonSerialized]
    public VectorLF3 relPos;

    [NonSerialized]
    public Quaternion relRot;

    [NonSerialized]
    public VectorLF3 targetUPos;

    [NonSerialized]
    public Quaternion targetURot;

    [NonSerialized]
    public Quaternion targetURotWanted;

    [NonSerialized]
    public float weight = 1f;

    public bool disableRot;

    public bool disableDist;

    public bool disableFov;

    public bool disablePose;

    public float warpedInOut;
}
public class ShakeFXPoser : CameraPoser
{
    public override void Calculate()
    {
        // Only rotation shake is applied here; position and lens values come from prevPoser.
        this.ShakeRotate();
        this.fov = this.prevPoser.fov;
        this.near = this.prevPoser.near;
        this.far = this.prevPoser.far;
    }
    public void InduceStress(float stress)
    {
        // A new seed moves the noise sampling to a different track, so each hit shakes
        // differently; trauma adds up but never passes 1.
        this.seed = UnityEngine.Random.value;
        this.trauma = UnityEngine.Mathf.Clamp01(this.trauma + stress);
    }
    public void SetTraumaDirect(float _trauma)
    {
        this.trauma = UnityEngine.Mathf.Clamp01(_trauma);
    }
    private void ShakeTransform()
    {
        // ShakeTransform scales by trauma raised to traumaExponent, while ShakeRotate scales
        // linearly.
        float num = Mathf.Pow(this.trauma, this.traumaExponent);
        base.transform.localPosition += new Vector3(this.maximumTranslationShake.x * (Mathf.PerlinNoise(this.seed, Time.time * this.frequency) * 2f - 1f), this.maximumTranslationShake.y * (Mathf.PerlinNoise(this.seed + 1f, Time.time * this.frequency) * 2f - 1f), this.maximumTranslationShake.z * (Mathf.PerlinNoise(this.seed + 2f, Time.time * this.frequency) * 2f - 1f)) * num;
        this.trauma = Mathf.Clamp01(this.trauma - this.recoverySpeed * Time.deltaTime);
    }
    private void ShakeRotate()
    {
        // Each axis uses its own Perlin offset (seed + 3, 4, 5), remapped to [-1, 1] and scaled by
        // the axis maximum and trauma; e.g. at trauma 0.5 the default 2 degrees gives at most 1
        // degree.
        base.transform.localRotation = Quaternion.Euler(new Vector3(this.maximumAngularShake.x * (Mathf.PerlinNoise(this.seed + 3f, Time.time * this.frequency) * 2f - 1f), this.maximumAngularShake.y * (Mathf.PerlinNoise(this.seed + 4f, Time.time * this.frequency) * 2f - 1f), this.maximumAngularShake.z * (Mathf.PerlinNoise(this.seed + 5f, Time.time * this.frequency) * 2f - 1f)) * this.trauma);
        // Trauma decays linearly per second; at the default 1.5 a full shake fades in about 0.67
        // s.
        this.trauma = Mathf.Clamp01(this.trauma - this.recoverySpeed * Time.deltaTime);
    }
    [Tooltip("相机抖动频率")]
    [SerializeField]
    private float frequency = 25f;
    [Tooltip("相机由抖动状态恢复至平稳状态的速度")]
    [SerializeField]
    private float recoverySpeed = 1.5f;
    [Tooltip("相机在三个轴向进行平移的最大位置； 默认使用旋转方式达到抖动效果； 此参数无效")]
    [SerializeField]
    private Vector3 maximumTranslationShake = Vector3.one * 0.5f;
    [Tooltip("相机在三个方向进行旋转的最大角度； 默认使用旋转方式达到抖动效果； 此参数有效")]
    [SerializeField]
    private Vector3 maximumAngularShake = Vector3.one * 2f;
    [Tooltip("相机抖动强度")]
    [SerializeField]
    private float traumaExponent = 2f;
    private float seed;
    public CameraPoser prevPoser;
    private float trauma;
}
public class SmoothFollowPoser : CameraPoser
{
    private Vector3 smooth_vel = Vector3.zero;
	private Vector3 last_tar_diff = Vector3.zero;
    public bool followPosition = true;
	public float smoothTime=0.05f;
	public float overshot=0.2f;
	public float rotationDamping=5f;
public Transform follow;
public bool followRotation;

public override void Calculate(){
	if(followPosition){
		if(smoothTime>0){
			Vector3 tar_diff = follow.position-transform.position;
			float tar_dist = tar_diff.magnitude;
			Vector3 tar_dir = tar_diff.normalized;

			// The remembered offset only moves toward the current offset by overshot each call,
			// and the target point is the position plus that remembered offset. The lag lets the
			// motion run past the followed point after it stops.
			last_tar_diff = Vector3.Lerp(last_tar_diff,tar_diff,overshot);
			Vector3 overshoot = transform.position+last_tar_diff;

			// No speed cap; smoothTime alone sets the easing.
			transform.position = Vector3.SmoothDamp(transform.position,overshoot,ref smooth_vel,smoothTime,Mathf.Infinity); 
		}
		else transform.position = follow.position;
	}
	// The blend fraction is per frame and clamped to 1; at 5 and 60 fps it is about 0.083.
	if(followRotation)transform.rotation = Quaternion.Slerp(transform.rotation,follow.rotation,Mathf.Clamp01(rotationDamping*Time.deltaTime));
}

}
public class SphereCollisionPoser : CameraPoser
{
    public override void Calculate()
    {
        // Negative soft distances are treated as zero.
        if (this.softDistance < 0f)
        {
            this.softDistance = 0f;
        }
        float num = (this.clampRadius > 0f) ? this.softDistance : 0f;
        // Zeroing the local offset first makes the radius the parent's distance from the world
        // origin, unaffected by the previous call's push.
        base.transform.localPosition = Vector3.zero;
        float num2 = base.transform.position.magnitude;
        float num3 = this.clampRadius;
        float num4 = num2 + num3;
        // Larger root of y² - (r + c)y + (rc - s) = 0. With s = 0 it is max(r, c), a hard floor at
        // clampRadius; with s > 0 the floor is rounded off. For r = c = 10 and s = 4 it gives 12,
        // and for r = 10, c = 12, s = 0 it gives 12.
        float y = (num4 + Mathf.Sqrt(Mathf.Max(0f, num4 * num4 - 4f * (num2 * num3 - num)))) / 2f;
        // Only the distance from the origin changes; the direction is kept.
        base.transform.position = base.transform.position.normalized * y;
        this.fov = this.prevPoser.fov;
        this.near = this.prevPoser.near;
        this.far = this.prevPoser.far;
        // oldR and newR keep the radius before and after the push for inspection.
        this.oldR = num2;
        this.newR = y;
    }
    public CameraPoser prevPoser;
    public float clampRadius;
    public float softDistance;
    [Header("结果调试")]
    public float oldR;
    public float newR;
}
public class ThirdPersonPoser : CameraPoser
{
    public void ResetVars()
    {
        if (!useGlobal)
        {
            this.yaw = (this.yawWanted = this.yawBegin);
            this.pitch = (this.pitchWanted = this.pitchBegin);
            this.EvaluateDist();
        }
    }
    public override void Init()
    {
        this.ResetVars();
    }
    private void EvaluateDist()
    {
        // Pitch position between pitchMin and pitchMax picks the point on the distance curve; with
        // the default constant 0.5 the distance is 10 * distRatio at any pitch.
        float time = Mathf.InverseLerp(this.pitchMin, this.pitchMax, this.pitch);
        float d = this.pitchDistCurve.Evaluate(time);
        this.dist = Mathf.Lerp(this.distMin, this.distMax, d) * this.distRatio;
    }
    public override void Calculate()
    {
        float num = 0f;
        float num2 = 0f;
        // Mouse input needs the rotate button held, while joystick input below is always added.
        if (VFInput._cameraRTSRotateButton.pressing)
        {
            num += VFInput.mouseMoveAxis.x * 5f * this.mouseRotateXSens * GameCamera.camRotSensX * this.weight;
            num2 += VFInput.mouseMoveAxis.y * 5f * this.mouseRotateYSens * GameCamera.camRotSensY * this.weight;
        }
        num += VFInput.camJoystickAxis.x * 2f * this.joystickRotateXSens * this.weight;
        num2 += VFInput.camJoystickAxis.y * 0.5f * this.joystickRotateYSens * this.weight;
        this.yawWanted += num;
        this.pitchWanted += num2;
        this.yawWanted = Mathf.Repeat(this.yawWanted, 360f);
        // Yaw wraps around, but pitch stops at the limits.
        this.pitchWanted = Mathf.Clamp(this.pitchWanted, this.pitchMin, this.pitchMax);
        // damp is a fraction per call, so the easing speed depends on frame rate.
        this.yaw = Mathf.LerpAngle(this.yaw, this.yawWanted, this.damp);
        this.pitch = Mathf.LerpAngle(this.pitch, this.pitchWanted, this.damp);
        this.EvaluateDist();
        Vector3 vector = Vector3.zero;
        Quaternion quaternion = Quaternion.identity;
        if (this.target != null)
        {
            vector = this.target.cameraPose.position;
            quaternion = this.target.cameraPose.rotation;
        }
        Quaternion rotation = quaternion * Quaternion.Euler(-this.pitch, this.yaw, 0f);
        Vector3 vector2 = rotation * Vector3.forward;
        Vector3 position = vector - vector2 * this.dist;
        // fov, near and far are passed through unchanged; this poser only sets position and
        // rotation.
        this.cameraPose = new CameraPose(position, rotation, this.fov, this.near, this.far);
    }
    public CameraPoser target;

    [Range(-180f, 180f)]
    public float yawBegin;

    [Range(-89.9f, 89.9f)]
    public float pitchBegin;

    [Range(-4f, 4f)]
    public float mouseRotateXSens = 1f;

    [Range(-4f, 4f)]
    public float mouseRotateYSens = 1f;

    [Range(-4f, 4f)]
    public float joystickRotateXSens = 1f;

    [Range(-4f, 4f)]
    public float joystickRotateYSens = 1f;

    [Range(0.005f, 1f)]
    public float damp = 0.15f;

    public float pitchMin = -50f;

    public float pitchMax = 50f;

    public float distMin = 5f;

    public float distMax = 15f;

    public AnimationCurve pitchDistCurve = AnimationCurve.Constant(0f, 1f, 0.5f);
    [NonSerialized]
    public float yaw;

    [NonSerialized]
    public float pitch;

    [NonSerialized]
    public float dist;

    [NonSerialized]
    public float weight = 1f;

    [NonSerialized]
    public float yawWanted;

    [NonSerialized]
    public float pitchWanted;

    /// <summary>
    /// When true, ResetVars keeps the current yaw, pitch and distance.
    /// </summary>
    public bool useGlobal;

    public float distRatio = 1f;

    public bool lockCursor;
}
