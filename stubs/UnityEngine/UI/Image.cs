// Stands in for Unity's UI images: sprite, colour, fill and texture are kept; nothing is drawn.
namespace UnityEngine.UI
{
	public class Image : MaskableGraphic
	{
		float fill = 1f;

		public Sprite sprite;
		public bool fillClockwise = true;
		public int fillOrigin;

		public float fillAmount
		{
			get { return this.fill; }
			set { this.fill = System.Math.Clamp(value, 0f, 1f); }
		}

		// Sizes the image to its sprite's picture.
		public void SetNativeSize()
		{
			if (this.sprite != null && this.sprite.texture != null && this.rectTransform != null)
				this.rectTransform.sizeDelta = new Vector2(this.sprite.texture.width, this.sprite.texture.height);
		}
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture;
		public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
	}
}
