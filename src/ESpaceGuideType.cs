/// <summary>
/// Kind of object a space guide marker points at.
/// </summary>
public enum ESpaceGuideType
{
	None,
	Star,
	Planet,
	Ship,
	Rocket,
	DFHive,
	DFCarrier,
	DFCommunicator,
	CosmicMessage,
	CosmicMessageGenesis,
	CosmicMessageScenario
}
