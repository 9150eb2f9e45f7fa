/// <summary>
/// The kinds of ammunition a weapon or turret takes.
/// </summary>
public enum EAmmoType
{
	None,
	Bullet,
	Laser,
	Cannon,
	Plasma,
	Missile
}
