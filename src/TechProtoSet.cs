/// <summary>
/// Collection type holding all TechProto entries, with no added behavior.
/// </summary>
public class TechProtoSet : ProtoSet<TechProto>
{
}
