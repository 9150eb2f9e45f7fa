/// <summary>
/// Adds no behavior; communicator messages use the base orbital tick unchanged.
/// </summary>
public class CM_DFCommunicatorLogic : CosmicMessageLogic
{
}
