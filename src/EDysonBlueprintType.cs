/// <summary>
/// None is 0, the value a field holds before it is set.
/// </summary>
public enum EDysonBlueprintType
{
	None = 0,
	SwarmOrbits = 1,
	Layers = 2,
	SingleLayer = 3,
	DysonSphere = 4
}
