// Start: the host's frame loop brings the program up; a new game and a saved game load through GameLoader and run.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class StartTests
{
	// The scene comes up, a new game started as the galaxy-select screen starts one
	// loads through GameLoader, and its ticks run with the frames (the game's clock waits for the
	// opening to land).
	[Fact]
	public void NewGameLoadsAndTicks()
	{
		Play.Boot();
		Assert.NotNull(DSPGame.achievementSystem);
		Assert.NotNull(DSPGame.milkyWayWebClient);

		GameDesc desc = new GameDesc();
		desc.galaxySeed = 1234;
		desc.starCount = 8;
		DSPGame.StartGame(desc);
		Assert.True(Play.Until(() => GameMain.isRunning), "the new game did not start");
		long tick = GameMain.onceGameTick;
		Play.Frames(30);
		Assert.True(GameMain.onceGameTick >= tick + 20);
		Assert.Equal(1234, GameMain.data.gameDesc.galaxySeed);
		Assert.Empty(Play.startFaults);
	}

	// A save written by the running game starts through DSPGame.StartGame(file) the same way,
	// at the tick, with the galaxy, the buildings, their contents and settings and the power
	// network it was saved with.
	[Fact]
	public void SavedGameLoadsWithItsFactoryAndTicks()
	{
		Play.NewGame();
		Play.Frames(30);
		UnityEngine.Vector3 at = Site.Spot(-6, 0);
		int box = Site.Build(2101, at);
		Site.factory.InsertIntoStorage(box, 1101, 50, 0, out int _);
		Site.Build(2203, Site.Spot(0, 0));
		int assembler = Site.Build(2303, Site.Spot(5, 0), 5);
		Play.Frames(5);
		Assert.True(GameSave.SaveCurrentGame("start-test"));
		long saved = GameMain.gameTick;

		DSPGame.StartGame("start-test");
		Assert.True(Play.Until(() => GameMain.isRunning), "the saved game did not start");
		Assert.InRange(GameMain.gameTick, saved, saved + 2);
		Assert.Equal(1234, GameMain.data.gameDesc.galaxySeed);
		PlanetFactory f = Site.factory;
		Assert.Equal(at, f.entityPool[box].pos);
		Assert.Equal(50, f.factoryStorage.storagePool[f.entityPool[box].storageId].GetItemCount(1101));
		Assert.Equal(5, f.factorySystem.assemblerPool[f.entityPool[assembler].assemblerId].recipeId);
		Play.Frames(5);
		PowerSystem power = f.powerSystem;
		int net = power.consumerPool[f.entityPool[assembler].powerConId].networkId;
		Assert.True(net > 0 && power.netPool[net].energyCapacity > 0, "the assembler lost its power");
		long tick = GameMain.gameTick;
		Play.Frames(10);
		Assert.True(GameMain.gameTick > tick);
	}
}
