using System.IO;
using UnityEngine;

/// <summary>
/// One building on a planet: its place, model and the ids of the components that make it up. An
/// id of 0 means the entity has no such component.
/// </summary>
public struct EntityData
{
	public int id;

	public short protoId;

	public short modelIndex;

	public Vector3 pos;

	public Quaternion rot;

	public float alt;

	public SimpleHash simpleHash;

	public int hashAddress;

	public bool localized;

	public int modelId;

	public int mmblockId;

	public int colliderId;

	public int audioId;

	public int beltId;

	public int splitterId;

	public int storageId;

	public int tankId;

	public int minerId;

	public int inserterId;

	public int assemblerId;

	public int fractionatorId;

	public int ejectorId;

	public int siloId;

	public int labId;

	public int stationId;

	public int dispenserId;

	public int powerNodeId;

	public int powerGenId;

	public int powerConId;

	public int powerAccId;

	public int powerExcId;

	public int monitorId;

	public int speakerId;

	public int spraycoaterId;

	public int pilerId;

	public int turretId;

	public int fieldGenId;

	public int battleBaseId;

	public int constructionModuleId;

	public int combatModuleId;

	public int combatStatId;

	public int warningId;

	/// <summary>
	/// Format version 0. Runtime handles (model, collider, minimap block, audio, localized) are not
	/// saved; they are made again when the factory's display is built.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		// Format version 0; Import reads this byte and ignores it.
		w.Write((byte)0);
		w.Write(this.id);
		// An empty slot writes only the version byte and its id, 5 bytes in all.
		if (this.id == 0)
		{
			return;
		}
		// protoId and modelIndex are written as 16-bit values, so Import must read them with
		// ReadInt16.
		w.Write(this.protoId);
		w.Write(this.modelIndex);
		w.Write(this.pos.x);
		w.Write(this.pos.y);
		w.Write(this.pos.z);
		w.Write(this.rot.x);
		w.Write(this.rot.y);
		w.Write(this.rot.z);
		w.Write(this.rot.w);
		w.Write(this.alt);
		// Only the hash's bits are saved.
		w.Write(this.simpleHash.bits);
		w.Write(this.hashAddress);
		w.Write(this.beltId);
		w.Write(this.splitterId);
		w.Write(this.storageId);
		w.Write(this.tankId);
		w.Write(this.minerId);
		w.Write(this.inserterId);
		w.Write(this.assemblerId);
		w.Write(this.fractionatorId);
		w.Write(this.ejectorId);
		w.Write(this.siloId);
		w.Write(this.labId);
		w.Write(this.stationId);
		w.Write(this.dispenserId);
		w.Write(this.powerNodeId);
		w.Write(this.powerGenId);
		w.Write(this.powerConId);
		w.Write(this.powerAccId);
		w.Write(this.powerExcId);
		w.Write(this.monitorId);
		w.Write(this.speakerId);
		w.Write(this.spraycoaterId);
		w.Write(this.pilerId);
		w.Write(this.turretId);
		w.Write(this.fieldGenId);
		w.Write(this.battleBaseId);
		w.Write(this.constructionModuleId);
		w.Write(this.combatModuleId);
		w.Write(this.combatStatId);
		w.Write(this.warningId);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		// Reset first, so the runtime handles and every field not read come back as 0, whatever
		// the struct held before.
		this = default(EntityData);
		this.id = r.ReadInt32();
		if (this.id == 0)
		{
			return;
		}
		// Fields must be read in exactly the order Export writes them.
		this.protoId = r.ReadInt16();
		this.modelIndex = r.ReadInt16();
		this.pos.x = r.ReadSingle();
		this.pos.y = r.ReadSingle();
		this.pos.z = r.ReadSingle();
		this.rot.x = r.ReadSingle();
		this.rot.y = r.ReadSingle();
		this.rot.z = r.ReadSingle();
		this.rot.w = r.ReadSingle();
		this.alt = r.ReadSingle();
		this.simpleHash.bits = r.ReadUInt32();
		this.hashAddress = r.ReadInt32();
		this.beltId = r.ReadInt32();
		this.splitterId = r.ReadInt32();
		this.storageId = r.ReadInt32();
		this.tankId = r.ReadInt32();
		this.minerId = r.ReadInt32();
		this.inserterId = r.ReadInt32();
		this.assemblerId = r.ReadInt32();
		this.fractionatorId = r.ReadInt32();
		this.ejectorId = r.ReadInt32();
		this.siloId = r.ReadInt32();
		this.labId = r.ReadInt32();
		this.stationId = r.ReadInt32();
		this.dispenserId = r.ReadInt32();
		this.powerNodeId = r.ReadInt32();
		this.powerGenId = r.ReadInt32();
		this.powerConId = r.ReadInt32();
		this.powerAccId = r.ReadInt32();
		this.powerExcId = r.ReadInt32();
		this.monitorId = r.ReadInt32();
		this.speakerId = r.ReadInt32();
		this.spraycoaterId = r.ReadInt32();
		this.pilerId = r.ReadInt32();
		this.turretId = r.ReadInt32();
		this.fieldGenId = r.ReadInt32();
		this.battleBaseId = r.ReadInt32();
		this.constructionModuleId = r.ReadInt32();
		this.combatModuleId = r.ReadInt32();
		this.combatStatId = r.ReadInt32();
		this.warningId = r.ReadInt32();
	}
}
