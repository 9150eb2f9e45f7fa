using System;

[Serializable]
public class FleetProto : Proto
{
}
