/// <summary>
/// Summarizes a storage package per item into an ItemBundleCapacity. Count clears the bundle and
/// adds each occupied grid's count together with the room left in that stack (stack size minus
/// count). When any grid is empty, it also adds stack size times the number of empty grids as
/// capacity for every item id. For example, two empty grids and a stack size of 100 add capacity
/// 200 to that item.
/// </summary>
public class PackageStatistics
{
  public ItemBundleCapacity itemBundle;

  public PackageStatistics() => this.itemBundle = new ItemBundleCapacity();

  public void Free()
  {
    if (this.itemBundle == null)
      return;
    this.itemBundle.Free();
    this.itemBundle = (ItemBundleCapacity) null;
  }

  public void Count(StorageComponent package)
  {
    this.itemBundle.Clear();
    int[] itemStackCount = StorageComponent.itemStackCount;
    int size = package.size;
    StorageComponent.GRID[] grids = package.grids;
    int num1 = 0;
    for (int index = 0; index < size; ++index)
    {
      int num2 = (int) grids[index].itemId;
      if (num2 > 0)
        this.itemBundle.Add(num2, grids[index].count, itemStackCount[num2] - grids[index].count);
      else
        ++num1;
    }
    if (num1 <= 0)
      return;
    int[] itemIds = ItemProto.itemIds;
    for (int length = itemIds.Length, index = 0; index < length; ++index)
      this.itemBundle.Add(itemIds[index], 0, itemStackCount[itemIds[index]] * num1);
  }

  public int GetItemCount(int itemId) => this.itemBundle.GetCount(itemId);

  public int GetItemCapacity(int itemId) => this.itemBundle.GetCapacity(itemId);
}
