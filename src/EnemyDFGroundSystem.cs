public class EnemyDFGroundSystem
{
	public EnemyDFGroundSystem(PlanetData planet)
	{
	}
}
