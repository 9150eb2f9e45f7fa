// Stands in for Unity's UI shadow and outline effects: settings kept, nothing drawn.
using UnityEngine.EventSystems;
namespace UnityEngine.UI
{
	public class Shadow : UIBehaviour
	{
	}

	public class Outline : Shadow
	{
	}
}
