/// <summary>
/// Point that a music playback offset is measured from.
/// </summary>
public enum EPlaybackOrigin
{
	Begin,
	Current,
	End
}
