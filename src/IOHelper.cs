/*
 * Binary serialization helpers for Unity colors and vectors, plus a variable-length integer
 * encoding. Each Export writes components in r,g,b,a or x,y,z,w order, and the matching Import
 * reads them back in that same order. Color takes four floats (16 bytes) and Color32 takes four
 * bytes. The flexible encoding writes a tag byte followed by zero to four payload bytes, and the
 * reader uses the tag to choose the payload width.
 */
using System.IO;
using UnityEngine;

public static class IOHelper
{
    public static void ExportColor(BinaryWriter w, Color data)
    {
        w.Write(data.r);
        w.Write(data.g);
        w.Write(data.b);
        w.Write(data.a);
    }
    public static void ExportColor32(BinaryWriter w, Color32 data)
    {
        w.Write(data.r);
        w.Write(data.g);
        w.Write(data.b);
        w.Write(data.a);
    }
    public static void ExportVector2(BinaryWriter w, Vector2 data)
    {
        w.Write(data.x);
        w.Write(data.y);
    }
    public static void ExportVector3(BinaryWriter w, Vector3 data)
    {
        w.Write(data.x);
        w.Write(data.y);
        w.Write(data.z);
    }
    public static void ExportVector4(BinaryWriter w, Vector4 data)
    {
        w.Write(data.x);
        w.Write(data.y);
        w.Write(data.z);
        w.Write(data.w);
    }
    /// <summary>
    /// Encoding rules: tag 0 means zero. Values 1 to 4 are written as tag 1 plus one byte. Values 5
    /// to 255 are written as that single byte alone. Up to 65535 uses tag 2 plus a ushort. Up to
    /// 0xFFFFFF uses tag 3 plus three little-endian bytes. Negative or larger values use tag 4 plus
    /// an int. For example, 3 becomes 01 03, 200 becomes C8, and 70000 becomes 03 70 11 01.
    /// </summary>
    public static void WriteFlexibleInt(this BinaryWriter w, int num)
    {
        if(num == 0) { w.Write((byte)0); return;}
        if(num < 0) { w.Write((byte)4); w.Write(num); return;}
        if(num <= 0xff) 
        {
            // Values 1 to 4 need a tag because a bare byte 1 to 4 would be read as a length tag.
            if (num <= 4) { w.Write((byte)1); w.Write((byte)num); return;}
            { w.Write((byte)num); return;}
        }
        if(num <= 0xffff) { w.Write((byte)2); w.Write((ushort)num); return;}
        if(num <= 0xffffff) { w.Write((byte)3); w.Write((byte)((num) & 0xff)); w.Write((byte)((num >> 8) & 0xff)); w.Write((byte)((num >> 16) & 0xff)); return;}
        w.Write((byte)4); w.Write(num); return;
    }
    /// <summary>
    /// Uses the same scheme as WriteFlexibleInt for unsigned values. There is no negative case, so
    /// tag 4 is used only above 0xFFFFFF.
    /// </summary>
    public static void WriteFlexibleUInt(this BinaryWriter w, uint num)
    {
        if(num == 0) { w.Write((byte)0); return;}
        if(num <= 0xff) 
        {
            if (num <= 4) { w.Write((byte)1); w.Write((byte)num); return;}
            { w.Write((byte)num); return;}
        }
        if(num <= 0xffff) { w.Write((byte)2); w.Write((ushort)num); return;}
        if(num <= 0xffffff) { w.Write((byte)3); w.Write((byte)((num) & 0xff)); w.Write((byte)((num >> 8) & 0xff)); w.Write((byte)((num >> 16) & 0xff)); return;}
        w.Write((byte)4); w.Write(num); return;
    }
    
    public static Color ImportColor(BinaryReader r)
    {
        Color c = Color.white;
        c.r = r.ReadSingle();
        c.g = r.ReadSingle();
        c.b = r.ReadSingle();
        c.a = r.ReadSingle();
        return c;
    }
    public static Color32 ImportColor32(BinaryReader r)
    {
        Color32 c = (Color32)Color.white;
        c.r = r.ReadByte();
        c.g = r.ReadByte();
        c.b = r.ReadByte();
        c.a = r.ReadByte();
        return c;
    }
    public static Vector2 ImportVector2(BinaryReader r)
    {
        Vector2 v = Vector2.zero;
        v.x = r.ReadSingle();
        v.y = r.ReadSingle();
        return v;
    }
    public static Vector3 ImportVector3(BinaryReader r)
    {
        Vector3 v = Vector3.zero;
        v.x = r.ReadSingle();
        v.y = r.ReadSingle();
        v.z = r.ReadSingle();
        return v;
    }
    public static Vector4 ImportVector4(BinaryReader r)
    {
        Vector4 v = Vector4.zero;
        v.x = r.ReadSingle();
        v.y = r.ReadSingle();
        v.z = r.ReadSingle();
        v.w = r.ReadSingle();
        return v;
    }
    public static int ReadFlexibleInt(this BinaryReader r)
    {
        byte len = r.ReadByte();
        // A leading byte of 0, or of 5 to 255, is itself the value. Tags 1 to 4 choose the payload
        // width.
        if(len == 0 || len > 4) return len;
        if(len == 2)
            return (int)r.ReadUInt16();
        if(len == 3)
            return (((int)r.ReadByte()) | (((int)r.ReadByte()) << 8) | (((int)r.ReadByte()) << 16));
        if(len == 1) 
            return (int)r.ReadByte();
        return r.ReadInt32();
    }
    public static uint ReadFlexibleUInt(this BinaryReader r)
    {
        byte len = r.ReadByte();
        if(len == 0 || len > 4) return len;
        if(len == 2)
            return ((uint)r.ReadUInt16());
        if(len == 3)
            return (((uint)r.ReadByte()) | (((uint)r.ReadByte()) << 8) | (((uint)r.ReadByte()) << 16));
        if(len == 1) 
            return ((uint)r.ReadByte());
        return r.ReadUInt32();
    }
}
