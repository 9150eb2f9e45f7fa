/// <summary>
/// What a logistics dispenser does with the other dispensers' storages.
/// </summary>
public enum EStorageDeliveryMode
{
	None,
	Supply,
	Demand
}
