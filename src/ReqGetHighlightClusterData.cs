/*
 * Serializable request record holding only a user id, plus signCode.
 */
using System;

[Serializable]
public class ReqGetHighlightClusterData : ReqBase
{
  public ulong userId;
}
