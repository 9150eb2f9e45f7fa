using System;
using UnityEngine;

/// <summary>
/// The running game. DSPGame instantiates it from its prefab; on Start it builds the game data
/// (a new game from DSPGame.GameDesc, a save from DSPGame.LoadFile, or a bundled demo save), and
/// once Begin has run each FixedUpdate advances the game by one tick.
/// </summary>
public class GameMain : MonoBehaviour
{
	public static GameMain instance { get; private set; }

	public static GameData data { get; private set; }

	public static GameScenarioLogic gameScenario { get; private set; }

	public static MultithreadSystem multithreadSystem { get; private set; }

	public static UniverseSimulator universeSimulator { get; private set; }

	public static GPUInstancingManager gpuiManager { get; private set; }

	public static SSGPUInstancingManager ssgpuiManager { get; private set; }

	public static StarmapGPUInstancingManager starmapgpuiManager { get; private set; }

	public static BPGPUInstancingManager bpgpuiManager { get; private set; }

	public static IconSet iconSet { get; private set; }

	public static long gameTick;

	/// <summary>
	/// Ticks run since this game began, including none of a loaded save's earlier ones.
	/// </summary>
	public static long onceGameTick { get; private set; }

	public static bool sandboxToolsEnabled;

	public static bool errored;

	public static bool isFullscreenPaused;

	public static bool inOtherScene;

	public static event Action onGameEnded;

	private static bool fullscreenPauseUnlocked;

	private static bool playerKilledPauseUnlocked;

	public bool isMenuDemo;

	/// <summary>
	/// The universe simulator the prefab wires; each game gets its own copy under Game Main.
	/// </summary>
	public UniverseSimulator universeSimulatorPrefab;

	/// <summary>
	/// Cutscenes hide the logistic ships and the trash from the draw.
	/// </summary>
	public bool disableLogisticShip;

	public bool disableTrash;

	public bool running { get; private set; }

	private bool paused;

	private bool ended;

	/// <summary>
	/// Seconds of game time: 60 ticks a second.
	/// </summary>
	public static double gameTime
	{
		get
		{
			return (double)GameMain.gameTick / 60.0;
		}
	}

	public static bool isNull
	{
		get
		{
			return GameMain.instance == null || GameMain.data == null;
		}
	}

	public static bool isRunning
	{
		get
		{
			return GameMain.instance != null && GameMain.instance.running;
		}
	}

	public static bool isPaused
	{
		get
		{
			return GameMain.instance != null && GameMain.instance.paused;
		}
	}

	public static bool isLoading
	{
		get
		{
			return GameMain.instance != null && !GameMain.instance.running && !GameMain.instance.ended;
		}
	}

	public static bool isEnded
	{
		get
		{
			return GameMain.instance == null || GameMain.instance.ended;
		}
	}

	public static Player mainPlayer
	{
		get
		{
			return (GameMain.data != null) ? GameMain.data.mainPlayer : null;
		}
	}

	public static StarData localStar
	{
		get
		{
			return (GameMain.data != null) ? GameMain.data.localStar : null;
		}
	}

	public static PlanetData localPlanet
	{
		get
		{
			return (GameMain.data != null) ? GameMain.data.localPlanet : null;
		}
	}

	public static GalaxyData galaxy
	{
		get
		{
			return (GameMain.data != null) ? GameMain.data.galaxy : null;
		}
	}

	public static GameHistoryData history
	{
		get
		{
			return (GameMain.data != null) ? GameMain.data.history : null;
		}
	}

	public static GameStatData statistics
	{
		get
		{
			return (GameMain.data != null) ? GameMain.data.statistics : null;
		}
	}

	public static GamePrefsData preferences
	{
		get
		{
			return (GameMain.data != null) ? GameMain.data.preferences : null;
		}
	}

	public static SpaceSector spaceSector
	{
		get
		{
			return (GameMain.data != null) ? GameMain.data.spaceSector : null;
		}
	}

	public static string gameName
	{
		get
		{
			return (GameMain.data != null && GameMain.data.gameName != null) ? GameMain.data.gameName : "";
		}
		set
		{
			if (GameMain.data != null)
			{
				GameMain.data.gameName = value;
			}
		}
	}

	private void Awake()
	{
		GameMain.instance = this;
		GameMain.data = null;
		GameMain.gameTick = 0L;
		GameMain.onceGameTick = 0L;
		GameMain.errored = false;
		GameMain.isFullscreenPaused = false;
		GameMain.inOtherScene = false;
		GameMain.fullscreenPauseUnlocked = false;
		GameMain.playerKilledPauseUnlocked = false;
		this.running = false;
		this.paused = false;
		this.ended = false;
	}

	/// <summary>
	/// Builds the shared systems and the game data. When the data cannot be made, data stays
	/// null, so GameMain.isNull tells the loader that loading failed.
	/// </summary>
	private void Start()
	{
		GameMain.multithreadSystem = new MultithreadSystem();
		GameMain.multithreadSystem.Init();
		GameMain.gpuiManager = new GPUInstancingManager();
		GameMain.gpuiManager.Init();
		GameMain.ssgpuiManager = new SSGPUInstancingManager();
		GameMain.ssgpuiManager.Init();
		GameMain.starmapgpuiManager = new StarmapGPUInstancingManager();
		GameMain.starmapgpuiManager.Init();
		GameMain.bpgpuiManager = new BPGPUInstancingManager();
		GameMain.bpgpuiManager.Init();
		GameMain.iconSet = new IconSet();
		GameMain.iconSet.Create();
		GameMain.iconSet.SetShaderVars();
		// The factories' model table, read by model index as they build, draw and remove things.
		PlanetFactory.InitPrefabDescArray();
		GameData gameData = new GameData();
		GameMain.data = gameData;
		bool ok = false;
		bool isNewGame = false;
		if (!string.IsNullOrEmpty(DSPGame.LoadFile))
		{
			ok = GameSave.LoadCurrentGame(DSPGame.LoadFile);
		}
		else if (DSPGame.LoadDemoIndex != 0)
		{
			ok = GameSave.LoadCurrentGameInResource(DSPGame.LoadDemoIndex);
		}
		else if (DSPGame.GameDesc != null)
		{
			GameMain.gameTick = 0L;
			isNewGame = true;
			// A new game that throws while it is built fails like a save that cannot be read.
			try
			{
				ok = gameData.NewGame(DSPGame.GameDesc);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				ok = false;
			}
		}
		if (!ok)
		{
			Debug.LogError("GameMain: the game data could not be created");
			gameData.Destroy();
			GameMain.data = null;
			return;
		}
		GameMain.sandboxToolsEnabled = isNewGame ? DSPGame.WillEnableSandboxTools : gameData.gameDesc.isSandboxMode;
		// A menu demo is a backdrop: no scenario (tutorials, achievements) and no game UI.
		if (!this.isMenuDemo)
		{
			GameMain.gameScenario = new GameScenarioLogic(gameData);
			GameMain.gameScenario.Init();
		}
		// The space sector is drawn by a model on Game Main, as each loaded factory is by one on
		// its planet.
		base.gameObject.AddComponent<SectorModel>().Init(gameData);
		if (this.universeSimulatorPrefab != null)
		{
			GameMain.universeSimulator = UnityEngine.Object.Instantiate<UniverseSimulator>(this.universeSimulatorPrefab, base.transform);
			GameMain.universeSimulator.galaxyData = gameData.galaxy;
			GameMain.universeSimulator.OnGameLoaded();
		}
		if (UIRoot.instance != null && !this.isMenuDemo)
		{
			UIRoot.instance.OnGameMainObjectCreated();
		}
	}

	public static void Begin()
	{
		GameMain main = GameMain.instance;
		if (main == null || GameMain.data == null || main.running)
		{
			return;
		}
		main.running = true;
		main.paused = false;
		main.ended = false;
		GameMain.onceGameTick = 0L;
		if (GameMain.universeSimulator != null)
		{
			GameMain.universeSimulator.OnGameBegin();
		}
		if (!main.isMenuDemo)
		{
			if (DSPGame.achievementSystem != null)
			{
				DSPGame.achievementSystem.OnGameBegin();
			}
			if (DSPGame.propertySystem != null)
			{
				DSPGame.propertySystem.OnGameBegin();
			}
		}
		if (UIRoot.instance != null)
		{
			UIRoot.instance.OnGameBegin();
		}
		// A game that skips the prologue begins here; otherwise the guide mission reports the start
		// once the landing is done.
		if (GameMain.data.guideComplete && GameMain.gameScenario != null)
		{
			if (GameMain.gameTick == 0L)
			{
				GameMain.gameScenario.NotifyOnGameStart();
			}
			GameMain.gameScenario.NotifyOnGameBegin();
		}
	}

	/// <summary>
	/// Ends the game: a real game that ran is first kept as the last-exit save, then the UI, the
	/// listeners and every system are told and the game data is freed.
	/// </summary>
	public static void End()
	{
		GameMain main = GameMain.instance;
		if (main == null || main.ended)
		{
			return;
		}
		if (main.running && !main.isMenuDemo && GameMain.data != null && !GameSave.dontSaveToLastExit)
		{
			GameSave.SaveAsLastExit();
		}
		main.running = false;
		main.paused = false;
		main.ended = true;
		if (UIRoot.instance != null)
		{
			UIRoot.instance.OnGameEnd();
		}
		if (!main.isMenuDemo && DSPGame.achievementSystem != null)
		{
			DSPGame.achievementSystem.OnGameEnd();
		}
		if (GameMain.onGameEnded != null)
		{
			GameMain.onGameEnded();
		}
		// The sector's model reads the universe simulator and the data in every message it gets: it
		// stops before they go, and is freed with this object at the end of the frame.
		SectorModel sectorModel = main.GetComponent<SectorModel>();
		if (sectorModel != null)
		{
			sectorModel.enabled = false;
		}
		if (GameMain.universeSimulator != null)
		{
			GameMain.universeSimulator.OnGameEnd();
			GameMain.universeSimulator = null;
		}
		if (GameMain.gameScenario != null)
		{
			GameMain.gameScenario.Free();
			GameMain.gameScenario = null;
		}
		if (GameMain.data != null)
		{
			GameMain.data.Destroy();
			GameMain.data = null;
		}
		GameMain.FreeSystems();
		GameMain.gameTick = 0L;
		GameMain.onceGameTick = 0L;
		GameMain.sandboxToolsEnabled = false;
		GameMain.isFullscreenPaused = false;
		GameMain.inOtherScene = false;
		GameMain.errored = false;
	}

	private static void FreeSystems()
	{
		if (GameMain.bpgpuiManager != null)
		{
			GameMain.bpgpuiManager.Free();
			GameMain.bpgpuiManager = null;
		}
		if (GameMain.starmapgpuiManager != null)
		{
			GameMain.starmapgpuiManager.Free();
			GameMain.starmapgpuiManager = null;
		}
		if (GameMain.ssgpuiManager != null)
		{
			GameMain.ssgpuiManager.Free();
			GameMain.ssgpuiManager = null;
		}
		if (GameMain.gpuiManager != null)
		{
			GameMain.gpuiManager.Free();
			GameMain.gpuiManager = null;
		}
		if (GameMain.multithreadSystem != null)
		{
			GameMain.multithreadSystem.Free();
			GameMain.multithreadSystem = null;
		}
		if (GameMain.iconSet != null)
		{
			GameMain.iconSet.Destroy();
			GameMain.iconSet = null;
		}
	}

	public static void Pause()
	{
		if (GameMain.instance != null && GameMain.instance.running)
		{
			GameMain.instance.paused = true;
		}
	}

	public static void Resume()
	{
		if (GameMain.instance != null)
		{
			GameMain.instance.paused = false;
		}
	}

	public static void PauseToOtherScene()
	{
		GameMain.Pause();
		GameMain.inOtherScene = true;
	}

	public static void ResumeFromOtherScene()
	{
		GameMain.inOtherScene = false;
		GameMain.Resume();
	}

	/// <summary>
	/// Lets the next tick run even while a fullscreen window holds the game.
	/// </summary>
	public static void UnlockFullscreenPauseOneFrame()
	{
		GameMain.fullscreenPauseUnlocked = true;
	}

	/// <summary>
	/// Lets the next tick run even while a fullscreen window holds the game, so a pilot found
	/// dead on load reaches the death state at once.
	/// </summary>
	public static void UnlockPlayerKilledPauseOneFrame()
	{
		GameMain.playerKilledPauseUnlocked = true;
	}

	public static void HandleApplicationQuit()
	{
		Debug.Log("GameMain.HandleApplicationQuit()");
		if (GameMain.instance != null)
		{
			GameMain.End();
		}
	}

	private void FixedUpdate()
	{
		if (!this.running || this.paused || GameMain.data == null)
		{
			return;
		}
		bool unlocked = GameMain.fullscreenPauseUnlocked || GameMain.playerKilledPauseUnlocked;
		GameMain.fullscreenPauseUnlocked = false;
		GameMain.playerKilledPauseUnlocked = false;
		if (GameMain.isFullscreenPaused && !unlocked)
		{
			return;
		}
		// The game's clock starts when the opening has landed: the flight runs at time 0, with the
		// planets where the guide reckoned its path and landing point.
		if (GameMain.data.guideComplete)
		{
			GameMain.gameTick++;
		}
		GameMain.onceGameTick++;
		PerformanceMonitor.BeginSample(ECpuWorkEntry.GameLogic);
		// The star and planet nearest the player become local (or are left) before the tick, so a
		// position the player was moved to after the last one (fast travel) is the one that counts;
		// while a star or planet is still loading this changes nothing. The menu demo's scene picks
		// its planets itself (UIMainMenu.UpdateDemoScene).
		if (!this.isMenuDemo)
		{
			GameMain.data.DetermineLocalPlanet();
		}
		GameMain.data.GameTick(GameMain.gameTick);
		if (GameMain.gameScenario != null)
		{
			GameMain.gameScenario.GameTick(GameMain.gameTick);
		}
		if (DSPGame.propertySystem != null && !this.isMenuDemo)
		{
			DSPGame.propertySystem.GameTick(GameMain.gameTick);
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.GameLogic);
		if (GameMain.universeSimulator != null)
		{
			PerformanceMonitor.BeginSample(ECpuWorkEntry.UniverseSimulate);
			GameMain.universeSimulator.GameTick(GameMain.gameTime);
			PerformanceMonitor.EndSample(ECpuWorkEntry.UniverseSimulate);
		}
	}

	private void Update()
	{
		if (!this.running || GameMain.data == null)
		{
			return;
		}
		GameMain.data.Update();
		if (GameMain.universeSimulator != null)
		{
			GameMain.universeSimulator.OnUpdate();
		}
	}

	private void LateUpdate()
	{
		if (!this.running || GameMain.data == null)
		{
			return;
		}
		GameMain.data.LateUpdate();
		if (GameMain.gameScenario != null)
		{
			GameMain.gameScenario.LateUpdate();
		}
		GameMain.data.OnDraw(Time.frameCount, this.disableLogisticShip, this.disableTrash);
		GameMain.data.OnPostDraw();
	}

	private void OnDestroy()
	{
		if (GameMain.instance == this)
		{
			GameMain.End();
			GameMain.instance = null;
		}
	}
}
