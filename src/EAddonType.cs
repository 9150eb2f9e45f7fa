/// <summary>
/// What an addon building snaps onto.
/// </summary>
public enum EAddonType
{
	None,
	Belt,
	Storage
}
