/// <summary>
/// A cargo on a belt as the belt window lists it: its item, stack, spray count and place in the list.
/// </summary>
public struct CargoView
{
	public int inc;

	public int item;

	public int signIndex;

	public int stack;
}
