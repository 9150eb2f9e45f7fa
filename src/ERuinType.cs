// Where a ruin model comes from.
public enum ERuinType
{
	None,
	BlackFog
}
