public struct DFDock
{
}
