// Stands in for Unity's lights, lens flares and wind zones: settings kept, nothing lit or blown.
namespace UnityEngine
{
	public class Light : Behaviour
	{
		public Color color = new Color(1f, 1f, 1f, 1f);
		public float intensity = 1f;
		public float range = 10f;
	}

	public class Flare : Object
	{
	}

	public class FlareLayer : Behaviour
	{
	}

	public class LensFlare : Behaviour
	{
		public Flare flare;
		public float brightness = 1f;
	}

	public class WindZone : Component
	{
		public float windMain = 1f;
	}
}
