/// <summary>
/// Runtime progress for one tech: unlock flag, current and maximum level, hashes uploaded versus
/// needed, and points per hash.
/// </summary>
public struct TechState
{
  public bool unlocked;
  public int curLevel;
  public int maxLevel;
  public long hashUploaded;
  public long hashNeeded;
  public int uPointPerHash;

  public TechState(bool _unlocked, int _level, int _maxLevel, long _uploaded, long _needed, int _upoint)
  {
    this.unlocked = _unlocked;
    this.curLevel = _level;
    this.maxLevel = _maxLevel;
    this.hashUploaded = _uploaded;
    this.hashNeeded = _needed;
    this.uPointPerHash = _upoint;
  }

  /// <summary>
  /// Returns an empty string for an unknown ID; level 0 shows the bare name, matching
  /// TechProto.nameAndLevel.
  /// </summary>
  public string currentTechString(int techId)
  {
    TechProto techProto = LDB.techs.Select(techId);
    if (techProto == null)
      return "";
    return this.curLevel == 0 ? techProto.name : techProto.name + "杠等级".Translate() + this.curLevel.ToString();
  }
}
