// Stands in for Unity's UI text: the text and its settings are kept; its preferred size is estimated from the
// characters at the font size, as no font is rasterised here.
using System;
using System.Text.RegularExpressions;

namespace UnityEngine.UI
{
	public class Text : MaskableGraphic
	{
		static readonly Regex richTextTag = new Regex("<[^>]*>");

		public string text = "";
		public int fontSize = 14;
		public TextAnchor alignment;
		public HorizontalWrapMode horizontalOverflow;
		public int resizeTextMaxSize = 40;

		// An average glyph is about half as wide as the font size; a line is about 1.15 font sizes high.
		float CharWidth
		{
			get { return this.fontSize * 0.5f; }
		}

		float LineHeight
		{
			get { return this.fontSize * 1.15f; }
		}

		string[] Lines
		{
			get { return Text.richTextTag.Replace(this.text ?? "", "").Split('\n'); }
		}

		public float preferredWidth
		{
			get
			{
				int longest = 0;
				foreach (string line in this.Lines)
					longest = Math.Max(longest, line.Length);
				return longest * this.CharWidth;
			}
		}

		// Lines wrap at the width of the text's rectangle when it wraps.
		public float preferredHeight
		{
			get
			{
				float width = this.rectTransform != null ? this.rectTransform.rect.width : 0f;
				bool wraps = this.horizontalOverflow == HorizontalWrapMode.Wrap && width > 0f;
				int perLine = wraps ? Math.Max(1, (int)(width / this.CharWidth)) : 1;
				int count = 0;
				foreach (string line in this.Lines)
					count += wraps ? Math.Max(1, (line.Length + perLine - 1) / perLine) : 1;
				return count * this.LineHeight;
			}
		}
	}
}
