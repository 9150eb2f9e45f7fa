/*
 * Keeps the sound-emitting objects of one planet in 601 containers and drives their Unity
 * AudioSources each frame. AddAudioData buckets an object by the cube face and 10×10 cell its
 * direction from the planet centre points at, with all speakers sharing slot 600. It returns an id
 * that packs the bucket above bit 20 and the container index below it, and the other accessors
 * unpack that id. Update walks the sources NearAudioLogic has bound and sets clip, play state,
 * volume and pitch from the factory's animation pools. Init must run first, and structural changes
 * set a dirty flag that LateUpdate turns into a NearAudioLogic refresh.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlanetAudio
{
	public PlanetData planet { get; private set; }

	public NearAudioLogic nearAudioLogic;

	public AudioContainer[] auChunks;

	/// <summary>
	/// Cells per face edge; the hash scales a normalized coordinate by 10 and truncates it, giving
	/// cell coordinates 0..9.
	/// </summary>
	public const int kAuBlockPerAxis = 10;

	public const int kAuBlockPerFace = 100;

	/// <summary>
	/// 6 faces × 100 cells give position hashes 0..599; slot 600 after them is reserved for
	/// speakers, hence 601 slots in total.
	/// </summary>
	public const int kAuBlockCount = 600;

	public const int kSpeakerHash = 600;

	public const int kMaxSpecialHashCount = 1;

	public const int kAuHashLength = 601;

	public bool isPlanetAudioDirty;

	private const int kAudioIdMax = 4096;

	/// <summary>
	/// Per clip id, how many active sources use that clip this frame. It is cleared at the start of
	/// each Update and caps how many sources of one clip may newly start.
	/// </summary>
	private int[] audioCounts;

	/// <summary>
	/// Cached once per Update from VFAudio and forced to 0 during a combat cutscene; logic 8
	/// sources use the combat value, all other logics the system value.
	/// </summary>
	private float systemVolume = 1f;

	private float combatVolume = 1f;

	public PlanetAudio(PlanetData _planet)
	{
		planet = _planet;
		auChunks = null;
	}

	public void Init()
	{
		// Every slot gets a container up front, so the accessors index auChunks without null
		// checks, and Free frees all 601.
		auChunks = new AudioContainer[601];
		for (int i = 0; i < 601; i++)
		{
			auChunks[i] = new AudioContainer();
		}
		nearAudioLogic = new NearAudioLogic();
		nearAudioLogic.Init(planet);
		audioCounts = new int[4096];
	}

	public void Free()
	{
		for (int i = 0; i < 601; i++)
		{
			auChunks[i].Free();
			auChunks[i] = null;
		}
		auChunks = null;
		if (nearAudioLogic != null)
		{
			nearAudioLogic.Free();
			nearAudioLogic = null;
		}
		audioCounts = null;
	}

	public int AddAudioData(int _objId, EObjectType _objType, Vector3 _pos, PrefabDesc _pdesc)
	{
		// Speakers ignore position and share slot 600; a position at the planet centre hashes to
		// -1, and the object then gets no audio id.
		int num = (_pdesc.isSpeaker ? 600 : HashAuBlock(_pos));
		if (num < 0)
		{
			return -1;
		}
		// Packs the bucket into bits 20 and up: bucket 73 with index 5 gives 73<<20 | 5 =
		// 76546053. The index has to stay below 2^20 to keep out of the bucket bits.
		return num << 20 | auChunks[num].AddAudioData(_objId, _objType, _pos, _pdesc);
	}

	public void ChangeAudioSpeakerInfo(int _auId, int _speakerId0, int _speakerId1, int _repeatTimes)
	{
		// High bits select the container and the low 20 bits the pool slot; the entry is written
		// in place through the array element.
		int num = _auId >> 20;
		_auId &= 0xFFFFF;
		auChunks[num].audioPool[_auId].speakerId0 = _speakerId0;
		auChunks[num].audioPool[_auId].speakerId1 = _speakerId1;
		auChunks[num].audioPool[_auId].speakerRepeatTimes = _repeatTimes;
	}

	public void ChangeAudioDataVolume(int auId, float volume)
	{
		int num = auId >> 20;
		auId &= 0xFFFFF;
		// Stored as a fixed-point short, so 0.5 becomes 5000; the short range ends at 32767, which
		// corresponds to 3.2767.
		auChunks[num].audioPool[auId].volume = (short)(volume * 10000f);
	}

	public void ChangeAudioDataFalloff(int auId, float start, float end)
	{
		int num = auId >> 20;
		auId &= 0xFFFFF;
		// Radii are stored in tenths, so a start of 12.5 becomes 125.
		auChunks[num].audioPool[auId].radius0 = (short)(start * 10f);
		auChunks[num].audioPool[auId].radius1 = (short)(end * 10f);
	}

	public void RemoveAudioData(int auId)
	{
		int num = auId >> 20;
		auId &= 0xFFFFF;
		auChunks[num].RemoveAudioData(auId);
	}

	public AudioData GetAudioData(int auId)
	{
		int num = auId >> 20;
		auId &= 0xFFFFF;
		return auChunks[num].audioPool[auId];
	}

	public bool GetAudioData(AudioSource ausrc, out AudioData au)
	{
		int num = nearAudioLogic.FindAudioId(ausrc);
		// FindAudioId gives a non-positive value when the source is bound to no entry; the out
		// value is then default and the result false.
		if (num <= 0)
		{
			au = default(AudioData);
			return false;
		}
		int num2 = num >> 20;
		num &= 0xFFFFF;
		au = auChunks[num2].audioPool[num];
		return true;
	}

	public static IntVector3 AuBlockIPos(Vector3 pos)
	{
		// The origin has no dominant axis to divide by, so it gets a minus-one marker, matching
		// the -1 that HashAuBlock returns.
		if (pos.x == 0f && pos.y == 0f && pos.z == 0f)
		{
			return IntVector3.minusone;
		}
		float num = ((pos.x > 0f) ? pos.x : (0f - pos.x));
		float num2 = ((pos.y > 0f) ? pos.y : (0f - pos.y));
		float num3 = ((pos.z > 0f) ? pos.z : (0f - pos.z));
		// Same cell selection as HashAuBlock, returned as (face, first cell coordinate, second
		// cell coordinate); IPosToHash turns it into the identical hash.
		if (num >= num2 && num >= num3)
		{
			pos.x /= num;
			pos.y /= num;
			pos.z /= num;
			return new IntVector3((pos.x > 0f) ? 0 : 1, (int)((pos.y + 0.9999f) * 0.5f * 10f), (int)((pos.z + 0.9999f) * 0.5f * 10f));
		}
		if (num2 >= num && num2 >= num3)
		{
			pos.x /= num2;
			pos.y /= num2;
			pos.z /= num2;
			return new IntVector3((pos.y > 0f) ? 2 : 3, (int)((pos.z + 0.9999f) * 0.5f * 10f), (int)((pos.x + 0.9999f) * 0.5f * 10f));
		}
		pos.x /= num3;
		pos.y /= num3;
		pos.z /= num3;
		return new IntVector3((pos.z > 0f) ? 4 : 5, (int)((pos.x + 0.9999f) * 0.5f * 10f), (int)((pos.y + 0.9999f) * 0.5f * 10f));
	}

	public static int IPosToHash(IntVector3 ipos)
	{
		// face*100 + a*10 + b, so (0, 7, 3) gives 73.
		return ipos.x * 100 + ipos.y * 10 + ipos.z;
	}

	public static int HashAuBlock(Vector3 pos)
	{
		// A zero vector would divide by zero below; -1 makes AddAudioData skip the object.
		if (pos.x == 0f && pos.y == 0f && pos.z == 0f)
		{
			return -1;
		}
		float num = ((pos.x > 0f) ? pos.x : (0f - pos.x));
		float num2 = ((pos.y > 0f) ? pos.y : (0f - pos.y));
		float num3 = ((pos.z > 0f) ? pos.z : (0f - pos.z));
		// The largest absolute component picks the cube face, with ties going to x over y over z.
		// Dividing by it puts that component at ±1 and the others in [-1, 1].
		if (num >= num2 && num >= num3)
		{
			pos.x /= num;
			pos.y /= num;
			pos.z /= num;
			// +x is face 0 and -x face 1. Each other component maps through (v + 0.9999) * 5,
			// truncated: for pos (10, 5, -2), normalized to (1, 0.5, -0.2), y gives 7.4995 → 7 and
			// z gives 3.9995 → 3, so the hash is 73. The 0.9999 keeps v = 1 at cell 9, and v = -1
			// yields -0.0005, which truncates to 0.
			return ((pos.x > 0f) ? 0 : 1) * 100 + (int)((pos.y + 0.9999f) * 0.5f * 10f) * 10 + (int)((pos.z + 0.9999f) * 0.5f * 10f);
		}
		if (num2 >= num && num2 >= num3)
		{
			pos.x /= num2;
			pos.y /= num2;
			pos.z /= num2;
			// +y is face 2 and -y face 3; the cell uses z, then x.
			return ((pos.y > 0f) ? 2 : 3) * 100 + (int)((pos.z + 0.9999f) * 0.5f * 10f) * 10 + (int)((pos.x + 0.9999f) * 0.5f * 10f);
		}
		pos.x /= num3;
		pos.y /= num3;
		pos.z /= num3;
		// +z is face 4 and -z face 5; the cell uses x, then y.
		return ((pos.z > 0f) ? 4 : 5) * 100 + (int)((pos.x + 0.9999f) * 0.5f * 10f) * 10 + (int)((pos.y + 0.9999f) * 0.5f * 10f);
	}

	public void Update()
	{
		// NearAudioLogic is updated first so audioObjs reflects the current set of bound sources
		// before it is iterated.
		nearAudioLogic.Update();
		// The counts restart at zero every frame; left to accumulate, they would soon block every
		// new start.
		System.Array.Clear(audioCounts, 0, audioCounts.Length);
		// Without a loaded factory the animation pools are not read and no source is touched this
		// frame.
		if (!planet.factoryLoaded)
		{
			return;
		}
		Dictionary<int, AudioObject> audioObjs = nearAudioLogic.audioObjs;
		AnimData[] entityAnimPool = planet.factory.entityAnimPool;
		AnimData[] craftAnimPool = planet.factory.craftAnimPool;
		AnimData[] enemyAnimPool = planet.factory.enemyAnimPool;
		Vector3 position = VFListener.listenerTransform.position;
		systemVolume = VFAudio.finalSoundVolume;
		combatVolume = VFAudio.finalCombatVolume;
		if (DSPGame.IsCombatCutscene)
		{
			systemVolume = 0f;
			combatVolume = 0f;
		}
		// Start phase for newly started loops: each source advances it by 0.1491 and it wraps into
		// [0, 1). The first source gets 0.1491, the second 0.2982 and the seventh 0.0437, and
		// multiplied by the clip length this staggers where identical loops begin.
		float num = 0f;
		foreach (KeyValuePair<int, AudioObject> item in audioObjs)
		{
			AudioData audioData = GetAudioData(item.Key);
			AudioSource ausrc = item.Value.ausrc;
			float dist = (position - audioData.pos).magnitude;
			num += 0.1491f;
			if (num >= 1f)
			{
				num -= 1f;
			}
			switch (audioData.objType)
			{
			case EObjectType.Entity:
				SetEntityAudioRuntimeParams(ausrc, audioData, dist, num, entityAnimPool);
				break;
			case EObjectType.Craft:
				SetCraftAudioRuntimeParams(ausrc, audioData, dist, num, craftAnimPool);
				break;
			case EObjectType.Enemy:
				SetEnemyAudioRuntimeParams(ausrc, audioData, dist, num, enemyAnimPool);
				break;
			}
		}
	}

	public void LateUpdate()
	{
		RefreshAudios();
	}

	public void GameTick()
	{
		nearAudioLogic.GameTick();
	}

	public void RefreshAudios()
	{
		// Only the local planet's NearAudioLogic is rebuilt; the flag is cleared either way.
		if (isPlanetAudioDirty)
		{
			if (GameMain.localPlanet == planet)
			{
				nearAudioLogic.RefreshAudiosOnArrayChange();
			}
			isPlanetAudioDirty = false;
		}
	}

	public void SetPlanetAudioDirty()
	{
		isPlanetAudioDirty = true;
	}

	public void NotifyObjectRemove(EObjectType objType, int objId)
	{
		// A removal only marks the planet dirty; the source list is rebuilt in the next LateUpdate
		// while this planet is local.
		SetPlanetAudioDirty();
	}

	/// <summary>
	/// au.logic selects the rule that decides whether the entity is active, which clip plays and
	/// the target volume; the tail of the method then eases the source toward that target. Logic 7
	/// drives playback from the entity's speaker component, while logic 8 reads turret data, uses
	/// combat volume and has its own envelope.
	/// </summary>
	private void SetEntityAudioRuntimeParams(AudioSource ausrc, AudioData au, float dist, float rand, AnimData[] animPool)
	{
		int logic = au.logic;
		float num = 0f;
		float pitch = 1f;
		num = au.GetVolume(dist) * (float)((logic == 8) ? combatVolume : systemVolume);
		pitch = 1f;
		// An entry counts as inaudible below 0.001, and then no new playback starts.
		bool flag = num > 0.001f;
		// For logic 8 this records whether the turret is active regardless of distance; the
		// envelope keeps pitch up while it is.
		bool flag2 = false;
		if (logic == 1)
		{
			// Logic 1 plays only while power exceeds 0.1 and the animation state is non-zero.
			bool flag3 = animPool[au.objId].power > 0.1f && animPool[au.objId].state != 0;
			bool flag4 = flag && flag3;
			ausrc.loop = true;
			ausrc.clip = AudioData.audioClipById[au.clip0];
			flag4 &= ausrc.clip != null;
			if (flag4)
			{
				// Counted before the start check, so a fourth active source of the same clip in
				// one frame does not start; sources already playing keep playing.
				audioCounts[au.clip0]++;
			}
			if (flag4 && !ausrc.isPlaying)
			{
				if (audioCounts[au.clip0] <= 3)
				{
					// Starts at a staggered offset with volume 0, so the tween at the end fades it
					// in.
					ausrc.time = rand * ausrc.clip.length;
					ausrc.volume = 0f;
					ausrc.Play();
				}
			}
			else if (!flag4)
			{
				// An inactive or missing-clip source targets 0, so it fades out and is stopped
				// once below 0.001.
				num = 0f;
			}
		}
		else if (logic == 2)
		{
			// Logic 2 needs only power above 0.001.
			bool flag5 = animPool[au.objId].power > 0.001f;
			bool flag6 = flag && flag5;
			ausrc.loop = true;
			ausrc.clip = AudioData.audioClipById[au.clip0];
			flag6 &= ausrc.clip != null;
			if (flag6)
			{
				audioCounts[au.clip0]++;
			}
			if (flag6 && !ausrc.isPlaying)
			{
				if (audioCounts[au.clip0] <= 3)
				{
					ausrc.time = rand * ausrc.clip.length;
					ausrc.volume = 0f;
					ausrc.Play();
				}
			}
			else if (!flag6)
			{
				num = 0f;
			}
		}
		else if (logic == 3)
		{
			bool flag7 = animPool[au.objId].power > 0.001f;
			bool flag8 = flag && flag7;
			PlanetFactory factory = nearAudioLogic.planet.factory;
			int num2 = 0;
			if (au.objId > 0)
			{
				// Logic 3 switches to clip1 while the entity's generator has a product id set; an
				// objId of 0 or no generator keeps clip0.
				int powerGenId = factory.entityPool[au.objId].powerGenId;
				if (powerGenId > 0 && factory.powerSystem.genPool[powerGenId].productId > 0)
				{
					num2 = 1;
				}
			}
			ausrc.loop = true;
			ausrc.clip = AudioData.audioClipById[(num2 == 0) ? au.clip0 : au.clip1];
			flag8 &= ausrc.clip != null;
			if (flag8)
			{
				audioCounts[au.clip0]++;
			}
			// Volume also scales with power clamped to [0, 2], so power 0.5 halves the target and
			// power 3 doubles it.
			float num3 = animPool[au.objId].power;
			if (num3 > 2f)
			{
				num3 = 2f;
			}
			else if (num3 < 0f)
			{
				num3 = 0f;
			}
			num *= num3;
			if (flag8 && !ausrc.isPlaying)
			{
				if (audioCounts[au.clip0] <= 3)
				{
					ausrc.time = rand * ausrc.clip.length;
					ausrc.volume = 0f;
					ausrc.Play();
				}
			}
			else if (!flag8)
			{
				num = 0f;
			}
		}
		else if (logic == 4)
		{
			// Logic 4 and logic 5 both require only a non-zero animation state.
			bool flag9 = animPool[au.objId].state != 0;
			bool flag10 = flag && flag9;
			ausrc.loop = true;
			ausrc.clip = AudioData.audioClipById[au.clip0];
			flag10 &= ausrc.clip != null;
			if (flag10)
			{
				audioCounts[au.clip0]++;
			}
			if (flag10 && !ausrc.isPlaying)
			{
				if (audioCounts[au.clip0] <= 3)
				{
					ausrc.time = rand * ausrc.clip.length;
					ausrc.volume = 0f;
					ausrc.Play();
				}
			}
			else if (!flag10)
			{
				num = 0f;
			}
		}
		else if (logic == 5)
		{
			bool flag11 = animPool[au.objId].state != 0;
			bool flag12 = flag && flag11;
			ausrc.loop = true;
			ausrc.clip = AudioData.audioClipById[au.clip0];
			flag12 &= ausrc.clip != null;
			if (flag12)
			{
				audioCounts[au.clip0]++;
			}
			if (flag12 && !ausrc.isPlaying)
			{
				if (audioCounts[au.clip0] <= 3)
				{
					ausrc.time = rand * ausrc.clip.length;
					ausrc.volume = 0f;
					ausrc.Play();
				}
			}
			else if (!flag12)
			{
				num = 0f;
			}
		}
		else if (logic == 6)
		{
			bool flag13 = animPool[au.objId].power > 0.1f && animPool[au.objId].state != 0;
			bool flag14 = flag && flag13;
			PlanetFactory factory2 = nearAudioLogic.planet.factory;
			int num4 = 0;
			if (au.objId > 0)
			{
				// Logic 6 uses clip1 while the entity's lab has a tech id set.
				int labId = factory2.entityPool[au.objId].labId;
				if (labId > 0 && factory2.factorySystem.labPool[labId].techId > 0)
				{
					num4 = 1;
				}
			}
			ausrc.loop = true;
			ausrc.clip = AudioData.audioClipById[(num4 == 0) ? au.clip0 : au.clip1];
			flag14 &= ausrc.clip != null;
			if (flag14)
			{
				audioCounts[au.clip0]++;
			}
			if (flag14 && !ausrc.isPlaying)
			{
				if (audioCounts[au.clip0] <= 3)
				{
					ausrc.time = rand * ausrc.clip.length;
					ausrc.volume = 0f;
					ausrc.Play();
				}
			}
			else if (!flag14)
			{
				num = 0f;
			}
		}
		else if (logic == 7)
		{
			PlanetFactory factory3 = nearAudioLogic.planet.factory;
			// For logic 7 the target is 0 unless a matching speaker component computes one; a
			// speakerId of 0 leaves only the fade applied.
			int speakerId = factory3.entityPool[au.objId].speakerId;
			if (speakerId != 0)
			{
				num = 0f;
				SpeakerComponent speakerComponent = factory3.digitalSystem.speakerPool[speakerId];
				// The pool slot is used only if its id matches, which rules out a slot that no
				// longer holds this speaker.
				if (speakerComponent.id == speakerId)
				{
					MIDIProto byMIDIId = LDB.MIDIs.Select(speakerComponent.MIDIId);
					if (byMIDIId != null)
					{
						// The speaker's pitch selects a key index into the MIDI entry's clip
						// group, and that clip is what the source plays.
						byMIDIId.GetKeyIndex(speakerComponent.pitch, out var _id);
						AudioProto audioProto = LDB.audios[byMIDIId.Name];
						AudioClip audioClip = audioProto.audioClipGroup[_id];
						// The source loops only when the audio proto loops, the speaker repeats
						// and the speaker's length equals the clip length within 0.0167.
						bool flag15 = audioProto.Loop && speakerComponent.repeat && Mathf.Abs(audioClip.length - speakerComponent.length) < 0.0167f;
						float magnitude = VFListener.listenerTransform.position.magnitude;
						// Listener distance from the planet centre fades speaker sound: full below
						// half the ion height plus 0.2 above the surface, silent above the ion
						// height plus 10.2, with GetHeightVolumeFactor in between.
						float num5 = planet.ionHeight * 0.5f + planet.realRadius + 0.2f;
						float num6 = planet.ionHeight + 10f + planet.realRadius + 0.2f;
						float heightVolumeFactor = GetHeightVolumeFactor(magnitude, num5, num6, au.falloff);
						pitch = speakerComponent.speed;
						// Speaker volume is a percentage, hence * 0.01; the power ratio and volume
						// fade reduce it further.
						num = au.GetVolume(dist) * systemVolume * speakerComponent.volumeFade * (float)speakerComponent.volume * 0.01f * speakerComponent.powerRatio * heightVolumeFactor;
						// A new one-shot id is recorded into speakerId1 first, so the one-shot
						// fires once per change. It plays through a separate VFAudio at the
						// entry's position, keyed by the one-shot id in the high 32 bits plus the
						// entity id.
						if (speakerComponent.oneShotAudioId != au.speakerId1)
						{
							ChangeAudioSpeakerInfo(nearAudioLogic.FindAudioId(ausrc), au.speakerId0, speakerComponent.oneShotAudioId, au.speakerRepeatTimes);
							VFAudio vFAudio = VFAudio.Create(byMIDIId.Name, AudioPool.instance.transform, au.pos, play: false, 0, _id, ((long)speakerComponent.oneShotAudioId << 32) + speakerComponent.entityId);
							vFAudio.pitchOverride = speakerComponent.speed;
							vFAudio.volumeMultiplier = speakerComponent.volume * 0.01f * speakerComponent.powerRatio;
							vFAudio.fadeInDuration = speakerComponent.fadeInDuration;
							vFAudio.fadeOutDuration = speakerComponent.fadeOutDuration;
							// Shortens the one-shot by the fade-out so the fade ends with the
							// clip; a fade longer than the clip gives 0.
							vFAudio.lengthOverride = ((audioClip.length - speakerComponent.fadeOutDuration < 0f) ? 0f : (audioClip.length - speakerComponent.fadeOutDuration));
							vFAudio.Play();
						}
						if (speakerComponent.playing)
						{
							// A changed audio id restarts the clip from 0. If the old clip is
							// still playing, its source goes to a fade-out timer and a fresh
							// pooled source replaces it in the audio object, so old and new
							// overlap briefly.
							if (speakerComponent.audioId != au.speakerId0)
							{
								ChangeAudioSpeakerInfo(nearAudioLogic.FindAudioId(ausrc), speakerComponent.audioId, au.speakerId1, speakerComponent.repeatTimes);
								if (ausrc.isPlaying)
								{
									AudioObject audioObject4 = nearAudioLogic.FindAudioObject(ausrc);
									AudioDestoryTimer.Create(audioObject4.ausrc, speakerComponent.fadeOutDuration);
									audioObject4.ausrc = AudioPool.TakeAudio(au);
									ausrc = audioObject4.ausrc;
								}
								ausrc.clip = audioClip;
								ausrc.loop = flag15;
								ausrc.time = 0f;
								ausrc.volume = num;
								ausrc.pitch = speakerComponent.speed;
								ausrc.Play();
							}
							else if (speakerComponent.repeatTimes != au.speakerRepeatTimes && Mathf.Abs(audioClip.length - speakerComponent.length) >= 0.0167f)
							{
								ChangeAudioSpeakerInfo(nearAudioLogic.FindAudioId(ausrc), speakerComponent.audioId, au.speakerId1, speakerComponent.repeatTimes);
								if (ausrc.isPlaying)
								{
									AudioObject audioObject5 = nearAudioLogic.FindAudioObject(ausrc);
									AudioDestoryTimer.Create(audioObject5.ausrc, speakerComponent.fadeOutDuration);
									audioObject5.ausrc = AudioPool.TakeAudio(au);
									ausrc = audioObject5.ausrc;
								}
								ausrc.clip = audioClip;
								ausrc.loop = flag15;
								ausrc.time = 0f;
								ausrc.volume = num;
								ausrc.pitch = speakerComponent.speed;
								ausrc.Play();
							}
							else if (!ausrc.isPlaying && flag15)
							{
								ausrc.clip = audioClip;
								ausrc.loop = flag15;
								ausrc.time = 0f;
								ausrc.volume = num;
								ausrc.pitch = speakerComponent.speed;
								ausrc.Play();
							}
						}
						else if (ausrc.isPlaying)
						{
							AudioObject audioObject6 = nearAudioLogic.FindAudioObject(ausrc);
							AudioDestoryTimer.Create(audioObject6.ausrc, speakerComponent.fadeOutDuration);
							audioObject6.ausrc = AudioPool.TakeAudio(au);
						}
					}
				}
			}
		}
		else if (logic == 8)
		{
			// For logic 8, animation state 3 and above marks the turret as active.
			bool flag16 = animPool[au.objId].state >= 3;
			bool flag17 = flag16 && flag;
			flag2 = flag16;
			if (flag17)
			{
				PlanetFactory factory4 = nearAudioLogic.planet.factory;
				int num7 = 0;
				float num8 = 0f;
				bool flag18 = false;
				if (au.objId > 0)
				{
					int turretId = factory4.entityPool[au.objId].turretId;
					// The id check rejects a turret slot that no longer holds this turret.
					if (turretId > 0 && factory4.defenseSystem.turrets.buffer[turretId].id == turretId)
					{
						PrefabDesc prefabDesc = PlanetFactory.PrefabDescByModelIndex[factory4.entityPool[au.objId].modelIndex];
						if (animPool[au.objId].time < 10f)
						{
							// Below animation time 10 the offset advances from 2.6 by time/10 of
							// roundInterval / ROF / 60; after that it stays at 3. With interval
							// 60, ROF 1 and time 5 the period is 1 and the offset 3.1.
							float num9 = (float)prefabDesc.turretRoundInterval / (float)prefabDesc.turretROF / 60f;
							num8 = 2.6f + animPool[au.objId].time / 10f * num9;
							num7 = 1;
						}
						else
						{
							num8 = 3f;
							num7 = 1;
						}
						// During the first unit of animation time a playing source is snapped back
						// to the offset if it has drifted more than 0.8.
						if (animPool[au.objId].time < 1f)
						{
							flag18 = true;
						}
					}
				}
				if (num7 == 1)
				{
					ausrc.clip = AudioData.audioClipById[au.clip1];
					ausrc.loop = true;
					// This clip admits up to four counted sources starting per frame instead of
					// three.
					audioCounts[au.clip1]++;
					if (!ausrc.isPlaying)
					{
						if (audioCounts[au.clip1] <= 4)
						{
							ausrc.time = num8;
							ausrc.volume = 0f;
							ausrc.Play();
						}
					}
					else if (flag18 && Mathf.Abs(ausrc.time - num8) > 0.8f)
					{
						ausrc.time = num8;
					}
				}
				else
				{
					num = 0f;
				}
			}
			else
			{
				num = 0f;
			}
		}
		else if (logic == 11)
		{
			bool flag19 = animPool[au.objId].power > 0.1f && animPool[au.objId].state != 0;
			bool flag20 = flag && flag19;
			ausrc.loop = true;
			ausrc.clip = AudioData.audioClipById[au.clip0];
			flag20 &= ausrc.clip != null;
			if (flag20)
			{
				audioCounts[au.clip0]++;
			}
			if (flag20 && !ausrc.isPlaying)
			{
				if (audioCounts[au.clip0] <= 3)
				{
					ausrc.time = (float)Maths.Repeat(GlobalObject.timeSinceStart, ausrc.clip.length);
					ausrc.volume = 0f;
					ausrc.Play();
				}
			}
			else if (!flag20)
			{
				num = 0f;
			}
		}
		else if (logic == 12)
		{
			bool flag21 = animPool[au.objId].power > 0.001f;
			bool flag22 = flag && flag21;
			ausrc.loop = true;
			ausrc.clip = AudioData.audioClipById[au.clip0];
			flag22 &= ausrc.clip != null;
			if (flag22)
			{
				audioCounts[au.clip0]++;
			}
			if (flag22 && !ausrc.isPlaying)
			{
				if (audioCounts[au.clip0] <= 3)
				{
					ausrc.time = (float)Maths.Repeat(GlobalObject.timeSinceStart, ausrc.clip.length);
					ausrc.volume = 0f;
					ausrc.pitch = 1.2f;
					ausrc.Play();
				}
			}
			else if (!flag22)
			{
				num = 0f;
			}
		}
		if (logic == 7)
		{
			// Speakers ease at rate 30 and other entities at rate 20; turrets use the envelope
			// below.
			ausrc.volume = Lerp.Tween(ausrc.volume, num, 30f);
		}
		else if (logic == 8)
		{
			// Volume rises toward twice the target at 4 × step and falls at 1 × step, with step =
			// dt × (0.95 × combatVolume + 0.05); at dt 0.02 and full combat volume it rises 0.08
			// per frame. Pitch is tracked as a fraction of 1.2, rising 6 × dt and falling 0.6 × dt
			// only once the turret is inactive, both clamped to [0, 1].
			float num10 = Time.unscaledDeltaTime * (combatVolume * 0.95f + 0.05f);
			float num11 = Time.unscaledDeltaTime;
			float num12 = num * 2f;
			float num13 = ausrc.volume;
			float num14 = ausrc.pitch / 1.2f;
			if (num13 < num12)
			{
				num13 += num10 * 4f;
				if (num13 > num12)
				{
					num13 = num12;
				}
				num14 += num11 * 6f;
				if (num13 > 1f)
				{
					num13 = 1f;
				}
				if (num14 > 1f)
				{
					num14 = 1f;
				}
			}
			else if (num13 > num12)
			{
				num13 -= num10;
				if (num13 < num12)
				{
					num13 = num12;
				}
				if (!flag2)
				{
					num14 -= num11 * 0.6f;
				}
				if (num13 < 0f)
				{
					num13 = 0f;
				}
				if (num14 < 0f)
				{
					num14 = 0f;
				}
			}
			ausrc.volume = num13;
			pitch = num14 * 1.2f;
		}
		else
		{
			ausrc.volume = Lerp.Tween(ausrc.volume, num, 20f);
		}
		// Near-silent sources are stopped, except speakers, whose playback is managed above.
		if (ausrc.volume < 0.001f)
		{
			if (ausrc.isPlaying && logic != 7)
			{
				ausrc.Stop();
			}
			if (logic == 8)
			{
				ausrc.pitch = 1f;
			}
		}
		ausrc.pitch = (float)pitch;
	}

	private void SetCraftAudioRuntimeParams(AudioSource ausrc, AudioData au, float dist, float rand, AnimData[] animPool)
	{
	}

	private void SetEnemyAudioRuntimeParams(AudioSource ausrc, AudioData au, float dist, float rand, AnimData[] animPool)
	{
	}

	/// <summary>
	/// Maps height linearly from 1 at startHeight to 0 at endHeight, clamps it, then raises it to
	/// falloff: start 100, end 110 and height 105 give 0.5, and falloff 2 makes that 0.25.
	/// </summary>
	public float GetHeightVolumeFactor(float height, float startHeight, float endHeight, float falloff)
	{
		float num = (endHeight - height) / (endHeight - startHeight);
		if (num > 1f)
		{
			return 1f;
		}
		if (num < 0f)
		{
			return 0f;
		}
		return Mathf.Pow(num, falloff);
	}
}
