using System;

[Serializable]
public class VeinProto : Proto
{
}
