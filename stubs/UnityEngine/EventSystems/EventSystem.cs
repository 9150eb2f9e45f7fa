// Stands in for Unity's event system (UnityEngine.EventSystems): the current system, its selection, and the data
// that UI events carry. No pointer ray is cast here, so the pointer is over no UI object.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> systems = new List<EventSystem>();

		GameObject selected;

		// The most recently enabled event system, as in Unity.
		public static EventSystem current
		{
			get { return EventSystem.systems.Count > 0 ? EventSystem.systems[EventSystem.systems.Count - 1] : null; }
		}

		public GameObject currentSelectedGameObject
		{
			get { return this.selected; }
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			this.selected = selected;
		}

		public bool IsPointerOverGameObject()
		{
			return false;
		}

		void OnEnable()
		{
			EventSystem.systems.Add(this);
		}

		void OnDisable()
		{
			EventSystem.systems.Remove(this);
		}
	}

	public class BaseEventData
	{
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left = 0,
			Right = 1,
			Middle = 2
		}

		public InputButton button;
		public Vector2 delta;
		public Vector2 scrollDelta;
		public bool dragging;
		public bool eligibleForClick;
		public int clickCount;
	}
}
