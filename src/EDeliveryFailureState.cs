/// <summary>
/// Why a dispenser's delivery to or from the player is not running.
/// </summary>
public enum EDeliveryFailureState
{
	None,
	Unknown,
	NoTask,
	WaitingForOrder,
	NoDispenser,
	NoMatchDispenser,
	NoProvidableItem,
	NoRecyclableSpace,
	NoAvailableCourier,
	NoEnergy,
	InventoryFull,
	OutOfDeliveryRange,
	DeliveryDisabled,
	InSailMode
}
