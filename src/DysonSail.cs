public struct DysonSail
{
}
