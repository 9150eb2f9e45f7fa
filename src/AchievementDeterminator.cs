/// <summary>
/// Base for achievement determinators. OnInit caches the achievement system and the scenario's
/// achievement logic, which subclasses use after their base.OnInit check succeeds. Unlock and
/// SetProgress pass this determinator's protoId to that system with 0 as the last argument. OnFree
/// drops both references.
/// </summary>
public class AchievementDeterminator : DeterminatorBase
{
	protected override bool OnInit()
	{
		this.achievementSystem = DSPGame.achievementSystem;
		this.achievementLogic = GameMain.gameScenario.achievementLogic;
		return true;
	}

	protected override void OnFree()
	{
		this.achievementSystem = null;
		this.achievementLogic = null;
	}

	protected void Unlock()
	{
		this.achievementSystem.UnlockAchievement(this.protoId, 0L);
	}

	protected void SetProgress(long progress)
	{
		this.achievementSystem.SetAchievementProgress(this.protoId, progress, 0L);
	}

	public AchievementSystem achievementSystem;

	public AchievementLogic achievementLogic;
}
