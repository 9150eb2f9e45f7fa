public enum EUnitBehavior
{
	Attack = 1,
	Engage = 2
}
