/*
 * Orbits the camera around a sphere of radius planetRadius using longitude and latitude in degrees
 * and altitude in world units. Each Calculate adds rotate, move and zoom input to the Wanted
 * values, clamps only the wanted altitude, eases the current values toward them with Lerp.Tween,
 * and builds a pose that stands altitude units out from the surface point, tilted by
 * pitchByAltCurve. ToWanted snaps current values to wanted ones and recalculates, and SyncByTarget
 * aims the coordinates at a world direction. weight scales all input; below 0.0001 Calculate
 * returns early and the previous pose stays.
 */
using System;
using UnityEngine;

public class GraticulePoser : CameraPoser {

    public float longitude;

    public float latitude;

    public float altitude;

    [NonSerialized]
    public float longitudeWanted;

    [NonSerialized]
    public float latitudeWanted;

    [NonSerialized]
    public float altitudeWanted;

    public bool lockCursor;

    [Range(-4f, 4f)]
    public float mouseRotateXSens = 1f;

    [Range(-4f, 4f)]
    public float mouseRotateYSens = 1f;

    [Range(0.005f, 1f)]
    public float damp = 0.1f;

    /// <summary>
    /// The limits scale with the radius: at radius 200, altitude stays between 40 and 460.
    /// </summary>
    public float altitudeMin {
        get {
            return this.planetRadius * 0.2f;
        }
    }

    public float altitudeMax {
        get {
            return this.planetRadius * 2.3f;
        }
    }

    public float planetRadius = 200f;

    public float normalFov = 40f;

    [NonSerialized]
    public float weight = 1f;

    public AnimationCurve pitchByAltCurve = AnimationCurve.Constant(0f, 1f, 0f);

    public void ResetVars() {
        this.longitude = this.longitudeWanted = 0f;
        this.latitude = this.latitudeWanted = 0f;
        this.altitude = this.altitudeWanted = 70f;
    }

    public override void Init() {
        ResetVars();
    }

    public void SyncByTarget(Vector3 tar, Vector3 fwd) {
        tar.Normalize();
        this.altitude = 70f;
        this.altitudeWanted = 80f;
        // Longitude comes from the horizontal angle of the normalized direction and latitude from
        // asin of its height, so (0,1,0) gives latitude 90. Altitude starts at 70 with a wanted
        // value of 80, so the camera eases out by 10 units after the snap.
        this.longitude = this.longitudeWanted = -(Mathf.Atan2(tar.x, -tar.z) * Mathf.Rad2Deg);
        this.latitude = this.latitudeWanted = (Mathf.Asin(tar.y) * Mathf.Rad2Deg);
        // If the forward of the rotation that Maths.SphericalRotation gives for tar faces away
        // from fwd, the view is flipped over the pole: latitude is reflected past plus or minus 90
        // and longitude turned 180, so latitude 30 becomes 150.
        if (Vector3.Dot(Maths.SphericalRotation(tar, 0f) * Vector3.forward, fwd) < 0f) {
            if (this.latitude > 0f) {
                this.latitude = 180f - this.latitude;
                this.longitude += 180f;
            }
            else {
                this.latitude = -180f - this.latitude;
                this.longitude += 180f;
            }
            this.longitudeWanted = this.longitude;
            this.latitudeWanted = this.latitude;
        }
    }

    public void SetDefault() {
        this.longitude = this.longitudeWanted = 0f;
        this.latitude = this.latitudeWanted = 0f;
        this.altitude = this.altitudeWanted = 70f;
    }

    public void ToWanted() {
        this.longitude = this.longitudeWanted;
        this.latitude = this.latitudeWanted;
        this.altitude = this.altitudeWanted;
        Calculate();
    }

    public override void Calculate() {

        if (weight < 0.0001f) {
            return;
        }

        float deltaLon = 0f;
        float deltaLat = 0f;
        float deltaAlt = 0f;

        // realAlt is altitude in planet radii, clamped to 0..3. KofA speeds up input with height:
        // 1 at one radius, about 1.9 at 2.5 radii. K divides longitude input by cos(latitude),
        // floored at 0.35 (so at most about 2.86 times), and its sign flips past plus or minus 90
        // so a horizontal drag keeps its screen direction after going over a pole.
        float realAlt = Mathf.Clamp(altitude / planetRadius, 0f, 3f);
        float KofA = Mathf.Pow(Mathf.Clamp(realAlt, 0.1f, 2.5f), 0.7f);
        float KCos = Mathf.Cos(latitude * Mathf.Deg2Rad);
        float K = 1f / Mathf.Clamp(Mathf.Abs(KCos), 0.35f, 1f) * Mathf.Sign(KCos);

        if (VFInput._cameraRTSRotateButton.pressing && !VFInput.inFullscreenGUI) {
            deltaLon = VFInput.mouseMoveAxis.x * 2.4f * this.mouseRotateXSens * GameCamera.camRotSensX * KofA * K * this.weight;
            deltaLat = VFInput.mouseMoveAxis.y * -2.4f * this.mouseRotateYSens * GameCamera.camRotSensY * KofA * this.weight;
        }
        if (!VFInput.shift && !VFInput.control) {
            deltaLon += VFInput._moveRight.value * -0.3f * this.mouseRotateXSens * GameCamera.camRotSensX * KofA * K * this.weight;
            deltaLon += VFInput._moveLeft.value * 0.3f * this.mouseRotateXSens * GameCamera.camRotSensX * KofA * K * this.weight;
            deltaLat += VFInput._moveForward.value * 0.3f * this.mouseRotateYSens * GameCamera.camRotSensY * KofA * this.weight;
            deltaLat += VFInput._moveBackward.value * -0.3f * this.mouseRotateYSens * GameCamera.camRotSensY * KofA * this.weight;
        }
        // Zoom is scaled by planetRadius, so one step covers the same share of any sphere; the
        // -1.5 factor flips the sign of the summed zoom values.
        deltaAlt = VFInput.inFullscreenGUI ? 0f : (((VFInput._cameraZoomIn + VFInput._cameraZoomOut) * GameCamera.camZoomSens * this.planetRadius * -1.5f) * this.weight);

        this.longitudeWanted += deltaLon;
        this.latitudeWanted += deltaLat;
        this.altitudeWanted += deltaAlt;
        // Only altitude is clamped; longitude and latitude accumulate without bounds, which is how
        // latitude can pass 90 and flip K.
        this.altitudeWanted = Mathf.Clamp(this.altitudeWanted, this.altitudeMin, this.altitudeMax);
        // All three values ease at the same damp * 100 rate.
        this.longitude = Lerp.Tween(this.longitude, this.longitudeWanted, this.damp * 100f);
        this.latitude = Lerp.Tween(this.latitude, this.latitudeWanted, this.damp * 100f);
        this.altitude = Lerp.Tween(this.altitude, this.altitudeWanted, this.damp * 100f);

        float p_x = latitude;
        float p_y = longitude;
        float p_z = 0;
        float p2_x = latitude;
        float p2_y = longitude;
        float p2_z = 0;
        // The pitch tilt comes from realAlt, which uses the altitude from before this frame's
        // tween.
        float p3_x = pitchByAltCurve.Evaluate(realAlt);
        float p3_y = 0;
        float p3_z = 0;

        Quaternion q1 = Quaternion.Euler(p_x, p_y, p_z);
        Quaternion q2 = Quaternion.Euler(p2_x, p2_y, p2_z) * Quaternion.Euler(p3_x, p3_y, p3_z);

        // The surface point at this latitude and longitude, plus altitude back along the tilted
        // rotation. With zero pitch the camera sits radius plus altitude from the center, for
        // example 200 + 70 = 270.
        Vector3 resPos = q1 * new Vector3(0f, 0f, -planetRadius) + q2 * new Vector3(0f, 0f, -altitude);
        this.cameraPose = new CameraPose(resPos, q2, normalFov, near, far);
    }

}
