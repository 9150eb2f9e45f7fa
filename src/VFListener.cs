/*
 * Owns one global AudioListener object, with low-pass and high-pass filters attached and both
 * disabled at start. Init must run before SetPassFilter, which uses the filters directly.
 * ListenerUpdate returns early until Init has created the listener. Each update places the
 * listener near the main player and turns it to face the way the main camera faces.
 */
using UnityEngine;

public static class VFListener
{
	public static AudioListener audioListener;

	public static AudioLowPassFilter lowPassFilter;

	public static AudioHighPassFilter highPassFilter;

	public static Transform listenerTransform;

	public static void Init()
	{
		GameObject listenerObject = new GameObject("Audio Listener");
		audioListener = listenerObject.AddComponent<AudioListener>();
		listenerTransform = listenerObject.transform;
		lowPassFilter = audioListener.gameObject.AddComponent<AudioLowPassFilter>();
		lowPassFilter.cutoffFrequency = 900f;
		lowPassFilter.enabled = false;
		highPassFilter = audioListener.gameObject.AddComponent<AudioHighPassFilter>();
		highPassFilter.cutoffFrequency = 0f;
		highPassFilter.highpassResonanceQ = 3f;
		highPassFilter.enabled = false;
		GameObject audiosObject = GameObject.Find("Audios");
		if (audiosObject != null)
		{
			listenerTransform.parent = audiosObject.transform;
		}
		listenerTransform.position = Vector3.zero;
		listenerTransform.rotation = Quaternion.identity;
	}

	/// <summary>
	/// The sign of freq selects the filter. Zero disables both, a positive value sets the high-pass
	/// cutoff, and a negative value sets the low-pass cutoff to its magnitude; for example, -900
	/// gives a 900 Hz low-pass.
	/// </summary>
	public static void SetPassFilter(float freq)
	{
		if (freq == 0f)
		{
			lowPassFilter.enabled = false;
			highPassFilter.enabled = false;
		}
		else if (freq > 0f)
		{
			highPassFilter.cutoffFrequency = freq;
			lowPassFilter.enabled = false;
			highPassFilter.enabled = true;
		}
		else
		{
			lowPassFilter.cutoffFrequency = 0f - freq;
			lowPassFilter.enabled = true;
			highPassFilter.enabled = false;
		}
	}

	public static void ListenerUpdate()
	{
		if (audioListener == null)
		{
			return;
		}
		// With no main camera, the listener falls back to the origin and identity rotation.
		Transform cameraTransform = ((GameCamera.main == null) ? null : GameCamera.main.transform);
		Vector3 cameraPosition = Vector3.zero;
		Quaternion cameraRotation = Quaternion.identity;
		if (cameraTransform != null)
		{
			cameraPosition = cameraTransform.position;
			cameraRotation = cameraTransform.rotation;
		}
		Player mainPlayer = GameMain.mainPlayer;
		if (mainPlayer != null)
		{
			Vector3 localPosition = mainPlayer.transform.localPosition;
			// The listener sits 2 units beyond the player along the direction from the origin. For
			// example, (0, 10, 0) becomes (0, 12, 0).
			listenerTransform.position = localPosition + localPosition.normalized * 2f;
		}
		else
		{
			listenerTransform.position = cameraPosition;
		}
		listenerTransform.rotation = cameraRotation;
	}
}
