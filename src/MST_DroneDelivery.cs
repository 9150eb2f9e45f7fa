using System;
using UnityEngine;

// Token: 0x02000A7B RID: 2683
public class MST_DroneDelivery : MilestoneDeterminator
{
	// Token: 0x06007B5D RID: 31581 RVA: 0x0037A5B0 File Offset: 0x003787B0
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
		// The lock guards the fields written by the delivery event against the tick that reads
		// them.
		this.milestoneMutex24 = new Mutex();
		this.unlockFlag = false;
		this.itemId = 0;
		this.planetId = 0;
		this.srcEntityId = 0;
		this.dstEntityId = 0;
		return true;
	}

	// Token: 0x06007B5E RID: 31582 RVA: 0x0037A5FF File Offset: 0x003787FF
	protected override void OnFree()
	{
		this.milestoneMutex24 = null;
		this.gameData = null;
	}

	// Token: 0x06007B5F RID: 31583 RVA: 0x0037A610 File Offset: 0x00378810
	protected override void OnGameTick(long time)
	{
		if (this.unlockFlag)
		{
			// Only the latest delivery since the previous tick is checked; earlier ones in the
			// same tick are overwritten.
			this.unlockFlag = false;
			PlanetData planetData = this.gameData.galaxy.PlanetById(this.planetId);
			// An entity slot whose id no longer matches means that station was removed, so the
			// milestone waits for another delivery.
			if (planetData.factory.entityPool[this.srcEntityId].id == this.srcEntityId && planetData.factory.entityPool[this.dstEntityId].id == this.dstEntityId)
			{
				Vector3 normalized = planetData.factory.entityPool[this.srcEntityId].pos.normalized;
				Vector3 normalized2 = planetData.factory.entityPool[this.dstEntityId].pos.normalized;
				// Half the chord between the two unit vectors is the sine of half the central
				// angle; it is capped at 1 so float error cannot push Asin out of range.
				double num = Math.Min((normalized - normalized2).magnitude / 2.0, 1.0);
				// Arc length at radius plus 26; for example a 90 degree separation on a 200 radius
				// planet gives about 355.
				double value = 2.0 * Math.Asin(num) * (double)(planetData.realRadius + 26f);
				this.journalData.Set(0, (long)this.itemId);
				this.journalData.Set(1, value);
				base.Unlock(GameMain.gameTick);
				// The milestone fires only once; Free also unhooks the delivery event.
				this.Free();
			}
		}
	}

	// Token: 0x06007B60 RID: 31584 RVA: 0x0037A72F File Offset: 0x0037892F
	protected override void OnRegEvent()
	{
		this.milestoneLogic.onDroneDelivery += this.OnDroneDelivery;
	}

	// Token: 0x06007B61 RID: 31585 RVA: 0x0037A748 File Offset: 0x00378948
	protected override void OnUnregEvent()
	{
		this.milestoneLogic.onDroneDelivery -= this.OnDroneDelivery;
	}

	// Token: 0x06007B62 RID: 31586 RVA: 0x0037A764 File Offset: 0x00378964
	public void OnDroneDelivery(PlanetFactory factory, StationComponent srcStation, StationComponent dstStation, int item, int count)
	{
		Mutex obj = this.milestoneMutex24;
		lock (obj)
		{
			this.unlockFlag = true;
			this.planetId = factory.planetId;
			this.itemId = item;
			this.srcEntityId = srcStation.entityId;
			this.dstEntityId = dstStation.entityId;
		}
	}

	// Token: 0x04008C07 RID: 35847
	public Mutex milestoneMutex24;

	// Token: 0x04008C09 RID: 35849
	private int planetId;

	// Token: 0x04008C0A RID: 35850
	private int itemId;

	// Token: 0x04008C0B RID: 35851
	private int srcEntityId;

	// Token: 0x04008C0C RID: 35852
	private int dstEntityId;

	// Token: 0x04008C0D RID: 35853
	private bool unlockFlag;
}
