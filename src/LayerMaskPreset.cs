using System;

/// <summary>
/// Camera culling masks the game camera switches between; the value is a layer bit mask.
/// </summary>
[Flags]
public enum LayerMaskPreset
{
	/// <summary>Unity's Default layer only.</summary>
	Default = 1,
	/// <summary>The layer of the galaxy select scene.</summary>
	GalaxySelect = 1 << 30
}
