/// <summary>
/// The player's current command.
/// </summary>
public enum ECommand
{
	None,
	Move,
	Follow,
	Mine,
	Build,
	Plant,
	Hand
}
