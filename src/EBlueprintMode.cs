/// <summary>
/// Which blueprint tool the build action is in.
/// </summary>
public enum EBlueprintMode
{
	None,
	Copy,
	Paste
}
