/// <summary>
/// How a journal pattern's stored value is turned into display text; journal pattern prototypes
/// give it by number.
/// </summary>
public enum EJournalDataType
{
	Default,
	SimpleValue,
	DoubleValue,
	KMGValue,
	TimeFormat1,
	ItemName,
	PlanetDisplayName,
	PlanetPhrase1,
	StarDisplayName,
	StarTypeName,
	StarSystemName,
	LatitudeZone,
	PlanetOriginName
}
