/*
 * Bends voxel mesh geometry along a 2D curve laid out over grid indices 0..size on the X or Z
 * axis. Callers set stateSet and pointSet; Normalize then turns the entries with positive state
 * into a key list, repairs it, and linearly fills pointSet for every index. GenerateMapping turns
 * those points into per-index positions, left, right and averaged normals, and tangents. Filter
 * uses those maps to move each vertex, normal and tangent onto the curve. Init or Import must
 * allocate the arrays before any other call, and Free releases them.
 */
using System;
using System.IO;
using UnityEngine;

public class VoxelFilter_Curve : VoxelFilter
{
    /// <summary>
    /// Arrays are indexed 0..size, so size must stay at or below 255; Export also writes size as a
    /// single byte.
    /// </summary>
    public const int MAX_ARR_LEN = 256;

    /// <summary>
    /// A positive entry makes that index a key in Normalize; GenerateMapping treats 0 and 1 as
    /// smooth joins and any other value as a hard corner with separate left and right normals.
    /// </summary>
    public int[] stateSet;
    /// <summary>
    /// Only entries at key indices are inputs: Normalize overwrites every other entry with values
    /// interpolated between keys.
    /// </summary>
    public Vector2[] pointSet;

    /// <summary>
    /// x and y hold a key's curve position and w its grid index; only the first keyCount entries
    /// are valid, and the rest are cleared in Normalize.
    /// </summary>
    private Vector4[] keySet;
    private int keyCount;

    /// <summary>
    /// These maps have two slots beyond MAX_ARR_LEN so GenerateMapping can pad indices size+1 and
    /// size+2 with the end values.
    /// </summary>
    private Vector3[] vert_map;
    private Vector3[] norm_l_map;
    private Vector3[] norm_r_map;
    private Vector3[] norm_map;
    private Vector3[] tgnt_map;

    public override int classId
    { 
        get { return 1; }
    }

    public override string displayName
    {
        get
        {
            if (axis == EAxis.X) return "横向弯折";
            return "纵向弯折";
        }
    }

    #region Operation

    /// <summary>
    /// size is set only for X or Z; the arrays are zeroed here, so the maps hold nothing useful
    /// until Normalize runs.
    /// </summary>
    public override void Init(EAxis _axis, IntVector3 _size)
    {
        axis = _axis;
        if (axis == EAxis.X) size = _size.x;
        else if (axis == EAxis.Z) size = _size.z;
        ResetData();
    }

    /// <summary>
    /// Reallocates every array at full capacity, so all states, points and keys start at zero.
    /// </summary>
    private void ResetData()
    {
        //最大支持256格宽的弯折数据
        stateSet = new int[MAX_ARR_LEN];
        pointSet = new Vector2[MAX_ARR_LEN];
        keySet = new Vector4[MAX_ARR_LEN];
        keyCount = 0;

        vert_map = new Vector3[MAX_ARR_LEN + 2];
        norm_l_map = new Vector3[MAX_ARR_LEN + 2];
        norm_r_map = new Vector3[MAX_ARR_LEN + 2];
        norm_map = new Vector3[MAX_ARR_LEN + 2];
        tgnt_map = new Vector3[MAX_ARR_LEN + 2];
    }

    /// <summary>
    /// Every array becomes null, so any method other than Init or Import would index a null array
    /// until one of them runs again.
    /// </summary>
    public override void Free()
    {
        axis = EAxis.None;

        stateSet = null;
        pointSet = null;
        keySet = null;

        vert_map = null;
        norm_l_map = null;
        norm_r_map = null;
        norm_map = null;
        tgnt_map = null;

        keyCount = 0;
        size = 0;
    }

    /// <summary>
    /// Clears the indices entering or leaving the range, then re-derives the curve; for example 10
    /// to 13 clears indices 11..13, and 13 to 10 clears 11..13 as well.
    /// </summary>
    public override void OnSizeChange(int _newsize)
    {
        if (_newsize > size)
        {
            Array.Clear(stateSet, size + 1, _newsize - size);
            Array.Clear(pointSet, size + 1, _newsize - size);
        }
        else if (size > _newsize)
        {
            Array.Clear(stateSet, _newsize + 1, size - _newsize);
            Array.Clear(pointSet, _newsize + 1, size - _newsize);
        }
        else return;

        size = _newsize;
        Normalize();
    }

    public override void OnExpand(int _head, int _tail)
    {
        if (_head == 0 && _tail == 0) return;

        // Clamps shrinking so at most size entries are dropped from the head and index 0 remains.
        if (size + _head < 0) _head = -size;
        // Array.Copy handles overlapping ranges in one array, so shifting right in place is valid;
        // with size 10 and head 2, entries 0..10 move to 2..12 and 0..1 are cleared.
        if (_head > 0)
        {
            Array.Copy(stateSet, 0, stateSet, _head, size + 1);
            Array.Clear(stateSet, 0, _head);
            Array.Copy(pointSet, 0, pointSet, _head, size + 1);
            Array.Clear(pointSet, 0, _head);
        }
        else if (_head < 0)
        {
            // Dropping the head would lose the left end key, so its state is kept and put back on
            // the new index 0 if that index has no key of its own.
            int oldleftval = (int)stateSet[0];
            Array.Copy(stateSet, -_head, stateSet, 0, size + _head + 1);
            Array.Copy(pointSet, -_head, pointSet, 0, size + _head + 1);

            if (oldleftval > 0 && stateSet[0] == 0) stateSet[0] = oldleftval;
        }
        size += _head;
        // Shifts every point by the same amount, so the curve keeps its shape relative to the
        // moved indices.
        for (int i = 0; i <= size; i++) pointSet[i].x += _head;

        if (size + _tail < 0) _tail = -size;
        if (_tail > 0)
        {
            Array.Clear(stateSet, size + 1, _tail);
            Array.Clear(pointSet, size + 1, _tail);
        }
        else if (_tail < 0)
        {
            // Dropping the tail works the same way: the old right end state is carried to the new
            // last index if that index is not a key.
            int oldrightval = (int)stateSet[size];
            Array.Clear(stateSet, size + _tail + 1, -_tail);
            Array.Clear(pointSet, size + _tail + 1, -_tail);
            if (oldrightval > 0 && stateSet[size + _tail] == 0) stateSet[size + _tail] = oldrightval;
        }
        size += _tail;

        Normalize();
    }

    /// <summary>
    /// Rebuilds keys from stateSet, repairs them, extends them to both ends, and fills every
    /// pointSet entry by linear interpolation before building the maps.
    /// </summary>
    public override void Normalize()
    {
        keyCount = 0;
        for (int i = 0; i <= size; i++)
        {
            if (stateSet[i] > 0)
            {
                keySet[keyCount].x = pointSet[i].x;
                keySet[keyCount].y = pointSet[i].y;
                keySet[keyCount].w = i;
                keyCount++;
            }
        }
        // With no keys the curve becomes a straight line from (0,0) to (size,0).
        if (keyCount == 0)
        {
            keySet[0].x = 0;
            keySet[0].y = 0;
            keySet[0].w = 0;
            keySet[1].x = size;
            keySet[1].y = 0;
            keySet[1].w = size;
            keyCount = 2;
        }

        // Only x is nudged, so two keys closer than 1e-4 end up 5e-4 apart along x.
        for (int i = 0; i < keyCount - 1; i++) // 保证左右点不重合
        {
            Vector3 p1 = keySet[i], p2 = keySet[i + 1];
            if ((p2 - p1).magnitude < 1e-4f)
            {
                keySet[i + 1].x = keySet[i].x + 5e-4f;
                keySet[i + 1].y = keySet[i].y;
                keySet[i + 1].z = keySet[i].z;
            }
        }
        // A near-zero angle between p1-p2 and p3-p2 means the curve folds back on itself at p2; p3
        // is pushed 3e-3 sideways along the normal of the right segment.
        for (int i = 0; i < keyCount - 2; i++) // 限制左右导数不平行
        {
            VectorLF3 p1 = (VectorLF3)(Vector3)keySet[i], p2 = (VectorLF3)(Vector3)keySet[i + 1], p3 = (VectorLF3)(Vector3)keySet[i + 2];
            VectorLF3 left = p1 - p2, right = p3 - p2;
            if (VectorLF3.AngleRAD(left, right) < 5e-4f) // 夹角接近零则移动右导数点
            {
                p3 += TangentToNormal(right) * 3e-3f;
                keySet[i + 2].x = (float)p3.x;
                keySet[i + 2].y = (float)p3.y;
                keySet[i + 2].z = (float)p3.z;
            }
        }

        // Keys must start at index 0, so a key with w 0 is inserted in front and extrapolated from
        // the slope of the first segment.
        if (keySet[0].w > 0) //添加首关键帧
        {
            Array.Copy(keySet, 0, keySet, 1, keyCount);
            keyCount++;
            keySet[0].w = 0;
            // With one key the extension is horizontal: a key at index 3 with point (5,2) gets a
            // head point of (2,2).
            if (keyCount == 2)
            {
                keySet[0].x = keySet[1].x - keySet[1].w;
                keySet[0].y = keySet[1].y;
            }
            else
            {
                // Example: keys at w 2 (4,1) and w 6 (8,5) give span (4,4) over 4, so the head is
                // (4-1*2, 1-1*2) = (2,-1).
                Vector4 span = keySet[2] - keySet[1];
                if (span.x == 0 && span.y == 0) span.x = span.w; //避免导数为0
                keySet[0].x = keySet[1].x - span.x / span.w * keySet[1].w;
                keySet[0].y = keySet[1].y - span.y / span.w * keySet[1].w;
            }
        }
        // The tail key at index size is extrapolated the same way over space = size minus the last
        // key index; a zero-length last segment falls back to a horizontal slope of one x unit per
        // index.
        if (keySet[keyCount - 1].w < size - 0.00001f) //添加尾关键帧
        {
            keyCount++;
            keySet[keyCount - 1].w = size;
            float space = size - keySet[keyCount - 2].w;
            if (keyCount == 2)
            {
                keySet[keyCount - 1].x = keySet[keyCount - 2].x + space;
                keySet[keyCount - 1].y = keySet[keyCount - 2].y;
            }
            else
            {
                Vector4 span = keySet[keyCount - 2] - keySet[keyCount - 3];
                if (span.x * span.x + span.y * span.y < 1.0000001e-06f) span.x = span.w; //避免导数为0
                keySet[keyCount - 1].x = keySet[keyCount - 2].x + span.x / span.w * space;
                keySet[keyCount - 1].y = keySet[keyCount - 2].y + span.y / span.w * space;
            }
        }
        // Clearing the unused keys keeps earlier keys from leaking into the next pass.
        Array.Clear(keySet, keyCount, MAX_ARR_LEN - keyCount);

        // Key indices rise strictly, so num advances at most one segment per index and the key
        // points are reproduced exactly: with keys at w 0 (0,0) and w 4 (8,4), index 1 gets t 0.25
        // and point (2,1).
        int num = 0;
        for (int i = 0; i <= size; i++)
        {
            if (i >= keySet[num + 1].w + 0.00001f) num++;

            Vector4 p1 = keySet[num];
            Vector4 span = keySet[num + 1] - p1;

            float t = span.w > 0 ? (i - p1.w) / span.w : 0;
            pointSet[i].x = p1.x + span.x * t;
            pointSet[i].y = p1.y + span.y * t;
        }
        // Clears entries past size so later shifts and size changes start from zeros.
        Array.Clear(stateSet, size + 1, MAX_ARR_LEN - size - 1);
        Array.Clear(pointSet, size + 1, MAX_ARR_LEN - size - 1);

        GenerateMapping();
    }

    /// <summary>
    /// Builds the per-index maps that Filter reads; size must already be normalized and the arrays
    /// allocated.
    /// </summary>
    private void GenerateMapping()
    {
        for (int i = 0; i <= size; i++)
        {
            vert_map[i].x = pointSet[i].x;
            vert_map[i].y = pointSet[i].y;
            vert_map[i].z = 0;
        }

        Vector3 dvertex = vert_map[0] - vert_map[size];
        // Ends within about 0.03 units of each other count as joined, so each end takes its outer
        // tangent from the opposite end of the curve.
        bool isBridge = dvertex.sqrMagnitude < 1e-3f; //端对接
        for (int i = 0; i <= size; i++)
        {
            bool isp1 = i == 0, isp2 = i == size;
            bool isp1p2 = size == 0, connect = stateSet[i] == 0 || stateSet[i] == 1;
            // Open ends never connect, so their left and right sides share one normal.
            if (!isBridge && (isp1 || isp2)) connect = false;

            Vector3 left, right;
            if (isp1p2)
            {
                // A single point gets an upward normal and an X tangent, and the loop stops
                // because index 0 is the only index.
                norm_l_map[i] = norm_r_map[i] = norm_map[i] = new Vector3(0, 1, 0);
                tgnt_map[i] = new Vector3(1, 0, 0);
                break;
            }
            else if (isp1)
            {
                right = vert_map[i + 1] - vert_map[i];
                norm_r_map[i] = TangentToNormal(right);
                if (connect)
                {
                    left = vert_map[size] - vert_map[size - 1];
                    norm_l_map[i] = TangentToNormal(left);
                }
                else
                {
                    left = right; //左切向取右切向
                    norm_l_map[i] = norm_r_map[i];
                }
            }
            else if (isp2)
            {
                left = vert_map[i] - vert_map[i - 1];
                norm_l_map[i] = TangentToNormal(left);
                if (connect)
                {
                    right = vert_map[1] - vert_map[0];
                    norm_r_map[i] = TangentToNormal(right);
                }
                else
                {
                    right = left;
                    norm_r_map[i] = norm_l_map[i];
                }
            }
            else
            {
                left = vert_map[i] - vert_map[i - 1];
                right = vert_map[i + 1] - vert_map[i];
                norm_l_map[i] = TangentToNormal(left);
                norm_r_map[i] = TangentToNormal(right);
            }

            norm_map[i] = (norm_l_map[i] + norm_r_map[i]).normalized;
            // Smooth joins share the averaged normal on both sides, so shading is continuous
            // across the point.
            if (connect)
            {
                norm_l_map[i].x = norm_r_map[i].x = norm_map[i].x;
                norm_l_map[i].y = norm_r_map[i].y = norm_map[i].y;
                norm_l_map[i].z = norm_r_map[i].z = norm_map[i].z;
            }
            // The tangent is the normalized sum of the two segment vectors, which bisects the
            // turn.
            tgnt_map[i] = (left + right).normalized;
            if (!connect)
            {
                // At hard corners the averaged normal is lengthened so offsets land on both side
                // faces: at a right angle each dot product is about 0.707 and the scale is about
                // 1.414; the 0.5 floor limits the scale to 2.
                float offset1 = 1 / Math.Max(0.5f, Vector3.Dot(norm_l_map[i], norm_map[i]));
                float offset2 = 1 / Math.Max(0.5f, Vector3.Dot(norm_r_map[i], norm_map[i]));
                norm_map[i] = (offset1 + offset2) * 0.5f * norm_map[i];
            }
        }

        // The curve is built in XY, so for Z the X parts move into Z and X is zeroed, while Y
        // parts stay unchanged.
        if (axis == EAxis.Z) // Z 轴弯曲时需要交换 X、Z 坐标和法线切向
        {
            for (int i = 0; i <= size; i++)
            {
                vert_map[i].z = vert_map[i].x;
                vert_map[i].x = 0;

                norm_l_map[i].z = norm_l_map[i].x;
                norm_l_map[i].x = 0;
                norm_r_map[i].z = norm_r_map[i].x;
                norm_r_map[i].x = 0;
                norm_map[i].z = norm_map[i].x;
                norm_map[i].x = 0;

                tgnt_map[i].z = tgnt_map[i].x;
                tgnt_map[i].x = 0;
            }
        }

        // 填充超出实际范围的点，防止去曲后得到意想不到的值
        vert_map[size + 1] = vert_map[size + 2] = vert_map[size];
        norm_l_map[size + 1] = norm_l_map[size + 2] = norm_l_map[size];
        norm_r_map[size + 1] = norm_r_map[size + 2] = norm_r_map[size];
        norm_map[size + 1] = norm_map[size + 2] = norm_map[size];
        tgnt_map[size + 1] = tgnt_map[size + 2] = tgnt_map[size];
    }

    /// <summary>
    /// The vertex's coordinate along the axis picks a place on the curve, and its height above B
    /// becomes an offset along the curve normal; the normal and tangent components are rotated into
    /// the tangent and normal basis, and tangent.w is left unchanged.
    /// </summary>
    public override void Filter(int x, int y, int z, ref Vector3 vertex, ref Vector3 normal, ref Vector4 tangent)
    {
        float B = 1; //偏移值/半格
        if (axis == EAxis.X)
        {
            float vert_vox = vertex.x;
            // vert_sqr is the height relative to B; B is added back after mapping, so a vertex at
            // height B sits exactly on the curve.
            float vert_sqr = vertex.y - B;
            float norm_vox = normal.x;
            float norm_sqr = normal.y;
            float tang_vox = tangent.x;
            float tang_sqr = tangent.y;
            // Outside 0..size the geometry continues straight along the end tangent, using the end
            // normal on that side.
            if (vert_vox < 0) //左侧网格
            {
                vertex.x = vert_map[0].x + norm_l_map[0].x * vert_sqr + tgnt_map[0].x * (vert_vox);
                vertex.y = vert_map[0].y + norm_l_map[0].y * vert_sqr + B + tgnt_map[0].y * (vert_vox);
                normal.x = norm_vox * tgnt_map[0].x + norm_sqr * norm_l_map[0].x;
                normal.y = norm_vox * tgnt_map[0].y + norm_sqr * norm_l_map[0].y;
                tangent.x = tang_vox * tgnt_map[0].x + tang_sqr * norm_l_map[0].x;
                tangent.y = tang_vox * tgnt_map[0].y + tang_sqr * norm_l_map[0].y;
            }
            else if (vert_vox > size) //右侧网格
            {
                vertex.x = vert_map[size].x + norm_r_map[size].x * vert_sqr + tgnt_map[size].x * (vert_vox - size);
                vertex.y = vert_map[size].y + norm_r_map[size].y * vert_sqr + B + tgnt_map[size].y * (vert_vox - size);
                normal.x = norm_vox * tgnt_map[size].x + norm_sqr * norm_r_map[size].x;
                normal.y = norm_vox * tgnt_map[size].y + norm_sqr * norm_r_map[size].y;
                tangent.x = tang_vox * tgnt_map[size].x + tang_sqr * norm_r_map[size].x;
                tangent.y = tang_vox * tgnt_map[size].y + tang_sqr * norm_r_map[size].y;
            }
            else
            {
                // The 0.0001 bias rounds values just below a whole number up: 2.99995 gives index
                // 3 and a tiny negative fraction, which counts as sitting on point 3.
                int int_vox = (int)(vert_vox + 0.0001f);
                float tgt_vox = vert_vox - int_vox;
                if (tgt_vox < 0.001f) //非连接点，采样tgt方向
                {
                    vertex.x = vert_map[int_vox].x + norm_map[int_vox].x * vert_sqr;
                    vertex.y = vert_map[int_vox].y + norm_map[int_vox].y * vert_sqr + B;
                    // A vertex on its own voxel's index lies at that voxel's leading side, so it
                    // takes the right-side normal; otherwise it ends the previous voxel and takes
                    // the left-side normal.
                    if (int_vox == x) //OX
                    {
                        normal.x = norm_vox * tgnt_map[int_vox].x + norm_sqr * norm_r_map[int_vox].x;
                        normal.y = norm_vox * tgnt_map[int_vox].y + norm_sqr * norm_r_map[int_vox].y;
                        tangent.x = tang_vox * tgnt_map[int_vox].x + tang_sqr * norm_r_map[int_vox].x;
                        tangent.y = tang_vox * tgnt_map[int_vox].y + tang_sqr * norm_r_map[int_vox].y;
                    }
                    else //XO
                    {
                        normal.x = norm_vox * tgnt_map[int_vox].x + norm_sqr * norm_l_map[int_vox].x;
                        normal.y = norm_vox * tgnt_map[int_vox].y + norm_sqr * norm_l_map[int_vox].y;
                        tangent.x = tang_vox * tgnt_map[int_vox].x + tang_sqr * norm_l_map[int_vox].x;
                        tangent.y = tang_vox * tgnt_map[int_vox].y + tang_sqr * norm_l_map[int_vox].y;
                    }
                }
                else //连接点，插值
                {
                    // Fractions from 0.001 upward interpolate between the two points, using the
                    // right normal of the lower point and the left normal of the upper one, which
                    // are both the normals of the segment between them.
                    int int_r = int_vox + 1;
                    vertex.x = Lerp(vert_map[int_vox].x + norm_map[int_vox].x * vert_sqr, vert_map[int_r].x + norm_map[int_r].x * vert_sqr, tgt_vox);
                    vertex.y = Lerp(vert_map[int_vox].y + norm_map[int_vox].y * vert_sqr, vert_map[int_r].y + norm_map[int_r].y * vert_sqr, tgt_vox) + B;
                    normal.x = Lerp(
                        norm_vox * tgnt_map[int_vox].x + norm_sqr * norm_r_map[int_vox].x,
                        norm_vox * tgnt_map[int_r].x + norm_sqr * norm_l_map[int_r].x,
                        tgt_vox);
                    normal.y = Lerp(
                        norm_vox * tgnt_map[int_vox].y + norm_sqr * norm_r_map[int_vox].y,
                        norm_vox * tgnt_map[int_r].y + norm_sqr * norm_l_map[int_r].y,
                        tgt_vox);
                    tangent.x = Lerp(
                        tang_vox * tgnt_map[int_vox].x + tang_sqr * norm_r_map[int_vox].x,
                        tang_vox * tgnt_map[int_r].x + tang_sqr * norm_l_map[int_r].x,
                        tgt_vox);
                    tangent.y = Lerp(
                        tang_vox * tgnt_map[int_vox].y + tang_sqr * norm_r_map[int_vox].y,
                        tang_vox * tgnt_map[int_r].y + tang_sqr * norm_l_map[int_r].y,
                        tgt_vox);
                }
            }
        }
        else
        {
            // Same mapping for the Z axis, reading and writing the Z components and comparing
            // against the z voxel index.
            float vert_vox = vertex.z;
            float vert_sqr = vertex.y - B;
            float norm_vox = normal.z;
            float norm_sqr = normal.y;
            float tang_vox = tangent.z;
            float tang_sqr = tangent.y;
            if (vert_vox < 0) //左侧网格
            {
                vertex.z = vert_map[0].z + norm_l_map[0].z * vert_sqr + tgnt_map[0].z * (vert_vox);
                vertex.y = vert_map[0].y + norm_l_map[0].y * vert_sqr + B + tgnt_map[0].y * (vert_vox);
                normal.z = norm_vox * tgnt_map[0].z + norm_sqr * norm_l_map[0].z;
                normal.y = norm_vox * tgnt_map[0].y + norm_sqr * norm_l_map[0].y;
                tangent.z = tang_vox * tgnt_map[0].z + tang_sqr * norm_l_map[0].z;
                tangent.y = tang_vox * tgnt_map[0].y + tang_sqr * norm_l_map[0].y;
            }
            else if (vert_vox > size) //右侧网格
            {
                vertex.z = vert_map[size].z + norm_r_map[size].z * vert_sqr + tgnt_map[size].z * (vert_vox - size);
                vertex.y = vert_map[size].y + norm_r_map[size].y * vert_sqr + B + tgnt_map[size].y * (vert_vox - size);
                normal.z = norm_vox * tgnt_map[size].z + norm_sqr * norm_r_map[size].z;
                normal.y = norm_vox * tgnt_map[size].y + norm_sqr * norm_r_map[size].y;
                tangent.z = tang_vox * tgnt_map[size].z + tang_sqr * norm_r_map[size].z;
                tangent.y = tang_vox * tgnt_map[size].y + tang_sqr * norm_r_map[size].y;
            }
            else
            {
                int int_vox = (int)(vert_vox + 0.0001f);
                float tgt_vox = vert_vox - int_vox;
                if (tgt_vox < 0.001f) //非连接点，采样tgt方向
                {
                    vertex.z = vert_map[int_vox].z + norm_map[int_vox].z * vert_sqr;
                    vertex.y = vert_map[int_vox].y + norm_map[int_vox].y * vert_sqr + B;
                    if (int_vox == z) //OX
                    {
                        normal.z = norm_vox * tgnt_map[int_vox].z + norm_sqr * norm_r_map[int_vox].z;
                        normal.y = norm_vox * tgnt_map[int_vox].y + norm_sqr * norm_r_map[int_vox].y;
                        tangent.z = tang_vox * tgnt_map[int_vox].z + tang_sqr * norm_r_map[int_vox].z;
                        tangent.y = tang_vox * tgnt_map[int_vox].y + tang_sqr * norm_r_map[int_vox].y;
                    }
                    else //XO
                    {
                        normal.z = norm_vox * tgnt_map[int_vox].z + norm_sqr * norm_l_map[int_vox].z;
                        normal.y = norm_vox * tgnt_map[int_vox].y + norm_sqr * norm_l_map[int_vox].y;
                        tangent.z = tang_vox * tgnt_map[int_vox].z + tang_sqr * norm_l_map[int_vox].z;
                        tangent.y = tang_vox * tgnt_map[int_vox].y + tang_sqr * norm_l_map[int_vox].y;
                    }
                }
                else //连接点，插值
                {
                    int int_r = int_vox + 1;
                    vertex.z = Lerp(vert_map[int_vox].z + norm_map[int_vox].z * vert_sqr, vert_map[int_r].z + norm_map[int_r].z * vert_sqr, tgt_vox);
                    vertex.y = Lerp(vert_map[int_vox].y + norm_map[int_vox].y * vert_sqr, vert_map[int_r].y + norm_map[int_r].y * vert_sqr, tgt_vox) + B;
                    normal.z = Lerp(
                        norm_vox * tgnt_map[int_vox].z + norm_sqr * norm_r_map[int_vox].z,
                        norm_vox * tgnt_map[int_r].z + norm_sqr * norm_l_map[int_r].z,
                        tgt_vox);
                    normal.y = Lerp(
                        norm_vox * tgnt_map[int_vox].y + norm_sqr * norm_r_map[int_vox].y,
                        norm_vox * tgnt_map[int_r].y + norm_sqr * norm_l_map[int_r].y,
                        tgt_vox);
                    tangent.z = Lerp(
                        tang_vox * tgnt_map[int_vox].z + tang_sqr * norm_r_map[int_vox].z,
                        tang_vox * tgnt_map[int_r].z + tang_sqr * norm_l_map[int_r].z,
                        tgt_vox);
                    tangent.y = Lerp(
                        tang_vox * tgnt_map[int_vox].y + tang_sqr * norm_r_map[int_vox].y,
                        tang_vox * tgnt_map[int_r].y + tang_sqr * norm_l_map[int_r].y,
                        tgt_vox);
                }
            }
        }
    }

    /// <summary>
    /// Rotates the XY direction a quarter turn counterclockwise, so a tangent along +X gives an
    /// upward normal.
    /// </summary>
    private static Vector3 TangentToNormal(Vector3 tangent)
    {
        return new Vector3(-tangent.y, tangent.x, 0).normalized;
    }

    private static VectorLF3 TangentToNormal(VectorLF3 tangent)
    {
        return new VectorLF3(-tangent.y, tangent.x, 0).normalized;
    }

    private static float Lerp(float a, float b, float t)
    {
        return a + (b - a) * t;
    }

    #endregion

    #region IO

    /// <summary>
    /// Reads the layout Export writes; only states and points are restored, so keys and maps stay
    /// cleared until Normalize runs.
    /// </summary>
    public override void Import(BinaryReader r)
    {
        ResetData();
        r.ReadByte();
        axis = (EAxis)r.ReadByte();
        size = r.ReadByte();
        for (int i = 0; i <= size; i++)
        {
            stateSet[i] = r.ReadInt32();
            pointSet[i].x = r.ReadSingle();
            pointSet[i].y = r.ReadSingle();
        }
    }

    /// <summary>
    /// Layout: a version byte of 0, an axis byte and a size byte, then size+1 records each holding
    /// an Int32 state and the point's x and y as floats.
    /// </summary>
    public override void Export(BinaryWriter w)
    {
        w.Write((byte)0);// For Version
        w.Write((byte)axis);
        w.Write((byte)size);

        for (int i = 0; i <= size; i++)
        {
            w.Write(stateSet[i]);
            w.Write(pointSet[i].x);
            w.Write(pointSet[i].y);
        }
    }

    #endregion
}
