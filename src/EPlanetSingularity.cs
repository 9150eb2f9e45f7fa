// Special traits of a planet, as bit flags.
[System.Flags]
public enum EPlanetSingularity
{
	None = 0,
	TidalLocked = 1
}
