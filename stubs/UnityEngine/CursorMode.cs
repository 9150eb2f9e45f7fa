// Stands in for Unity's engine: whether the pointer is drawn by the system or by software.
namespace UnityEngine
{
	public enum CursorMode
	{
		Auto
	}
}
