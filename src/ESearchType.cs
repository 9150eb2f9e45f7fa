/// <summary>
/// How a turret search pair finds its targets: through a hash block of the enemy hash, or a dark
/// fog base.
/// </summary>
public enum ESearchType
{
	None,
	HashBlock,
	Base
}
