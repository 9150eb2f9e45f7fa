/*
 * Wraps an AudioSource on a pooled GameObject and plays AudioProto entries through it. One static
 * pool serves all callers: Create and CreateSkill reuse an inactive, unoccupied entry of the
 * matching kind, and otherwise instantiate a prefab under GameAudio.audioBox. Play sets volume,
 * pitch, blend, loop and clip from the proto and its overrides. Update follows an attached
 * transform, runs fades, recomputes volume each frame and stops the object when the clip ends.
 * coldTimes gives per-proto cooldowns in game ticks.
 */
using System.Collections.Generic;
using UnityEngine;

public class VFAudio : MonoBehaviour
{
	/// <summary>
	/// Entries are only deactivated and reused; this class never removes one.
	/// </summary>
	private static List<VFAudio> pool;

	/// <summary>
	/// Master volume; each final*Volume property multiplies it by one channel's volume.
	/// </summary>
	public static float audioVolume;

	public static float soundVolume;

	public static float combatVolume;

	public static float ambientVolume;

	public static float musicVolume;

	public static float dfAttackAlertVolume;

	public static float mechaAlertVolume;

	public AudioSource audioSource;

	private AudioProto proto;

	private Transform trans;

	private Vector3 pos;

	public bool isPlaying;

	/// <summary>
	/// While set, Create and CreateSkill skip this object even when inactive, and Stop does not
	/// reset it.
	/// </summary>
	public bool occupied;

	/// <summary>
	/// 2 marks skill objects used by CreateSkill and the combat channel; 0 and 1 are reused by
	/// Create.
	/// </summary>
	public int prefabId;

	/// <summary>
	/// Per proto ID, the last game tick of its cooldown.
	/// </summary>
	private static long[] coldTimes;

	public int playClipId = -1;

	public long playCustomId = -1L;

	public float pitchOverride;

	public float lengthOverride = -1f;

	public float volumeMultiplier = 1f;

	public float spatialBlendOverride = -1f;

	public int loopOverride = -1;

	public float fadeInDuration;

	public float fadeOutDuration;

	/// <summary>
	/// 3 is above volumeFade's cap of 1, so Update never fades out until Stop sets this to 0.
	/// </summary>
	private float fadeTarget = 3f;

	private float volumeFade;

	/// <summary>
	/// When false, Update places the object at trans.TransformPoint(pos), so pos is a local offset.
	/// </summary>
	private bool isTransNull = true;

	public static float finalSoundVolume => audioVolume * soundVolume;

	public static float finalCombatVolume => audioVolume * combatVolume;

	public static float finalAmbientVolume => audioVolume * ambientVolume;

	public static float finalMusicVolume => audioVolume * musicVolume;

	public static float finalDFAttackAlertVolume => audioVolume * dfAttackAlertVolume;

	public static float finalMechaAlertVolume => audioVolume * mechaAlertVolume;

	/// <summary>
	/// Linear search by playCustomId; null when the pool is missing or nothing matches.
	/// </summary>
	public static VFAudio GetVFAudio(long customId)
	{
		if (pool == null)
		{
			return null;
		}
		for (int i = 0; i < pool.Count; i++)
		{
			if (pool[i] != null && pool[i].playCustomId == customId)
			{
				return pool[i];
			}
		}
		return null;
	}

	public static VFAudio Create(string _name, Transform _transform = null, Vector3 _position = default(Vector3), bool play = false, int cdTime = 0, int clipId = -1, long customId = -1L)
	{
		// Sized by the ID of the last entry in dataArray, plus one.
		if (coldTimes == null)
		{
			coldTimes = new long[LDB.audios.dataArray[LDB.audios.dataArray.Length - 1].ID + 1];
		}
		AudioProto audioProto = LDB.audios[_name];
		if (audioProto == null)
		{
			return null;
		}
		// A positive cdTime makes creation fail with null while that proto is cooling down.
		if (cdTime > 0 && !QueryColdAndPut(audioProto.ID, cdTime))
		{
			return null;
		}
		if (pool == null)
		{
			pool = new List<VFAudio>(20);
		}
		int count = pool.Count;
		for (int i = 0; i < count; i++)
		{
			// ResetAudio clears overrides left from the object's last use.
			if (pool[i] != null && !pool[i].gameObject.activeSelf && !pool[i].occupied && (pool[i].prefabId == 1 || pool[i].prefabId == 0))
			{
				pool[i].ResetAudio();
				pool[i].audioSource.bypassEffects = audioProto.BypassEffect;
				pool[i].audioSource.bypassListenerEffects = audioProto.BypassEffect;
				pool[i].audioSource.bypassReverbZones = audioProto.BypassEffect;
				pool[i].trans = _transform;
				pool[i].playClipId = clipId;
				pool[i].playCustomId = customId;
				// With a transform, _position is applied in Update; without one it is the world
				// position set now.
				if (_transform != null)
				{
					pool[i].isTransNull = false;
					pool[i].pos = _position;
				}
				else
				{
					pool[i].isTransNull = true;
					pool[i].pos = _position;
					pool[i].transform.position = _position;
				}
				pool[i].proto = LDB.audios[_name];
				if (play)
				{
					pool[i].Play();
				}
				return pool[i];
			}
		}
		VFAudio newAudio = Object.Instantiate(Configs.builtin.vfAudioPrefab, GameAudio.audioBox);
		newAudio.ResetAudio();
		newAudio.audioSource.bypassEffects = audioProto.BypassEffect;
		newAudio.audioSource.bypassListenerEffects = audioProto.BypassEffect;
		newAudio.audioSource.bypassReverbZones = audioProto.BypassEffect;
		newAudio.trans = _transform;
		newAudio.playClipId = clipId;
		newAudio.playCustomId = customId;
		if (_transform != null)
		{
			newAudio.isTransNull = false;
			newAudio.pos = _position;
		}
		else
		{
			newAudio.isTransNull = true;
			newAudio.pos = _position;
			newAudio.transform.position = _position;
		}
		newAudio.proto = audioProto;
		// A null slot, which includes a destroyed Unity object, is filled before the list grows.
		for (int j = 0; j < pool.Count; j++)
		{
			if (pool[j] == null)
			{
				pool[j] = newAudio;
				if (play)
				{
					pool[j].Play();
				}
				return newAudio;
			}
		}
		pool.Add(newAudio);
		if (play)
		{
			newAudio.Play();
		}
		return newAudio;
	}

	/// <summary>
	/// Same as the name overload, but looks the proto up by ID.
	/// </summary>
	public static VFAudio Create(int _id, Transform _transform, Vector3 _position, bool play = false, int cdTime = 0, int clipId = -1, long customId = -1L)
	{
		if (coldTimes == null)
		{
			coldTimes = new long[LDB.audios.dataArray[LDB.audios.dataArray.Length - 1].ID + 1];
		}
		AudioProto audioProto = LDB.audios.Select(_id);
		if (audioProto == null)
		{
			return null;
		}
		if (cdTime > 0 && !QueryColdAndPut(_id, cdTime))
		{
			return null;
		}
		if (pool == null)
		{
			pool = new List<VFAudio>(20);
		}
		int count = pool.Count;
		for (int i = 0; i < count; i++)
		{
			if (pool[i] != null && !pool[i].gameObject.activeSelf && !pool[i].occupied && (pool[i].prefabId == 1 || pool[i].prefabId == 0))
			{
				pool[i].ResetAudio();
				pool[i].audioSource.bypassEffects = audioProto.BypassEffect;
				pool[i].audioSource.bypassListenerEffects = audioProto.BypassEffect;
				pool[i].audioSource.bypassReverbZones = audioProto.BypassEffect;
				pool[i].trans = _transform;
				pool[i].playClipId = clipId;
				pool[i].playCustomId = customId;
				if (_transform != null)
				{
					pool[i].isTransNull = false;
					pool[i].pos = _position;
				}
				else
				{
					pool[i].isTransNull = true;
					pool[i].pos = _position;
					pool[i].transform.position = _position;
				}
				pool[i].proto = LDB.audios.Select(_id);
				if (play)
				{
					pool[i].Play();
				}
				return pool[i];
			}
		}
		VFAudio newAudio = Object.Instantiate(Configs.builtin.vfAudioPrefab, GameAudio.audioBox);
		newAudio.ResetAudio();
		newAudio.audioSource.bypassEffects = audioProto.BypassEffect;
		newAudio.audioSource.bypassListenerEffects = audioProto.BypassEffect;
		newAudio.audioSource.bypassReverbZones = audioProto.BypassEffect;
		newAudio.trans = _transform;
		newAudio.playClipId = clipId;
		newAudio.playCustomId = customId;
		if (_transform != null)
		{
			newAudio.isTransNull = false;
			newAudio.pos = _position;
		}
		else
		{
			newAudio.isTransNull = true;
			newAudio.pos = _position;
			newAudio.transform.position = _position;
		}
		newAudio.proto = audioProto;
		for (int j = 0; j < pool.Count; j++)
		{
			if (pool[j] == null)
			{
				pool[j] = newAudio;
				if (play)
				{
					newAudio.Play();
				}
				return newAudio;
			}
		}
		pool.Add(newAudio);
		if (play)
		{
			newAudio.Play();
		}
		return newAudio;
	}

	/// <summary>
	/// Reuses only prefabId 2 objects, ignores cooldowns, places in world space and never plays;
	/// the caller must call Play.
	/// </summary>
	public static VFAudio CreateSkill(int _id, Vector3 _position)
	{
		if (coldTimes == null)
		{
			coldTimes = new long[LDB.audios.dataArray[LDB.audios.dataArray.Length - 1].ID + 1];
		}
		AudioProto audioProto = LDB.audios.Select(_id);
		if (audioProto == null)
		{
			return null;
		}
		if (pool == null)
		{
			pool = new List<VFAudio>(20);
		}
		int count = pool.Count;
		for (int i = 0; i < count; i++)
		{
			if (pool[i] != null && !pool[i].gameObject.activeSelf && !pool[i].occupied && pool[i].prefabId == 2)
			{
				pool[i].ResetAudio();
				pool[i].audioSource.bypassEffects = audioProto.BypassEffect;
				pool[i].audioSource.bypassListenerEffects = audioProto.BypassEffect;
				pool[i].audioSource.bypassReverbZones = audioProto.BypassEffect;
				pool[i].trans = null;
				pool[i].playClipId = -1;
				pool[i].playCustomId = -1L;
				pool[i].isTransNull = true;
				pool[i].pos = _position;
				pool[i].transform.position = _position;
				pool[i].proto = LDB.audios.Select(_id);
				return pool[i];
			}
		}
		VFAudio newAudio = Object.Instantiate(Configs.builtin.vfAudioPrefabSkill, GameAudio.audioBox);
		newAudio.ResetAudio();
		newAudio.audioSource.bypassEffects = audioProto.BypassEffect;
		newAudio.audioSource.bypassListenerEffects = audioProto.BypassEffect;
		newAudio.audioSource.bypassReverbZones = audioProto.BypassEffect;
		newAudio.trans = null;
		newAudio.playClipId = -1;
		newAudio.playCustomId = -1L;
		newAudio.isTransNull = true;
		newAudio.pos = _position;
		newAudio.transform.position = _position;
		newAudio.proto = audioProto;
		for (int j = 0; j < pool.Count; j++)
		{
			if (pool[j] == null)
			{
				pool[j] = newAudio;
				return newAudio;
			}
		}
		pool.Add(newAudio);
		return newAudio;
	}

	public void Play()
	{
		if (proto == null)
		{
			return;
		}
		// A proto with no clips deactivates the object and reports not playing.
		if (proto.ClipCount == 0)
		{
			if (base.gameObject.activeSelf)
			{
				base.gameObject.SetActive(value: false);
			}
			isPlaying = false;
			return;
		}
		if (!base.gameObject.activeSelf)
		{
			base.gameObject.SetActive(value: true);
		}
		// With a fade-in, volumeFade rises from its current value (0 after ResetAudio) at
		// 1/fadeInDuration per second in Update; otherwise it jumps to 1.
		if (fadeInDuration > 0f)
		{
			fadeTarget = 1f;
		}
		else
		{
			volumeFade = 1f;
		}
		isPlaying = true;
		if (prefabId == 2)
		{
			// Volume is proto volume × volumeMultiplier × volumeFade × a channel volume; protos
			// 161 and 167 use the attack-alert and mecha-alert channels instead of sound.
			audioSource.volume = proto.Volume * volumeMultiplier * volumeFade * finalCombatVolume;
		}
		else
		{
			audioSource.volume = proto.Volume * volumeMultiplier * volumeFade * finalSoundVolume;
			if (proto.ID == 161)
			{
				audioSource.volume = proto.Volume * volumeMultiplier * volumeFade * finalDFAttackAlertVolume;
			}
			else if (proto.ID == 167)
			{
				audioSource.volume = proto.Volume * volumeMultiplier * volumeFade * finalMechaAlertVolume;
			}
		}
		// Override 0 means the proto's pitch; PitchRandomness adds a uniform offset, so pitch 1
		// with randomness 0.1 gives 0.9 to 1.1.
		audioSource.pitch = ((proto.PitchRandomness == 0f) ? ((pitchOverride == 0f) ? proto.Pitch : pitchOverride) : ((pitchOverride == 0f) ? (proto.Pitch + proto.PitchRandomness * Random.Range(-1f, 1f)) : (pitchOverride + proto.PitchRandomness * Random.Range(-1f, 1f))));
		// The default override of -1 selects the proto's blend.
		audioSource.spatialBlend = ((spatialBlendOverride < -0.5f) ? proto.SpatialBlend : spatialBlendOverride);
		// 1 forces looping; any value other than -1 or 1 turns it off.
		if (loopOverride == -1)
		{
			audioSource.loop = proto.Loop;
		}
		else
		{
			audioSource.loop = loopOverride == 1;
		}
		// A playing source keeps its clip and position; only the settings above change.
		if (audioSource.isPlaying)
		{
			return;
		}
		// Multi-clip protos use playClipId when set, else a random clip.
		if (proto.ClipCount == 1)
		{
			audioSource.clip = proto.audioClip;
		}
		else if (playClipId >= 0)
		{
			audioSource.clip = proto.audioClipGroup[playClipId];
		}
		else
		{
			RandomClip();
		}
		audioSource.time = 0f;
		if (audioSource.clip != null)
		{
			audioSource.Play();
			return;
		}
		// No clip to play, so the object is deactivated for reuse.
		base.gameObject.SetActive(value: false);
		isPlaying = false;
	}

	/// <summary>
	/// Like Play, but starts at _time seconds into the clip.
	/// </summary>
	public void Play(float _time)
	{
		if (proto == null)
		{
			return;
		}
		if (proto.ClipCount == 0)
		{
			if (base.gameObject.activeSelf)
			{
				base.gameObject.SetActive(value: false);
			}
			isPlaying = false;
			return;
		}
		if (!base.gameObject.activeSelf)
		{
			base.gameObject.SetActive(value: true);
		}
		if (fadeInDuration > 0f)
		{
			fadeTarget = 1f;
		}
		else
		{
			volumeFade = 1f;
		}
		isPlaying = true;
		if (prefabId == 2)
		{
			audioSource.volume = proto.Volume * volumeMultiplier * volumeFade * finalCombatVolume;
		}
		else
		{
			audioSource.volume = proto.Volume * volumeMultiplier * volumeFade * finalSoundVolume;
			if (proto.ID == 161)
			{
				audioSource.volume = proto.Volume * volumeMultiplier * volumeFade * finalDFAttackAlertVolume;
			}
			else if (proto.ID == 167)
			{
				audioSource.volume = proto.Volume * volumeMultiplier * volumeFade * finalMechaAlertVolume;
			}
		}
		audioSource.pitch = ((proto.PitchRandomness == 0f) ? ((pitchOverride == 0f) ? proto.Pitch : pitchOverride) : ((pitchOverride == 0f) ? (proto.Pitch + proto.PitchRandomness * Random.Range(-1f, 1f)) : (pitchOverride + proto.PitchRandomness * Random.Range(-1f, 1f))));
		audioSource.spatialBlend = ((spatialBlendOverride < -0.5f) ? proto.SpatialBlend : spatialBlendOverride);
		if (loopOverride == -1)
		{
			audioSource.loop = proto.Loop;
		}
		else
		{
			audioSource.loop = loopOverride == 1;
		}
		if (audioSource.isPlaying)
		{
			return;
		}
		if (proto.ClipCount == 1)
		{
			audioSource.clip = proto.audioClip;
		}
		else if (playClipId >= 0)
		{
			audioSource.clip = proto.audioClipGroup[playClipId];
		}
		else
		{
			RandomClip();
		}
		audioSource.time = _time;
		// A start time at or past the clip's end deactivates the object and leaves isPlaying false
		// for the caller to check.
		if (audioSource.clip != null && _time < audioSource.clip.length)
		{
			audioSource.Play();
			return;
		}
		base.gameObject.SetActive(value: false);
		isPlaying = false;
	}

	public void Stop()
	{
		if (isPlaying)
		{
			isPlaying = false;
			// The object stays active; Update stops, deactivates and resets it once volumeFade
			// reaches 0.
			if (fadeOutDuration > 0f)
			{
				fadeTarget = 0f;
				if (prefabId == 2)
				{
					audioSource.volume = proto.Volume * volumeMultiplier * volumeFade * finalCombatVolume;
				}
				else
				{
					audioSource.volume = proto.Volume * volumeMultiplier * volumeFade * finalSoundVolume;
					if (proto.ID == 161)
					{
						audioSource.volume = proto.Volume * volumeMultiplier * volumeFade * finalDFAttackAlertVolume;
					}
					else if (proto.ID == 167)
					{
						audioSource.volume = proto.Volume * volumeMultiplier * volumeFade * finalMechaAlertVolume;
					}
				}
				return;
			}
			else
			{
				if (audioSource.isPlaying)
				{
					audioSource.Stop();
				}
				// SkillAudioLogic clears occupied before calling Stop, so its objects are reset
				// here.
				if (!occupied)
				{
					ResetAudio();
				}
			}
		}
		// Stop on an object that is not playing only deactivates it.
		base.gameObject.SetActive(value: false);
	}

	/// <summary>
	/// Restores every override to its use-the-proto default; proto is kept.
	/// </summary>
	public void ResetAudio()
	{
		lengthOverride = -1f;
		volumeMultiplier = 1f;
		pitchOverride = 0f;
		spatialBlendOverride = -1f;
		loopOverride = -1;
		fadeInDuration = 0f;
		fadeOutDuration = 0f;
		volumeFade = 0f;
		fadeTarget = 3f;
		if (audioSource != null)
		{
			audioSource.clip = null;
		}
		isTransNull = true;
		isPlaying = false;
		trans = null;
		pos = Vector3.zero;
		playClipId = -1;
		playCustomId = -1L;
	}

	/// <summary>
	/// Starts a cooldown and returns true when the proto is free. With cdTime 30 at tick 100, calls
	/// fail through tick 130 and succeed at 131. Unknown IDs and a missing table never block.
	/// </summary>
	public static bool QueryColdAndPut(int pid, int cdTime)
	{
		if (coldTimes == null)
		{
			return true;
		}
		if (pid < 0 || pid >= coldTimes.Length)
		{
			return true;
		}
		if (coldTimes[pid] >= GameMain.gameTick)
		{
			return false;
		}
		coldTimes[pid] = GameMain.gameTick + cdTime;
		return true;
	}

	public void Update()
	{
		if (!isTransNull && trans != null)
		{
			audioSource.transform.position = trans.TransformPoint(pos);
			audioSource.transform.rotation = Quaternion.identity;
		}
		// With fadeInDuration 0.5 s, volumeFade goes from 0 to 1 in half a second.
		if (fadeTarget > volumeFade)
		{
			volumeFade += Time.deltaTime / fadeInDuration;
			if (volumeFade > 1f)
			{
				volumeFade = 1f;
			}
		}
		if (fadeTarget < volumeFade)
		{
			volumeFade -= Time.deltaTime / fadeOutDuration;
			if (volumeFade < 0f)
			{
				volumeFade = 0f;
			}
			// The end of a fade-out silences, stops, deactivates and resets the object in one
			// step.
			if (volumeFade == 0f)
			{
				audioSource.volume = 0f;
				audioSource.Stop();
				base.gameObject.SetActive(value: false);
				ResetAudio();
			}
		}
		// Recomputed every frame so changes to volumeMultiplier or global volumes take effect
		// while playing.
		if (proto != null)
		{
			if (prefabId == 2)
			{
				audioSource.volume = proto.Volume * volumeMultiplier * volumeFade * finalCombatVolume;
			}
			else
			{
				audioSource.volume = proto.Volume * volumeMultiplier * volumeFade * finalSoundVolume;
				if (proto.ID == 161)
				{
					audioSource.volume = proto.Volume * volumeMultiplier * volumeFade * finalDFAttackAlertVolume;
				}
				else if (proto.ID == 167)
				{
					audioSource.volume = proto.Volume * volumeMultiplier * volumeFade * finalMechaAlertVolume;
				}
			}
		}
		// A clip that ended on its own goes through Stop so the object is released.
		if (!audioSource.isPlaying)
		{
			Stop();
		}
		// A non-negative lengthOverride cuts playback after that many seconds of the clip.
		if (lengthOverride >= 0f && audioSource.time > lengthOverride)
		{
			Stop();
		}
		// Cooldowns are cleared whenever the game is not running.
		if (!GameMain.isRunning)
		{
			System.Array.Clear(coldTimes, 0, coldTimes.Length);
		}
	}

	public void RandomClip()
	{
		// The int upper bound is exclusive, so index is 0 to ClipCount - 1; 0 means audioClip.
		int clipIndex = Random.Range(0, proto.ClipCount);
		if (clipIndex == 0)
		{
			audioSource.clip = proto.audioClip;
		}
		else
		{
			audioSource.clip = proto.audioClipGroup[clipIndex];
		}
	}
}
