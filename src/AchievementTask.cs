/// <summary>
/// Queued achievement request: target id, task kind and, for progress tasks, the requested value.
/// Clear resets them to empty, NONE and zero.
/// </summary>
public class AchievementTask
{
    public AchievementTask(string _sid, EAchievementTask _type, int _iVal = 0)
    {
        sid = _sid;
        type = _type;
        iCurValue = _iVal;
    }

    public void Clear()
    {
        sid = "";
        type = EAchievementTask.NONE;
        iCurValue = 0;
    }
    public string sid;
    public EAchievementTask type;
    public int iCurValue;
}
