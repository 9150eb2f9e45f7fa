/// <summary>
/// Adds nothing to AdvisorWaitDeterminator; ADV_MechaNeedEnergyForCombat and ADV_NeedReconstruct
/// derive from it.
/// </summary>
public class AdvisorCombatWaitDeterminator : AdvisorWaitDeterminator
{
}
