// The platform an account signed in through; Standalone is no platform at all.
public enum ESalePlatform
{
	Standalone,
	Steam
}
