// Stands in for Unity's video (UnityEngine.Video): the player keeps its clip and settings; nothing is shown.
namespace UnityEngine.Video
{
	public class VideoPlayer : Behaviour
	{
		bool playing;

		public VideoClip clip;
		public bool isLooping;
		public double time;

		// A blank clip has no frames to play.
		public bool isPlaying
		{
			get { return this.playing && this.clip != null && this.clip.length > 0.0; }
		}

		public void Play()
		{
			this.playing = true;
		}

		public void Stop()
		{
			this.playing = false;
			this.time = 0.0;
		}
	}

	// A clip as a blank placeholder: no frames.
	public class VideoClip : Object
	{
		public double length
		{
			get { return 0.0; }
		}
	}
}
