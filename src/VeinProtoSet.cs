/*
 * After deserialization, builds a lookup from each entry's MiningItem to its ID cast as EVeinType;
 * items with no entry map to EVeinType.None.
 */
using System.Collections.Generic;

public class VeinProtoSet : ProtoSet<VeinProto>
{
  private Dictionary<int, EVeinType> veinTypeByItemId;

  public override void OnAfterDeserialize()
  {
    base.OnAfterDeserialize();
    this.veinTypeByItemId = new Dictionary<int, EVeinType>();
    for (int index = 0; index < this.dataArray.Length; ++index)
      this.veinTypeByItemId[this.dataArray[index].MiningItem] = (EVeinType) this.dataArray[index].ID;
  }

  public EVeinType GetVeinTypeByItemId(int itemId)
  {
    return !this.veinTypeByItemId.ContainsKey(itemId) ? EVeinType.None : this.veinTypeByItemId[itemId];
  }
}
