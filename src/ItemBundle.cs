/*
 * Keeps a sparse map from item id to a signed count, where an absent id reads as zero. Alter
 * applies deltas and removes an entry whose count reaches zero, so Alter leaves only nonzero
 * counts behind. HasNegative then reports whether any stored count has gone below zero.
 */
using System.Collections.Generic;

public class ItemBundle
{
  public Dictionary<int, int> items = new Dictionary<int, int>(10);

  public void Clear() => this.items.Clear();

  public void Free()
  {
    this.items.Clear();
    this.items = (Dictionary<int, int>) null;
  }

  public void CopyTo(ItemBundle other)
  {
    other.Clear();
    foreach (KeyValuePair<int, int> keyValuePair in this.items)
      other.items.Add(keyValuePair.Key, keyValuePair.Value);
  }

  public void Alter(int itemId, int add_or_sub)
  {
    // Id 0 and a zero delta are ignored; for example a count of 5 altered by -5 removes the key
    // rather than storing 0.
    if (itemId == 0 || add_or_sub == 0)
      return;
    if (this.items.ContainsKey(itemId))
    {
      int num = this.items[itemId] + add_or_sub;
      if (num != 0)
        this.items[itemId] = num;
      else
        this.items.Remove(itemId);
    }
    else
      this.items[itemId] = add_or_sub;
  }

  public int GetCount(int itemId) => this.items.ContainsKey(itemId) ? this.items[itemId] : 0;

  public bool HasNegative()
  {
    foreach (KeyValuePair<int, int> keyValuePair in this.items)
    {
      if (keyValuePair.Value < 0)
        return true;
    }
    return false;
  }
}
