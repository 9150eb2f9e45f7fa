/// <summary>
/// One item slot of a station: the item, how many (with their spray points), the most it keeps,
/// and its role on the planet's (local) and the galaxy's (remote) network.
/// </summary>
public struct StationStore
{
	public int itemId;

	public int count;

	public int inc;

	public int max;

	/// <summary>
	/// Items drones and vessels are bringing in right now.
	/// </summary>
	public int totalOrdered;

	public int keepMode;

	public ELogisticStorage localLogic;

	public ELogisticStorage remoteLogic;
}
