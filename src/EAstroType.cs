// What an entry of SpaceSector.astros stands for.
public enum EAstroType
{
	None,
	Star,
	Planet,
	EnemyHive
}
