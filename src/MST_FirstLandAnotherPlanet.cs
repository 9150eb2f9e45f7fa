// Token: 0x02000A7E RID: 2686
public class MST_FirstLandAnotherPlanet : MilestoneDeterminator
{
	// Token: 0x06007B69 RID: 31593 RVA: 0x0037A8BA File Offset: 0x00378ABA
	protected override bool OnInit()
	{
		return base.OnInit() && this.gameData != null;
	}

	// Token: 0x06007B6A RID: 31594 RVA: 0x0037A8D2 File Offset: 0x00378AD2
	protected override void OnFree()
	{
		this.gameData = null;
	}

	// Token: 0x06007B6B RID: 31595 RVA: 0x0037A8DC File Offset: 0x00378ADC
	protected override void OnGameTick(long time)
	{
		// The check runs once every 60 ticks, offset by proto id so milestones are spread across
		// different ticks.
		if (time % 60L == (long)(this.protoId % 60))
		{
			if (this.arrivePlanet != null)
			{
				this.delayTime++;
				// The unlock is delayed by delayMaxTime checks after landing, about two seconds,
				// so the landing has settled before it counts.
				if (this.delayTime == this.delayMaxTime)
				{
					PlanetData planetData = this.gameData.galaxy.PlanetById(this.gameData.galaxy.birthPlanetId);
					double num = (this.gameData.mainPlayer.uPosition - planetData.uPosition).magnitude - (double)planetData.realRadius;
					// Distance from the birth planet's surface, divided by 40000 into journal
					// units, so 80000 units gives 2.
					num /= 40000.0;
					this.journalData.Set(0, num);
					this.journalData.Set(1, (long)this.arrivePlanet.id);
					this.journalData.Set(2, (long)this.arrivePlanet.id);
					base.Unlock(GameMain.gameTick);
					this.Free();
					return;
				}
			}
			else
			{
				this.delayTime = 0;
				// A landing counts only on a planet other than the birth planet, while not flying,
				// and within 10 units of the surface.
				if (this.gameData.localPlanet != null && this.gameData.localPlanet.id != this.gameData.galaxy.birthPlanetId && this.gameData.mainPlayer.movementState < EMovementState.Fly && (float)(this.gameData.mainPlayer.position.magnitude - (double)this.gameData.localPlanet.realRadius) < 10f)
				{
					this.arrivePlanet = this.gameData.localPlanet;
				}
			}
		}
	}

	// Token: 0x04008C17 RID: 35863
	private int delayMaxTime = 2;

	// Token: 0x04008C18 RID: 35864
	private PlanetData arrivePlanet;

	// Token: 0x04008C19 RID: 35865
	private int delayTime;
}
