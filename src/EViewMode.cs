/// <summary>
/// The game screen's view: normal, build, sailing, planet globe or star map.
/// </summary>
public enum EViewMode
{
	Normal,
	Build,
	Sail,
	Globe,
	Starmap
}
