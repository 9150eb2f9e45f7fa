public struct WreckageFragmentRuntime
{
}
