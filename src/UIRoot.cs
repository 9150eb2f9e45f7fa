/*
 * Hosts every top-level UI panel and forwards lifecycle calls to them. _OnCreate builds each
 * panel, the update hooks run them each frame, and the Open/Close pairs switch between main menu,
 * game, galaxy map, mecha editor and splash screens. Game-flow events arrive through the On*
 * methods, such as load start, load failure, game begin, galaxy-map transitions and game end.
 * Those methods branch on whether the menu demo or combat cutscene is running. A single static
 * instance is set in _OnCreate and cleared in _OnDestroy, and it backs the static coordinate
 * helpers, which return neutral values while no instance exists.
 */
using NGPT;
using UnityEngine;
using UnityEngine.Events;

public class UIRoot : ManualBehaviour
{
    private static UIRoot _instance;

    [Header("Canvases")]
    public Canvas overlayCanvas;

    public Canvas overlayCanvasTop;

    [Header("Sub UIs")]
    public UIMainMenu uiMainMenu;

    public UIGame uiGame;

    public UIMilkyWay uiMilkyWay;

    public UIMechaEditor uiMechaEditor;

    [Header("Groups")]
    public RectTransform buttonTipTransform;

    public RectTransform buttonTopTipTransform;

    public RectTransform itemTipTransform;

    [Header("Splashes")]
    public UIGameLoadingSplash gameLoadingSplash;

    public Tweener exitProgramSplashTweener;

    public JalveVel launchSplash;

    public UICredits creditsScreen;

    public UIMilkyWayLoadingSplash milkyWayLoadingSplash;

    public UICombatCutscene combatCutscene;

    [Header("Windows")]
    public UILoadGameWindow loadGameWindow;

    public UISaveGameWindow saveGameWindow;

    public UIOptionWindow optionWindow;

    public UIGalaxySelect galaxySelect;

    [Header("Debug")]
    public bool debugMouseInStorage;

    public static int tipLevel;

    /// <summary>
    /// When true at game end, OnGameEnd reopens the main menu and restarts the launch splash;
    /// CloseMainMenuUI resets it to false.
    /// </summary>
    public bool backToMainMenu;

    public static UIRoot instance => _instance;

    /// <summary>
    /// The instance is set first, so UIRoot.instance is non-null while the sub-panels below are
    /// created. The game, galaxy-map, mecha-editor and cutscene panels are only created here; their
    /// _Init runs later with real data (OpenGameUI, OpenMilkyWayUI, StartCombatCutscene), while the
    /// menu and its windows are initialised at once with null.
    /// </summary>
    protected override void _OnCreate()
    {
        _instance = this;
        uiGame._Create();
        uiMilkyWay._Create();
        uiMechaEditor._Create();
        uiMainMenu._Create();
        uiMainMenu._Init(null);
        loadGameWindow._Create();
        loadGameWindow._Init(null);
        saveGameWindow._Create();
        saveGameWindow._Init(null);
        optionWindow._Create();
        optionWindow._Init(null);
        creditsScreen._Create();
        creditsScreen._Init(null);
        galaxySelect._Create();
        galaxySelect._Init(null);
        milkyWayLoadingSplash._Create();
        milkyWayLoadingSplash._Init(null);
        combatCutscene._Create();
        // The launch splash is switched on at creation so it shows from startup, and the
        // power-system graph starts turned off.
        launchSplash.gameObject.SetActive(value: true);
        PowerSystemRenderer.powerGraphOn = false;
    }

    protected override void _OnDestroy()
    {
        // Clearing the instance first makes the static helpers return their fallback values
        // instead of reaching panels that are being destroyed.
        _instance = null;
        uiGame._Destroy();
        uiMainMenu._Destroy();
        uiMilkyWay._Destroy();
        uiMechaEditor._Destroy();
        loadGameWindow._Destroy();
        saveGameWindow._Destroy();
        optionWindow._Destroy();
        creditsScreen._Destroy();
        galaxySelect._Destroy();
        milkyWayLoadingSplash._Destroy();
        combatCutscene._Destroy();
    }

    protected override void _OnOpen()
    {
        OpenMainMenuUI();
    }

    protected override void _OnUpdate()
    {
        uiMainMenu._Update();
        // The demo scene behind the main menu is advanced only while the menu demo is running.
        if (DSPGame.IsMenuDemo)
        {
            uiMainMenu.UpdateDemoScene();
        }
        uiGame._Update();
        uiMilkyWay._Update();
        uiMechaEditor._Update();
        loadGameWindow._Update();
        saveGameWindow._Update();
        optionWindow._Update();
        creditsScreen._Update();
        galaxySelect._Update();
        milkyWayLoadingSplash._Update();
        combatCutscene._Update();
    }

    protected override void _OnLateUpdate()
    {
        uiGame._LateUpdate();
        uiMilkyWay._LateUpdate();
        uiMechaEditor._LateUpdate();
        galaxySelect._LateUpdate();
        combatCutscene._LateUpdate();
    }

    /// <summary>
    /// Unity's physics-step callback, forwarded only while the game UI reports itself active.
    /// </summary>
    private void FixedUpdate()
    {
        if (uiGame.active)
        {
            uiGame._OnFixedUpdate();
        }
    }

    public void OpenMainMenuUI()
    {
        // Any fatal-error tip left from an earlier session is cleared before the menu reappears.
        ClearFatalError();
        uiMainMenu._Open();
    }

    /// <summary>
    /// Closes the menu together with every window reachable from it. It also clears backToMainMenu,
    /// so a later game end returns to the menu only if the flag is set again.
    /// </summary>
    public void CloseMainMenuUI()
    {
        uiMainMenu._Close();
        loadGameWindow._Close();
        saveGameWindow._Close();
        optionWindow._Close();
        creditsScreen._Close();
        galaxySelect._Close();
        backToMainMenu = false;
    }

    public void OpenGameUI()
    {
        // GUI input states are reset before the game UI is initialised with the current
        // GameMain.data. The mecha editor gets the same data, but it is opened separately through
        // OpenMechaEditor.
        VFInput.ResetGUIStates();
        uiGame._Init(GameMain.data);
        uiGame._Open();
        uiMechaEditor._Init(GameMain.data);
    }

    /// <summary>
    /// The game UI is closed and then freed, along with the mecha editor, so a later OpenGameUI
    /// starts from fresh data. After that, gizmos, audio and GUI input are cleared, and the shared
    /// windows are closed.
    /// </summary>
    public void CloseGameUI()
    {
        uiGame._Close();
        uiGame._Free();
        uiMechaEditor._Free();
        GameGizmo.ClearGizmos();
        GameAudio.ClearAudio();
        VFInput.ResetGUIStates();
        loadGameWindow._Close();
        saveGameWindow._Close();
        optionWindow._Close();
        creditsScreen._Close();
        galaxySelect._Close();
    }

    public void OpenMilkyWayUI()
    {
        // The galaxy-map UI is initialised with no data on every open and freed on every close, so
        // each visit starts fresh.
        uiMilkyWay._Init(null);
        uiMilkyWay._Open();
    }

    public void CloseMilkyWayUI()
    {
        uiMilkyWay._Close();
        uiMilkyWay._Free();
    }

    public void OpenMechaEditor()
    {
        uiMechaEditor._Open();
    }

    public void CloseMechaEditor()
    {
        uiMechaEditor._Close();
    }

    public void OpenLoadingUI()
    {
        gameLoadingSplash.gameObject.SetActive(value: true);
    }

    public void CloseLoadingUI()
    {
        gameLoadingSplash.gameObject.SetActive(value: false);
    }

    public void OpenMilkyWayLoadingUI()
    {
        milkyWayLoadingSplash._Open();
    }

    public void CloseMilkyWayLoadingUI()
    {
        milkyWayLoadingSplash._Close();
    }

    public void StartCombatCutscene(GameDesc gameDesc)
    {
        combatCutscene._Init(gameDesc);
        combatCutscene._Open();
    }

    public void ExitProgramSplash()
    {
        ExitProgramSplashTweenIn();
    }

    public void OpenLoadGameWindow()
    {
        loadGameWindow._Open();
    }

    public void OpenSaveGameWindow()
    {
        // The save window opens only while a game is running; otherwise the call does nothing.
        if (GameMain.isRunning)
        {
            saveGameWindow._Open();
        }
    }

    public void OpenOptionWindow()
    {
        optionWindow._Open();
    }

    public void OpenCreditsScreen()
    {
        creditsScreen._Open();
    }

    /// <summary>
    /// Outside the menu demo, a starting load hides the main menu and shows the loading splash. A
    /// combat cutscene also hides the menu, even in the demo, but shows no splash.
    /// </summary>
    public void OnGameLoadStart()
    {
        if (!DSPGame.IsMenuDemo)
        {
            CloseMainMenuUI();
            OpenLoadingUI();
        }
        if (DSPGame.IsCombatCutscene)
        {
            CloseMainMenuUI();
        }
    }

    public void OnGameLoadFailed()
    {
        // A failed real load returns to the main menu and replays the launch splash. A failed demo
        // load only flags the splash and leaves the UI as it is.
        if (!DSPGame.IsMenuDemo)
        {
            CloseGameUI();
            CloseLoadingUI();
            OpenMainMenuUI();
            launchSplash.Restart();
        }
        else
        {
            launchSplash.demoLoadError = true;
        }
    }

    public void OnGameMainObjectCreated()
    {
        Debug.Log("UIRoot.OnGameMainObjectCreated()");
        OpenGameUI();
    }

    /// <summary>
    /// The loading splash stays up until the game begins. In the menu demo none of this runs.
    /// </summary>
    public void OnGameBegin()
    {
        if (!DSPGame.IsMenuDemo)
        {
            CloseLoadingUI();
            uiGame.OnGameBegin();
            LabMatrixEffect.CreateEffect(GameMain.data);
        }
    }

    /// <summary>
    /// Shows the galaxy-map loading splash unless it is already visible. If a game exists, it then
    /// hides the demo menu or lets the active game UI react to entering the map.
    /// </summary>
    public void OnStartMilkyWayLoading()
    {
        if (!milkyWayLoadingSplash.gameObject.activeSelf)
        {
            OpenMilkyWayLoadingUI();
        }
        if (!(DSPGame.Game != null))
        {
            return;
        }
        if (DSPGame.IsMenuDemo)
        {
            if (uiMainMenu.active)
            {
                uiMainMenu._Close();
            }
        }
        else if (uiGame.active)
        {
            uiGame.OnEnterToMilkyWay();
        }
    }

    /// <summary>
    /// Reverses OnStartMilkyWayLoading: it hides the splash, then reopens the demo menu or notifies
    /// the game UI. Unlike entering, the exit notice is sent without checking whether the game UI
    /// is active.
    /// </summary>
    public void OnEndMilkyWayLoading()
    {
        if (milkyWayLoadingSplash.gameObject.activeSelf)
        {
            CloseMilkyWayLoadingUI();
        }
        if (!(DSPGame.Game != null))
        {
            return;
        }
        if (DSPGame.IsMenuDemo)
        {
            if (!uiMainMenu.active)
            {
                uiMainMenu._Open();
            }
        }
        else
        {
            uiGame.OnExitFromMilkyWay();
        }
    }

    /// <summary>
    /// Handles the game side the same way as OnStartMilkyWayLoading, but it closes the loading
    /// splash rather than opening it, and then opens the galaxy-map UI itself.
    /// </summary>
    public void OnStartMilkyWay()
    {
        if (milkyWayLoadingSplash.gameObject.activeSelf)
        {
            CloseMilkyWayLoadingUI();
        }
        if (DSPGame.Game != null)
        {
            if (DSPGame.IsMenuDemo)
            {
                if (uiMainMenu.active)
                {
                    uiMainMenu._Close();
                }
            }
            else if (uiGame.active)
            {
                uiGame.OnEnterToMilkyWay();
            }
        }
        OpenMilkyWayUI();
    }

    /// <summary>
    /// The galaxy-map UI is closed and freed before the demo menu or game UI is restored.
    /// </summary>
    public void OnCloseMilkyWay()
    {
        CloseMilkyWayUI();
        if (DSPGame.Game != null)
        {
            if (DSPGame.IsMenuDemo)
            {
                if (!uiMainMenu.active)
                {
                    uiMainMenu._Open();
                }
            }
            else
            {
                uiGame.OnExitFromMilkyWay();
            }
        }
    }

    /// <summary>
    /// Skipped in the menu demo and after this root has been destroyed. The game UI is told first
    /// and then closed and freed. backToMainMenu decides both whether the menu reopens and whether
    /// the launch splash restarts; gizmos, audio, GUI input and the lab matrix effect are cleared
    /// either way.
    /// </summary>
    public void OnGameEnd()
    {
        if (GameMain.instance != null && GameMain.instance.isMenuDemo)
        {
            return;
        }
        if (!destroyed)
        {
            Debug.Log("UIRoot.OnGameEnd()");
            uiGame.OnGameEnd();
            CloseGameUI();
            if (backToMainMenu)
            {
                OpenMainMenuUI();
            }
            GameGizmo.ClearGizmos();
            GameAudio.ClearAudio();
            VFInput.ResetGUIStates();
            LabMatrixEffect.DestroyEffect();
            if (backToMainMenu)
            {
                launchSplash.Restart();
            }
        }
    }

    /// <summary>
    /// Fades the exit splash in over 1.5 seconds and quits the application once the tween reaches
    /// its end.
    /// </summary>
    private void ExitProgramSplashTweenIn()
    {
        exitProgramSplashTweener.duration = 1.5f;
        exitProgramSplashTweener.gameObject.SetActive(value: true);
        exitProgramSplashTweener.Play0To1();
        exitProgramSplashTweener.onForwardToEnding += ExitProgramSplashTweenInEnd;
    }

    private void ExitProgramSplashTweenInEnd()
    {
        // The handler unsubscribes itself so it does not fire again on a later forward tween.
        exitProgramSplashTweener.onForwardToEnding -= ExitProgramSplashTweenInEnd;
        DSPGame.ShutApplicationImmediate();
    }

    public static void ClearFatalError()
    {
        UIFatalErrorTip.ClearError();
    }

    /// <summary>
    /// Converts a screen point into the local coordinates of rect. A ray from the overlay canvas
    /// camera is moved into rect's local space and intersected with its z = 0 plane, and the hit's
    /// x and y are returned. Returns false with (-1, -1) when no UIRoot exists or the ray misses
    /// the plane, for example when it runs parallel to it.
    /// </summary>
    public static bool ScreenPointIntoRect(Vector3 screenPoint, RectTransform rect, out Vector2 rectPoint)
    {
        rectPoint = new Vector2(-1f, -1f);
        if (instance == null)
        {
            return false;
        }
        Ray ray = instance.overlayCanvas.worldCamera.ScreenPointToRay(screenPoint);
        ray.origin = rect.InverseTransformPoint(ray.origin);
        ray.direction = rect.InverseTransformVector(ray.direction);
        Plane plane = new Plane(Vector3.forward, 0f);
        if (plane.Raycast(ray, out var distance))
        {
            rectPoint.x = ray.origin.x + ray.direction.x * distance;
            rectPoint.y = ray.origin.y + ray.direction.y * distance;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Projects through the overlay canvas camera; the result is narrowed to x and y, dropping
    /// depth. Returns (0, 0) when there is no instance.
    /// </summary>
    public static Vector2 WorldToScreenPoint(Vector3 worldPos)
    {
        if (instance != null)
        {
            return instance.overlayCanvas.worldCamera.WorldToScreenPoint(worldPos);
        }
        return Vector2.zero;
    }

    /// <summary>
    /// Same as WorldToScreenPoint, but through the top overlay canvas camera.
    /// </summary>
    public static Vector2 WorldToScreenPointTop(Vector3 worldPos)
    {
        if (instance != null)
        {
            return instance.overlayCanvasTop.worldCamera.WorldToScreenPoint(worldPos);
        }
        return Vector2.zero;
    }
}
