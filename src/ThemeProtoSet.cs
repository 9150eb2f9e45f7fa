/// <summary>
/// Collection type holding all ThemeProto entries, with no added behavior.
/// </summary>
public class ThemeProtoSet : ProtoSet<ThemeProto>
{
}
