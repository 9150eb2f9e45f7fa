// Token: 0x02000A86 RID: 2694
public class MST_FlyDistance : MilestoneDeterminator
{
	// Token: 0x06007B9D RID: 31645 RVA: 0x0037B8D3 File Offset: 0x00379AD3
	protected override bool OnInit()
	{
		if (!base.OnInit())
		{
			return false;
		}
		if (this.gameData == null)
		{
			return false;
		}
		this.distance = 0.0;
		this.checkFlag = false;
		return true;
	}

	// Token: 0x06007B9E RID: 31646 RVA: 0x0037B908 File Offset: 0x00379B08
	protected override void OnGameTick(long gameTick)
	{
		if (this.gameData.mainPlayer.movementState == EMovementState.Fly)
		{
			// Assumes 60 ticks per second; horizontal speed per second becomes distance per tick.
			this.distance += (double)this.gameData.mainPlayer.controller.horzSpeed * 0.016666666666666666;
			// One unit of flight sets the flag; the milestone then waits for the landing.
			if (this.distance >= 1.0)
			{
				this.checkFlag = true;
				return;
			}
		}
		else
		{
			if (this.checkFlag)
			{
				int num = this.delay;
				this.delay = num + 1;
				// After landing, about 60 ticks pass before unlocking, and distance flown again in
				// that time is still added.
				if (num >= this.delayMax)
				{
					this.journalData.Set(0, this.distance);
					base.Unlock(gameTick);
					this.Free();
				}
			}
			else
			{
				// Short hops below the threshold are forgotten, so distance never adds up across
				// separate flights.
				this.distance = 0.0;
			}
		}
	}

	// Token: 0x04008C25 RID: 35877
	private int delayMax = 60;

	// Token: 0x04008C26 RID: 35878
	private double distance;

	// Token: 0x04008C27 RID: 35879
	private bool checkFlag;

	// Token: 0x04008C28 RID: 35880
	private int delay;
}
