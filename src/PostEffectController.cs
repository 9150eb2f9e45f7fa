using UnityEngine;

/// <summary>
/// Post-processing switches of the game camera, set from the graphics options and the menu bar:
/// ambient occlusion, anti-aliasing, depth-of-field blur, dithering and the mecha headlight.
/// </summary>
public class PostEffectController : MonoBehaviour
{
	public static bool ssaoOn;

	public static bool aaOn;

	/// <summary>Depth-of-field blur strength, 0 to 1.25.</summary>
	public static float dofBlurStrength;

	public static bool ditheringOn;

	public static bool headlight;
}
