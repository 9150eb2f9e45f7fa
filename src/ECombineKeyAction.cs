/// <summary>
/// How a key combination is performed: a plain press, or a double click, long press or drag.
/// </summary>
public enum ECombineKeyAction
{
	None,
	DoubleClick,
	LongPress,
	Drag
}
