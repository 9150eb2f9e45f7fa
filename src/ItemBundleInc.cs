using System.Collections.Generic;

public class ItemBundleInc
{
  public Dictionary<int, CountInc> items = new Dictionary<int, CountInc>(16);

  public void Clear() => this.items.Clear();

  public void Free()
  {
    this.items.Clear();
    this.items = (Dictionary<int, CountInc>) null;
  }

  public void CopyTo(ItemBundleInc other)
  {
    other.Clear();
    foreach (KeyValuePair<int, CountInc> keyValuePair in this.items)
      other.items.Add(keyValuePair.Key, keyValuePair.Value);
  }

  /// <summary>
  /// A zero count is ignored even when inc is non-zero. The entry is dropped once its count reaches
  /// zero, whatever inc is left.
  /// </summary>
  public void Add(int itemId, int count, int inc)
  {
    if (itemId == 0 || count == 0)
      return;
    if (this.items.ContainsKey(itemId))
    {
      CountInc countInc = this.items[itemId];
      countInc.Add(count, inc);
      if (countInc.count != 0)
        this.items[itemId] = countInc;
      else
        this.items.Remove(itemId);
    }
    else
      this.items[itemId] = new CountInc(count, inc);
  }

  public bool HasItem(int itemId)
  {
    return this.items.ContainsKey(itemId) && this.items[itemId].count > 0;
  }

  public int GetCount(int itemId)
  {
    return this.items.ContainsKey(itemId) ? this.items[itemId].count : 0;
  }

  public int GetInc(int itemId) => this.items.ContainsKey(itemId) ? this.items[itemId].inc : 0;

  public int GetIncArrows(int itemId)
  {
    return this.items.ContainsKey(itemId) ? this.items[itemId].incArrows : 0;
  }

  public int GetIncLevel(int itemId)
  {
    return this.items.ContainsKey(itemId) ? this.items[itemId].incLevel : 0;
  }

  /// <summary>
  /// Packs count and id into one int so a single integer sort orders by count, highest first, with
  /// ties ordered by id. Each key is id - (count+1)*12000, and since C# % keeps the sign, (%12000 +
  /// 12000) %12000 recovers the id. For example id 1001 with count 3 gives -46999, and -46999 % 12000 +
  /// 12000 = 1001. This assumes 0 &lt; id &lt; 12000 and no overflow from large counts.
  /// </summary>
  public void SortIdByCount(List<int> out_sorted_itemids)
  {
    if (out_sorted_itemids == null)
      return;
    out_sorted_itemids.Clear();
    foreach (KeyValuePair<int, CountInc> keyValuePair in this.items)
      out_sorted_itemids.Add(keyValuePair.Key - (keyValuePair.Value.count + 1) * 12000);
    out_sorted_itemids.Sort();
    for (int index = 0; index < out_sorted_itemids.Count; ++index)
      out_sorted_itemids[index] = (out_sorted_itemids[index] % 12000 + 12000) % 12000;
  }
}
