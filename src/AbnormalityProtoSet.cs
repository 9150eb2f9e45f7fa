/*
 * Declares the serializable AbnormalityProto record, with tip text, a determinator name and
 * parameters, and its ProtoSet table.
 */
using System;

using UnityEngine;

[Serializable]
public class AbnormalityProto : Proto
{
    public string TipDesc;
    public string DeterminatorName;
    public long[] DeterminatorParams;
    public string AbnormalityDetail;
}

public class AbnormalityProtoSet : ProtoSet<AbnormalityProto>
{
  
}
