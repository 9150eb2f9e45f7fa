// The player's defenses in a combat game: turrets shoot the Dark Fog, the shield generators charge the
// planetary shield that stops shots from space, signal towers go with their buildings, and battlefield
// analysis bases keep drops and their modules.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

// Its collection's name places it with the combat game's tests, after the peaceful ones (see LastOrderer).
[Collection("DefenseTests with the CombatDamageTests")]
public class DefenseTests
{
	// A Dark Fog raider on the ground, where its own movement would have put it.
	static int Raider(PlanetFactory f, Vector3 pos)
	{
		int id = f.CreateEnemyFinal(8128, 0, 0);
		f.enemyPool[id].pos = pos;
		f.enemyPool[id].hashAddress = f.hashSystemDynamic.UpdateObjectHashAddress(f.enemyPool[id].hashAddress, id, pos, EObjectType.Enemy);
		return id;
	}

	// A powered gauss turret loaded by hand, as the turret window loads it, finds a raider in its
	// range and shoots it until it is destroyed; the turret counts its damage and the kill.
	[Fact]
	public void GaussTurretKillsARaiderInRange()
	{
		Play.NewGame(true);
		PlanetFactory f = Site.factory;
		Site.Build(2203, Site.Spot(300, -10));
		int turret = Site.Build(3001, Site.Spot(304, 0));
		int turretId = f.entityPool[turret].turretId;
		Assert.True(turretId > 0);
		Assert.True(f.defenseSystem.turrets.buffer[turretId].SetNewItem(1601, 10, 0));
		int raider = Raider(f, Site.Spot(304, 45));

		Assert.True(Play.Until(() => f.enemyPool[raider].id == 0, 1800), "the raider was not destroyed");
		ref TurretComponent t = ref f.defenseSystem.turrets.buffer[turretId];
		Assert.True(t.totalDamage > 0);
		Assert.Equal(1, t.totalKillCount);
		Assert.True(t.itemCount < 10);
	}

	// A gauss turret built over a belt joins it and loads the magazines the belt brings.
	[Fact]
	public void GaussTurretOverABeltLoadsFromIt()
	{
		Play.NewGame(true);
		PlanetFactory f = Site.factory;
		Vector3[] points = new Vector3[6];
		for (int i = 0; i < points.Length; i++)
		{
			points[i] = Site.Spot(304, -4.5f + i * 1.5f);
		}
		int[] belts = Site.Belts(points);
		int turret = Site.Build(3001, Site.Spot(304, 0));
		int turretId = f.entityPool[turret].turretId;
		Assert.Equal(f.entityPool[belts[3]].beltId, f.defenseSystem.turrets.buffer[turretId].targetBeltId);

		int head = f.entityPool[belts[0]].beltId;
		Assert.True(Play.Until(() =>
		{
			f.cargoTraffic.TryInsertItemAtHead(head, 1601, 1, 0);
			return f.defenseSystem.turrets.buffer[turretId].itemCount >= 3;
		}, 1200), "the turret took no magazines from the belt");
		Assert.Equal(1601, f.defenseSystem.turrets.buffer[turretId].itemId);
	}

	// A laser turret takes no ammo: on power alone it finds a raider and burns it down.
	[Fact]
	public void LaserTurretFiresOnPowerAlone()
	{
		Play.NewGame(true);
		PlanetFactory f = Site.factory;
		Site.Build(2203, Site.Spot(300, -10));
		int turret = Site.Build(3002, Site.Spot(304, 0));
		int raider = Raider(f, Site.Spot(304, 35));

		Assert.True(Play.Until(() => f.enemyPool[raider].id == 0, 900), "the raider was not destroyed");
		Assert.Equal(1, f.defenseSystem.turrets.buffer[f.entityPool[turret].turretId].totalKillCount);
	}

	// A powered shield generator charges the planetary shield from the network's spare power; a
	// shot from space at a building under it is stopped by the shield, which pays for it in energy.
	[Fact]
	public void ShieldGeneratorChargesTheShieldThatStopsShotsFromSpace()
	{
		Play.NewGame(true);
		PlanetFactory f = Site.factory;
		Site.Build(2203, Site.Spot(300, -10));
		Site.Build(2203, Site.Spot(300, -4));
		Site.Build(3008, Site.Spot(306, -8));
		int box = Site.Build(2101, Site.Spot(300, 10));
		PlanetATField field = f.planetATField;
		Assert.True(Play.Until(() => field.energy > 2000000L, 900), "the shield did not charge");
		Assert.True(field.energyMax > 0L);

		SkillSystem skills = GameMain.data.spaceSector.skillSystem;
		SkillTarget target;
		target.type = ETargetType.Entity;
		target.id = box;
		target.astroId = f.planet.astroId;
		Assert.True(skills.GetObjectUPosition(ref target, out VectorLF3 boxU));
		ref SpaceLaserOneShot laser = ref skills.spaceLaserOneShots.Add();
		laser.astroId = f.planet.star.astroId;
		laser.beginPosU = boxU + (boxU - GameMain.data.galaxy.astrosData[f.planet.astroId].uPos).normalized * 3000.0;
		laser.endPosU = boxU;
		laser.target = target;
		laser.damage = 5;
		laser.life = 10;
		long charged = field.energy;
		Play.Frames(2);
		Assert.True(field.energy < charged, "the shield paid nothing for the shot");
		Assert.True(field.atFieldResistCurrent > 0L);
		Assert.Equal(0, f.entityPool[box].combatStatId);
	}

	// A signal tower goes into the defense system's list of beacons, and out again when its
	// building is dismantled.
	[Fact]
	public void SignalTowerLeavesWithItsBuilding()
	{
		Play.NewGame(true);
		PlanetFactory f = Site.factory;
		int tower = Site.Build(3007, Site.Spot(-300, 0));
		Assert.Equal(1, f.defenseSystem.beacons.count);
		ref BeaconComponent beacon = ref f.defenseSystem.beacons.buffer[1];
		Assert.Equal(tower, beacon.entityId);
		Assert.Equal(f.entityPool[tower].powerNodeId, beacon.pnId);

		int protoId = 0;
		f.DismantleFinally(GameMain.mainPlayer, tower, ref protoId);
		Assert.Equal(0, f.defenseSystem.beacons.count);
	}

	// A powered battlefield analysis base takes the drops lying in its pick range into its storage.
	[Fact]
	public void BattleBasePicksUpDropsInRange()
	{
		Play.NewGame(true);
		PlanetFactory f = Site.factory;
		Site.Build(2203, Site.Spot(-300, 0));
		int bb = Site.Build(3010, Site.Spot(-300, 8));
		BattleBaseComponent b = f.defenseSystem.battleBases.buffer[f.entityPool[bb].battleBaseId];
		TrashSystem trash = GameMain.data.trashSystem;
		trash.AddTrashOnPlanet(1101, 5, 0, bb, f.planet);
		Assert.True(Play.Until(() => b.storage.GetItemCount(1101) == 5, 240), "the base did not pick up the drop");
		Assert.Equal(0, trash.trashCount);
	}

	// A saved battlefield analysis base comes back with its storage, its combat module, and its
	// construction module pointing at it again.
	[Fact]
	public void SavedBattleBaseLoadsWithItsModules()
	{
		Play.NewGame(true);
		PlanetFactory f = Site.factory;
		int bb = Site.Build(3010, Site.Spot(-300, 8));
		f.defenseSystem.battleBases.buffer[f.entityPool[bb].battleBaseId].storage.AddItem(1101, 7, 0, out int _);
		Assert.True(GameSave.SaveCurrentGame("defense-test"));

		DSPGame.StartGame("defense-test");
		Assert.True(Play.Until(() => GameMain.isRunning), "the saved game did not start");
		f = Site.factory;
		BattleBaseComponent b = f.defenseSystem.battleBases.buffer[f.entityPool[bb].battleBaseId];
		Assert.Equal(7, b.storage.GetItemCount(1101));
		Assert.Same(f.combatGroundSystem.combatModules.buffer[f.entityPool[bb].combatModuleId], b.combatModule);
		Assert.Same(f.constructionSystem.constructionModules.buffer[f.entityPool[bb].constructionModuleId], b.constructionModule);
		Play.Frames(5);
	}
}
