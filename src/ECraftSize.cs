/// <summary>
/// Size class of a craft, used to filter which crafts a fleet port takes.
/// </summary>
public enum ECraftSize
{
	Small,
	Large
}
