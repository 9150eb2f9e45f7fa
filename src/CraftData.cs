/*
 * Serializes one craft record to a binary stream and reads it back, with Export and Import writing
 * and reading the same fields in the same order. A record whose id is zero or negative stops right
 * after the id. Position precision depends on isSpace, and velocity is present only when dynamic
 * is set. Two bits of stateFlags are exposed as the boolean properties isInvincible and
 * willBroadcast.
 */
using System.IO;
using UnityEngine;

public struct CraftData
{
	public int id;

	public short protoId;

	public short modelIndex;

	public int astroId;

	public short owner;

	public short port;

	public EPrototype prototype;

	public bool dynamic;

	public bool isSpace;

	public byte stateFlags;

	public VectorLF3 pos;

	public Quaternion rot;

	public Vector3 vel;

	public SimpleHash hash;

	public int hashAddress;

	public int combatStatId;

	public int droneId;

	public int fleetId;

	public int unitId;

	public int modelId;

	public int mmblockId;

	public int colliderId;

	public int audioId;

	/// <summary>
	/// Assigning default zeroes every field, including id, so a later Export writes only the
	/// leading byte and the id.
	/// </summary>
	public void SetEmpty()
	{
		this = default(CraftData);
	}

	public void Export(BinaryWriter w)
	{
		// Import reads this leading byte and discards it, so both sides must keep it or every
		// later field shifts.
		w.Write((byte)0);
		w.Write(id);
		// Import returns at the same point and leaves the other fields as they were, so an empty
		// record takes just 5 bytes.
		if (id <= 0)
		{
			return;
		}
		w.Write(protoId);
		w.Write(modelIndex);
		w.Write(astroId);
		w.Write(owner);
		w.Write(port);
		w.Write((byte)prototype);
		w.Write(dynamic);
		w.Write(isSpace);
		w.Write(stateFlags);
		// Space crafts store three doubles (24 bytes) and other crafts three floats (12 bytes), so
		// isSpace must already be read before the position is.
		if (isSpace)
		{
			w.Write(pos.x);
			w.Write(pos.y);
			w.Write(pos.z);
		}
		else
		{
			w.Write((float)pos.x);
			w.Write((float)pos.y);
			w.Write((float)pos.z);
		}
		w.Write(rot.x);
		w.Write(rot.y);
		w.Write(rot.z);
		w.Write(rot.w);
		// Without dynamic no velocity bytes are written, and Import then leaves vel untouched.
		if (dynamic)
		{
			w.Write(vel.x);
			w.Write(vel.y);
			w.Write(vel.z);
		}
		w.Write(hash.bits);
		w.Write(hashAddress);
		w.Write(combatStatId);
		w.Write(droneId);
		w.Write(fleetId);
		// Variable-length integer, so it must be read back with IOHelper.ReadFlexibleInt.
		IOHelper.WriteFlexibleInt(w, unitId);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		id = r.ReadInt32();
		if (id <= 0)
		{
			return;
		}
		protoId = r.ReadInt16();
		modelIndex = r.ReadInt16();
		astroId = r.ReadInt32();
		owner = r.ReadInt16();
		port = r.ReadInt16();
		prototype = (EPrototype)r.ReadByte();
		dynamic = r.ReadBoolean();
		isSpace = r.ReadBoolean();
		stateFlags = r.ReadByte();
		if (isSpace)
		{
			pos.x = r.ReadDouble();
			pos.y = r.ReadDouble();
			pos.z = r.ReadDouble();
		}
		else
		{
			pos.x = r.ReadSingle();
			pos.y = r.ReadSingle();
			pos.z = r.ReadSingle();
		}
		rot.x = r.ReadSingle();
		rot.y = r.ReadSingle();
		rot.z = r.ReadSingle();
		rot.w = r.ReadSingle();
		if (dynamic)
		{
			vel.x = r.ReadSingle();
			vel.y = r.ReadSingle();
			vel.z = r.ReadSingle();
		}
		hash.bits = r.ReadUInt32();
		hashAddress = r.ReadInt32();
		combatStatId = r.ReadInt32();
		droneId = r.ReadInt32();
		fleetId = r.ReadInt32();
		unitId = IOHelper.ReadFlexibleInt(r);
	}

	/// <summary>
	/// Bit 0x80 of stateFlags; the setter clears it with mask 0x7F and then ORs it in, keeping
	/// other bits, e.g. 0x21 set to true gives 0xA1.
	/// </summary>
	public bool isInvincible
	{
		get
		{
			return (stateFlags & 0x80) != 0;
		}
		set
		{
			stateFlags = (byte)(value ? ((stateFlags & 0x7F) | 0x80) : (stateFlags & 0x7F));
		}
	}

	/// <summary>
	/// Bit 0x20 of stateFlags, cleared with mask 0xDF, so the other flag bits survive either
	/// assignment.
	/// </summary>
	public bool willBroadcast
	{
		get
		{
			return (stateFlags & 0x20) != 0;
		}
		set
		{
			stateFlags = (byte)(value ? ((stateFlags & 0xDF) | 0x20) : (stateFlags & 0xDF));
		}
	}
}
