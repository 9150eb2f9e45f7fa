/*
 * Base for per-achievement saved state: each virtual method does nothing, and id holds the
 * achievement ID.
 */
using System.IO;
using UnityEngine;

public class AchievementRuntimeData
{
    public virtual void Init(int _id)
    {
    }

    public virtual void Free()
    {
    }

    public virtual void Export(BinaryWriter w)
    {
    }

    public virtual void Import(BinaryReader r)
    {
    }

    public virtual void Clear()
    {
    }

    public int id;
}
