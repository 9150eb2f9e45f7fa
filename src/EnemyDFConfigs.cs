public static class EnemyDFConfigs
{
}
