/// <summary>
/// A logistic station: its item storage slots, drones, ships and the belt slots around it.
/// </summary>
public class StationComponent
{
}
