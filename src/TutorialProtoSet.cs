/// <summary>
/// Collection type holding all TutorialProto entries, with no added behavior.
/// </summary>
public class TutorialProtoSet : ProtoSet<TutorialProto>
{
}
