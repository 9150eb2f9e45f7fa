/// <summary>
/// A debug hotkey that a camera poser can be bound to in the inspector.
/// </summary>
public enum DebugKeyCode
{
	None
}
