/*
 * Watches the local planet each frame and caches its player controller, build menu, factory and
 * player, plus the mecha's auto-reconstruct setting. EnterReconMode toggles the build menu between
 * category 12, which isReconstruct treats as the reconstruct state, and category 0.
 */
using UnityEngine;

// 测试重建建筑
public class TestReconstruct : MonoBehaviour
{
    private PlayerController controller;
    private PlanetFactory factory;
    private Player         player;

    public bool isAutoReConstruct;

    private UIBuildMenu buildMenu;

    public int lastCategory;

    //进行重建
    public void EnterReconMode()
    {
        // The category in effect before the switch is saved here. buildMenu is only looked up by
        // Update once a factory is loaded and a raycast exists, so it stays null until then.
        this.lastCategory = buildMenu.currentCategory;
        if(isReconstruct)
        {
            buildMenu.SetCurrentCategory(0);
        }
        else
        {
            buildMenu.SetCurrentCategory(12);
        }
    }

    //重建状态
    public bool isReconstruct => buildMenu.currentCategory == 12;

    void Start()
    {

    }

    void Update()
    {
        if(GameMain.localPlanet == null || !GameMain.localPlanet.factoryLoaded)
        {
            return;
        }

        controller = GameMain.mainPlayer.controller;

        if(controller.cmd.raycast == null)
        {
            return;
        }

        if(buildMenu == null)
        {
            buildMenu = FindObjectOfType<UIBuildMenu>();
        }

        factory    = GameMain.localPlanet.factory;
        player     = GameMain.data.mainPlayer;

        isAutoReConstruct = player.mecha.constructionModule.autoReconstruct;
    }
}
