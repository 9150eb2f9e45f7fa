/// <summary>
/// The player's delivery package: grids of items that dispensers and couriers supply or take back.
/// </summary>
public class DeliveryPackage
{
}
