/// <summary>
/// Which prototype table a craft's protoId refers to.
/// </summary>
public enum EPrototype
{
	None,
	Item,
	Unit,
	Fleet,
	Space
}
