/*
 * Blends the camera poses of several source posers into one, easing each source's weight toward
 * the one chosen by index. Init sizes the weight and timeline arrays and starts only the chosen
 * source at full. Calculate then moves every timeline toward 1 or 0, maps it through blendCurve,
 * and either copies the single nonzero source as is or merges all nonzero sources into a weighted
 * pose. When blendCenter is set, positions blend as azimuth, elevation and radius around it, and
 * rotations blend as offsets from facing it; otherwise positions are averaged linearly. Init must
 * run before Calculate, which indexes the arrays without allocating them.
 */
using UnityEngine;

public class CameraPoseBlender : CameraPoser {

    public CameraPoser[] srcPosers;

    [Tooltip("若设置此项，位置/旋转融合将以该位置为环绕中心进行")]
    public Transform blendCenter;

    /// <summary>
    /// Init and Calculate both wrap index with a true modulo, so negatives count from the end: with
    /// 3 posers, -1 % 3 = -1, plus 3 gives 2.
    /// </summary>
    public int index;

    // 融合进度/权重
    public float[] weights;

    // 内部实际参与计算的时间线
    float[] times;

    // 过渡时间
    public float blendTime = 0.3f;

    // 过渡曲线
    public AnimationCurve blendCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    // 立即过渡帧数
    public int immediateBlendFrames = 0;

    /// <summary>
    /// Arrays are sized to srcPosers here; if srcPosers later changes length, Init must run again
    /// or Calculate indexes outside times and weights. Starting the chosen timeline at 1 shows it
    /// on the first frame without a fade.
    /// </summary>
    public override void Init() {

        if (srcPosers != null) {
            int len = srcPosers.Length;
            weights = new float[len];
            times = new float[len];

            if (len > 0) {
                int ind = index % len;
                if (ind < 0) {
                    ind += len;
                }

                for (int i = 0; i < len; i++) {
                    times[i] = (i == ind) ? 1f : 0f;
                }
            }
        }

    }

    /// <summary>
    /// Reads each source's cameraPose as it stands at call time and writes the result to this
    /// poser's cameraPose.
    /// </summary>
    public override void Calculate() {

        if (srcPosers != null) {

            int len = srcPosers.Length;
            if (len > 0) {
                int ind = index % len;
                if (ind < 0) {
                    ind += len;
                }

                // 计算权重
                float sumW = 0f;
                bool onePD = true; // 满足条件(onePD=true): 只有一个时间线的权重不为0
                int seleI = -1; // 当前唯一的有效时间线index
                for (int i = 0; i < len; i++) {
                    // With blendTime 0.3 and a 60 Hz frame (deltaTime about 0.0167), the chosen
                    // timeline gains about 0.056 per frame and reaches 1 after about 18 frames,
                    // while every other one falls at the same rate; both are clamped to 0..1. A
                    // blendTime of zero or pending immediateBlendFrames snaps the timelines
                    // instead.
                    if (blendTime > 0f && immediateBlendFrames == 0) {
                        times[i] += ((i == ind) ? 1 : -1) * Time.deltaTime / blendTime;
                        if (times[i] > 1) {
                            times[i] = 1;
                        }
                        else if (times[i] < 0) {
                            times[i] = 0;
                        }
                    }
                    else {
                        times[i] = (i == ind) ? 1f : 0f;
                    }
                    // The default EaseInOut curve maps 0 to 0 and 1 to 1, so a finished fade gives
                    // weights of exactly 0 and 1, which lets the single-source path below take
                    // over.
                    weights[i] = blendCurve.Evaluate(times[i]);

                    // Only positive weights count: the first sets seleI, and any second one clears
                    // onePD.
                    if (weights[i] > 0) {
                        sumW += weights[i];
                        if (seleI < 0) {
                            seleI = i;
                        }
                        else {
                            onePD = false;
                        }
                    }
                }
                // Counts down once per Calculate, so a value of N snaps the timelines on N calls.
                if (immediateBlendFrames > 0) {
                    immediateBlendFrames--;
                }

                // 融合
                bool blendAsSphereyCoord = blendCenter != null;
                Vector3 tempBlendCenterPos = blendCenter != null ? blendCenter.position : Vector3.zero;

                // If no weight is positive, cameraPose keeps last frame's value.
                if (sumW > 0) {

                    // 这里很重要，在只有单一姿态器时，直接1:1取用，避免计算误差Q_Q
                    if (onePD) {
                        cameraPose = srcPosers[seleI].cameraPose;
                    }

                    // 加权融合
                    else {
                        // sumW is rebuilt as a running total, so each source merges into the blend
                        // so far with factor sumW/(sumW+w). Example: weights 0.25 then 0.75 give a
                        // Slerp factor of 0.25/1.0 toward the earlier rotation, leaving the result
                        // 75% toward the second.
                        sumW = 0f;

                        Vector3 blendPos = Vector3.zero;
                        Quaternion blendRot = Quaternion.identity;
                        float blendFOV = 0f;
                        float blendNear = 0f;
                        float blendFar = 0f;

                        for (int i = 0; i < len; i++) {
                            float w = weights[i];
                            // Near-zero weights are left out of this pass and of the divisor
                            // rebuilt in it.
                            if (w < 0.00001f) {
                                continue;
                            }

                            CameraPose cp = srcPosers[i].cameraPose;

                            if (blendAsSphereyCoord) {
                                Vector3 vOff = cp.position - tempBlendCenterPos;
                                Vector3 spherey = new Vector3(Mathf.Atan2(vOff.z, vOff.x), Mathf.Asin(vOff.normalized.y), vOff.magnitude);
                                if (sumW == 0f) {
                                    blendPos = spherey;
                                }
                                else {
                                    float tw = sumW / (sumW + w);
                                    // LerpAngle works in degrees and takes the short way round, so
                                    // azimuths of 170 and -170 degrees meet at 180 rather than at
                                    // 0.
                                    blendPos.x = Mathf.LerpAngle(spherey.x * Mathf.Rad2Deg, blendPos.x * Mathf.Rad2Deg, tw) * Mathf.Deg2Rad;
                                    blendPos.y = Mathf.Lerp(spherey.y, blendPos.y, tw);
                                    blendPos.z = Mathf.Lerp(spherey.z, blendPos.z, tw);
                                }

                                Quaternion offRot = Quaternion.LookRotation(-vOff, Vector3.up);
                                Quaternion offRot2 = cp.rotation * Quaternion.Inverse(offRot);
                                if (sumW == 0f) {
                                    blendRot = offRot2;
                                }
                                else {
                                    blendRot = Quaternion.Slerp(offRot2, blendRot, sumW / (sumW + w));
                                }
                            }
                            else {
                                // The linear path adds weighted positions and divides by the total
                                // after the loop.
                                blendPos += cp.position * w;
                                if (sumW == 0f) {
                                    blendRot = cp.rotation;
                                }
                                else {
                                    blendRot = Quaternion.Slerp(cp.rotation, blendRot, sumW / (sumW + w));
                                }
                            }

                            // FOV and clip planes are weighted averages in both modes.
                            blendFOV += cp.fov * w;
                            blendNear += cp.near * w;
                            blendFar += cp.far * w;

                            sumW += w;
                        }

                        if (blendAsSphereyCoord) {
                            // Back to a world offset: (cos az cos el, sin el, sin az cos el) times
                            // the radius, then shifted by the center.
                            blendPos = new Vector3(Mathf.Cos(blendPos.x) * Mathf.Cos(blendPos.y), Mathf.Sin(blendPos.y), Mathf.Sin(blendPos.x) * Mathf.Cos(blendPos.y)) * blendPos.z;
                            Quaternion q = Quaternion.LookRotation(-blendPos, Vector3.up);
                            blendPos += tempBlendCenterPos;
                            // The blended offset is applied on top of the rotation that faces the
                            // center from the blended position.
                            blendRot = blendRot * q;
                        }
                        else {
                            blendPos /= sumW;
                        }
                        blendFOV /= sumW;
                        blendNear /= sumW;
                        blendFar /= sumW;

                        cameraPose = new CameraPose(blendPos, blendRot, blendFOV, blendNear, blendFar);

                    }
                }

            }

        }

    }

}
