/// <summary>
/// Kind of object drawn on the starmap; each value owns one bit of the starmap render mask, so
/// values stay below 32.
/// </summary>
public enum EStarmapObjectType
{
	None,
	EnemyHive,
	EnemyUnit,
	Craft
}
