// Stands in for Unity's engine: whether a transform operation works in world or local space.
namespace UnityEngine
{
	public enum Space
	{
		World,
		Self
	}
}
