/*
 * Holds one dropped item stack with its count, inc, position, rotation and an expiry value, and
 * saves and loads it in a compact versioned binary form. The constructor sets expire to -1, while
 * SetEmpty zeroes it along with every other field.
 */
using System.IO;

public struct TrashObject
{
    public int item;
    public int count;
    public int inc;
    public UnityEngine.Vector3 rPos;
    public UnityEngine.Quaternion rRot;
    public int expire;
    public const int dataLen = 44;

    public TrashObject(int _item, int _cnt, int _inc, UnityEngine.Vector3 _rpos, UnityEngine.Quaternion _rrot)
    {
        this.item = _item;
        this.count = _cnt;
        this.inc = _inc;
        this.rPos = _rpos;
        this.rRot = _rrot;
        this.expire = -1;
    }

    public void SetEmpty()
    {
        this.count = (this.item = 0);
        this.inc = 0;
        this.rRot.w = (this.rRot.z = (this.rRot.y = (this.rRot.x = (this.rPos.z = (this.rPos.y = (this.rPos.x = 0f))))));
        this.expire = 0;
    }

    public void Export(BinaryWriter w)
    {
        // Writes version 2 and narrows item and inc to 16 bits and count to one byte, so only
        // counts 0 to 255 and items and inc from -32768 to 32767 read back unchanged.
        w.Write((byte)2);
        w.Write((short)this.item);
        w.Write((byte)this.count);
        w.Write((short)this.inc);
        w.Write(this.rPos.x);
        w.Write(this.rPos.y);
        w.Write(this.rPos.z);
        w.Write(this.rRot.x);
        w.Write(this.rRot.y);
        w.Write(this.rRot.z);
        w.Write(this.rRot.w);
        w.Write(this.expire);
    }

    public void Import(BinaryReader r)
    {
        int version = (int)r.ReadByte();
        this.item = r.ReadInt16();
        this.count = (int)r.ReadByte();
        // Data below version 1 has no inc field and loads with inc 0; versions 1 and 2 share one
        // layout.
        if (version >= 1)
        {
            this.inc = (int)r.ReadInt16();
        }
        else
        {
            this.inc = 0;
        }

        this.rPos.x = r.ReadSingle();
        this.rPos.y = r.ReadSingle();
        this.rPos.z = r.ReadSingle();
        this.rRot.x = r.ReadSingle();
        this.rRot.y = r.ReadSingle();
        this.rRot.z = r.ReadSingle();
        this.rRot.w = r.ReadSingle();
        this.expire = r.ReadInt32();
    }
}
