/*
 * Decides when to show tutorial tips and runs two debug inspectors. TutorialLogic builds one
 * determinator per tutorial table row by reflection, plus three extra ones for research, sailing
 * and flight. It ticks them all every game tick and passes build and recipe-copy events to the
 * ones that subscribed. Each determinator tests its condition and then either shows a tip at once
 * through the game UI or queues a TutorialPopupDesc, whose seconds count down once every 60 ticks
 * before it is shown. DebugFactoryData and DebugGameData copy the hovered factory object and the
 * galaxy and factory state into serialized fields every frame.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class TOR_Ex_FlightMode : TutorialDeterminator
{
	public float lowResearchSpeedTime;

	public int lowResearchSpeedPops;

	protected override void OnGameTick(long gameTick)
	{
		Player player = gameData.mainPlayer;
		// Runs the thruster check once every 60 ticks. Tick 0 is skipped, since 0 % 60 is also 0.
		if (gameTick % 60L == 0L && gameTick > 0)
		{
			// The tip is queued only while no matching pop is pending and neither key is
			// registered. Key 1000110 is set below once the player has flown, so a player who
			// already flies never gets this tip.
			if (gameData.mainPlayer.mecha.thrusterLevel == 1 && tutorialLogic.NoPopOrder(base.protoId, 2011001) && FunctionNotUsed(2011001) && FunctionNotUsed(1000110))
			{
				string overrideText = "G进行低空飞行";
				// Queues the tip to appear 10 countdown steps later. The feature key is registered
				// at the same moment, so the FunctionNotUsed(2011001) test fails on every later
				// pass and the tip is queued only once.
				tutorialLogic.AddPopOrder(10, base.protoId, 2011001, 0, ref overrideText);
				history.RegFeatureKey(2011001);
			}
		}
		// Unlike the block above, this runs on every tick, so reaching Fly or any later movement
		// state registers the key immediately.
		if (player.movementState >= EMovementState.Fly)
		{
			history.RegFeatureKey(1000110);
		}
	}
}
public class TOR_Ex_ResearchSlow : TutorialDeterminator
{
	public float lowResearchSpeedTime;

	public int lowResearchSpeedPops;

	protected override void OnGameTick(long gameTick)
	{
		// Once feature key 2011002 is registered after the third popup, this whole block is
		// skipped, including the close check at the end.
		if (gameTick % 60L == 0L && gameTick > 0 && history.currentTech > 0 && FunctionNotUsed(2011002))
		{
			string overrideText = "G研究速度过慢";
			// The game's measure of research throughput; the name suggests hashes over 10 frames.
			// The thresholds below compare against it.
			int techHashedFor10Frames = GameMain.statistics.techHashedFor10Frames;
			if (lowResearchSpeedPops < 3)
			{
				TechProto techProto = LDB.techs.Select(history.currentTech);
				// Only slow research on large lab techs counts, meaning those needing at least
				// 72000 hashes.
				if (techProto != null && techProto.IsLabTech && techProto.HashNeeded >= 72000)
				{
					// Counts one check (60 ticks) for each sample in the slow band 9..19. Values
					// above 25 reset the count. Values from 20 to 25, or below 9, leave it
					// unchanged, so an idle lab neither builds toward the tip nor resets it.
					if (techHashedFor10Frames < 20 && techHashedFor10Frames >= 9)
					{
						lowResearchSpeedTime += 1f;
					}
					else if (techHashedFor10Frames > 25)
					{
						lowResearchSpeedTime = 0f;
					}
					// 300 counted checks set off a popup and start a new count. On the third popup
					// the feature key is registered, so at most three popups appear in a session
					// that began with the key unset.
					if (lowResearchSpeedTime >= 300f)
					{
						PopupTutorialTip(base.protoId, 2011002, 1, ref overrideText);
						lowResearchSpeedTime = 0f;
						lowResearchSpeedPops++;
						if (lowResearchSpeedPops == 3)
						{
							history.RegFeatureKey(2011002);
						}
					}
				}
			}
			// Hides any visible slow-research tip once throughput rises well above the slow band.
			if (techHashedFor10Frames > 50)
			{
				CloseFunctionTip(2011002);
			}
		}
	}
}
public class TOR_Ex_SailSpeedSlow : TutorialDeterminator
{
	public float lowResearchSpeedTime;

	public int lowResearchSpeedPops;

	protected override void OnGameTick(long gameTick)
	{
		if (gameTick % 60L == 0L && gameTick > 0)
		{
			Player player = gameData.mainPlayer;
			// Only applies in space inside a star system: no local planet but a local star.
			if (gameData.localPlanet == null && gameData.localStar != null)
			{
				if (FunctionNotUsed(2011003))
				{
					string overrideText = "G航行速度过慢";
					StarData localStar = gameData.localStar;
					// Starting value for the nearest-planet search. A star with no planets leaves
					// it at 2,400,000, which passes the distance test below.
					double num = 2400000.0;
					for (int i = 0; i < localStar.planetCount; i++)
					{
						PlanetData planet = localStar.planets[i];
						double magnitude = (player.uPosition - planet.uPosition).magnitude;
						if (magnitude < num)
						{
							num = magnitude;
						}
					}
					// Example: nearest planet 5000 away and speed 120 gives a popup; speed 200
					// gives none. The key is registered with the popup, so it shows at most once.
					if (num > 3500.0 && player.uVelocity.magnitude < 180.0)
					{
						PopupTutorialTip(base.protoId, 2011003, 1, ref overrideText);
						history.RegFeatureKey(2011003);
					}
				}
				// The close runs even after the key is registered, so the tip is hidden once speed
				// goes above 350.
				if (player.uVelocity.magnitude > 350.0)
				{
					CloseFunctionTip(2011003);
				}
			}
		}
	}
}
public class TOR_GameSecond : TutorialDeterminator
{
	private int second;

	protected override bool OnInit()
	{
		if (!base.OnInit())
		{
			return false;
		}
		// parameters[0] holds the game second at which the tip fires. Without it, init fails.
		if (parameters != null && parameters.Length >= 1 && gameData != null)
		{
			second = (int)parameters[0];
			return true;
		}
		return false;
	}

	protected override void OnGameTick(long gameTick)
	{
		// gameTick / 60 is treated as elapsed seconds. For example, with second = 30 the first
		// check that passes is at tick 1800.
		if (gameTick % 60L == 0L && gameTick > 0 && (int)(gameTick / 60) >= second && TutorialNotUnlocked(base.protoId))
		{
			PopupTutorialTip(base.protoId);
			Free();
		}
	}
}
public class TOR_LowFuel : TutorialDeterminator
{
	protected override void OnGameTick(long gameTick)
	{
		if (gameTick % 60L == 0L && gameTick > 0)
		{
			Player player = gameData.mainPlayer;
			// Fires when core energy drops below 20% of capacity. For example, 1000 / 10000 = 0.1
			// fires and 3000 / 10000 = 0.3 does not.
			if (player.mecha.coreEnergy / player.mecha.coreEnergyCap < 0.2 && TutorialNotUnlocked(base.protoId))
			{
				string overrideText = "G机甲核心能量不足";
				PopupTutorialTip(base.protoId, base.protoId, 1, ref overrideText);
				Free();
			}
		}
	}
}
public class TOR_OnBuild : TutorialDeterminator
{
	protected override bool OnInit()
	{
		if (!base.OnInit())
		{
			return false;
		}
		// parameters is the list of item ids that trigger this tip, so it must hold at least one.
		if (parameters != null && parameters.Length != 0 && gameData != null)
		{
			return true;
		}
		return false;
	}

	protected override void OnRegEvent()
	{
		// Subscribes to TutorialLogic.onBuild; OnUnregEvent removes the same handler.
		tutorialLogic.onBuild += NotifyOnBuild;
	}

	protected override void OnUnregEvent()
	{
		tutorialLogic.onBuild -= NotifyOnBuild;
	}

	public void NotifyOnBuild(int planetId, int itemId, int entityId)
	{
		// The NoPopOrder check stops a second build from queuing a duplicate while the first order
		// is still counting down.
		if (TutorialNotUnlocked(base.protoId) && tutorialLogic.NoPopOrder(base.protoId))
		{
			bool flag = false;
			// Linear search of the configured item ids for the item just built.
			for (int i = 0; i < parameters.Length; i++)
			{
				if (parameters[i] == itemId)
				{
					flag = true;
					break;
				}
			}
			if (flag)
			{
				// Queues the tip with a 3-step delay, about 3 seconds of 60-tick countdown, then
				// frees this determinator.
				tutorialLogic.AddPopOrder(3, base.protoId);
				Free();
			}
		}
	}
}
public class TOR_RecipeCopyTip : TutorialDeterminator
{
	protected override void OnRegEvent()
	{
		tutorialLogic.onRecipeCopyTip += NotifyOnRecipeCopyTip;
	}

	protected override void OnUnregEvent()
	{
		tutorialLogic.onRecipeCopyTip -= NotifyOnRecipeCopyTip;
	}

	public void NotifyOnRecipeCopyTip()
	{
		// The entity scan below needs a loaded factory on the current planet.
		if (TutorialNotUnlocked(base.protoId) && tutorialLogic.NoPopOrder(base.protoId) && gameData.localPlanet != null && gameData.localPlanet.factoryLoaded)
		{
			int entityCursor = gameData.localPlanet.factory.entityCursor;
			EntityData[] entityPool = gameData.localPlanet.factory.entityPool;
			int num = 0;
			bool flag = false;
			// Starts at 1, matching the id > 0 test used elsewhere for valid entity ids. The loop
			// stops as soon as 20 entities with an assembler component are found, so it does not
			// scan the whole pool.
			for (int i = 1; i < entityCursor; i++)
			{
				if (entityPool[i].assemblerId > 0)
				{
					num++;
					if (num >= 20)
					{
						flag = true;
						break;
					}
				}
			}
			if (flag)
			{
				tutorialLogic.AddPopOrder(1, base.protoId);
				Free();
			}
		}
	}
}
public class TOR_SandboxMode : TutorialDeterminator
{
	protected override bool OnInit()
	{
		if (!base.OnInit())
		{
			return false;
		}
		if (gameData != null)
		{
			return true;
		}
		return false;
	}

	protected override void OnGameTick(long gameTick)
	{
		// Checked on every tick, not every 60th. Once sandbox tools are on, the tip shows right
		// away with color 2.
		if (GameMain.sandboxToolsEnabled && gameTick > 0 && TutorialNotUnlocked(base.protoId))
		{
			string overrideText = null;
			PopupTutorialTip(base.protoId, base.protoId, 2, ref overrideText);
			Free();
		}
	}
}
public class TOR_TechUnlocked : TutorialDeterminator
{
	private int techId;

	private int delay;

	protected override bool OnInit()
	{
		if (!base.OnInit())
		{
			return false;
		}
		// parameters[0] is the tech to watch and parameters[1] is the popup delay in countdown
		// steps.
		if (parameters != null && parameters.Length >= 2 && gameData != null)
		{
			techId = (int)parameters[0];
			delay = (int)parameters[1];
			return true;
		}
		return false;
	}

	protected override void OnGameTick(long gameTick)
	{
		// The NoPopOrder and TutorialNotUnlocked checks keep the tip from being queued again while
		// pending or after it has been shown.
		if (gameTick % 60L == 0L && gameTick > 0 && history.TechUnlocked(techId) && tutorialLogic.NoPopOrder(base.protoId) && TutorialNotUnlocked(base.protoId))
		{
			tutorialLogic.AddPopOrder(delay, base.protoId);
			Free();
		}
	}
}
/// <summary>
/// Base class for all tutorial triggers. It caches the tutorial logic, the history and the game UI
/// on init, and gives helpers that send popups and closes to UITutorialTip.
/// </summary>
public class TutorialDeterminator : DeterminatorBase
{
	public TutorialLogic tutorialLogic;

	public GameHistoryData history;

	public UIGame uiGame;

	protected override bool OnInit()
	{
		// All three references come from global singletons. A subclass that overrides OnInit must
		// call base.OnInit before using history, tutorialLogic or uiGame.
		tutorialLogic = GameMain.gameScenario.tutorialLogic;
		history = gameData.history;
		uiGame = UIRoot.instance.uiGame;
		return true;
	}

	/// <summary>
	/// Drops the cached references; the helpers below cannot be used after this.
	/// </summary>
	protected override void OnFree()
	{
		tutorialLogic = null;
		history = null;
		uiGame = null;
	}

	protected bool TutorialNotUnlocked(int tutorialId)
	{
		return !history.TutorialUnlocked(tutorialId);
	}

	protected bool FunctionNotUsed(int functionId)
	{
		return !history.HasFeatureKey(functionId);
	}

	protected void PopupTutorialTip(TutorialPopupDesc pop)
	{
		uiGame.tutorialTip.PopupTutorialTip(pop.tutorialId, pop.functionId, pop.color, ref pop.overrideText, false);
	}

	/// <summary>
	/// Short form: uses the tutorial id as the function id too, with color 0.
	/// TutorialPopupDesc.SimplePop builds the same pairing, and NoPopOrder(int) looks for it.
	/// </summary>
	protected void PopupTutorialTip(int tutorialId)
	{
		string overrideText = null;
		uiGame.tutorialTip.PopupTutorialTip(tutorialId, tutorialId, 0, ref overrideText, false);
	}

	protected void PopupTutorialTip(int tutorialId, int functionId, int color, ref string overrideText)
	{
		uiGame.tutorialTip.PopupTutorialTip(tutorialId, functionId, color, ref overrideText, false);
	}

	protected void CloseFunctionTip(int functionId)
	{
		uiGame.tutorialTip.CloseFunctionTip(functionId);
	}
}
/// <summary>
/// Owns the tutorial determinators, the event hooks that feed them, and the queue of delayed
/// popups. Init must run before GameTick, and FreeDeterminators expects InitDeterminators to have
/// run.
/// </summary>
public class TutorialLogic
{
	private GameData gameData;

	private GameHistoryData history;

	private UIGame uiGame;

	/// <summary>
	/// Keyed by tutorial proto ID. It also holds determinators whose tutorial was already unlocked;
	/// those are added but never initialized.
	/// </summary>
	private Dictionary<int, TutorialDeterminator> determinators;

	private TOR_Ex_ResearchSlow extraResearchSlow;

	private TOR_Ex_SailSpeedSlow extraSailSpeedSlow;

	private TOR_Ex_FlightMode extraFlightMode;

	/// <summary>
	/// Pending popups. Each entry's seconds field is decremented by UpdatePopOrder once every 60
	/// ticks.
	/// </summary>
	public List<TutorialPopupDesc> popOrders;

	public event Action<int, int, int> onBuild;

	public event Action onRecipeCopyTip;

	public void Init(GameData _gameData)
	{
		gameData = _gameData;
		history = gameData.history;
		uiGame = UIRoot.instance.uiGame;
		popOrders = new List<TutorialPopupDesc>();
		InitDeterminators();
	}

	public void Free()
	{
		FreeDeterminators();
		popOrders.Clear();
		popOrders = null;
		history = null;
		gameData = null;
		uiGame = null;
	}

	public void InitDeterminators()
	{
		determinators = new Dictionary<int, TutorialDeterminator>();
		// Determinator types are looked up by name in the assembly that defines
		// TutorialDeterminator.
		Assembly assembly = Assembly.GetAssembly(typeof(TutorialDeterminator));
		TutorialProto[] dataArray = LDB.tutorial.dataArray;
		for (int i = 0; i < dataArray.Length; i++)
		{
			if (!string.IsNullOrEmpty(dataArray[i].DeterminatorName))
			{
				// CreateInstance returns null when no type has that name. The as-cast gives null
				// for types that are not TutorialDeterminator, and either case is skipped.
				TutorialDeterminator tutorialDeterminator = assembly.CreateInstance(dataArray[i].DeterminatorName) as TutorialDeterminator;
				if (tutorialDeterminator != null)
				{
					// Only tutorials not yet unlocked get initialized, but every created instance
					// is stored so FreeDeterminators can free it. Two table rows with the same ID
					// would make Dictionary.Add throw.
					if (TutorialNotUnlocked(dataArray[i].ID))
					{
						tutorialDeterminator.Init(gameData, dataArray[i].ID, dataArray[i].DeterminatorParams);
					}
					determinators.Add(dataArray[i].ID, tutorialDeterminator);
				}
			}
		}
		// The three extra triggers are always created, so FreeDeterminators can free them
		// unconditionally. Each is initialized only if its feature key has not been registered
		// yet, and its id is passed to Init.
		extraResearchSlow = new TOR_Ex_ResearchSlow();
		extraSailSpeedSlow = new TOR_Ex_SailSpeedSlow();
		extraFlightMode = new TOR_Ex_FlightMode();
		if (FunctionNotUsed(2011002))
		{
			extraResearchSlow.Init(gameData, 7, null);
		}
		if (FunctionNotUsed(2011003))
		{
			extraSailSpeedSlow.Init(gameData, 12, null);
		}
		if (FunctionNotUsed(2011001))
		{
			extraFlightMode.Init(gameData, 11, null);
		}
	}

	public void FreeDeterminators()
	{
		if (determinators != null)
		{
			// Frees every stored determinator, whether or not it was initialized.
			foreach (KeyValuePair<int, TutorialDeterminator> determinator in determinators)
			{
				determinator.Value.Free();
			}
		}
		extraResearchSlow.Free();
		extraSailSpeedSlow.Free();
		extraFlightMode.Free();
		extraResearchSlow = null;
		extraSailSpeedSlow = null;
		extraFlightMode = null;
		determinators = null;
	}

	public void GameTick(long time)
	{
		// Tick 0 and negative ticks do nothing, which matches the gameTick > 0 guards in the
		// determinators.
		if (time <= 0)
		{
			return;
		}
		foreach (KeyValuePair<int, TutorialDeterminator> determinator in determinators)
		{
			if (determinator.Value != null)
			{
				determinator.Value.GameTick(time);
			}
		}
		extraResearchSlow.GameTick(time);
		extraSailSpeedSlow.GameTick(time);
		extraFlightMode.GameTick(time);
		// The pop queue is advanced after the determinators run, so an order queued in this same
		// 60th tick is counted at once. For example, AddPopOrder(3, id) at tick 60 goes 3→2 at
		// tick 60, 1 at 120, 0 at 180, and shows at 240.
		if (time % 60 == 0L)
		{
			UpdatePopOrder();
		}
	}

	public void NotifyOnBuild(int planetId, int itemId, int entityId)
	{
		// The null check covers the case where no determinator has subscribed.
		if (this.onBuild != null)
		{
			this.onBuild(planetId, itemId, entityId);
		}
	}

	public void NotifyOnRecipeCopyTip()
	{
		if (this.onRecipeCopyTip != null)
		{
			this.onRecipeCopyTip();
		}
	}

	private bool TutorialNotUnlocked(int tutorialId)
	{
		return !history.TutorialUnlocked(tutorialId);
	}

	private bool FunctionNotUsed(int functionId)
	{
		return !history.HasFeatureKey(functionId);
	}

	public void AddPopOrder(int seconds, int tutorialId)
	{
		TutorialPopupDesc tutorialPopupDesc = TutorialPopupDesc.SimplePop(tutorialId);
		tutorialPopupDesc.seconds = seconds;
		popOrders.Add(tutorialPopupDesc);
	}

	/// <summary>
	/// The string reference is stored in the desc. It is passed on by ref when the popup is finally
	/// shown.
	/// </summary>
	public void AddPopOrder(int seconds, int tutorialId, int functionId, int color, ref string overrideText)
	{
		TutorialPopupDesc tutorialPopupDesc = new TutorialPopupDesc(tutorialId, functionId, color);
		tutorialPopupDesc.seconds = seconds;
		tutorialPopupDesc.overrideText = overrideText;
		popOrders.Add(tutorialPopupDesc);
	}

	public void UpdatePopOrder()
	{
		// An entry at zero is shown and removed, and i-- keeps the next entry from being skipped
		// after RemoveAt shifts the list. Other entries lose one step.
		for (int i = 0; i < popOrders.Count; i++)
		{
			if (popOrders[i].seconds == 0)
			{
				popOrders[i].PopupInUI(uiGame.tutorialTip);
				popOrders.RemoveAt(i);
				i--;
			}
			else
			{
				popOrders[i].seconds--;
			}
		}
	}

	/// <summary>
	/// Only matches simple pops whose function id equals the tutorial id, the kind queued by
	/// AddPopOrder(seconds, tutorialId).
	/// </summary>
	public bool NoPopOrder(int tutorialId)
	{
		for (int i = 0; i < popOrders.Count; i++)
		{
			if (popOrders[i].tutorialId == tutorialId && popOrders[i].functionId == tutorialId)
			{
				return false;
			}
		}
		return true;
	}

	public bool NoPopOrder(int tutorialId, int functionId)
	{
		for (int i = 0; i < popOrders.Count; i++)
		{
			if (popOrders[i].tutorialId == tutorialId && popOrders[i].functionId == functionId)
			{
				return false;
			}
		}
		return true;
	}
}
/// <summary>
/// One queued or immediate tutorial popup. seconds is the number of 60-tick countdown steps left
/// before UpdatePopOrder shows it.
/// </summary>
public class TutorialPopupDesc
{
	public int seconds;

	public int tutorialId;

	public int functionId;

	public int color;

	public string overrideText;

	public TutorialPopupDesc(int _tutorialId, int _functionId, int _color)
	{
		seconds = 0;
		tutorialId = _tutorialId;
		functionId = _functionId;
		color = _color;
		overrideText = null;
	}

	public static TutorialPopupDesc SimplePop(int tutorialId)
	{
		return new TutorialPopupDesc(tutorialId, tutorialId, 0);
	}

	public void PopupInUI(UITutorialTip ui)
	{
		ui.PopupTutorialTip(tutorialId, functionId, color, ref overrideText, false);
	}
}
/// <summary>
/// Debug inspector: each frame it copies details of the factory entity or prebuild under the
/// player's cursor into serialized fields for viewing.
/// </summary>
public class DebugFactoryData : MonoBehaviour
{
	[Serializable]
	public struct BeltInfos
	{
		public int id;

		public string output;

		public string back;

		public string left;

		public string right;

		public string path;
	}

	[Serializable]
	public struct FieldGeneratorInfos
	{
		public int id;

		public long energy;

		public double fieldHolding;

		public int totalCnt;
	}

	[Serializable]
	public struct FractionatorInfos
	{
		public int id;

		public float fluidInputCount;

		public float fluidInputCargoCount;

		public float fluidInputStackAve;
	}

	[Serializable]
	public struct InserterInfo
	{
		public int id;

		public int insertTarget;

		public int insertOffset;

		public int pickTarget;

		public int pickOffset;
	}

	[Serializable]
	public struct SplitterInfo
	{
		public int id;

		public int topId;

		public int bottomId;

		public bool inPriority;

		public bool outPriority;

		public int prioritySlotPresets;

		public int outFilter;

		public int outFilterPreset;
	}

	[Serializable]
	public struct StationInfos
	{
		public int id;

		public int gid;
	}

	[Serializable]
	public struct StorageConnInfos
	{
		public int id;

		public int previous;

		public int next;

		public int bottom;

		public int top;

		public bool ok;

		public int bans;

		public int searchStart;

		public int lastFullItem;

		public int lastEmptyItem;
	}

	public int objectId;

	public string proto;

	public string[] conns;

	public string pos;

	public string rot;

	public float alt;

	public string euler;

	public BeltInfos belt;

	public InserterInfo inserter;

	public StorageConnInfos storage;

	public SplitterInfo splitter;

	public StationInfos station;

	public FractionatorInfos fractionator;

	public FieldGeneratorInfos fieldGenerator;

	public bool hasNeeds;

	public int[] needs;

	public int warningId;

	private void Start()
	{
	}

	private void Update()
	{
		// These three info structs are cleared each frame so their fields only show data for a
		// hovered entity that has that component.
		belt = default(BeltInfos);
		storage = default(StorageConnInfos);
		splitter = default(SplitterInfo);
		if (GameMain.localPlanet == null || !GameMain.localPlanet.factoryLoaded)
		{
			return;
		}
		PlayerController controller = GameMain.mainPlayer.controller;
		// Without a raycast result there is nothing to inspect, and the fields set on earlier
		// frames stay as they were.
		if (controller.cmd.raycast == null)
		{
			return;
		}
		PlanetFactory factory = GameMain.localPlanet.factory;
		int[][] entityNeeds = factory.entityNeeds;
		CargoTraffic cargoTraffic = factory.cargoTraffic;
		BeltComponent[] beltPool = cargoTraffic.beltPool;
		InserterComponent[] inserterPool = factory.factorySystem.inserterPool;
		StorageComponent[] storagePool = factory.factoryStorage.storagePool;
		SplitterComponent[] splitterPool = cargoTraffic.splitterPool;
		StationComponent[] stationPool = factory.transport.stationPool;
		_ = factory.cargoTraffic.monitorPool;
		_ = factory.digitalSystem.speakerPool;
		int id = controller.cmd.raycast.castEntity.id;
		int prebuildId = controller.cmd.raycast.castPrebuild.id;
		if (id > 0)
		{
			// Entity ids are stored positive. Prebuilds are stored below as negative ids, the
			// signed form passed to ReadObjectConn.
			objectId = id;
			ItemProto itemProto = LDB.items.Select(factory.entityPool[id].protoId);
			proto = itemProto.ID.ToString() + " : " + itemProto.name;
			hasNeeds = entityNeeds[id] != null;
			needs = entityNeeds[id];
			VectorLF3 pos = factory.entityPool[id].pos;
			Quaternion rot = factory.entityPool[id].rot;
			Vector3 eulerAngles = rot.eulerAngles;
			this.pos = pos.x.ToString("0.0000000") + ", " + pos.y.ToString("0.0000000") + ", " + pos.z.ToString("0.0000000");
			this.rot = rot.x.ToString("0.000000") + ", " + rot.y.ToString("0.000000") + ", " + rot.z.ToString("0.000000") + ", " + rot.w.ToString("0.000000");
			euler = eulerAngles.x.ToString("0.000000") + ", " + eulerAngles.y.ToString("0.000000") + ", " + eulerAngles.z.ToString("0.000000");
			alt = factory.entityPool[id].alt;
			warningId = factory.entityPool[id].warningId;
			// Shift plus keypad * toggles the entity's warning: it is enabled when warningId is 0,
			// otherwise disabled.
			if (Input.GetKeyDown(KeyCode.KeypadMultiply) && Input.GetKey(KeyCode.LeftShift))
			{
				if (warningId == 0)
				{
					factory.EnableEntityWarning(id);
				}
				else
				{
					factory.DisableEntityWarning(id);
				}
			}
			int beltId = factory.entityPool[id].beltId;
			if (beltId > 0)
			{
				BeltComponent beltComponent = beltPool[beltId];
				belt.id = beltComponent.id;
				// Path text: for example, segPathId 4, segIndex 10, segLength 5 and segPivotOffset
				// 2 give "p4 10 ~ 14 @ 12".
				belt.path = $"p{beltComponent.segPathId} {beltComponent.segIndex} ~ {beltComponent.segIndex + beltComponent.segLength - 1} @ {beltComponent.segIndex + beltComponent.segPivotOffset}";
				if (beltComponent.outputId > 0)
				{
					// Each linked belt is shown as [entity id] followed by b and the belt id;
					// links at 0 are left blank.
					belt.output = $"[{beltPool[beltComponent.outputId].entityId}] b{beltComponent.outputId}";
				}
				if (beltComponent.backInputId > 0)
				{
					belt.back = $"[{beltPool[beltComponent.backInputId].entityId}] b{beltComponent.backInputId}";
				}
				if (beltComponent.leftInputId > 0)
				{
					belt.left = $"[{beltPool[beltComponent.leftInputId].entityId}] b{beltComponent.leftInputId}";
				}
				if (beltComponent.rightInputId > 0)
				{
					belt.right = $"[{beltPool[beltComponent.rightInputId].entityId}] b{beltComponent.rightInputId}";
				}
			}
			int inserterId = factory.entityPool[id].inserterId;
			if (inserterId > 0)
			{
				InserterComponent inserterComponent = inserterPool[inserterId];
				inserter.id = inserterComponent.id;
				inserter.insertTarget = inserterComponent.insertTarget;
				inserter.insertOffset = inserterComponent.insertOffset;
				inserter.pickTarget = inserterComponent.pickTarget;
				inserter.pickOffset = inserterComponent.pickOffset;
			}
			int storageId = factory.entityPool[id].storageId;
			if (storageId > 0)
			{
				StorageComponent storageComponent = storagePool[storageId];
				storage.id = storageComponent.id;
				storage.previous = storageComponent.previous;
				storage.next = storageComponent.next;
				storage.bottom = storageComponent.bottom;
				storage.top = storageComponent.top;
				storage.ok = false;
				// ok is true only when all four links (previous, next, bottom, top) are
				// consistent. Each link counts as consistent if its id is positive and the linked
				// storage object has that same id, or if the id is 0 and the object is null.
				if (((storageComponent.previous > 0 && storageComponent.previousStorage != null && storageComponent.previousStorage.id == storageComponent.previous) || (storageComponent.previous == 0 && storageComponent.previousStorage == null)) && ((storageComponent.next > 0 && storageComponent.nextStorage != null && storageComponent.nextStorage.id == storageComponent.next) || (storageComponent.next == 0 && storageComponent.nextStorage == null)) && ((storageComponent.bottom > 0 && storageComponent.bottomStorage != null && storageComponent.bottomStorage.id == storageComponent.bottom) || (storageComponent.bottom == 0 && storageComponent.bottomStorage == null)) && ((storageComponent.top > 0 && storageComponent.topStorage != null && storageComponent.topStorage.id == storageComponent.top) || (storageComponent.top == 0 && storageComponent.topStorage == null)))
				{
					storage.ok = true;
				}
				storage.bans = storageComponent.bans;
				storage.lastFullItem = storageComponent.lastFullItem;
				storage.lastEmptyItem = storageComponent.lastEmptyItem;
			}
			int splitterId = factory.entityPool[id].splitterId;
			if (splitterId > 0)
			{
				SplitterComponent splitterComponent = splitterPool[splitterId];
				splitter.id = splitterComponent.id;
				splitter.topId = splitterComponent.topId;
				splitter.bottomId = splitterComponent.bottomId;
				splitter.inPriority = splitterComponent.inPriority;
				splitter.outPriority = splitterComponent.outPriority;
				splitter.prioritySlotPresets = splitterComponent.prioritySlotPresets;
				splitter.outFilter = splitterComponent.outFilter;
				splitter.outFilterPreset = splitterComponent.outFilterPreset;
			}
			int stationId = factory.entityPool[id].stationId;
			if (stationId > 0)
			{
				StationComponent stationComponent = stationPool[stationId];
				station.id = stationComponent.id;
				station.gid = stationComponent.gid;
			}
			int fractionatorId = factory.entityPool[id].fractionatorId;
			if (fractionatorId > 0)
			{
				FractionatorComponent fractionatorComponent = factory.factorySystem.fractionatorPool[fractionatorId];
				fractionator.id = fractionatorId;
				fractionator.fluidInputCount = fractionatorComponent.fluidInputCount;
				fractionator.fluidInputCargoCount = fractionatorComponent.fluidInputCargoCount;
				// Average stack size of the fluid input. For example, 12 items in 4 cargos gives
				// 3. An empty input reports 1, so the division only runs when the count is
				// positive.
				fractionator.fluidInputStackAve = ((fractionator.fluidInputCount > 0f) ? (fractionator.fluidInputCount / fractionator.fluidInputCargoCount) : 1f);
			}
			int fieldGenId = factory.entityPool[id].fieldGenId;
			if (fieldGenId > 0)
			{
				FieldGeneratorComponent fieldGeneratorComponent = factory.defenseSystem.fieldGenerators.buffer[fieldGenId];
				fieldGenerator.id = fieldGeneratorComponent.id;
				fieldGenerator.energy = fieldGeneratorComponent.energy;
				fieldGenerator.fieldHolding = fieldGeneratorComponent.fieldHolding;
				// totalCnt is the generator buffer's count, shown next to this generator's id.
				fieldGenerator.totalCnt = factory.defenseSystem.fieldGenerators.count;
			}
		}
		else if (prebuildId > 0)
		{
			objectId = -prebuildId;
			ItemProto prebuildProto = LDB.items.Select(factory.prebuildPool[prebuildId].protoId);
			proto = prebuildProto.ID.ToString() + " : " + prebuildProto.name;
			hasNeeds = false;
			needs = null;
			warningId = factory.prebuildPool[prebuildId].warningId;
		}
		else
		{
			objectId = 0;
			proto = "";
			hasNeeds = false;
			needs = null;
		}
		if (objectId == 0)
		{
			conns = null;
			return;
		}
		// The 16-slot array is allocated once and reused every frame. It is set to null whenever
		// nothing is hovered.
		if (conns == null)
		{
			conns = new string[16];
		}
		for (int i = 0; i < 16; i++)
		{
			bool isOutput;
			int otherObjId;
			int otherSlot;
			// Reads connection slot i of the hovered object; an other-object id of 0 means the
			// slot is empty.
			factory.ReadObjectConn(objectId, i, out isOutput, out otherObjId, out otherSlot);
			if (otherObjId != 0)
			{
				conns[i] = $"{(isOutput ? "Output" : "Input")} [{otherObjId}] slot {otherSlot}";
			}
			else
			{
				conns[i] = "";
			}
		}
	}
}
/// <summary>
/// Debug inspector: each frame it mirrors game tick, factory and star/planet state into serialized
/// arrays. It can also pause the game or hold the game tick at a set value.
/// </summary>
public class DebugGameData : MonoBehaviour
{
	[Serializable]
	public struct FactoryInfo
	{
		public string name;

		public int planetId;

		public bool landed;

		public int planetThemeId;

		public int planetStyleId;

		public int planetAlgoId;

		public int veinCount;

		public int vegeCount;

		public int entityCount;

		public int prebuildCount;

		public FactoryInfo(string _name)
		{
			name = _name;
			planetId = 0;
			landed = false;
			planetThemeId = 0;
			planetStyleId = 0;
			planetAlgoId = 0;
			veinCount = 0;
			vegeCount = 0;
			entityCount = 0;
			prebuildCount = 0;
		}
	}

	[Serializable]
	public struct PlanetInfo
	{
		public string name;

		public int id;

		public bool loaded;

		public bool loading;

		public bool wanted;

		public bool factoryLoaded;

		public bool factoryLoading;

		public int factoryIndex;

		public int theme;

		public int style;

		public int algo;

		public GameObject gameObject;

		public GameObject bodyObject;

		public Material terrainMaterial;

		public Material oceanMaterial;

		public Material atmosMaterial;

		public Material atmosMaterialLate;

		public Material nephogramMaterial;

		public Material cloudMaterial;

		public Material minimapMaterial;

		public Material reformMaterial0;

		public Material reformMaterial1;

		public RenderTexture heightmap;

		public AmbientDesc ambientDesc;

		public Color groundScreenColor;

		public AudioClip ambientSfx;

		public float ambientSfxVolume;
	}

	[Serializable]
	public struct StarInfo
	{
		public string name;

		public int id;

		public bool loaded;

		public PlanetInfo[] planets;
	}

	public int factoryCount = 0;

	public FactoryInfo[] factories;

	public StarInfo[] starInfos;

	public bool setPause;

	public bool fixGameTick;

	public long gameTick;

	private void Start()
	{
		factories = new FactoryInfo[0];
		starInfos = new StarInfo[0];
	}

	private void Update()
	{
		if (GameMain.data != null && !GameMain.instance.isMenuDemo)
		{
			// While setPause is set, the game is paused on every frame it is found running.
			if (setPause && GameMain.isRunning)
			{
				GameMain.Pause();
			}
			// With fixGameTick on, the inspector's value is written into the game's tick each
			// frame, which holds the tick fixed; otherwise the field just shows the live tick.
			if (fixGameTick)
			{
				GameMain.gameTick = gameTick;
			}
			else
			{
				gameTick = GameMain.gameTick;
			}
			GameData data = GameMain.data;
			PlanetFactory[] factories = data.factories;
			StarData[] stars = data.galaxy.stars;
			// Arrays are resized only when their length differs from the source array, and are
			// otherwise reused.
			if (this.factories == null || this.factories.Length != factories.Length)
			{
				this.factories = new FactoryInfo[factories.Length];
			}
			if (starInfos == null || starInfos.Length != stars.Length)
			{
				starInfos = new StarInfo[stars.Length];
			}
			factoryCount = data.factoryCount;
			for (int i = 0; i < factoryCount; i++)
			{
				this.factories[i] = new FactoryInfo(factories[i].planet.displayName);
				this.factories[i].planetId = factories[i].planet.id;
				this.factories[i].landed = factories[i].landed;
				this.factories[i].planetThemeId = factories[i].planet.theme;
				this.factories[i].planetStyleId = factories[i].planet.style;
				this.factories[i].planetAlgoId = factories[i].planet.algoId;
				this.factories[i].veinCount = factories[i].veinCount;
				this.factories[i].vegeCount = factories[i].vegeCount;
				this.factories[i].entityCount = factories[i].entityCount;
				this.factories[i].prebuildCount = factories[i].prebuildCount;
			}
			// Slots beyond factoryCount are filled with entries named "null", so the inspector
			// does not show stale data there.
			for (int j = factoryCount; j < this.factories.Length; j++)
			{
				this.factories[j] = new FactoryInfo("null");
			}
			for (int k = 0; k < stars.Length; k++)
			{
				starInfos[k].name = stars[k].displayName;
				starInfos[k].id = stars[k].id;
				starInfos[k].loaded = stars[k].loaded;
				// The planet array is allocated on first use and is not resized later.
				if (starInfos[k].planets == null)
				{
					starInfos[k].planets = new PlanetInfo[stars[k].planetCount];
				}
				PlanetInfo[] planets = starInfos[k].planets;
				PlanetData[] planets2 = stars[k].planets;
				for (int l = 0; l < stars[k].planetCount; l++)
				{
					planets[l].name = planets2[l].displayName;
					planets[l].id = planets2[l].id;
					planets[l].loaded = planets2[l].loaded;
					planets[l].loading = planets2[l].loading;
					planets[l].wanted = planets2[l].wanted;
					planets[l].factoryLoaded = planets2[l].factoryLoaded;
					planets[l].factoryLoading = planets2[l].factoryLoading;
					planets[l].factoryIndex = planets2[l].factoryIndex;
					planets[l].theme = planets2[l].theme;
					planets[l].style = planets2[l].style;
					planets[l].algo = planets2[l].algoId;
					planets[l].gameObject = planets2[l].gameObject;
					planets[l].bodyObject = planets2[l].bodyObject;
					planets[l].terrainMaterial = planets2[l].terrainMaterial;
					planets[l].oceanMaterial = planets2[l].oceanMaterial;
					planets[l].atmosMaterial = planets2[l].atmosMaterial;
					planets[l].atmosMaterialLate = planets2[l].atmosMaterialLate;
					planets[l].nephogramMaterial = planets2[l].nephogramMaterial;
					planets[l].cloudMaterial = planets2[l].cloudMaterial;
					planets[l].minimapMaterial = planets2[l].minimapMaterial;
					planets[l].reformMaterial0 = planets2[l].reformMaterial0;
					planets[l].reformMaterial1 = planets2[l].reformMaterial1;
					planets[l].heightmap = planets2[l].heightmap;
					planets[l].ambientDesc = planets2[l].ambientDesc;
					planets[l].groundScreenColor = planets2[l].groundScreenColor;
					planets[l].ambientSfx = planets2[l].ambientSfx;
					planets[l].ambientSfxVolume = planets2[l].ambientSfxVolume;
				}
			}
			return;
		}
		// Outside a running game, or in the menu demo, all arrays are replaced with empty ones.
		// Because of the Length != 0 test this happens only when they are not already empty.
		if (factories == null || factories.Length != 0)
		{
			factories = new FactoryInfo[0];
		}
		if (starInfos == null || starInfos.Length != 0)
		{
			starInfos = new StarInfo[0];
		}
		factoryCount = 0;
	}
}
