/// <summary>
/// Critical warnings shown to the player; None is never stored, Null carries an empty text.
/// </summary>
public enum ECriticalWarning
{
	None,
	Null,
	Fuel
}
