/// <summary>
/// Bits for the machine and system windows that are open.
/// </summary>
[System.Flags]
public enum EUIPanel
{
	None = 0,
	Assembler = 1,
	Miner = 2,
	PowerGenerator = 4,
	Replicator = 8,
	Statistics = 16,
	TechTree = 32,
	DysonEditor = 64
}
