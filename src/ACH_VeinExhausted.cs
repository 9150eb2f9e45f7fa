/*
 * Unlocks after any vein-exhausted event, but only on the next tick where gameTick % 30 equals
 * protoId % 30. The event handler just sets unlockFlag, under a lock on achievementMutex17, and
 * rechecks inited and active inside it. The tick then unlocks and frees.
 */
using System.Threading;

public class ACH_VeinExhausted : AchievementDeterminator
{
	protected override bool OnInit()
	{
		if (!base.OnInit())
		{
			return false;
		}
		this.unlockFlag = false;
		// A fresh lock object is created per init, and OnFree clears it.
		this.achievementMutex17 = new Mutex();
		return true;
	}

	protected override void OnFree()
	{
		this.unlockFlag = false;
		this.achievementMutex17 = null;
	}

	protected override void OnGameTick(long gameTick)
	{
		if (gameTick % 30L != (long)(this.protoId % 30))
		{
			return;
		}
		if (this.unlockFlag)
		{
			this.Unlock();
			this.Free();
		}
	}

	protected override void OnRegEvent()
	{
		this.achievementLogic.onVeinExhausted += this.OnVeinExhausted;
	}

	protected override void OnUnregEvent()
	{
		this.achievementLogic.onVeinExhausted -= this.OnVeinExhausted;
	}

	private void OnVeinExhausted()
	{
		if (this.inited)
		{
			Mutex mutex = this.achievementMutex17;
			lock (mutex)
			{
				if (this.inited && this.achievementLogic.active)
				{
					this.unlockFlag = true;
				}
			}
		}
	}

	public Mutex achievementMutex17;

	private bool unlockFlag;
}
