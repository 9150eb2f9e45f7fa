/// <summary>
/// Horizontal alignment; the value times 0.5 is the anchor x (0 left, 0.5 center, 1 right).
/// </summary>
public enum EHorzAlignment
{
	Left,
	Center,
	Right
}
