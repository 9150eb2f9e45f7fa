/// <summary>
/// How a blueprint's thumbnail arranges its icons; stored by number in blueprint headers. The tens
/// digit is the icon count.
/// </summary>
public enum EIconLayout
{
	None = 0,
	NoIcon = 1,
	OneIcon = 10,
	OneIconSmall = 11,
	TwoIcon46 = 20,
	TwoIcon53 = 21,
	TwoIcon59 = 22,
	TwoIcon57 = 23,
	TwoIcon51 = 24,
	ThreeIcon813 = 30,
	ThreeIcon279 = 31,
	ThreeIcon573 = 32,
	ThreeIcon591 = 33,
	FourIcon7913 = 40,
	FourIcon8462 = 41,
	FiveIcon57913 = 50,
	FiveIconPenta = 51
}
