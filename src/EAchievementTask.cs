/// <summary>
/// What a queued platform achievement task does.
/// </summary>
public enum EAchievementTask
{
	NONE,
	UNLOCK,
	SET_PROGRESS
}
