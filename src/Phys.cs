/*
 * Ray-hit queries against spheres (single and double precision), capsules, axis-aligned boxes and
 * oriented boxes, plus a point-to-segment distance helper. Each ray query is given an origin, a
 * direction and a maximum length, and reports the nearest hit at or beyond the origin, or the
 * origin itself when it starts inside the shape. The out overloads fill a hit record with
 * distance, point and normal, and the bool-only overloads run the same tests without it. The
 * capsule query uses the segment helper to move the ray start close to the shape and to find the
 * normal, and it reads its roots from a shared static buffer that RayCastCapsuleInternal fills.
 */
using UnityEngine;

public static class Phys
{
    /// <summary>
    /// Scratch output for RayCastCapsuleInternal, which writes up to two ray parameters here and
    /// returns how many it wrote; each call overwrites it, so RayCastCapsule reads it right after
    /// the call.
    /// </summary>
    private static float[] tmps = new float[2];
    /// <summary>
    /// Tolerance used by the capsule query, both as slack on the reach test against length and as
    /// the threshold below which a direction counts as zero length.
    /// </summary>
    private const float kFloatEpsilon = 1.1920929E-07f;
    /// <summary>
    /// Margin kept between the advanced capsule ray start and the capsule surface when
    /// RayCastCapsule moves the start forward.
    /// </summary>
    private const float kSurfaceOffset = 10f;

    /// <summary>
    /// Returns the squared distance from point to segment p0-p1 and sets t to the closest point's
    /// fraction along the segment, clamped to [0,1]. Example: point (1,1,0), p0 (0,0,0), p1 (2,0,0)
    /// gives a dot product of 2 over a squared length of 4, so t = 0.5, vpt becomes (0,1,0) and the
    /// result is 1.
    /// </summary>
    public static float DistancePointSegmentSquared(Vector3 point, Vector3 p0, Vector3 p1, out float t)
    {
        var vseg = p1 - p0;
        var vpt = point - p0;
        // Unnormalized projection of point onto the segment; it is divided by the squared length
        // only in the interior case, so the end cases need no division.
        var llambda = vpt.x * vseg.x + vpt.y * vseg.y + vpt.z * vseg.z;
        // A zero-length segment gives 0 here and takes this branch, so p0 == p1 never reaches the
        // division below.
        if (llambda <= 0f)
        {
            llambda = 0f;
        }
        else
        {
            var num = vseg.sqrMagnitude;
            if (llambda >= num)
            {
                llambda = 1f;
                // Past p1, so vpt becomes point - p1.
                vpt -= vseg;
            }
            else
            {
                llambda /= num;
                vpt -= llambda * vseg;
            }
        }
        t = llambda;
        return vpt.sqrMagnitude;
    }

    /// <summary>
    /// The formulas treat dir as unit length, so dist is measured in units of dir. On a miss the
    /// record stays zeroed and false is returned.
    /// </summary>
    public static bool RayCastSphere(Vector3 origin, Vector3 dir, float length, Vector3 center, float radius, out RCHCPU rch)
    {
        rch.dist = 0f;
        rch.point.x = 0f;
        rch.point.y = 0f;
        rch.point.z = 0f;
        rch.normal.x = 0f;
        rch.normal.y = 0f;
        rch.normal.z = 0f;
        Vector3 centerOriginDir = center - origin;
        float centerOriginSqrMag = centerOriginDir.x * centerOriginDir.x + centerOriginDir.y * centerOriginDir.y + centerOriginDir.z * centerOriginDir.z;
        float radiusSqr = radius * radius;
        // Origin inside or on the sphere counts as a hit at distance 0; the normal points from the
        // center to the origin and is the zero vector if they coincide.
        if (centerOriginSqrMag <= radiusSqr)
        {
            rch.dist = 0f;
            rch.point = origin;
            rch.normal = (-(centerOriginDir)).normalized;
            return true;
        }
        float dot = dir.x * centerOriginDir.x + dir.y * centerOriginDir.y + dir.z * centerOriginDir.z;
        // Reject without a square root: a center behind the origin cannot be hit once the origin
        // is outside, and if the closest approach lies more than radius past length, the sphere is
        // out of reach.
        if (dot <= 0 || dot - length > radius)
        {
            return false;
        }
        // radius² minus the squared perpendicular distance from the center to the ray line;
        // negative means the line passes outside the sphere.
        float diskr = radiusSqr - (centerOriginSqrMag - dot * dot);
        if (diskr < 0)
        {
            return false;
        }
        else
        {
            // Nearer root, the entry point. Example: origin 0, dir (1,0,0), center (5,0,0), radius
            // 1 gives dot 5, discr 1 and dist 4, so point (4,0,0) and normal (-1,0,0).
            rch.dist = dot - Mathf.Sqrt(diskr);
            // The rejection above still lets an entry point up to radius beyond length through, so
            // the exact distance is checked here.
            if (rch.dist > length)
            {
                rch.dist = 0f;
                return false;
            }
            rch.point = origin + dir * rch.dist;
            rch.normal = (rch.point - center).normalized;
            return true;
        }
    }

    /// <summary>
    /// Same steps as the by-value overload; the ref parameters are only read, never assigned.
    /// </summary>
    public static bool RayCastSphere(ref Vector3 origin, ref Vector3 dir, float length, ref Vector3 center, float radius, out RCHCPU rch)
    {
        rch.dist = 0f;
        rch.point.x = 0f;
        rch.point.y = 0f;
        rch.point.z = 0f;
        rch.normal.x = 0f;
        rch.normal.y = 0f;
        rch.normal.z = 0f;
        Vector3 centerOriginDir = center - origin;
        float centerOriginSqrMag = centerOriginDir.x * centerOriginDir.x + centerOriginDir.y * centerOriginDir.y + centerOriginDir.z * centerOriginDir.z;
        float radiusSqr = radius * radius;
        if (centerOriginSqrMag <= radiusSqr)
        {
            rch.dist = 0f;
            rch.point = origin;
            rch.normal = (-(centerOriginDir)).normalized;
            return true;
        }
        float dot = dir.x * centerOriginDir.x + dir.y * centerOriginDir.y + dir.z * centerOriginDir.z;
        if (dot <= 0 || dot - length > radius)
        {
            return false;
        }
        float diskr = radiusSqr - (centerOriginSqrMag - dot * dot);
        if (diskr < 0)
        {
            return false;
        }
        else
        {
            rch.dist = dot - Mathf.Sqrt(diskr);
            if (rch.dist > length)
            {
                rch.dist = 0f;
                return false;
            }
            rch.point = origin + dir * rch.dist;
            rch.normal = (rch.point - center).normalized;
            return true;
        }
    }

    /// <summary>
    /// Hit test only, with the same tests as the out overloads and no hit record.
    /// </summary>
    public static bool RayCastSphere(Vector3 origin, Vector3 dir, float length, Vector3 center, float radius)
    {
        float fx = center.x - origin.x;
        float fy = center.y - origin.y;
        float fz = center.z - origin.z;
        float distSqr = fx * fx + fy * fy + fz * fz;
        float radiusSqr = radius * radius;
        if (distSqr <= radiusSqr)
        {
            return true;
        }
        float dot = dir.x * fx + dir.y * fy + dir.z * fz;
        if (dot <= 0f || dot - length > radius)
        {
            return false;
        }
        float discr = radiusSqr - (distSqr - dot * dot);
        if (discr < 0f)
        {
            return false;
        }
        // Equivalent to the dist > length rejection in the out overloads.
        return dot - Mathf.Sqrt(discr) <= length;
    }

    /// <summary>
    /// By-ref form of the test above; the parameters are only read.
    /// </summary>
    public static bool RayCastSphere(ref Vector3 origin, ref Vector3 dir, float length, ref Vector3 center, float radius)
    {
        float fx = center.x - origin.x;
        float fy = center.y - origin.y;
        float fz = center.z - origin.z;
        float distSqr = fx * fx + fy * fy + fz * fz;
        float radiusSqr = radius * radius;
        if (distSqr <= radiusSqr)
        {
            return true;
        }
        float dot = dir.x * fx + dir.y * fy + dir.z * fz;
        if (dot <= 0f || dot - length > radius)
        {
            return false;
        }
        float discr = radiusSqr - (distSqr - dot * dot);
        if (discr < 0f)
        {
            return false;
        }
        return dot - Mathf.Sqrt(discr) <= length;
    }

    /// <summary>
    /// Double-precision version of RayCastSphere on VectorLF3; dot is computed before the inside
    /// test here, which changes no result.
    /// </summary>
    public static bool RayCastSphereLF(VectorLF3 origin, VectorLF3 dir, double length, VectorLF3 center, double radius, out RCHCPULF rch)
    {
        rch.dist = 0.0;
        rch.point.x = 0.0;
        rch.point.y = 0.0;
        rch.point.z = 0.0;
        rch.normal.x = 0.0;
        rch.normal.y = 0.0;
        rch.normal.z = 0.0;
        VectorLF3 centerOriginDir = center - origin;
        double dot = dir.x * centerOriginDir.x + dir.y * centerOriginDir.y + dir.z * centerOriginDir.z;
        double centerOriginSqrMag = centerOriginDir.x * centerOriginDir.x + centerOriginDir.y * centerOriginDir.y + centerOriginDir.z * centerOriginDir.z;
        double radiusSqr = radius * radius;
        if (centerOriginSqrMag <= radiusSqr)
        {
            rch.dist = 0f;
            rch.point = origin;
            rch.normal = (-(centerOriginDir)).normalized;
            return true;
        }
        if (dot <= 0 || dot - length > radius)
        {
            return false;
        }
        double discr = radiusSqr - (centerOriginSqrMag - dot * dot);
        if (discr < 0)
        {
            return false;
        }
        else
        {
            rch.dist = (dot - System.Math.Sqrt(discr));
            if (rch.dist > length)
            {
                rch.dist = 0f;
                return false;
            }
            rch.point = origin + dir * rch.dist;
            rch.normal = (rch.point - center).normalized;
            return true;
        }
    }

    /// <summary>
    /// By-ref double-precision form with the same steps; the ref parameters are not written.
    /// </summary>
    public static bool RayCastSphereLF(ref VectorLF3 origin, ref VectorLF3 dir, double length, ref VectorLF3 center, double radius, out RCHCPULF rch)
    {
        rch.dist = 0.0;
        rch.point.x = 0.0;
        rch.point.y = 0.0;
        rch.point.z = 0.0;
        rch.normal.x = 0.0;
        rch.normal.y = 0.0;
        rch.normal.z = 0.0;
        VectorLF3 centerOriginDir = center - origin;
        double dot = dir.x * centerOriginDir.x + dir.y * centerOriginDir.y + dir.z * centerOriginDir.z;
        double centerOriginSqrMag = centerOriginDir.x * centerOriginDir.x + centerOriginDir.y * centerOriginDir.y + centerOriginDir.z * centerOriginDir.z;
        double radiusSqr = radius * radius;
        if (centerOriginSqrMag <= radiusSqr)
        {
            rch.dist = 0f;
            rch.point = origin;
            rch.normal = (-(centerOriginDir)).normalized;
            return true;
        }
        if (dot <= 0 || dot - length > radius)
        {
            return false;
        }
        double discr = radiusSqr - (centerOriginSqrMag - dot * dot);
        if (discr < 0)
        {
            return false;
        }
        else
        {
            rch.dist = (dot - System.Math.Sqrt(discr));
            if (rch.dist > length)
            {
                rch.dist = 0f;
                return false;
            }
            rch.point = origin + dir * rch.dist;
            rch.normal = (rch.point - center).normalized;
            return true;
        }
    }

    /// <summary>
    /// Double-precision hit test only, with no hit record.
    /// </summary>
    public static bool RayCastSphereLF(ref VectorLF3 origin, ref VectorLF3 dir, double length, ref VectorLF3 center, double radius)
    {
        VectorLF3 centerOriginDir = center - origin;
        double dot = dir.x * centerOriginDir.x + dir.y * centerOriginDir.y + dir.z * centerOriginDir.z;
        double centerOriginSqrMag = centerOriginDir.x * centerOriginDir.x + centerOriginDir.y * centerOriginDir.y + centerOriginDir.z * centerOriginDir.z;
        double radiusSqr = radius * radius;
        if (centerOriginSqrMag <= radiusSqr)
        {
            return true;
        }
        if (dot <= 0 || dot - length > radius)
        {
            return false;
        }
        double discr = radiusSqr - (centerOriginSqrMag - dot * dot);
        if (discr < 0)
        {
            return false;
        }
        else
        {
            return dot - System.Math.Sqrt(discr) <= length;
        }
    }

    /// <summary>
    /// Capsule from capsuleA to capsuleB with the given radius. Equal endpoints fall back to the
    /// sphere test, which also keeps the internal frame build away from a zero-length axis.
    /// </summary>
    public static bool RayCastCapsule(Vector3 origin, Vector3 dir, float length, Vector3 capsuleA, Vector3 capsuleB, float radius, out RCHCPU rch)
    {
        rch.dist = 0f;
        rch.point.x = 0f;
        rch.point.y = 0f;
        rch.point.z = 0f;
        rch.normal.x = 0f;
        rch.normal.y = 0f;
        rch.normal.z = 0f;
        if (capsuleA == capsuleB)
        {
            return RayCastSphere(origin, dir, length, capsuleA, radius, out rch);
        }
        float t;
        // Distance from the origin to the nearest point of the capsule axis; t locates that point
        // for the inside-case normal.
        double lenSqr = Phys.DistancePointSegmentSquared(origin, capsuleA, capsuleB, out t);
        double surfaceDist = Mathf.Sqrt((float)lenSqr) - radius;
        // surfaceDist is the origin's distance to the capsule surface, so no hit can be nearer
        // than it along the ray. At or below zero the origin is inside; beyond length plus the
        // tolerance the capsule is out of reach.
        if (surfaceDist <= 0)
        {
            rch.dist = 0f;
            rch.point = origin;
            rch.normal = (rch.point - (capsuleA * (1f - t) + capsuleB * t)).normalized;
            return true;
        }
        else if (surfaceDist > length + kFloatEpsilon)
        {
            return false;
        }
        else
        {
            // Start the internal test closer to the surface, kSurfaceOffset short of it. Example:
            // surfaceDist 25 moves the start 15 along dir; an internal hit at 10 then gives dist
            // 25. Within 10 units the original origin is used.
            if (surfaceDist > kSurfaceOffset)
            {
                surfaceDist -= kSurfaceOffset;
            }
            else
            {
                surfaceDist = 0f;
            }
            // Roots come back in tmps, measured along dir from the shifted start.
            int hitCount = Phys.RayCastCapsuleInternal(origin + (float)surfaceDist * dir, dir, capsuleA, capsuleB, radius);
            if (hitCount <= 0)
            {
                return false;
            }
            if (hitCount == 1)
            {
                rch.dist = tmps[0];
            }
            else
            {
                // With two roots, the smaller is taken as the nearest crossing.
                rch.dist = tmps[0] < tmps[1] ? tmps[0] : tmps[1];
            }
            // Adds the shift back so dist is measured from the original origin.
            rch.dist += (float)surfaceDist;
            // Hits behind the original origin or beyond length are discarded.
            if (rch.dist > length || rch.dist < 0f)
            {
                rch.dist = 0f;
                return false;
            }
            rch.point = origin + dir * rch.dist;
            // Recompute the nearest axis point for the hit so the normal points out from the axis,
            // covering both the side and the end caps.
            Phys.DistancePointSegmentSquared(rch.point, capsuleA, capsuleB, out t);
            rch.normal = (rch.point - (capsuleA * (1f - t) + capsuleB * t)).normalized;
            return true;
        }
    }

    /// <summary>
    /// Intersects the ray line with a capsule from p0 to p1, writing up to two parameters to tmps
    /// and returning their count (0, 1 or 2). Parameters may be negative, meaning behind origin,
    /// and are scaled by the inverse of the local direction length.
    /// </summary>
    private static int RayCastCapsuleInternal(Vector3 origin, Vector3 dir, Vector3 p0, Vector3 p1, float radius)
    {
        // Unit axis from p0 to p1; local z below is the height along this axis measured from p0.
        Vector3 axis = p1 - p0;
        float height = axis.magnitude;
        if (height != 0f)
        {
            axis /= height;
        }
        Vector3 side = new Vector3(0f, 0f, 0f);
        if (height > 0f)
        {
            // Builds a unit vector perpendicular to axis from whichever of x or y is larger. The
            // square root stays nonzero: if both x and y are zero, z is ±1.
            if (Mathf.Abs(axis.x) >= Mathf.Abs(axis.y))
            {
                float invLen = 1f / Mathf.Sqrt(axis.x * axis.x + axis.z * axis.z);
                side.x = -axis.z * invLen;
                side.y = 0f;
                side.z = axis.x * invLen;
            }
            else
            {
                float invLen = 1f / Mathf.Sqrt(axis.y * axis.y + axis.z * axis.z);
                side.x = 0f;
                side.y = axis.z * invLen;
                side.z = -axis.y * invLen;
            }
        }
        // side and axis are perpendicular unit vectors, so up completes a right-handed frame
        // (side, up, axis).
        Vector3 up = Vector3.Cross(axis, side);
        up.Normalize();
        // dir in the local frame, then normalized. Example: axis (0,0,1) gives side (-1,0,0) and
        // up (0,-1,0), so dir (-1,0,0) becomes (1,0,0).
        Vector3 localDir = new Vector3(side.x * dir.x + side.y * dir.y + side.z * dir.z, up.x * dir.x + up.y * dir.y + up.z * dir.z, axis.x * dir.x + axis.y * dir.y + axis.z * dir.z);
        float dirLen = localDir.magnitude;
        // A zero direction gives 0 here instead of dividing by zero, and every parameter scaled by
        // it becomes 0.
        float invDirLen = ((dirLen != 0f) ? (1f / dirLen) : 0f);
        localDir *= invDirLen;
        // Origin relative to p0 in the same frame.
        Vector3 rel = origin - p0;
        Vector3 localOrigin = new Vector3(side.x * rel.x + side.y * rel.y + side.z * rel.z, up.x * rel.x + up.y * rel.y + up.z * rel.z, axis.x * rel.x + axis.y * rel.y + axis.z * rel.z);
        float radiusSqr = radius * radius;
        // Ray parallel to the axis, or with no usable direction: the side wall cannot be crossed,
        // so only the two cap spheres are tested, provided the origin lies within radius of the
        // axis.
        if (Mathf.Abs(localDir.z) >= 0.9999999f || dirLen < kFloatEpsilon)
        {
            float axisDot = axis.x * dir.x + axis.y * dir.y + axis.z * dir.z;
            float radialSqr = radiusSqr - localOrigin.x * localOrigin.x - localOrigin.y * localOrigin.y;
            // Heading toward p0: the first root reaches the bottom cap at local z = -root, the
            // second is the negative parameter of the top cap at z = height + root.
            if (axisDot < 0f && radialSqr >= 0f)
            {
                float root = Mathf.Sqrt(radialSqr);
                tmps[0] = (localOrigin.z + root) * invDirLen;
                // Negative because the top cap lies behind when the ray heads toward p0; it is
                // still counted.
                tmps[1] = (-(height - localOrigin.z + root)) * invDirLen;
                return 2;
            }
            if (axisDot > 0f && radialSqr >= 0f)
            {
                float root = Mathf.Sqrt(radialSqr);
                tmps[0] = -((localOrigin.z + root) * invDirLen);
                tmps[1] = (height - localOrigin.z + root) * invDirLen;
                return 2;
            }
            return 0;
        }
        // Side wall as an infinite cylinder x² + y² = r² in local coordinates: qa·t² + 2·qb·t + qc
        // = 0, so t = (-qb ± sqrt(qb² - qa·qc)) / qa.
        float qa = localDir.x * localDir.x + localDir.y * localDir.y;
        float qb = localOrigin.x * localDir.x + localOrigin.y * localDir.y;
        float qc = localOrigin.x * localOrigin.x + localOrigin.y * localOrigin.y - radiusSqr;
        // qa is nonzero here because the parallel case returned above.
        float discr = qb * qb - qa * qc;
        if (discr < 0f)
        {
            return 0;
        }
        int count = 0;
        // Example: p0 0, p1 (0,0,10), radius 1, origin (5,0,5), dir (-1,0,0) gives local origin
        // (-5,0,5), qa 1, qb -5, qc 24, discr 1, so roots 4 and 6, both with z 5, and 2 is
        // returned.
        if (discr > 0f)
        {
            float root = Mathf.Sqrt(discr);
            float invQa = 1f / qa;
            float hitT = (-qb - root) * invQa;
            float hitZ = localOrigin.z + hitT * localDir.z;
            // Wall hits are kept only if their height lies between the two ends, with this slack
            // so hits at the seam with a cap are not lost.
            float tolerance = 0.001f;
            if (hitZ >= -tolerance && hitZ <= height + tolerance)
            {
                tmps[count++] = hitT * invDirLen;
            }
            hitT = (-qb + root) * invQa;
            hitZ = localOrigin.z + hitT * localDir.z;
            if (hitZ >= -tolerance && hitZ <= height + tolerance)
            {
                tmps[count++] = hitT * invDirLen;
            }
            if (count == 2)
            {
                return 2;
            }
        }
        else
        {
            // Tangent to the wall: single root, and the height check has no slack here.
            float hitT = -qb / qa;
            float hitZ = localOrigin.z + hitT * localDir.z;
            if (0f <= hitZ && hitZ <= height)
            {
                tmps[0] = hitT * invDirLen;
                return 1;
            }
        }
        // Extends the quadratic to the sphere at p0, the origin of the local frame. localDir is
        // unit length, so the leading coefficient is 1 and discr is qb² - qc.
        qb += localOrigin.z * localDir.z;
        qc += localOrigin.z * localOrigin.z;
        // count may already be 1 from a wall hit; each block below returns as soon as a second
        // root is stored, so tmps is never indexed past 1.
        discr = qb * qb - qc;
        if (discr > 0f)
        {
            float root = Mathf.Sqrt(discr);
            float hitT = -qb - root;
            // Only the half of this sphere at or below p0, local z ≤ 0, belongs to the capsule.
            if (localOrigin.z + hitT * localDir.z <= 0f)
            {
                tmps[count++] = hitT * invDirLen;
                if (count == 2)
                {
                    return 2;
                }
            }
            hitT = -qb + root;
            if (localOrigin.z + hitT * localDir.z <= 0f)
            {
                tmps[count++] = hitT * invDirLen;
                if (count == 2)
                {
                    return 2;
                }
            }
        }
        else if (discr == 0f)
        {
            float hitT = -qb;
            if (localOrigin.z + hitT * localDir.z <= 0f)
            {
                tmps[count++] = hitT * invDirLen;
                if (count == 2)
                {
                    return 2;
                }
            }
        }
        // Shifts the sphere center from p0 to p1 at local (0,0,height): the new qb is
        // dot(localOrigin - h, localDir) and the new qc is qc + h² - 2·h·z.
        qb -= localDir.z * height;
        qc += height * (height - 2f * localOrigin.z);
        discr = qb * qb - qc;
        if (discr > 0f)
        {
            float root = Mathf.Sqrt(discr);
            float hitT = -qb - root;
            // Only the half of this sphere at or beyond p1 counts.
            if (localOrigin.z + hitT * localDir.z >= height)
            {
                tmps[count++] = hitT * invDirLen;
                if (count == 2)
                {
                    return 2;
                }
            }
            hitT = -qb + root;
            if (localOrigin.z + hitT * localDir.z >= height)
            {
                tmps[count++] = hitT * invDirLen;
                if (count == 2)
                {
                    return 2;
                }
            }
        }
        else if (discr == 0f)
        {
            float hitT = -qb;
            if (localOrigin.z + hitT * localDir.z >= height)
            {
                tmps[count++] = hitT * invDirLen;
                if (count == 2)
                {
                    return 2;
                }
            }
        }
        // 0 or 1 here; a single root means only one crossing was found.
        return count;
    }

    /// <summary>
    /// Slab test against the box from minimum to maximum. On a hit, dist is the entry distance
    /// clamped to 0, and the normal is the entered face's outward axis.
    /// </summary>
    public static bool RayCastAABB(Vector3 origin, Vector3 dir, float length, Vector3 minimum, Vector3 maximum, out RCHCPU rch)
    {
        rch.dist = 0f;
        rch.point.x = 0f;
        rch.point.y = 0f;
        rch.point.z = 0f;
        rch.normal.x = 0f;
        rch.normal.y = 0f;
        rch.normal.z = 0f;
        float tNear = 0f;
        float tFar = 0f;
        // Guards the division: a component below 1E-09 in size is replaced by ±1E-09, so a zero
        // component (Mathf.Sign(0) is 1) gives a large finite slab distance instead of an
        // infinity.
        float invX = 1f / (Mathf.Max(Mathf.Abs(dir.x), 1E-09f) * Mathf.Sign(dir.x));
        float tLowX = (minimum.x - origin.x) * invX;
        float tHighX = (maximum.x - origin.x) * invX;
        float nearX = Mathf.Min(tLowX, tHighX);
        float farX = Mathf.Max(tLowX, tHighX);
        float invY = 1f / (Mathf.Max(Mathf.Abs(dir.y), 1E-09f) * Mathf.Sign(dir.y));
        float tLowY = (minimum.y - origin.y) * invY;
        float tHighY = (maximum.y - origin.y) * invY;
        float nearY = Mathf.Min(tLowY, tHighY);
        float farY = Mathf.Max(tLowY, tHighY);
        float invZ = 1f / (Mathf.Max(Mathf.Abs(dir.z), 1E-09f) * Mathf.Sign(dir.z));
        float tLowZ = (minimum.z - origin.z) * invZ;
        float tHighZ = (maximum.z - origin.z) * invZ;
        float nearZ = Mathf.Min(tLowZ, tHighZ);
        float farZ = Mathf.Max(tLowZ, tHighZ);
        // The ray is inside all three slabs between the latest entry and the earliest exit.
        float entry = Mathf.Max(Mathf.Max(nearX, nearY), nearZ);
        float exit = Mathf.Min(Mathf.Min(farX, farY), farZ);
        // Clamping entry to 0 makes an origin inside the box report distance 0; clamping exit to
        // length drops boxes entered beyond length.
        tNear = Mathf.Max(entry, 0f);
        tFar = Mathf.Min(exit, length);
        // Covers missed slabs, boxes wholly behind the origin, and entry past length.
        if (tNear > tFar)
        {
            return false;
        }
        rch.dist = tNear;
        rch.point = origin + dir * tNear;
        if (tNear == 0f)
        {
            // Origin inside or on the box: the normal points from the box center to the origin,
            // and is the zero vector at the center.
            rch.normal = (origin - (minimum + maximum) * 0.5f).normalized;
        }
        else if (tLowX == tNear)
        {
            // tNear came from one of the six slab values with no arithmetic, so exact equality
            // finds the entered face; on ties at edges or corners the first match wins in X, Y, Z
            // order.
            rch.normal = new Vector3(-1f, 0f, 0f);
        }
        else if (tHighX == tNear)
        {
            rch.normal = new Vector3(1f, 0f, 0f);
        }
        else if (tLowY == tNear)
        {
            rch.normal = new Vector3(0f, -1f, 0f);
        }
        else if (tHighY == tNear)
        {
            rch.normal = new Vector3(0f, 1f, 0f);
        }
        else if (tLowZ == tNear)
        {
            rch.normal = new Vector3(0f, 0f, -1f);
        }
        else if (tHighZ == tNear)
        {
            rch.normal = new Vector3(0f, 0f, 1f);
        }
        return true;
    }

    /// <summary>
    /// Box with half-size extents about center, rotated by orientation; the box test itself runs in
    /// the box's own frame.
    /// </summary>
    public static bool RayCastOBB(Vector3 origin, Vector3 dir, float length, Vector3 extents, Vector3 center, Quaternion orientation, out RCHCPU rch)
    {
        rch.dist = 0f;
        rch.point.x = 0f;
        rch.point.y = 0f;
        rch.point.z = 0f;
        rch.normal.x = 0f;
        rch.normal.y = 0f;
        rch.normal.z = 0f;
        // origin and dir are moved relative to center and passed through Maths.QInvRotate, so the
        // box can be tested as the axis-aligned box from -extents to +extents.
        origin -= center;
        origin = Maths.QInvRotate(orientation, origin);
        dir = Maths.QInvRotate(orientation, dir);
        float tNear = 0f;
        float tFar = 0f;
        float invX = 1f / (Mathf.Max(Mathf.Abs(dir.x), 1E-09f) * Mathf.Sign(dir.x));
        float tLowX = (-extents.x - origin.x) * invX;
        float tHighX = (extents.x - origin.x) * invX;
        float nearX = Mathf.Min(tLowX, tHighX);
        float farX = Mathf.Max(tLowX, tHighX);
        float invY = 1f / (Mathf.Max(Mathf.Abs(dir.y), 1E-09f) * Mathf.Sign(dir.y));
        float tLowY = (-extents.y - origin.y) * invY;
        float tHighY = (extents.y - origin.y) * invY;
        float nearY = Mathf.Min(tLowY, tHighY);
        float farY = Mathf.Max(tLowY, tHighY);
        float invZ = 1f / (Mathf.Max(Mathf.Abs(dir.z), 1E-09f) * Mathf.Sign(dir.z));
        float tLowZ = (-extents.z - origin.z) * invZ;
        float tHighZ = (extents.z - origin.z) * invZ;
        float nearZ = Mathf.Min(tLowZ, tHighZ);
        float farZ = Mathf.Max(tLowZ, tHighZ);
        float entry = Mathf.Max(Mathf.Max(nearX, nearY), nearZ);
        float exit = Mathf.Min(Mathf.Min(farX, farY), farZ);
        // Same clamping and rejection as RayCastAABB; dist is the entry parameter along the
        // transformed dir.
        tNear = Mathf.Max(entry, 0f);
        tFar = Mathf.Min(exit, length);
        if (tNear > tFar)
        {
            return false;
        }
        rch.dist = tNear;
        rch.point = origin + dir * tNear;
        if (tNear == 0f)
        {
            // origin is already relative to center here.
            rch.normal = origin.normalized;
        }
        else if (tLowX == tNear)
        {
            rch.normal = new Vector3(-1f, 0f, 0f);
        }
        else if (tHighX == tNear)
        {
            rch.normal = new Vector3(1f, 0f, 0f);
        }
        else if (tLowY == tNear)
        {
            rch.normal = new Vector3(0f, -1f, 0f);
        }
        else if (tHighY == tNear)
        {
            rch.normal = new Vector3(0f, 1f, 0f);
        }
        else if (tLowZ == tNear)
        {
            rch.normal = new Vector3(0f, 0f, -1f);
        }
        else if (tHighZ == tNear)
        {
            rch.normal = new Vector3(0f, 0f, 1f);
        }
        // The point and normal were found in the box frame; they are passed through Maths.QRotate
        // and the point is offset by center before return.
        rch.point = Maths.QRotate(orientation, rch.point);
        rch.point += center;
        rch.normal = Maths.QRotate(orientation, rch.normal);
        return true;
    }
}
