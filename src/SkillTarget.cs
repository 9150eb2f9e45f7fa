/*
 * Identifies a skill target by type, id and astroId, where none is all defaults.
 */
using System;
using UnityEngine;

[Serializable]
public struct SkillTarget
{
    public ETargetType type;

    public int id;

    public int astroId;

    public static SkillTarget none
    {
        get
        {
            return default(SkillTarget);
        }
    }
}
