/// <summary>
/// Role of a station storage slot on the local or remote network; stored as its number in blueprint parameters.
/// </summary>
public enum ELogisticStorage
{
	None,
	Supply,
	Demand
}
