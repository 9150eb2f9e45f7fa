/// <summary>
/// An inserter: picks items from one entity and drops them into another over a timed swing.
/// </summary>
public struct InserterComponent
{
}
