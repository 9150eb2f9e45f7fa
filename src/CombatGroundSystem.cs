public class CombatGroundSystem
{
}
