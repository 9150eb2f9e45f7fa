// Stands in for Unity's UI scroll view: its settings and scroll position are kept; nothing scrolls by itself.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class ScrollRect : UIBehaviour
	{
		Vector2 position = new Vector2(0f, 1f);

		public bool horizontal = true;
		public bool vertical = true;
		public bool inertia = true;
		public float scrollSensitivity = 1f;
		public RectTransform viewport;
		public Scrollbar horizontalScrollbar;
		public Scrollbar verticalScrollbar;

		public Vector2 normalizedPosition
		{
			get { return this.position; }
			set { this.position = value; }
		}

		public float verticalNormalizedPosition
		{
			get { return this.position.y; }
			set { this.position = new Vector2(this.position.x, value); }
		}
	}
}
