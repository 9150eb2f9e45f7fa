/// <summary>
/// Declares the journal pattern collection as an unextended ProtoSet of JournalPatternProto.
/// </summary>
public class JournalPatternProtoSet : ProtoSet<JournalPatternProto>
{
}
