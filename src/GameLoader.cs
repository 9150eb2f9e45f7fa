/*
 * Drives the loading of a game as a frame-numbered sequence inside FixedUpdate, reading the static
 * parameters DSPGame set before creating it. Frame 1 creates GameMain, frame 3 aborts if it failed
 * to appear, and frame 5 loads the local star. Frames 7–8 repeat until the star and the local
 * planet's factory report loaded. Frame 9 readies the data, camera and preferences, and frame 10
 * begins the game, shows save-patch notices and raises onLoadComplete. The loader then destroys
 * itself; while enabled it turns off the main camera's flare layer, and on disable it restores the
 * layer and logs the total load time.
 */
using System;
using UnityEngine;

public class GameLoader : MonoBehaviour
{
    HighStopwatch timer;

    public static GameLoader CreateLoader()
    {
        GameObject gameObject = new GameObject("The game is loading..");
        return gameObject.AddComponent<GameLoader>();
    }

    private void Start()
    {
        UIRoot.instance.OnGameLoadStart();
    }

    /// <summary>
    /// Counts FixedUpdate calls so far. FixedUpdate chooses each step by this value and increments
    /// it at the end of every call.
    /// </summary>
    public int frame;

    private void OnEnable()
    {
        timer = new HighStopwatch();
        timer.Begin();
        if (Camera.main != null)
        {
            FlareLayer flareLayer = Camera.main.GetComponent<FlareLayer>();
            if (flareLayer != null)
            {
                flareLayer.enabled = false;
            }
        }
    }
    private void OnDisable()
    {
        if (Camera.main != null)
        {
            FlareLayer flareLayer = Camera.main.GetComponent<FlareLayer>();
            if (flareLayer != null)
            {
                flareLayer.enabled = true;
            }
        }
        double duration = timer.duration;
        Debug.Log("Game loaded. Loading total time: " + duration.ToString("0.000") + " s");
    }

    public event Action onLoadComplete;

    private void FixedUpdate()
    {
        if (frame == 1)
        {
            DSPGame.CreateGameMainObject();
            DSPGame.Game.isMenuDemo = DSPGame.IsMenuDemo;
        }
        // Disables the component so no later step runs. The failure is then reported through the
        // message box callback, or directly in the menu demo, and the loader is destroyed.
        if (frame == 3 && GameMain.isNull)
        {
            LoadFailed();
            frame = 3;
        }
        if (frame == 5 && GameMain.localStar != null)
        {
            GameMain.localStar.Load();
        }
        // Holding the counter at 7 and then incrementing makes it 8. Frame 9 is therefore reached
        // only after a call at frame 8 in which both the star and the planet factory were loaded.
        if (frame >= 7)
        {
            if (GameMain.localStar != null && !GameMain.localStar.loaded)
            {
                frame = 7;
            }
            if (GameMain.localPlanet != null && !GameMain.localPlanet.factoryLoaded)
            {
                frame = 7;
            }
        }
        if (frame == 9)
        {
            // The guide is started or skipped only when the game is at tick 0; a loaded save past
            // tick 0 skips this.
            if (GameMain.gameTick == 0L)
            {
                if (DSPGame.SkipPrologue)
                {
                    GameMain.data.SkipStandardModeGuide();
                }
                else
                {
                    GameMain.data.StartStandardModeGuide();
                }
            }
            GameMain.data.SetReady();
            GameCamera.instance.SetReady();
            GameMain.preferences.Restore();
            GameMain.preferences.LateRestore();
        }
        if (frame == 10)
        {
            GameMain.Begin();
            // Unity defers Destroy, so the rest of this step still runs. Disabling the component
            // in SelfDestroy triggers OnDisable at once, which restores the flare layer and logs
            // the time.
            SelfDestroy();
            if (!GameMain.instance.isMenuDemo)
            {
                string text = "";
                // Collects a notice for each patch level above the save's patch, up to 15, but the
                // filter admits only levels 1 and 2. A save at patch 0 lists two notices; one at
                // patch 2 or higher lists none, and no box is shown.
                for (int i = GameMain.data.patch + 1; i <= 15; i++)
                {
                    if (i != 3 && i != 4 && i != 5 && i != 6 && i != 7 && i != 8 && i != 9 && i != 10 && i != 11 && i != 12 && i != 13 && i != 14 && i != 15)
                    {
                        text = text + "\r\n" + Localization.Translate("存档补丁提示" + i);
                    }
                }
                if (!string.IsNullOrEmpty(text))
                {
                    UIMessageBox.Show(Localization.Translate("存档修复标题"), Localization.Translate("存档修复提示") + "\r\n" + text, Localization.Translate("确定"), 0);
                }
            }
            // Marks the data as current, so a later load of it starts past every patch level.
            GameMain.data.patch = 15;
            if (onLoadComplete != null)
            {
                onLoadComplete();
            }
        }
        frame++;
    }

    void LoadFailed()
    {
        enabled = false;
        if (!DSPGame.IsMenuDemo)
        {
            // Outside the menu demo, a message box is shown with the callback attached. In the
            // menu demo the callback runs at once, with no message box.
            UIMessageBox.Show(Localization.Translate("无效存档"), Localization.Translate("加载存档失败"), Localization.Translate("确定"), 3, LoadFailedMBCallback);
        }
        else
        {
            LoadFailedMBCallback();
        }
    }

    void LoadFailedMBCallback()
    {
        UIRoot.instance.OnGameLoadFailed();
        SelfDestroy();
    }

    void SelfDestroy()
    {
        enabled = false;
        UnityEngine.Object.Destroy(gameObject);
    }
}
