/// <summary>
/// Unlocks when core energy stays below a share of its cap for a set time and movementState is 0
/// when that time is reached. Checks run every 30 ticks, offset by protoId.
/// </summary>
public class ACH_WalkWithLowEnergy : AchievementDeterminator
{
	protected override bool OnInit()
	{
		if (!base.OnInit())
		{
			return false;
		}
		if (this.parameters != null && this.parameters.Length >= 2 && this.gameData != null)
		{
			// parameters[0] is divided by 100 and parameters[1] multiplied by 60; for example, 20
			// and 10 give a ratio of 0.2 and 600 ticks.
			this.percent = this.parameters[0] / 100.0;
			this.unlockTick = (long)this.parameters[1] * 60L;
			this.startTick = 0L;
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
		if (gameTick % 30L != (long)(this.protoId % 30))
		{
			return;
		}
		if (this.gameData.mainPlayer.mecha.coreEnergy / this.gameData.mainPlayer.mecha.coreEnergyCap < this.percent)
		{
			if (this.startTick == 0L)
			{
				this.startTick = gameTick;
			}
		}
		else
		{
			// A startTick of 0 means no low-energy span is being timed.
			this.startTick = 0L;
		}
		if (this.startTick > 0L && gameTick - this.startTick >= this.unlockTick)
		{
			if ((int)this.gameData.mainPlayer.movementState == 0)
			{
				this.Unlock();
				this.Free();
				return;
			}
			// If movementState is not 0 when the span completes, the timer resets, and the next
			// low-energy check starts a new span.
			this.startTick = 0L;
		}
	}

	private double percent;

	private long unlockTick;

	private long startTick;
}
