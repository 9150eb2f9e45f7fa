public struct CombatUpgradeData
{
}
