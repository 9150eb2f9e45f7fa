// Stands in for Unity's 3D text and fonts: text and settings kept, nothing drawn.
namespace UnityEngine
{
	public class TextMesh : Component
	{
		public string text = "";
		public Color color = new Color(1f, 1f, 1f, 1f);
		public float characterSize = 1f;
	}

	public class Font : Object
	{
		public Material material;
	}

	public enum FontStyle
	{
		Normal = 0,
		Bold = 1
	}

	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8
	}

	public enum HorizontalWrapMode
	{
		Wrap = 0,
		Overflow = 1
	}
}
