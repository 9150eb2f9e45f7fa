/*
 * Steers this object toward a target transform with a stepwise flight model. Speed ramps toward a
 * goal based on distance, and the nearest relevant planet bends the path outward and tilts the up
 * axis toward its radial direction. Close in, that planet also drags the object along with its own
 * motion. Planet poses come from the planets' colliders and are shifted each frame, so one slot
 * holds the previous pose and the other the current one. While run is false the state just tracks
 * the transform, and reaching the target clears run.
 */
using System;
using UnityEngine;

public class TestShipPath3 : MonoBehaviour
{
    public bool run;

    public SphereCollider[] planets;

    public Transform target;

    public VectorLF3 uPos;
    public Vector3 uVel;
    public float uSpeed;
    public Quaternion uRot;
    public Vector3 uAngularVel;

    public float maxSpeed = 5.0f;
    public float maxAcc = 0.5f;

    /// <summary>
    /// Sized for 16 entries, so planets must hold at most 16.
    /// </summary>
    private AstroData[] astroPoses;

    private void Start()
    {
        uPos = transform.position;
        uRot = transform.rotation;
        uVel = Vector3.zero;
        uSpeed = 0;
        uAngularVel = Vector3.zero;
        astroPoses = new AstroData[16];
        int planetCount = planets.Length;
        for (int i = 0; i < planetCount; i++)
        {
            // Both pose slots are seeded with the same values, so the first shift in LateUpdate
            // has a previous pose to use.
            astroPoses[i].uRadius = planets[i].radius;
            astroPoses[i].uPos = planets[i].transform.position;
            astroPoses[i].uRot = planets[i].transform.rotation;
            astroPoses[i].uPosNext = planets[i].transform.position;
            astroPoses[i].uRotNext = planets[i].transform.rotation;
        }
    }

    private void LateUpdate()
    {
        if (!run)
        {
            uPos = transform.position;
            uRot = transform.rotation;
            uVel = Vector3.zero;
            uSpeed = 0;
            uAngularVel = Vector3.zero;
            return;
        }
        // Running detaches the object from any parent before its world pose is written.
        transform.parent = null;

        int planetCount = planets.Length;
        for (int i = 0; i < planetCount; i++)
        {
            astroPoses[i].uRadius = planets[i].radius;
            // Shift: the pose read last frame becomes the previous pose, and the collider's
            // current pose becomes next.
            astroPoses[i].uPos = astroPoses[i].uPosNext;
            astroPoses[i].uRot = astroPoses[i].uRotNext;
            astroPoses[i].uPosNext = planets[i].transform.position;
            astroPoses[i].uRotNext = planets[i].transform.rotation;
        }

        VectorLF3 targetPos = target.transform.position;
        VectorLF3 lastUPos = uPos;
        Vector3 lastUVel = uVel;
        float lastUSpeed = uSpeed;
        Quaternion lastURot = uRot;
        Vector3 lastUAngularVel = uAngularVel;

        int k = 0;
        // Each pass first restores the state saved above. Every pass therefore computes one step
        // from the same starting state, and the last pass's values are what the transform gets.
        for (k = 0; k < 512; k++)
        {
            uPos = lastUPos;
            uVel = lastUVel;
            uSpeed = lastUSpeed;
            uRot = lastURot;
            uAngularVel = lastUAngularVel;
            VectorLF3 dir = targetPos - uPos;
            double magnitude = Math.Sqrt(dir.x * dir.x + dir.y * dir.y + dir.z * dir.z);
            // Within 0.01 of the target, run is cleared and the transform keeps its current pose
            // this frame.
            if (magnitude < 0.01)
            {
                run = false;
                return;
            }

            // changing speed
            float targetSpeed = (float)magnitude * 0.5f * maxSpeed + 0.01f;
            // Goal speed grows with distance and is capped at maxSpeed. Example: maxSpeed 5 at
            // distance 1 gives 2.51, and from about 2 units out it is 5.
            if (targetSpeed > maxSpeed)
            {
                targetSpeed = (float)maxSpeed;
            }
            // The per-step change is maxAcc/60, e.g. 0.5/60 ≈ 0.0083. Speed rises by one step or
            // falls by five, and snaps to the goal inside that band.
            float accSpeed = 0.0166666675f * (float)maxAcc;
            if (uSpeed < targetSpeed - accSpeed)
            {
                uSpeed += accSpeed;
            }
            else if (uSpeed > targetSpeed + accSpeed * 5f)
            {
                uSpeed -= accSpeed * 5f;
            }
            else
            {
                uSpeed = targetSpeed;
            }

            // find planet
            int minIndex = -1;
            double tcaRt = 0d;
            double distMin = 1e+40;
            for (int i = 0; i < planetCount; i++)
            {
                VectorLF3 deltaPos = uPos - astroPoses[i].uPos;
                // tca is the velocity's component toward the planet, using the uVel restored from
                // before the loop. It is positive when approaching.
                double tca = -(uVel.x * deltaPos.x + uVel.y * deltaPos.y + uVel.z * deltaPos.z);
                double sqrDist = (deltaPos.x * deltaPos.x + deltaPos.y * deltaPos.y + deltaPos.z * deltaPos.z);
                // A planet is skipped when the object is moving away from it and is at least √7 ≈
                // 2.65 radii off, or when it is no nearer than the best so far. The nearest
                // remaining planet wins.
                if ((tca <= 0.0 && sqrDist >= astroPoses[i].uRadius * astroPoses[i].uRadius * 7f) || sqrDist >= distMin)
                {
                    continue;
                }
                tcaRt = tca < 0.0 ? 0.0 : tca;
                minIndex = i;
                distMin = sqrDist;
            }

            VectorLF3 pCurved = VectorLF3.zero;
            VectorLF3 pCorrection = VectorLF3.zero;
            float targetUAngularWeight = 0.0f;
            VectorLF3 pDock = VectorLF3.zero;
            if (minIndex >= 0)
            {
                // The first and last planet index get a lower lift threshold: 1.25 radii instead
                // of 1.5.
                float liftLimit = (minIndex == 0 || minIndex == planetCount - 1) ? 1.25f : 1.5f;
                double dist = Math.Sqrt(distMin);
                // Orbit weight falls with distance: 1 up to about 1.45 radii, 0.7 at 2 radii, and
                // 0 from 16 radii.
                double orbitPace = astroPoses[minIndex].uRadius / dist * 1.6 - 0.1;
                if (orbitPace > 1.0)
                {
                    orbitPace = 1.0;
                }
                else if (orbitPace < 0.0)
                {
                    orbitPace = 0.0;
                }
                double distOffSurface = dist - astroPoses[minIndex].uRadius * 0.78;
                if (distOffSurface < 0.01)
                {
                    distOffSurface = 0.01;
                }
                // Curve strength is speed over height above 0.78 of the radius, scaled and clamped
                // to [0, 1.2].
                double curveSpeed = uSpeed / distOffSurface * 0.4 - 0.01;
                if (curveSpeed > 1.2)
                {
                    curveSpeed = 1.2;
                }
                else if (curveSpeed < 0.0)
                {
                    curveSpeed = 0.0;
                }
                // Point the current velocity reaches after tcaRt, relative to the planet. If it
                // lies within liftLimit radii, pCurved pushes outward along it in proportion to
                // how deep it is. Example: 0.75 radii with a limit of 1.5 gives liftPace 0.5.
                VectorLF3 basePoint = uPos + (VectorLF3)uVel * tcaRt;
                basePoint -= astroPoses[minIndex].uPos;
                double predictLen = basePoint.magnitude / astroPoses[minIndex].uRadius;
                if (predictLen < liftLimit)
                {
                    double liftPace = predictLen / liftLimit;
                    if (liftPace < 0.0)
                    {
                        liftPace = 0.0;
                    }
                    liftPace = 1.0 - liftPace;
                    pCurved = ((VectorLF3)basePoint.normalized) * (curveSpeed * liftPace * 10.0);
                }
                // orbiting
                VectorLF3 bpv = uPos - astroPoses[minIndex].uPos;
                // Unit radial direction from the planet to the object.
                VectorLF3 orbitTarget = new VectorLF3(bpv.x / dist, bpv.y / dist, bpv.z / dist);
                pCorrection += orbitTarget * orbitPace;
                targetUAngularWeight = (float)orbitPace;
                double dockPace = dist / astroPoses[minIndex].uRadius;
                // Dock weight is 0 from 2.5 radii out and 1 inside 1.4 radii, and is then
                // smoothstepped and squared. Example: 1.95 radii gives 0.5, then 0.5, then 0.25.
                dockPace = (2.5 - dockPace) / (1.1f);
                if (dockPace > 1.0)
                {
                    dockPace = 1.0;
                }
                else if (dockPace < 0.0)
                {
                    dockPace = 0.0;
                }
                if (dockPace > 0.0)
                {
                    // Expresses the offset in the planet's previous local frame and re-places it
                    // with the next pose. pDock then pulls the object toward where a point fixed
                    // to the planet has moved.
                    VectorLF3 localPosA = Maths.QInvRotateLF(astroPoses[minIndex].uRot, bpv);
                    VectorLF3 rotPosA0 = Maths.QRotateLF(astroPoses[minIndex].uRotNext, localPosA) + astroPoses[minIndex].uPosNext;
                    dockPace = (3 - dockPace - dockPace) * dockPace * dockPace;
                    dockPace *= dockPace;
                    pDock = (rotPosA0 - uPos) * dockPace;
                }
            }

            // uVel is overwritten here from uRot, so the heading used for turning and moving comes
            // from the orientation.
            Maths.ForwardUp(uRot, out uVel, out Vector3 forw2);
            // Up target: forw2 blended toward the radial direction by orbitPace, minus its
            // component along uVel, then normalized.
            Vector3 target = forw2 * (1f - targetUAngularWeight) + (Vector3)pCorrection * targetUAngularWeight;
            target -= Vector3.Dot(target, uVel) * uVel;
            target.Normalize();

            Vector3 targetDir = (Vector3)(dir.normalized + pCurved);

            // Turn toward targetDir. The cross product shrinks as the directions line up; when the
            // target is behind (negative dot), it is normalized to length 1.
            Vector3 triVelA = Vector3.Cross((Vector3)uVel, targetDir);

            double dotAA = uVel.x * targetDir.x + uVel.y * targetDir.y + uVel.z * targetDir.z;
            Vector3 triVelB = Vector3.Cross(forw2, target);
            float dotBB = forw2.x * target.x + forw2.y * target.y + forw2.z * target.z;
            if (dotAA < 0f)
            {
                triVelA = triVelA.normalized;
            }
            if (dotBB < 0f)
            {
                triVelB = triVelB.normalized;
            }

            float magPace = uSpeed / maxSpeed;

            // The heading turn scales with the speed fraction, and the roll toward the up target
            // is doubled.
            Vector3 uAngularVelTarget = triVelA * magPace + triVelB * 2f;

            Vector3 angularVelDelta = uAngularVelTarget - uAngularVel;
            // Small differences are taken at once; larger ones close by 5% per step.
            float maxWeight = (angularVelDelta.sqrMagnitude < 0.1f) ? 1f : 0.05f;
            uAngularVel += angularVelDelta * maxWeight;

            // Moves uSpeed/60 along uVel and adds the full dock pull.
            double zmpr = uSpeed * 0.016666666666666666;
            uPos.x += uVel.x * zmpr + pDock.x;
            uPos.y += uVel.y * zmpr + pDock.y;
            uPos.z += uVel.z * zmpr + pDock.z;

            Vector3 axis = uAngularVel.normalized;
            // Half of the per-step angle, because the quaternion is built from half-angles.
            // Left-multiplying applies the turn about a world-space axis.
            double angle = uAngularVel.magnitude * 0.016666666666666666 * 0.5;
            float cz = (float)Math.Cos(angle);
            float sz = (float)Math.Sin(angle);
            Quaternion rot2 = new Quaternion(axis.x * sz, axis.y * sz, axis.z * sz, cz);
            uRot = rot2 * uRot;
        }
        transform.position = (Vector3)uPos;
        transform.rotation = uRot;
    }
}
