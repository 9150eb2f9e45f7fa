/*
 * Respawns a dead main player in one of three modes, chosen by whichever inspector flag is set.
 * Each flag is cleared once it is acted on, so setting it causes one respawn.
 */
using UnityEngine;

public class TestPlayerRespawn : MonoBehaviour
{
    public bool RespawnAtOnce = false;
    public bool RespawnKeepPosition = false;
    public bool RespawnAtBirthPoint = false;
    // Start is called before the first frame update
    private void Start()
    {
    }
    // Update is called once per frame
    private void Update()
    {
        if (GameMain.mainPlayer == null || GameMain.mainPlayer.isAlive)
        {
            return;
        }
        // The flags are tested in this order, so when several are set only the first acts this
        // frame. The others stay set and are handled on later frames only while the player is
        // still dead.
        if (RespawnAtOnce)
        {
            GameMain.mainPlayer.controller.actionDeath.Respawn(1);
            RespawnAtOnce = false;
        }
        else if (RespawnKeepPosition)
        {
            GameMain.mainPlayer.controller.actionDeath.Respawn(2);
            RespawnKeepPosition = false;
        }
        else if (RespawnAtBirthPoint)
        {
            GameMain.mainPlayer.controller.actionDeath.Respawn(3);
            RespawnAtBirthPoint = false;
        }
    }
}
