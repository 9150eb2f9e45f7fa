/// <summary>
/// Inspector settings that DebugMonitor pushes onto the target monitor.
/// </summary>
public struct DebugMonitorSetting
{
	public byte failColorId;

	public int mode;

	public int modeOperator;

	public int offset;

	public byte passColorId;

	public int periodTickCount;

	public int targetCargoBytes;
}
