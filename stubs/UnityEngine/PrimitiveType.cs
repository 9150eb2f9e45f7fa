// Stands in for Unity's engine: the shapes GameObject.CreatePrimitive makes.
namespace UnityEngine
{
	public enum PrimitiveType
	{
		Sphere = 0,
		Cube = 3
	}
}
