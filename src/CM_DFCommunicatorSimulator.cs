/// <summary>
/// Adds no behavior; communicator objects use the base simulator's positioning and empty hooks.
/// </summary>
public class CM_DFCommunicatorSimulator : CosmicMessageSimulator
{
}
