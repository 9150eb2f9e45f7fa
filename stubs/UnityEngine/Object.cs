// Stands in for Unity's engine: the base of every engine object.
namespace UnityEngine
{
	public class Object
	{
		public string name;
	}
}
