/// <summary>
/// What a storage grid accepts: anything, a filtered item per slot, or one class of item.
/// </summary>
public enum EStorageType
{
	Default,
	Filtered,
	Fuel,
	Ammo,
	Bomb,
	Fighter,
	DeliveryFiltered
}
