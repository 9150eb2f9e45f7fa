// Stands in for Unity's UI base behaviour (UnityEngine.EventSystems).
namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive()
		{
			return this.isActiveAndEnabled;
		}
	}
}
