// Building on a planet: a placed prebuild is built by the mecha's construction drones.
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class BuildingTests
{
	[Fact]
	public void MechaDronesBuildAPlacedBuilding()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		UnityEngine.Vector3 at = Site.Spot(3, 3);
		int prebuild = Site.Prebuild(2101, at);
		Assert.True(prebuild > 0);
		Assert.True(Play.Until(() => f.prebuildPool[prebuild].id == 0, 3600), "the drones did not build it");
		int box = 0;
		for (int i = 1; i < f.entityCursor; i++)
		{
			if (f.entityPool[i].id == i && f.entityPool[i].pos == at)
			{
				box = i;
			}
		}
		Assert.True(box > 0);
		Assert.True(f.entityPool[box].storageId > 0);
	}
}
