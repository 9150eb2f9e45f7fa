/// <summary>
/// Kind of prototype a signal id refers to; SignalProtoSet maps each to its id range.
/// </summary>
public enum ESignalType
{
	None,
	Item,
	Recipe,
	Tech
}
