/// <summary>
/// Inspector settings that DebugMonitor pushes onto the target speaker.
/// </summary>
public struct DebugSpeakerSetting
{
	public float fadeInDuration;

	public float fadeOutDuration;

	public float length;

	public int pitch;

	public bool repeat;

	public bool timeElapseForever;

	public int tone;

	public int volume;
}
