public struct DysonRocket
{
}
