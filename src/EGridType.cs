// How a planet's building grid divides the sphere.
public enum EGridType
{
	LatitudeLongitude
}
