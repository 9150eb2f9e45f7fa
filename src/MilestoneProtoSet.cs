/// <summary>
/// Declares the milestone collection as an unextended ProtoSet of MilestoneProto.
/// </summary>
public class MilestoneProtoSet : ProtoSet<MilestoneProto>
{
}
