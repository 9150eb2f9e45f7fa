/// <summary>
/// Counts how much of one item lies in trash and reports it as progress as the player picks trash.
/// Each onPickTrash event recounts the trash pool and folds the count into a moving average.
/// OnGameTick resets that average to 0 whenever the controller is out of pick mode.
/// </summary>
public class ACH_TrashPicking : AchievementDeterminator
{
	protected override bool OnInit()
	{
		if (!base.OnInit())
		{
			return false;
		}
		if (this.parameters != null && this.parameters.Length >= 2 && this.gameData != null)
		{
			this.pickItem = (int)this.parameters[0];
			this.pickCount = (int)this.parameters[1];
			this.avePickCount = 0f;
			return true;
		}
		return false;
	}

	protected override void OnFree()
	{
		this.gameData = null;
	}

	protected override void OnGameTick(long gameTick)
	{
		if (!this.gameData.mainPlayer.controller.inPickMode)
		{
			this.avePickCount = 0f;
		}
	}

	protected override void OnRegEvent()
	{
		this.achievementLogic.onPickTrash += this.OnPickTrash;
	}

	protected override void OnUnregEvent()
	{
		this.achievementLogic.onPickTrash -= this.OnPickTrash;
	}

	public void OnPickTrash()
	{
		// Events that arrive before init or while the achievement logic is inactive are dropped.
		if (!this.inited || !this.achievementLogic.active)
		{
			return;
		}
		int num = 0;
		TrashContainer container = this.gameData.trashSystem.container;
		TrashObject[] trashObjPool = container.trashObjPool;
		for (int i = 0; i < container.trashCursor; i++)
		{
			if (trashObjPool[i].item == this.pickItem && trashObjPool[i].expire > 0)
			{
				num += (int)trashObjPool[i].count;
			}
		}
		float num2 = 0.03f;
		// This is a moving average with weight 0.03. Starting from 0 with a count of 100, it
		// becomes 3, then 5.91 on the next event with the same count.
		this.avePickCount = this.avePickCount * (1f - num2) + (float)num * num2;
		// Below 90% of the goal, the smoothed value is reported; near the goal, the raw count is
		// reported. With pickCount 100, the raw count is used once the average reaches 89.5.
		if (this.avePickCount + 0.5f < (float)this.pickCount * 0.9f)
		{
			this.SetProgress((long)this.avePickCount);
		}
		else
		{
			this.SetProgress((long)num);
		}
		if (DSPGame.achievementSystem.IsLocalAchievementUnlocked(this.protoId))
		{
			this.Free();
		}
	}

	private float avePickCount;

	private int pickCount;

	private int pickItem;
}
