/// <summary>
/// Item categories that the game checks for.
/// </summary>
public enum EItemType
{
	Unknown,
	Resource,
	Turret,
	Defense
}
