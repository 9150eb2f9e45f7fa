/*
 * Serializable request record adding one long, signNumber, to signCode.
 */
using System;

[Serializable]
public class ReqForSign : ReqBase
{
  public long signNumber;
}
