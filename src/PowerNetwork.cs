/// <summary>
/// One connected power network: its nodes, consumers, generators, accumulators and exchangers.
/// </summary>
public class PowerNetwork
{
}
