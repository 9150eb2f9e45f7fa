using System.IO;

// The player's fleets in space and the fighter units they launch, run each tick against the
// space sector.
public class CombatSpaceSystem
{
	public SpaceSector sector;

	public DataPool<FleetComponent> fleets;

	public DataPool<UnitComponent> units;

	private CombatUpgradeData combatUpgradeData;

	public CombatSpaceSystem(SpaceSector _sector)
	{
		this.sector = _sector;
		this.fleets = new DataPool<FleetComponent>();
		this.fleets.Reset();
		this.units = new DataPool<UnitComponent>();
		this.units.Reset();
	}

	public void SetForNewGame()
	{
		this.fleets.Reset();
		this.units.Reset();
	}

	public void Free()
	{
		this.fleets.Free();
		this.units.Free();
	}

	// Each fleet checks its owner, picks the frame it flies in, launches its fighters and looks
	// for targets.
	public void GameTick(long time)
	{
		Mecha mecha = (this.sector.gameData.mainPlayer != null) ? this.sector.gameData.mainPlayer.mecha : null;
		this.sector.gameData.history.GetCombatUpgradeData(ref this.combatUpgradeData);
		FleetComponent[] buffer = this.fleets.buffer;
		CraftData[] craftPool = this.sector.craftPool;
		for (int i = 1; i < this.fleets.cursor; i++)
		{
			ref FleetComponent fleet = ref buffer[i];
			if (fleet.id != i)
			{
				continue;
			}
			ref CraftData craft = ref craftPool[fleet.craftId];
			PrefabDesc pdesc = SpaceSector.PrefabDescByModelIndex[craft.modelIndex];
			if (!fleet.CheckOwnerExist(ref craft, null, mecha))
			{
				this.sector.RemoveCraftWithComponents(fleet.craftId);
				continue;
			}
			fleet.DetermineCraftAstroId(this.sector, ref craft);
			fleet.AssembleUnits_Space(ref craft, ref this.combatUpgradeData, pdesc, mecha, this.sector, time);
			fleet.SensorLogic_Space(ref craft, pdesc, this.sector, time);
		}
	}

	// Moves the fleets after every system has decided this tick.
	public void PostGameTick(long time)
	{
		Mecha mecha = (this.sector.gameData.mainPlayer != null) ? this.sector.gameData.mainPlayer.mecha : null;
		FleetComponent[] buffer = this.fleets.buffer;
		CraftData[] craftPool = this.sector.craftPool;
		for (int i = 1; i < this.fleets.cursor; i++)
		{
			ref FleetComponent fleet = ref buffer[i];
			if (fleet.id != i)
			{
				continue;
			}
			ref CraftData craft = ref craftPool[fleet.craftId];
			PrefabDesc pdesc = SpaceSector.PrefabDescByModelIndex[craft.modelIndex];
			fleet.InternalUpdate_Space(ref craft, ref this.sector.craftAnimPool[fleet.craftId], pdesc, this.sector, mecha);
		}
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		this.fleets.Export(w);
		this.units.Export(w);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.fleets.Import(r);
		this.units.Import(r);
	}
}
