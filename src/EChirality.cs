/// <summary>
/// Handedness of a mirrored armor part.
/// </summary>
public enum EChirality
{
	LeftHanded,
	RightHanded
}
