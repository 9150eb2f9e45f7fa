public struct EnemyFormationGroup
{
}
