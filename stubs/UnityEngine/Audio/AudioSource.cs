// Stands in for Unity's sound: sources, clips and filters keep their settings; nothing is heard.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		bool playing;

		public AudioClip clip;
		public bool loop;
		public float volume = 1f;
		public float pitch = 1f;
		public float time;
		public int timeSamples;
		public float spatialBlend;
		public float dopplerLevel = 1f;
		public bool bypassEffects;
		public bool bypassListenerEffects;
		public bool bypassReverbZones;

		// Playing lasts until stopped; a blank clip has no length, so it is over at once.
		public bool isPlaying
		{
			get { return this.playing && this.clip != null && this.clip.length > 0f; }
		}

		public void Play()
		{
			this.playing = true;
		}

		public void Stop()
		{
			this.playing = false;
			this.time = 0f;
		}

		public void Pause()
		{
			this.playing = false;
		}

		public void UnPause()
		{
			this.playing = true;
		}
	}

	// A clip as a blank placeholder: no sound is ever decoded, so it holds no samples.
	public class AudioClip : Object
	{
		public int channels
		{
			get { return 1; }
		}

		public int samples
		{
			get { return 0; }
		}

		public float length
		{
			get { return 0f; }
		}

		public bool GetData(float[] data, int offsetSamples)
		{
			return false;
		}
	}

	public class AudioListener : Behaviour
	{
	}

	public class AudioHighPassFilter : Behaviour
	{
		public float cutoffFrequency = 5000f;
		public float highpassResonanceQ = 1f;
	}

	public class AudioLowPassFilter : Behaviour
	{
		public float cutoffFrequency = 5000f;
	}
}
