/*
 * Value type describing one orbit (id, radius, orientation, up vector, count, enabled flag), with
 * binary save and load. Export and Import must stay in step. Both handle a leading Int32, written
 * as 0 and read and discarded on import. The fields follow in the same order and widths.
 */
using System.IO;

public struct SailOrbit
{
    public int id;

    public float radius;

    public UnityEngine.Quaternion rotation;

    public UnityEngine.Vector3 up;

    public int count;

    public bool enabled;

    /// <summary>
    /// Resets to a disabled orbit with identity rotation and up (0,1,0), not the all-zero default
    /// of a new struct.
    /// </summary>
    public void SetEmpty()
    {
        this.id = 0;
        this.radius = 0f;
        this.rotation = UnityEngine.Quaternion.identity;
        this.up = UnityEngine.Vector3.up;
        this.count = 0;
        this.enabled = false;
    }

    public void Export(BinaryWriter w)
    {
        w.Write(0);

        w.Write(this.id);
        w.Write(this.radius);
        w.Write(this.rotation.x);
        w.Write(this.rotation.y);
        w.Write(this.rotation.z);
        w.Write(this.rotation.w);
        w.Write(this.up.x);
        w.Write(this.up.y);
        w.Write(this.up.z);
        w.Write(this.count);
        w.Write(this.enabled);
    }

    public void Import(BinaryReader r)
    {
        r.ReadInt32();

        this.id = r.ReadInt32();
        this.radius = r.ReadSingle();
        this.rotation.x = r.ReadSingle();
        this.rotation.y = r.ReadSingle();
        this.rotation.z = r.ReadSingle();
        this.rotation.w = r.ReadSingle();
        this.up.x = r.ReadSingle();
        this.up.y = r.ReadSingle();
        this.up.z = r.ReadSingle();
        this.count = r.ReadInt32();
        this.enabled = r.ReadBoolean();
    }
}
