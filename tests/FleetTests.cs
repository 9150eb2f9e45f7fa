// The mecha's fighters in a combat game: fighters that fill the ports of its ground fleet from the
// hangar launch with the fleet when the Dark Fog comes near the player, fly out and shoot it, and
// dock again after.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

// Its collection's name places it with the combat game's tests, after the peaceful ones (see LastOrderer).
[Collection("FleetTests with the CombatDamageTests")]
public class FleetTests
{
	// Three fighters in the mecha's hangar fill its first ground fleet, with the techs that give it
	// the fleet and its ports, and stay in the mecha until a raider comes near the player (beyond the
	// mecha's own laser); then the fleet launches, its fighters come out and destroy the raider, and
	// once the fight is long over the fighters that are left dock and the fleet goes back into the
	// mecha.
	[Fact]
	public void MechaFleetLaunchesAndItsFightersKillARaider()
	{
		Play.NewGame(true);
		PlanetFactory f = Site.factory;
		GameHistoryData history = GameMain.data.history;
		history.UnlockTechFunction(77, 1.0, 1);
		history.UnlockTechFunction(78, 3.0, 1);
		CombatModuleComponent module = GameMain.mainPlayer.mecha.groundCombatModule;
		GameMain.mainPlayer.mecha.fighterStorage.AddItem(5101, 3, 0, out int _);
		Play.Frames(60);
		Assert.Equal(3, module.moduleFleets[0].fighterCount);
		Assert.Equal(0, module.moduleFleets[0].fleetId);

		Vector3 pos = Site.Spot(0f, 68f);
		int raider = f.CreateEnemyFinal(8128, 0, 0);
		f.enemyPool[raider].pos = pos;
		f.enemyPool[raider].hashAddress = f.hashSystemDynamic.UpdateObjectHashAddress(f.enemyPool[raider].hashAddress, raider, pos, EObjectType.Enemy);

		Assert.True(Play.Until(() => module.moduleFleets[0].fleetId > 0, 60), "the fleet did not launch");
		Assert.True(Play.Until(() => f.combatGroundSystem.units.count == 3, 60), "the fighters did not come out");
		Assert.True(f.enemyPool[raider].id == raider, "the raider was gone before the fighters came");
		Assert.True(Play.Until(() => f.enemyPool[raider].id == 0, 1800), "the raider was not destroyed");
		Assert.True(Play.Until(() => module.moduleFleets[0].fleetId == 0, 1800), "the fleet did not come back");
		Assert.Equal(0, f.combatGroundSystem.units.count);
		Assert.Equal(0, f.combatGroundSystem.fleets.count);
		Assert.True(module.moduleFleets[0].fighterCount > 0, "no fighter docked again");
		foreach (ModuleFighter fighter in module.moduleFleets[0].fighters)
		{
			Assert.Equal(0, fighter.craftId);
		}
	}
}
