/*
 * Models one conveyor path as a byte array of cells in which every cargo fills 10 consecutive
 * non-zero cells (head markers, a sign cell, four id digits, a rear marker), kept alongside
 * per-cell positions and rotations and a list of (begin, length, speed) chunks covering the cells.
 * Update advances the cells of each chunk toward higher indices by up to that chunk's speed, and
 * hands the cargo whose rear sits on the last cell to outputPath at outputIndex. The shaping
 * methods (AddBuffer, TruncBuffer, PathConcat, PathCopy, PathClose, PathOpen) rewrite cells and
 * poses, then bring the chunk list back in line, mostly through InsertChunk or ArrangeChunk.
 * Insert, pick and query methods find cargos by scanning for marker bytes and decode ids into
 * cargoContainer.cargoPool, and many of them lock the buffer array. updateLen bounds the cells
 * Update may move, and the single-cargo remove and pick methods raise it so that cargos queued
 * behind a freed slot can move again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public class CargoPath
{
    /// <summary>
    /// Identifier written by Export; Update orders its two buffer locks by comparing it with
    /// outputPath.id, and a closed path registers it in its own inputPaths.
    /// </summary>
    public int id;
    /// <summary>
    /// Cell bytes along the path, zero meaning free; only the first bufferLength of the capacity
    /// entries are in use. Many methods lock on this array object, which SetCapacity and PathOpen
    /// replace with a new array.
    /// </summary>
    public byte[] buffer;
    /// <summary>
    /// Flat triples (begin, length, speed), chunkCount of them in use; after ArrangeChunk they are
    /// sorted, run contiguously from cell 0 to bufferLength, and no two neighbours share a speed.
    /// </summary>
    public int[] chunks;
    /// <summary>
    /// World pose of each cell, indexed like buffer; PresentCargos copies the pose at a cargo's
    /// sign cell onto that cargo.
    /// </summary>
    public Vector3[] pointPos;
    public Quaternion[] pointRot;

    public CargoContainer cargoContainer;
    /// <summary>
    /// Path that receives the cargo leaving this path's end; outputIndex is the sign-cell index on
    /// that path where the cargo is inserted, and it is -1 whenever outputPath is null.
    /// </summary>
    public CargoPath outputPath;
    public int outputIndex = -1;
    /// <summary>
    /// Output path id read by Import; Import leaves outputPath itself null and does not resolve
    /// this id into it.
    /// </summary>
    public int outputPathIdForImport;
    /// <summary>
    /// True while the path is a loop: its last kBuckleBufferLength cells form the buckle and
    /// outputPath points back at this path.
    /// </summary>
    public bool closed;

    /// <summary>
    /// Allocated length of buffer, pointPos and pointRot, of which bufferLength cells are used.
    /// </summary>
    int capacity;
    int bufferLength;
    int chunkCapacity;
    int chunkCount;
    /// <summary>
    /// Number of cells from index 0 that Update may move; Update shrinks it below a fully occupied
    /// run at its end, and edits and removals raise it again.
    /// </summary>
    int updateLen;

    public int pathLength
    {
        get { return bufferLength; }
    }

    // cargoCapacity 是真正能放下货物的长度（去掉轨道闭合区域）
    public int cargoCapacity
    {
        // Example: a closed path with bufferLength 109 reports 100 cells that can hold cargo.
        get
        {
            if (closed)
            {
                return bufferLength - kBuckleBufferLength;
            }
            return bufferLength;
        }
    }

    /// <summary>
    /// Ids of related belts and input paths; the AddRelated methods keep each list free of
    /// duplicates, and a closed path lists its own id in inputPaths.
    /// </summary>
    public List<int> belts;
    public List<int> inputPaths;

    public int modelBatchIndex;
    public int modelIndex;

    /// <summary>
    /// A cargo covers kCargoLength cells: its sign cell sits kCargoLeftMargin cells after the head
    /// and kCargoRightMargin cells before the rear, so its offsets run 0 to 9 with the sign at 4.
    /// </summary>
    public const int kCargoLength = 10;
    public const int kCargoLengthMinusOne = 9;
    public const int kCargoLeftMargin = 4;
    public const int kCargoRightMargin = 5;
    /// <summary>
    /// Offsets 1 to 3 of a cargo hold 247, 248 and 249, so for any marker byte f the sign cell lies
    /// 250 - f cells away: a head (246) gives +4 and a rear (255) gives -5, which is the jump the
    /// scanning methods make.
    /// </summary>
    public const byte kCargoHead = 246;
    public const byte kCargoRear = 255;
    public const byte kCargoSign = 250;
    /// <summary>
    /// Largest number of cells the insert methods scan and squeeze backward from the new cargo's
    /// rear.
    /// </summary>
    public const int kInsertSqueezeRange = 2880;
    /// <summary>
    /// Cells PathClose appends to join a loop's end back to its start; cargoCapacity and PathOpen
    /// subtract them again.
    /// </summary>
    public const int kBuckleBufferLength = 9;

    const int kInitialCap = 200;
    const int kInitialChunkCap = 6;

    /// <summary>
    /// Scratch triples for ArrangeChunk, InsertChunk and PathOpen, sized for 2 * chunkCapacity + 1
    /// triples because ArrangeChunk can add a gap chunk before every chunk plus one after the last.
    /// </summary>
    int[] _tmpchunks;

    /// <summary>
    /// capacity and chunkCapacity start at 0 and no arrays exist yet, so both Set calls allocate
    /// without copying anything.
    /// </summary>
    public CargoPath(CargoContainer _cargoContainer)
    {
        cargoContainer = _cargoContainer;
        SetCapacity(CargoPath.kInitialCap);
        SetChunkCapacity(kInitialChunkCap);
        belts = new List<int>(40);
        inputPaths = new List<int>(kCargoLength);
    }

    /// <summary>
    /// Writes version 1: header ints, the closed flag, the output id and index (0 and -1 without an
    /// output), the two list counts, then bufferLength cell bytes, chunkCount triples, bulk pose
    /// blocks and the two id lists. Import reads the fields back in exactly this order.
    /// </summary>
    public void Export(BinaryWriter w)
    {
        w.Write(1); // version
        w.Write(id);
        w.Write(capacity);
        w.Write(bufferLength);
        w.Write(chunkCapacity);
        w.Write(chunkCount);
        w.Write(updateLen);
        w.Write(closed);
        w.Write((outputPath == null) ? 0 : outputPath.id);
        w.Write((outputPath == null) ? -1 : outputIndex);
        w.Write(belts.Count);
        w.Write(inputPaths.Count);
        w.Write(buffer, 0, bufferLength);
        for (var i = 0; i < chunkCount; i++)
        {
            w.Write(chunks[i * 3]);
            w.Write(chunks[i * 3 + 1]);
            w.Write(chunks[i * 3 + 2]);
        }
        UnsafeIO.WriteMassive<Vector3>(w.BaseStream, pointPos, bufferLength);
        UnsafeIO.WriteMassive<Quaternion>(w.BaseStream, pointRot, bufferLength);
        for (var i = 0; i < belts.Count; i++)
        {
            w.Write(belts[i]);
        }
        for (var i = 0; i < inputPaths.Count; i++)
        {
            w.Write(inputPaths[i]);
        }
    }

    /// <summary>
    /// Rebuilds the path from the Export layout. Free drops every array first, so the SetCapacity
    /// and SetChunkCapacity calls below allocate fresh arrays without copying old data, and a throw
    /// partway through leaves the path freed.
    /// </summary>
    public void Import(BinaryReader r)
    {
        Free();
        var version = r.ReadInt32();
        id = r.ReadInt32();
        var importCapacity = r.ReadInt32();
        var importBufferLength = r.ReadInt32();
        // Capacity must be positive and must hold the used cells, because every later read fills
        // the arrays up to bufferLength.
        if (importCapacity <= 0 || importBufferLength < 0 || importBufferLength > importCapacity)
        {
            throw new InvalidDataException("Invalid cargo path buffer size");
        }
        SetCapacity(importCapacity);
        bufferLength = importBufferLength;
        var importChunkCapacity = r.ReadInt32();
        var importChunkCount = r.ReadInt32();
        // The upper bound keeps the scratch size (2 * cap + 1) * 3 within int: cap <=
        // (int.MaxValue / 3 - 1) / 2 gives 2 * cap + 1 <= int.MaxValue / 3.
        if (importChunkCapacity <= 0 || importChunkCapacity > (int.MaxValue / 3 - 1) / 2
            || importChunkCount < 0 || importChunkCount > importChunkCapacity)
        {
            throw new InvalidDataException("Invalid cargo path chunk count");
        }
        SetChunkCapacity(importChunkCapacity);
        chunkCount = importChunkCount;
        updateLen = r.ReadInt32();
        if (updateLen < 0 || updateLen > bufferLength)
        {
            throw new InvalidDataException("Invalid cargo path update length");
        }
        closed = r.ReadBoolean();
        outputPathIdForImport = r.ReadInt32();
        outputIndex = r.ReadInt32();
        var beltCount = r.ReadInt32();
        var inputPathCount = r.ReadInt32();
        if (beltCount < 0 || inputPathCount < 0)
        {
            throw new InvalidDataException("Invalid cargo path list count");
        }
        // ReadExactly throws on a stream that ends early instead of leaving some cells unfilled.
        r.BaseStream.ReadExactly(buffer, 0, bufferLength);
        for (var i = 0; i < chunkCount; i++)
        {
            chunks[i * 3] = r.ReadInt32();
            chunks[i * 3 + 1] = r.ReadInt32();
            chunks[i * 3 + 2] = r.ReadInt32();
            // Each chunk must lie inside the used cells; comparing begin against bufferLength -
            // length avoids overflowing begin + length.
            if (chunks[i * 3] < 0 || chunks[i * 3 + 1] < 0 || chunks[i * 3] > bufferLength - chunks[i * 3 + 1])
            {
                throw new InvalidDataException("Invalid cargo path chunk");
            }
        }
        // Version 1 stores poses as bulk blocks; older data stores seven floats per cell: position
        // x, y, z, then rotation x, y, z, w.
        if (version >= 1)
        {
            UnsafeIO.ReadMassive<Vector3>(r.BaseStream, pointPos, bufferLength);
            UnsafeIO.ReadMassive<Quaternion>(r.BaseStream, pointRot, bufferLength);
        }
        else
        {
            for (var i = 0; i < bufferLength; i++)
            {
                pointPos[i].x = r.ReadSingle();
                pointPos[i].y = r.ReadSingle();
                pointPos[i].z = r.ReadSingle();
                pointRot[i].x = r.ReadSingle();
                pointRot[i].y = r.ReadSingle();
                pointRot[i].z = r.ReadSingle();
                pointRot[i].w = r.ReadSingle();
            }
        }
        // Free set both lists to null, so they are rebuilt here from the stored counts.
        belts = new List<int>();
        for (var i = 0; i < beltCount; i++)
        {
            belts.Add(r.ReadInt32());
        }
        inputPaths = new List<int>();
        for (var i = 0; i < inputPathCount; i++)
        {
            inputPaths.Add(r.ReadInt32());
        }
    }

    /// <summary>
    /// Reallocates the three per-cell arrays at newCap and copies the first min(newCap, old
    /// capacity) entries. Shrinking drops the rest, and bufferLength is left unchanged.
    /// </summary>
    public void SetCapacity(int newCap)
    {
        var oldbuffer = buffer;
        var oldPointPos = pointPos;
        var oldPointRot = pointRot;
        int keep = (newCap < this.capacity) ? newCap : this.capacity;
        this.buffer = new byte[newCap];
        this.pointPos = new Vector3[newCap];
        this.pointRot = new Quaternion[newCap];
        if (oldbuffer != null && keep > 0)
        {
            Array.Copy(oldbuffer, this.buffer, keep);
            Array.Copy(oldPointPos, this.pointPos, keep);
            Array.Copy(oldPointRot, this.pointRot, keep);
        }
        this.capacity = newCap;
    }

    /// <summary>
    /// Reallocates chunks and the scratch array for newCap chunks and copies min(newCap, old
    /// chunkCapacity) entries of each.
    /// </summary>
    public void SetChunkCapacity(int newCap)
    {
        var oldchunks = chunks;
        var oldtmpchunks = _tmpchunks;
        int keep = (newCap < this.chunkCapacity) ? newCap : this.chunkCapacity;
        this.chunks = new int[newCap * 3];
        this._tmpchunks = new int[(newCap * 2 + 1) * 3];
        if (oldchunks != null && this.chunkCapacity > 0)
        {
            Array.Copy(oldchunks, this.chunks, keep * 3);
            // When growing, keep * 6 + 3 is the whole old scratch array. This lets ArrangeChunk
            // grow capacity in the middle of its merge loop and still read the scratch entries it
            // has not merged yet.
            Array.Copy(oldtmpchunks, this._tmpchunks, keep * 6 + 3);
        }
        this.chunkCapacity = newCap;
    }

    /// <summary>
    /// Normalises the chunk list in two passes. The first copies chunks into scratch and adds
    /// speed-1 chunks for every uncovered gap, including one after the last chunk up to
    /// bufferLength. The second drops empty chunks and merges neighbours of equal speed back into
    /// chunks. Example: bufferLength 30 and (5,10,2) become (0,5,1),(5,10,2),(15,15,1);
    /// (0,10,1),(10,10,1) with bufferLength 20 become (0,20,1). The input must be sorted by begin
    /// without overlaps.
    /// </summary>
    void ArrangeChunk()
    {
        int pos = 0;
        int t = 0;
        for (int i = 0; i < chunkCount; i++)
        {
            int k = chunks[i * 3];
            int len = chunks[i * 3 + 1];
            int speed = chunks[i * 3 + 2];
            // A gap between the previous chunk's end and this begin becomes its own speed-1 chunk.
            if (k > pos)
            {
                this._tmpchunks[t * 3] = pos;
                this._tmpchunks[t * 3 + 1] = k - pos;
                this._tmpchunks[t * 3 + 2] = 1;
                t++;
            }
            this._tmpchunks[t * 3] = k;
            this._tmpchunks[t * 3 + 1] = len;
            this._tmpchunks[t * 3 + 2] = speed;
            t++;
            pos = k + len;
        }

        if (pos < bufferLength)
        {
            this._tmpchunks[t * 3] = pos;
            this._tmpchunks[t * 3 + 1] = bufferLength - pos;
            this._tmpchunks[t * 3 + 2] = 1;
            t++;
        }

        this.chunkCount = 0;
        int mergeBegin = 0;
        int mergeLength = 0;
        int mergeSpeed = 1;
        var oldchunkCount = t;
        for (int i = 0; i < oldchunkCount; i++)
        {
            int k = _tmpchunks[i * 3];
            int len = _tmpchunks[i * 3 + 1];
            int speed = _tmpchunks[i * 3 + 2];
            if (len == 0)
            {
                continue;
            }
            // A speed change flushes the pending run and clears mergeLength so the block below
            // starts a new run; an equal speed extends the run.
            if (mergeLength > 0)
            {
                if (mergeSpeed != speed)
                {
                    chunks[chunkCount * 3] = mergeBegin;
                    chunks[chunkCount * 3 + 1] = mergeLength;
                    chunks[chunkCount * 3 + 2] = mergeSpeed;
                    chunkCount++;
                    // Growing as soon as the list is full guarantees room for the next write.
                    if (chunkCount == chunkCapacity)
                    {
                        SetChunkCapacity(chunkCapacity * 2);
                    }
                    mergeLength = 0;
                }
                else
                {
                    mergeLength += len;
                }
            }
            // Starts a run on the first non-empty chunk and after every flush.
            if (mergeLength == 0)
            {
                mergeBegin = k;
                mergeLength = len;
                mergeSpeed = speed;
            }
        }
        if (mergeLength > 0)
        {
            chunks[chunkCount * 3] = mergeBegin;
            chunks[chunkCount * 3 + 1] = mergeLength;
            chunks[chunkCount * 3 + 2] = mergeSpeed;
            chunkCount++;
            if (chunkCount == chunkCapacity)
            {
                SetChunkCapacity(chunkCapacity * 2);
            }
            mergeLength = 0;
        }
    }

    /// <summary>
    /// Overrides the speed of cells [begin, begin + length) by rebuilding the list in scratch.
    /// Chunks before begin are copied and one crossing begin is cut there; the new chunk follows;
    /// then every chunk reaching past the new end is copied, cut to start at that end if it began
    /// earlier. ArrangeChunk then fills gaps and merges. Example: (0,30,1) with InsertChunk(10,5,3)
    /// gives (0,10,1),(10,5,3),(15,15,1).
    /// </summary>
    public void InsertChunk(int begin, int length, int speed)
    {
        // Splitting one chunk around the new one can add two entries, so capacity must exceed
        // chunkCount + 2.
        if (this.chunkCount + 2 >= this.chunkCapacity)
        {
            SetChunkCapacity(this.chunkCapacity * 2 + 2);
        }
        int t = 0;
        int i;
        for (i = 0; i < this.chunkCount; i++)
        {
            int k = chunks[i * 3];
            int len = chunks[i * 3 + 1];
            int speed2 = chunks[i * 3 + 2];
            if (k >= begin)
            {
                break;
            }
            if (begin < k + len)
            {
                _tmpchunks[t * 3] = k;
                _tmpchunks[t * 3 + 1] = begin - k;
                _tmpchunks[t * 3 + 2] = speed2;
                t++;
                break;
            }
            _tmpchunks[t * 3] = k;
            _tmpchunks[t * 3 + 1] = len;
            _tmpchunks[t * 3 + 2] = speed2;
            t++;
        }
        _tmpchunks[t * 3] = begin;
        _tmpchunks[t * 3 + 1] = length;
        _tmpchunks[t * 3 + 2] = speed;
        t++;
        int end = begin + length;
        for (i = 0; i < chunkCount; i++)
        {
            int k = chunks[i * 3];
            int len = chunks[i * 3 + 1];
            int speed2 = chunks[i * 3 + 2];
            int bound = k + len;
            if (bound > end)
            {
                if (k < end)
                {
                    _tmpchunks[t * 3] = end;
                    _tmpchunks[t * 3 + 1] = bound - end;
                    _tmpchunks[t * 3 + 2] = speed2;
                    t++;
                }
                else
                {
                    _tmpchunks[t * 3] = k;
                    _tmpchunks[t * 3 + 1] = len;
                    _tmpchunks[t * 3 + 2] = speed2;
                    t++;
                }
            }
        }
        Array.Copy(_tmpchunks, chunks, t * 3);
        chunkCount = t;
        ArrangeChunk();
    }

    /// <summary>
    /// Appends length cells with poses posAdd[i] + posOffset and rotations rotAdd[i], and gives
    /// them the speed through InsertChunk; posAdd and rotAdd need at least length entries. Capacity
    /// doubles until the new cells fit.
    /// </summary>
    public void AddBuffer(int length, int speed, Vector3[] posAdd, Quaternion[] rotAdd, Vector3 posOffset)
    {
        if (closed)
        {
            Assert.False(closed, "货运线已闭合，无法执行此操作");
            return;
        }
        if (length <= 0)
        {
            return;
        }
        while (bufferLength + length > capacity)
        {
            SetCapacity(capacity * 2);
        }
        int beginIndex = bufferLength;
        bufferLength += length;
        // Cells past the old end are cleared so the appended segment starts free, whatever those
        // cells held before.
        Array.Clear(buffer, beginIndex, length);
        InsertChunk(beginIndex, length, speed);
        for (int i = 0; i < length; i++)
        {
            pointPos[beginIndex + i] = posAdd[i] + posOffset;
        }
        Array.Copy(rotAdd, 0, pointRot, beginIndex, length);
        // After lengthening, updateLen covers the whole path again and the output link is dropped.
        updateLen = bufferLength;
        outputPath = null;
        outputIndex = -1;
    }

    /// <summary>
    /// Shortens the path to targetLen. Cargos from the one containing targetLen to the end are
    /// removed from cargoContainer and their cells cleared. Chunks starting past the new end are
    /// dropped, the last kept one is clipped, and the output link is dropped. A target at or beyond
    /// the current length does nothing.
    /// </summary>
    public void TruncBuffer(int targetLen)
    {
        if (closed)
        {
            Assert.False(closed, "货运线已闭合，无法执行此操作");
            return;
        }
        if (targetLen >= bufferLength)
        {
            return;
        }
        // An end argument of 0 tells RemoveCargosInSegment to run to the last cell.
        RemoveCargosInSegment(targetLen, 0);
        bufferLength = targetLen;
        updateLen = targetLen;
        // This local count shadows the field until it is stored below.
        int chunkCount = 0;
        for (int i = 0; i < this.chunkCount; i++)
        {
            int k = chunks[i * 3];
            int len = chunks[i * 3 + 1];
            if (k >= bufferLength)
            {
                break;
            }
            chunkCount++;
            if (k + len > bufferLength)
            {
                chunks[i * 3 + 1] = bufferLength - k;
            }
        }
        this.chunkCount = chunkCount;

        // 不是整数个（10个）货物的时候，取消最后一个货物的可视化
        if (bufferLength > 0)
        {
            // Only a last cell that belongs to a cargo but is not its rear means a cargo was cut;
            // the loop zeros back through that cargo's head without touching cargoContainer.
            byte n = buffer[bufferLength - 1];
            if (n != 0 && n != kCargoRear)
            {
                for (int i = bufferLength - 1; i >= 0; i--)
                {
                    byte k = buffer[i];
                    buffer[i] = 0;
                    if (k == kCargoHead)
                    {
                        break;
                    }
                }
            }
        }
        outputPath = null;
        outputIndex = -1;
    }

    /// <summary>
    /// Appends other's cells, chunks and poses after this path's end and takes over other's output
    /// link. other's cell bytes are zeroed, so its cargos remain only in this buffer. Concatenating
    /// a path with itself closes it instead.
    /// </summary>
    public void PathConcat(CargoPath other)
    {
        if (closed)
        {
            Assert.False(closed, "货运线已闭合，无法执行此操作");
            return;
        }
        if (other == this)
        {
            PathClose();
            return;
        }
        int len = other.bufferLength;
        if (len > 0)
        {
            while (bufferLength + len > capacity)
            {
                SetCapacity(capacity * 2);
            }
            // bufferLength grows first, so bufferLength - len below is the old end, where other's
            // data starts.
            bufferLength += len;
            Array.Copy(other.buffer, 0, buffer, this.bufferLength - len, len);
            Array.Clear(other.buffer, 0, len);
            while (chunkCount + other.chunkCount + 2 > chunkCapacity)
            {
                SetChunkCapacity(chunkCapacity * 2);
            }
            chunkCount += other.chunkCount;
            for (int i = 0; i < other.chunkCount; i++)
            {
                int dest = chunkCount - other.chunkCount + i;
                // Shifting other's chunk offsets by the old end keeps them aligned with the copied
                // cells; ArrangeChunk then merges equal speeds across the seam.
                chunks[dest * 3] = other.chunks[i * 3] + this.bufferLength - len;
                chunks[dest * 3 + 1] = other.chunks[i * 3 + 1];
                chunks[dest * 3 + 2] = other.chunks[i * 3 + 2];
            }
            ArrangeChunk();
            Array.Copy(other.pointPos, 0, this.pointPos, this.bufferLength - len, len);
            Array.Copy(other.pointRot, 0, this.pointRot, this.bufferLength - len, len);
        }
        updateLen = bufferLength;
        outputPath = other.outputPath;
        outputIndex = other.outputIndex;
    }

    /// <summary>
    /// Makes this path the tail of srcPath from srcBegin on. Clear empties this path; the cargo
    /// crossing srcBegin is removed from srcPath so that no cargo is split; then cells, poses and
    /// chunks from srcBegin move here, with offsets shifted by -srcBegin. srcPath's bytes from
    /// srcBegin are zeroed, but its bufferLength and chunks are not changed here.
    /// </summary>
    public void PathCopy(CargoPath srcPath, int srcBegin)
    {
        if (srcPath.closed)
        {
            Assert.False(srcPath.closed, "复制源已闭合，无法执行此操作");
            return;
        }
        Clear();
        int len = srcPath.bufferLength - srcBegin;
        if (len > 0)
        {
            while (len > capacity)
            {
                SetCapacity(capacity * 2);
            }
            bufferLength = len;
            srcPath.RemoveCargoAcrossIndex(srcBegin); // 防止chunk被切断
            Array.Copy(srcPath.buffer, srcBegin, buffer, 0, len);
            Array.Copy(srcPath.pointPos, srcBegin, pointPos, 0, len);
            Array.Copy(srcPath.pointRot, srcBegin, pointRot, 0, len);
            Array.Clear(srcPath.buffer, srcBegin, len);
            if (chunkCapacity < srcPath.chunkCapacity)
            {
                SetChunkCapacity(srcPath.chunkCapacity);
            }
            for (int i = 0; i < srcPath.chunkCount; i++)
            {
                // Chunks ending at or before srcBegin are skipped, and one crossing it is clipped
                // to start at 0. Example: srcBegin 20 and chunk (10,30,2) give (0,20,2).
                int k = srcPath.chunks[i * 3] - srcBegin;
                int l = srcPath.chunks[i * 3 + 1];
                int speed = srcPath.chunks[i * 3 + 2];
                int e = k + l;
                if (e > 0)
                {
                    if (k < 0)
                    {
                        k = 0;
                        l = e;
                    }
                    chunks[chunkCount * 3] = k;
                    chunks[chunkCount * 3 + 1] = l;
                    chunks[chunkCount * 3 + 2] = speed;
                    chunkCount++;
                }
            }
            ArrangeChunk();
        }
        // A fresh path with id 0 takes srcPath's id; a path with an existing id keeps it.
        if (id == 0)
        {
            id = srcPath.id;
        }
        outputPath = srcPath.outputPath;
        outputIndex = srcPath.outputIndex;
        updateLen = bufferLength;
    }

    /// <summary>
    /// Turns the path into a loop. It needs room for at least one cargo; it then appends 9 buckle
    /// cells with the first chunk's speed (or 1), lists itself as an input, and sets outputPath to
    /// itself at index 4. Index 4 is the sign cell of a cargo whose head sits at cell 0.
    /// </summary>
    public void PathClose()
    {
        if (closed)
        {
            Assert.False(closed, "货运线已经为闭合，断言失败");
            return;
        }
        if (bufferLength < kCargoLength)
        {
            Debug.LogError("货运线太短（或为空），无法闭合");
            return;
        }
        // posAdd and rotAdd are this path's own arrays, so the buckle repeats the poses of cells 0
        // to 8. AddBuffer also clears outputPath, which is set again below.
        AddBuffer(kBuckleBufferLength, chunkCount > 0 ? chunks[2] : 1, pointPos, pointRot, Vector3.zero);
        AddRelatedInputPath(id);
        Assert.Null(outputPath, "货运线闭合前 outputPath 应该已经被其他逻辑处理为空");
        outputPath = this;
        outputIndex = kCargoRightMargin - 1;
        // closed is set last because AddBuffer refuses to run on a closed path.
        closed = true;
        updateLen = bufferLength;
    }

    /// <summary>
    /// Cuts a loop so that the cell at openIdx becomes cell 0. It drops the output link and the
    /// self-input, deletes the cargo crossing openIdx, truncates the buckle, and then rotates
    /// cells, poses and chunks left by openIdx.
    /// </summary>
    public void PathOpen(int openIdx)
    {
        if (!closed)
        {
            Assert.True(closed, "货运线不为闭合状态，断言失败");
            return;
        }

        // openIdx is wrapped once into [0, blen). Example: with blen 100, -3 maps to 97 and 100
        // maps to 0, while 250 stays out of range and is rejected.
        int blen = bufferLength - kBuckleBufferLength;
        if (openIdx < 0)
        {
            openIdx += blen;
        }
        if (openIdx >= blen)
        {
            openIdx -= blen;
        }

        if (openIdx < 0 || openIdx >= blen)
        {
            Debug.LogError("切断的位置错误");
            return;
        }

        Assert.True(ReferenceEquals(this, outputPath));
        // closed must be false before TruncBuffer, which does nothing on a closed path.
        closed = false;
        UnsetOutput();
        RemoveRelatedInputPath(id);
        RemoveCargoAcrossIndex(openIdx);
        TruncBuffer(bufferLength - kBuckleBufferLength);
        if (openIdx > 0)
        {
            // The rotation writes into fresh arrays of the same capacity, so the old arrays serve
            // as the source.
            var oldbuffer = buffer;
            var oldPointPos = pointPos;
            var oldPointRot = pointRot;
            buffer = new byte[capacity];
            pointPos = new Vector3[capacity];
            pointRot = new Quaternion[capacity];
            // Splitting the chunk that crosses openIdx adds one entry.
            if (chunkCount + 1 >= chunkCapacity) {
                SetChunkCapacity(chunkCapacity * 2);
            }
            Array.Copy(oldbuffer, openIdx, buffer, 0, blen - openIdx);
            Array.Copy(oldbuffer, 0, buffer, blen - openIdx, openIdx);
            Array.Copy(oldPointPos, openIdx, pointPos, 0, blen - openIdx);
            Array.Copy(oldPointPos, 0, pointPos, blen - openIdx, openIdx);
            Array.Copy(oldPointRot, openIdx, pointRot, 0, blen - openIdx);
            Array.Copy(oldPointRot, 0, pointRot, blen - openIdx, openIdx);
            Array.Clear(_tmpchunks, 0, _tmpchunks.Length);
            Array.Copy(chunks, 0, _tmpchunks, 0, chunkCount * 3);
            Array.Clear(chunks, 0, chunks.Length);
            int t = 0;
            int begin = -1;
            for (int i = 0; i < chunkCount; i++)
            {
                int k = _tmpchunks[i * 3];
                int len = _tmpchunks[i * 3 + 1];
                int speed = _tmpchunks[i * 3 + 2];
                k -= openIdx;
                int e = k + len;
                // A chunk crossing openIdx splits: the part before openIdx moves to the end, the
                // part from openIdx starts at 0, and begin records the entry that starts at 0.
                // Example: blen 100, openIdx 30 and chunks (0,50,1),(50,50,2) give
                // (70,30,1),(0,20,1),(20,50,2) with begin 1.
                if (k < 0 && e > 0)
                {
                    chunks[t * 3] = k + blen;
                    chunks[t * 3 + 1] = -k;
                    chunks[t * 3 + 2] = speed;
                    t++;
                    begin = t;
                    chunks[t * 3] = 0;
                    chunks[t * 3 + 1] = e;
                    chunks[t * 3 + 2] = speed;
                    t++;
                }
                else
                {
                    // Chunks entirely before openIdx wrap to the end by adding blen; the first
                    // chunk at or after openIdx sets begin.
                    if (k < 0)
                    {
                        k += blen;
                    }
                    else
                    {
                        if (begin == -1)
                        {
                            begin = t;
                        }
                    }
                    chunks[t * 3] = k;
                    chunks[t * 3 + 1] = len;
                    chunks[t * 3 + 2] = speed;
                    t++;
                }
            }
            chunkCount = t;
            Assert.True(begin >= 0);
            Array.Clear(_tmpchunks, 0, _tmpchunks.Length);
            // Rotates the list so the entry starting at 0 comes first; the example above becomes
            // (0,20,1),(20,50,2),(70,30,1).
            if (begin > 0)
            {
                Array.Copy(chunks, 0, _tmpchunks, 0, chunkCount * 3);
                Array.Clear(chunks, 0, chunks.Length);
                Array.Copy(_tmpchunks, begin * 3, chunks, 0, (chunkCount - begin) * 3);
                Array.Copy(_tmpchunks, 0, chunks, (chunkCount - begin) * 3, begin * 3);
                Array.Clear(_tmpchunks, 0, _tmpchunks.Length);
            }
            ArrangeChunk();
        }
    }

    // 修改扣子（闭合部分）的速度和上一个载具一致
    public void SyncBuckleSpeed()
    {
        if (!closed)
        {
            return;
        }
        // Skips when the chunk array has room for at most one triple; chunks[2] is the first
        // chunk's speed, which the buckle cells take.
        if (chunks == null || chunks.Length <= 3)
        {
            return;
        }
        InsertChunk(bufferLength - kBuckleBufferLength, kBuckleBufferLength, chunks[2]);
    }

    public void AddRelatedBelt(int beltId)
    {
        if (!belts.Contains(beltId))
        {
            belts.Add(beltId);
        }
    }

    public void RemoveRelatedBelt(int beltId)
    {
        belts.Remove(beltId);
    }

    public void AddRelatedInputPath(int pathId) {
        if (!inputPaths.Contains(pathId)) {
            inputPaths.Add(pathId);
        }
    }

    public void RemoveRelatedInputPath(int pathId) {
        inputPaths.Remove(pathId);
    }

    /// <summary>
    /// A null path or a negative index clears the link, so outputPath and outputIndex are either
    /// both set or null and -1.
    /// </summary>
    public void SetOutput(CargoPath _outputPath, int _outputIndex)
    {
        if (_outputPath == null || _outputIndex < 0)
        {
            outputPath = null;
            outputIndex = -1;
            return;
        }
        outputPath = _outputPath;
        outputIndex = _outputIndex;
    }

    public void UnsetOutput()
    {
        outputPath = null;
        outputIndex = -1;
    }

    /// <summary>
    /// Empties the path while keeping its arrays and capacities; id is not reset.
    /// </summary>
    public void Clear()
    {
        bufferLength = 0;
        updateLen = 0;
        chunkCount = 0;
        closed = false;
        Array.Clear(buffer, 0, buffer.Length);
        Array.Clear(chunks, 0, chunks.Length);
        Array.Clear(pointPos, 0, pointPos.Length);
        Array.Clear(pointRot, 0, pointRot.Length);
        outputPath = null;
        outputIndex = -1;
        if (belts != null)
        {
            belts.Clear();
        }
        if (inputPaths != null)
        {
            inputPaths.Clear();
        }
    }

    /// <summary>
    /// Afterwards every array and both lists are null; Import reallocates them.
    /// </summary>
    public void Free()
    {
        Clear();
        buffer = null;
        chunks = null;
        pointPos = null;
        pointRot = null;
        _tmpchunks = null;
        belts = null;
        inputPaths = null;
    }

    public bool TryInsertCargo(int index, int cargoId)
    {
        int oldI = index + kCargoRightMargin;
        int begin = index - kCargoRightMargin;
        if (index < kCargoLeftMargin)
        {
            return false;
        }
        if (oldI >= bufferLength)
        {
            return false;
        }
        // Slides the slot back one cell at a time while the rear cell is occupied. Example: index
        // 20 with cells 25 down to 21 all occupied tries sign cells 20 to 16 and then fails.
        bool inserting = false;
        while (index > begin)
        {
            if (buffer[oldI] != 0) // occupied
            {
                index--;
                oldI--;
            }
            else
            {
                inserting = true;
                break;
            }
        }

        if (!inserting)
        {
            return false;
        }

        // Snaps the cargo forward so that its rear sits just before the first occupied cell among
        // the next five. Example: index 20 with cells 26 and 27 free and 28 occupied moves index
        // to 22, so the cargo covers 18 to 27.
        if (oldI + kCargoRightMargin + 1 < bufferLength) {
            if (buffer[++oldI] != 0) {
                index = oldI - 1 - kCargoRightMargin;
            }
            else if (buffer[++oldI] != 0) {
                index = oldI - 1 - kCargoRightMargin;
            }
            else if (buffer[++oldI] != 0) {
                index = oldI - 1 - kCargoRightMargin;
            }
            else if (buffer[++oldI] != 0) {
                index = oldI - 1 - kCargoRightMargin;
            }
            else if (buffer[++oldI] != 0) {
                index = oldI - 1 - kCargoRightMargin;
            }
        }

        // Sliding back may have put the sign below cell 4, where the head would fall before cell
        // 0.
        if (index < kCargoLeftMargin)
        {
            return false;
        }

        int neighborIndex = index + kCargoRightMargin;
        int neardist = 0;       // Nearest Dist
        int blank = 0;          // Blank Count
        bool blankStart = false;
        bool neighborTooFar = false;

        // Scans down from the rear cell: neardist counts the free run directly below it, and blank
        // counts every free cell. A run of 10 means the slot is already free. Reaching 10 free
        // cells in total with a shorter run means upstream cargos must be squeezed down. An
        // occupied rear cell fails at once, and running out of range fails too.
        for (int k = neighborIndex; k >= neighborIndex - kInsertSqueezeRange && k >= 0; k--)
        {
            if (buffer[k] == 0)
            {
                blank++;
                if (!blankStart)
                    neardist++;
            }
            else
            {
                blankStart = true;
                if (neardist < 1)
                {
                    return false;
                }
            }

            if (neardist == kCargoLength)
            {
                // free success
                InsertCargoDirect(index, cargoId);
                return true;
            }
            if (blank == kCargoLength)
            {
                neighborTooFar = true;
                break;
            }
        }

        // squeezeLen is how many more cells the slot needs (10 - neardist), and wposCur is the
        // lowest cell of the free run under the rear.
        if (neighborTooFar)
        {
            // try squeeze buffer
            var squeezeLen = blank - neardist;

            // w pos cur pos:
            var wposCur = neighborIndex - neardist + 1;

            // backward squeeze
            for (int i = index - kCargoLeftMargin; i >= neighborIndex - kInsertSqueezeRange && i >= 0; i--)
            {
                // Walking down from the new head's cell, each cargo head with free cells under it
                // has the whole block from that head up to wposCur shifted down by up to
                // squeezeLen. The stale copies left at the top of each shifted block add up to
                // exactly the cells from index - 4 that InsertCargoDirect then overwrites.
                if (buffer[i] == kCargoHead)
                {
                    int gap = 0;
                    for (int k = i - 1; k >= neighborIndex - kInsertSqueezeRange && k >= 0 && gap < squeezeLen; gap++, k--)
                    {
                        if (buffer[k] != 0)
                            break;
                    }
                    if (gap > 0)
                    {
                        // Moving i down by gap resumes the scan just below the gap that was
                        // closed.
                        Array.Copy(buffer, i, buffer, i - gap, wposCur - i);
                        squeezeLen -= gap;
                        wposCur -= gap;
                        i -= gap;
                    }
                }
            }

            if (squeezeLen == 0)
            {
                // squeeze success
                InsertCargoDirect(index, cargoId);
                return true;
            }

            Assert.CannotBeReached("断言失败：插入货物逻辑有误");
        }

        return false;
    }

    /// <summary>
    /// Same slide, snap and squeeze as TryInsertCargo, but under the buffer lock, and the cargo is
    /// created through InsertItemDirect only once a slot is found, so a failed attempt adds nothing
    /// to cargoContainer.
    /// </summary>
    public bool TryInsertItem(int index, int itemId, byte stack, byte inc)
    {
        lock (buffer)
        {
            int oldI = index + kCargoRightMargin;
            int begin = index - kCargoRightMargin;
            if (index < kCargoLeftMargin)
            {
                return false;
            }
            if (oldI >= bufferLength)
            {
                return false;
            }
            bool inserting = false;
            while (index > begin)
            {
                if (buffer[oldI] != 0) // occupied
                {
                    index--;
                    oldI--;
                }
                else
                {
                    inserting = true;
                    break;
                }
            }

            if (!inserting)
            {
                return false;
            }

            if (oldI + kCargoRightMargin + 1 < bufferLength) {
                if (buffer[++oldI] != 0) {
                    index = oldI - 1 - kCargoRightMargin;
                }
                else if (buffer[++oldI] != 0) {
                    index = oldI - 1 - kCargoRightMargin;
                }
                else if (buffer[++oldI] != 0) {
                    index = oldI - 1 - kCargoRightMargin;
                }
                else if (buffer[++oldI] != 0) {
                    index = oldI - 1 - kCargoRightMargin;
                }
                else if (buffer[++oldI] != 0) {
                    index = oldI - 1 - kCargoRightMargin;
                }
            }

            if (index < kCargoLeftMargin)
            {
                return false;
            }

            int neighborIndex = index + kCargoRightMargin;
            // Free head and rear cells mean the whole slot is free: a cargo is 10 non-zero cells,
            // so one inside the slot would have to fit in the 8 cells between them.
            int headIndex = index - kCargoLeftMargin;
            if (buffer[headIndex] == 0) {
                InsertItemDirect(index, itemId, stack, inc);
                return true;
            }

            // Clamping searchLimit at 0 once replaces the k >= 0 test in every loop below.
            int searchLimit = neighborIndex - kInsertSqueezeRange;
            if (searchLimit < 0)
                searchLimit = 0;
            int neardist = 0;
            int blank = 0;
            bool blankStart = false;
            bool neighborTooFar = false;

            for (int k = neighborIndex; k >= searchLimit; k--)
            {
                if (buffer[k] == 0)
                {
                    blank++;
                    if (!blankStart)
                        neardist++;
                }
                else
                {
                    // Hitting a rear skips the rest of that cargo: k -= 9 plus the loop's k--
                    // lands just below its head, so a rear at 50 continues the scan at 40.
                    blankStart = true;
                    if (neardist < 1)
                    {
                        return false;
                    }
                    else if (buffer[k] == kCargoRear)
                    {
                        // 优化：假设是货物堵死再插入，则忽略前一个货物
                        k -= 9;
                    }
                }

                if (neardist == kCargoLength)
                {
                    // free success
                    InsertItemDirect(index, itemId, stack, inc);
                    return true;
                }
                if (blank == kCargoLength)
                {
                    neighborTooFar = true;
                    break;
                }
            }

            if (neighborTooFar)
            {
                // try squeeze buffer
                var squeezeLen = blank - neardist;

                // w pos cur pos:
                var wposCur = neighborIndex - neardist + 1;

                // backward squeeze
                for (int i = index - kCargoLeftMargin; i >= searchLimit; i--)
                {
                    if (buffer[i] == kCargoHead)
                    {
                        int gap = 0;
                        for (int k = i - 1; k >= searchLimit && gap < squeezeLen; gap++, k--)
                        {
                            if (buffer[k] != 0)
                                break;
                        }
                        if (gap > 0)
                        {
                            Array.Copy(buffer, i, buffer, i - gap, wposCur - i);
                            squeezeLen -= gap;
                            wposCur -= gap;
                            i -= gap;
                        }
                    }
                }

                if (squeezeLen == 0)
                {
                    // squeeze success
                    InsertItemDirect(index, itemId, stack, inc);
                    return true;
                }

                Assert.CannotBeReached("断言失败：插入货物逻辑有误");
            }
        }

        return false;
    }

    /// <summary>
    /// Update uses this when a closed path feeds itself. It succeeds only when all 10 cells from
    /// index - 4 to index + 5 are free, and it never moves other cargos.
    /// </summary>
    public bool TryInsertCargoNoSqueeze(int index, int cargoId)
    {
        lock (buffer) {
            if (index < kCargoLeftMargin || index + kCargoRightMargin >= bufferLength) {
                return false;
            }
            if (buffer[index + kCargoRightMargin] != 0)
            {
                return false;
            }
            var offset = index - kCargoLeftMargin;
            for (int i = offset; i < index + kCargoRightMargin; i++)
            {
                if (buffer[i] != 0)
                {
                    return false;
                }
            }

            InsertCargoDirect(index, cargoId);
            return true;
        }
    }

    /// <summary>
    /// Writes a cargo into cells 0 to 9 with no bounds or occupancy check; the caller must know the
    /// slot is free.
    /// </summary>
    public void InsertCargoAtHeadDirect(int cargoId)
    {
        lock (buffer) {
            buffer[0] = kCargoHead;
            buffer[1] = 247;
            buffer[2] = 248;
            buffer[3] = 249;
            buffer[4] = kCargoSign;
            // The id is stored as four base-100 digits, least significant first, each plus 1 so
            // that no cargo cell is ever 0. Example: 12345 gives 46, 24, 2, 1, and the decoders'
            // sum of (b - 1) times powers of 100 gives back 12345.
            buffer[5] = (byte)(cargoId % 100 + 1);
            cargoId /= 100;
            buffer[6] = (byte)(cargoId % 100 + 1);
            cargoId /= 100;
            buffer[7] = (byte)(cargoId % 100 + 1);
            cargoId /= 100;
            buffer[8] = (byte)(cargoId % 100 + 1);
            buffer[9] = kCargoRear;
        }
    }

    /// <summary>
    /// Same layout starting at headIndex, which ends one past the rear; there is no bounds or
    /// occupancy check.
    /// </summary>
    public void InsertCargoAtHeadDirect(int cargoId, int headIndex)
    {
        lock (buffer) {
            buffer[headIndex++] = kCargoHead;
            buffer[headIndex++] = 247;
            buffer[headIndex++] = 248;
            buffer[headIndex++] = 249;
            buffer[headIndex++] = kCargoSign;
            buffer[headIndex++] = (byte)(cargoId % 100 + 1);
            cargoId /= 100;
            buffer[headIndex++] = (byte)(cargoId % 100 + 1);
            cargoId /= 100;
            buffer[headIndex++] = (byte)(cargoId % 100 + 1);
            cargoId /= 100;
            buffer[headIndex++] = (byte)(cargoId % 100 + 1);
            buffer[headIndex++] = kCargoRear;
        }
    }

    /// <summary>
    /// Writes the cargo with its sign at index, so it covers index - 4 to index + 5; the caller
    /// must have checked the slot.
    /// </summary>
    void InsertCargoDirect(int index, int cargoId)
    {
        int offset = index - kCargoLeftMargin;
        buffer[offset] = kCargoHead;
        buffer[offset + 1] = 247;
        buffer[offset + 2] = 248;
        buffer[offset + 3] = 249;
        buffer[offset + 4] = kCargoSign;
        buffer[offset + 5] = (byte)(cargoId % 100 + 1);
        cargoId /= 100;
        buffer[offset + 6] = (byte)(cargoId % 100 + 1);
        cargoId /= 100;
        buffer[offset + 7] = (byte)(cargoId % 100 + 1);
        cargoId /= 100;
        buffer[offset + 8] = (byte)(cargoId % 100 + 1);
        buffer[offset + 9] = kCargoRear;
    }

    /// <summary>
    /// The cargo is registered in cargoContainer before any cell is written, so callers must have
    /// found a free slot first.
    /// </summary>
    public void InsertItemDirect(int index, int itemId, byte stack, byte inc)
    {
        int cargoId = cargoContainer.AddCargo((short)itemId, stack, inc);
        int offset = index - kCargoLeftMargin;
        buffer[offset] = kCargoHead;
        buffer[offset + 1] = 247;
        buffer[offset + 2] = 248;
        buffer[offset + 3] = 249;
        buffer[offset + 4] = kCargoSign;
        buffer[offset + 5] = (byte)(cargoId % 100 + 1);
        cargoId /= 100;
        buffer[offset + 6] = (byte)(cargoId % 100 + 1);
        cargoId /= 100;
        buffer[offset + 7] = (byte)(cargoId % 100 + 1);
        cargoId /= 100;
        buffer[offset + 8] = (byte)(cargoId % 100 + 1);
        buffer[offset + 9] = kCargoRear;
    }

    // 注意：此方法不是线程安全的
    public bool InsertItemDirectWithFastCheck(int index, int itemId, byte stack, byte inc)
    {
        int offset = index - kCargoLeftMargin;
        // Checking only the slot's first and last cells is enough, by the same 10-cell argument as
        // in TryInsertItem.
        if (buffer[offset] == 0 && buffer[offset + 9] == 0)
        {
            int cargoId = cargoContainer.AddCargo((short)itemId, stack, inc);
            buffer[offset] = kCargoHead;
            buffer[offset + 1] = 247;
            buffer[offset + 2] = 248;
            buffer[offset + 3] = 249;
            buffer[offset + 4] = kCargoSign;
            buffer[offset + 5] = (byte)(cargoId % 100 + 1);
            cargoId /= 100;
            buffer[offset + 6] = (byte)(cargoId % 100 + 1);
            cargoId /= 100;
            buffer[offset + 7] = (byte)(cargoId % 100 + 1);
            cargoId /= 100;
            buffer[offset + 8] = (byte)(cargoId % 100 + 1);
            buffer[offset + 9] = kCargoRear;
            return true;
        }

        return false;
    }

    public bool TryInsertItemAtHead(int itemId, byte stack, byte inc)
    {
        lock (buffer) {
            // Cells 0 and 9 free means cells 0 to 9 are free.
            if (buffer[0] != 0 || buffer[9] != 0)
            {
                return false;
            }
            int cargoId = cargoContainer.AddCargo((short)itemId, stack, inc);
            buffer[0] = kCargoHead;
            buffer[1] = 247;
            buffer[2] = 248;
            buffer[3] = 249;
            buffer[4] = kCargoSign;
            buffer[5] = (byte)(cargoId % 100 + 1);
            cargoId /= 100;
            buffer[6] = (byte)(cargoId % 100 + 1);
            cargoId /= 100;
            buffer[7] = (byte)(cargoId % 100 + 1);
            cargoId /= 100;
            buffer[8] = (byte)(cargoId % 100 + 1);
            buffer[9] = kCargoRear;
            return true;
        }
    }

    public bool TryInsertItemAtHead(int itemId, byte stack, byte inc, int headIndex)
    {
        lock (buffer) {
            int nextIndex = headIndex + kCargoLengthMinusOne;
            // Rejects a slot whose rear would fall past the path end.
            if (bufferLength <= nextIndex)
            {
                return false;
            }
            if (buffer[headIndex] != 0 || buffer[nextIndex] != 0)
            {
                return false;
            }
            int cargoId = cargoContainer.AddCargo((short)itemId, stack, inc);
            buffer[headIndex++] = kCargoHead;
            buffer[headIndex++] = 247;
            buffer[headIndex++] = 248;
            buffer[headIndex++] = 249;
            buffer[headIndex++] = kCargoSign;
            buffer[headIndex++] = (byte)(cargoId % 100 + 1);
            cargoId /= 100;
            buffer[headIndex++] = (byte)(cargoId % 100 + 1);
            cargoId /= 100;
            buffer[headIndex++] = (byte)(cargoId % 100 + 1);
            cargoId /= 100;
            buffer[headIndex++] = (byte)(cargoId % 100 + 1);
            buffer[headIndex++] = kCargoRear;
            return true;
        }
    }


    /// <summary>
    /// Places the cargo at the start TestBlankAtHead returns, so it ends right before the first
    /// occupied cell among cells 10 to 19 and packs against the cargo ahead.
    /// </summary>
    public bool TryInsertItemAtHeadAndFillBlank(int itemId, byte stack, byte inc)
    {
        lock (buffer) {
            int headIndex = TestBlankAtHead();
            if (headIndex < 0)
            {
                return false;
            }
            int nextIndex = headIndex + kCargoLengthMinusOne;
            if (bufferLength <= nextIndex)
            {
                return false;
            }
            int cargoId = cargoContainer.AddCargo((short)itemId, stack, inc);
            buffer[headIndex++] = kCargoHead;
            buffer[headIndex++] = 247;
            buffer[headIndex++] = 248;
            buffer[headIndex++] = 249;
            buffer[headIndex++] = kCargoSign;
            buffer[headIndex++] = (byte)(cargoId % 100 + 1);
            cargoId /= 100;
            buffer[headIndex++] = (byte)(cargoId % 100 + 1);
            cargoId /= 100;
            buffer[headIndex++] = (byte)(cargoId % 100 + 1);
            cargoId /= 100;
            buffer[headIndex++] = (byte)(cargoId % 100 + 1);
            buffer[headIndex++] = kCargoRear;
            return true;
        }
    }

    // 仅检测 head 处及之前 kCargoLength 的，不可用于正常的连续更新
    public bool TryUpdateItemAtHeadAndFillBlank(int itemId, int maxStack, byte stack, byte inc) {
        lock (buffer) {
            int headIndex = TestBlankAtHead();
            if (headIndex < 0) {
                // With no free slot, the first cargo found in cells 0 to 9 absorbs the new stack
                // and inc when it holds the same item and the sum stays within maxStack; otherwise
                // nothing changes.
                int cargoIdWrapper = GetCargoIdAtIndex(0, kCargoLength);
                if (cargoIdWrapper == -1) {
                    return false;
                }
                ref Cargo cargo = ref cargoContainer.cargoPool[cargoIdWrapper];
                int stack1 = cargo.stack;
                if (cargo.item == itemId && (stack1 + stack) <= maxStack) {
                    cargo.stack += stack;
                    cargo.inc += inc;
                    return true;
                }
                return false;
            }
            int nextIndex = headIndex + kCargoLengthMinusOne;
            if (bufferLength <= nextIndex) {
                return false;
            }
            int cargoId = cargoContainer.AddCargo((short)itemId, stack, inc);
            buffer[headIndex++] = kCargoHead;
            buffer[headIndex++] = 247;
            buffer[headIndex++] = 248;
            buffer[headIndex++] = 249;
            buffer[headIndex++] = kCargoSign;
            buffer[headIndex++] = (byte)(cargoId % 100 + 1);
            cargoId /= 100;
            buffer[headIndex++] = (byte)(cargoId % 100 + 1);
            cargoId /= 100;
            buffer[headIndex++] = (byte)(cargoId % 100 + 1);
            cargoId /= 100;
            buffer[headIndex++] = (byte)(cargoId % 100 + 1);
            buffer[headIndex++] = kCargoRear;
            return true;
        }
    }

    /// <summary>
    /// Returns the item of the cargo covering index, or 0 for a free or out-of-range cell; stack
    /// and inc come from that cargo's pool entry.
    /// </summary>
    public int QueryItemAtIndex(int index, out byte stack, out byte inc)
    {
        lock (buffer) {
            stack = 0;
            inc = 0;
            if (index < 0)
            {
                return 0;
            }
            if (index >= bufferLength)
            {
                return 0;
            }
            if (buffer[index] == 0)
            {
                return 0;
            }
            int cargoRightMargin = index + kCargoLength - 1;
            if (cargoRightMargin >= bufferLength)
            {
                cargoRightMargin = bufferLength - 1;
            }

            stack = 1;
            // Scanning forward from any cell inside a cargo meets a marker within 10 cells, and k
            // += 250 - flag lands on the sign. Example: starting on sign + 2, the scan reads id
            // digits up to the rear at sign + 5, and 250 - 255 = -5 steps back to the sign.
            for (int k = index; k <= cargoRightMargin; k++)
            {
                byte flag = buffer[k];
                if (flag >= kCargoHead)
                {
                    k += 250 - flag;
                    int cargoId = buffer[k + 1] - 1 + (buffer[k + 2] - 1) * 100 + (buffer[k + 3] - 1) * 100 * 100 + (buffer[k + 4] - 1) * 100 * 100 * 100;
                    short itemId = cargoContainer.cargoPool[cargoId].item;
                    stack = cargoContainer.cargoPool[cargoId].stack;
                    inc = cargoContainer.cargoPool[cargoId].inc;
                    return itemId;
                }
            }
            Assert.CannotBeReached();
            stack = 0;
            return 0;
        }
    }

    // 删除一个CargoPath中的物品（删除成功返回true；删除失败返回false）
    public bool RemoveCargoAtIndex(int index) {
        lock (buffer) {
            if (index < 0) {
                return false;
            }
            if (index >= bufferLength)
            {
                return false;
            }
            if (buffer[index] == 0)
            {
                return false;
            }
            int cargoRightMargin = index + kCargoLength - 1;
            if (cargoRightMargin >= bufferLength)
            {
                cargoRightMargin = bufferLength - 1;
            }

            for (int k = index; k <= cargoRightMargin; k++)
            {
                byte flag = buffer[k];
                if (flag >= kCargoHead)
                {
                    k += 250 - flag;
                    int cargoId = buffer[k + 1] - 1 + (buffer[k + 2] - 1) * 100 + (buffer[k + 3] - 1) * 100 * 100 + (buffer[k + 4] - 1) * 100 * 100 * 100;
                    // Clearing starts at the head (sign - 4). updateLen rises to one past the
                    // freed rear so that Update again moves the cargos that were queued behind it.
                    Array.Clear(buffer, k - 4, kCargoLength);
                    int updateLen = k + 5 + 1;
                    if (this.updateLen < updateLen)
                    {
                        this.updateLen = updateLen;
                    }
                    cargoContainer.RemoveCargo(cargoId);
                    return true;
                }
            }
            Assert.CannotBeReached();
            return false;
        }
    }
    /// <summary>
    /// Takes the sign index directly, with no checks, and frees the cargo in cargoContainer.
    /// </summary>
    public void RemoveCargoAtIndexDirect(int index) {
        int cargoId = buffer[index + 1] - 1 + (buffer[index + 2] - 1) * 100 + (buffer[index + 3] - 1) * 100 * 100 + (buffer[index + 4] - 1) * 100 * 100 * 100;
        Array.Clear(buffer, index - 4, kCargoLength);
        int updateLen = index + 5 + 1;
        if (this.updateLen < updateLen) {
            this.updateLen = updateLen;
        }
        cargoContainer.RemoveCargo(cargoId);
    }

    /// <summary>
    /// The pool entry is copied before RemoveCargo, so the returned value still holds the cargo's
    /// data.
    /// </summary>
    public Cargo PickCargoAtIndexDirect(int index) {
        int cargoId = buffer[index + 1] - 1 + (buffer[index + 2] - 1) * 100 + (buffer[index + 3] - 1) * 100 * 100 + (buffer[index + 4] - 1) * 100 * 100 * 100;
        Array.Clear(buffer, index - 4, kCargoLength);
        int updateLen = index + 5 + 1;
        if (this.updateLen < updateLen) {
            this.updateLen = updateLen;
        }
        Cargo cargo = cargoContainer.cargoPool[cargoId];
        cargoContainer.RemoveCargo(cargoId);
        return cargo;
    }

    /// <summary>
    /// Finds the first marker in the window [index, index + length), clamped to the path, and
    /// removes that cargo, returning its item with stack and inc. A rear marker in the window picks
    /// a cargo that starts before index. When the window holds no cargo it returns 0 with stack 1.
    /// </summary>
    public int TryPickItem(int index, int length, out byte stack, out byte inc)
    {
        lock (buffer) {
            stack = 1;
            inc = 0;
            if (index < 0)
            {
                index = 0;
            }
            else if (index >= bufferLength)
            {
                index = bufferLength - 1;
            }
            int indexEnd = index + length;
            if (indexEnd > bufferLength)
            {
                indexEnd = bufferLength;
            }
            for (int m = index; m < indexEnd; m++)
            {
                byte flag = buffer[m];
                if (flag >= kCargoHead)
                {
                    m += 250 - flag;
                    int cargoId = buffer[m + 1] - 1 + (buffer[m + 2] - 1) * 100 + (buffer[m + 3] - 1) * 100 * 100 + (buffer[m + 4] - 1) * 100 * 100 * 100;
                    short itemId = cargoContainer.cargoPool[cargoId].item;
                    stack = cargoContainer.cargoPool[cargoId].stack;
                    inc = cargoContainer.cargoPool[cargoId].inc;

                    Array.Clear(buffer, m - 4, kCargoLength);
                    int updateLen = m + 5 + 1;
                    if (this.updateLen < updateLen)
                    {
                        this.updateLen = updateLen;
                    }

                    cargoContainer.RemoveCargo(cargoId);
                    return itemId;
                }
            }
        }
        return 0;
    }

    // Filter: 0 = no filter
    public int TryPickItem(int index, int length, int filter, out byte stack, out byte inc)
    {
        // Only the first cargo in the window counts: on a mismatch it returns 0 without searching
        // further, though stack and inc still report that cargo.
        lock (buffer) {
            stack = 1;
            inc = 0;
            if (index < 0)
            {
                index = 0;
            }
            else if (index >= bufferLength)
            {
                index = bufferLength - 1;
            }
            int indexEnd = index + length;
            if (indexEnd > bufferLength)
            {
                indexEnd = bufferLength;
            }
            for (int m = index; m < indexEnd; m++)
            {
                byte flag = buffer[m];
                if (flag >= kCargoHead)
                {
                    m += 250 - flag;
                    int cargoId = buffer[m + 1] - 1 + (buffer[m + 2] - 1) * 100 + (buffer[m + 3] - 1) * 100 * 100 + (buffer[m + 4] - 1) * 100 * 100 * 100;
                    int itemId = cargoContainer.cargoPool[cargoId].item;
                    stack = cargoContainer.cargoPool[cargoId].stack;
                    inc = cargoContainer.cargoPool[cargoId].inc;
                    if (filter == 0 || itemId == filter)
                    {
                        Array.Clear(buffer, m - 4, kCargoLength);
                        int updateLen = m + 5 + 1;
                        if (this.updateLen < updateLen)
                        {
                            this.updateLen = updateLen;
                        }

                        cargoContainer.RemoveCargo(cargoId);
                        return itemId;
                    }
                    else // 目标中发现了物品
                    {
                        return 0;
                    }
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// As in the filtered overload, but the first cargo must also equal one of needs[0] to
    /// needs[5]; needs must have at least six entries.
    /// </summary>
    public int TryPickItem(int index, int length, int filter, int[] needs, out byte stack, out byte inc)
    {
        lock (buffer) {
            stack = 1;
            inc = 0;
            if (index < 0) {
                index = 0;
            }
            else if (index >= bufferLength) {
                index = bufferLength - 1;
            }
            int indexEnd = index + length;
            if (indexEnd > bufferLength)
            {
                indexEnd = bufferLength;
            }
            for (int m = index; m < indexEnd; m++)
            {
                byte flag = buffer[m];
                if (flag >= kCargoHead)
                {
                    m += 250 - flag;
                    int cargoId = buffer[m + 1] - 1 + (buffer[m + 2] - 1) * 100 + (buffer[m + 3] - 1) * 100 * 100 + (buffer[m + 4] - 1) * 100 * 100 * 100;
                    int itemId = cargoContainer.cargoPool[cargoId].item;
                    stack = cargoContainer.cargoPool[cargoId].stack;
                    inc = cargoContainer.cargoPool[cargoId].inc;
                    if (filter == 0 || itemId == filter)
                    {
                        if (itemId == needs[0]
                            || itemId == needs[1]
                            || itemId == needs[2]
                            || itemId == needs[3]
                            || itemId == needs[4]
                            || itemId == needs[5])
                        {
                            Array.Clear(buffer, m - 4, kCargoLength);
                            int updateLen = m + 5 + 1;
                            if (this.updateLen < updateLen)
                            {
                                this.updateLen = updateLen;
                            }
                            cargoContainer.RemoveCargo(cargoId);
                            return itemId;
                        }
                    }
                    return 0;
                }
            }
        }
        return 0;
    }

    /// <summary>
    /// Frees the given cargoId, not an id decoded from the cells, so the caller must pass the id of
    /// the cargo that ends at the last cell, such as the one GetCargoIdAtRear returns.
    /// </summary>
    public void TryRemoveItemAtRear(int cargoId)
    {
        lock (buffer) {
            // bufferLength - 6 is the sign cell of a cargo whose rear is the last cell; every
            // end-of-path query needs bufferLength of at least 6.
            int rearIndex = bufferLength - (kCargoRightMargin + 1);
            if (buffer[rearIndex] == kCargoSign)
            {
                cargoContainer.RemoveCargo(cargoId);
                Array.Clear(buffer, rearIndex - kCargoLeftMargin, kCargoLength);
                int updateLen = rearIndex + kCargoRightMargin + 1;
                if (this.updateLen < updateLen)
                {
                    this.updateLen = updateLen;
                }
            }
        }
    }

    public bool HasCargoAtRear()
    {
        lock (buffer) {
            int rearIndex = bufferLength - (kCargoRightMargin + 1);
            if (buffer[rearIndex] == kCargoSign)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// 测试 head 处的格子是否空白，不空白时返回 -1，否则返回可放入货物的起始位置
    /// </summary>
    public int TestBlankAtHead()
    {
        // 前 9 个是否空白
        int k;
        // Cell 9 free implies cells 0 to 9 are free, since no cargo fits in cells 0 to 8 alone.
        int i = 9;
        if (buffer[i] != 0)
        {
            return -1;
        }
        k = bufferLength;
        // Paths shorter than 20 cells skip the packing scan and use cell 0.
        if (k < 20)
        {
            return 0;
        }
        // Finds the first occupied cell among 10 to 19 and returns the start that puts the new
        // rear right before it. Example: cells 10 to 13 free and 14 occupied return 4, for a cargo
        // in 4 to 13; if all ten are free it returns 0.
        if (buffer[++i] != 0)
        {
            return 0;
        }
        if (buffer[++i] != 0)
        {
            return 1;
        }
        if (buffer[++i] != 0)
        {
            return 2;
        }
        if (buffer[++i] != 0)
        {
            return 3;
        }
        if (buffer[++i] != 0)
        {
            return 4;
        }
        if (buffer[++i] != 0)
        {
            return 5;
        }
        if (buffer[++i] != 0)
        {
            return 6;
        }
        if (buffer[++i] != 0)
        {
            return 7;
        }
        if (buffer[++i] != 0)
        {
            return 8;
        }
        if (buffer[++i] != 0)
        {
            return 9;
        }

        return 0;
    }

    /// <summary>
    /// Same end-of-path sign test as HasCargoAtRear, without the lock.
    /// </summary>
    public bool TestCargoAtRear()
    {
        return buffer[bufferLength - (kCargoRightMargin + 1)] == kCargoSign;
    }

    public int GetCargoIdAtRear()
    {
        lock (buffer) {
            int rearIndex = bufferLength - (kCargoRightMargin + 1);
            if (buffer[rearIndex] == kCargoSign)
            {
                return buffer[rearIndex + 1] - 1 + (buffer[rearIndex + 2] - 1) * 100 + (buffer[rearIndex + 3] - 1) * 100 * 100 + (buffer[rearIndex + 4] - 1) * 100 * 100 * 100;
            }
            return -1;
        }
    }

    public int GetItemIdAtRear()
    {
        lock (buffer) {
            int rearIndex = bufferLength - (kCargoRightMargin + 1);
            if (buffer[rearIndex] == kCargoSign)
            {
                int cargoId = buffer[rearIndex + 1] - 1 + (buffer[rearIndex + 2] - 1) * 100 + (buffer[rearIndex + 3] - 1) * 100 * 100 + (buffer[rearIndex + 4] - 1) * 100 * 100 * 100;
                return cargoContainer.cargoPool[cargoId].item;
            }
            return 0;
        }
    }

    // 修改为只能获取末尾的cargo.Item
    public int TryPickItemAtRear(int[] needs, out int needIdx, out byte stack, out byte inc)
    {
        lock (buffer) {
            stack = 1;
            inc = 0;
            needIdx = -1;
            int rearIndex = bufferLength - (kCargoRightMargin + 1);
            if (buffer[rearIndex] == kCargoSign)
            {
                int paddingIndex = bufferLength - (kCargoRightMargin + 1);
                int cargoId = buffer[paddingIndex + 1] - 1 + (buffer[paddingIndex + 2] - 1) * 100 + (buffer[paddingIndex + 3] - 1) * 100 * 100 + (buffer[paddingIndex + 4] - 1) * 100 * 100 * 100;
                int itemId = cargoContainer.cargoPool[cargoId].item;
                stack = cargoContainer.cargoPool[cargoId].stack;
                inc = cargoContainer.cargoPool[cargoId].inc;
                // needIdx reports the first needs entry equal to the item; every branch frees the
                // cargo and raises updateLen in the same way.
                if (itemId == needs[0])
                {
                    Array.Clear(buffer, paddingIndex - 4, kCargoLength);
                    int updateLen = paddingIndex + 5 + 1;
                    if (this.updateLen < updateLen)
                    {
                        this.updateLen = updateLen;
                    }
                    cargoContainer.RemoveCargo(cargoId);
                    needIdx = 0;
                    return itemId;
                }
                else if (itemId == needs[1])
                {
                    Array.Clear(buffer, paddingIndex - 4, kCargoLength);
                    int updateLen = paddingIndex + 5 + 1;
                    if (this.updateLen < updateLen)
                    {
                        this.updateLen = updateLen;
                    }
                    cargoContainer.RemoveCargo(cargoId);
                    needIdx = 1;
                    return itemId;
                }
                else if (itemId == needs[2])
                {
                    Array.Clear(buffer, paddingIndex - 4, kCargoLength);
                    int updateLen = paddingIndex + 5 + 1;
                    if (this.updateLen < updateLen)
                    {
                        this.updateLen = updateLen;
                    }
                    cargoContainer.RemoveCargo(cargoId);
                    needIdx = 2;
                    return itemId;
                }
                else if (itemId == needs[3])
                {
                    Array.Clear(buffer, paddingIndex - 4, kCargoLength);
                    int updateLen = paddingIndex + 5 + 1;
                    if (this.updateLen < updateLen)
                    {
                        this.updateLen = updateLen;
                    }
                    cargoContainer.RemoveCargo(cargoId);
                    needIdx = 3;
                    return itemId;
                }
                else if (itemId == needs[4])
                {
                    Array.Clear(buffer, paddingIndex - 4, kCargoLength);
                    int updateLen = paddingIndex + 5 + 1;
                    if (this.updateLen < updateLen)
                    {
                        this.updateLen = updateLen;
                    }
                    cargoContainer.RemoveCargo(cargoId);
                    needIdx = 4;
                    return itemId;
                }
                else if (itemId == needs[5])
                {
                    Array.Clear(buffer, paddingIndex - 4, kCargoLength);
                    int updateLen = paddingIndex + 5 + 1;
                    if (this.updateLen < updateLen)
                    {
                        this.updateLen = updateLen;
                    }
                    cargoContainer.RemoveCargo(cargoId);
                    needIdx = 5;
                    return itemId;
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// Read-only check without the lock; an item of 0 never matches, even when needs contains 0.
    /// </summary>
    public bool CanPickItemFromRear(int[] needs)
    {
        int rearIndex = bufferLength - (kCargoRightMargin + 1);
        if (buffer[rearIndex] == kCargoSign)
        {
            int cargoId = buffer[rearIndex + 1] - 1 + (buffer[rearIndex + 2] - 1) * 100 + (buffer[rearIndex + 3] - 1) * 100 * 100 + (buffer[rearIndex + 4] - 1) * 100 * 100 * 100;
            int itemId = cargoContainer.cargoPool[cargoId].item;
            if (itemId == 0) {
                return false;
            }
            if (itemId == needs[0] || itemId == needs[1] || itemId == needs[2] || itemId == needs[3] || itemId == needs[4] || itemId == needs[5])
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Clears the end cargo's cells and returns its id without calling RemoveCargo, so the cargo
    /// record stays in cargoContainer; returns -1 when no cargo ends at the last cell.
    /// </summary>
    public int TryPickCargoAtEnd()
    {
        lock (buffer) {
            int rearIndex = bufferLength - (kCargoRightMargin + 1);
            if (buffer[rearIndex] == kCargoSign)
            {
                int cargoId = buffer[rearIndex + 1] - 1 + (buffer[rearIndex + 2] - 1) * 100 + (buffer[rearIndex + 3] - 1) * 100 * 100 + (buffer[rearIndex + 4] - 1) * 100 * 100 * 100;
                Array.Clear(buffer, rearIndex - 4, kCargoLength);
                int updateLen = rearIndex + 5 + 1;
                if (this.updateLen < updateLen) {
                    this.updateLen = updateLen;
                }
                return cargoId;
            }
            return -1;
        }
    }

    /// <summary>
    /// Same window search as TryPickItem, but it returns the raw cargo id and keeps the record in
    /// cargoContainer.
    /// </summary>
    public int TryPickCargo(int index, int length)
    {
        lock (buffer) {
            if (index < 0) {
                index = 0;
            }
            else if (index >= bufferLength) {
                index = bufferLength - 1;
            }
            int indexEnd = index + length;
            if (indexEnd > bufferLength) {
                indexEnd = bufferLength;
            }
            for (int m = index; m < indexEnd; m++) {
                byte flag = buffer[m];
                if (flag >= kCargoHead) {
                    m += 250 - flag;
                    int cargoId = buffer[m + 1] - 1 + (buffer[m + 2] - 1) * 100 + (buffer[m + 3] - 1) * 100 * 100 + (buffer[m + 4] - 1) * 100 * 100 * 100;
                    Array.Clear(buffer, m - 4, kCargoLength);
                    int updateLen = m + 5 + 1;
                    if (this.updateLen < updateLen) {
                        this.updateLen = updateLen;
                    }
                    return cargoId;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Deletes the cargo covering index unless the cell is free or is that cargo's head, the two
    /// cases where a cut before index leaves every cargo whole. It walks back to the head, decodes
    /// the id from head + 5 onward, removes it and clears 10 cells.
    /// </summary>
    public void RemoveCargoAcrossIndex(int index)
    {
        lock (buffer) {
            if (buffer[index] == 0) {
                return;
            }
            if (buffer[index] == kCargoHead) {
                return;
            }
            int headIdx = -1;
            for (int k = index; k >= 0; k--) {
                if (buffer[k] == kCargoHead) {
                    headIdx = k;
                    break;
                }
            }
            Assert.True(headIdx >= 0);
            if (headIdx >= 0) {
                int begin = headIdx + 4;
                int cargoId = buffer[begin + 1] - 1 + (buffer[begin + 2] - 1) * 100 + (buffer[begin + 3] - 1) * 100 * 100 + (buffer[begin + 4] - 1) * 100 * 100 * 100;
                cargoContainer.RemoveCargo(cargoId);
                Array.Clear(buffer, headIdx, kCargoLength);
            }
        }
    }

    /// <summary>
    /// Deletes every cargo touching [begin, end] from cargoContainer and clears its cells. begin
    /// widens back to the head of a cargo it lands in, and end widens forward to that cargo's rear.
    /// An end of 0 means the last cell, so a segment ending at cell 0 cannot be requested.
    /// </summary>
    public void RemoveCargosInSegment(int begin, int end)
    {
        lock (buffer) {
            if (end == 0) {
                end = bufferLength - 1;
            }
            if (end < begin) {
                end = begin;
            }
            int b, h, e;
            if (buffer[begin] != 0) {
                for (b = begin; b >= 0; b--) {
                    if (buffer[b] == kCargoHead) {
                        begin = b;
                        break;
                    }
                }
            }
            if (buffer[end] != 0) {
                for (e = end; e < bufferLength; e++) {
                    if (buffer[e] == kCargoRear) {
                        end = e;
                        break;
                    }
                }
            }
            // The walk steps 5 over a free cell and 10 from each sign. With cargos laid out as the
            // insert methods write them, both steps land on a free cell or on one of a cargo's
            // first five cells (head markers or sign), never on id digits or a rear. Example: free
            // h and a cargo starting at h + 3 put h + 5 on its 248 marker, which jumps 2 to the
            // sign.
            for (h = begin; h <= end;) {
                int m = (int)(kCargoLength / 2);
                int stride = kCargoLength;
                if (buffer[h] == 0) {
                    h += m;
                    continue;
                }
                if (buffer[h] == kCargoSign) {
                    int cargoId = buffer[h + 1] - 1 + (buffer[h + 2] - 1) * 100 + (buffer[h + 3] - 1) * 100 * 100 + (buffer[h + 4] - 1) * 100 * 100 * 100;
                    cargoContainer.RemoveCargo(cargoId);
                    h += stride;
                }
                else if (kCargoHead <= buffer[h] && buffer[h] < kCargoSign) {
                    h += 250 - buffer[h];
                    int cargoId = buffer[h + 1] - 1 + (buffer[h + 2] - 1) * 100 + (buffer[h + 3] - 1) * 100 * 100 + (buffer[h + 4] - 1) * 100 * 100 * 100;
                    cargoContainer.RemoveCargo(cargoId);
                    h += stride;
                }
                else {
                    Assert.CannotBeReached("断言失败：buffer数据有误");
                    break;
                }
            }
            // The final clear covers the whole widened range, free cells included.
            Array.Clear(buffer, begin, end - begin + 1);
        }
    }

    /// <summary>
    /// Finds the cargo covering index and returns its pool entry, id and offset (0 at the head, 9
    /// at the rear), with no lock or bounds check; on a free cell it returns false with default
    /// outputs.
    /// </summary>
    public bool GetCargoAtIndex(int index, out Cargo cargo, out int cargoId, out int offset)
    {
        cargo.stack = 1;
        cargo.inc = 0;
        cargo.item = 0;
        cargo.position = Vector3.zero;
        cargo.rotation = Quaternion.identity;
        cargoId = -1;
        offset = -1;
        byte flag = buffer[index];
        if (flag == 0)
        {
            return false;
        }
        int rearIndex = -1;
        // 是货物的头部或尾部
        if (flag >= kCargoHead)
        {
            // rearIndex holds the sign cell: a marker f sits 250 - f cells from it. Example: a
            // rear (255) at index gives index - 5 and offset 9.
            rearIndex = index - (flag - kCargoSign);
        }
        else
        {
            // 不是货物的头部或尾部，回退5个索引后判断是否为货物尾部
            for (int i = index; i >= index - kCargoRightMargin /*5*/; i--)
            {
                // An id digit lies 1 to 4 cells after the sign, so stepping back at most 5 cells
                // finds it.
                if (buffer[i] == kCargoSign)
                {
                    rearIndex = i;
                    break;
                }
            }
        }
        if (rearIndex >= 0 && buffer[rearIndex] == kCargoSign)
        {
            cargoId = buffer[rearIndex + 1] - 1 + (buffer[rearIndex + 2] - 1) * 100 + (buffer[rearIndex + 3] - 1) * 100 * 100 + (buffer[rearIndex + 4] - 1) * 100 * 100 * 100;
            cargo = cargoContainer.cargoPool[cargoId];
            offset = index - rearIndex + kCargoLeftMargin;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same window search as TryPickCargo without removing anything; -1 when the window holds no
    /// cargo.
    /// </summary>
    public int GetCargoIdAtIndex(int index, int length)
    {
        lock (buffer) {
            if (index < 0) {
                index = 0;
            }
            else if (index >= bufferLength) {
                index = bufferLength - 1;
            }
            int indexEnd = index + length;
            if (indexEnd > bufferLength) {
                indexEnd = bufferLength;
            }
            for (int m = index; m < indexEnd; m++) {
                byte flag = buffer[m];
                if (flag >= kCargoHead) {
                    m += 250 - flag;
                    return buffer[m + 1] - 1 + (buffer[m + 2] - 1) * 100 + (buffer[m + 3] - 1) * 100 * 100 + (buffer[m + 4] - 1) * 100 * 100 * 100;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// Copies each cargo's sign-cell pose into its pool entry, walking the cells with the same step
    /// of 5 over free cells and 10 from each sign as RemoveCargosInSegment.
    /// </summary>
    public void PresentCargos()
    {
        Cargo[] cargoPool = cargoContainer.cargoPool;
        var tailIndex = kCargoRightMargin;
        var stride = kCargoLength;
        for (int i = 0; i < bufferLength;)
        {
            if (buffer[i] == 0)
            {
                i += tailIndex;
            }
            else
            {
                if (buffer[i] == 250)
                {
                    var cargoId = buffer[i+1] - 1 + (buffer[i+2] - 1) * 100 + (buffer[i+3] - 1) * 100 * 100 + (buffer[i+4] - 1) * 100 * 100 * 100; 
                    if (cargoId >= cargoPool.Length || cargoId < 0 || i >= pointPos.Length) {
                        Assert.CannotBeReached();
                    }
                    else {
                        cargoPool[cargoId].position = pointPos[i];
                        cargoPool[cargoId].rotation = pointRot[i];
                    }
                    i += stride;
                }
                else if (kCargoHead <= buffer[i] && buffer[i] < kCargoSign)
                {
                    i += 250 - buffer[i];
                    var cargoId = buffer[i+1] - 1 + (buffer[i+2] - 1) * 100 + (buffer[i+3] - 1) * 100 * 100 + (buffer[i+4] - 1) * 100 * 100 * 100;
                    cargoPool[cargoId].position = pointPos[i];
                    cargoPool[cargoId].rotation = pointRot[i];
                    i += stride;
                }
                else
                {
                    // 断言 buff 不会出现不规则情况
                    Assert.CannotBeReached("断言失败：buffer数据有误");
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Runs one tick: first it tries to hand the cargo at the path end to outputPath, then it
    /// advances cargos inside [0, updateLen) chunk by chunk, from downstream to upstream, each
    /// chunk by up to its speed.
    /// </summary>
    public void Update()
    {
        if (outputPath != null)
        {
            // The buffer of the path with the lower id is locked first, so any two linked paths
            // take their locks in the same order; for a closed path both names refer to the same
            // array and the second lock re-enters.
            var firstLock = id > outputPath.id ? buffer : outputPath.buffer;
            var secondLock = id < outputPath.id ? buffer : outputPath.buffer;
            lock (secondLock) {
            lock (firstLock)
            {
                int k = bufferLength - (kCargoRightMargin + 1);
                if (buffer[k] == kCargoSign)
                {
                    int cargoId = buffer[k + 1] - 1 + (buffer[k + 2] - 1) * 100 + (buffer[k + 3] - 1) * 100 * 100 + (buffer[k + 4] - 1) * 100 * 100 * 100;

                    if (closed)
                    {
                        // A closed path feeds its own cell 4 and accepts only a fully free slot
                        // there; an open path may squeeze cargos on the output path.
                        if (outputPath.TryInsertCargoNoSqueeze(outputIndex, cargoId))
                        {
                            // The cargo id moves unchanged to the output path, so only the cells
                            // are cleared here and cargoContainer is not touched.
                            Array.Clear(buffer, k - 4, kCargoLength);
                            updateLen = bufferLength;
                        }
                    }
                    else
                    {
                        if (outputPath.TryInsertCargo(outputIndex, cargoId))
                        {
                            Array.Clear(buffer, k - 4, kCargoLength);
                            updateLen = bufferLength;
                        }
                    }
                }
            }
            }
        }
        else if (bufferLength <= kCargoLength) return;

        lock (buffer)
        {
            // 逆向找到第一个不带货的
            for (int i = updateLen - 1; i >= 0; i--)
            {
                // The occupied run touching updateLen has no free cell above it to move into, so
                // updateLen drops below that run. Example: updateLen 40 with cells 30 to 39
                // occupied and 29 free leaves updateLen at 30.
                if (buffer[i] == 0)
                {
                    break;
                }
                updateLen--;
            }

            // Nothing can move when the occupied run reaches cell 0.
            if (updateLen == 0)
            {
                return;
            }

            int limitLength = updateLen;

            // Chunks are processed downstream first. limitLength is the exclusive end the current
            // chunk may fill; it starts at updateLen and is then capped by the chunk just
            // processed.
            for (int i = chunkCount - 1; i >= 0; i--)
            {
                int k = chunks[i * 3];
                int speed = chunks[i * 3 + 2];
                if (k >= limitLength)
                {
                    continue;
                }

                // A chunk begin inside a cargo is moved off it by scanning k - 5 to k + 3 for the
                // sign. A sign before k means the cargo started upstream, so begin moves past its
                // rear (sign + 6). A sign at or after k moves begin back to that cargo's head
                // (sign - 4). A begin already on a head needs no change.
                if (buffer[k] != 0)
                {
                    // forward find cargo head
                    for (int tp = k - 5; tp < k + kCargoLeftMargin; tp++)
                    {
                        if (tp >= 0 && buffer[tp] == kCargoSign)
                        {
                            if (tp < k)
                            {
                                k = tp + 5 + 1;
                                break;
                            }
                            else
                            {
                                k = tp - 4;
                                break;
                            }
                        }
                    }
                }

                int begin = k;

                // Each round counts free cells at the segment end (at most speed - j), shifts
                // [begin, limitLength - free) up by that many, and then trims limitLength below
                // the occupied end. Rounds stop when j reaches speed or fewer than 10 cells
                // remain. Example: one chunk (0,40,2), updateLen 40 and a cargo at 10 to 19: cells
                // 38 and 39 are free, so cells 0 to 37 move up 2 and the cargo lands at 12 to 21.
                int j = 0;
                for (; j < speed;)
                {
                    // A segment shorter than one cargo cannot advance a whole cargo, so the chunk
                    // stops here.
                    int segLen = limitLength - begin;
                    if (segLen < kCargoLength)
                        break;

                    int csTail = 0;
                    for (int k2 = 0; k2 < speed - j; k2++)
                    {
                        int idx = limitLength - 1 - k2;
                        if (buffer[idx] != 0)
                        {
                            break;
                        }
                        csTail++;
                    }

                    if (csTail > 0)
                    {
                        var spStride = segLen - csTail;
                        System.Array.Copy(buffer, begin, buffer, begin + csTail, spStride);
                        // Shifting up leaves copies in the first csTail cells, so those are
                        // cleared.
                        System.Array.Clear(buffer, begin, csTail);
                        j += csTail;
                    }

                    // 更新最大缓冲数到最后发现有货物的格子
                    for (int k1 = limitLength - 1; k1 >= 0; k1--)
                    {
                        if (buffer[k1] == 0)
                        {
                            break;
                        }
                        limitLength--;
                    }
                }


                // The next upstream chunk may fill up to begin + j, the j cells this chunk cleared
                // at its start, or through cell begin when it moved nothing.
                var newMinLimit = begin + (j == 0 ? 1 : j);

                if (limitLength > newMinLimit)
                {
                    limitLength = newMinLimit;
                }

            }
        }
    }

    /// <summary>
    /// Shows inspector fields and three test buttons. Two ask TryInsertItem for sign cell 4 with a
    /// stack of 1. The third picks the first cargo found in cells bufferLength - 15 to bufferLength
    /// - 6, a window that holds the head of a cargo ending at the last cell.
    /// </summary>
    public void DebugGUI()
    {
        DGUI.Field("ID", id);
        DGUI.Field("Length", bufferLength);
        if (closed)
        {
            DGUI.color = Color.yellow;
            DGUI.Field("Closed", "True");
            DGUI.color = Color.white;
        }
        DGUI.Field("Capacity", capacity);
        DGUI.Field("Update Length", updateLen);
        string outputText = outputPath == null ? "(null)" : "Path " + outputPath.id;
        if (outputIndex >= 0)
        {
            outputText += " : " + outputIndex;
        }
        DGUI.Field("Output", outputText);
        DGUI.Array("Inputs", inputPaths);
        DGUI.Array("Related Belts", belts);
        DGUI.Space(4);
        DGUI.Label("Tests");
        if (DGUI.Button("Add Cargo 2001"))
        {
            TryInsertItem(4, 2001, 1, 0);
        }
        if (DGUI.Button("Add Cargo 2002"))
        {
            TryInsertItem(4, 2002, 1, 0);
        }
        if (DGUI.Button("Pick Cargo"))
        {
            byte stack, inc;
            TryPickItem(bufferLength - kCargoRightMargin - kCargoLength, kCargoLength, out stack, out inc);
        }
    }

    /// <summary>
    /// Draws each chunk's cells as segments between neighbouring positions, coloured by speed and
    /// faded beyond updateLen. It also draws an up tick per cell whose length distinguishes head or
    /// rear, sign, and other cargo cells, green links from each head through its sign to its rear,
    /// and a line from this path's end sign cell to the output cell.
    /// </summary>
    public void DrawDebugLine()
    {
        Vector3 lastTailPos = Vector3.zero;
        for (int i = 0; i < chunkCount; i++)
        {
            int k = chunks[i * 3 + 0];
            int len = chunks[i * 3 + 1];
            int speed = chunks[i * 3 + 2];
            for (int j = k; j < k + len; j++)
            {
                // The last cell has no next point, so only its tick is drawn.
                if (j < bufferLength - 1)
                {
                    var c = Color.white;
                    if (speed == 1)
                    {
                        c = new Color(1, .92f, .4f, 1);
                    }
                    else if (speed == 2)
                    {
                        c = new Color(1, .45f, .4f, 1);
                    }
                    else if (speed == 3)
                    {
                        c = new Color(0, 1, .6f, 1);
                    }
                    else if (speed > 3)
                    {
                        c = new Color(0, .5f, 1, 1);
                    }
                    if (j >= updateLen)
                    {
                        c.a = .2f;
                    }
                    Debug.DrawLine(pointPos[j], pointPos[j + 1], c);
                }
                Vector3 pup = Maths.EulerUp(new Vector3(pointRot[j].x, pointRot[j].y));
                float lup = .02f;
                Color cc = Color.white;
                if (buffer[j] == 246 || buffer[j] == 255)
                {
                    cc = Color.yellow;
                    lup = 0.1f;
                }
                else if (buffer[j] == 250)
                {
                    cc = Color.cyan;
                    lup = 0.07f;
                }
                else if (buffer[j] != 0) {
                    cc = Color.green;
                    lup = 0.04f;
                }
                Debug.DrawLine(pointPos[j], pointPos[j] + pup * lup, cc);
                // lastTailPos carries the head point to the sign and the sign point to the rear,
                // so each cargo is drawn as two linked segments.
                if (buffer[j] == 246) {
                    lastTailPos = pointPos[j] + pup * 0.04f;
                } else if (buffer[j] == 250) {
                    Vector3 cur = pointPos[j] + pup * 0.04f;
                    Debug.DrawLine(lastTailPos, cur, Color.green);
                    lastTailPos = cur;
                } else if (buffer[j] == 255) {
                    Vector3 cur = pointPos[j] + pup * 0.04f;
                    Debug.DrawLine(lastTailPos, cur, Color.green);
                    lastTailPos = Vector3.zero;
                }
            }
        }

        if (outputPath != null)
        {
            int k = bufferLength - (kCargoRightMargin + 1);
            Vector3 vup = Maths.EulerUp(new Vector3(pointRot[k].x, pointRot[k].y));
            Vector3 tail = pointPos[k] + vup * 0.02f;
            Vector3 oup = Maths.EulerUp(new Vector3(outputPath.pointRot[outputIndex].x, outputPath.pointRot[outputIndex].y));
            Vector3 head = outputPath.pointPos[outputIndex] + oup * 0.02f;
            Debug.DrawLine(tail, head, new Color(1, .30f, .6f, 1));
        }
    }
}
