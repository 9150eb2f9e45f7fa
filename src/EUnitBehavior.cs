/// <summary>
/// None is 0, the value a field holds before it is set.
/// </summary>
public enum EUnitBehavior
{
	None = 0,
	Attack = 1,
	Engage = 2
}
