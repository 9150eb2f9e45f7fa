public class PlanetGrid
{
}
