/// <summary>
/// While the miner window is open, checks the miner it shows once each time the window's miner id
/// changes, reporting a speed above 20000, or above 60000 when the miner's entity has a station id.
/// </summary>
public class ABN_Miner : AbnormalityDeterminator
{
	private int checkMinerId;

	protected override void OnGameTick(long time)
	{
		if ((UIGame.uiPanelActiveMask & EUIPanel.Miner) != 0)
		{
			if (checkMinerId != UIRoot.instance.uiGame.minerWindow.minerId)
			{
				CheckMiner();
			}
		}
		else
		{
			// Resetting to -1 when the window closes makes reopening the same miner run the check
			// again.
			checkMinerId = -1;
		}
	}

	private void CheckMiner()
	{
		checkMinerId = UIRoot.instance.uiGame.minerWindow.minerId;
		PlanetFactory factory = UIRoot.instance.uiGame.minerWindow.factory;
		FactorySystem factorySystem = UIRoot.instance.uiGame.minerWindow.factorySystem;
		// Only ids inside the pool's used range whose slot still records the same id are checked;
		// evidence is {factory index, miner id, entity proto id, speed}.
		if (factory != null && checkMinerId > 0 && checkMinerId < factorySystem.minerCursor)
		{
			MinerComponent[] minerPool = factorySystem.minerPool;
			if (minerPool[checkMinerId].id == checkMinerId)
			{
				int speedLimit = 20000;
				if (factory.entityPool[minerPool[checkMinerId].entityId].stationId > 0)
				{
					speedLimit = 60000;
				}
				int entityProtoId = factory.entityPool[minerPool[checkMinerId].entityId].protoId;
				if (minerPool[checkMinerId].speed > speedLimit)
				{
					abnormalData.TriggerAbnormality(protoId, 0, new long[]
					{
						factory.index,
						checkMinerId,
						entityProtoId,
						minerPool[checkMinerId].speed
					});
				}
			}
		}
	}
}
