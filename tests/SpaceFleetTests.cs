// The mecha's space fleet in a combat game: attack drones that fill its ports from the hangar launch
// with the fleet when a Dark Fog ship comes near the player in space, shoot it down and dock again.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

// Its collection's name places it with the combat game's tests, after the peaceful ones (see LastOrderer).
[Collection("SpaceFleetTests with the CombatDamageTests")]
public class SpaceFleetTests
{
	// Two attack drones in the mecha's hangar fill its first space fleet, with the techs that give it
	// the fleet and its ports; a lancer 2 km above the player, in the frame of a new hive of the birth
	// star, makes the fleet launch, its drones come out and destroy the lancer, and once the fight is
	// long over they dock and the fleet goes back into the mecha.
	[Fact]
	public void MechaSpaceFleetLaunchesAndItsDronesKillALancer()
	{
		Play.NewGame(true);
		SpaceSector sector = GameMain.data.spaceSector;
		GameHistoryData history = GameMain.data.history;
		history.UnlockTechFunction(79, 1.0, 1);
		history.UnlockTechFunction(80, 3.0, 1);
		CombatModuleComponent module = GameMain.mainPlayer.mecha.spaceCombatModule;
		GameMain.mainPlayer.mecha.fighterStorage.AddItem(5111, 2, 0, out int _);
		Play.Frames(60);
		Assert.Equal(2, module.moduleFleets[0].fighterCount);
		Assert.Equal(0, module.moduleFleets[0].fleetId);

		EnemyDFHiveSystem hive = sector.TryCreateNewHive(GameMain.localStar);
		VectorLF3 upos = GameMain.mainPlayer.uPosition + (GameMain.mainPlayer.uPosition - GameMain.localPlanet.uPosition).normalized * 2000.0;
		sector.InverseTransformToAstro_ref(hive.hiveAstroId, ref upos, out VectorLF3 lpos);
		int lancer = sector.CreateEnemyFinal(null, 8113, hive.hiveAstroId, lpos, Quaternion.identity);

		Assert.True(Play.Until(() => module.moduleFleets[0].fleetId > 0, 60), "the fleet did not launch");
		Assert.True(Play.Until(() => sector.combatSpaceSystem.units.count == 2, 60), "the drones did not come out");
		Assert.True(sector.enemyPool[lancer].id == lancer, "the lancer was gone before the drones came");
		Assert.True(Play.Until(() => sector.enemyPool[lancer].id == 0, 1800), "the lancer was not destroyed");
		Assert.True(Play.Until(() => module.moduleFleets[0].fleetId == 0, 1800), "the fleet did not come back");
		Assert.Equal(0, sector.combatSpaceSystem.units.count);
		Assert.Equal(0, sector.combatSpaceSystem.fleets.count);
		Assert.Equal(2, module.moduleFleets[0].fighterCount);
	}
}
