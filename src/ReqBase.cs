/*
 * Base of the request records, holding one string field, signCode.
 */
using System;

[Serializable]
public class ReqBase
{
    public string signCode;
}
