// What the Dark Fog goes by on the ground: the player's crafts in the factory's hash of moving objects
// where they fly, and a building's rough size in the threat it poses to a unit.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

// Its collection's name places it with the combat game's tests, after the peaceful ones (see LastOrderer).
[Collection("CraftHashTests with the CombatDamageTests")]
public class CraftHashTests
{
	// Whether the hash holds the packed object within a few metres of pos, read as the turrets' searches read it.
	static bool Hashed(HashSystem hash, int packed, Vector3 pos)
	{
		bool found = false;
		hash.ClearActiveBuckets();
		hash.GetBucketIdxesInArea(pos, 3f);
		for (int k = 0; k < hash.activeBucketsCount; k++)
		{
			int bucket = hash.activeBuckets[k];
			for (int j = 0; j < hash.bucketCursors[bucket]; j++)
			{
				found |= hash.hashPool[hash.bucketOffsets[bucket] + j] == packed;
			}
		}
		hash.ClearActiveBuckets();
		return found;
	}

	// The mecha's construction drone that flies out to a building site is in the hash of moving
	// objects where it is, once it is far from where it set out, until it is taken away.
	[Fact]
	public void FlyingDroneIsHashedWhereItIs()
	{
		Play.NewGame(true);
		PlanetFactory f = Site.factory;
		Vector3 start = GameMain.mainPlayer.position;
		Site.Prebuild(2101, Site.Spot(60f, 0f));
		int craftId = 0;
		Assert.True(Play.Until(() =>
		{
			for (int i = 1; i < f.craftCursor; i++)
			{
				if (f.craftPool[i].id == i && f.craftPool[i].droneId > 0 && ((Vector3)f.craftPool[i].pos - start).magnitude > 30f)
				{
					craftId = i;
					return true;
				}
			}
			return false;
		}, 1200), "no drone flew out");
		Vector3 pos = (Vector3)f.craftPool[craftId].pos;
		Assert.True(Hashed(f.hashSystemDynamic, 6 << 28 | craftId, pos), "the drone is not hashed where it flies");

		// Back home, the drone is taken away, and out of the hash with it.
		Assert.True(Play.Until(() => f.craftPool[craftId].id != craftId, 1800), "the drone did not come home");
		Assert.False(Hashed(f.hashSystemDynamic, 6 << 28 | craftId, pos), "the drone gone is still hashed");
	}

	// A battlefield analysis base's drones, waiting at the base, are in the hash of moving objects
	// again after the game is saved and loaded.
	[Fact]
	public void SavedBaseDronesAreHashedAgain()
	{
		Play.NewGame(true);
		Site.Build(3010, Site.Spot(-300f, 8f));
		Assert.True(GameSave.SaveCurrentGame("craft-hash-test"));

		DSPGame.StartGame("craft-hash-test");
		Assert.True(Play.Until(() => GameMain.isRunning), "the saved game did not start");
		PlanetFactory f = Site.factory;
		int drones = 0;
		for (int i = 1; i < f.craftCursor; i++)
		{
			if (f.craftPool[i].id == i && f.craftPool[i].droneId > 0)
			{
				drones++;
				Assert.True(Hashed(f.hashSystemDynamic, 6 << 28 | i, (Vector3)f.craftPool[i].pos), "a loaded drone is not hashed");
			}
		}
		Assert.True(drones > 0, "the base has no drones");
	}

	// How much a unit hates the building, as its sensing of the ground gave it.
	static int Hatred(ref HatredList hatred, int entityId)
	{
		HatredTarget[] list = { hatred.max, hatred.h1, hatred.h2, hatred.h3, hatred.h4, hatred.h5, hatred.h6, hatred.min };
		foreach (HatredTarget t in list)
		{
			if (t.objectType == EObjectType.Entity && t.objectId == entityId)
			{
				return t.value;
			}
		}
		return 0;
	}

	// A raider senses a lab (4 m wide and high) as a greater threat than a slim tesla tower at the
	// same distance.
	[Fact]
	public void RaiderFearsTheBiggerBuildingMore()
	{
		Play.NewGame(true);
		PlanetFactory f = Site.factory;
		int lab = Site.Build(2901, Site.Spot(40f, 55f));
		int tower = Site.Build(2201, Site.Spot(40f, -55f));
		Vector3 pos = Site.Spot(40f, 0f);
		int raider = f.CreateEnemyFinal(8128, 0, 0);
		f.enemyPool[raider].pos = pos;
		ref EnemyUnitComponent unit = ref f.enemySystem.units.buffer[f.enemyPool[raider].unitId];
		unit.SensorLogic_Ground(ref f.enemyPool[raider], f, 10000, EAggressiveLevel.Normal);
		Assert.True(Hatred(ref unit.hatred, tower) > 8, "the tower's size adds nothing to its threat");
		Assert.True(Hatred(ref unit.hatred, lab) > Hatred(ref unit.hatred, tower), "the lab is no greater threat than the tower");
	}
}
