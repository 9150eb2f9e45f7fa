// A sail due to be absorbed into a node of a layer at a tick.
public struct AbsorbOrder
{
	public long time;

	public int index;

	public int layer;

	public int node;
}
