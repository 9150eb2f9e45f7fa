/*
 * Drives a free-flying galaxy map camera that orbits a focus point in double-precision
 * coordinates. OnEnable registers the static instance, places the camera at initDir (or at the
 * cluster for the current game's seed) looking at the origin, and seeds pitch and yaw from that
 * view. A caller drives _Update, where CameraControl turns key, mouse pan, zoom and rotate input
 * into wanted focus, distance, pitch and yaw and eases the current values toward them; _LateUpdate
 * then writes camRot and camPos to the transform and sets isMoving. LookAt, LookToCenter and
 * SetViewTarget set the same wanted values from code, and keepPosition and allowInput hold back
 * input until such moves settle.
 */
using System;
using UnityEngine;

public class MilkyWayCamera : MonoBehaviour {
    public Camera cam;

    public float rangeRadius = 12000f;
    public bool isRenderStar = true;
    public bool isRenderNebula = true;
    public bool isMoving;

    public float sqrRangeRadius
    {
        get
        {
            return this.rangeRadius * this.rangeRadius;
        }
    }

    /// <summary>
    /// Set in OnEnable and cleared in OnDisable, so the camera enabled last owns it.
    /// </summary>
    public static MilkyWayCamera instance { get; private set; }

    /// <summary>
    /// Raised from OnPostRender after this camera renders; it is static, so subscribers stay
    /// attached across enable and disable.
    /// </summary>
    public static event System.Action onPostRender;

    void OnEnable() {
        instance = this;

        this.isRenderStar = true;
        this.isRenderNebula = true;

        this.cam = GetComponent<Camera>();
        this.cam.nearClipPlane = 0.1f;

        // initDir is static and zeroed in OnDisable, so each enable falls back to the default
        // start unless it was set in between.
        if (initDir.Equals(VectorLF3.zero)) {
            initDir = new VectorLF3(2213f, 0f, 1381f);
        }
        distWanted = dist = 1.0;
        transform.position = (Vector3)initDir;
        focusPosWanted = focusPos = initDir;
        transform.LookAt(Vector3.zero);

        long clusterSeed = -1L;
        if (!DSPGame.IsMenuDemo && !GameMain.isEnded && GameMain.data != null) {
            clusterSeed = GameMain.data.GetClusterSeedKey();
        }
        // If no cluster index above 0 is found, vector stays zero and the focus falls back to the
        // origin.
        if (clusterSeed != -1L && this.milkyWayData != null) {
            Vector3 vector = Vector3.zero;
            int clusterIndexBySeed = this.milkyWayData.clusterContainer.GetClusterIndexBySeed(clusterSeed);
            if (clusterIndexBySeed > 0) {
                vector = this.milkyWayData.clusterContainer.clusterPool[clusterIndexBySeed].pos;
            }
            this.focusPos = this.focusPosWanted = (VectorLF3)vector;
            initDir = (VectorLF3)vector;
            transform.position = (Vector3)initDir;
            transform.LookAt(Vector3.zero);
        }
        // Unity reports Euler angles as 0..360, so values of 270 and up become negative, for
        // example 350 becomes -10, to fit the plus or minus 85 pitch range.
        float x = transform.rotation.eulerAngles.x;
        if (x >= 270f) {
            x -= 360f;
        }
        this.pitch = this.pitchWanted = x;
        this.yaw = this.yawWanted = transform.rotation.eulerAngles.y;
    }

    void OnDisable() {
        instance = null;
        initDir = (VectorLF3)Vector3.zero;
    }

    public void Init(MilkyWayData data) {
        this.milkyWayData = data;
    }

    public void _Update() {
        this.isNearTarget = IsNearTarget();
        // Vector3.Angle only gives 0..180, so positions with negative z are mirrored to keep
        // angleXZ a full 0..360 azimuth, for example 90 becomes 270; MoveCircularly advances from
        // this value.
        this.angleXZ = Vector3.Angle(Vector3.right, new Vector3(transform.position.x, 0f, transform.position.z));
        if (transform.position.z < 0f) {
            this.angleXZ = 360f - this.angleXZ;
        }
        this.CameraControl();
        this.RefreshCameraFarClip();
    }

    public void _LateUpdate() {
        VectorLF3 vectorLF3 = (VectorLF3)transform.position;
        this.RefreshCameraPose();
        // isMoving is set only when the pose write actually moved the transform and the camera has
        // not yet settled on its target.
        if ((VectorLF3)transform.position != vectorLF3 && !IsNearTarget()) {
            this.isMoving = true;
            return;
        }
        this.isMoving = false;
    }

    private void OnPostRender() {
        System.Action action = MilkyWayCamera.onPostRender;
        if (action == null) {
            return;
        }
        action();
    }

    public void CameraControl() {
        // angleToFocus is tested against the 0.1 degree limit in IsNearTarget.
        angleToFocus = Vector3.Angle((Vector3)focusPosWanted - transform.position, transform.forward);
        // Once everything has settled, a pending LookAt is finished by snapping pitch and yaw and
        // releasing keepPosition, and input is enabled again; this is also what lifts
        // SetViewTarget's lock.
        if (IsNearTarget()) {
            if (keepPosition) {
                ForceToLookAt();
            }
            allowInput = true;
        }
        isCruising = false;
        // Cruise starts only after the roll button has been held past the 0.2 s pressDelay;
        // releasing the button resets the delay.
        if (VFInput._cameraRTSRollButton.pressing) {
            pressDelay -= Time.deltaTime;
            if (allowInput && pressDelay <= 0) {
                isCruising = true;
                MoveCircularly();
                // Passes whether the camera already faces the center: if so, turning uses a fast
                // damping of 90; otherwise the slower cruiseDamping applies and keepPosition is
                // set.
                LookToCenter(IsLookingAtCenter());
            }
        }
        else {
            pressDelay = 0.2f;
        }
        float p_Fwd = 0f;
        float p_Right = 0f;
        float p_Up = 0f;
        float multiMousePan_Right = 0f;
        float multiMousePan_Forward = 0f;
        // Keyboard axes are -1, 0 or +1 and are subtracted below, so the forward key (p_Fwd -1)
        // moves the focus along transform.forward.
        if (allowInput && !keepPosition && !isCruising) {
            if (VFInput._moveForward) {
                p_Fwd--;
            }
            if (VFInput._moveBackward) {
                p_Fwd++;
            }
            if (VFInput._moveLeft) {
                p_Right++;
            }
            if (VFInput._moveRight) {
                p_Right--;
            }
            if (VFInput.milkyWayPanUp) {
                p_Up--;
            }
            if (VFInput.milkyWayPanDown) {
                p_Up++;
            }
            if (VFInput.cameraGeneralPanButton.pressing) {
                // Mouse pan is measured as a share of the screen size, times 13.
                multiMousePan_Right += ((VFInput.mouseMoveAxis.x / Screen.width) * mousePanSen);
                multiMousePan_Forward += ((VFInput.mouseMoveAxis.y / Screen.height) * mousePanSen);
            }
        }
        // Key pan speed grows with distance from the origin: 1 near it, 1 * (1 + 40) = 41 units
        // per call at rangeRadius.
        float realPanSpeed = defaultPanSpeed * (1 + transform.position.magnitude / rangeRadius * maxPanSpeedMultiplier);
        focusPosWanted -= ((VectorLF3)transform.forward.normalized * realPanSpeed * p_Fwd);
        focusPosWanted -= ((VectorLF3)transform.right.normalized * realPanSpeed * p_Right);
        focusPosWanted -= ((VectorLF3)transform.up.normalized * realPanSpeed * p_Up);
        // Within 500 units of the origin (500 squared is 250000) mouse pan speed stays at 800;
        // beyond that it grows linearly. At 6250 units: (5750 / 11500) * 40 = 20, so 800 * 21 =
        // 16800.
        if (transform.position.sqrMagnitude < 250000.0) {
            realMousePanSpeed = defaultMousePanSpeed;
        }
        else {
            float multiMousePan = 1 + ((transform.position.magnitude - 500) / (rangeRadius - 500)) * maxMousePanSpeedMultiplier;
            realMousePanSpeed = defaultMousePanSpeed * multiMousePan;
        }
        focusPosWanted -= ((VectorLF3)transform.right.normalized * multiMousePan_Right * realMousePanSpeed);
        focusPosWanted -= ((VectorLF3)transform.up.normalized * multiMousePan_Forward * realMousePanSpeed);
        // Keeps the wanted focus within 10000 units of the origin.
        if (focusPosWanted.magnitude > 10000.0) {
            focusPosWanted = focusPosWanted.normalized * 10000.0;
        }
        focusPos = Lerp.Tween(focusPos, focusPosWanted, panDamping);

        if (allowInput && !keepPosition) {
            float zoomVar = ((VFInput._cameraZoomIn) + (VFInput._cameraZoomOut)) * GameCamera.camZoomSens;
            if (Mathf.Abs(zoomVar) > 0f) {
                // Zoom scales distWanted by 12^-zoomVar: with zoomVar 0.1 at distance 100, 12^-0.1
                // is about 0.78, a step of about -22. Steps smaller than one unit are raised to
                // plus or minus 1 so zoom does not stall near distMin, then the result is clamped
                // to 1..12000.
                double deltaDist = Math.Pow(12.0, -zoomVar) * this.distWanted - this.distWanted;
                if (deltaDist > 0.0 && deltaDist < 1.0) {
                    deltaDist = 1.0;
                }
                else if (deltaDist < 0.0 && deltaDist > -1.0) {
                    deltaDist = -1.0;
                }
                this.distWanted += deltaDist;
                if (this.distWanted < this.distMin) {
                    this.distWanted = this.distMin;
                }
                else if (this.distWanted > this.distMax) {
                    this.distWanted = this.distMax;
                }
            }
        }
        this.dist = Lerp.Tween(this.dist, this.distWanted, this.distDamping);
        VectorLF3 a = new VectorLF3(0.0, 0.0, -this.dist);

        if (VFInput._cameraRTSRotateButton.pressing && allowInput && !isCruising) {
            this.keepPosition = false;
            // Each mouse axis is clamped in size to 0.2..3 (zero stays zero) and keeps its sign,
            // so tiny moves still turn and fast flicks are capped. Rotating cancels keepPosition
            // and restores the normal damping.
            float mousePitch = Mathf.Abs(VFInput.mouseMoveAxis.y);
            float mouseYaw = Mathf.Abs(VFInput.mouseMoveAxis.x);
            if (mousePitch != 0f) {
                mousePitch = Mathf.Clamp(mousePitch, 0.2f, 3f);
            }
            if (mouseYaw != 0f) {
                mouseYaw = Mathf.Clamp(mouseYaw, 0.2f, 3f);
            }
            mousePitch = Mathf.Sign(VFInput.mouseMoveAxis.y) * mousePitch;
            mouseYaw = Mathf.Sign(VFInput.mouseMoveAxis.x) * mouseYaw;
            this.pitchWanted -= mousePitch * this.pitchSen * GameCamera.camRotSensX;
            this.yawWanted += mouseYaw * this.yawSen * GameCamera.camRotSensY;
            this.realRotDamping = this.rotDamping;
        }
        // ClampAngle unwinds at most one turn, then clamps to plus or minus 85, so the camera
        // never tips over the poles.
        this.pitchWanted = ClampAngle(this.pitchWanted, this.pitchMin, this.pitchMax);
        this.pitch = Lerp.TweenAngle(this.pitch, this.pitchWanted, this.realRotDamping);
        this.yaw = Lerp.TweenAngle(this.yaw, this.yawWanted, this.realRotDamping);
        this.camRot = Quaternion.Euler(pitch, yaw, 0f);
        // While cruising, camPos comes from MoveCircularly. With keepPosition the camera turns in
        // place. Otherwise it sits dist behind the focus along camRot.
        if (!isCruising) {
            if (!keepPosition) {
                this.camPos = this.focusPos + (VectorLF3)(this.camRot * (Vector3)a);
            }
            else {
                this.camPos = (VectorLF3)transform.position;
            }
        }
        // Outside rangeRadius the camera is pulled back toward the focus by the excess, and the
        // distance is recomputed and clamped so the next frame starts from the limited value.
        if (this.camPos.magnitude > this.rangeRadius) {
            this.camPos -= (this.camPos - this.focusPos).normalized * (this.camPos.magnitude - this.rangeRadius);
            distWanted = Vector3.Distance((Vector3)camPos, (Vector3)focusPos);
            distWanted = Mathf.Min(Mathf.Max((float)distWanted, (float)distMin), distMax);
            dist = distWanted;
        }
    }

    public void MoveCircularly() {
        // The horizontal radius is distance * sin(angle from up), and height is kept. The %
        // applies to the step, not to the sum, so angleXZ is not wrapped here; _Update recomputes
        // it from the position each frame. At 60 Hz each step is about 0.067 degrees.
        float distance = transform.position.magnitude;
        float v = Vector3.Angle(Vector3.up, transform.position);
        float flatDist = Mathf.Abs(distance * Mathf.Sin(v * Mathf.Deg2Rad));
        this.angleXZ += this.cruiseAngularVelocity * Time.deltaTime % 360f;
        float x = flatDist * Mathf.Cos(this.angleXZ * Mathf.Deg2Rad);
        float z = flatDist * Mathf.Sin(this.angleXZ * Mathf.Deg2Rad);
        camPos = (VectorLF3)new Vector3(x, transform.position.y, z);
    }

    private float ClampAngle(float angle, float min, float max) {
        if (angle < -360f) {
            angle += 360f;
        }
        if (angle > 360f) {
            angle -= 360f;
        }
        return Mathf.Clamp(angle, min, max);
    }

    public void RefreshCameraFarClip() {
        // The far plane reaches 12000 units beyond the camera's distance from the origin.
        this.cam.farClipPlane = transform.position.magnitude + 12000f;
    }

    public void RefreshCameraPose() {
        transform.rotation = this.camRot;
        transform.position = (Vector3)this.camPos;
    }

    /// <summary>
    /// Ignored while allowInput is false. It focuses on pos at the current distance (clamped), aims
    /// pitch and yaw at it, and sets keepPosition so the camera turns without moving until it
    /// settles.
    /// </summary>
    public void LookAt(Vector3 pos) {
        if (!this.allowInput) {
            return;
        }
        Vector3 vector = pos - transform.position;
        this.focusPos = this.focusPosWanted = (VectorLF3)pos;
        this.distWanted = vector.magnitude;
        this.distWanted = Mathf.Min(Mathf.Max((float)this.distWanted, (float)this.distMin), this.distMax);
        this.dist = this.distWanted;
        // Only the x and y Euler angles of the from-forward rotation are used, so any roll it
        // carries is dropped.
        Quaternion quaternion = Quaternion.FromToRotation(Vector3.forward, vector);
        float x = quaternion.eulerAngles.x;
        if (x >= 270f) {
            x -= 360f;
        }
        this.pitchWanted = x;
        this.yawWanted = quaternion.eulerAngles.y;
        this.realRotDamping = this.rotDamping;
        this.keepPosition = true;
    }

    public void LookToCenter(bool force) {
        // Works the same as LookAt with the origin as target, but ignores allowInput.
        Vector3 cachedPos = new Vector3(0f, 0f, 0f);
        Vector3 vector = cachedPos - transform.position;
        this.focusPos = this.focusPosWanted = (VectorLF3)cachedPos;
        this.distWanted = vector.magnitude;
        this.distWanted = Mathf.Min(Mathf.Max((float)this.distWanted, (float)this.distMin), this.distMax);
        this.dist = this.distWanted;
        Quaternion quaternion = Quaternion.FromToRotation(Vector3.forward, vector);
        float x = quaternion.eulerAngles.x;
        if (x >= 270f) {
            x -= 360f;
        }
        if (force) {
            this.realRotDamping = 90f;
        }
        else {
            this.realRotDamping = this.cruiseDamping;
            this.keepPosition = true;
        }
        this.pitchWanted = x;
        this.yawWanted = quaternion.eulerAngles.y;
    }

    private bool IsNearTarget() {
        double a = (this.focusPos - this.focusPosWanted).sqrMagnitude;
        double b = Math.Abs(this.dist - this.distWanted);
        // Settled means the focus is within 0.2 units (0.04 squared), the distance within 0.01 and
        // the view angle within 0.1 degrees.
        return a < 0.04 && b < 0.01 && this.angleToFocus < 0.1;
    }

    private void ForceToLookAt() {
        this.yaw = this.yawWanted;
        this.pitch = this.pitchWanted;
        this.keepPosition = false;
    }

    private bool IsLookingAtCenter() {
        this.angleToFocus = Vector3.Angle(-transform.position, transform.forward);
        return this.angleToFocus < 0.2f;
    }

    /// <summary>
    /// Works only when the camera is not turning in place and input is allowed; it flies to
    /// distance 1 from pos and blocks input until CameraControl sees the camera settled.
    /// </summary>
    public void SetViewTarget(Vector3 pos) {
        if (!this.keepPosition && this.allowInput) {
            this.focusPosWanted = (VectorLF3)pos;
            this.distWanted = 1.0;
            this.allowInput = false;
        }
    }

    private float mousePanSen = 13f;
    private float defaultPanSpeed = 1f;
    private float defaultMousePanSpeed = 800f;
    private float maxPanSpeedMultiplier = 40f;
    private float maxMousePanSpeedMultiplier = 40f;
    private float panDamping = 16f;
    private float pitchSen = 2f;
    private float yawSen = 3f;
    private float pitchMax = 85f;
    private float pitchMin = -85f;
    private float rotDamping = 20f;
    private float cruiseAngularVelocity = 4f;
    private float cruiseDamping = 5f;
    /// <summary>
    /// OnEnable overwrites both distance defaults with 1.
    /// </summary>
    private double distWanted = 5.0;
    private double distMin = 1.0;
    private float distMax = 12000f;
    private double dist = 10.0;
    private float distDamping = 16f;
    public bool allowInput = true;
    private float pressDelay = 0.2f;

    private VectorLF3 camPos;

    private VectorLF3 focusPos;

    private VectorLF3 focusPosWanted;

    private float realMousePanSpeed;

    private Quaternion camRot;

    private float pitch;

    private float yaw;

    private float pitchWanted;

    private float yawWanted;

    private float realRotDamping;

    public bool keepPosition;
    public bool isCruising;
    public bool isNearTarget;
    public float angleXZ;
    public float angleToFocus;
    public static VectorLF3 initDir;
    public MilkyWayData milkyWayData;
}
