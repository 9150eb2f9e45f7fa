// Stands in for Unity's QualitySettings: render settings kept and read back.
namespace UnityEngine
{
	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;

		public static int antiAliasing { get; set; }
	}
}
