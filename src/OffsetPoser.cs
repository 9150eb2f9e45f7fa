/*
 * Sets this poser's local position and Euler angles from the two stored vectors on each Calculate.
 * The offset and yaw, pitch and roll properties read and write parts of those vectors.
 */
using UnityEngine;

public class OffsetPoser : CameraPoser {

    public Vector3 position;

    public Vector3 eulerAngles;

    public float xOffset {
        get {
            return position.x;
        }
        set {
            position.x = value;
        }
    }

    public float yOffset {
        get {
            return position.y;
        }
        set {
            position.y = value;
        }
    }

    public float zOffset {
        get {
            return position.z;
        }
        set {
            position.z = value;
        }
    }

    public float yaw {
        get {
            return eulerAngles.y;
        }
        set {
            eulerAngles.y = value;
        }
    }

    /// <summary>
    /// Pitch and roll are stored negated, so pitch 10 stores eulerAngles.x = -10; since a positive
    /// x Euler angle tilts Unity's forward down, a positive pitch tilts up.
    /// </summary>
    public float pitch {
        get {
            return -eulerAngles.x;
        }
        set {
            eulerAngles.x = -value;
        }
    }

    public float roll {
        get {
            return -eulerAngles.z;
        }
        set {
            eulerAngles.z = -value;
        }
    }

    public override void Calculate() {
        base.transform.localPosition = position;
        base.transform.localEulerAngles = eulerAngles;
    }

}
