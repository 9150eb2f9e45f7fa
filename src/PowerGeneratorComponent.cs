/// <summary>
/// A power generator: produces energy each tick from fuel, light, wind, heat or received beams.
/// </summary>
public struct PowerGeneratorComponent
{
}
