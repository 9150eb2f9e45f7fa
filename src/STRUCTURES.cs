/*
 * Three value types save and restore their fields through BinaryWriter and BinaryReader: a queue
 * of up to two target positions, a summary of a vein group, and a warning record. Each Export
 * starts with a leading version value, and each Import reads that value first. Import therefore
 * has to read the fields in the same order that Export wrote them. WarningData reads the version
 * to decide whether a detailId field is present.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// Holds at most two positions: target is the current one and tar1 is the next one. The count field
/// says how many of them are valid.
/// </summary>
public struct TargetQueue
{
    public void Reset()
    {
        this.count = 0;
        this.target = new Vector3();
        this.tar1 = new Vector3();
        this.targetAstroId = 0;
        this.targetObject = 0;
        this.threatCarry = 0;
    }
    /// <summary>
    /// Unlike Reset, Clear leaves the stored target and tar1 vectors as they are and zeroes only
    /// the count and the ids.
    /// </summary>
    public void Clear()
    {
        this.count = 0;
        this.targetAstroId = 0;
        this.targetObject = 0;
        this.threatCarry = 0;
    }
    /// <summary>
    /// The first order fills target. Any later order overwrites tar1 and keeps count at 2, so a
    /// third order replaces the second one instead of queuing behind it. targetAstroId always takes
    /// the newest value.
    /// </summary>
    public void OrderTarget(Vector3 loc, int _targetAstroId)
    {
        this.targetAstroId = _targetAstroId;
        if (this.count == 0)
        {
            this.target = loc;
            this.count = 1;
            return;
        }
        this.tar1 = loc;
        this.count = 2;
    }
    /// <summary>
    /// Moves tar1 forward into target. For example, with count 2 the queue drops to count 1, and
    /// the old tar1 becomes target.
    /// </summary>
    public void ArriveTarget()
    {
        if (this.count <= 0)
        {
            return;
        }
        this.target = this.tar1;
        this.tar1 = new Vector3();
        this.count--;
        // Once the queue is empty, both ids are cleared, but threatCarry is kept.
        if (this.count == 0)
        {
            this.targetAstroId = 0;
            this.targetObject = 0;
        }
    }
    public void Export(BinaryWriter w)
    {
        // A leading version byte of 0, which Import reads and discards.
        w.Write((byte)0);
        w.Write((byte)this.count);
        // Only the positions in use are written, so a record is 14, 26 or 38 bytes for count 0, 1
        // or 2.
        if (this.count > 0)
        {
            w.Write(target.x);
            w.Write(target.y);
            w.Write(target.z);
        }
        if (this.count > 1)
        {
            w.Write(tar1.x);
            w.Write(tar1.y);
            w.Write(tar1.z);
        }
        w.Write(targetAstroId);
        w.Write(targetObject);
        w.Write(threatCarry);
    }
    public void Import(BinaryReader r)
    {
        r.ReadByte();
        this.count = (int)r.ReadByte();
        // Positions that are not in the stream keep whatever values this struct already had.
        if (this.count > 0)
        {
            this.target.x = r.ReadSingle();
            this.target.y = r.ReadSingle();
            this.target.z = r.ReadSingle();
        }
        if (this.count > 1)
        {
            this.tar1.x = r.ReadSingle();
            this.tar1.y = r.ReadSingle();
            this.tar1.z = r.ReadSingle();
        }
        this.targetAstroId = r.ReadInt32();
        this.targetObject = r.ReadInt32();
        this.threatCarry = r.ReadInt32();
    }
    public int count;

    public Vector3 target;

    public Vector3 tar1;

    public int targetAstroId;

    public int targetObject;

    public int threatCarry;

    public const int kPlayerId = 1006632961;
}

public struct VeinGroup
{
    /// <summary>
    /// A type of None marks the slot as empty; isNull checks only the type.
    /// </summary>
    public void SetNull()
    {
        this.type = EVeinType.None;
        this.pos = new Vector3();
        this.count = 0;
        this.amount = 0L;
    }
    public bool isNull
    {
        get
        {
            return this.type == EVeinType.None;
        }
    }
    public override string ToString()
    {
        // The N0 format prints amount as a whole number with group separators.
        return $"[{this.type}] {this.amount:N0} | {this.count}   @ {this.pos}";
    }
    public EVeinType type;

    public Vector3 pos;

    public int count;

    public long amount;
}

public struct WarningData
{
    public void SetEmpty()
    {
        // The chained assignment sets all seven int fields to zero.
        this.objectId = this.astroId = this.factoryId = (this.signalId = (this.detailId = (this.state = (this.id = 0))));
        this.localPos = new Vector3();
    }
    public void Import(BinaryReader r)
    {
        // The leading int is a version. Only version 1 or later carries detailId; for older data,
        // detailId keeps its previous value.
        int num = r.ReadInt32();
        this.id = r.ReadInt32();
        this.state = r.ReadInt32();
        this.signalId = r.ReadInt32();
        if (num >= 1)
        {
            this.detailId = r.ReadInt32();
        }
        this.factoryId = r.ReadInt32();
        this.astroId = r.ReadInt32();
        this.objectId = r.ReadInt32();
        this.localPos.x = r.ReadSingle();
        this.localPos.y = r.ReadSingle();
        this.localPos.z = r.ReadSingle();
    }
    public void Export(BinaryWriter w)
    {
        // Always writes version 1, so detailId is always present in the output.
        w.Write(1);
        w.Write(this.id);
        w.Write(this.state);
        w.Write(this.signalId);
        w.Write(this.detailId);
        w.Write(this.factoryId);
        w.Write(this.astroId);
        w.Write(this.objectId);
        w.Write(this.localPos.x);
        w.Write(this.localPos.y);
        w.Write(this.localPos.z);
    }
    public override string ToString()
    {
        if (this.id == 0)
        {
            return "Empty";
        }
        if (this.factoryId >= 0)
        {
            if (this.objectId > 0)
            {
                return $"id:{this.id} {this.signalId}-{this.state} F{this.factoryId} E{this.objectId}";
            }
            // A negative objectId is shown with a P and its sign flipped, so -5 prints as P5.
            if (this.objectId < 0)
            {
                return $"id:{this.id} {this.signalId}-{this.state} F{this.factoryId} P{-this.objectId}";
            }
            return $"id:{this.id} {this.signalId}-{this.state} F{this.factoryId} O0";
        }
        // When factoryId is negative, the raw objectId is printed after O.
        return $"id:{this.id} {this.signalId}-{this.state} F{this.factoryId} O{this.objectId}";
    }
    public int id;
    public int state;
    public int signalId;
    public int detailId;
    public int factoryId;
    public int astroId;
    public int objectId;
    public Vector3 localPos;
    /// <summary>
    /// 40 bytes equals the ten 4-byte fields, not counting the leading version int.
    /// </summary>
    public const int dataLen = 40;
    public const int TRASH_SYSTEM = -3;
    public const int COMBAT_WARNING = -4;
}
