public struct RaycastData
{
}
