/// <summary>
/// Pairs an integer id with an ESkillType in one small value type.
/// </summary>
public struct SKILLID
{
	public SKILLID(int _id, ESkillType _type)
	{
		this.id = _id;
		this.type = _type;
	}

	public int id;

	public ESkillType type;
}
