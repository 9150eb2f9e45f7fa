// Stands in for Unity's engine: an alpha at a time of a Gradient.
namespace UnityEngine
{
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}
}
