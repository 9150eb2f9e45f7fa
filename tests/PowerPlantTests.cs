// The power network's other buildings and the fractionator, placed as the build tools place them:
// a thermal plant burning fuel, an accumulator storing surplus, a fractionator on a belt loop.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class PowerPlantTests
{
	// A thermal plant fed coal as an inserter feeds it powers an assembler through a pole, and burns the coal.
	[Fact]
	public void ThermalPlantPowersAMachineAndBurnsFuel()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		int plant = Site.Build(2204, Site.Spot(30, 30));
		Site.Build(2201, Site.Spot(34, 30));
		int assembler = Site.Build(2303, Site.Spot(39, 30), 5);
		Assert.True(plant > 0 && assembler > 0);
		PowerSystem power = f.powerSystem;
		int gen = f.entityPool[plant].powerGenId;
		int net = power.consumerPool[f.entityPool[assembler].powerConId].networkId;
		Assert.True(net > 0);
		Assert.Equal(net, power.genPool[gen].networkId);
		Play.Frames(10);
		Assert.Equal(0f, power.networkServes[net]);

		Assert.True(Play.Feed(f, plant, 1006, 2));
		Assert.True(Play.Feed(f, assembler, 1101, 4));
		Assert.True(Play.Until(() => f.factorySystem.assemblerPool[f.entityPool[assembler].assemblerId].produced[0] > 0, 1200));
		Assert.True(power.genPool[gen].fuelCount < 2);
		Assert.Equal(1006, power.genPool[gen].curFuelId);
		Assert.True(power.genPool[gen].generateCurrentTick > 0);
	}

	// An accumulator takes the surplus while the plant burns, and powers the network once the fuel is gone.
	[Fact]
	public void AccumulatorChargesThenPowersInDeficit()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		int plant = Site.Build(2204, Site.Spot(30, 30));
		int acc = Site.Build(2206, Site.Spot(30, 34));
		Site.Build(2201, Site.Spot(34, 30));
		int assembler = Site.Build(2303, Site.Spot(39, 30), 5);
		PowerSystem power = f.powerSystem;
		int gen = f.entityPool[plant].powerGenId;
		int accId = f.entityPool[acc].powerAccId;
		int net = power.consumerPool[f.entityPool[assembler].powerConId].networkId;
		Assert.Equal(net, power.accPool[accId].networkId);

		Assert.True(Play.Feed(f, plant, 1006, 1));
		Assert.True(Play.Until(() => power.genPool[gen].fuelCount == 0 && power.genPool[gen].fuelEnergy == 0, 6000), "the coal did not burn out");
		long stored = power.accPool[accId].curEnergy;
		Assert.True(stored > 0, "the accumulator took no surplus");
		Play.Frames(60);
		Assert.True(power.accPool[accId].curEnergy < stored);
		Assert.Equal(1f, power.networkServes[net]);
	}

	// Two separate networks, each served by its own plant, add only their own draw to the energy consumed.
	[Fact]
	public void EnergyConsumedCountsEachNetworkOnce()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		PowerSystem power = f.powerSystem;
		int[] assemblers = new int[2];
		for (int i = 0; i < 2; i++)
		{
			int plant = Site.Build(2204, Site.Spot(30, 30 + 40 * i));
			Site.Build(2201, Site.Spot(34, 30 + 40 * i));
			assemblers[i] = Site.Build(2303, Site.Spot(39, 30 + 40 * i), 5);
			Assert.True(Play.Feed(f, plant, 1006, 2));
		}
		int[] cons = { f.entityPool[assemblers[0]].powerConId, f.entityPool[assemblers[1]].powerConId };
		Assert.NotEqual(power.consumerPool[cons[0]].networkId, power.consumerPool[cons[1]].networkId);
		Play.Frames(10);
		FactoryProductionStat stat = GameMain.statistics.production.factoryStatPool[f.index];
		long tick0 = GameMain.gameTick;
		long used0 = stat.energyConsumption;
		Play.Frames(30);
		long perTick = power.consumerPool[cons[0]].requiredEnergy + power.consumerPool[cons[1]].requiredEnergy;
		Assert.True(perTick > 0);
		Assert.Equal((GameMain.gameTick - tick0) * perTick, stat.energyConsumption - used0);
	}

	// An exchanger set to discharge opens a full accumulator into the network and powers a machine with no generator.
	[Fact]
	public void ExchangerDischargesFullAccumulators()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		int exc = Site.Build(2209, Site.Spot(30, 30));
		Site.Build(2201, Site.Spot(34, 30));
		int assembler = Site.Build(2303, Site.Spot(39, 30), 5);
		PowerSystem power = f.powerSystem;
		int excId = f.entityPool[exc].powerExcId;
		power.excPool[excId].SetFullCount(2, 0);
		power.excPool[excId].targetState = -1f;
		Assert.True(Play.Feed(f, assembler, 1101, 4));
		Assert.True(Play.Until(() => f.factorySystem.assemblerPool[f.entityPool[assembler].assemblerId].produced[0] > 0, 1200));
		Assert.Equal(1, power.excPool[excId].fullCount);
		Assert.Equal(1, power.excPool[excId].emptyCount);
		Assert.True(power.excPool[excId].currPoolEnergy < LDB.items.Select(2207).HeatValue);
	}

	// An artificial star built in the running game takes its item's sub id (11), and burning
	// antimatter it counts in the capacity by sub id before any reload.
	[Fact]
	public void ArtificialStarCountsUnderItsSubId()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		int star = Site.Build(2210, Site.Spot(30, 30));
		Assert.True(star > 0);
		PowerSystem power = f.powerSystem;
		Assert.Equal(11, power.genPool[f.entityPool[star].powerGenId].subId);
		Assert.True(Play.Feed(f, star, 1803, 1));
		Assert.True(Play.Until(() => power.currentGeneratorCapacities[11] > 0, 60), "the artificial star's capacity was not counted under its sub id");
	}

	// A solar panel under the sun gives its power scaled by the planet's light; one on the night side gives none.
	[Fact]
	public void SolarPanelFollowsTheSun()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		PlanetData planet = GameMain.localPlanet;
		Vector3 sun = planet.runtimeLocalSunDirection.normalized;
		float r = planet.realRadius + 0.2f;
		int day = Site.Build(2205, sun * r);
		int night = Site.Build(2205, -sun * r);
		Play.Frames(61);
		PowerGeneratorComponent[] gens = f.powerSystem.genPool;
		Assert.Equal((long)(planet.luminosity * 6000f), gens[f.entityPool[day].powerGenId].capacityCurrentTick);
		Assert.Equal(0L, gens[f.entityPool[night].powerGenId].capacityCurrentTick);
	}

	// A fractionator fed hydrogen from a belt line that its fluid output feeds again turns some into deuterium.
	[Fact]
	public void FractionatorMakesDeuterium()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		Site.Build(2203, Site.Spot(14, 0));
		Vector3 at = Site.Spot(20, 0);
		int fracPre = Site.Prebuild(2314, at);
		Vector2[] loop = { new(20, 2), new(21.5f, 2), new(23, 2), new(23, 0.5f), new(23, -1), new(23, -2), new(21.5f, -2), new(20, -2) };
		int[] loopPre = new int[loop.Length];
		for (int i = 0; i < loop.Length; i++)
		{
			loopPre[i] = Site.Prebuild(2001, Site.Spot(loop[i].x, loop[i].y));
			if (i > 0)
			{
				f.WriteObjectConn(-loopPre[i - 1], 0, true, -loopPre[i], 1);
			}
		}
		Vector2[] outLine = { new(18.5f, 0), new(17, 0) };
		int[] outPre = new int[outLine.Length];
		for (int i = 0; i < outLine.Length; i++)
		{
			outPre[i] = Site.Prebuild(2001, Site.Spot(outLine[i].x, outLine[i].y));
			if (i > 0)
			{
				f.WriteObjectConn(-outPre[i - 1], 0, true, -outPre[i], 1);
			}
		}
		f.WriteObjectConn(-loopPre[loop.Length - 1], 0, true, -fracPre, 0);
		f.WriteObjectConn(-fracPre, 1, true, -outPre[0], 1);
		f.WriteObjectConn(-fracPre, 2, true, -loopPre[0], 1);
		int frac = Site.Finish(fracPre, at);
		int[] loopIds = new int[loop.Length];
		for (int i = 0; i < loop.Length; i++)
		{
			loopIds[i] = Site.Finish(loopPre[i], Site.Spot(loop[i].x, loop[i].y));
		}
		int[] outIds = new int[outLine.Length];
		for (int i = 0; i < outLine.Length; i++)
		{
			outIds[i] = Site.Finish(outPre[i], Site.Spot(outLine[i].x, outLine[i].y));
		}
		int fracId = f.entityPool[frac].fractionatorId;
		Assert.True(fracId > 0);

		int head = f.entityPool[loopIds[0]].beltId;
		int put = 0;
		Play.Until(() =>
		{
			if (f.cargoTraffic.TryInsertItemAtHead(head, 1120, 4, 0))
			{
				put += 4;
			}
			return put >= 60;
		}, 1200);
		Assert.True(put >= 60);
		int tail = f.entityPool[outIds[outIds.Length - 1]].beltId;
		Assert.True(Play.Until(() => f.cargoTraffic.GetItemIdAtRear(tail) == 1121, 7200), "no deuterium left the fractionator");
		FractionatorComponent c = f.factorySystem.fractionatorPool[fracId];
		Assert.Equal(1120, c.fluidId);
		Assert.True(c.fluidOutputTotal > c.productOutputTotal);
	}

	// A fractionator window opened before any fluid came puts hydrogen from the hand into the fluid
	// slot once hydrogen has reached the machine.
	[Fact]
	public void FractionatorWindowTakesTheFluidThatCameAfterItOpened()
	{
		Play.NewGame();
		PlanetFactory f = Site.factory;
		Player player = GameMain.mainPlayer;
		Vector3 at = Site.Spot(8, 0);
		Vector3 beltAt = Site.Spot(8, -2);
		int fracPre = Site.Prebuild(2314, at);
		int beltPre = Site.Prebuild(2001, beltAt);
		f.WriteObjectConn(-beltPre, 0, true, -fracPre, 0);
		int frac = Site.Finish(fracPre, at);
		int belt = Site.Finish(beltPre, beltAt);
		int fracId = f.entityPool[frac].fractionatorId;
		UIFractionatorWindow window = UIRoot.instance.uiGame.fractionatorWindow;
		player.controller.actionInspect.SetInspectee(EObjectType.Entity, frac);
		Assert.True(Play.Until(() => window.active, 60), "the window did not open");
		Assert.True(f.cargoTraffic.TryInsertItemAtHead(f.entityPool[belt].beltId, 1120, 4, 0));
		Assert.True(Play.Until(() => f.factorySystem.fractionatorPool[fracId].fluidId == 1120, 600), "no hydrogen reached the fractionator");
		player.package.AddItem(1120, 5, 0, out int _);
		player.SetHandItems(1120, 5, System.Array.FindIndex(player.package.grids, g => g.itemId == 1120));
		Play.Frames(1);
		window.oriProductButton.OnPointerClick(Play.leftClick);
		Assert.Equal(5, f.factorySystem.fractionatorPool[fracId].fluidOutputCount);
		Assert.Equal(0, player.inhandItemCount);
	}
}
