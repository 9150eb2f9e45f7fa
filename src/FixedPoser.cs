/*
 * Copies another poser's world position and rotation onto this poser's transform on each
 * Calculate, and, with overrideParams, its FOV and clip planes too; while fix is null nothing
 * changes.
 */
using UnityEngine;

public class FixedPoser : CameraPoser {

    public CameraPoser fix;
    public bool overrideParams = true;

    public override void Calculate() {

        if (fix != null) {
            // 完全镜像目标
            base.transform.position = fix.transform.position;
            base.transform.rotation = fix.transform.rotation;

            // FOV/裁剪面，与目标一样
            if (overrideParams) {
                fov = fix.fov;
                near = fix.near;
                far = fix.far;
            }
        }

    }

}
