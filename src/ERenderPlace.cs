/// <summary>
/// Where Dyson spheres are being drawn; the value is passed to the shaders. Places up to
/// DysonEditor also draw the swarm.
/// </summary>
public enum ERenderPlace
{
	Dymanic,
	Dyson,
	Starmap,
	Dysonmap,
	DysonEditor,
	Global
}
