/*
 * Stores sector-wide audio entries in up to 32768 containers, created on demand and bucketed by
 * astro id. It hands out ids that pack the bucket above bit 16 and the container index below it.
 * SpaceAudioLogic binds sources to entries, and SetAudioData sets a dirty flag that PostGameTick
 * or LateUpdate turn into a refresh.
 */
using UnityEngine;

public class SectorAudio
{
	public SpaceSector spaceSector { get; private set; }

	public AudioContainerLF[] auChunks;

	public const int kHashCount = 32768;

	private SpaceAudioLogic spaceAudioLogic;

	public bool isAudioObjectDirty;

	public SectorAudio(SpaceSector _spaceSector)
	{
		spaceSector = _spaceSector;
	}

	public void Init()
	{
		auChunks = new AudioContainerLF[32768];
		spaceAudioLogic = new SpaceAudioLogic();
		spaceAudioLogic.Init(spaceSector);
	}

	public void Free()
	{
		if (spaceAudioLogic != null)
		{
			spaceAudioLogic.Free();
			spaceAudioLogic = null;
		}
		for (int i = 0; i < 32768; i++)
		{
			if (auChunks[i] != null)
			{
				auChunks[i].Free();
				auChunks[i] = null;
			}
		}
		auChunks = null;
	}

	public void GameTick()
	{
		spaceAudioLogic.GameTick();
	}

	public void PostGameTick()
	{
		RefreshAudiosIfDirty();
	}

	public void Update()
	{
	}

	public void LateUpdate()
	{
		RefreshAudiosIfDirty();
		spaceSector.skillSystem.audio.LateUpdate();
	}

	public int AddAudioData(int _objId, EObjectType _objType, int _astroId, VectorLF3 _pos, PrefabDesc _pdesc)
	{
		int num = HashAuBlock(_astroId);
		if (num < 0)
		{
			return -1;
		}
		if (auChunks[num] == null)
		{
			auChunks[num] = new AudioContainerLF();
		}
		// Bucket 5 with index 3 gives 5<<16 | 3 = 327683; the index has to stay below 65536.
		return num << 16 | auChunks[num].AddAudioDataLF(_objId, _objType, _astroId, _pos, _pdesc);
	}

	public void RemoveAudioData(int auId)
	{
		int num = auId >> 16;
		auId &= 0xFFFF;
		if (auChunks[num] != null)
		{
			auChunks[num].RemoveAudioDataLF(auId);
		}
	}

	public int AlterAudioAstroId(int oldAuId, int newAstroId, VectorLF3 newPos)
	{
		if (oldAuId <= 0)
		{
			return 0;
		}
		int num = HashAuBlock(newAstroId);
		if (num < 0)
		{
			return 0;
		}
		if (auChunks[num] == null)
		{
			auChunks[num] = new AudioContainerLF();
		}
		int result = 0;
		// The entry is copied into the new bucket before the old slot is removed, and the returned
		// id replaces the old one; 0 means nothing moved.
		if (oldAuId > 0)
		{
			int num2 = oldAuId >> 16;
			int num3 = oldAuId & 0xFFFF;
			if (auChunks[num2] != null)
			{
				AudioDataLF value = auChunks[num2].audioPool[num3];
				value.astroId = newAstroId;
				value.pos = newPos;
				int num4 = auChunks[num].AddAudioDataLF(value);
				result = (num << 16) | num4;
				RemoveAudioData(oldAuId);
			}
		}
		return result;
	}

	public AudioDataLF GetAudioData(int auId)
	{
		int num = auId >> 16;
		auId &= 0xFFFF;
		if (auChunks[num] != null)
		{
			return auChunks[num].audioPool[auId];
		}
		return default(AudioDataLF);
	}

	public void SetAudioData(int auId, AudioDataLF au)
	{
		int num = auId >> 16;
		auId &= 0xFFFF;
		if (auChunks[num] != null)
		{
			auChunks[num].audioPool[auId] = au;
			isAudioObjectDirty = true;
		}
	}

	public bool GetAudioData(AudioSource ausrc, out AudioDataLF au)
	{
		int num = spaceAudioLogic.FindAudioId(ausrc);
		if (num <= 0)
		{
			au = default(AudioDataLF);
			return false;
		}
		int num2 = num >> 16;
		if (auChunks[num2] == null)
		{
			au = default(AudioDataLF);
			return false;
		}
		num &= 0xFFFF;
		au = auChunks[num2].audioPool[num];
		return true;
	}

	public void RefreshAudiosIfDirty()
	{
		if (isAudioObjectDirty)
		{
			spaceAudioLogic.RefreshAudiosOnArrayChange();
			isAudioObjectDirty = false;
		}
	}

	public void SetAudioObjectDirty()
	{
		isAudioObjectDirty = true;
	}

	public void NotifyObjectRemove(EObjectType objType, int objId)
	{
	}

	public static int HashAuBlock(int astroId)
	{
		// Ids from 1000000 upward take the low 14 bits of their offset, which gives buckets
		// 0..16383.
		if (astroId >= 1000000)
		{
			return (astroId - 1000000) & 0x3FFF;
		}
		if (astroId < 100)
		{
			return 0;
		}
		// Ids 100..204899 map to 16384 + ((id / 100) & 127) × 128, so 1205 gives 16384 + 12 × 128
		// = 17920. Ids 12800 apart share a bucket, and the remaining ranges fall to bucket 0.
		if (astroId <= 204899)
		{
			return 16384 | ((astroId / 100) & 0x7F) << 7;
		}
		return 0;
	}
}
