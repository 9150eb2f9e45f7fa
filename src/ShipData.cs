/// <summary>
/// A logistic vessel between its station and the station of gid otherGId: out (direction 1)
/// loaded, back (direction -1) with what it fetched; t runs to maxt, the trip's length in seconds.
/// </summary>
public struct ShipData
{
	public int otherGId;

	public float direction;

	public float maxt;

	public float t;

	public int itemId;

	public int itemCount;

	public int inc;

	public bool warp;
}
