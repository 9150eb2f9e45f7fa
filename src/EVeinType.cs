// A vein's kind; the number is the id of its VeinProto, and theme vein tables start at 1.
public enum EVeinType
{
	None = 0,
	Iron = 1,
	Copper = 2,
	Silicium = 3,
	Titanium = 4,
	Oil = 7
}
