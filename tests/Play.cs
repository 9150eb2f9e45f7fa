// Drives the program the way host/ does: the main scene's roots through the Unity stand-in, then frames.
// The scene comes up once per test run, as the program starts once; each test then starts its game the
// way the player does from the menu, which ends the game before it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

namespace Tests;

using Assert = Xunit.Assert;

static class Play
{
	static bool booted;

	// Presses a key for a frame and lets it go.
	public static void Key(KeyCode key)
	{
		Engine.PressKey(key);
		Play.Frames(1);
		Engine.ReleaseKey(key);
		Play.Frames(1);
	}

	// The pointer data of a single left click, as a UI element's pointer handlers receive it.
	public static readonly PointerEventData leftClick = new PointerEventData { button = PointerEventData.InputButton.Left, clickCount = 1 };

	// Points the mouse at a point in the world and clicks there: the button is held and let go over
	// two frames each, as the game reads it on its ticks and the click and paste tools act on the release.
	public static void ClickInWorld(Vector3 world)
	{
		Engine.MoveMouse(Camera.main.WorldToScreenPoint(world));
		Play.Frames(3);
		Engine.PressKey(KeyCode.Mouse0);
		Play.Frames(2);
		Engine.ReleaseKey(KeyCode.Mouse0);
		Play.Frames(2);
	}

	// Left-clicks a storage grid's cell by the mouse (50-unit cells from its top left), LeftShift held if shift.
	public static void ClickStorageCell(UIStorageGrid grid, int index, bool shift = false)
	{
		if (shift)
		{
			Engine.PressKey(KeyCode.LeftShift);
		}
		Play.PointAtStorageCell(grid, index);
		grid.OnContentMouseDown(Play.leftClick);
		grid.OnContentMouseUp(Play.leftClick);
		grid.OnContentMouseExit(Play.leftClick);
		if (shift)
		{
			Engine.ReleaseKey(KeyCode.LeftShift);
		}
		Play.Frames(1);
	}

	// Moves the mouse onto a storage grid's cell (50-unit cells from its top left), into the grid, for a frame.
	public static void PointAtStorageCell(UIStorageGrid grid, int index)
	{
		Vector3 cell = new Vector3((index % grid.colCount + 0.5f) * 50f, -(index / grid.colCount + 0.5f) * 50f, 0f);
		Engine.MoveMouse(UIRoot.WorldToScreenPoint(grid.contentRect.TransformPoint(cell)));
		grid.OnContentMouseEnter(Play.leftClick);
		Play.Frames(1);
	}

	// Left-clicks a picker's icon cell by the mouse (46-unit cells) for a grid index page*1000 + row*100 + column.
	public static void ClickIconCell(RawImage grid, int gridIndex)
	{
		Play.PointAtIconCell(grid, gridIndex);
		grid.rectTransform.GetComponent<EventTrigger>().OnPointerDown(Play.leftClick);
		Play.Frames(1);
	}

	// Moves the mouse onto that icon cell, into the grid, for a frame.
	public static void PointAtIconCell(RawImage grid, int gridIndex)
	{
		RectTransform rect = grid.rectTransform;
		Vector3 cell = new Vector3((gridIndex % 100 - 0.5f) * 46f, -(gridIndex / 100 % 10 - 0.5f) * 46f, 0f);
		Engine.MoveMouse(UIRoot.WorldToScreenPoint(rect.TransformPoint(cell)));
		rect.GetComponent<EventTrigger>().OnPointerEnter(Play.leftClick);
		Play.Frames(1);
	}

	// Runs the action with every error logged meanwhile collected, and fails on any.
	public static void WithoutFaults(System.Action action)
	{
		List<string> faults = new List<string>();
		Application.LogCallback log = (condition, stack, type) =>
		{
			if ((type == LogType.Error || type == LogType.Exception) && faults.Count < 10)
			{
				faults.Add(condition + "\n" + stack);
			}
		};
		Application.logMessageReceived += log;
		try
		{
			action();
		}
		catch (System.Exception e)
		{
			faults.Insert(0, e.Message + "\n" + e.StackTrace);
		}
		finally
		{
			Application.logMessageReceived -= log;
		}
		Assert.True(faults.Count == 0, string.Join("\n----\n", faults));
	}

	// Brings the scene up as host/Program does, with its first frames run (Awake, Start, the main menu).
	public static void Boot()
	{
		if (Play.booted && !Engine.quitRequested)
		{
			return;
		}
		Engine.Reset();
		Engine.frameDeltaTime = 1f / 60f;
		Program.LoadScene();
		Play.Frames(5);
		Play.BehindTheLicenceCheck();
		Play.booted = true;
	}

	// The launch splash's loading that follows its licence check (JalveVel.PreloadThread), which a
	// machine without a Steam account never passes: the tests begin where a licensed start would
	// stand. A step that fails is kept for the start test to report, so that the jobs that do not
	// need it still run.
	public static readonly List<string> startFaults = new List<string>();

	static void BehindTheLicenceCheck()
	{
		Play.Step("RandomTable.Init", RandomTable.Init);
		Play.Step("achievementSystem.Start", DSPGame.achievementSystem.Start);
		Play.Step("propertySystem.Start", DSPGame.propertySystem.Start);
		DSPGame.milkyWayWebClient.started = true;
		Play.Step("the planets' and models' tables", () =>
		{
			ThemeProto[] themes = LDB.themes.dataArray;
			ThemeProto.themeIds = themes.Select(t => t.ID).ToArray();
			Play.Each(themes, t => t.Preload());
			Play.Each(LDB.models.dataArray, m => m.Preload());
			Play.Each(LDB.veges.dataArray, v => v.Preload());
			Play.Each(LDB.veins.dataArray, v => v.Preload());
		});
		Play.Step("the items', recipes' and techs' tables", () =>
		{
			ItemProto.itemProtoById = new ItemProto[12000];
			ItemProto[] items = LDB.items.dataArray;
			for (int i = 0; i < items.Length; i++)
			{
				items[i].Preload(i);
			}
			Play.Each(LDB.enemies.dataArray, e => e.Preload());
			Play.Each(LDB.fleets.dataArray, f => f.Preload());
			RecipeProto[] recipes = LDB.recipes.dataArray;
			for (int i = 0; i < recipes.Length; i++)
			{
				recipes[i].Preload(i);
			}
			Play.Each(LDB.techs.dataArray, t => t.Preload());
			ItemProto.InitFuelNeeds();
			ItemProto.InitTurretNeeds();
			ItemProto.InitFluids();
			ItemProto.InitTurrets();
			ItemProto.InitEnemyDropTables();
			ItemProto.InitItemIds();
			ItemProto.InitItemIndices();
			ItemProto.InitMechaMaterials();
			ItemProto.InitFighterIndices();
			ModelProto.InitMaxModelIndex();
			ModelProto.InitModelIndices();
			ModelProto.InitModelOrders();
			RecipeProto.InitFractionatorNeeds();
		});
		Play.Step("RaycastLogic.LoadStatic", RaycastLogic.LoadStatic);
		Play.Step("the signals' and sounds' tables", () =>
		{
			Play.Each(LDB.techs.dataArray, t => t.Preload2());
			Play.Each(LDB.signals.dataArray, s => s.Preload());
			Play.Each(LDB.audios.dataArray, a => a.Preload());
		});
		Play.Step("AudioData.LoadStatic", AudioData.LoadStatic);
		Play.Step("the music's, tips' and effects' tables", () =>
		{
			Play.Each(LDB.MIDIs.dataArray, m => m.Preload());
			Play.Each(LDB.advisorTips.dataArray, t => t.Preload());
			Play.Each(LDB.effectEmitters.dataArray, e => e.Preload());
		});
		Play.Step("VFEffectEmitter.Init", VFEffectEmitter.Init);
		Play.Step("DysonSphereSegmentRenderer.LoadStatic", DysonSphereSegmentRenderer.LoadStatic);
		Play.Step("the other tables", () =>
		{
			Play.Each(LDB.prompts.dataArray, p => p.text = Localization.Translate(p.Text));
			Play.Each(LDB.tutorial.dataArray, t => t.Preload());
			Play.Each(LDB.achievements.dataArray, a => a.Preload());
			Play.Each(LDB.milestones.dataArray, m => m.Preload());
			Play.Each(LDB.journalPatterns.dataArray, j => j.Preload());
			Play.Each(LDB.doodads.dataArray, d => d.Preload());
			DoodadProto.InitMaxProtoId();
			CosmicMessageProto.InitMaxProtoId();
		});
	}

	static void Each<T>(T[] protos, Action<T> preload)
	{
		foreach (T proto in protos)
		{
			preload(proto);
		}
	}

	static void Step(string name, Action step)
	{
		try
		{
			step();
		}
		catch (Exception e)
		{
			Play.startFaults.Add(name + ": " + e.GetType().Name + " " + e.Message + " at " + e.StackTrace?.Split('\n')[0].Trim());
		}
	}

	public static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
		{
			Engine.RunFrame();
		}
	}

	// Runs frames until the condition holds; false when it still does not after the given number.
	public static bool Until(Func<bool> done, int maxFrames = 600)
	{
		for (int i = 0; i < maxFrames; i++)
		{
			if (done())
			{
				return true;
			}
			Engine.RunFrame();
		}
		return done();
	}

	// Runs frames until the condition holds, for what waits on the network: at most the given seconds.
	public static bool UntilSeconds(Func<bool> done, double seconds)
	{
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		while (clock.Elapsed.TotalSeconds < seconds)
		{
			if (done())
			{
				return true;
			}
			Engine.RunFrame();
			System.Threading.Thread.Sleep(1);
		}
		return done();
	}

	// Hands items to a building the way an inserter does, a little each tick, until all are taken.
	public static bool Feed(PlanetFactory factory, int entityId, int itemId, int count)
	{
		return Play.Until(() =>
		{
			count -= factory.InsertInto(entityId, 0, itemId, (byte)System.Math.Min(count, 4), 0, out byte _);
			return count <= 0;
		}, 600);
	}

	// In a combat game just started, the player sails 300 units before the Dark Fog communicator along the
	// camera's view, moved aside to the left by the given distance; returns the communicator's message index.
	public static int SailBeforeTheCommunicator(double aside)
	{
		CosmicMessageManager manager = GameMain.gameScenario.cosmicMessageManager;
		int index = System.Array.FindIndex(manager.messages, m => m.protoId != 0 && m.doodadProtoId == DoodadProto.kDFCommunicatorID);
		Player player = GameMain.mainPlayer;
		player.movementState = EMovementState.Sail;
		player.uPosition = manager.messages[index].uPosition + new VectorLF3(0, 0, 300);
		Assert.True(Play.Until(() => GameMain.localPlanet == null, 120), "the player did not leave the planet");
		Vector3 forward = Camera.main.transform.forward;
		Vector3 right = Camera.main.transform.right;
		player.uPosition = manager.messages[index].uPosition - new VectorLF3(forward.x, forward.y, forward.z) * 300.0 - new VectorLF3(right.x, right.y, right.z) * aside;
		Play.Frames(3);
		return index;
	}

	// A new game started as the galaxy-select screen starts one with the opening cut-scene off
	// (the player stands on the birth planet), run until it plays.
	public static void NewGame(bool combat = false, bool sandbox = false)
	{
		Play.Boot();
		GameDesc desc = new GameDesc();
		desc.galaxySeed = 1234;
		desc.starCount = 8;
		desc.isPeaceMode = !combat;
		desc.isSandboxMode = sandbox;
		DSPGame.StartGameSkipPrologue(desc);
		Assert.True(Play.Until(() => GameMain.isRunning), "the new game did not start");
	}
}

// The Milky Way upload runs first, before any save has used up the client's upload interval; the
// combat game (the only one with the Dark Fog) after the peaceful ones; the tests that end the
// program after all others.
public class LastOrderer : ITestCollectionOrderer
{
	public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
	{
		return testCollections.OrderBy(c => c.DisplayName.Contains("MilkyWayTests") ? 0 : c.DisplayName.Contains("CombatDamageTests") || c.DisplayName.Contains("DarkFogGroundTests") ? 2 : c.DisplayName.Contains("EndTests") ? 3 : 1);
	}
}
