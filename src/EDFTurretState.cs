/// <summary>
/// An Aiming turret whose target id is 0 drops back to Searching.
/// </summary>
public enum EDFTurretState
{
	None = 0,
	Searching = 1,
	Aiming = 2
}
