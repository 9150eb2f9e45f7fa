public struct EnemyFormationInst
{
}
