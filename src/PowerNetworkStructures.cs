/// <summary>
/// The structures power networks are worked out with.
/// </summary>
public class PowerNetworkStructures
{
}
