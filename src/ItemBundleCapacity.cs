/*
 * Maps item id to a count and a capacity, with absent ids reading as zero for both. Add sums
 * signed deltas into an entry and removes it only when both fields reach zero. An entry can
 * therefore carry capacity with no count, which is why HasItem checks the count itself rather than
 * key presence.
 */
using System.Collections.Generic;

public class ItemBundleCapacity
{
  public Dictionary<int, CountCapacity> items = new Dictionary<int, CountCapacity>(16);

  public void Clear() => this.items.Clear();

  public void Free()
  {
    this.items.Clear();
    this.items = (Dictionary<int, CountCapacity>) null;
  }

  public void CopyTo(ItemBundleCapacity other)
  {
    other.Clear();
    foreach (KeyValuePair<int, CountCapacity> keyValuePair in this.items)
      other.items.Add(keyValuePair.Key, keyValuePair.Value);
  }

  public void Add(int itemId, int count, int capacity)
  {
    if (itemId == 0)
      return;
    if (this.items.ContainsKey(itemId))
    {
      CountCapacity countCapacity = this.items[itemId];
      countCapacity.Add(count, capacity);
      // Example: entry (3, 7) given Add(-3, -7) becomes (0, 0) and is removed, while Add(-3, 2)
      // leaves (0, 9), which is kept.
      if (countCapacity.count != 0 || countCapacity.capacity != 0)
        this.items[itemId] = countCapacity;
      else
        this.items.Remove(itemId);
    }
    else
      this.items[itemId] = new CountCapacity(count, capacity);
  }

  public bool HasItem(int itemId)
  {
    // An entry holding only capacity, or a negative count, reports false.
    return this.items.ContainsKey(itemId) && this.items[itemId].count > 0;
  }

  public int GetCount(int itemId)
  {
    return this.items.ContainsKey(itemId) ? this.items[itemId].count : 0;
  }

  public int GetCapacity(int itemId)
  {
    return this.items.ContainsKey(itemId) ? this.items[itemId].capacity : 0;
  }
}
