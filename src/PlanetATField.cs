public class PlanetATField
{
}
