using System;

[Serializable]
public class VegeProto : Proto
{
}
