// Stands in for Unity's rendering settings (UnityEngine.Rendering).
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1
	}

	public enum IndexFormat
	{
		UInt16 = 0
	}

	public enum LightProbeUsage
	{
		Off = 0,
		BlendProbes = 1
	}
}
