/*
 * Serializable request record for a user, seed key, platform and page number.
 */
using System;

[Serializable]
public class ReqGetClusterPlayerList : ReqBase
{
  public ulong userId;
  public long seedKey;
  public int platform;
  public int pageNum;
}
