using System;

// The platforms an achievement's progress is mirrored to, as bit flags.
[Flags]
public enum ESyncPlatform
{
	Steam = 1,
	WeGame = 2,
	XGP = 4
}
