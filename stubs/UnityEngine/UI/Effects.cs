// Stands in for Unity's UI shadow and outline effects: they can be switched on and off; nothing is drawn.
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
