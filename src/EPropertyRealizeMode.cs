/// <summary>
/// How metadata is realized into items.
/// </summary>
public enum EPropertyRealizeMode
{
	Default,
	Various6006,
	DFMatrix,
	EnergyFragment,
	VariousDF,
	VirtualParticle
}
