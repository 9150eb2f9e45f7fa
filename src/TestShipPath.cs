/*
 * Moves this object back and forth between a dock on planet A and a dock on planet B. The path is
 * driven by a parameter t that LateUpdate advances each frame and bounces between 0 and 1. Start
 * and each turnaround compute, for each end, a raised direction perpendicular to the A–B line, and
 * these stay fixed for the whole leg. Each frame the leg is split by path length into a
 * turning-and-rising phase at A, a middle run between the two raised points and a mirrored phase
 * at B. The result is written to the transform's position and rotation, and debug points and rays
 * show the raised points, docks and turning axes.
 */
using System;
using UnityEngine;

public class TestShipPath : MonoBehaviour
{
    public Transform planetA;
    public Transform planetB;

    /// <summary>
    /// The docks' offsets from the planet centers give the dock normals and radii. Each dock must
    /// sit away from its planet's center and off the A–B line.
    /// </summary>
    public Transform dockA;
    public Transform dockB;

    /// <summary>
    /// Path parameter: 0 is exactly at dock A and 1 exactly at dock B. It is clamped to that range
    /// at each turnaround.
    /// </summary>
    public double t;
    /// <summary>
    /// Signed rate. Its sign is forced at each end and its magnitude is kept, so 0 leaves t where
    /// it is.
    /// </summary>
    public double dir;

    public double liftAmount = 0.5;
    /// <summary>
    /// The inspector values of prepareA, prepareB and blendLength are overwritten every LateUpdate
    /// from path lengths.
    /// </summary>
    public double prepareA = 0.1;
    public double prepareB = 0.1;
    public double blendLength = 0.05;

    /// <summary>
    /// Unit directions of the raised points over A and B, perpendicular to the A–B line. They are
    /// refreshed only in Start and when t hits an end.
    /// </summary>
    private VectorLF3 outWOfsAN;
    private VectorLF3 outWOfsBN;

    private void Start()
    {
        VectorLF3 posA = planetA.position;
        VectorLF3 posB = planetB.position;
        // Unit directions from each planet center to its dock.
        VectorLF3 nA = ((VectorLF3)dockA.position - posA).normalized;
        VectorLF3 nB = ((VectorLF3)dockB.position - posB).normalized;
        VectorLF3 nAB = (posB - posA).normalized;
        VectorLF3 wTan0N = VectorLF3.Cross(nAB, nA).normalized;
        VectorLF3 wTanNN = VectorLF3.Cross(nB, nAB).normalized;
        // By the triple-product identity this equals minus the part of nA across the A–B line,
        // normalized. It needs nA not parallel to nAB, since the cross product would otherwise be
        // zero.
        outWOfsAN = VectorLF3.Cross(nAB, wTan0N);
        // Same construction for B: wTanNN × nAB equals minus the part of nB across the line,
        // normalized.
        outWOfsBN = VectorLF3.Cross(wTanNN, nAB);
        
    }

    private void LateUpdate()
    {
        // At dir 1, t moves 0.05 per second, so one leg takes 20 seconds.
        t += dir * Time.deltaTime * 0.05;
        VectorLF3 posA = planetA.position;
        VectorLF3 posB = planetB.position;
        Quaternion rotA = planetA.rotation;
        Quaternion rotB = planetB.rotation;
        // Dock offsets in each planet's local frame. Rotated back by the same rotation below, they
        // give the current world offsets again.
        VectorLF3 localDockA = Maths.QInvRotateLF(rotA, (VectorLF3)dockA.position - posA);
        VectorLF3 localDockB = Maths.QInvRotateLF(rotB, (VectorLF3)dockB.position - posB);
        // Turnaround at B: clamp t, reverse dir, and re-derive both raised directions from the
        // current dock positions as Start does.
        if (t > 1.0)
        {
            t = 1.0;
            dir = -Math.Abs(dir);
            VectorLF3 rotPosDockA = Maths.QRotateLF(rotA, localDockA);
            VectorLF3 rotPosDockB = Maths.QRotateLF(rotB, localDockB);
            VectorLF3 nA = rotPosDockA.normalized;
            VectorLF3 nB = rotPosDockB.normalized;
            VectorLF3 nAB = (posB - posA).normalized;
            VectorLF3 wTan0N = VectorLF3.Cross(nAB, nA).normalized;
            VectorLF3 wTanNN = VectorLF3.Cross(nB, nAB).normalized;
            outWOfsAN = VectorLF3.Cross(nAB, wTan0N);
            outWOfsBN = VectorLF3.Cross(wTanNN, nAB);
        }
        // Same recomputation for the other end, so the offsets are refreshed whichever direction
        // the leg starts from. Until t first leaves [0, 1] both offsets hold the values set in Start.
        if (t < 0.0)
        {
            t = 0.0;
            dir = Math.Abs(dir);
            VectorLF3 rotPosDockA = Maths.QRotateLF(rotA, localDockA);
            VectorLF3 rotPosDockB = Maths.QRotateLF(rotB, localDockB);
            VectorLF3 nA = rotPosDockA.normalized;
            VectorLF3 nB = rotPosDockB.normalized;
            VectorLF3 nAB = (posB - posA).normalized;
            VectorLF3 wTan0N = VectorLF3.Cross(nAB, nA).normalized;
            VectorLF3 wTanNN = VectorLF3.Cross(nB, nAB).normalized;
            outWOfsAN = VectorLF3.Cross(nAB, wTan0N);
            outWOfsBN = VectorLF3.Cross(wTanNN, nAB);
        }

        double distAB = (posB - posA).magnitude;
        // Each end gets a stretch of six times the dock radius plus three quarters of the lift.
        // Example: distAB 10, dock radius 1 and lift 0.5 give dA = dB = 8.25, total 26.5, prepareA
        // = prepareB ≈ 0.311 and blendLength ≈ 0.156.
        double dA = (localDockA.magnitude + liftAmount * 0.75) * 6;
        double dB = (localDockB.magnitude + liftAmount * 0.75) * 6;
        double totalLength = distAB + dA + dB;
        // Because the total includes distAB, prepareA + prepareB stays below 1 while the planets
        // are apart. That keeps the middle span's divisor 1 − prepareA − prepareB positive.
        prepareA = dA / totalLength;
        prepareB = dB / totalLength;
        blendLength = (prepareA + prepareB) * 0.25;
        VectorLF3 interpolatedlocation = VectorLF3.zero;
        Quaternion interpolatedRot = Quaternion.identity;
        int iterCount = 1;
        for (int i = 0; i < iterCount; i++)
        {
            double curOffsetA = localDockA.magnitude;
            double curOffsetB = localDockB.magnitude;
            VectorLF3 rotCurDockPosA = Maths.QRotateLF(rotA, localDockA);
            VectorLF3 rotCurDockPosB = Maths.QRotateLF(rotB, localDockB);
            VectorLF3 curDockNA = rotCurDockPosA.normalized;
            VectorLF3 curDockNB = rotCurDockPosB.normalized;
            // Turning axis at A, perpendicular to the dock normal and the raised direction. Its
            // sign is fixed next so that axis × outWOfsAN has a positive component along A→B.
            VectorLF3 curOutDockViewA = VectorLF3.Cross(curDockNA, outWOfsAN).normalized;
            VectorLF3 curOutDockViewB = VectorLF3.Cross(outWOfsBN, curDockNB).normalized;
            VectorLF3 curOutDockViewA2 = VectorLF3.Cross(curOutDockViewA, outWOfsAN);
            VectorLF3 curOutDockViewB2 = VectorLF3.Cross(curOutDockViewB, outWOfsBN);
            VectorLF3 distN = (posB - posA).normalized;
            double dot1 = distN.x * curOutDockViewA2.x + distN.y * curOutDockViewA2.y + distN.z * curOutDockViewA2.z;
            double dot2 = distN.x * curOutDockViewB2.x + distN.y * curOutDockViewB2.y + distN.z * curOutDockViewB2.z;
            if (dot1 < 0)
            {
                curOutDockViewA = -curOutDockViewA;
            }
            if (dot2 < 0)
            {
                curOutDockViewB = -curOutDockViewB;
            }
            // Tangent at each dock, perpendicular to the axis and the normal. Rotated together
            // with the normal, it becomes the forward direction near the docks.
            VectorLF3 curVerticalInDockViewA = VectorLF3.Cross(curOutDockViewA, curDockNA);
            VectorLF3 curVerticalInDockViewB = VectorLF3.Cross(curDockNB, curOutDockViewB);
            // Cosine of the angle θ between the raised direction and the dock normal; Math.Acos
            // turns it into θ.
            double madA = outWOfsAN.x * curDockNA.x + outWOfsAN.y * curDockNA.y + outWOfsAN.z * curDockNA.z;
            double madB = outWOfsBN.x * curDockNB.x + outWOfsBN.y * curDockNB.y + outWOfsBN.z * curDockNB.z;
            double radA = Math.Acos(madA);
            double radB = Math.Acos(madB);
            // The quaternions below use r as a half-angle (vector part sin r × axis, scalar cos
            // r). So θ/2 turns by θ about the flipped axis, while π − θ/2 turns by 2π − θ about
            // the unflipped one, and both are the same rotation. Example: θ = 60° gives 30° or
            // 150°.
            if (dot1 > 0)
            {
                radA = Math.PI - radA * 0.5;
            }
            else
            {
                radA *= 0.5;
            }
            if (dot2 > 0)
            {
                radB = Math.PI - radB * 0.5;
            }
            else
            {
                radB *= 0.5;
            }

            VectorLF3 up = VectorLF3.unit_y;
            VectorLF3 forward = VectorLF3.unit_z;

            // Debug markers, red for A and blue for B. The raised points sit at dock radius plus
            // lift along outWOfsAN and outWOfsBN.
            DebugUtils.DebugDrawPoint((Vector3)(outWOfsAN * (curOffsetA + liftAmount) + posA), 0.05f, Color.red);
            DebugUtils.DebugDrawPoint((Vector3)(outWOfsBN * (curOffsetB + liftAmount) + posB), 0.05f, Color.blue);
            DebugUtils.DebugDrawPoint((Vector3)(rotCurDockPosA + posA), 0.05f, Color.red);
            DebugUtils.DebugDrawPoint((Vector3)(rotCurDockPosB + posB), 0.05f, Color.blue);
            Debug.DrawRay((Vector3)posA, (Vector3)(curOutDockViewA * 2), Color.red);
            Debug.DrawRay((Vector3)posB, (Vector3)(curOutDockViewB * 2), Color.blue);
            DebugUtils.DebugDrawPoint((Vector3)(rotCurDockPosB + posB), 0.05f, Color.blue);
            // Phase at A: t2 runs from 0 to 1 over [0, prepareA), scaling both the turn and the
            // added lift. At t = 0 the pose is exactly dock A with no turn.
            if (t < prepareA)
            {
                double t2 = t / prepareA;
                radA *= t2;
                double ca = Math.Cos(radA);
                double sa = Math.Sin(radA);
                Quaternion vRotA = new Quaternion((float)(sa * curOutDockViewA.x), (float)(sa * curOutDockViewA.y), (float)(sa * curOutDockViewA.z), (float)ca);
                VectorLF3 rotviA = vRotA * (Vector3)curDockNA;
                forward = vRotA * (Vector3)curVerticalInDockViewA;
                up = rotviA;
                interpolatedlocation = rotviA * (curOffsetA + liftAmount * t2) + posA;
            }
            else if (t >= prepareA && t <= 1.0 - prepareB)
            {
                // In the middle span both t2a and t2b are at least 1, so locationA and locationB
                // carry the turn and lift past their full amounts.
                double t2a = t / prepareA;
                double t2b = (1.0 - t) / prepareB;
                radA *= t2a;
                radB *= t2b;
                double ca = Math.Cos(radA);
                double sa = Math.Sin(radA);
                double cb = Math.Cos(radB);
                double sb = Math.Sin(radB);
                Quaternion vRotA = new Quaternion((float)(sa * curOutDockViewA.x), (float)(sa * curOutDockViewA.y), (float)(sa * curOutDockViewA.z), (float)ca);
                Quaternion vRotB = new Quaternion((float)(sb * curOutDockViewB.x), (float)(sb * curOutDockViewB.y), (float)(sb * curOutDockViewB.z), (float)cb);
                VectorLF3 rotviA = vRotA * (Vector3)curDockNA;
                VectorLF3 curOutDockViewA0 = rotviA;
                VectorLF3 forwardA = vRotA * (Vector3)curVerticalInDockViewA;
                VectorLF3 locationA = rotviA * (curOffsetA + liftAmount * t2a) + posA;
                VectorLF3 rotviB = vRotB * (Vector3)curDockNB;
                VectorLF3 curOutDockViewB0 = rotviB;
                VectorLF3 forwardB = vRotB * (Vector3)curVerticalInDockViewB;
                VectorLF3 locationB = rotviB * (curOffsetB + liftAmount * t2b) + posB;
                double offsetA = curOffsetA + liftAmount;
                double offsetB = curOffsetB + liftAmount;
                // Middle progress: 0 at t = prepareA and 1 at t = 1 − prepareB.
                double t2 = (t - prepareA) / (1.0 - prepareA - prepareB);
                VectorLF3 mid0 = outWOfsAN * offsetA + posA;
                VectorLF3 mid1 = outWOfsBN * offsetB + posB;
                // w1 and w2 ramp with a smoothstep (3 − 2w)w² within blendLength of each end of
                // the middle span. They are then both set to 0, so w3 is 1 and forward, up and
                // position come from the mid terms alone.
                double w1 = (blendLength - t2) / blendLength;
                if (w1 < 0) w1 = 0;
                double w2 = (t2 - 1 + blendLength) / blendLength;
                if (w2 < 0) w2 = 0;
                w1 = (3 - w1 - w1) * w1 * w1;
                w2 = (3 - w2 - w2) * w2 * w2;
                w1 = 0;
                w2 = 0;
                double w3 = 1 - w1 - w2;
                // Remaps t2 to −t2³ + 1.5t2² + 0.5t2, which keeps 0, 0.5 and 1 fixed. Its slope is
                // 0.5 at both ends and 1.25 in the middle, so motion slows near the raised points.
                t2 = -t2 * (t2 * (t2 - 1.5) - 0.5);
                // Forward follows the straight line between the raised points, up slerps between
                // their directions, and position moves linearly along that line.
                VectorLF3 mid2 = (mid1 - mid0).normalized;
                VectorLF3 mid01 = Vector3.Slerp((Vector3)outWOfsAN, (Vector3)outWOfsBN, (float)t2);
                VectorLF3 mid = mid0 * (1 - t2) + mid1 * t2;
                forward = (forwardA * w1 + forwardB * w2 + mid2 * w3).normalized;
                up = (curOutDockViewA0 * w1 + curOutDockViewB0 * w2 + mid01 * w3).normalized;
                interpolatedlocation = locationA * w1 + locationB * w2 + mid * w3;
            }
            else
            {
                // Phase at B mirrors phase A: t2b falls from 1 to 0 as t reaches 1, ending exactly
                // at dock B.
                double t2b = (1.0 - t) / prepareB;
                radB *= t2b;
                double cb = Math.Cos(radB);
                double sb = Math.Sin(radB);
                Quaternion vRotB = new Quaternion((float)(sb * curOutDockViewB.x), (float)(sb * curOutDockViewB.y), (float)(sb * curOutDockViewB.z), (float)cb);
                VectorLF3 rotviB = vRotB * (Vector3)curDockNB;
                forward = vRotB * (Vector3)curVerticalInDockViewB;
                up = rotviB;
                interpolatedlocation = rotviB * (curOffsetB + liftAmount * t2b) + posB;
            }
            // LookRotation needs forward and up not to be parallel.
            interpolatedRot = Quaternion.LookRotation((Vector3)forward, (Vector3)up);
        }
        transform.position = (Vector3)interpolatedlocation;
        transform.rotation = interpolatedRot;
    }
}
