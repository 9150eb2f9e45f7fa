using System;
using UnityEngine;

/// <summary>
/// Stack of inactive AudioSources for space objects. audioCursor is the count of stored sources,
/// and TakeAudio pops the most recently returned one.
/// </summary>
public class AudioPoolLF : MonoBehaviour
{
	private AudioSource audioPrefab;

	private AudioSource[] audioPool;

	private int audioCapacity;

	private int audioCursor;

	public static AudioPoolLF instance { get; private set; }

	/// <summary>
	/// Awake, run inside AddComponent, assigns instance. A second Create only logs a warning.
	/// </summary>
	public static void Create()
	{
		if (instance != null)
		{
			Debug.LogWarning("Space audio pool already exist!");
			return;
		}
		GameObject obj = new GameObject("Space Audio Pool");
		obj.AddComponent<AudioPoolLF>();
	}

	/// <summary>
	/// Unity destroys the object at the end of the frame. OnDestroy then clears instance.
	/// </summary>
	public static void Destroy()
	{
		if (instance != null)
		{
			UnityEngine.Object.Destroy(instance.gameObject);
		}
	}

	private void Awake()
	{
		instance = this;
		SetAudioCapacity(128);
		audioPrefab = Configs.builtin.spaceAudioSourcePrefab;
	}

	private void OnDestroy()
	{
		instance = null;
		audioPool = null;
	}

	private void SetAudioCapacity(int newCapacity)
	{
		AudioSource[] array = audioPool;
		audioPool = new AudioSource[newCapacity];
		if (array != null)
		{
			Array.Copy(array, audioPool, (newCapacity > audioCapacity) ? audioCapacity : newCapacity);
		}
		audioCapacity = newCapacity;
	}

	/// <summary>
	/// Returns null when no pool exists, so callers must check the result.
	/// </summary>
	public static AudioSource TakeAudio(AudioDataLF au)
	{
		if (instance == null)
		{
			return null;
		}
		AudioSource audioSource = null;
		if (instance.audioCursor > 0)
		{
			AudioSource[] array = instance.audioPool;
			AudioPoolLF audioPoolLF = instance;
			int num = audioPoolLF.audioCursor - 1;
			audioPoolLF.audioCursor = num;
			audioSource = array[num];
		}
		else
		{
			audioSource = UnityEngine.Object.Instantiate(instance.audioPrefab, instance.transform);
		}
		// A reused source may keep its last clip, so it is cleared and muted before use.
		audioSource.clip = null;
		audioSource.volume = 0f;
		// Pitch and doppler are stored as integers scaled by 10000. For example, 5000 gives 0.5.
		audioSource.pitch = (float)au.pitch * 0.0001f;
		audioSource.dopplerLevel = (float)au.doppler * 0.0001f;
		audioSource.gameObject.layer = 27;
		// The double-precision position is narrowed to float, relative to the pool's transform.
		audioSource.transform.localPosition = (Vector3)au.pos;
		audioSource.gameObject.SetActive(true);
		return audioSource;
	}

	public static void PutAudio(AudioSource c)
	{
		if (!(instance == null))
		{
			c.gameObject.SetActive(false);
			c.volume = 0f;
			c.clip = null;
			c.loop = false;
			c.bypassEffects = false;
			c.bypassListenerEffects = false;
			c.bypassReverbZones = false;
			// Doubling on full keeps a free slot for the next push. No source is ever destroyed
			// here.
			instance.audioPool[instance.audioCursor++] = c;
			if (instance.audioCursor == instance.audioCapacity)
			{
				instance.SetAudioCapacity(instance.audioCapacity * 2);
			}
		}
	}
}
