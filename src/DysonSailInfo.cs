public struct DysonSailInfo
{
}
