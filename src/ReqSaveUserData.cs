/*
 * Serializable request record carrying the uploader's name, platform, ids, cluster seed key and
 * Dyson sphere totals, plus the inherited signCode.
 */
using System;

[Serializable]
public class ReqSaveUserData : ReqBase
{
  public string userName;
  public int platform;
  public ulong generatingCapacity;
  public long seedKey;
  public ulong userId;
  public long totalItemSailProduct;
  public long totalSailOnSwarm;
  public long totalStructureOnLayer;
  public long totalFrameOnLayer;
  public long totalNodeOnLayer;
  public long totalCellOnLayer;
  public long totalSailLaunchToDysonSphere;
  public int dysonSphereCount;
}
