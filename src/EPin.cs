/// <summary>
/// Label pin state of a star, planet or message on the starmap: Auto follows the default rules.
/// </summary>
public enum EPin
{
	Auto,
	Show,
	Hide
}
