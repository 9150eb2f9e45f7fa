// Stands in for Unity's UI layout components: settings are kept; the canvas scaler computes the canvas scale from
// the screen size; children are not moved by a layout pass here.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class GridLayoutGroup : UIBehaviour
	{
		public RectOffset padding = new RectOffset();
		public Vector2 cellSize = new Vector2(100f, 100f);
		public Vector2 spacing;

		public void CalculateLayoutInputHorizontal()
		{
		}

		public void CalculateLayoutInputVertical()
		{
		}
	}

	public class CanvasScaler : UIBehaviour
	{
		public enum ScaleMode
		{
			ConstantPixelSize = 0,
			ScaleWithScreenSize = 1
		}

		public enum ScreenMatchMode
		{
			MatchWidthOrHeight = 0
		}

		public ScaleMode uiScaleMode;
		public Vector2 referenceResolution = new Vector2(800f, 600f);
		public ScreenMatchMode screenMatchMode;
		public float matchWidthOrHeight;
		public float referencePixelsPerUnit = 100f;

		// Unity's scale for the screen: the width and height ratios blended in log space by matchWidthOrHeight.
		internal float ScaleFactor
		{
			get
			{
				if (this.uiScaleMode != ScaleMode.ScaleWithScreenSize || this.referenceResolution.x <= 0f || this.referenceResolution.y <= 0f || Screen.width <= 0 || Screen.height <= 0)
					return 1f;
				double w = Math.Log(Screen.width / (double)this.referenceResolution.x, 2.0);
				double h = Math.Log(Screen.height / (double)this.referenceResolution.y, 2.0);
				return (float)Math.Pow(2.0, w + (h - w) * this.matchWidthOrHeight);
			}
		}
	}
}
