/*
 * Describes one poolable particle, with binary serialization and a helper that places it relative
 * to a viewpoint. Export writes a version byte and the id, and writes the remaining fields only
 * when id is above 0. upos is written only when astroId is 0. Import mirrors this order exactly,
 * so the two methods must change together.
 */
using System.IO;
using UnityEngine;

public struct ParticleData : IPoolElement
{
	public int id;

	public int time;

	public int duration;

	public int astroId;

	public VectorLF3 upos;

	public Vector3 pos;

	public Vector3 dir;

	public Vector3 vel;

	public float inertia;

	public float size;

	public float param0;

	public int ID { get => id; set => id = value; }

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(id);
		if (id > 0)
		{
			w.Write(time);
			w.Write(duration);
			w.Write(astroId);
			if (astroId == 0)
			{
				w.Write(upos.x);
				w.Write(upos.y);
				w.Write(upos.z);
			}
			w.Write(pos.x);
			w.Write(pos.y);
			w.Write(pos.z);
			w.Write(dir.x);
			w.Write(dir.y);
			w.Write(dir.z);
			w.Write(vel.x);
			w.Write(vel.y);
			w.Write(vel.z);
			w.Write(inertia);
			w.Write(size);
			w.Write(param0);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		id = r.ReadInt32();
		if (id > 0)
		{
			time = r.ReadInt32();
			duration = r.ReadInt32();
			astroId = r.ReadInt32();
			if (astroId == 0)
			{
				upos.x = r.ReadDouble();
				upos.y = r.ReadDouble();
				upos.z = r.ReadDouble();
			}
			pos.x = r.ReadSingle();
			pos.y = r.ReadSingle();
			pos.z = r.ReadSingle();
			dir.x = r.ReadSingle();
			dir.y = r.ReadSingle();
			dir.z = r.ReadSingle();
			vel.x = r.ReadSingle();
			vel.y = r.ReadSingle();
			vel.z = r.ReadSingle();
			inertia = r.ReadSingle();
			size = r.ReadSingle();
			param0 = r.ReadSingle();
		}
	}

	public void Reset()
	{
		// Zeroes every field, id included, so a later Export writes only the byte and id.
		this = default(ParticleData);
	}

	/// <summary>
	/// Only for astroId 0, pos becomes upos minus rpos, rotated by the inverse of the unit
	/// quaternion rrot (the cross term is subtracted), which expresses the offset in rrot's local
	/// frame. The double-precision subtraction happens before the cast to float, which keeps
	/// precision for large coordinates.
	/// </summary>
	public void CalculatePosFromUPos(ref VectorLF3 rpos, ref Quaternion rrot)
	{
		if (astroId == 0)
		{
			pos.x = (float)(upos.x - rpos.x);
			pos.y = (float)(upos.y - rpos.y);
			pos.z = (float)(upos.z - rpos.z);
			// Doubling the vector lets w*w - 0.5 stand for 2w² - 1 and the dot term supply 2(u·v)u
			// with no further multiplies.
			float num = 2f * pos.x;
			float num2 = 2f * pos.y;
			float z = 2f * pos.z;
			float num3 = rrot.w * rrot.w - 0.5f;
			float num4 = rrot.x * num + rrot.y * num2 + rrot.z * z;
			pos.x = num * num3 - (rrot.y * z - rrot.z * num2) * rrot.w + rrot.x * num4;
			pos.y = num2 * num3 - (rrot.z * num - rrot.x * z) * rrot.w + rrot.y * num4;
			pos.z = z * num3 - (rrot.x * num2 - rrot.y * num) * rrot.w + rrot.z * num4;
		}
	}
}
