/*
 * Keeps a pool of positional skill sounds and, each LateUpdate, turns them into pooled VFAudio
 * instances. Callers add holders with AddPlanetAudio or AddPlayerAudio. LateUpdate then sets each
 * holder's volume from its distance to the player's skill target. It caps how many holders of one
 * proto stay loud using that proto's MixLimit, creates or releases instances, ages holders until
 * their life runs out, and fades instance volumes. The insts array runs parallel to the holder
 * pool, so a holder and its instance share one index; Init must run before LateUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class SkillAudioLogic
{
	public DataPool<SkillSFXHolder> holders;

	public VFAudio[] insts;

	public GameData gameData;

	public SpaceSector sector;

	public SkillSystem skillSystem;

	public bool muteAll;

	/// <summary>
	/// Per-frame count of audible holders, indexed directly by proto ID.
	/// </summary>
	private int[] audioCount;

	private IntRange[] mixLimit;

	/// <summary>
	/// IDs of protos with a non-zero MixLimit; only these are ranked in LateUpdate.
	/// </summary>
	private int[] limitedProtos;

	public void Init(GameData _gameData)
	{
		gameData = _gameData;
		sector = gameData.spaceSector;
		skillSystem = sector.skillSystem;
		holders = new DataPool<SkillSFXHolder>();
		holders.Reset();
		audioCount = new int[1024];
		mixLimit = new IntRange[1024];
		AudioProto[] dataArray = LDB.audios.dataArray;
		List<int> list = new List<int>();
		for (int i = 0; i < dataArray.Length; i++)
		{
			// Protos with ID 1024 or more get no limit entry and are never mix-limited.
			if (dataArray[i].ID < 1024)
			{
				mixLimit[dataArray[i].ID] = dataArray[i].MixLimit;
				if (!dataArray[i].MixLimit.isZero)
				{
					list.Add(dataArray[i].ID);
				}
			}
		}
		limitedProtos = list.ToArray();
	}

	public void Free()
	{
		ReleaseAllAudioInsts();
		holders.Free();
		holders = null;
		audioCount = null;
		mixLimit = null;
		limitedProtos = null;
	}

	/// <summary>
	/// Resizes insts to the pool's capacity and keeps existing entries, so insts[i] exists for
	/// every holder slot after holders.Add has grown the pool.
	/// </summary>
	public void SyncInstArray()
	{
		int capacity = holders.capacity;
		if (insts == null || insts.Length != capacity)
		{
			VFAudio[] oldInsts = insts;
			insts = new VFAudio[capacity];
			if (oldInsts != null)
			{
				Array.Copy(oldInsts, insts, (oldInsts.Length < insts.Length) ? oldInsts.Length : insts.Length);
			}
		}
	}

	public void LateUpdate()
	{
		float deltaTime = Time.unscaledDeltaTime;
		// Each frame ages holders and fades volumes by at least 0.002 s.
		if (deltaTime < 0.002f)
		{
			deltaTime = 0.002f;
		}
		// The zero vector is never used for distance, since no holder's astroId can match a
		// non-positive playerAstroId.
		Vector3 targetPos = ((skillSystem.playerAstroId > 0) ? skillSystem.playerSkillTargetL : Vector3.zero);
		int cursor = holders.cursor;
		int capacity = holders.capacity;
		SkillSFXHolder[] buffer = holders.buffer;
		SyncInstArray();
		// Holders whose instance has ended or been deactivated are dropped first, so later passes
		// only see playing instances.
		for (int i = 0; i < capacity; i++)
		{
			if (insts[i] != null && (!insts[i].gameObject.activeInHierarchy || !insts[i].isPlaying))
			{
				RemoveAudio(i);
			}
		}
		// Muting stops every instance but keeps the holders, whose time does not advance; they get
		// new instances once muteAll is cleared.
		if (muteAll)
		{
			ReleaseAllAudioInsts();
			return;
		}
		Array.Clear(audioCount, 0, audioCount.Length);
		// A slot is in use when its holder's id equals its index; each live holder gets a fresh
		// volume and, if audible, counts toward its proto's limit.
		for (int j = 1; j < cursor; j++)
		{
			if (buffer[j].id == j)
			{
				ref SkillSFXHolder holder = ref buffer[j];
				holder.tag = 0;
				if (holder.protoId == 0)
				{
					RemoveAudio(j);
					continue;
				}
				if (insts[j] == null || insts[j].isPlaying)
				{
					bool outOfRange = false;
					bool onPlayerAstro = holder.bind.astroId > 0 && holder.bind.astroId == skillSystem.playerAstroId;
					bool bindToPlayer = holder.bind.astroId == 0 && holder.bind.type == ETargetType.Player;
					if (onPlayerAstro)
					{
						float dist = (float)(holder.pos - (VectorLF3)targetPos).magnitude;
						holder.SetVolumeByDist(dist);
						// Beyond 1.1 times both radii the holder is silenced and its instance
						// released, but the holder is not removed here.
						if (dist > holder.radius1 * 1.1f && dist > holder.radius0 * 1.1f)
						{
							outOfRange = true;
						}
					}
					else if (bindToPlayer)
					{
						// Sounds bound to the player are treated as at distance zero.
						holder.SetVolumeByDist(0f);
					}
					else
					{
						outOfRange = true;
						holder.volume = 0f;
					}
					if (outOfRange)
					{
						holder.volume = 0f;
						if (insts[j] != null)
						{
							ReleaseAudioInst(j);
						}
					}
					if (holder.volume > 0f)
					{
						audioCount[holder.protoId]++;
					}
				}
			}
		}
		// For each limited proto with more audible holders than MixLimit.start, the best-scoring
		// untagged holder is picked for each rank and its priority capped, so later ranks play
		// quieter.
		for (int k = 0; k < limitedProtos.Length; k++)
		{
			int protoId = limitedProtos[k];
			if (protoId <= 0 || mixLimit[protoId].isZero || audioCount[protoId] <= mixLimit[protoId].start)
			{
				continue;
			}
			int end = mixLimit[protoId].end;
			int start = mixLimit[protoId].start;
			int rangeLength = end - start + 1;
			int count = audioCount[protoId];
			// Ranks stop at the audible count, so with start 2, end 4 and three audible holders
			// only ranks 0 to 2 run and nobody is muted.
			for (int rank = 0; rank <= end && rank < count; rank++)
			{
				// Ranks below start get 1; rank r from start to end gets (end - r) / (end - start
				// + 1). For start 2 and end 4 the caps are 1, 1, 2/3 and 1/3, and at rank 4 every
				// untagged holder gets 0.
				float maxPriority = (rank < start) ? 1f : ((float)(end - rank) / (float)rangeLength);
				double bestScore = 0.0;
				int bestIndex = 0;
				for (int index = 1; index < cursor; index++)
				{
					if (buffer[index].protoId != protoId)
					{
						continue;
					}
					ref SkillSFXHolder candidate = ref buffer[index];
					if (candidate.tag <= 0)
					{
						if (rank == end)
						{
							candidate.priority = 0f;
							continue;
						}
						// With life 2 s and time 1 s, lifeRatio is 1 - 0.25 = 0.75, scaled by
						// nearness; no life counts as 5 s, and a score of 0 is never picked.
						double lifeRatio = candidate.time / ((candidate.life > 0f) ? candidate.life : 5f);
						if (lifeRatio > 1.0)
						{
							lifeRatio = 1.0;
						}
						else if (lifeRatio < 0.0)
						{
							lifeRatio = 0.0;
						}
						lifeRatio = 1.0 - lifeRatio * lifeRatio;
						double score = (double)candidate.distRatio * lifeRatio;
						if (score > bestScore)
						{
							bestScore = score;
							bestIndex = index;
						}
					}
				}
				if (bestIndex > 0)
				{
					// Nothing in this class raises priority again, so a cap stays for the holder's
					// lifetime.
					if (buffer[bestIndex].priority > maxPriority)
					{
						buffer[bestIndex].priority = maxPriority;
					}
					buffer[bestIndex].tag = 1;
				}
			}
		}
		// Starts instances for newly audible holders, ages them, and removes holders with priority
		// 0 whose instance is silent or gone, or whose life has passed; life 0 never expires here.
		for (int n = 1; n < cursor; n++)
		{
			if (buffer[n].id != n)
			{
				continue;
			}
			ref SkillSFXHolder holder = ref buffer[n];
			holder.tag = 0;
			if (holder.protoId == 0)
			{
				RemoveAudio(n);
				continue;
			}
			if (insts[n] == null || insts[n].isPlaying)
			{
				if (holder.volume * holder.priority > 0f && insts[n] == null)
				{
					CreateAudioInst(n);
				}
				holder.time += deltaTime;
				if (holder.priority == 0f && (insts[n] == null || insts[n].volumeMultiplier == 0f))
				{
					RemoveAudio(n);
				}
				else if (holder.life > 0f && holder.time > holder.life)
				{
					RemoveAudio(n);
				}
			}
		}
		for (int slot = 1; slot < cursor; slot++)
		{
			if (insts[slot] != null && insts[slot].isPlaying)
			{
				float targetVolume = ((holders.buffer[slot].id == slot) ? (holders.buffer[slot].volume * holders.buffer[slot].priority) : 0f);
				if (insts[slot].volumeMultiplier < targetVolume)
				{
					insts[slot].volumeMultiplier = targetVolume;
					continue;
				}
				if (insts[slot].volumeMultiplier > targetVolume)
				{
					// Louder targets apply at once; quieter ones fade at 2 per second, so 1 to 0
					// takes 0.5 s.
					float fadedVolume = insts[slot].volumeMultiplier - deltaTime * 2f;
					if (fadedVolume < targetVolume)
					{
						fadedVolume = targetVolume;
					}
					insts[slot].volumeMultiplier = fadedVolume;
				}
			}
		}
	}

	public void RemoveAudio(int id)
	{
		// Leaves insts[id] null for whatever holder reuses the slot.
		ReleaseAudioInst(id);
		holders.Remove(id);
	}

	/// <summary>
	/// A sound at a place on the astro astroId, heard only while the player is on it; the caller
	/// may change the returned holder's radii and falloff.
	/// </summary>
	public ref SkillSFXHolder AddPlanetAudio(int protoId, float life, int astroId, VectorLF3 pos)
	{
		// With these defaults volume is full within 20 units and falls linearly to 0 at 100; at 60
		// units it is 0.5.
		ref SkillSFXHolder holder = ref holders.Add();
		holder.protoId = protoId;
		holder.life = life;
		holder.bind.astroId = astroId;
		holder.pos = pos;
		holder.priority = 1f;
		holder.radius0 = 20f;
		holder.radius1 = 100f;
		holder.falloff = 1f;
		return ref holder;
	}

	/// <summary>
	/// A sound that goes with the player and is always heard at full volume.
	/// </summary>
	public ref SkillSFXHolder AddPlayerAudio(int protoId, float life, Vector3 pos)
	{
		// astroId 0 with the Player type is the case LateUpdate handles at distance zero.
		ref SkillSFXHolder holder = ref AddPlanetAudio(protoId, life, 0, pos);
		holder.bind.type = ETargetType.Player;
		return ref holder;
	}

	private VFAudio CreateAudioInst(int id)
	{
		// An existing instance is returned only while active and playing.
		if (id > 0 && holders.buffer[id].id == id)
		{
			SyncInstArray();
			if (insts[id] == null)
			{
				ref SkillSFXHolder holder = ref holders.buffer[id];
				VFAudio result = VFAudio.CreateSkill(holder.protoId, (Vector3)holder.pos);
				if (result != null)
				{
					// Stored before playback so ReleaseAudioInst can stop and clear it on failure.
					insts[id] = result;
					result.volumeMultiplier = holder.volume * holder.priority;
					// A holder that already ran resumes partway: with life 2 s it may resume until
					// 1.8 s with a 0.4 s fade-in; with life 0.5 s the limit is 0.35 s.
					if (holder.time > 0f)
					{
						float life = ((holder.life == 0f) ? 5f : holder.life);
						if (holder.time < life - 0.2f || holder.time < life * 0.7f)
						{
							// occupied keeps VFAudio's pool from handing this object to another
							// caller.
							result.occupied = true;
							result.fadeInDuration = Mathf.Clamp(life * 0.2f, 0.25f, 1f);
							result.Play(holder.time);
						}
						else
						{
							ReleaseAudioInst(id);
							return null;
						}
						// Play(time) leaves isPlaying false when time is past the clip's length or
						// no clip is found.
						if (!result.isPlaying)
						{
							ReleaseAudioInst(id);
							return null;
						}
					}
					else
					{
						result.occupied = true;
						result.Play();
					}
				}
				return result;
			}
			if (insts[id].gameObject.activeInHierarchy && insts[id].isPlaying)
			{
				return insts[id];
			}
		}
		return null;
	}

	private void ReleaseAudioInst(int id)
	{
		SyncInstArray();
		if (insts != null && insts[id] != null)
		{
			// Cleared before Stop so that Stop, without a fade-out, resets the object for reuse.
			insts[id].occupied = false;
			insts[id].Stop();
			insts[id] = null;
		}
	}

	private void ReleaseAllAudioInsts()
	{
		if (insts != null)
		{
			for (int i = 0; i < insts.Length; i++)
			{
				if (insts[i] != null)
				{
					insts[i].occupied = false;
					insts[i].Stop();
					insts[i] = null;
				}
			}
		}
	}

	public void PlayPlanetParticleSFX(DataPoolRenderer<ParticleData> pr, ref ParticleData p)
	{
		if (pr.sfxProtoId > 0)
		{
			// A proto ID of 0 or less means the particle has no sound.
			AddPlanetAudio(pr.sfxProtoId, 1f, p.astroId, p.pos);
		}
	}
}
