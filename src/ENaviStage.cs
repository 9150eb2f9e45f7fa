/// <summary>
/// None is 0, the value a field holds before it is set.
/// </summary>
public enum ENaviStage
{
	None = 0,
	Departure = 1,
	OriginOrbit = 2,
	AccOrbit = 3,
	Space = 4,
	DestOrbit = 5,
	Approaching = 6
}
