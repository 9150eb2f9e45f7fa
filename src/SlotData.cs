/// <summary>
/// A belt slot of a station: whether it takes items in or sends them out, and which storage
/// (1-based, 0 for none) it serves.
/// </summary>
public struct SlotData
{
	public IODir dir;

	public int storageIdx;
}
