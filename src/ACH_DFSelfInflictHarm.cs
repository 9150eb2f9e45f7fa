/// <summary>
/// Unlocks when an enemy-kill event reports a killer of type Enemy and the killed enemy has a
/// nonzero dfGBaseId.
/// </summary>
public class ACH_DFSelfInflictHarm : AchievementDeterminator
{
    protected override bool OnInit()
    {
        if (!base.OnInit()) return false;
        if (parameters != null && parameters.Length >= 0)
        {
            return true;
        }
        return false;
    }
    protected override void OnRegEvent()
    {
        achievementLogic.onEnemyKilled += OnDFSelfInflictHarm;
    }
    protected override void OnUnregEvent()
    {
        achievementLogic.onEnemyKilled -= OnDFSelfInflictHarm;
    }
    /// <summary>
    /// The enemy arrives by ref and is only read here.
    /// </summary>
    private void OnDFSelfInflictHarm(SkillTarget killer, ref EnemyData enemy)
    {
        if(killer.type == ETargetType.Enemy)
        {
            // Kills of enemies with a zero dfGBaseId are ignored and keep the handler registered.
            if(enemy.dfGBaseId != 0)
            {
                Unlock();
                Free();
            }
        }
    }
}
