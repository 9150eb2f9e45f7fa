// Stands in for Unity's Cursor: the mouse pointer's settings, kept and read back.
namespace UnityEngine
{
	public static class Cursor
	{
		public static CursorLockMode lockState { get; set; }

		public static bool visible { get; set; } = true;

		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
		}
	}
}
