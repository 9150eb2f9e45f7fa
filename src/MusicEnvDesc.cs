/*
 * Value type naming a music environment as a theme, mood and space triple, compared field by
 * field.
 */
using UnityEngine;


public struct MusicEnvDesc
{
    public MusicEnvDesc(int _theme, int _mood, int _space)
    {
        this.theme = _theme;
        this.mood = _mood;
        this.space = _space;
    }
    /// <summary>
    /// Sentinel with theme and mood at -1 and space at 0.
    /// </summary>
    public static MusicEnvDesc none
    {
        get
        {
            return new MusicEnvDesc(-1, -1, 0);
        }
    }
    public override bool Equals(object obj)
    {
        if (obj is MusicEnvDesc)
        {
            MusicEnvDesc musicEnvDesc = (MusicEnvDesc)obj;
            return musicEnvDesc.theme == this.theme && musicEnvDesc.mood == this.mood && musicEnvDesc.space == this.space;
        }
        return false;
    }
    public override int GetHashCode()
    {
        // Weights the fields so small values stay apart: theme 2, mood 3, space 1 gives 200 + 3 +
        // 10000 = 10203. Equal values always get equal hashes.
        return this.theme * 100 + this.mood + this.space * 10000;
    }
    public override string ToString()
    {
        return string.Format("{0} {1} {2}", this.theme, this.mood, this.space);
    }
    public static bool operator !=(MusicEnvDesc a, MusicEnvDesc b)
    {
        return a.theme != b.theme || a.mood != b.mood || a.space != b.space;
    }
    public static bool operator ==(MusicEnvDesc a, MusicEnvDesc b)
    {
        return a.theme == b.theme && a.mood == b.mood && a.space == b.space;
    }
    public int theme;
    public int mood;
    public int space;
    public enum SpaceType
    {
        None,
        DysonSphere,
        BlackHole,
        DarkFog = 4
    }
}
