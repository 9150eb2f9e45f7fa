/// <summary>
/// Kind of building a BuildingParameters snapshot holds; it picks the layout of the parameter array.
/// </summary>
public enum BuildingType
{
	None,
	Belt,
	Splitter,
	Storage,
	Tank,
	Assembler,
	Miner,
	Inserter,
	Lab,
	Ejector,
	Silo,
	Station,
	Dispenser,
	Monitor,
	Turret,
	BattleBase,
	Gamma,
	ArtifacialStar,
	Geothermal,
	Exchanger,
	Other
}
