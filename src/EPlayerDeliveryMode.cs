/// <summary>
/// What a logistics dispenser does with the player's delivery package.
/// </summary>
public enum EPlayerDeliveryMode
{
	None,
	Supply,
	Recycle,
	Both
}
