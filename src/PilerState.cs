/// <summary>
/// Whether a piler stacks cargo or splits stacks apart.
/// </summary>
public enum PilerState
{
	None,
	Pile,
	Split
}
