/// <summary>
/// A power node or tower: links to others within reach and powers the consumers in its cover radius.
/// </summary>
public struct PowerNodeComponent
{
}
