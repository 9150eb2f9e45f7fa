using UnityEngine;

/// <summary>
/// Static holder for the one scene audio listener; Init must run before SetPassFilter or
/// ListenerUpdate, which reads these fields.
/// </summary>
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
		// Both filters sit on the listener object, so they act on everything the listener hears;
		// they start disabled.
		lowPassFilter = ((Component)(object)audioListener).gameObject.AddComponent<AudioLowPassFilter>();
		lowPassFilter.cutoffFrequency = 900f;
		((Behaviour)lowPassFilter).enabled = false;
		highPassFilter = ((Component)(object)audioListener).gameObject.AddComponent<AudioHighPassFilter>();
		highPassFilter.cutoffFrequency = 0f;
		highPassFilter.highpassResonanceQ = 3f;
		((Behaviour)highPassFilter).enabled = false;
		// Parenting is optional; without an "Audios" object the listener stays at the scene root.
		GameObject audiosObject = GameObject.Find("Audios");
		if ((Object)(object)audiosObject != (Object)null)
		{
			listenerTransform.parent = audiosObject.transform;
		}
		listenerTransform.position = Vector3.zero;
		listenerTransform.rotation = Quaternion.identity;
	}

	/// <summary>
	/// Sign picks the filter: 0 turns both off, positive sets the high-pass cutoff, negative sets
	/// the low-pass cutoff to -freq. For example -900 gives a 900 Hz low-pass. At most one filter
	/// is ever on.
	/// </summary>
	public static void SetPassFilter(float freq)
	{
		if (freq == 0f)
		{
			((Behaviour)lowPassFilter).enabled = false;
			((Behaviour)highPassFilter).enabled = false;
		}
		else if (freq > 0f)
		{
			highPassFilter.cutoffFrequency = freq;
			((Behaviour)lowPassFilter).enabled = false;
			((Behaviour)highPassFilter).enabled = true;
		}
		else
		{
			lowPassFilter.cutoffFrequency = 0f - freq;
			((Behaviour)lowPassFilter).enabled = true;
			((Behaviour)highPassFilter).enabled = false;
		}
	}

	public static void ListenerUpdate()
	{
		if ((Object)(object)audioListener == (Object)null)
		{
			return;
		}
		// With no main camera the listener falls back to the origin and identity rotation.
		Transform cameraTransform = (((Object)(object)GameCamera.main == (Object)null) ? null : ((Component)GameCamera.main).transform);
		Vector3 cameraPosition = Vector3.zero;
		Quaternion cameraRotation = Quaternion.identity;
		if ((Object)(object)cameraTransform != (Object)null)
		{
			cameraPosition = cameraTransform.position;
			cameraRotation = cameraTransform.rotation;
		}
		Player mainPlayer = GameMain.mainPlayer;
		if (mainPlayer != null)
		{
			Vector3 localPosition = mainPlayer.transform.localPosition;
			// Placed 2 units further out along the player's direction from the local origin; e.g.
			// a player at (0,0,100) puts the listener at (0,0,102).
			listenerTransform.position = localPosition + localPosition.normalized * 2f;
		}
		else
		{
			listenerTransform.position = cameraPosition;
		}
		// Rotation always follows the camera, even when position follows the player.
		listenerTransform.rotation = cameraRotation;
	}
}
