// The kind of a planet's surface; a gas giant has no ground to stand or build on.
public enum EPlanetType
{
	None,
	Vocano,
	Ocean,
	Desert,
	Ice,
	Gas
}
