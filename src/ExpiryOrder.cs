// A sail due to expire at a tick.
public struct ExpiryOrder
{
	public long time;

	public int index;
}
