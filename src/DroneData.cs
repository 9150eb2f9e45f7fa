/// <summary>
/// One logistic drone in flight between a station and its target.
/// </summary>
public struct DroneData
{
}
