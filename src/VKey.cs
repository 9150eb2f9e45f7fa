/// <summary>
/// Windows virtual-key codes read by WinInput; NONE is never pressed.
/// </summary>
public enum VKey
{
	NONE = 0,
	ARROW_UP = 0x26
}
