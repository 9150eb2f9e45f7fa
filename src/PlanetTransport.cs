/// <summary>
/// A planet's logistic stations and dispensers and the drones between them.
/// </summary>
public class PlanetTransport
{
}
