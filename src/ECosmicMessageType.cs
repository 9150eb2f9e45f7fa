/// <summary>
/// Kind of a cosmic message prototype.
/// </summary>
public enum ECosmicMessageType
{
	None
}
