using System;

/// <summary>
/// Turret targeting layers: four 2-bit priority fields (0 ignores the layer), ground in bits 0-1,
/// air in bits 2-3, orbit (space enemies of a relay) in bits 4-5 and space in bits 6-7. Each name
/// is a mask of whole fields.
/// </summary>
[Flags]
public enum VSLayerMask : byte
{
	None = 0,
	OrbitHigh = 0x30,
	SpaceHigh = 0xC0,
	GroundAndAir = 0x0F,
	OrbitAndSpace = 0xF0,
	AirAngOrbitAndSpace = 0xFC,
	GroundAndOrbitAndSpace = 0xF3,
	GroundAndAirAndSpace = 0xCF,
	GroundAndAirAndOrbit = 0x3F
}
