// Stands in for Unity's engine: a color ramp through color keys and alpha keys, blended linearly.
using System;

namespace UnityEngine
{
	[Serializable]
	public class Gradient
	{
		public Gradient()
		{
			this.colorKeys = new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
			this.alphaKeys = new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
		}

		/// <summary>
		/// The getter returns the stored array itself, so editing that array changes the gradient.
		/// Unity's getter returns a copy.
		/// </summary>
		public GradientColorKey[] colorKeys { get; set; }

		public GradientAlphaKey[] alphaKeys { get; set; }

		public Color Evaluate(float time)
		{
			Color c = Color.white;
			GradientColorKey[] ck = this.colorKeys;
			if (ck.Length > 0)
			{
				c = ck[0].color;
				for (int i = 0; i < ck.Length; i++)
				{
					if (time <= ck[i].time)
					{
						c = i == 0 ? ck[0].color : Color.Lerp(ck[i - 1].color, ck[i].color, (time - ck[i - 1].time) / Math.Max(ck[i].time - ck[i - 1].time, 1E-06f));
						break;
					}
					c = ck[i].color;
				}
			}
			GradientAlphaKey[] ak = this.alphaKeys;
			float a = 1f;
			if (ak.Length > 0)
			{
				a = ak[0].alpha;
				for (int i = 0; i < ak.Length; i++)
				{
					if (time <= ak[i].time)
					{
						a = i == 0 ? ak[0].alpha : Mathf.Lerp(ak[i - 1].alpha, ak[i].alpha, (time - ak[i - 1].time) / Math.Max(ak[i].time - ak[i - 1].time, 1E-06f));
						break;
					}
					a = ak[i].alpha;
				}
			}
			c.a = a;
			return c;
		}
	}
}
