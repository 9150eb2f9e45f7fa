using UnityEngine;

/// <summary>
/// Fades a pooled audio source out over a given time and then hands it back to the audio pool, so
/// a note being replaced can die away while a new source takes its place.
/// </summary>
public class AudioDestoryTimer : MonoBehaviour
{
	private AudioSource ausrc;

	private float duration;

	private float time;

	private float startVolume;

	public static void Create(AudioSource ausrc, float duration)
	{
		if (ausrc == null)
		{
			return;
		}
		AudioDestoryTimer timer = ausrc.gameObject.AddComponent<AudioDestoryTimer>();
		timer.ausrc = ausrc;
		timer.duration = duration;
		timer.time = 0f;
		timer.startVolume = ausrc.volume;
	}

	private void Update()
	{
		this.time += Time.deltaTime;
		if (this.time < this.duration)
		{
			this.ausrc.volume = this.startVolume * (1f - this.time / this.duration);
			return;
		}
		this.ausrc.Stop();
		if (AudioPool.instance != null)
		{
			AudioPool.PutAudio(this.ausrc);
		}
		else
		{
			Object.Destroy(this.ausrc.gameObject);
		}
		Object.Destroy(this);
	}
}
