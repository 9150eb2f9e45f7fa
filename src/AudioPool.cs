using System;
using UnityEngine;

/// <summary>
/// Stack of inactive AudioSources for planet objects. audioCursor counts the stored sources, and
/// the top one sits at audioCursor-1.
/// </summary>
public class AudioPool : MonoBehaviour
{
	private AudioSource audioPrefab;

	private AudioSource[] audioPool;

	private int audioCapacity;

	private int audioCursor;

	public static AudioPool instance { get; private set; }

	/// <summary>
	/// AddComponent runs Awake at once, and Awake sets instance.
	/// </summary>
	public static void Create()
	{
		if (instance != null)
		{
			Debug.LogWarning("Audio pool already exist!");
			return;
		}
		GameObject obj = new GameObject("Planet Audio Pool");
		obj.AddComponent<AudioPool>();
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
		audioPrefab = Configs.builtin.generalAudioSourcePrefab;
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
			// Copies only as many entries as both arrays can hold.
			Array.Copy(array, audioPool, (newCapacity > audioCapacity) ? audioCapacity : newCapacity);
		}
		audioCapacity = newCapacity;
	}

	public static AudioSource TakeAudio(AudioData au)
	{
		if (instance == null)
		{
			return null;
		}
		AudioSource audioSource = null;
		if (instance.audioCursor > 0)
		{
			AudioSource[] array = instance.audioPool;
			AudioPool audioPool = instance;
			int num = audioPool.audioCursor - 1;
			audioPool.audioCursor = num;
			audioSource = array[num];
		}
		else
		{
			// The stack is empty, so a new source is made under the pool object.
			audioSource = UnityEngine.Object.Instantiate(instance.audioPrefab, instance.transform);
		}
		// A source starts silent with no clip until the caller sets them.
		audioSource.clip = null;
		audioSource.volume = 0f;
		// Pitch and doppler are stored scaled by 10000. For example, 10000 gives 1.0.
		audioSource.pitch = (float)au.pitch * 0.0001f;
		audioSource.dopplerLevel = (float)au.doppler * 0.0001f;
		audioSource.gameObject.layer = 27;
		audioSource.transform.localPosition = au.pos;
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
			// Grow as soon as the stack is full, so the next PutAudio always has a slot.
			instance.audioPool[instance.audioCursor++] = c;
			if (instance.audioCursor == instance.audioCapacity)
			{
				instance.SetAudioCapacity(instance.audioCapacity * 2);
			}
		}
	}
}
