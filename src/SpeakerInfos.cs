/// <summary>
/// Live state of a speaker as DebugMonitor shows it in the inspector.
/// </summary>
public struct SpeakerInfos
{
	public int audioId;

	public float fadeInDuration;

	public float fadeOutDuration;

	public float fadeTarget;

	public int id;

	public float length;

	public int oneShotAudioId;

	public byte pitch;

	public bool repeat;

	public float time;

	public bool timeElapseForever;

	public byte tone;

	public byte volume;

	public float volumeFade;
}
