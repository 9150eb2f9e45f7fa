/// <summary>
/// Starts at 1, so a zeroed field matches no turret type.
/// </summary>
public enum EDFTurretType
{
	Laser = 1,
	Plasma = 2
}
