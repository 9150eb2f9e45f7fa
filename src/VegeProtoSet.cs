/// <summary>
/// Collection type holding all VegeProto entries, with no added behavior.
/// </summary>
public class VegeProtoSet : ProtoSet<VegeProto>
{
}
