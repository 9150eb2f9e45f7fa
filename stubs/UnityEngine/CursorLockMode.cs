// Stands in for Unity's engine: how the mouse pointer is held to the window.
namespace UnityEngine
{
	public enum CursorLockMode
	{
		None,
		Locked,
		Confined
	}
}
