/// <summary>
/// A logistics dispenser: serves the player's delivery package and other dispensers with couriers, from the storage beneath it.
/// </summary>
public class DispenserComponent
{
}
