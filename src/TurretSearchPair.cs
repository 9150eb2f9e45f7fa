// One thing a turret searches for targets: a hash block of the planet or an enemy base.
public struct TurretSearchPair
{
	public ESearchType searchType;

	public int searchId;
}
