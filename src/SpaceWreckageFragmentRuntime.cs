public struct SpaceWreckageFragmentRuntime
{
}
