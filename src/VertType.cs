/// <summary>
/// Vertex layout of a VertaBuffer; the value is the number of floats per vertex.
/// </summary>
public enum VertType
{
	/// <summary>Position and normal, three floats each.</summary>
	VN = 6
}
