/// <summary>
/// While the generator window is open, checks the generator it shows once each time the window's
/// generator id changes. It compares the generator's energy output and fuel use per tick with the
/// prefab of its entity's item proto and reports output above 1.5 times the prefab value, or, for
/// prefabs that use fuel, fuel use below 0.7 times. Before each save, BeforeGameSave reads back up
/// to 30 stored records of this proto using the same evidence layout.
/// </summary>
public class ABN_PowerGenerator : AbnormalityDeterminator
{
	private int checkGenId;

	protected override void OnGameTick(long time)
	{
		if ((UIGame.uiPanelActiveMask & EUIPanel.PowerGenerator) != 0)
		{
			if (checkGenId != UIRoot.instance.uiGame.generatorWindow.generatorId)
			{
				// The id is stored before CheckPowerGen runs because that method reads checkGenId,
				// not the window.
				checkGenId = UIRoot.instance.uiGame.generatorWindow.generatorId;
				CheckPowerGen();
			}
		}
		else
		{
			checkGenId = -1;
		}
	}

	protected override void OnRegEvent()
	{
		abnormalLogic.beforeGameSave += BeforeGameSave;
	}

	protected override void OnUnregEvent()
	{
		abnormalLogic.beforeGameSave -= BeforeGameSave;
	}

	private void BeforeGameSave()
	{
		// Records with time at or below zero or fewer than seven evidence values are skipped;
		// seven is the length CheckPowerGen writes.
		for (int i = 0; i < 30; i++)
		{
			if (abnormalData.GetAbnormalityTime(protoId, i) <= 0)
			{
				continue;
			}
			long[] abnormalityEvidences = abnormalData.GetAbnormalityEvidences(protoId, i);
			if (abnormalityEvidences == null || abnormalityEvidences.Length < 7)
			{
				continue;
			}
			ItemProto itemProto = LDB.items.Select((int)abnormalityEvidences[2]);
			if (itemProto == null)
			{
				continue;
			}
			// Evidence slots 0, 1 and 2 hold the factory index, generator id and entity proto id,
			// in the order CheckPowerGen stores them.
			int factoryIndex = (int)abnormalityEvidences[0];
			int genId = (int)abnormalityEvidences[1];
			if (factoryIndex < 0 || factoryIndex >= gameData.factoryCount)
			{
				continue;
			}
			PlanetFactory factory = gameData.factories[factoryIndex];
			PowerGeneratorComponent[] genPool = factory.powerSystem.genPool;
			// The generator must still sit at the same pool slot and be within 1.5 times the
			// prefab output, and its prefab must use fuel.
			if (genId > 0 && genId < factory.powerSystem.genCursor && genPool[genId].id == genId && !(genPool[genId].genEnergyPerTick > itemProto.prefabDesc.genEnergyPerTick * 1.5) && itemProto.prefabDesc.useFuelPerTick > 0)
			{
				double useFuelPerTick = genPool[genId].useFuelPerTick;
				double fuelLimit = (double)itemProto.prefabDesc.useFuelPerTick * 0.7;
			}
		}
	}

	private void CheckPowerGen()
	{
		PlanetFactory factory = UIRoot.instance.uiGame.generatorWindow.factory;
		PowerSystem powerSystem = UIRoot.instance.uiGame.generatorWindow.powerSystem;
		if (factory != null && checkGenId > 0 && checkGenId < powerSystem.genCursor && powerSystem.genPool[checkGenId].id == checkGenId)
		{
			long genEnergyPerTick = powerSystem.genPool[checkGenId].genEnergyPerTick;
			long useFuelPerTick = powerSystem.genPool[checkGenId].useFuelPerTick;
			int entityProtoId = factory.entityPool[powerSystem.genPool[checkGenId].entityId].protoId;
			ItemProto itemProto = LDB.items.Select(entityProtoId);
			// With a prefab output of 1000 and a prefab fuel use of 100, an output over 1500 or a
			// fuel use under 70 reports; prefabs with zero fuel use skip the second test.
			if (genEnergyPerTick > itemProto.prefabDesc.genEnergyPerTick * 1.5 || (itemProto.prefabDesc.useFuelPerTick > 0 && (double)useFuelPerTick < (double)itemProto.prefabDesc.useFuelPerTick * 0.7))
			{
				abnormalData.TriggerAbnormality(protoId, 1, new long[]
				{
					factory.index,
					checkGenId,
					entityProtoId,
					genEnergyPerTick,
					itemProto.prefabDesc.genEnergyPerTick,
					useFuelPerTick,
					itemProto.prefabDesc.useFuelPerTick
				});
			}
		}
	}
}
