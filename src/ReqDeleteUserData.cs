/*
 * Serializable request record holding a user id and platform, plus signCode.
 */
using System;

[Serializable]
public class ReqDeleteUserData : ReqBase
{
  public ulong userId;
  public int platform;
}
