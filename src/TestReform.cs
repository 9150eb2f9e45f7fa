/*
 * Each frame clears reformIndex to -1, and when a game, local planet and main player all exist,
 * sets it to the platform system's reform index for the controller's cmd.test position.
 */
using UnityEngine;

public class TestReform : MonoBehaviour
{
    public bool setDisable;

    public int  reformIndex = -1;

    public int disableSize = 2;

    void Start()
    {

    }

    void Update()
    {
        reformIndex = -1;
        if(GameMain.instance == null)
        {
            return;
        }

        if(GameMain.localPlanet == null)
        {
            return;
        }

        if(GameMain.mainPlayer == null)
        {
            return;
        }

        Vector3 playerPos = GameMain.mainPlayer.controller.cmd.test;

        PlatformSystem platformSystem = GameMain.localPlanet.factory.platformSystem;

        reformIndex = platformSystem.GetReformIndexForPosition(playerPos);
    }
}
