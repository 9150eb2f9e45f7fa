/*
 * Identifies a skill target by type and id only, where none is all defaults.
 */
using UnityEngine;

public struct SkillTargetLocal
{
    public ETargetType type;

    public int id;

    public static SkillTargetLocal none
    {
        get
        {
            return default(SkillTargetLocal);
        }
    }
}
