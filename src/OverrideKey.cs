/// <summary>
/// Pairs an integer id with a CombineKey value.
/// </summary>
public class OverrideKey
{
  public int id;
  public CombineKey combineKey;
}
