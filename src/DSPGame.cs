/*
 * Holds the static state for the whole session: the shared AchievementSystem, PropertySystem and
 * Milky Way objects, the current GameMain, and the parameters the next load will use. Unity's
 * Awake creates the systems, Start initializes them, Update, FixedUpdate and LateUpdate drive them
 * each frame, and OnDestroy frees them. The StartGame and StartDemoGame variants end any running
 * game, set GameDesc, LoadFile, LoadDemoIndex and the mode flags, then create a GameLoader, which
 * reads those statics on later frames to build and begin the game. Other statics pause and resume
 * the running game around the Milky Way view and the mecha editor.
 */
using UnityEngine;

public class DSPGame : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; key and CreateGameMainObject read the prefab and key
    /// config through it.
    /// </summary>
    private static DSPGame instance = null;

    public static GameMain Game = null;

    public static MilkyWayLogic milkyWayLogic = null;
    public static MilkyWayWebClient milkyWayWebClient = null;

    public static AchievementSystem achievementSystem = null;
    public static PropertySystem propertySystem = null;

    [SerializeField]
    public GameMain gamePrefab;
    public KeyConfig m_key;
    public static bool milkyWayActivated;
    public static bool MenuDemoLoaded
    {
        get
        {
            // True only while a GameMain exists, is marked as the menu demo and is running.
            return Game != null && Game.isMenuDemo && Game.running;
        }
    }

    public static KeyConfig key
    {
        get
        {
            return instance == null ? null : instance.m_key;
        }
    }

    public static GameDesc GameDesc = null;
    public static string LoadFile = null;
    public static int LoadDemoIndex = 0;
    public static bool IsMenuDemo = false;
    public static bool IsCombatCutscene = false;
    public static bool SkipPrologue = false;
    public static bool WillEnableSandboxTools = false;

    public static GameOption globalOption;

    /// <summary>
    /// Creates the shared systems. Their Init calls happen later in Start, with
    /// achievementSystem.Init after the Milky Way ones.
    /// </summary>
    private void Awake()
    {
        instance = this;
        globalOption.LoadGlobal();
        achievementSystem = new AchievementSystem();
        propertySystem = new PropertySystem();
        milkyWayLogic = new MilkyWayLogic();
        milkyWayWebClient = new MilkyWayWebClient();
    }
    /// <summary>
    /// Frees each system and then nulls its static field. AchievementSystem.Free saves before
    /// dropping its table.
    /// </summary>
    private void OnDestroy()
    {
        JalveVel.Free();
        achievementSystem.Free();
        achievementSystem = null;
        propertySystem.Free();
        propertySystem = null;
        milkyWayLogic.Free();
        milkyWayLogic = null;
        milkyWayWebClient.Free();
        milkyWayWebClient = null;
        Configs.combat.DestoryProcedureMeshes();
        ParticleMesh.Free();
        instance = null;
    }
    private void Start()
    {
        // Runs before globalOption.Apply, so raised volumes take effect in the same start.
        NewVersionOverrideOptions();
        globalOption.Apply();
        HashSystem.LoadBucketMap();
        VFInput.Init();
        VFListener.Init();
        VoxelShape.Init();
        VoxelComputer.Init();
        ParticleMesh.Init();
        milkyWayLogic.Init();
        milkyWayWebClient.Init();
        achievementSystem.Init();
        propertySystem.Init();
        Configs.combat.BuildProcedureMeshes();
    }
    private void Update()
    {
        VFInput.OnUpdate();
        milkyWayWebClient.Update(Time.deltaTime);
    }
    private void FixedUpdate()
    {
        PerformanceMonitor.BeginRenderingFrame();
        PerformanceMonitor.BeginLogicFrame();
        VFInput.OnFixedUpdate();
        achievementSystem.OnFixedUpdate();
        milkyWayLogic.OnFixedUpdate();
    }
    private void LateUpdate()
    {
        VFListener.ListenerUpdate();
    }

    public static void CreateGameMainObject()
    {
        if (Game == null)
        {
            // Instantiated only if no game exists, so a repeated call from a loader keeps the
            // current game.
            Game = Object.Instantiate<GameMain>(instance.gamePrefab, Vector3.zero, Quaternion.identity, null);
            Game.gameObject.name = "Game Main";
        }
    }
    private static void DestroyGameMainObject()
    {
        if (Game != null)
        {
            Object.Destroy(Game.gameObject);
            Game = null;
            GameDesc = null;
            LoadFile = "";
            LoadDemoIndex = 0;
        }
    }

    public static void ShutApplicationImmediate()
    {
        Application.Quit();
    }

    public static void HandleMonoApplicationQuit()
    {
        GameMain.HandleApplicationQuit();
        UIRunner.HandleApplicationQuit();
    }

    public static void StartGame(GameDesc _gameDesc)
    {
        if (Game != null)
        {
            EndGame();
        }
        GameDesc = _gameDesc;
        LoadFile = "";
        LoadDemoIndex = 0;
        IsMenuDemo = false;
        IsCombatCutscene = false;
        SkipPrologue = false;
        // Sandbox tools follow the descriptor's sandbox flag.
        WillEnableSandboxTools = _gameDesc.isSandboxMode;
        GameLoader.CreateLoader();
    }

    /// <summary>
    /// StartGame resets SkipPrologue to false, so it is set afterwards. The loader reads it only at
    /// its frame 9 step, long after this call returns.
    /// </summary>
    public static void StartGameSkipPrologue(GameDesc _gameDesc)
    {
        StartGame(_gameDesc);
        SkipPrologue = true;
    }

    public static void StartGame(string _loadFile)
    {
        // dontSaveToLastExit stays true only across the EndGame call below, and only when the file
        // being loaded is GameSave.LastExit; it is cleared right after.
        if (_loadFile.Equals(GameSave.LastExit))
        {
            GameSave.dontSaveToLastExit = true;
        }
        if (Game != null)
        {
            EndGame();
        }
        GameSave.dontSaveToLastExit = false;
        GameDesc = null;
        LoadFile = _loadFile;
        LoadDemoIndex = 0;
        IsMenuDemo = false;
        IsCombatCutscene = false;
        SkipPrologue = true;
        GameLoader.CreateLoader();
    }

    /// <summary>
    /// A negative index starts the menu demo, and -99 also marks the combat cutscene. The loader
    /// later copies IsMenuDemo onto the new GameMain. The loader is returned so callers can
    /// subscribe to onLoadComplete.
    /// </summary>
    public static GameLoader StartDemoGame(int index)
    {
        if (Game != null)
        {
            EndGame();
        }
        GameDesc = null;
        LoadFile = "";
        LoadDemoIndex = index;
        IsMenuDemo = index < 0;
        IsCombatCutscene = index == -99;
        SkipPrologue = true;
        WillEnableSandboxTools = false;
        return GameLoader.CreateLoader();
    }

    /// <summary>
    /// Ends and destroys the running game if there is one; the load parameters are reset even when
    /// there is none.
    /// </summary>
    public static void EndGame()
    {
        if (Game != null)
        {
            GameMain.End();
            DestroyGameMainObject();
        }
        LoadFile = "";
        LoadDemoIndex = 0;
        WillEnableSandboxTools = false;
    }

    /// <summary>
    /// Increments a PlayerPrefs counter whose key VersionPlayedCount rebuilds from "Played " plus
    /// the version string.
    /// </summary>
    public static void RecordPlayVersion()
    {
        int count = PlayerPrefs.GetInt("Played 0.10.28");
        PlayerPrefs.SetInt("Played 0.10.28", count + 1);
        PlayerPrefs.Save();
    }

    public static void RecordPlayCombat()
    {
        int count = PlayerPrefs.GetInt("Played Combat");
        PlayerPrefs.SetInt("Played Combat", count + 1);
        PlayerPrefs.Save();
    }

    public static int VersionPlayedCount(string version)
    {
        return PlayerPrefs.GetInt("Played " + version);
    }

    public static int CombatPlayedCount()
    {
        return PlayerPrefs.GetInt("Played Combat");
    }

    /// <summary>
    /// While this version's counter is still 0, volumes below 0.1 are raised to defaults. Once the
    /// counter is above 0, the player's settings are kept.
    /// </summary>
    public void NewVersionOverrideOptions()
    {
        if (VersionPlayedCount("0.10.28") == 0)
        {
            if (globalOption.audioVolume < 0.1f) { globalOption.audioVolume = 0.4f; }
            if (globalOption.musicVolume < 0.1f) { globalOption.musicVolume = 0.65f; }
        }
    }

    /// <summary>
    /// Saves achievements right after starting the exit splash.
    /// </summary>
    public static void ExitProgram()
    {
        UIRoot.instance.ExitProgramSplash();
        achievementSystem.End();
    }

    /// <summary>
    /// Pauses only when a game is running and milkyWayLogic.Start succeeds; the return value
    /// reports whether the pause happened.
    /// </summary>
    public static bool PauseGameToMilkyWay()
    {
        if (Game != null && Game.running && milkyWayLogic.Start())
        {
            GameMain.PauseToOtherScene();
            return true;
        }
        return false;
    }

    public static void ResumeGameFromMilkyWay()
    {
        if (milkyWayLogic.running)
        {
            milkyWayLogic.Close();
            GameMain.ResumeFromOtherScene();
        }
    }

    /// <summary>
    /// Resumes the game if it is still paused when Milky Way loading ends.
    /// </summary>
    public static void NotifyOnEndMilkyWayLoading()
    {
        if (GameMain.isPaused)
        {
            GameMain.ResumeFromOtherScene();
        }
    }

    public static void UnloadMilkyWay()
    {
        milkyWayLogic.UnloadData();
    }

    /// <summary>
    /// The editor's active state guards both directions, so a second pause or resume call does
    /// nothing.
    /// </summary>
    public static void PauseGameToMechaEditor()
    {
        if (!IsMenuDemo && GameMain.isRunning && !UIRoot.instance.uiMechaEditor.active)
        {
            GameMain.PauseToOtherScene();
            UIRoot.instance.OpenMechaEditor();
            UIRoot.instance.uiGame.OnEnterToMechaEditor();
        }
    }

    public static void ResumeGameFromMechaEditor()
    {
        if (!IsMenuDemo && GameMain.isRunning && UIRoot.instance.uiMechaEditor.active)
        {
            GameMain.ResumeFromOtherScene();
            UIRoot.instance.CloseMechaEditor();
            UIRoot.instance.uiGame.OnExitFromMechaEditor();
        }
    }
}
