public struct DysonNodeRData
{
}
