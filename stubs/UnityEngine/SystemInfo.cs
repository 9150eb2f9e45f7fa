// Stands in for Unity's SystemInfo: facts about the machine.
namespace UnityEngine
{
	public static class SystemInfo
	{
		public static int processorCount
		{
			get { return System.Environment.ProcessorCount; }
		}
	}
}
