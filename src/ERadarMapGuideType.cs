/// <summary>
/// Kind of dark fog target a radar map guide entry points at.
/// </summary>
public enum ERadarMapGuideType
{
	None,
	DFBase,
	DFHive,
	DFTinder
}
