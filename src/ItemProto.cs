using System;

[Serializable]
public class ItemProto : Proto
{
}
