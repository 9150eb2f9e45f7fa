/*
 * Maintains a grid-based spatial hash. A static bucket map, loaded once from built-in bytes, turns
 * a world position into a bucket index. Each instance stores packed object entries in per-bucket
 * slices of one shared int pool. Callers insert, move and remove objects through packed addresses
 * they keep, and freed slots are reused through a per-bucket stack held in a parallel recycle
 * array. Area and ray queries fill activeBuckets with bucket indices, and the entity query scans
 * those buckets directly. LoadBucketMap must run before any instance is built or imported, because
 * every array size comes from the static bucketCount.
 */
using System;
using System.IO;
using UnityEngine;

public class HashSystem
{
    /// <summary>
    /// Packed entries hold the type in the top four bits and the object id in the low 28 bits, and
    /// 0 marks an empty slot. Bucket b owns the indices from bucketOffsets[b] up to
    /// bucketOffsets[b+1].
    /// </summary>
    public int[] hashPool;
    /// <summary>
    /// Parallel to hashPool: inside each bucket's slice, the first bucketRecycleCursors[b] ints
    /// form a stack of freed slot numbers, counted from the bucket start.
    /// </summary>
    public int[] hashRecycle;
    /// <summary>
    /// Start of each bucket's slice. The extra last entry marks the end of the used part of the
    /// pool, so a bucket's capacity is the difference of two neighbouring offsets.
    /// </summary>
    public int[] bucketOffsets;
    /// <summary>
    /// Next never-used slot per bucket, which is also the bound that queries scan up to.
    /// </summary>
    public int[] bucketCursors;
    public int[] bucketRecycleCursors;
    public int[] activeBuckets;
    public int activeBucketsCount;
    /// <summary>
    /// Per-bucket flags that the ray query uses to collect each bucket once.
    /// </summary>
    public int[] testBuckets;

    public static int bucketCount { get; private set; }
    public static float cellSize { get; private set; }
    public static int areaBucketsCount { get; private set; }

    public struct Cell
    {
        public short bucketIndex;
        public short dist;
    }

    /// <summary>
    /// Flattened 100 by 100 by 100 grid with areaBucketsCount entries per cell. A cell's first
    /// entry is the bucket that cell belongs to. Area queries read the following entries in order
    /// until one's dist exceeds the radius.
    /// </summary>
    public static Cell[] bucketMap;

    public HashSystem()
    {
        // The pool holds 128 ints per bucket, but only 32 per bucket are assigned below, which
        // leaves room for ExpandBucket before any reallocation.
        hashPool = new int[bucketCount * 128];
        hashRecycle = new int[bucketCount * 128];
        bucketOffsets = new int[bucketCount + 1];
        for (int i = 0; i < bucketCount + 1; i++)
            bucketOffsets[i] = 32 * i;

        bucketCursors = new int[bucketCount];
        bucketRecycleCursors = new int[bucketCount];
        activeBuckets = new int[bucketCount];
        testBuckets = new int[bucketCount];
    }

    /// <summary>
    /// Leaves every array null; Import allocates and fills them.
    /// </summary>
    public HashSystem(bool import)
    {
    }

    public void Free()
    {
        hashPool = null;
        hashRecycle = null;
        bucketOffsets = null;
        bucketCursors = null;
        bucketRecycleCursors = null;
        activeBuckets = null;
        testBuckets = null;
    }

    /// <summary>
    /// Empties every bucket but keeps bucketOffsets, so buckets keep any capacity they grew to.
    /// </summary>
    public void Clear()
    {
        Array.Clear(hashPool, 0, hashPool.Length);
        Array.Clear(hashRecycle, 0, hashRecycle.Length);

        Array.Clear(bucketCursors, 0, bucketCursors.Length);
        Array.Clear(bucketRecycleCursors, 0, bucketRecycleCursors.Length);
    }

    /// <summary>
    /// Doubles the capacity of bucket bidx by shifting every later bucket up by its current size.
    /// Example: if bucket 3 spans 96..128, num is 128 and num2 is 32; afterwards bucket 3 spans
    /// 96..160 and bucket 4 starts at 160. The bucket's own start does not move, so slot numbers
    /// already handed out stay valid.
    /// </summary>
    private void ExpandBucket(int bidx)
    {
        int num = bucketOffsets[bidx + 1];
        int num2 = num - bucketOffsets[bidx];
        if (bucketOffsets[bucketCount] + num2 > hashPool.Length)
        {
            // Small pools double in size; above 100000 ints the pool grows by half, or by the
            // needed amount if that is larger.
            int newLen = (hashPool.Length <= 100000) ? (hashPool.Length << 1) : Mathf.Max(hashPool.Length + num2, (int)((float)hashPool.Length * 1.5f));

            int[] array = hashPool;
            hashPool = new int[newLen];
            // Copies everything up to the end of the bucket as it is, then the later buckets
            // shifted by num2. The gap stays zero because the new array starts zeroed.
            Array.Copy(array, hashPool, num);
            if (bidx < bucketCount - 1)
                Array.Copy(array, num, hashPool, num + num2, array.Length - num);

            array = null;

            int[] array2 = hashRecycle;
            hashRecycle = new int[newLen];
            Array.Copy(array2, hashRecycle, num);
            if (bidx < bucketCount - 1)
                Array.Copy(array2, num, hashRecycle, num + num2, array2.Length - num);

            array2 = null;
        }
        else if (bidx < bucketCount - 1)
        {
            // Array.Copy handles the overlapping ranges. The vacated gap is then zeroed so stale
            // values in it are not read as objects.
            Array.Copy(hashPool, num, hashPool, num + num2, bucketOffsets[bucketCount] - num);
            Array.Clear(hashPool, num, num2);
            Array.Copy(hashRecycle, num, hashRecycle, num + num2, bucketOffsets[bucketCount] - num);
            Array.Clear(hashRecycle, num, num2);
        }

        for (int i = bidx + 1; i < bucketCount + 1; i++)
            bucketOffsets[i] += num2;
    }

    public int AddObjectToBucket(int objId, Vector3 pos, EObjectType type)
    {
        int bucketIdxAtPoint = GetBucketIdxAtPoint(pos);
        int num = bucketOffsets[bucketIdxAtPoint + 1] - bucketOffsets[bucketIdxAtPoint];
        int num2;

        // A freed slot popped from the bucket's recycle stack is used first; otherwise the next
        // fresh slot is taken.
        if (bucketRecycleCursors[bucketIdxAtPoint] > 0) 
            num2 = hashRecycle[(bucketRecycleCursors[bucketIdxAtPoint]--) - 1 + bucketOffsets[bucketIdxAtPoint]];
        else
            num2 = bucketCursors[bucketIdxAtPoint]++;

        // Expansion runs after the slot is taken. The slot lies below the old capacity and the
        // bucket start stays put, so num2 remains valid.
        if (bucketCursors[bucketIdxAtPoint] >= num)
            ExpandBucket(bucketIdxAtPoint);

        int num3 = bucketOffsets[bucketIdxAtPoint] + num2;
        hashPool[num3] = (((int)type << 28) | objId & 0xFFFFFFF);
        
        // The bucket goes in bits 22 and up and the slot in the low 22 bits. For example, bucket 5
        // slot 7 gives 20971527.
        return bucketIdxAtPoint << 22 | num2;
    }

    /// <summary>
    /// Only a positive entry is cleared and pushed. Removing the same address twice therefore
    /// recycles the slot once, and the stack holds distinct slots below the bucket's cursor.
    /// </summary>
    public void RemoveObjectFromBucket(int hashAddress)
    {
        int num = hashAddress >> 22;
        int num2 = hashAddress & 0x3FFFFF;
        int num3 = bucketOffsets[num] + num2;
        if (hashPool[num3] > 0)
        {
            hashPool[num3] = 0;
            hashRecycle[(bucketRecycleCursors[num]++) + bucketOffsets[num]] = num2;
        }
    }

    /// <summary>
    /// Moves the entry only when pos now maps to a different bucket. In that case the old address
    /// is freed, so the caller must store the returned one.
    /// </summary>
    public int UpdateObjectHashAddress(int hashAddress, int objId, Vector3 pos, EObjectType type)
    {
        if (GetBucketIdxAtPoint(pos) != hashAddress >> 22)
        {
            RemoveObjectFromBucket(hashAddress);
            return AddObjectToBucket(objId, pos, type);
        }
        return hashAddress;
    }

    /// <summary>
    /// Shifts each axis by 270, divides by cellSize, truncates and clamps to 0..99, so points
    /// outside the grid land in edge cells. Example with cellSize 10: the origin gives 27 on each
    /// axis, flat index 272727, and the result is that cell's first map entry.
    /// </summary>
    public int GetBucketIdxAtPoint(Vector3 pos)
    {
        int num = (int)((pos.x + 270f) / cellSize);
        int num2 = (int)((pos.y + 270f) / cellSize);
        int num3 = (int)((pos.z + 270f) / cellSize);
        num = ((num < 99) ? ((num < 0) ? 0 : num) : 99);
        num2 = ((num2 < 99) ? ((num2 < 0) ? 0 : num2) : 99);
        num3 = ((num3 < 99) ? ((num3 < 0) ? 0 : num3) : 99);
        int num4 = num3 * 100 * 100 + num2 * 100 + num;
        return bucketMap[num4 * areaBucketsCount].bucketIndex;
    }

    /// <summary>
    /// Divides pos by scale before the same lookup.
    /// </summary>
    public int GetBucketIdxAtPoint(Vector3 pos, float scale)
    {
        int num = (int)((pos.x / scale + 270f) / cellSize);
        int num2 = (int)((pos.y / scale + 270f) / cellSize);
        int num3 = (int)((pos.z / scale + 270f) / cellSize);
        num = ((num < 99) ? ((num < 0) ? 0 : num) : 99);
        num2 = ((num2 < 99) ? ((num2 < 0) ? 0 : num2) : 99);
        num3 = ((num3 < 99) ? ((num3 < 0) ? 0 : num3) : 99);
        int num4 = num3 * 100 * 100 + num2 * 100 + num;
        return bucketMap[num4 * areaBucketsCount].bucketIndex;
    }

    /// <summary>
    /// Overwrites activeBuckets with the center cell's entries up to the first one whose dist
    /// exceeds areaRadius.
    /// </summary>
    public void GetBucketIdxesInArea(Vector3 center, float areaRadius)
    {
        activeBucketsCount = 0;

        int num = (int)((center.x + 270f) / cellSize);
        int num2 = (int)((center.y + 270f) / cellSize);
        int num3 = (int)((center.z + 270f) / cellSize);
        num = ((num < 99) ? ((num < 0) ? 0 : num) : 99);
        num2 = ((num2 < 99) ? ((num2 < 0) ? 0 : num2) : 99);
        num3 = ((num3 < 99) ? ((num3 < 0) ? 0 : num3) : 99);
        int num4 = (num3 * 100 * 100 + num2 * 100 + num) * areaBucketsCount;
        
        for (int i = 0; i < areaBucketsCount; i++)
        {
            Cell cell = bucketMap[num4 + i];
            if (!(cell.dist <= areaRadius))
                break;

            activeBuckets[activeBucketsCount++] = cell.bucketIndex;
        }
    }

    /// <summary>
    /// Divides both the center and the radius by scale.
    /// </summary>
    public void GetBucketIdxesInArea(Vector3 center, float areaRadius, float scale)
    {
        activeBucketsCount = 0;
        int num = (int)((center.x / scale + 270f) / cellSize);
        int num2 = (int)((center.y / scale + 270f) / cellSize);
        int num3 = (int)((center.z / scale + 270f) / cellSize);
        num = ((num < 99) ? ((num < 0) ? 0 : num) : 99);
        num2 = ((num2 < 99) ? ((num2 < 0) ? 0 : num2) : 99);
        num3 = ((num3 < 99) ? ((num3 < 0) ? 0 : num3) : 99);
        int num4 = num3 * 100 * 100 + num2 * 100 + num;
        areaRadius /= scale;
        int num5 = num4 * areaBucketsCount;

        for (int i = 0; i < areaBucketsCount; i++)
        {
            Cell cell = bucketMap[num5 + i];
            if (!(cell.dist <= areaRadius))
                break;

            activeBuckets[activeBucketsCount++] = cell.bucketIndex;
        }
    }

    /// <summary>
    /// Flags the origin's bucket. It then walks from the far point, origin plus direction times
    /// dist, back toward the origin in steps of cellSize truncated to an int, flagging a 2 by 2 by
    /// 2 block at each sample. Example: dist 100 with cellSize 10.5 gives 10 samples, 10 to 100
    /// units back. Flagged buckets are listed in ascending index order.
    /// </summary>
    public void GetBucketIdxesAlongRay(Ray ray, float dist)
    {
        Array.Clear(testBuckets, 0, testBuckets.Length);
        activeBucketsCount = 0;
        int bucketIdxAtPoint = GetBucketIdxAtPoint(ray.origin);
        testBuckets[bucketIdxAtPoint] = 1;
        Vector3 direction = ray.direction;
        Vector3 center = ray.origin + direction * dist;
        bool dirx = direction.x >= 0f;
        bool diry = direction.y >= 0f;
        bool dirz = direction.z >= 0f;
        int num = (int)(dist / (int)cellSize);
        for (int i = 0; i < num; i++)
        {
            if (ActivateBucketAroundPoint(center - direction * ((int)cellSize * (i + 1)), bucketIdxAtPoint, dirx, diry, dirz)) 
                break;
        }
        for (int j = 0; j < testBuckets.Length; j++)
        {
            if (testBuckets[j] > 0)
                activeBuckets[activeBucketsCount++] = j;
        }
    }

    /// <summary>
    /// The block reaches one cell from the sample on each axis, following the sign of the
    /// direction. The method returns true, which ends the caller's walk, as soon as a cell belongs
    /// to the origin bucket. Cells flagged before that in the same call stay flagged.
    /// </summary>
    private bool ActivateBucketAroundPoint(Vector3 center, int originBucketIdx, bool dirx, bool diry, bool dirz)
    {
        int num = (int)((center.x + 270f) / cellSize);
        int num2 = (int)((center.y + 270f) / cellSize);
        int num3 = (int)((center.z + 270f) / cellSize);

        for (int i = 0; i < 2; i++)
        {
            for (int j = 0; j < 2; j++)
            {
                for (int k = 0; k < 2; k++)
                {
                    int cx = num + (dirx ? i : (-i));
                    int cy = num2 + (diry ? j : (-j));
                    int cz = num3 + (dirz ? k : (-k));
                    cx = ((cx < 99) ? ((cx < 0) ? 0 : cx) : 99);
                    cy = ((cy < 99) ? ((cy < 0) ? 0 : cy) : 99);
                    cz = ((cz < 99) ? ((cz < 0) ? 0 : cz) : 99);
                    int num4 = cz * 100 * 100 + cy * 100 + cx;
                    if (bucketMap[num4 * areaBucketsCount].bucketIndex == originBucketIdx)
                        return true;
                    testBuckets[bucketMap[num4 * areaBucketsCount].bucketIndex] = 1;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Only resets the count; the contents of activeBuckets stay.
    /// </summary>
    public void ClearActiveBuckets()
    {
        activeBucketsCount = 0;
    }

    /// <summary>
    /// Returns how many type-0 entities lie strictly within areaRadius of center, with their ids
    /// written to entityIds. Buckets are chosen as in GetBucketIdxesInArea and scanned up to their
    /// cursor. The array may be swapped for a larger one, which is why it is passed by ref.
    /// </summary>
    public int GetEntitiesInAreaNonAlloc(Vector3 center, float areaRadius, ref int[] entityIds, EntityData[] entityPool)
    {
        if (entityIds == null) return 0;

        int num = 0;
        Array.Clear(entityIds, 0, entityIds.Length);

        float num2 = areaRadius * areaRadius;
        int num3 = (int)((center.x + 270f) / cellSize);
        int num4 = (int)((center.y + 270f) / cellSize);
        int num5 = (int)((center.z + 270f) / cellSize);
        num3 = ((num3 < 99) ? ((num3 < 0) ? 0 : num3) : 99);
        num4 = ((num4 < 99) ? ((num4 < 0) ? 0 : num4) : 99);
        num5 = ((num5 < 99) ? ((num5 < 0) ? 0 : num5) : 99);
        int num6 = (num5 * 100 * 100 + num4 * 100 + num3) * areaBucketsCount;

        for (int areaBucketIdx = 0; areaBucketIdx < areaBucketsCount; areaBucketIdx++)
        {
            // Find next bucket within area
            Cell cell = bucketMap[num6 + areaBucketIdx];
            if (!(cell.dist <= areaRadius))
                break;

            // Fetch entity data
            int bucketIndex = cell.bucketIndex;
            int num7 = bucketOffsets[bucketIndex];
            int num8 = this.bucketCursors[bucketIndex];
            for (int i = 0; i < num8; i++)
            {
                int num9 = num7 + i;
                int num10 = hashPool[num9];
                // Skips empty or freed slots and any entry with nonzero type bits.
                if (num10 == 0 || num10 >> 28 != 0)
                    continue;

                int num11 = num10 & 0xFFFFFFF;
                ref EntityData entityData = ref entityPool[num11];
                // Skips entries whose pool record no longer carries the same id.
                if (entityData.id != num11)
                    continue;

                if (!((entityData.pos - center).sqrMagnitude < num2))
                    continue;

                entityIds[num++] = num11;

                // Grows the array when only one free element is left, for example at 1023 of 1024.
                if (num >= entityIds.Length - 1) _expand_arr(ref entityIds);
                
            }
        }

        return num;
    }

    /// <summary>
    /// Doubles the array and copies the old contents; a null array becomes a new 2048-element one.
    /// </summary>
    void _expand_arr(ref int[] _arr)
    {
        int prevlen = _arr == null ? 1024 : _arr.Length;
        int newlen = prevlen * 2;
        int[] arr = _arr;
        _arr = new int[newlen];
        if (arr != null) Array.Copy(arr, _arr, newlen > prevlen ? prevlen : newlen);
    }

    /// <summary>
    /// Writes the pool length, then pool and recycle values as interleaved pairs, then each offset
    /// followed by that bucket's two cursors. The end offset has no cursors. Import reads the same
    /// order.
    /// </summary>
    public void Export(BinaryWriter w)
    {
        w.Write(hashPool.Length);
        for (int i = 0; i < hashPool.Length; i++)
        {
            w.Write(hashPool[i]);
            w.Write(hashRecycle[i]);
        }

        for (int i = 0; i < bucketCount + 1; i++)
        {
            w.Write(bucketOffsets[i]);
            if (i < bucketCount)
            {
                w.Write(bucketCursors[i]);
                w.Write(bucketRecycleCursors[i]);
            }
        }
    }

    /// <summary>
    /// Bucket arrays are sized from the static bucketCount, so the bucket map loaded at import must
    /// match the one used at export.
    /// </summary>
    public void Import(BinaryReader r)
    {
        int num = r.ReadInt32();
        hashPool = new int[num];
        hashRecycle = new int[num];
        for (int i = 0; i < num; i++)
        {
            hashPool[i] = r.ReadInt32();
            hashRecycle[i] = r.ReadInt32();
        }

        bucketOffsets = new int[bucketCount + 1];
        bucketCursors = new int[bucketCount];
        bucketRecycleCursors = new int[bucketCount];
        for (int i = 0; i < bucketCount + 1; i++)
        {
            bucketOffsets[i] = r.ReadInt32();
            if (i < bucketCount)
            {
                bucketCursors[i] = r.ReadInt32();
                bucketRecycleCursors[i] = r.ReadInt32();
            }
        }

        activeBuckets = new int[bucketCount];
        testBuckets = new int[bucketCount];
    }

    /// <summary>
    /// Reads the bucket count, the cell size and the entries per cell, then one million cells times
    /// areaBucketsCount entries of two 16-bit values each.
    /// </summary>
    public static void LoadBucketMap()
    {
        using (MemoryStream memoryStream = new MemoryStream(Configs.builtin.bucketMap.bytes))
        {
            using (BinaryReader binaryReader = new BinaryReader(memoryStream))
            {
                bucketCount = binaryReader.ReadInt32();
                cellSize = binaryReader.ReadSingle();
                areaBucketsCount = binaryReader.ReadInt32();
                bucketMap = new Cell[1000000 * areaBucketsCount];

                for (int i = 0; i < bucketMap.Length; i++)
                {
                    bucketMap[i].bucketIndex = binaryReader.ReadInt16();
                    bucketMap[i].dist = binaryReader.ReadInt16();
                }
            }
        }
    }
}
