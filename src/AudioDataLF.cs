/*
 * Long-range sound-emitter record that matches AudioData but also stores an astroId and a
 * double-precision VectorLF3 position. BindToObject scales the PrefabDesc audio settings into
 * short fixed-point fields and packs id, type and logic into idType. GetVolume and the idType
 * properties decode those fields. LoadStatic fills its own clip table indexed by audio proto ID.
 */
using UnityEngine;

public struct AudioDataLF
{
	public static AudioClip[] audioClipById;

	public short clip0;

	public short clip1;

	public short clip2;

	public short volume;

	public short pitch;

	public short doppler;

	public short radius0;

	public short radius1;

	public float falloff;

	public int idType;

	public int astroId;

	public int speakerId0;

	public int speakerId1;

	public int speakerRepeatTimes;

	public VectorLF3 pos;

	public const int dataLen = 36;

	public static void LoadStatic()
	{
		AudioProto[] dataArray = LDB.audios.dataArray;
		// The clip table assumes dataArray is ordered by ascending ID, because it is sized from
		// the last entry's ID plus one.
		AudioDataLF.audioClipById = new AudioClip[dataArray[dataArray.Length - 1].ID + 1];
		foreach (AudioProto audioProto in dataArray)
		{
			AudioDataLF.audioClipById[audioProto.ID] = audioProto.audioClip;
		}
	}

	/// <summary>
	/// A stored radius of 40 means 4 units. When radius0 ≥ radius1 the volume is all or nothing at
	/// radius1.
	/// </summary>
	public float GetVolume(float dist)
	{
		float num = (float)this.volume * 0.0001f;
		float num2 = (float)this.radius1 * 0.1f;
		if (this.radius0 >= this.radius1)
		{
			if (dist < num2)
			{
				return num;
			}
			return 0f;
		}
		else
		{
			float num3 = (float)this.radius0 * 0.1f;
			// For radii 4 and 10 at dist 4, (10-4)/(10-4) = 1, which gives full volume. At dist 10
			// the ratio is 0, so the result is silence.
			float num4 = (num2 - dist) / (num2 - num3);
			if (num4 > 1f)
			{
				return num;
			}
			if (num4 < 0f)
			{
				return 0f;
			}
			return Mathf.Pow(num4, this.falloff) * num;
		}
	}

	public int objId
	{
		get
		{
			// Bits 0-23 hold the object id, bits 24-26 the type and bits 27-31 the logic value.
			return this.idType & 16777215;
		}
	}

	public EObjectType objType
	{
		get
		{
			return (EObjectType)(this.idType >> 24 & 7);
		}
	}

	public int logic
	{
		get
		{
			return this.idType >> 27 & 31;
		}
	}

	public void SetEmpty()
	{
		this.speakerId0 = 0;
		this.speakerId1 = 0;
		this.speakerRepeatTimes = 0;
		this.clip0 = 0;
		this.clip1 = 0;
		this.clip2 = 0;
		this.volume = 0;
		this.pitch = 0;
		this.doppler = 0;
		this.radius0 = 0;
		this.radius1 = 0;
		this.falloff = 0f;
		this.pos.x = 0.0;
		this.pos.y = 0.0;
		this.pos.z = 0.0;
		this.idType = 0;
		// astroId is cleared along with the packed idType.
		this.astroId = 0;
	}

	public void BindToObject(int _objId, EObjectType _objType, int _astroId, VectorLF3 _pos, PrefabDesc _pdesc)
	{
		// _objId must stay under 2^24 and _objType under 8, or the packed fields overlap.
		this.idType = (_objId | (int)_objType << 24 | (int)((_pdesc.audioLogic & 31) << 27));
		this.astroId = _astroId;
		this.pos = _pos;
		this.clip0 = (short)_pdesc.audioProtoId0;
		this.clip1 = (short)_pdesc.audioProtoId1;
		this.clip2 = (short)_pdesc.audioProtoId2;
		this.volume = (short)(_pdesc.audioVolume * 10000f);
		this.pitch = (short)(_pdesc.audioPitch * 10000f);
		this.doppler = (short)(_pdesc.audioDoppler * 10000f);
		// Radii are kept in tenths, so 4.0 becomes 40.
		this.radius0 = (short)(_pdesc.audioRadius0 * 10f);
		this.radius1 = (short)(_pdesc.audioRadius1 * 10f);
		this.falloff = _pdesc.audioFalloff;
	}
}
