/// <summary>
/// Adds no members to AdvisorDeterminator; ADV_ThreatenLevel derives from it.
/// </summary>
public class AdvisorCombatDeterminator : AdvisorDeterminator
{
}
