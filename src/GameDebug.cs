/*
 * While active and the local planet's factory is loaded, this component draws in-scene debug lines
 * each Update and one on-screen debug panel each OnGUI. Inspector flags choose which factory
 * subsystems take part in each.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class GameDebug : MonoBehaviour
{
    public bool active;

    public GUISkin debugSkin;

    [Header("调试系统选择")]
    public bool debugCargoContainer;
    public bool debugEntities;
    public bool debugTraffic;
    public bool debugCargoPathInScene;
    public bool debugPowerSystem;

    public int debugCargoPathIndex;

    #region View Helper
    /// <summary>
    /// False when the game is missing, there is no local planet or its factory is not loaded. The
    /// asserts run before the null checks on factory and physics.
    /// </summary>
    public bool inFactory
    {
        get
        {
            if (GameMain.isNull)
            {
                return false;
            }
            if (GameMain.localPlanet == null)
            {
                return false;
            }
            if (!GameMain.localPlanet.factoryLoaded)
            {
                return false;
            }
            Assert.NotNull(GameMain.localPlanet.factory);
            Assert.NotNull(GameMain.localPlanet.factoryModel);
            Assert.NotNull(GameMain.localPlanet.physics);
            if (GameMain.localPlanet.factory == null)
            {
                return false;
            }
            if (!GameMain.localPlanet.factoryLoaded)
            {
                return false;
            }
            if (GameMain.localPlanet.physics == null)
            {
                return false;
            }
            return true;
        }
    }
    #endregion

    // Update is called once per frame
    void Update()
    {
        if (active && inFactory)
        {
            // debug system in scene
            if (debugCargoPathInScene)
            {
                // A positive index draws only that path's curve. Zero or a negative index draws
                // every path.
                if (debugCargoPathIndex > 0)
                {
                    GameMain.localPlanet.factory.cargoTraffic.DebugPathCurve(debugCargoPathIndex);
                }
                else
                {
                    GameMain.localPlanet.factory.cargoTraffic.DebugPathCurves();
                }

            }

            if (debugPowerSystem)
            {
                GameMain.localPlanet.factory.powerSystem.DrawDebugLine();
            }

        }
    }

    void OnGUI()
    {   
        if (active && inFactory)
        {
            // The skin is set before any layout call, so the panel and all DGUI helpers draw with
            // it.
            GUI.skin = debugSkin;

            GUILayout.BeginHorizontal();
            // debug system on screen
            DGUI.BeginDebugPanel(1);

            if (debugCargoContainer)
            {
                GameMain.localPlanet.factory.cargoContainer.DebugGUI();
            }


            if (debugEntities)
            {
                GameMain.localPlanet.factory.DebugEntityGUI();
            }

            if (debugTraffic)
            {
                GameMain.localPlanet.factory.cargoTraffic.DebugGUI();
            }

            if (debugPowerSystem)
            {
                GameMain.localPlanet.factory.powerSystem.DebugGUI();
            }

            DGUI.EndDebugPanel();

            GUILayout.EndHorizontal();
        }
    }

    void OnPostRender()
    {

    }
}
