/// <summary>
/// The worker thread count setting: Auto uses every logical processor.
/// </summary>
public enum MultithreadCount
{
	Auto = 0,
	One = 1,
	Two = 2,
	Four = 4,
	Eight = 8,
	Sixteen = 16
}
