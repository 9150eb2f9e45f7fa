/// <summary>
/// What a miner draws from.
/// </summary>
public enum EMinerType
{
	None,
	Water,
	Vein,
	Oil
}
