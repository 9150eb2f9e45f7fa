/*
 * Holds one carrier's state and saves or loads it field by field. Import must read exactly the
 * order and widths that Export writes, including the leading byte, so a new field has to go into
 * both methods at the same position.
 */
using System.IO;

public struct DFCarrierData
{
	public int stage;

	public int direction;

	public int matter;

	public int energy;

	public VectorLF3 upos;

	public UnityEngine.Quaternion urot;

	public float speed;

	public bool nearStart;

	public float param0;

	public float param1;

	public int hp;

	public void Import(BinaryReader r)
	{
		// The leading byte is read and thrown away; it pairs with the zero that Export writes
		// first.
		r.ReadByte();
		stage = r.ReadSByte();
		direction = r.ReadSByte();
		matter = r.ReadInt32();
		energy = r.ReadInt32();
		upos.x = r.ReadDouble();
		upos.y = r.ReadDouble();
		upos.z = r.ReadDouble();
		urot.x = r.ReadSingle();
		urot.y = r.ReadSingle();
		urot.z = r.ReadSingle();
		urot.w = r.ReadSingle();
		speed = r.ReadSingle();
		nearStart = r.ReadBoolean();
		param0 = r.ReadSingle();
		param1 = r.ReadSingle();
		hp = r.ReadInt32();
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		// stage and direction are each narrowed to one signed byte, so values outside -128..127
		// wrap on a save and load.
		w.Write((sbyte)stage);
		w.Write((sbyte)direction);
		w.Write(matter);
		w.Write(energy);
		w.Write(upos.x);
		w.Write(upos.y);
		w.Write(upos.z);
		w.Write(urot.x);
		w.Write(urot.y);
		w.Write(urot.z);
		w.Write(urot.w);
		w.Write(speed);
		w.Write(nearStart);
		w.Write(param0);
		w.Write(param1);
		w.Write(hp);
	}
}
