// The kind of object a collider, audio source, inspection or hatred entry belongs to. The numbers fit the three bits a
// collider's idType keeps and match ETargetType's (NearColliderLogic casts one to the other); an entity is 0, as None.
public enum EObjectType
{
	None = 0,
	Entity = 0,
	Vegetable = 1,
	Vein = 2,
	Prebuild = 3,
	Enemy = 4,
	Ruin = 5,
	Craft = 6
}
