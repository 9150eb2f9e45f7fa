public struct AbsorbOrder
{
}
