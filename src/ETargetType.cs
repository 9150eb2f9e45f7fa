// The kind of object a skill aims at or comes from; the number matches the object type packed into
// bits 26 and up of hatred keys and collider ids (an entity is 0, the same as None).
public enum ETargetType
{
	None = 0,
	Entity = 0,
	Vegetable = 1,
	Vein = 2,
	Enemy = 4,
	Craft = 6,
	Player = 7,
	Astro = 8,
	CombatStat = 9
}
