// Token: 0x02000A36 RID: 2614
public class MilestoneDeterminator : DeterminatorBase
{
	// Token: 0x06007A1F RID: 31263 RVA: 0x00375A8C File Offset: 0x00373C8C
	protected override bool OnInit()
	{
		this.milestoneSystem = this.gameData.milestoneSystem;
		this.milestoneLogic = GameMain.gameScenario.milestoneLogic;
		// Binds to the stored milestone for this proto id; the system must already hold that
		// milestone.
		this.milestone = this.milestoneSystem.GetMilestone(this.protoId);
		this.journalData = this.milestone.journalData;
		return true;
	}

	// Token: 0x06007A20 RID: 31264 RVA: 0x00375AE1 File Offset: 0x00373CE1
	protected override void OnFree()
	{
		this.milestoneSystem = null;
		this.milestoneLogic = null;
		this.milestone = null;
		this.journalData = null;
	}

	// Token: 0x06007A21 RID: 31265 RVA: 0x00375AFF File Offset: 0x00373CFF
	public void Unlock(long gameTick)
	{
		// The gameTick argument is ignored; the global game tick is recorded instead.
		this.milestoneSystem.UnlockMilestone(this.protoId, GameMain.gameTick);
	}

	// Token: 0x04008A97 RID: 35479
	public MilestoneSystem milestoneSystem;

	// Token: 0x04008A98 RID: 35480
	public MilestoneLogic milestoneLogic;

	// Token: 0x04008A99 RID: 35481
	protected MilestoneData milestone;

	// Token: 0x04008A9A RID: 35482
	protected JournalData journalData;
}
