/// <summary>
/// Live state of a monitor as DebugMonitor shows it in the inspector.
/// </summary>
public struct MonitorInfos
{
	public int cargoSpeed;

	public byte failColorId;

	public int id;

	public bool isAlarming;

	public byte mode;

	public byte modeOperator;

	public sbyte offset;

	public int periodTickCount;

	public ushort preheatSampleTick;

	public byte successColorId;

	public int targetBeltId;

	public int targetCargoBytes;
}
