/// <summary>
/// Direction of a station slot's belt connection; stored as its number in blueprint parameters, 0 for none.
/// </summary>
public enum IODir
{
	None,
	Input,
	Output
}
