// Stands in for Unity's engine: a data asset that lives outside the scene.
namespace UnityEngine
{
	public class ScriptableObject : Object
	{
	}
}
