/// <summary>
/// Its only member is 1, so a zeroed field matches none.
/// </summary>
public enum ERayTestSkillType
{
	spaceLaserSweep = 1
}
