/*
 * Deforms mesh vertices by a scale profile that runs along one horizontal axis. Each vertex's
 * offset from the centre line across the other axis is multiplied by the profile value at its
 * position, and its normal and tangent are bent to match. Init or Import fills per-point states
 * and (position, scale) points. Normalize turns points with positive state into keys, extends the
 * keys to both ends, fills every point between them linearly, then calls GenerateMapping to build
 * the tables that Filter samples. OnSizeChange and OnExpand both finish with Normalize, so the
 * tables follow each resize.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// With axis XZ the profile runs along x and scales z; with ZX it runs along z and scales x. Point
/// i sits on the grid line at coordinate i, so there are size + 1 points.
/// </summary>
public class VoxelFilter_Extrude : VoxelFilter
{
    public override int classId {
        get
        {
            return 3;
        }
    }

    public override string displayName {
        get
        {
            // Every axis other than XZ, including ZX and None, gets the first label.
            if (this.axis != EAxis.XZ)
            {
                return "横向挤压";
            }
            return "纵向挤压";
        }
    }

    /// <summary>
    /// The profile span comes from the axis it runs along and length from the other. For example,
    /// axis ZX with _size.x 6 and _size.z 10 gives size 10, length 6 and half_length 3. Any other
    /// axis keeps the previous size and length but still reallocates, which leaves every state at
    /// 0. Normalize then finds no key and sets every scale to 1.
    /// </summary>
    public override void Init(EAxis _axis, IntVector3 _size)
    {
        this.axis = _axis;
        if (this.axis == EAxis.XZ)
        {
            this.size = _size.x;
            this.length = _size.z;
            this.half_length = 0.5f * this.length;
        }
        else if (this.axis == EAxis.ZX)
        {
            this.size = _size.z;
            this.length = _size.x;
            this.half_length = 0.5f * this.length;
        }
        this.ResetData();
    }

    /// <summary>
    /// Allocates every array at MAX_ARR_LEN and discards all states, points and keys.
    /// </summary>
    private void ResetData()
    {
        this.stateSet = new int[MAX_ARR_LEN];
        this.pointSet = new Vector2[MAX_ARR_LEN];
        this.keySet = new Vector4[MAX_ARR_LEN];
        this.keyCount = 0;
        this.vert_map = new Vector3[MAX_ARR_LEN];
        this.norm_l_map = new Vector3[MAX_ARR_LEN];
        this.norm_r_map = new Vector3[MAX_ARR_LEN];
        this.norm_map = new Vector3[MAX_ARR_LEN];
        this.tgnt_map = new Vector3[MAX_ARR_LEN];
    }

    public override void Free()
    {
        this.axis = EAxis.None;
        this.stateSet = null;
        this.pointSet = null;
        this.keySet = null;
        this.vert_map = null;
        this.norm_l_map = null;
        this.norm_r_map = null;
        this.norm_map = null;
        this.tgnt_map = null;
        this.keyCount = 0;
        this.size = 0;
    }

    /// <summary>
    /// Zeroes the slots between the old and new last index, so indices that come into use start
    /// blank. Growing size 4 to 6 clears indices 5 and 6, and shrinking 6 to 4 clears the same two.
    /// The second argument becomes length.
    /// </summary>
    public override void OnSizeChange(int _newsize0, int _newsize1)
    {
        if (_newsize0 > this.size)
        {
            Array.Clear(this.stateSet, this.size + 1, _newsize0 - this.size);
            Array.Clear(this.pointSet, this.size + 1, _newsize0 - this.size);
        }
        else if (this.size > _newsize0)
        {
            Array.Clear(this.stateSet, _newsize0 + 1, this.size - _newsize0);
            Array.Clear(this.pointSet, _newsize0 + 1, this.size - _newsize0);
        }
        this.size = _newsize0;
        this.length = _newsize1;
        this.half_length = 0.5f * (float)this.length;
        this.Normalize();
    }

    /// <summary>
    /// Adds points at the start (_head) or end (_tail), or removes them when the value is negative,
    /// and widens length by _left + _right. Each side is capped so that size never drops below
    /// zero.
    /// </summary>
    public override void OnExpand(int _head, int _tail, int _left, int _right)
    {
        if (_head == 0 && _tail == 0 && _left == 0 && _right == 0)
        {
            return;
        }
        if (this.size + _head < 0)
        {
            _head = -this.size;
        }
        if (_head > 0)
        {
            // Array.Copy copes with the overlapping range, so points move up by _head. The first
            // _head slots become points with state 0 whose scale later comes from extrapolation.
            Array.Copy(this.stateSet, 0, this.stateSet, _head, this.size + 1);
            Array.Clear(this.stateSet, 0, _head);
            Array.Copy(this.pointSet, 0, this.pointSet, _head, this.size + 1);
            Array.Clear(this.pointSet, 0, _head);
        }
        else if (_head < 0)
        {
            // If trimming the head leaves a non-key at index 0 while the old first point was a
            // key, that state moves to the new first point. The new point keeps its own scale.
            int headState = this.stateSet[0];
            Array.Copy(this.stateSet, -_head, this.stateSet, 0, this.size + _head + 1);
            Array.Copy(this.pointSet, -_head, this.pointSet, 0, this.size + _head + 1);
            if (headState > 0 && this.stateSet[0] == 0)
            {
                this.stateSet[0] = headState;
            }
        }
        this.size += _head;
        // Normalize overwrites these shifted x values with each point's index.
        for (int i = 0; i <= this.size; i++)
        {
            this.pointSet[i].x = this.pointSet[i].x + (float)_head;
        }
        if (this.size + _tail < 0)
        {
            _tail = -this.size;
        }
        if (_tail > 0)
        {
            Array.Clear(this.stateSet, this.size + 1, _tail);
            Array.Clear(this.pointSet, this.size + 1, _tail);
        }
        else if (_tail < 0)
        {
            // Same carry-over as at the head: a key state at the old last point moves to the new
            // last point when that point is not already a key.
            int tailState = this.stateSet[this.size];
            Array.Clear(this.stateSet, this.size + _tail + 1, -_tail);
            Array.Clear(this.pointSet, this.size + _tail + 1, -_tail);
            if (tailState > 0 && this.stateSet[this.size + _tail] == 0)
            {
                this.stateSet[this.size + _tail] = tailState;
            }
        }
        this.size += _tail;
        this.length += _left;
        this.length += _right;
        this.half_length = 0.5f * (float)this.length;
        this.Normalize();
    }

    public override void Normalize()
    {
        // Each point with positive state becomes a key. Its x and w take the index, and its y
        // takes the scale clamped to [0.1, 1.5].
        this.keyCount = 0;
        this.half_length = 0.5f * (float)this.length;
        for (int i = 0; i <= this.size; i++)
        {
            this.pointSet[i].x = (float)i;
            this.pointSet[i].y = Mathf.Clamp(this.pointSet[i].y, 0.1f, 1.5f);
            if (this.stateSet[i] > 0)
            {
                this.keySet[this.keyCount].x = this.pointSet[i].x;
                this.keySet[this.keyCount].y = this.pointSet[i].y;
                this.keySet[this.keyCount].w = (float)i;
                this.keyCount++;
            }
        }
        // Without any key, a flat profile at scale 1 from index 0 to size is used, which sets
        // every point's scale to 1.
        if (this.keyCount == 0)
        {
            this.keySet[0].x = 0f;
            this.keySet[0].y = 1f;
            this.keySet[0].w = 0f;
            this.keySet[1].x = (float)this.size;
            this.keySet[1].y = 1f;
            this.keySet[1].w = (float)this.size;
            this.keyCount = 2;
        }
        for (int j = 0; j < this.keyCount; j++)
        {
            this.keySet[j].x = this.keySet[j].w;
            this.keySet[j].y = Mathf.Clamp(this.keySet[j].y, 0.1f, 1.5f);
        }
        // When the first key lies past index 0, a key is inserted at 0 by extending the first
        // segment's slope backwards. With a single key, the new head copies its scale. Example:
        // keys at 1 (scale 1.0) and 3 (scale 1.4) give a head key with scale 1.0 - 0.4 / 2 * 1 =
        // 0.8.
        if (this.keySet[0].w > 0f)
        {
            Array.Copy(this.keySet, 0, this.keySet, 1, this.keyCount);
            this.keyCount++;
            this.keySet[0].w = 0f;
            if (this.keyCount == 2)
            {
                this.keySet[0].x = this.keySet[1].x - this.keySet[1].w;
                this.keySet[0].y = this.keySet[1].y;
            }
            else
            {
                Vector4 headDelta = this.keySet[2] - this.keySet[1];
                if (headDelta.x == 0f && headDelta.y == 0f)
                {
                    headDelta.x = headDelta.w;
                }
                // The final pass rewrites x from w, so only the extrapolated y carries through.
                this.keySet[0].x = this.keySet[1].x - headDelta.x / headDelta.w * this.keySet[1].w;
                this.keySet[0].y = this.keySet[1].y - headDelta.y / headDelta.w * this.keySet[1].w;
            }
        }
        // Likewise, a key at index size is appended when the last key stops short, extending the
        // last slope over the remaining span. Continuing the example with size 4, the tail key
        // gets 1.4 + 0.4 / 2 * 1 = 1.6, which the next pass clamps to 1.5.
        if (this.keySet[this.keyCount - 1].w < (float)this.size - 1E-05f)
        {
            this.keyCount++;
            this.keySet[this.keyCount - 1].w = (float)this.size;
            float tailSpan = (float)this.size - this.keySet[this.keyCount - 2].w;
            if (this.keyCount == 2)
            {
                this.keySet[this.keyCount - 1].x = this.keySet[this.keyCount - 2].x + tailSpan;
                this.keySet[this.keyCount - 1].y = this.keySet[this.keyCount - 2].y;
            }
            else
            {
                Vector4 tailDelta = this.keySet[this.keyCount - 2] - this.keySet[this.keyCount - 3];
                if (tailDelta.x * tailDelta.x + tailDelta.y * tailDelta.y < 1.0000001E-06f)
                {
                    tailDelta.x = tailDelta.w;
                }
                this.keySet[this.keyCount - 1].x = this.keySet[this.keyCount - 2].x + tailDelta.x / tailDelta.w * tailSpan;
                this.keySet[this.keyCount - 1].y = this.keySet[this.keyCount - 2].y + tailDelta.y / tailDelta.w * tailSpan;
            }
        }
        for (int k = 0; k < this.keyCount; k++)
        {
            this.keySet[k].x = this.keySet[k].w;
            this.keySet[k].y = Mathf.Clamp(this.keySet[k].y, 0.1f, 1.5f);
        }
        // Unused keys read as zero. With size 0 and a single key, the loop below reads keySet[1]
        // as zero, but t is forced to 0 because w does not advance.
        Array.Clear(this.keySet, this.keyCount, MAX_ARR_LEN - this.keyCount);
        int segment = 0;
        // Each point is interpolated linearly between its surrounding keys, and the segment
        // advances once the index passes the segment's end key. Keys sit on distinct whole
        // indices, so one step per index suffices. In the example the points get scales 0.8, 1.0,
        // 1.2, 1.4 and 1.5.
        for (int l = 0; l <= this.size; l++)
        {
            if ((float)l >= this.keySet[segment + 1].w + 1E-05f)
            {
                segment++;
            }
            Vector4 keyStart = this.keySet[segment];
            Vector4 keyDelta = this.keySet[segment + 1] - keyStart;
            float t = keyDelta.w > 0f ? ((float)l - keyStart.w) / keyDelta.w : 0f;
            this.pointSet[l].x = keyStart.x + keyDelta.x * t;
            this.pointSet[l].y = keyStart.y + keyDelta.y * t;
        }
        Array.Clear(this.stateSet, this.size + 1, MAX_ARR_LEN - this.size - 1);
        Array.Clear(this.pointSet, this.size + 1, MAX_ARR_LEN - this.size - 1);
        this.GenerateMapping();
    }

    /// <summary>
    /// Treats the profile as a curve in the x-z plane, with x the index, z the scale and y left 0.
    /// Tangents are differences to neighbouring points, and TangentToNormal turns each into
    /// (-slope, 0, 1). End points reuse their single side for both sides.
    /// </summary>
    private void GenerateMapping()
    {
        for (int i = 0; i <= this.size; i++)
        {
            this.vert_map[i].x = (float)this.pointSet[i].x;
            this.vert_map[i].z = (float)this.pointSet[i].y;
        }
        for (int j = 0; j <= this.size; j++)
        {
            bool isFirst = j == 0;
            bool isLast = j == this.size;
            bool isEmpty = this.size == 0;
            // At an inner point, state 0 or 1 gives both sides the averaged normal, which smooths
            // the corner. Any other state keeps separate left and right normals, so Filter shades
            // a crease there.
            bool smooth = this.stateSet[j] == 0 || this.stateSet[j] == 1;
            if (isFirst || isLast)
            {
                smooth = false;
            }
            Vector3 leftTangent;
            Vector3 rightTangent;
            // With size 0 there is no neighbour to difference, so the lone point gets normal (0,
            // 0, 1) and tangent (1, 0, 0) and the loop ends.
            if (isEmpty)
            {
                this.norm_l_map[j] = (this.norm_r_map[j] = (this.norm_map[j] = new Vector3(0f, 0f, 1f)));
                this.tgnt_map[j] = new Vector3(1f, 0f, 0f);
                break;
            }
            if (isFirst)
            {
                rightTangent = this.vert_map[j + 1] - this.vert_map[j];
                this.norm_r_map[j] = VoxelFilter_Extrude.TangentToNormal(rightTangent);
                leftTangent = rightTangent;
                this.norm_l_map[j] = this.norm_r_map[j];
            }
            else if (isLast)
            {
                leftTangent = this.vert_map[j] - this.vert_map[j - 1];
                this.norm_l_map[j] = VoxelFilter_Extrude.TangentToNormal(leftTangent);
                rightTangent = leftTangent;
                this.norm_r_map[j] = this.norm_l_map[j];
            }
            else
            {
                leftTangent = this.vert_map[j] - this.vert_map[j - 1];
                rightTangent = this.vert_map[j + 1] - this.vert_map[j];
                this.norm_l_map[j] = VoxelFilter_Extrude.TangentToNormal(leftTangent);
                this.norm_r_map[j] = VoxelFilter_Extrude.TangentToNormal(rightTangent);
            }
            this.norm_map[j] = (this.norm_l_map[j] + this.norm_r_map[j]) / 2f;
            if (smooth)
            {
                this.norm_l_map[j].x = (this.norm_r_map[j].x = this.norm_map[j].x);
                this.norm_l_map[j].y = (this.norm_r_map[j].y = this.norm_map[j].y);
                this.norm_l_map[j].z = (this.norm_r_map[j].z = this.norm_map[j].z);
            }
            // Point x values are consecutive indices, so the mean tangent has x equal to 1.
            // Example: scales 1.0, 1.2, 1.4 give tangent (1, 0, 0.2) and normals (-0.2, 0, 1).
            this.tgnt_map[j] = (leftTangent + rightTangent) / 2f;
        }
        // The two slots after the last point repeat its values, so reads at size + 1 or size + 2
        // see the end point.
        this.vert_map[this.size + 2] = (this.vert_map[this.size + 1] = this.vert_map[this.size]);
        this.norm_l_map[this.size + 2] = (this.norm_l_map[this.size + 1] = this.norm_l_map[this.size]);
        this.norm_r_map[this.size + 2] = (this.norm_r_map[this.size + 1] = this.norm_r_map[this.size]);
        this.norm_map[this.size + 2] = (this.norm_map[this.size + 1] = this.norm_map[this.size]);
        this.tgnt_map[this.size + 2] = (this.tgnt_map[this.size + 1] = this.tgnt_map[this.size]);
    }

    /// <summary>
    /// The vertex's offset from half_length is scaled by the profile at its position along the
    /// axis, and the normal and tangent are rebuilt from the profile tables. Of the voxel
    /// coordinates, only x (XZ) or z (ZX) is used, to pick a side at grid lines.
    /// </summary>
    public override void Filter(int x, int y, int z, ref Vector3 vertex, ref Vector3 normal, ref Vector4 tangent)
    {
        if (this.axis == EAxis.XZ)
        {
            float xPos = vertex.x;
            float zOffset = vertex.z - this.half_length;
            float normalX = normal.x;
            float normalZ = normal.z;
            float tangentX = tangent.x;
            float tangentZ = tangent.z;
            // Vertices outside 0..size take the end scale and keep their normal and tangent.
            // Example: half_length 2, vertex.z 3 and end scale 1.5 give 1.5 * 1 + 2 = 3.5.
            if (xPos < 0f)
            {
                vertex.z = this.vert_map[0].z * zOffset + this.half_length;
                return;
            }
            if (xPos > (float)this.size)
            {
                vertex.z = this.vert_map[this.size].z * zOffset + this.half_length;
                return;
            }
            // The 0.0001 nudge lets a position just under a whole number land on that cell. A
            // fraction under 0.001 counts as lying on the grid line.
            int xCell = (int)(xPos + 0.0001f);
            float xFrac = xPos - (float)xCell;
            if (xFrac < 0.001f)
            {
                vertex.z = this.vert_map[xCell].z * zOffset + this.half_length;
                // On the voxel's own grid line the right-side normal is used, otherwise the left
                // one, so the voxels on either side of a crease get different normals. The along
                // component goes through the profile tangent and the across component through the
                // profile normal, with the slope terms scaled by the offset.
                if (xCell == x)
                {
                    normal.x = normalX * this.tgnt_map[xCell].x + normalZ * this.norm_r_map[xCell].x * zOffset;
                    normal.z = normalX * this.tgnt_map[xCell].z * zOffset + normalZ * this.norm_r_map[xCell].z;
                    tangent.x = tangentX * this.tgnt_map[xCell].x + tangentZ * this.norm_r_map[xCell].x * zOffset;
                    tangent.z = tangentX * this.tgnt_map[xCell].z * zOffset + tangentZ * this.norm_r_map[xCell].z;
                }
                else
                {
                    normal.x = normalX * this.tgnt_map[xCell].x + normalZ * this.norm_l_map[xCell].x * zOffset;
                    normal.z = normalX * this.tgnt_map[xCell].z * zOffset + normalZ * this.norm_l_map[xCell].z;
                    tangent.x = tangentX * this.tgnt_map[xCell].x + tangentZ * this.norm_l_map[xCell].x * zOffset;
                    tangent.z = tangentX * this.tgnt_map[xCell].z * zOffset + tangentZ * this.norm_l_map[xCell].z;
                }
            }
            else
            {
                // Between grid lines, values blend from the lower point's right side to the upper
                // point's left side. Example: scales 1.0 and 1.4 at fraction 0.25 give 1.1.
                int xNext = xCell + 1;
                vertex.z = VoxelFilter_Extrude.Lerp(this.vert_map[xCell].z, this.vert_map[xNext].z, xFrac) * zOffset + this.half_length;
                normal.x = VoxelFilter_Extrude.Lerp(normalX * this.tgnt_map[xCell].x + normalZ * this.norm_r_map[xCell].x * zOffset, normalX * this.tgnt_map[xNext].x + normalZ * this.norm_l_map[xNext].x * zOffset, xFrac);
                normal.z = VoxelFilter_Extrude.Lerp(normalX * this.tgnt_map[xCell].z * zOffset + normalZ * this.norm_r_map[xCell].z, normalX * this.tgnt_map[xNext].z * zOffset + normalZ * this.norm_l_map[xNext].z, xFrac);
                tangent.x = VoxelFilter_Extrude.Lerp(tangentX * this.tgnt_map[xCell].x + tangentZ * this.norm_r_map[xCell].x * zOffset, tangentX * this.tgnt_map[xNext].x + tangentZ * this.norm_l_map[xNext].x * zOffset, xFrac);
                tangent.z = VoxelFilter_Extrude.Lerp(tangentX * this.tgnt_map[xCell].z * zOffset + tangentZ * this.norm_r_map[xCell].z, tangentX * this.tgnt_map[xNext].z * zOffset + tangentZ * this.norm_l_map[xNext].z, xFrac);
            }
            // Only xyz are renormalized: normal.y passes through unchanged until here, and
            // tangent.w keeps its value.
            float normalLength = Mathf.Sqrt(normal.x * normal.x + normal.y * normal.y + normal.z * normal.z);
            float tangentLength = Mathf.Sqrt(tangent.x * tangent.x + tangent.y * tangent.y + tangent.z * tangent.z);
            normal.x /= normalLength;
            normal.y /= normalLength;
            normal.z /= normalLength;
            tangent.x /= tangentLength;
            tangent.y /= tangentLength;
            tangent.z /= tangentLength;
            return;
        }
        // Mirrors the XZ path with z as the position along the profile and x as the scaled offset.
        // The tables' x entries feed the z components and their z entries feed the x components.
        float zPos = vertex.z;
        float xOffset = vertex.x - this.half_length;
        float normalAlong = normal.z;
        float normalAcross = normal.x;
        float tangentAlong = tangent.z;
        float tangentAcross = tangent.x;
        if (zPos < 0f)
        {
            vertex.x = this.vert_map[0].z * xOffset + this.half_length;
            return;
        }
        if (zPos > (float)this.size)
        {
            vertex.x = this.vert_map[this.size].z * xOffset + this.half_length;
            return;
        }
        int zCell = (int)(zPos + 0.0001f);
        float zFrac = zPos - (float)zCell;
        if (zFrac < 0.001f)
        {
            vertex.x = this.vert_map[zCell].z * xOffset + this.half_length;
            if (zCell == z)
            {
                normal.z = normalAlong * this.tgnt_map[zCell].x + normalAcross * this.norm_r_map[zCell].x * xOffset;
                normal.x = normalAlong * this.tgnt_map[zCell].z * xOffset + normalAcross * this.norm_r_map[zCell].z;
                tangent.z = tangentAlong * this.tgnt_map[zCell].x + tangentAcross * this.norm_r_map[zCell].x * xOffset;
                tangent.x = tangentAlong * this.tgnt_map[zCell].z * xOffset + tangentAcross * this.norm_r_map[zCell].z;
            }
            else
            {
                normal.z = normalAlong * this.tgnt_map[zCell].x + normalAcross * this.norm_l_map[zCell].x * xOffset;
                normal.x = normalAlong * this.tgnt_map[zCell].z * xOffset + normalAcross * this.norm_l_map[zCell].z;
                tangent.z = tangentAlong * this.tgnt_map[zCell].x + tangentAcross * this.norm_l_map[zCell].x * xOffset;
                tangent.x = tangentAlong * this.tgnt_map[zCell].z * xOffset + tangentAcross * this.norm_l_map[zCell].z;
            }
        }
        else
        {
            int zNext = zCell + 1;
            vertex.x = VoxelFilter_Extrude.Lerp(this.vert_map[zCell].z, this.vert_map[zNext].z, zFrac) * xOffset + this.half_length;
            normal.z = VoxelFilter_Extrude.Lerp(normalAlong * this.tgnt_map[zCell].x + normalAcross * this.norm_r_map[zCell].x * xOffset, normalAlong * this.tgnt_map[zNext].x + normalAcross * this.norm_l_map[zNext].x * xOffset, zFrac);
            normal.x = VoxelFilter_Extrude.Lerp(normalAlong * this.tgnt_map[zCell].z * xOffset + normalAcross * this.norm_r_map[zCell].z, normalAlong * this.tgnt_map[zNext].z * xOffset + normalAcross * this.norm_l_map[zNext].z, zFrac);
            tangent.z = VoxelFilter_Extrude.Lerp(tangentAlong * this.tgnt_map[zCell].x + tangentAcross * this.norm_r_map[zCell].x * xOffset, tangentAlong * this.tgnt_map[zNext].x + tangentAcross * this.norm_l_map[zNext].x * xOffset, zFrac);
            tangent.x = VoxelFilter_Extrude.Lerp(tangentAlong * this.tgnt_map[zCell].z * xOffset + tangentAcross * this.norm_r_map[zCell].z, tangentAlong * this.tgnt_map[zNext].z * xOffset + tangentAcross * this.norm_l_map[zNext].z, zFrac);
        }
        float normalLen = Mathf.Sqrt(normal.x * normal.x + normal.y * normal.y + normal.z * normal.z);
        float tangentLen = Mathf.Sqrt(tangent.x * tangent.x + tangent.y * tangent.y + tangent.z * tangent.z);
        normal.x /= normalLen;
        normal.y /= normalLen;
        normal.z /= normalLen;
        tangent.x /= tangentLen;
        tangent.y /= tangentLen;
        tangent.z /= tangentLen;
    }

    /// <summary>
    /// The result is not unit length; Filter normalizes after combining. tangent.x is the index
    /// step, which is 1 between neighbouring points.
    /// </summary>
    private static Vector3 TangentToNormal(Vector3 tangent)
    {
        return new Vector3(-tangent.z / tangent.x, 0f, 1f);
    }

    /// <summary>
    /// Unclamped, so a t outside [0, 1] extrapolates.
    /// </summary>
    private static float Lerp(float a, float b, float t)
    {
        return a + (b - a) * t;
    }

    /// <summary>
    /// Reads a skipped leading byte, then axis, size and length as single bytes, then size + 1
    /// records of int state and float x and y. Only states and points are restored; keys and tables
    /// stay as ResetData left them until Normalize runs.
    /// </summary>
    public override void Import(BinaryReader r)
    {
        this.ResetData();
        r.ReadByte();
        this.axis = (EAxis)r.ReadByte();
        this.size = (int)r.ReadByte();
        this.length = (int)r.ReadByte();
        this.half_length = 0.5f * (float)this.length;
        for (int i = 0; i <= this.size; i++)
        {
            this.stateSet[i] = r.ReadInt32();
            this.pointSet[i].x = r.ReadSingle();
            this.pointSet[i].y = r.ReadSingle();
        }
    }

    /// <summary>
    /// Writes the layout Import reads. Size and length are cast to bytes, so only their low 8 bits
    /// are stored.
    /// </summary>
    public override void Export(BinaryWriter w)
    {
        w.Write((byte)0);
        w.Write((byte)this.axis);
        w.Write((byte)this.size);
        w.Write((byte)this.length);
        for (int i = 0; i <= this.size; i++)
        {
            w.Write(this.stateSet[i]);
            w.Write(this.pointSet[i].x);
            w.Write(this.pointSet[i].y);
        }
    }

    /// <summary>
    /// Per-point state: a positive value makes a key for Normalize. At inner points, 0 or 1 smooths
    /// the normal and any other value keeps a crease.
    /// </summary>
    public int[] stateSet;

    /// <summary>
    /// Per-point (position, scale). Normalize resets x to the index and keeps y within [0.1, 1.5].
    /// </summary>
    public Vector2[] pointSet;

    /// <summary>
    /// Extent across the profile; half_length is the centre that Filter scales around.
    /// </summary>
    public int length;

    public float half_length;

    /// <summary>
    /// Keys as (x, scale, z not set, index), with x kept equal to w after Normalize.
    /// </summary>
    private Vector4[] keySet;

    private int keyCount;

    /// <summary>
    /// Profile curve points (index, 0, scale), filled up to size + 2.
    /// </summary>
    private Vector3[] vert_map;

    /// <summary>
    /// Normal used on the left side of each point; the right-side table below matches it except at
    /// creases.
    /// </summary>
    private Vector3[] norm_l_map;

    private Vector3[] norm_r_map;

    private Vector3[] norm_map;

    /// <summary>
    /// Mean of the left and right side differences for each point.
    /// </summary>
    private Vector3[] tgnt_map;

    /// <summary>
    /// Capacity of every array. Points run from 0 to size, and GenerateMapping writes up to size +
    /// 2, so size must stay at or below 253.
    /// </summary>
    public const int MAX_ARR_LEN = 256;
}
