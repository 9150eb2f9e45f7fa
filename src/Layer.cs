/// <summary>
/// Physics layers that game code tells apart on a ray hit; the value is the GameObject layer.
/// Ground casts use the mask of these three (bits 4, 9 and 13, 8720).
/// </summary>
public enum Layer
{
	Water = 4,
	Terrain = 9,
	Platform = 13
}
