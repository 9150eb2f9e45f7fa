// The orbital collector: built on a gas giant's equator, it gathers the planet's gases into its slots.
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class CollectorTests
{
	// A collector built on the equator of the birth star's gas giant takes the giant's gases into its
	// slots, offered to other planets, each at its share of the giant's rate (8 times it, less the heat
	// it burns), with no power grid on the giant.
	[Fact]
	public void ACollectorGathersTheGiantsGases()
	{
		Play.NewGame();
		PlanetData giant = GameMain.localPlanet.star.planets.First(p => p.type == EPlanetType.Gas);
		Assert.NotEmpty(giant.gasItems);
		PlanetFactory f = GameMain.data.GetOrCreateFactory(giant);
		// On the equator, lifted as the build tool lifts what it places on a gas giant.
		Vector3 pos = new Vector3(giant.realRadius * 1.025f, 0f, 0f);
		StationComponent c = f.transport.stationPool[f.entityPool[Site.BuildOn(f, 2105, pos)].stationId];
		Assert.True(c.isCollector && c.gid > 0);
		Assert.Equal(giant.gasItems, c.collectionIds);
		Assert.All(c.storage, s => Assert.Equal(ELogisticStorage.Supply, s.remoteLogic));
		Assert.InRange(c.collectionPerTick[0] * 60.0, giant.gasSpeeds[0] * 8 * 0.1, giant.gasSpeeds[0] * 8);

		Play.Frames(1200);
		for (int i = 0; i < giant.gasItems.Length; i++)
		{
			Assert.Equal(giant.gasItems[i], c.storage[i].itemId);
			Assert.InRange(c.storage[i].count, (int)(c.collectionPerTick[i] * 1200) - 2, (int)(c.collectionPerTick[i] * 1200) + 2);
		}
		Assert.True(c.storage[0].count > 0);
	}
}
