/// <summary>
/// Unlocks when an entity of proto 2301 is built whose miner component covers at least the number
/// of veins set in parameters[0].
/// </summary>
public class ACH_VeinCoveredByMiner : AchievementDeterminator
{
	protected override bool OnInit()
	{
		if (!base.OnInit())
		{
			return false;
		}
		if (this.parameters != null && this.parameters.Length >= 1)
		{
			this.coverCount = (int)this.parameters[0];
			return true;
		}
		return false;
	}

	protected override void OnRegEvent()
	{
		this.achievementLogic.onBuild += this.OnBuild;
	}

	protected override void OnUnregEvent()
	{
		this.achievementLogic.onBuild -= this.OnBuild;
	}

	private void OnBuild(int planetId, int protoId, int entityId)
	{
		if (protoId != 2301)
		{
			return;
		}
		int num = 0;
		PlanetData planetData = this.gameData.galaxy.PlanetById(planetId);
		// The entity id must lie inside the pool, and both the entity and miner slots must carry
		// matching ids. If any check fails, the vein count stays at 0.
		if (planetData != null && planetData.factory != null && entityId < planetData.factory.entityCursor && entityId > 0)
		{
			EntityData entityData = planetData.factory.entityPool[entityId];
			if (entityData.id == entityId && entityData.minerId > 0)
			{
				MinerComponent minerComponent = planetData.factory.factorySystem.minerPool[entityData.minerId];
				if (minerComponent.id == entityData.minerId)
				{
					// veinCount is read at build time only; veins the miner gains later are not
					// counted here.
					num = minerComponent.veinCount;
				}
			}
		}
		if (num >= this.coverCount)
		{
			this.Unlock();
			this.Free();
		}
	}

	private int coverCount;
}
