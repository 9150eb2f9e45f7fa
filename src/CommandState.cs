/*
 * Plain value type holding the player controller's current command (kind, mode, state, stage,
 * refId) plus planet and raycast context; SetNoneCommand resets only those first five fields and
 * leaves the vectors and references as they were.
 */
using UnityEngine;

public struct CommandState
{
    public void SetNoneCommand()
    {
        this.type = ECommand.None;
        this.mode = 0;
        this.state = 0;
        this.stage = 0;
        this.refId = 0;
    }

    public ECommand type;

    public int mode;

    public int state;

    public int stage;

    public int refId;

    public Vector3 test;

    public Vector3 target;

    public Vector3 origin;

    public bool onPlanet;

    public PlanetData planetData;

    public PlanetFactory factory;

    public Transform planetTrans;

    public RaycastLogic raycast;
}
