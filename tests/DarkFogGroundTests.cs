// The Dark Fog's ground bases in a combat game: a base that a relay founds on the player's planet grows
// the structures of its pattern, sends its core's energy to its turrets and makes units, which go for
// the player's buildings near it.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class DarkFogGroundTests
{
	// A relay of some hive settles on the local planet east of the player and founds its base there, as
	// a relay whose base comes into view does; baseTicks is how long the base grew unseen.
	static DFGBaseComponent Land(float east, int baseTicks)
	{
		SpaceSector sector = GameMain.data.spaceSector;
		PlanetFactory f = Site.factory;
		foreach (EnemyDFHiveSystem first in sector.dfHives)
		{
			for (EnemyDFHiveSystem hive = first; hive != null; hive = hive.nextSibling)
			{
				for (int i = 1; i < hive.relays.cursor; i++)
				{
					DFRelayComponent relay = hive.relays.buffer[i];
					if (relay == null || relay.id != i || relay.baseState != 1 || relay.stage != 2)
					{
						continue;
					}
					relay.targetAstroId = f.planet.astroId;
					relay.targetLPos = Site.Spot(east, 0f).normalized * (f.planet.realRadius + 70f);
					relay.targetYaw = 0f;
					relay.baseTicks = baseTicks;
					relay.RealizePlanetBase(sector);
					return f.enemySystem.bases[relay.baseId];
				}
			}
		}
		return null;
	}

	static ref EnemyBuilderComponent Builder(int enemyId)
	{
		EnemyDFGroundSystem system = Site.factory.enemySystem;
		return ref system.builders.buffer[Site.factory.enemyPool[enemyId].builderId];
	}

	[Fact]
	public void BaseGrowsItsPartsAndPowersItsTurrets()
	{
		Play.NewGame(true);
		PlanetFactory f = Site.factory;
		EnemyDFGroundSystem system = f.enemySystem;
		DFGBaseComponent dfBase = Land(80f, 600);
		Assert.NotNull(dfBase);
		Assert.True(system.connectors.count > 0 && system.turrets.count > 0 && system.replicators.count > 0 && system.shields.count > 0, "the base has not all its kinds of parts");
		Assert.True(f.enemyPool[dfBase.enemyId].pos.magnitude < f.planet.realRadius + 1.0, "the base does not stand on the ground");

		ref DFGTurretComponent turret = ref system.turrets.buffer[1];
		int towerEnemyId = turret.enemyId;
		int energy = Builder(towerEnemyId).energy;
		Play.Frames(600);
		Assert.True(Builder(towerEnemyId).energy > energy, "the turret got no energy from the base");

		// A tower destroyed grows again from the rail that leads to it.
		int index = Builder(towerEnemyId).builderIndex;
		f.KillEnemyFinally(GameMain.mainPlayer, towerEnemyId, ref CombatStat.empty);
		Assert.Equal(0, dfBase.pbuilders[index].instId);
		Assert.True(Play.Until(() => dfBase.pbuilders[index].instId > 0 && Builder(dfBase.pbuilders[index].instId).sp == Builder(dfBase.pbuilders[index].instId).spMax, 7200), "the destroyed tower was not grown again");
	}

	[Fact]
	public void BaseMakesUnits()
	{
		Play.NewGame(true);
		DFGBaseComponent dfBase = Land(80f, 600);
		int raiders = dfBase.forms[0].unitCount;
		bool flewOut = false;
		Assert.True(Play.Until(() =>
		{
			flewOut |= Site.factory.enemySystem.units.count > 0;
			return dfBase.forms[0].unitCount > raiders;
		}, 1200), "the base made no raider");
		Assert.True(flewOut, "no new unit left its replicator");
	}

	// A base set upon wakes the units in its formations; those near a building of the player go for it.
	[Fact]
	public void WokenUnitsAttackABuildingNearTheirBase()
	{
		Play.NewGame(true);
		PlanetFactory f = Site.factory;
		DFGBaseComponent dfBase = Land(80f, 600);
		int box = Site.Build(2101, Site.Spot(55f, 0f));
		dfBase.UnderAttack();
		Assert.True(Play.Until(() =>
		{
			EnemyDFGroundSystem system = f.enemySystem;
			for (int i = 1; i < system.units.cursor; i++)
			{
				if (system.units.buffer[i].id == i && system.units.buffer[i].behavior == EEnemyBehavior.Engage && system.units.buffer[i].hatred.max.objectId == box)
				{
					return true;
				}
			}
			return false;
		}, 1800), "no unit went for the building");
		Assert.True(Play.Until(() => f.entityPool[box].id != box || f.entityPool[box].combatStatId != 0, 1800), "the building was not hit");
	}

	// A saved base comes back with its structures joined as before and goes on working.
	[Fact]
	public void SavedBaseLoadsAndGoesOn()
	{
		Play.NewGame(true);
		DFGBaseComponent dfBase = Land(80f, 600);
		Play.Frames(120);
		int structures = dfBase.totalAvailableStructureCount;
		int raiders = dfBase.forms[0].unitCount;
		int baseId = dfBase.id;
		Assert.True(GameSave.SaveCurrentGame("dark-fog-ground-test"));

		DSPGame.StartGame("dark-fog-ground-test");
		Assert.True(Play.Until(() => GameMain.isRunning), "the saved game did not start");
		EnemyDFGroundSystem system = Site.factory.enemySystem;
		dfBase = system.bases[baseId];
		Assert.Equal(structures, dfBase.totalAvailableStructureCount);
		Assert.Equal(raiders, dfBase.forms[0].unitCount);
		ref DFGConnectorComponent rail = ref system.connectors.buffer[1];
		int railIndex = system.builders.buffer[rail.builderId].builderIndex;
		Assert.Equal(dfBase.pbuilders[dfBase.pbuilders[railIndex].connections[1]].instBuilderId, rail.builderBId);
		int towerEnemyId = system.turrets.buffer[1].enemyId;
		int energy = Builder(towerEnemyId).energy;
		Assert.True(Play.Until(() => Builder(towerEnemyId).energy > energy, 600), "the loaded base sends its turret no energy");
	}

	// A base whose core is destroyed is a pit: the core lies in its ruin, and the pit cannot be cleared
	// while the base's other structures stand.
	[Fact]
	public void DestroyedCoreLeavesAPit()
	{
		Play.NewGame(true);
		PlanetFactory f = Site.factory;
		DFGBaseComponent dfBase = Land(80f, 600);
		int core = dfBase.enemyId;
		f.KillEnemyFinally(GameMain.mainPlayer, core, ref CombatStat.empty);
		Play.Frames(120);
		Assert.Equal(core, f.enemyPool[core].id);
		Assert.True(f.enemySystem.IsBasePit(dfBase.id), "the base is no pit");
		Assert.Equal(2, f.enemySystem.CheckBaseCanRemoved(dfBase.id) & 3);
	}

	// With the cursor on a pit, its remove button stands over the pit, at the pit's screen point.
	[Fact]
	public void TheCursorOnAPitShowsItsRemoveButtonThere()
	{
		Play.NewGame(true);
		PlanetFactory f = Site.factory;
		DFGBaseComponent dfBase = Land(80f, 600);
		f.KillEnemyFinally(GameMain.mainPlayer, dfBase.enemyId, ref CombatStat.empty);
		GameMain.mainPlayer.position = Site.Spot(60f, 0f);
		Play.Frames(60);
		Vector3 pit = f.ruinPool[dfBase.ruinId].pos;
		Engine.MoveMouse(GameCamera.main.WorldToScreenPoint(pit));
		UIRemoveBasePitButton button = UIRoot.instance.uiGame.removeBasePitBtn;
		Vector2 over = GameCamera.main.WorldToScreenPoint(pit.normalized * (f.planet.realRadius + 1f));
		Assert.True(Play.Until(() => button.btn.gameObject.activeSelf && (over - UIRoot.WorldToScreenPoint(button.btn.transform.position)).magnitude < 3f, 60), "the pit's remove button did not stand over it");
		Engine.MoveMouse(new Vector3(Screen.width / 2, Screen.height / 2, 0f));
	}

	// Whether the hash holds the enemy near its place, read as the player's and turrets' searches read it.
	static bool Hashed(HashSystem hash, int enemyId, Vector3 pos)
	{
		bool found = false;
		hash.ClearActiveBuckets();
		hash.GetBucketIdxesInArea(pos, 4f);
		for (int k = 0; k < hash.activeBucketsCount; k++)
		{
			int bucket = hash.activeBuckets[k];
			for (int j = 0; j < hash.bucketCursors[bucket]; j++)
			{
				found |= hash.hashPool[hash.bucketOffsets[bucket] + j] == (4 << 28 | enemyId);
			}
		}
		hash.ClearActiveBuckets();
		return found;
	}

	// A base's core stands with the static objects, as when it was founded, after the game is saved and loaded.
	[Fact]
	public void SavedBaseStructuresStayWithTheStaticObjects()
	{
		Play.NewGame(true);
		DFGBaseComponent dfBase = Land(80f, 600);
		Assert.NotNull(dfBase);
		int baseId = dfBase.id;
		int core = dfBase.enemyId;
		Assert.True(Hashed(Site.factory.hashSystemStatic, core, (Vector3)Site.factory.enemyPool[core].pos));
		Assert.True(GameSave.SaveCurrentGame("factory-audit-base"));

		DSPGame.StartGame("factory-audit-base");
		Assert.True(Play.Until(() => GameMain.isRunning), "the saved game did not start");
		PlanetFactory f = Site.factory;
		Assert.Equal(core, f.enemySystem.bases[baseId].enemyId);
		Vector3 pos = (Vector3)f.enemyPool[core].pos;
		Assert.True(Hashed(f.hashSystemStatic, core, pos), "the loaded core is not with the static objects");
		Assert.False(Hashed(f.hashSystemDynamic, core, pos), "the loaded core is with the moving objects");
	}
}
