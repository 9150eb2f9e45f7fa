// The Dyson swarm: sails put on an orbit of the local star generate power and expire on time.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class DysonTests
{
	[Fact]
	public void SailsGenerateAndExpire()
	{
		Play.NewGame();
		DysonSphere sphere = Site.factory.CheckOrCreateDysonSphere();
		float radius = sphere.minOrbitRadius * 2f;
		sphere.QuerySwarmRadius(ref radius);
		int orbit = sphere.swarm.NewOrbit(radius, Quaternion.identity);
		Assert.True(orbit > 0);

		long now = GameMain.gameTick;
		for (int i = 0; i < 10; i++)
		{
			sphere.swarm.AddSolarSail(default(DysonSail), orbit, i < 4 ? now + 60 : now + 100000);
		}
		Assert.Equal(10, sphere.swarm.SailCountOnOrbit(orbit));
		Play.Frames(5);
		Assert.True(sphere.energyGenCurrentTick > 0);

		Play.Until(() => GameMain.gameTick > now + 120);
		Assert.Equal(6, sphere.swarm.sailCount);
		Assert.Equal(6, sphere.swarm.SailCountOnOrbit(orbit));
	}
}
