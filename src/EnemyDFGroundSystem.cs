public class EnemyDFGroundSystem
{
}
