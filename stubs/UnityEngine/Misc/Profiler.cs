// Stands in for Unity's profiler (UnityEngine.Profiling): there is nothing to measure into.
namespace UnityEngine.Profiling
{
	public static class Profiler
	{
	}
}
