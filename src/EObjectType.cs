// The kind of object a collider, audio source, inspection or hatred entry belongs to; 0 to 7 fit the three bits a collider's idType keeps for it.
public enum EObjectType
{
	Entity = 0,
	Prebuild = 1,
	Vegetable = 2,
	Vein = 3,
	Enemy = 4,
	Craft = 5,
	Ruin = 6,
	None = 7
}
