/// <summary>
/// Point that a speaker's playback offset is measured from.
/// </summary>
public enum ESpeakerPlaybackOrigin
{
	Begin,
	Current
}
