/// <summary>
/// A supply side matched with a demand side for couriers. An id is a dispenser id, or a
/// negative id -(index + 1) for a slot of the player's delivery package (demandIndex holds that
/// index); runtimeState is how the pairing is going now.
/// </summary>
public struct SupplyDemandPair
{
	public int supplyId;

	public int demandId;

	public int demandIndex;

	public int runtimeState;
}
