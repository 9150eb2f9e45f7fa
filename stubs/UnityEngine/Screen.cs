// Stands in for Unity's Screen: a desktop display of a fixed size; SetResolution changes what it reports.
namespace UnityEngine
{
	public static class Screen
	{
		static Resolution current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

		public static int width { get; private set; } = 1920;

		public static int height { get; private set; } = 1080;

		public static bool fullScreen { get; set; }

		public static Resolution currentResolution
		{
			get { return Screen.current; }
		}

		public static Resolution[] resolutions
		{
			get { return new Resolution[] { Screen.current }; }
		}

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			Screen.width = width;
			Screen.height = height;
			Screen.fullScreen = fullscreen;
		}
	}
}
