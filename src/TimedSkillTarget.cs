// A target reported as attacking, listed for a number of ticks.
public struct TimedSkillTarget
{
	public ETargetType type;

	public int id;

	public int astroId;

	public int time;
}
