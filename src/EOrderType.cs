/// <summary>
/// Starts at 1, so a zeroed field matches no order type.
/// </summary>
public enum EOrderType
{
	Move = 1,
	Mine = 2,
	Build = 3,
	Remove = 4,
	Attack = 5,
	Stop = 6
}
