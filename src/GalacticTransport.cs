/// <summary>
/// The interstellar side of logistics: the stations that trade between planets.
/// </summary>
public class GalacticTransport
{
}
