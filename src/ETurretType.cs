/// <summary>
/// None is 0, the value a field holds before it is set.
/// </summary>
public enum ETurretType
{
	None = 0,
	Gauss = 1,
	Laser = 2,
	Cannon = 3,
	Plasma = 4,
	Missile = 5
}
