/// <summary>
/// Work state of a machine; states above Idle are working and draw work power, those below are stopped.
/// </summary>
public enum EWorkState
{
	Full = -2,
	Lack = -1,
	Idle = 0,
	Running = 1,
	Outputing = 2
}
