/// <summary>
/// Holds a count and a running inc total, so inc divided by count gives an integer average per
/// unit. incLevel and incArrows return 0 when count is 0, clamp that average to 0..10 (for example
/// count 4 and inc 50 gives 12, which clamps to 10), and incArrows then maps the level through
/// Cargo.fastIncArrowTable. CompareByCount orders by count, smallest first.
/// </summary>
public struct CountInc
{
  public int count;
  public int inc;

  public CountInc(int _count, int _inc)
  {
    this.count = _count;
    this.inc = _inc;
  }

  public void Add(int _add_count, int _add_inc)
  {
    this.count += _add_count;
    this.inc += _add_inc;
  }

  public void Add(int _add_count) => this.count += _add_count;

  public void SetZero() => this.count = this.inc = 0;

  public int incLevel
  {
    get
    {
      if (this.count == 0)
        return 0;
      int incLevel = this.inc / this.count;
      if (incLevel < 0)
        incLevel = 0;
      else if (incLevel > 10)
        incLevel = 10;
      return incLevel;
    }
  }

  public int incArrows
  {
    get
    {
      if (this.count == 0)
        return 0;
      int incLevel = this.inc / this.count;
      if (incLevel < 0)
        incLevel = 0;
      else if (incLevel > 10)
        incLevel = 10;
      return Cargo.fastIncArrowTable[incLevel];
    }
  }

  public static int CompareByCount(CountInc lhs, CountInc rhs) => lhs.count - rhs.count;
}
