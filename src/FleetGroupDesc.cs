public struct FleetGroupDesc
{
}
