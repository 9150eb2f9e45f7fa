public struct BattleBaseComponent
{
}
