/*
 * Drives one ambient AudioSource from the player's surroundings each frame, easing its volume
 * toward a target. Near a star it plays the star ambience, on a planet the planet's own clip, and
 * otherwise it fades to silence.
 */
using UnityEngine;

public class SFXAmbController : MonoBehaviour
{
	public AudioSource audioSource;

	public AudioClip starAmbient;

	public float targetVolume;

	public float volume;

	public float volumeMul;

	private void Update()
	{
		if (GameMain.instance == null || GameMain.instance.isMenuDemo || !GameMain.instance.running)
		{
			volume = 0f;
			targetVolume = 0f;
			audioSource.enabled = false;
			return;
		}
		audioSource.enabled = true;
		PlanetData localPlanet = GameMain.localPlanet;
		StarData localStar = GameMain.localStar;
		Player mainPlayer = GameMain.mainPlayer;
		if (localPlanet == null && localStar == null)
		{
			targetVolume = 0f;
			if (volume < 0.001f)
			{
				// The clip is dropped only after the fade has reached near silence.
				audioSource.clip = null;
			}
		}
		else if (localPlanet == null && localStar != null)
		{
			// Distance past the star in view radii; at twice the view radius num is 1 and the
			// target is 0.8.
			float num = (float)(mainPlayer.uPosition - localStar.uPosition).magnitude / localStar.viewRadius - 1f;
			targetVolume = Mathf.Clamp01(1.3f - num * 0.5f);
			audioSource.clip = starAmbient;
			transform.localPosition = GameMain.universeSimulator.FindStarSimulator(localStar).transform.localPosition;
			volumeMul = 1f;
		}
		else if (localPlanet != null)
		{
			float num2 = mainPlayer.position.magnitude - localPlanet.realRadius;
			// Altitude above the surface: 100 gives a target of 0.6, and 200 or more gives 0.
			targetVolume = Mathf.Clamp01(1.2f - num2 * 0.006f);
			audioSource.clip = localPlanet.ambientSfx;
			volumeMul = localPlanet.ambientSfxVolume;
			transform.localPosition = Vector3.zero;
		}
		else
		{
			targetVolume = 0f;
			if (volume < 0.001f)
			{
				audioSource.clip = null;
			}
		}
		volume = Lerp.Tween(volume, targetVolume, 15f);
		audioSource.volume = volume * volumeMul * VFAudio.finalAmbientVolume;
		if (audioSource.clip != null)
		{
			if (!audioSource.isPlaying)
			{
				audioSource.Play();
			}
		}
		else if (audioSource.isPlaying)
		{
			audioSource.Stop();
		}
	}
}
