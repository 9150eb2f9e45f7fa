/// <summary>
/// Pairs an item count with a capacity figure; Add shifts both by signed deltas, and either can go
/// negative.
/// </summary>
public struct CountCapacity
{
  public int count;
  public int capacity;

  public CountCapacity(int _count, int _capacity)
  {
    this.count = _count;
    this.capacity = _capacity;
  }

  public void Add(int _count, int _capacity)
  {
    this.count += _count;
    this.capacity += _capacity;
  }
}
