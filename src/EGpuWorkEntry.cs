/// <summary>
/// The kinds of drawn objects whose instance and vertex counts PerformanceMonitor records; 0 is
/// the root of the tree and also means "not counted".
/// </summary>
public enum EGpuWorkEntry
{
	None,
	Total,
	Universe,
	Player,
	MechaDrone,
	Vegetation,
	Vein,
	Facility,
	Preview,
	Belt,
	Cargo,
	Minimap,
	LogisticCourier,
	LogisticDrone,
	LogisticShip,
	Trash,
	DysonSwarm,
	DysonNode,
	DysonFrame,
	DysonShell,
	DysonBullet,
	DysonRocket,
	DsNode,
	DsFrame,
	Craft,
	Enemy,
	DFCarrier,
	DFAnt,
	DFTruck,
	Skill,
	Cloud,
	Other
}
