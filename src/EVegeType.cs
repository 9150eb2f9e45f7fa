// How a vegetable model is drawn.
public enum EVegeType
{
	Normal,
	Detail,
	VFX
}
