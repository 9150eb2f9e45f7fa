/// <summary>
/// Add is 0, the value a field holds before it is set.
/// </summary>
public enum EHatredOperation
{
	Add = 0,
	Set = 1,
	LOVE = 2,
	HATE = 3
}
