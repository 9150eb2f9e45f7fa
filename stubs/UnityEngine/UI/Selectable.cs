// Stands in for Unity's selectable UI controls: interactable state, colours and target image are kept.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
		public ColorBlock colors = ColorBlock.defaultColorBlock;
		public Image image;
	}

	public struct ColorBlock
	{
		public Color normalColor;
		public Color highlightedColor;
		public Color pressedColor;
		public Color disabledColor;
		public float colorMultiplier;

		// Unity's colours for a new control.
		public static ColorBlock defaultColorBlock
		{
			get
			{
				ColorBlock block;
				block.normalColor = new Color(1f, 1f, 1f, 1f);
				block.highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f);
				block.pressedColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 1f);
				block.disabledColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 0.5019608f);
				block.colorMultiplier = 1f;
				return block;
			}
		}
	}
}
