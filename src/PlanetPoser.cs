/*
 * Orbits the camera around a planet by turning a quaternion over the sphere, while also moving a
 * target poser to a point above the surface. Calculate turns a rotate-button drag into a turn
 * about an axis across the drag, a roll-button drag into a turn about the local up axis, and zoom
 * into a wanted distance, then eases current values toward the wanted ones. It writes the surface
 * pose to target and places this camera dist out along that point's tilted up axis. While target
 * is null only the flags and input are handled. ResetVars does nothing when useGlobal is set, so
 * the current values stay.
 */
using System;
using UnityEngine;

public class PlanetPoser : CameraPoser {

    [Range(-4f, 4f)]
    public float mouseRotateXSens = 1f;

    [Range(-4f, 4f)]
    public float mouseRotateYSens = 1f;

    [Range(0.005f, 1f)]
    public float damp = 0.1f;

    /// <summary>
    /// At radius 200: distMin 20, distMax 640, start distance 500, altMax 210.
    /// </summary>
    public float distMin {
        get {
            return this.planetRadius * 0.1f;
        }
    }

    public float distMax {
        get {
            return this.planetRadius * 3.2f;
        }
    }

    public float distBegin {
        get {
            return this.planetRadius * 2.5f;
        }
    }

    public float altMax {
        get {
            return this.planetRadius * 1.05f;
        }
    }

    public float planetRadius = 200f;

    public float normalFov = 60;

    [NonSerialized]
    public float weight = 1f;

    public AnimationCurve altDistCurve = AnimationCurve.Constant(0f, 1f, 0f);

    public AnimationCurve pitchAltCurve = AnimationCurve.Constant(0f, 1f, 0f);

    public bool maxDistanceReached;

    public bool inNearView;

    public CameraPoser target;

    [NonSerialized]
    public Quaternion rotationBegin;

    [NonSerialized]
    public float alt;

    [NonSerialized]
    public float dist;

    [NonSerialized]
    public float distWanted;

    [NonSerialized]
    public Quaternion rotation;

    [NonSerialized]
    public Quaternion rotationWanted;

    public bool useGlobal;
    public bool lockCursor;

    public void ResetVars() {
        if (!this.useGlobal) {
            this.alt = 0f;
            this.dist = this.distWanted = this.distBegin;
            this.rotation = this.rotationWanted = this.rotationBegin;
        }
    }

    public override void Init() {
        ResetVars();
    }

    public void ToWanted() {
        this.dist = distWanted;
        this.rotation = rotationWanted;
        this.Calculate();
    }

    public override void Calculate() {
        // Both flags are cleared on every call and set below only when weight is above 0.99.
        this.maxDistanceReached = false;
        this.inNearView = false;
        float deltaX = 0f;
        float deltaY = 0f;
        float deltaZ = 0;
        if (VFInput._cameraRTSRotateButton.pressing && !VFInput.inFullscreenGUI) {
            deltaX += VFInput.mouseMoveAxis.x * 5f * this.mouseRotateXSens * GameCamera.camRotSensX * this.weight;
            deltaY += VFInput.mouseMoveAxis.y * 5f * this.mouseRotateYSens * GameCamera.camRotSensY * this.weight;
        }
        if (VFInput._cameraRTSRollButton.pressing && !VFInput.inFullscreenGUI) {
            deltaZ += VFInput.mouseMoveAxis.x * 5f * this.mouseRotateXSens * GameCamera.camRotSensX * this.weight;
        }
        if (this.target != null) {
            CameraPose camPos = this.target.cameraPose;
            Vector3 axisX = this.rotation * Vector3.right;
            Vector3 axisZ = this.rotation * Vector3.up;
            Vector3 axisY = this.rotation * Vector3.forward;

            // Zoom is scaled by the radius, with -2 flipping the sign of the summed zoom values.
            this.distWanted += (VFInput.inFullscreenGUI ? 0f : (((VFInput._cameraZoomIn + VFInput._cameraZoomOut) * GameCamera.camZoomSens * this.planetRadius * -2f)));
            this.distWanted = Mathf.Clamp(this.distWanted, this.distMin, this.distMax);
            if (this.distWanted > this.distMax - 0.01f && this.weight > 0.99f) {
                this.maxDistanceReached = true;
            }
            // Near view means the distance is under 1.1 * distMin, for example 22 at radius 200;
            // it is tested before this frame's tween.
            if (this.dist / this.distMin < 1.1f && this.weight > 0.99f) {
                this.inNearView = true;
            }
            this.dist = Lerp.Tween(this.dist, this.distWanted, damp * 100f);

            float distT = Mathf.InverseLerp(this.distMin, this.distMax, this.dist);
            // The turn angle is the drag length times distT * 0.87 + 0.13: full at the maximum
            // distance and 13% at the minimum, so close-up drags turn the globe less.
            float rad = Mathf.Sqrt(deltaX * deltaX + deltaY * deltaY) * (distT * 0.87f + 0.13f);
            float radZ = deltaZ;
            if (rad > 0f) {
                // The axis forward * dx - right * dy lies across the drag direction in the local
                // right and forward plane.
                Quaternion a2 = Quaternion.AngleAxis(rad, (axisY * deltaX - axisX * deltaY).normalized);
                this.rotationWanted = a2 * this.rotationWanted;
            }
            if (radZ != 0f) {
                Quaternion a2 = Quaternion.AngleAxis(radZ, axisZ);
                this.rotationWanted = a2 * this.rotationWanted;
            }
            this.rotation = Lerp.Tween(this.rotation, this.rotationWanted, damp * 100f);

            // distT goes through altDistCurve to a share of altMax; the default constant 0 curve
            // keeps target at the planet center. pitchAltCurve turns that share into a tilt of up
            // to 90 degrees.
            float t = altDistCurve.Evaluate(distT);
            float pitch = pitchAltCurve.Evaluate(t) * 90f;

            alt = t * altMax;
            // Overwrites target's pose on every call: alt along the rotated up axis, with this
            // rotation.
            camPos.position = alt * (rotation * Vector3.up);
            camPos.rotation = this.rotation;
            this.target.cameraPose = camPos;

            Vector3 cursorP = camPos.position;
            Quaternion cursorQ = camPos.rotation;

            Vector3 camUp = cursorQ * (Quaternion.AngleAxis(pitch, Vector3.left) * Vector3.up);
            Vector3 camFwd = cursorQ * Vector3.forward;

            // The camera sits dist along the tilted up axis, shifted back along forward by up to a
            // tenth of the radius as distT cubed, for example distT 0.5 gives 0.125 * 20 = 2.5
            // units at radius 200.
            Vector3 resPos = cursorP + camUp * dist - camFwd * planetRadius * 0.1f * Mathf.Clamp01(Mathf.Pow(distT, 3f));
            // Looks down the tilted up axis, using the rotation's forward as screen up.
            Quaternion resRot = Quaternion.LookRotation(-camUp, this.rotation * Vector3.forward);

            this.cameraPose = new CameraPose(resPos, resRot, normalFov, near, far);
        }


    }

}
