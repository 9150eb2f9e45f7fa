/// <summary>
/// Phase of an inserter's pick-and-drop cycle.
/// </summary>
public enum EInserterStage
{
	Idle,
	Sending,
	Inserting,
	Returning
}
