/*
 * Runs the player body each game tick. It builds the command context and the command, reads the
 * input, clears the force, adds gravity, then calls every action object in the order of the
 * actions array. After that it applies the summed force, the rotation and the ground guards, and
 * syncs the local rigidbody frame with universal coordinates. Velocity lives in _lVelocity: it
 * mirrors the rigidbody when not sailing and is the only store while sailing, and every velocity
 * accessor refreshes it. Init must run before GameTick, and Free undoes the hooks Init adds;
 * LateUpdate handles visibility, camera target and position overrides outside the tick.
 */
using System;
using UnityEngine;

public class PlayerController : MonoBehaviour {
    public GameData gameData;
    public Player player;
    public Mecha mecha;
    [SerializeField]
    public Rigidbody rigid;
    public Transform model;
    public Transform posTracker;
    public Transform velTracker;
    [NonSerialized]
    public CommandState cmd;
    [NonSerialized]
    public Camera mainCamera;
    [NonSerialized]
    public Vector4 input0;
    [NonSerialized]
    public Vector4 input1;
    public Ray aimRay;
    public Ray fwdRay;
    /// <summary>
    /// Universal-space copies of aimRay and fwdRay, filled by GetInput; they keep their old values
    /// on ticks where GetInput returns early.
    /// </summary>
    public VectorLF3 aimRayUOrigin;
    public VectorLF3 aimRayUDir;
    public VectorLF3 fwdRayUOrigin;
    public VectorLF3 fwdRayUDir;
    /// <summary>
    /// A one-tick sleep request: SleepRigidBody sets it during the action ticks, GameTick clears it
    /// before them, and RigidbodySafer acts on it.
    /// </summary>
    private bool rigidbodySleep;
    public float overridePlayerSpeed;
    public PlayerAction_Navigate actionNavi;
    public PlayerAction_Rts actionRts;
    public PlayerMove_Walk actionWalk;
    public PlayerMove_Drift actionDrift;
    public PlayerMove_Fly actionFly;
    public PlayerMove_Sail actionSail;
    public PlayerAction_Combat actionCombat;
    public PlayerAction_Pick actionPick;
    public PlayerAction_Mine actionMine;
    public PlayerAction_Build actionBuild;
    public PlayerAction_Inspect actionInspect;
    public PlayerAction_Plant actionPlant;
    public PlayerAction_Death actionDeath;
    public PlayerAction[] actions;
    [NonSerialized]
    public EMovementState movementStateInFrame;
    [NonSerialized]
    public Vector3 velocityOnLanding;
    /// <summary>
    /// Read by UpdateRotation, where magnitudes up to 2 give no roll and 62 gives full roll: (62 -
    /// 2) / 60 = 1.
    /// </summary>
    public float turning_raw;
    /// <summary>
    /// Smoothed roll fraction in -1..1, eased toward the clamped turning value.
    /// </summary>
    public float rolling;
    /// <summary>
    /// Tilt in degrees at full roll, eased toward a target per movement state; states other than
    /// Fly, Drift and Walk keep the last value.
    /// </summary>
    private float rollmax;
    /// <summary>
    /// Blended gravity from ApplyGravity; it and localGravity, the same vector in the local frame,
    /// are zero when its squared length is at most 1e-6.
    /// </summary>
    public VectorLF3 universalGravity;
    public Vector3 localGravity;
    /// <summary>
    /// Set to 1.2 on every sailing tick and lowered by 0.016666668 per non-sailing tick, floored at
    /// 0. From 1.2 it takes 12 ticks to reach 1 and 72 to reach 0.
    /// </summary>
    public float softLandingTime;
    /// <summary>
    /// When true, SetCameraTarget copies the camera target pose onto buildTarget.
    /// </summary>
    public static bool operationWhenBuild;
    public int curTravelStar;
    /// <summary>
    /// Velocity in the local planet frame, or in universal space when there is no local planet; see
    /// the velocity accessors and UpdatePhysicsDirect.
    /// </summary>
    private VectorLF3 _lVelocity;
    /// <summary>
    /// Sum of local forces for the current tick; zeroed by ClearForce and applied by
    /// ApplyLocalForce.
    /// </summary>
    private VectorLF3 _lForce;
    private Quaternion uRotationWanted;
    /// <summary>
    /// Rigidbody velocity saved when a pause begins and restored when it ends.
    /// </summary>
    private Vector3 _vel_before_pause;
    private bool _pauseState;
    /// <summary>
    /// Recomputed by SetCameraTarget each LateUpdate; cameraTargetLockExternal forces it on.
    /// </summary>
    public bool cameraTargetLock;
    public bool cameraTargetLockExternal;
    /// <summary>
    /// World pose of the camera target, saved whenever it is unlocked and restored while locked, so
    /// a locked target stays put in the world.
    /// </summary>
    public Vector3 memCameraTargetPos;
    public Quaternion memCameraTargetRot;
    public Action<EMovementState, EMovementState> onMovementStateChange;
    /// <summary>
    /// Zero while not landed. Set by InitLandPlanetState and OnMovementChangeForLandCheck, which
    /// also moves the old value to lastLandPlanetId on launch.
    /// </summary>
    public int curLandPlanetId;
    public int lastLandPlanetId;
    /// <summary>
    /// Pending universal-position override. LateUpdate applies it once when its length exceeds 0.1
    /// and then zeroes it.
    /// </summary>
    private VectorLF3 desireUPos = VectorLF3.zero;
    private bool _modelVisible = true;
    public static bool buildTargetAutoMove = true;

    /// <summary>
    /// Stays 0 while softLandingTime is 1 or more and rises to 1 as it reaches 0; for example 0.4
    /// gives 0.6.
    /// </summary>
    public float softLandingRecover {
        get {
            return 1f - Mathf.Clamp01(softLandingTime);
        }
    }

    /// <summary>
    /// False until Init has created actionPick.
    /// </summary>
    public bool inPickMode {
        get {
            if (actionPick == null) {
                return false;
            }
            return actionPick.picking || actionPick.pickMode;
        }
    }

    /// <summary>
    /// Must run before GameTick and SetReady. It creates every action, initializes each one with
    /// the player, and leaves the body asleep and fully frozen until SetReady. Each call adds the
    /// land-check handler and the outline hook again; Free removes them.
    /// </summary>
    public void Init() {
        PresetPlayerRotation();
        mainCamera = Camera.main;
        ResetCameraTarget();
        GameCamera.instance.ResetAll3rdPersonCameraPoses();
        cmd = default(CommandState);
        SetCommandStateHeader();
        actionNavi = new PlayerAction_Navigate();
        actionRts = new PlayerAction_Rts();
        actionWalk = new PlayerMove_Walk();
        actionDrift = new PlayerMove_Drift();
        actionFly = new PlayerMove_Fly();
        actionSail = new PlayerMove_Sail();
        actionCombat = new PlayerAction_Combat();
        actionPick = new PlayerAction_Pick();
        actionMine = new PlayerAction_Mine();
        actionBuild = new PlayerAction_Build();
        actionInspect = new PlayerAction_Inspect();
        actionPlant = new PlayerAction_Plant();
        actionDeath = new PlayerAction_Death();
        // This order is the order GameTick calls the actions each tick, so navigation and picking
        // run before the movement actions.
        actions = new PlayerAction[] {
            actionNavi, actionPick, actionRts, actionWalk, actionDrift, actionFly, actionSail,
            actionCombat, actionMine, actionBuild, actionInspect, actionPlant, actionDeath
        };
        foreach (PlayerAction action in actions) {
            action.Init(player);
        }
        rigid.Sleep();
        rigid.constraints = RigidbodyConstraints.FreezeAll;
        _modelVisible = true;
        curTravelStar = 0;
        // Keeps curLandPlanetId and lastLandPlanetId in step with landings and launches.
        onMovementStateChange += OnMovementChangeForLandCheck;
        OutlineRenderer.onOutlineRender += player.gizmo.OnOutlineDraw;
    }

    public void SetWhenGameDataReady() {
        InitLandPlanetState();
    }

    /// <summary>
    /// Counts the player as landed only when on a planet in a state at or below Fly.
    /// OnMovementChangeForLandCheck uses the same enum order, with Sail and above meaning
    /// off-planet.
    /// </summary>
    private void InitLandPlanetState() {
        lastLandPlanetId = 0;
        curLandPlanetId = 0;
        if (player.planetId != 0 && player.movementState <= EMovementState.Fly) {
            curLandPlanetId = player.planetId;
        }
    }

    /// <summary>
    /// Re-syncs the body with the stored player state: the wanted rotation comes from the universal
    /// rotation, roll state and softLandingTime are cleared, and the constraints, rotation and
    /// velocity are set for the current frame of reference.
    /// </summary>
    public void SetReady() {
        uRotationWanted = player.uRotation;
        UpdateRotation();
        turning_raw = 0f;
        rolling = 0f;
        rollmax = 0f;
        rigid.WakeUp();
        softLandingTime = 0f;
        _modelVisible = true;
        // On a planet, up becomes the radial direction and forward becomes the old forward with
        // its radial part removed: Cross(up, forward) gives the side, and Cross(side, up) gives a
        // forward in the tangent plane.
        if (gameData.localPlanet != null) {
            rigid.constraints = RigidbodyConstraints.FreezeRotation;
            Vector3 forward = transform.forward;
            Vector3 up = transform.localPosition.normalized;
            Vector3 side = Vector3.Cross(up, forward);
            Vector3 lookForward = Vector3.Cross(side.normalized, up).normalized;
            transform.localRotation = Quaternion.LookRotation(lookForward, up);
            // Sailing keeps its momentum by rotating the universal velocity back into the planet
            // frame; any other state lands at rest.
            if (player.sailing) {
                velocity = (Vector3)Maths.QInvRotateLF(gameData.relativeRot, player.uVelocity);
            }
            else {
                velocity = Vector3.zero;
            }
            if (player.movementState == EMovementState.Fly) {
                actionFly.targetAltitude = 15f;
            }
        }
        else {
            rigid.constraints = RigidbodyConstraints.FreezeAll;
            transform.localRotation = Quaternion.identity;
            velocity = (Vector3)player.uVelocity;
        }
        actionBuild.SetReady();
    }

    /// <summary>
    /// Computes, without applying it, the rotation ResetTransRotation applies: up is radial and
    /// forward is world up projected onto the tangent plane. Near the poles Cross(up, Vector3.up)
    /// vanishes, so side falls back to right scaled by up.y. For up (0,1,0) that gives side (1,0,0)
    /// and forward (0,0,1); for up (0,-1,0), side (-1,0,0) and forward also (0,0,1).
    /// </summary>
    public Quaternion GetCorrectTransRotation() {
        if (gameData.localPlanet == null) {
            return Quaternion.identity;
        }
        Vector3 up = transform.localPosition.normalized;
        Vector3 side = Vector3.Cross(up, Vector3.up);
        if (side.sqrMagnitude < 1e-07f) {
            side = Vector3.right * up.y;
        }
        side.Normalize();
        return Quaternion.LookRotation(Vector3.Cross(side, up).normalized, up);
    }

    /// <summary>
    /// Applies the upright rotation to both the transform and the rigidbody, so the physics step
    /// does not undo it, then clears turning and roll. Without a planet it uses identity.
    /// </summary>
    public Quaternion ResetTransRotation() {
        if (gameData.localPlanet == null) {
            transform.localRotation = Quaternion.identity;
            rigid.rotation = Quaternion.identity;
            UpdateRotation();
            turning_raw = 0f;
            rolling = 0f;
            rollmax = 0f;
            return Quaternion.identity;
        }
        Vector3 up = transform.localPosition.normalized;
        Vector3 side = Vector3.Cross(up, Vector3.up);
        if (side.sqrMagnitude < 1e-07f) {
            side = Vector3.right * up.y;
        }
        side.Normalize();
        Quaternion rotation = Quaternion.LookRotation(Vector3.Cross(side, up).normalized, up);
        transform.localRotation = rotation;
        rigid.WakeUp();
        rigid.rotation = rotation;
        UpdateRotation();
        turning_raw = 0f;
        rolling = 0f;
        rollmax = 0f;
        return rotation;
    }

    /// <summary>
    /// GameTick cannot run after this until Init builds the actions array again.
    /// </summary>
    public void Free() {
        if (actions != null) {
            foreach (PlayerAction action in actions) {
                action.Free();
            }
            actions = null;
        }
        onMovementStateChange = null;
        // Assigning null removes every subscriber of the static event, not only the hook Init
        // added.
        OutlineRenderer.onOutlineRender = null;
    }

    /// <summary>
    /// The order matters. The command is settled before input. Force is cleared and gravity added
    /// before the actions add theirs. The summed force and rotation are applied before the ground
    /// guards. UpdatePhysicsDirect converts positions to universal coordinates before UpdateTracker
    /// reads them.
    /// </summary>
    public void GameTick(long time) {
        UpdateEnvironment();
        SetCommandStateHeader();
        UpdateCommandState();
        GetInput();
        HandleBaseInput();
        ClearForce();
        ApplyGravity();
        rigidbodySleep = false;
        // Snapshot of the state at tick start, compared after the actions to detect a change.
        EMovementState stateBefore = movementStateInFrame = player.movementState;
        velocityOnLanding = Vector3.zero;
        // The build model's early and late ticks bracket all action ticks.
        actionBuild.model.EarlyGameTickIgnoreActive();
        foreach (PlayerAction action in actions) {
            action.GameTick(time);
        }
        actionBuild.model.LateGameTickIgnoreActive();
        ApplyLocalForce();
        UpdateRotation();
        RigidbodySafer();
        UpdatePhysicsDirect();
        UpdateTracker();
        player.movementState = movementStateInFrame;
        if (movementStateInFrame != stateBefore) {
            NotifyMovementStateChange(stateBefore, player.movementState);
        }
        // Applied after the physics sync; the setter also writes the rigidbody when not sailing,
        // so the next physics step starts from it.
        if (velocityOnLanding.sqrMagnitude > 0f) {
            velocity = velocityOnLanding;
        }
        // In the menu demo, outside the combat cutscene, the player is hidden and its object
        // deactivated after the tick.
        if (DSPGame.IsMenuDemo && !DSPGame.IsCombatCutscene) {
            modelVisible = false;
            gameObject.SetActive(false);
        }
    }

    private void UpdateTracker() {
        if (posTracker != null) {
            // The tracker sits at the universal position scaled by 0.00025; a uPosition of length
            // 40000 puts it 10 units from the origin.
            posTracker.localPosition = (Vector3)(player.uPosition * 0.00025);
            posTracker.localRotation = player.uRotation;
        }
        // Skipped below 0.01 speed so LookRotation never gets a near-zero direction.
        if (velTracker != null && player.uVelocity.magnitude > 0.01f) {
            velTracker.rotation = Quaternion.LookRotation((Vector3)player.uVelocity);
        }
    }

    private void UpdateEnvironment() {
        // Without a local planet the movement state is forced to Sail before anything else in the
        // tick reads it.
        if (gameData.localPlanet == null) {
            player.movementState = EMovementState.Sail;
        }
        if (player.warpCommand) {
            // Ramps up by 0.0055655558 per tick and is clamped at 1, so a full rise from 0 takes
            // 180 ticks; dropping by 0.06667667 takes it from 1 back to 0 in 15 ticks.
            player.warpState += 0.0055655558f;
            if (player.warpState > 1f) {
                player.warpState = 1f;
            }
        }
        else {
            player.warpState -= 0.06667667f;
            if (player.warpState <= 0f) {
                player.warpState = 0f;
            }
        }
    }

    private void SetCommandStateHeader() {
        PlanetData localPlanet = gameData.localPlanet;
        // Only a planet whose factory is loaded counts; otherwise every planet field, raycast
        // included, is null, so readers must check onPlanet first.
        cmd.onPlanet = localPlanet != null && localPlanet.factoryLoaded;
        if (cmd.onPlanet) {
            cmd.planetData = gameData.localPlanet;
            cmd.factory = player.factory;
            cmd.planetTrans = player.planetTrans;
            cmd.raycast = gameData.localPlanet.physics.raycastLogic;
        }
        else {
            cmd.planetData = null;
            cmd.factory = null;
            cmd.planetTrans = null;
            cmd.raycast = null;
        }
        cmd.origin = player.position;
    }

    private void UpdateCommandState() {
        // A dead player empties the hand, drops the command and the hover highlight, and skips
        // everything below.
        if (!player.isAlive) {
            player.SetHandItems(0, 0, 0);
            cmd.SetNoneCommand();
            player.gizmo.SetMouseOverTarget(EObjectType.Entity, 0, 0, 0);
            return;
        }
        // A fullscreen GUI cancels pick mode and manual attack. Otherwise picking and manual
        // attacking hold only while rtsConfirm is pressed, and only with pick mode or combat state
        // on.
        if (VFInput.inFullscreenGUI) {
            actionPick.pickMode = false;
            actionPick.picking = false;
            actionCombat.manualAttacking = false;
        }
        else {
            actionPick.picking = actionPick.pickMode && VFInput.rtsConfirm.pressing;
            actionCombat.manualAttacking = player.combatState && VFInput.rtsConfirm.pressing;
        }
        if (actionPick.picking) {
            player.SetHandItems(0, 0, 0);
        }
        // A held item gives Build when its prototype can build, build input is ready and the
        // item's gas rule matches the planet; otherwise it gives Hand.
        if (player.inhandItemId > 0) {
            ItemProto handProto = LDB.items.Select(player.inhandItemId);
            if (handProto != null) {
                if (cmd.type == ECommand.Plant) {
                    actionPlant.SetNoneMode();
                }
                bool canBuild = handProto.CanBuild && VFInput.readyToBuild;
                if (player.planetData != null) {
                    bool buildInGas = handProto.BuildInGas;
                    // Example: an item with BuildInGas set stays buildable on a gas planet but
                    // becomes Hand on any other planet, and an item without it is the reverse.
                    // Without planetData the rule is not checked.
                    canBuild &= player.planetData.type == EPlanetType.Gas ? buildInGas : !buildInGas;
                }
                cmd.type = canBuild ? ECommand.Build : ECommand.Hand;
                cmd.mode = cmd.type == ECommand.Build ? handProto.BuildMode : 0;
                // Switching to a different item restarts stage and state; holding the same item
                // keeps its progress.
                if (cmd.refId != player.inhandItemId) {
                    cmd.refId = player.inhandItemId;
                    cmd.stage = 0;
                    cmd.state = 0;
                }
                if (cmd.type == ECommand.Hand && player.inhandItemCount == 0) {
                    player.SetHandItems(0, 0, 0);
                }
            }
            else {
                player.SetHandItems(0, 0, 0);
            }
            actionPick.pickMode = false;
        }
        else if (actionPlant.handVeinProtoId > 0 || actionPlant.handVegeProtoId > 0 || actionPlant.removalMode) {
            player.SetHandItems(0, 0, 0);
            cmd.type = ECommand.Plant;
        }
        else if (cmd.type == ECommand.Hand || !VFInput.readyToBuild) {
            cmd.type = ECommand.None;
            cmd.mode = 0;
            cmd.state = 0;
            cmd.refId = 0;
            cmd.stage = 0;
        }
        else if (cmd.type == ECommand.Build) {
            if (cmd.mode > 0) {
                cmd.mode = 0;
            }
            if (actionBuild.blueprintMode == EBlueprintMode.None) {
                cmd.refId = 0;
                cmd.stage = 0;
            }
        }

        // readyToBuild was taken before the tick left or reached a planet; the header's onPlanet is
        // this tick's, and the raycast below is there only with it.
        if (VFInput.readyToBuild && cmd.onPlanet) {
            // The build key switches any other command to Build when the pointer is in the screen:
            // it consumes the key, empties the hand and resets the input axes. Picking is
            // cancelled even if Build was already on.
            if (VFInput._buildModeKey) {
                if (cmd.type != ECommand.Build && VFInput.inScreen) {
                    VFInput.UseBuildKey();
                    if (player.inhandItemId > 0) {
                        player.SetHandItems(0, 0, 0);
                    }
                    cmd.type = ECommand.Build;
                    VFInput.ResetAllAxes();
                }
                actionPick.pickMode = false;
                actionPick.picking = false;
            }
            else if (VFInput._copyBlueprintKey && VFInput.inScreen) {
                OpenBlueprintCopyMode();
            }
            else if (VFInput._pasteBlueprintKey && VFInput.inScreen && GameMain.history.blueprintLimit > 0) {
                // Paste with an empty clipboard opens the blueprint browser. In copy mode with a
                // non-empty copied blueprint, that blueprint is pasted. Otherwise null is passed,
                // which OpenBlueprintPasteMode replaces with the clipboard.
                if (BlueprintData.IsNullOrEmpty(actionBuild.blueprintClipboard)) {
                    UIRoot.instance.uiGame.OpenBlueprintBrowser();
                }
                else if (actionBuild.blueprintMode == EBlueprintMode.Copy && !BlueprintData.IsNullOrEmpty(actionBuild.blueprintCopyTool.blueprint)) {
                    OpenBlueprintPasteMode(actionBuild.blueprintCopyTool.blueprint, actionBuild.blueprintCopyTool.blueprintPath);
                }
                else {
                    OpenBlueprintPasteMode(null, "");
                }
            }

            // These commands are re-chosen from the hover target every tick; Build, Plant and Hand
            // keep their type here.
            bool freeCommand = cmd.type == ECommand.None || cmd.type == ECommand.Move || cmd.type == ECommand.Follow || cmd.type == ECommand.Mine;
            if (!actionPick.pickMode && freeCommand) {
                // Priority: enemy (Follow), then enemy base (highlight only; type and target stay
                // as they were), then vegetation or vein (Mine), then entity or prebuild (Follow),
                // then a plain physics raycast (Move) or None.
                if (cmd.raycast.castEnemy.id != 0) {
                    cmd.type = ECommand.Follow;
                    cmd.target = cmd.raycast.castObjectPos;
                    cmd.test = cmd.raycast.castHit.point;
                    // An enemy without a collider id is highlighted by enemy id, otherwise by its
                    // collider.
                    if (cmd.raycast.castCollider.objId == 0) {
                        player.gizmo.SetMouseOverTarget(EObjectType.Enemy, cmd.raycast.castEnemy.id, 0, 0);
                    }
                    else {
                        player.gizmo.SetMouseOverTarget(cmd.raycast.castCollider.objType, cmd.raycast.castCollider.objId, 0, 0);
                    }
                }
                else if (cmd.raycast.castEnemyBaseId > 0) {
                    player.gizmo.SetMouseOverTarget(EObjectType.Enemy, 0, cmd.raycast.castEnemyBaseId, cmd.raycast.castEnemyFormId);
                }
                else if (cmd.raycast.castVege.id != 0 || cmd.raycast.castVein.id != 0) {
                    cmd.type = ECommand.Mine;
                    cmd.target = cmd.raycast.castObjectPos;
                    cmd.test = cmd.raycast.castHit.point;
                    player.gizmo.SetMouseOverTarget(cmd.raycast.castCollider.objType, cmd.raycast.castCollider.objId, 0, 0);
                }
                else if (cmd.raycast.castEntity.id != 0 || cmd.raycast.castPrebuild.id != 0) {
                    cmd.type = ECommand.Follow;
                    cmd.target = cmd.raycast.castObjectPos;
                    cmd.test = cmd.raycast.castHit.point;
                    player.gizmo.SetMouseOverTarget(cmd.raycast.castCollider.objType, cmd.raycast.castCollider.objId, 0, 0);
                }
                else {
                    RaycastHit hit;
                    // Casts from the mouse up to 800 units against layer mask 8720, triggers
                    // included; a hit gives a Move to the hit point.
                    if (Physics.Raycast(mainCamera.ScreenPointToRay(Input.mousePosition), out hit, 800f, 8720, QueryTriggerInteraction.Collide)) {
                        cmd.type = ECommand.Move;
                        cmd.test = cmd.target = hit.point;
                    }
                    else {
                        cmd.type = ECommand.None;
                        cmd.test = cmd.target = Vector3.zero;
                    }
                    player.gizmo.SetMouseOverTarget(EObjectType.Entity, 0, 0, 0);
                }
                // Free commands never carry a mode, state, stage or refId.
                cmd.mode = 0;
                cmd.state = 0;
                cmd.stage = 0;
                cmd.refId = 0;
            }
            else if (cmd.type == ECommand.Build) {
                if (actionBuild.activeTool == null) {
                    // With no active tool, the sign of castObjectId picks the kind: positive is an
                    // entity, negative a prebuild with the sign removed, so -12 highlights
                    // prebuild 12, and zero clears the highlight.
                    if (actionBuild.noneTool.castObjectId > 0) {
                        player.gizmo.SetMouseOverTarget(EObjectType.Entity, actionBuild.noneTool.castObjectId, 0, 0);
                    }
                    else if (actionBuild.noneTool.castObjectId < 0) {
                        player.gizmo.SetMouseOverTarget(EObjectType.Prebuild, -actionBuild.noneTool.castObjectId, 0, 0);
                    }
                    else {
                        player.gizmo.SetMouseOverTarget(EObjectType.Entity, 0, 0, 0);
                    }
                }
                else {
                    player.gizmo.SetMouseOverTarget(EObjectType.Entity, 0, 0, 0);
                }
            }
            else if (cmd.type == ECommand.Plant) {
                player.gizmo.SetMouseOverTarget(EObjectType.Entity, 0, 0, 0);
            }

            // Pick mode clears the highlight last, overriding any branch above.
            if (inPickMode) {
                player.gizmo.SetMouseOverTarget(EObjectType.Entity, 0, 0, 0);
            }
        }
        else {
            // Off-planet or without build input, a Hand command is kept so the held item stays,
            // and any other command is cleared along with its target.
            if (cmd.type != ECommand.Hand) {
                cmd.SetNoneCommand();
                cmd.target = Vector3.zero;
                cmd.test = Vector3.zero;
            }
            if (player.inhandItemId > 0 && player.inhandItemCount == 0) {
                player.SetHandItems(0, 0, 0);
            }
            player.gizmo.SetMouseOverTarget(EObjectType.Entity, 0, 0, 0);
        }
    }

    private void GetInput() {
        // Every early return below leaves both inputs at zero and the rays unchanged from the last
        // tick.
        input0 = Vector4.zero;
        input1 = Vector4.zero;
        if (VFInput.inFullscreenGUI) {
            return;
        }
        if (UIGame.viewMode >= EViewMode.Starmap) {
            return;
        }
        if (gameData.disableController) {
            return;
        }
        if (!player.isAlive) {
            return;
        }
        if (VFInput._moveLeft) {
            input0.x--;
        }
        if (VFInput._moveRight) {
            input0.x++;
        }
        if (VFInput._moveForward) {
            input0.y++;
        }
        if (VFInput._moveBackward) {
            input0.y--;
        }
        // Normalized before z is set, so jump never shortens movement; (1,1) becomes about
        // (0.707,0.707).
        input0.Normalize();
        input0.z = VFInput._jump.onDown ? 1f : 0f;
        if (VFInput._rollLeft) {
            input1.x--;
        }
        if (VFInput._rollRight) {
            input1.x++;
        }
        if (VFInput._pullUp) {
            input1.y++;
        }
        if (VFInput._pushDown) {
            input1.y--;
        }
        UIZScreen zScreen = UIRoot.instance.uiGame.zScreen;
        Camera overlayCamera = UIRoot.instance.overlayCanvas.worldCamera;
        // fwdRay goes through the screen point of the target cursor. aimRay is the same ray unless
        // the zScreen is active, in which case it goes through the zScreen cursor.
        Vector3 targetScreenPos = overlayCamera.WorldToScreenPoint(zScreen.targetCursor.transform.position);
        fwdRay = GameCamera.main.ScreenPointToRay(targetScreenPos);
        aimRay = fwdRay;
        if (zScreen.active) {
            Vector3 cursorScreenPos = overlayCamera.WorldToScreenPoint(zScreen.cursorTrans.position);
            aimRay = GameCamera.main.ScreenPointToRay(cursorScreenPos);
        }
        // Origins are rotated by relativeRot and offset by relativePos; directions are only
        // rotated.
        fwdRayUOrigin = gameData.relativePos + Maths.QRotateLF(gameData.relativeRot, (VectorLF3)fwdRay.origin);
        fwdRayUDir = Maths.QRotateLF(gameData.relativeRot, (VectorLF3)fwdRay.direction);
        aimRayUOrigin = gameData.relativePos + Maths.QRotateLF(gameData.relativeRot, (VectorLF3)aimRay.origin);
        aimRayUDir = Maths.QRotateLF(gameData.relativeRot, (VectorLF3)aimRay.direction);
    }

    private void HandleBaseInput() {
        if (cmd.type == ECommand.Hand) {
            // Putting items back needs a Hand command, a pointer not over storage and no blocking
            // UI; it empties the hand and resets the command.
            if (VFInput._putBackItems && VFInput.mouseInStorage == null && !UIBlockZone.blocked) {
                player.SetHandItems(0, 0, 0);
                cmd.type = ECommand.None;
                cmd.mode = 0;
                cmd.stage = 0;
                cmd.state = 0;
                cmd.refId = 0;
            }
        }
        if (player.inhandItemId > 0 && player.inhandItemCount > 0 && VFInput.discardItem.onDown) {
            // With shift the hand is cleared field by field and nothing is thrown; without it the
            // items are thrown.
            if (VFInput.shift) {
                player.SetHandItemId_Unsafe(0);
                player.SetHandItemCount_Unsafe(0);
                player.SetHandItemInc_Unsafe(0);
            }
            else {
                player.ThrowHandItems();
            }
        }
        // Runs every tick after the command and input are settled.
        actionBuild.UpdateBuildTarget();
    }

    /// <summary>
    /// While sailing, returns the cached velocity last set by UpdatePhysicsDirect or the setter;
    /// otherwise refreshes it from the rigidbody.
    /// </summary>
    public float speed {
        get {
            if (!player.sailing) {
                _lVelocity = (VectorLF3)rigid.velocity;
            }
            return (float)_lVelocity.magnitude;
        }
    }

    public Vector3 velocity {
        get {
            if (!player.sailing) {
                _lVelocity = (VectorLF3)rigid.velocity;
            }
            return (Vector3)_lVelocity;
        }
        // While sailing only the cache is written, because UpdatePhysicsDirect zeroes the
        // rigidbody velocity on every sailing tick.
        set {
            if (!player.sailing) {
                rigid.velocity = value;
            }
            _lVelocity = (VectorLF3)value;
        }
    }

    /// <summary>
    /// Up is radial on a planet and transform.up in space; horizontal² = total² - (v·up)², floored
    /// at 0 against rounding. Example: v (3,4,0) with up (0,1,0) gives 25 - 16 = 9, so 3.
    /// </summary>
    public float horzSpeed {
        get {
            if (!player.sailing) {
                _lVelocity = (VectorLF3)rigid.velocity;
            }
            Vector3 up = gameData.localPlanet != null ? player.position.normalized : transform.up;
            Vector3 vel = (Vector3)_lVelocity;
            float totalSqr = (float)_lVelocity.sqrMagnitude;
            float vertical = up.x * vel.x + up.y * vel.y + up.z * vel.z;
            vertical *= vertical;
            float horizontalSqr = totalSqr - vertical;
            if (horizontalSqr < 0f) {
                horizontalSqr = 0f;
            }
            return Mathf.Sqrt(horizontalSqr);
        }
    }

    /// <summary>
    /// Removes the component along up; v (3,4,0) with up (0,1,0) gives (3,0,0).
    /// </summary>
    public Vector3 horzVelocity {
        get {
            if (!player.sailing) {
                _lVelocity = (VectorLF3)rigid.velocity;
            }
            Vector3 up = gameData.localPlanet != null ? player.position.normalized : transform.up;
            Vector3 vel = (Vector3)_lVelocity;
            return vel - up * (up.x * vel.x + up.y * vel.y + up.z * vel.z);
        }
    }

    /// <summary>
    /// Signed: positive away from the planet center, or along transform.up in space.
    /// </summary>
    public float vertSpeed {
        get {
            if (!player.sailing) {
                _lVelocity = (VectorLF3)rigid.velocity;
            }
            Vector3 up = gameData.localPlanet != null ? player.position.normalized : transform.up;
            Vector3 vel = (Vector3)_lVelocity;
            return up.x * vel.x + up.y * vel.y + up.z * vel.z;
        }
    }

    public Vector3 vertVelocity {
        get {
            if (!player.sailing) {
                _lVelocity = (VectorLF3)rigid.velocity;
            }
            Vector3 up = gameData.localPlanet != null ? player.position.normalized : transform.up;
            Vector3 vel = (Vector3)_lVelocity;
            return up * (up.x * vel.x + up.y * vel.y + up.z * vel.z);
        }
    }

    public void ClearForce() {
        _lForce = VectorLF3.zero;
    }

    /// <summary>
    /// Forces are in the local frame and summed until ApplyLocalForce; they act as accelerations
    /// there.
    /// </summary>
    public void AddLocalForce(Vector3 force) {
        _lForce += (VectorLF3)force;
    }

    public void AddLocalForce(VectorLF3 force) {
        _lForce += force;
    }

    /// <summary>
    /// Applied as a velocity change, so mass is ignored. The step is clamped to 1/60..1/20 s, so a
    /// gravity of 10 adds about 0.167 per tick at 60 Hz. While sailing the summed force is dropped
    /// at the next ClearForce.
    /// </summary>
    public void ApplyLocalForce() {
        if (!player.sailing) {
            float deltaTime = Mathf.Clamp(Time.fixedDeltaTime, 0.016666668f, 0.050000004f);
            rigid.AddForce((Vector3)(_lForce * (double)deltaTime), ForceMode.VelocityChange);
        }
    }

    /// <summary>
    /// While sailing, uPosition and uVelocity are the source and the local body follows them;
    /// otherwise the rigidbody is the source and the universal values are derived from it.
    /// </summary>
    public void UpdatePhysicsDirect() {
        if (player.sailing) {
            if (gameData.localPlanet != null) {
                Vector3 localPos = (Vector3)Maths.QInvRotateLF(gameData.relativeRot, player.uPosition - gameData.relativePos);
                float distance = localPos.magnitude;
                // Within 5 units of the planet radius, the position is pushed out to terrain
                // height if below it. Example: a ground height of 200.5 at distance 200 scales the
                // position by 1.0025. uPosition is then rewritten to match.
                if (distance - gameData.localPlanet.realRadius < 5f) {
                    float groundHeight = gameData.localPlanet.data.QueryModifiedHeight(localPos) * gameData.localPlanet.scale;
                    if (distance < groundHeight) {
                        localPos *= groundHeight / distance;
                    }
                    player.uPosition = gameData.relativePos + (VectorLF3)(gameData.relativeRot * localPos);
                }
                // Local velocity is taken relative to the planet surface motion at that point,
                // then rotated into the planet frame.
                _lVelocity = (VectorLF3)(Quaternion.Inverse(gameData.relativeRot) * (Vector3)(player.uVelocity - gameData.localPlanet.GetUniversalVelocityAtLocalPoint(GameMain.gameTime, localPos)));
                player.transform.localPosition = localPos;
                rigid.position = localPos;
            }
            else {
                _lVelocity = player.uVelocity;
                transform.localPosition = Vector3.zero;
                rigid.position = Vector3.zero;
            }
            rigid.velocity = Vector3.zero;
            // Keeps softLandingRecover at 0 until 12 ticks after sailing ends.
            softLandingTime = 1.2f;
        }
        else {
            VectorLF3 planetVelocity = VectorLF3.zero;
            if (gameData.localPlanet != null) {
                planetVelocity = gameData.localPlanet.GetUniversalVelocityAtLocalPoint(GameMain.gameTime, player.position);
            }
            _lVelocity = (VectorLF3)rigid.velocity;
            player.uPosition = gameData.relativePos + Maths.QRotateLF(gameData.relativeRot, (VectorLF3)player.position);
            // The planet's own velocity at the player's point is added back, so uVelocity is
            // absolute.
            player.uVelocity = Maths.QRotateLF(gameData.relativeRot, _lVelocity) + planetVelocity;
            softLandingTime -= 0.016666668f;
            if (softLandingTime < 0f) {
                softLandingTime = 0f;
            }
        }
        rigid.constraints = gameData.localPlanet == null ? RigidbodyConstraints.FreezeAll : RigidbodyConstraints.FreezeRotation;
    }

    public void SleepRigidBody() {
        rigidbodySleep = true;
    }

    /// <summary>
    /// Keeps the body from staying sunk below the surface, and grants a sleep request only when the
    /// body is not inside the ground.
    /// </summary>
    private void RigidbodySafer() {
        bool onGround = true;
        if (gameData.localPlanet != null) {
            // Gas planets use the plain radius; others query the terrain height at the player
            // position.
            float groundHeight = gameData.localPlanet.realRadius;
            if (gameData.localPlanet.type != EPlanetType.Gas) {
                groundHeight = gameData.localPlanet.data.QueryModifiedHeight(player.position);
            }
            float distance = player.position.magnitude;
            // More than 2 units below ground snaps the body to 0.1 above it and stops it: ground
            // 200 at distance 197 moves it to 200.1. The distance > 0 check avoids dividing by
            // zero.
            if (distance < groundHeight - 2f && distance > 0f) {
                player.position = player.position / distance * (groundHeight + 0.1f);
                rigid.position = player.position;
                velocity = Vector3.zero;
            }
            Vector3 rayOrigin = transform.localPosition + transform.localPosition.normalized;
            Vector3 rayDirection = -rayOrigin.normalized;
            float clearance = 1f;
            RaycastHit hit;
            // Casts 2 units inward from 1 unit above the body against layer mask 8704. Clearance
            // is the hit distance minus 1: a hit at 1.5 means 0.5 above, and no hit counts as 1.
            if (Physics.Raycast(new Ray(rayOrigin, rayDirection), out hit, 2f, 8704, QueryTriggerInteraction.Collide)) {
                clearance = hit.distance - 1f;
            }
            // A clearance below -0.01 means the body is inside the ground, so the sleep request is
            // refused.
            if (clearance < -0.01f) {
                onGround = false;
            }
        }
        // Without a local planet onGround stays true, so only the request decides.
        if (rigidbodySleep & onGround) {
            if (!rigid.IsSleeping()) {
                rigid.Sleep();
            }
        }
        else if (rigid.IsSleeping()) {
            rigid.WakeUp();
        }
    }

    private void UpdateRotation() {
        PlanetData localPlanet = gameData.localPlanet;
        Quaternion planetRotation = localPlanet == null ? Quaternion.identity : localPlanet.runtimeRotation;
        if (player.sailing) {
            // Faces the visual velocity plus a 0.01 bias along the current facing, so a zero
            // velocity still gives a valid look direction. Up blends toward the poser's target by
            // input_aff_0, and the rotation eases 15% per tick.
            VectorLF3 lookDir = actionSail.visual_uvel;
            lookDir += (VectorLF3)(player.uRotation * new Vector3(0f, 0f, 0.01f));
            if (!gameData.disableController && player.isAlive) {
                uRotationWanted = Quaternion.LookRotation((Vector3)lookDir, Quaternion.Slerp(player.uRotation, actionSail.sailPoser.targetURot, (float)actionSail.input_aff_0) * Vector3.up);
                player.uRotation = Quaternion.Slerp(player.uRotation, uRotationWanted, 0.15f);
            }
            // The model rotation is the universal rotation expressed in the planet's rotating
            // frame.
            model.rotation = Quaternion.Inverse(planetRotation) * player.uRotation;
            return;
        }

        Vector3 faceDir = horzVelocity;
        if (player.currentOrder != null) {
            // For Mine, Build and Attack orders, the player faces the object when its squared
            // distance is below 1.5 times the squared object-to-target distance. Object at 2 and
            // target at 2 from it: 4 < 6, so it faces the object; object at 3: 9 > 6, so it keeps
            // the velocity direction.
            if (player.currentOrder.type == EOrderType.Mine || player.currentOrder.type == EOrderType.Build || player.currentOrder.type == EOrderType.Attack) {
                Vector3 toObject = player.currentOrder.objPos - player.position;
                Vector3 objectToTarget = player.currentOrder.objPos - player.currentOrder.target;
                if (toObject.sqrMagnitude < objectToTarget.sqrMagnitude * 1.5f) {
                    faceDir = toObject;
                }
            }
        }
        faceDir += model.forward * 0.01f;
        if (!gameData.disableController && player.isAlive) {
            uRotationWanted = planetRotation * Quaternion.LookRotation(faceDir, player.position);
            // The radial position is used as up. States above Walk turn at 15% per tick, Walk and
            // below at 25%.
            player.uRotation = Quaternion.Slerp(player.uRotation, uRotationWanted, player.movementState > EMovementState.Walk ? 0.15f : 0.25f);
        }
        model.rotation = Quaternion.Inverse(planetRotation) * player.uRotation;
        Vector3 euler = model.localEulerAngles;
        // Only yaw is kept from the rotation; the roll is rebuilt below and pitch stays zero.
        euler.x = euler.z = 0f;
        float lerpRate = 0.03f;
        float turning = turning_raw;
        if (turning > 0f) {
            turning = Mathf.Max(0f, turning - 2f);
        }
        else {
            turning = Mathf.Min(0f, turning + 2f);
        }
        // Turning and the easing speed depend on horizontal speed: at rest the turning contributes
        // nothing and lerpRate is 0.13, and at speed 1 or more the turning counts fully and
        // lerpRate is 0.03.
        turning *= Mathf.Clamp01(horzSpeed);
        lerpRate += 0.1f * Mathf.Clamp01(1f - horzSpeed);
        rolling = Mathf.Lerp(rolling, Mathf.Clamp(turning / 60f, -1f, 1f), lerpRate);
        // The 0.8 power boosts small rolls: 0.5 becomes about 0.574, keeping its sign.
        float rollAmount = Mathf.Pow(Mathf.Abs(rolling), 0.8f) * Mathf.Sign(rolling);
        if (player.movementState == EMovementState.Fly) {
            float altitudeFactor = 1f;
            if (GameMain.localPlanet != null) {
                // Flying tilts 20° at 7 units above the radius and 40° from about 13.67 above,
                // with a linear blend between.
                altitudeFactor = Mathf.Clamp01((player.position.magnitude - GameMain.localPlanet.realRadius - 7f) * 0.15f);
            }
            rollmax = Mathf.Lerp(rollmax, Mathf.Lerp(20f, 40f, altitudeFactor), 0.15f);
        }
        else if (player.movementState == EMovementState.Drift) {
            rollmax = Mathf.Lerp(rollmax, 20f, 0.15f);
        }
        else if (player.movementState == EMovementState.Walk) {
            rollmax = Mathf.Lerp(rollmax, 12f, 0.15f);
        }
        euler.z = rollAmount * -rollmax;
        model.localEulerAngles = euler;
    }

    public void ApplyGamePauseState(bool isPaused) {
        // Only transitions act: entering a pause saves the velocity and sleeps the body, and
        // leaving restores both. Repeated calls with the same value change nothing.
        if (isPaused) {
            if (!_pauseState) {
                _vel_before_pause = rigid.velocity;
                rigid.Sleep();
            }
        }
        else if (_pauseState) {
            rigid.WakeUp();
            rigid.velocity = _vel_before_pause;
        }
        _pauseState = isPaused;
    }

    private void ApplyGravity() {
        VectorLF3 gravity = VectorLF3.zero;
        if (GameMain.localStar != null) {
            StarData star = GameMain.localStar;
            double totalWeight = 0d;
            VectorLF3 weightedSum = VectorLF3.zero;
            // Each planet's weight is 11^p - 1, with p = max((5000 + radius - d) / 2500, 0). For
            // radius 200: d 5200 gives 0, d 2700 gives 10, and d 200 gives 120. A nearer planet
            // therefore dominates the blend.
            for (int i = 0; i < star.planetCount; i++) {
                PlanetData planet = star.planets[i];
                VectorLF3 toPlanet = planet.uPosition - player.uPosition;
                double distance = toPlanet.magnitude;
                if (distance > 1d) {
                    double proximity = Math.Max((5000f + planet.realRadius - (float)distance) / 2500f, 0f);
                    double weight = Math.Pow(11d, proximity) - 1d;
                    VectorLF3 direction = toPlanet / distance;
                    double radiusRatio = distance / planet.realRadius;
                    double scaledRatio = radiusRatio * 0.8f;
                    // Inside the radius strength grows linearly with d/r; outside it falls as
                    // 1/(0.8·d/r)², capped at 1, so it stays full out to 1.25 radii.
                    double falloff = radiusRatio < 1d ? radiusRatio : 1d / (scaledRatio * scaledRatio);
                    if (falloff > 1d) {
                        falloff = 1d;
                    }
                    // Surface strength grows with the square root of the radius: radius 200 gives
                    // about 49.5.
                    double surfaceGravity = Math.Sqrt((double)planet.realRadius) * 3.5;
                    weightedSum += direction * (surfaceGravity * falloff * weight);
                    totalWeight += weight;
                }
            }
            VectorLF3 toStar = star.uPosition - player.uPosition;
            double starDistance = toStar.magnitude;
            if (starDistance > 1d) {
                // The star always has weight 1 and an inverse-square pull scaled by its mass, with
                // distance floored at physicsRadius. Far from every planet the planet weights are
                // 0, so gravity is the star's pull alone.
                double starWeight = 1d;
                VectorLF3 starDirection = toStar / starDistance;
                double starStrength = 6.4e+13 * star.mass * 1.3538551990520382e-06 * 4d;
                if (starDistance < star.physicsRadius) {
                    starDistance = star.physicsRadius;
                }
                weightedSum += starDirection * (starStrength / (starDistance * starDistance));
                totalWeight += starWeight;
            }
            gravity = weightedSum / totalWeight;
        }
        if (gravity.sqrMagnitude > 1e-06) {
            universalGravity = gravity;
            localGravity = (Vector3)Maths.QInvRotateLF(gameData.relativeRot, gravity);
        }
        else {
            universalGravity = VectorLF3.zero;
            localGravity = Vector3.zero;
        }
        // Gravity acts on the body only when not sailing, with the controller enabled and the
        // player alive; the universal values are kept either way.
        if (!player.sailing && !gameData.disableController && player.isAlive) {
            AddLocalForce(localGravity);
        }
        Debug.DrawRay(transform.localPosition, localGravity * 0.1f, Color.white);
        // Re-levels the transform every tick as SetReady does, so up follows the radial direction
        // as the player moves.
        if (gameData.localPlanet != null) {
            Vector3 forward = transform.forward;
            Vector3 up = transform.localPosition.normalized;
            Vector3 side = Vector3.Cross(up, forward);
            Vector3 lookForward = Vector3.Cross(side.normalized, up).normalized;
            transform.localRotation = Quaternion.LookRotation(lookForward, up);
            return;
        }
        transform.localRotation = Quaternion.identity;
    }

    private void PresetPlayerRotation() {
        Vector3 up = transform.localPosition.normalized;
        // Unless the position lies almost on the Y axis, forward starts pointing down; on the
        // axis, down would be parallel to up, so forward is used instead.
        if (up.y < 0.9999f && up.y > -0.9999f) {
            transform.forward = Vector3.down;
            return;
        }
        transform.forward = Vector3.forward;
    }

    public void SetDesireUPosition(VectorLF3 uPos) {
        desireUPos = uPos;
    }

    private void ResetCameraTarget() {
        player.cameraTarget.localPosition = Vector3.zero;
        player.cameraTarget.localRotation = Quaternion.identity;
        player.buildTarget.localPosition = Vector3.zero;
        player.buildTarget.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Locks while the multi-order key is held and an order exists, never while sailing or
    /// building, and always when locked externally.
    /// </summary>
    private void SetCameraTarget() {
        cameraTargetLock = VFInput._multiOrdering && player.currentOrder != null;
        if (player.sailing || cmd.type == ECommand.Build) {
            cameraTargetLock = false;
        }
        if (cameraTargetLockExternal) {
            cameraTargetLock = true;
        }
        if (cameraTargetLock) {
            player.cameraTarget.position = memCameraTargetPos;
            player.cameraTarget.rotation = memCameraTargetRot;
        }
        else {
            if (!player.isAlive && !player.respawning) {
                // While dead and not respawning, the camera eases toward the wreckage center,
                // converted from universal to local coordinates.
                Vector3 wreckagePos = Maths.QInvRotate(GameMain.data.relativeRot, (Vector3)(player.mechaArmorModel.wreckagesCenterUPos - GameMain.data.relativePos));
                player.cameraTarget.position = Lerp.Tween(player.cameraTarget.position, wreckagePos, 13f);
            }
            else if (gameData.localPlanet != null) {
                // On a planet the target position eases back to the player and its rotation snaps
                // upright, with the player's forward projected onto the tangent plane.
                Vector3 forward = transform.forward;
                Vector3 up = player.position.normalized;
                Vector3 side = Vector3.Cross(up, forward);
                Vector3 lookForward = Vector3.Cross(side.normalized, up).normalized;
                player.cameraTarget.localPosition = Lerp.Tween(player.cameraTarget.localPosition, Vector3.zero, 13f);
                player.cameraTarget.rotation = Quaternion.LookRotation(lookForward, up);
            }
            else {
                player.cameraTarget.localPosition = Lerp.Tween(player.cameraTarget.localPosition, Vector3.zero, 13f);
                player.cameraTarget.localRotation = Lerp.Tween(player.cameraTarget.localRotation, Quaternion.identity, 13f);
            }
            // The world pose is saved only when unlocked, so a lock freezes the last free pose.
            memCameraTargetPos = player.cameraTarget.position;
            memCameraTargetRot = player.cameraTarget.rotation;
        }
        if (operationWhenBuild) {
            player.buildTarget.position = player.cameraTarget.position;
            player.buildTarget.rotation = player.cameraTarget.rotation;
        }
    }

    public bool modelVisible {
        get {
            return _modelVisible;
        }
        set {
            _modelVisible = value;
            // The model also needs hidePlayerModel off and a living player; LateUpdate repeats
            // this test every frame, so those conditions take effect without calling the setter.
            bool visible = _modelVisible && !gameData.hidePlayerModel && player.isAlive;
            if (visible) {
                player.mechaArmorModel._Open();
            }
            else {
                player.mechaArmorModel._Close();
            }
            model.gameObject.SetActive(visible);
        }
    }

    private void FixedUpdate() {
        // Counts physics steps since death, capped at 65536.
        if (!player.isAlive) {
            player.timeSinceKilled++;
            if (player.timeSinceKilled > 65536) {
                player.timeSinceKilled = 65536;
            }
        }
    }

    private void LateUpdate() {
        // Interpolation is on only when not sailing, below 27 updates per second and outside
        // fullscreen GUI.
        rigid.interpolation = !player.sailing && FPSController.currentUPS < 27d && !VFInput.inFullscreenGUI
            ? RigidbodyInterpolation.Interpolate
            : RigidbodyInterpolation.None;
        // Continuous collision is used below 13 updates per second when moving faster than 0.1
        // (squared speed above 0.01) and not sailing.
        rigid.collisionDetectionMode = !player.sailing && FPSController.currentUPS < 13d && _lVelocity.sqrMagnitude > 0.01
            ? CollisionDetectionMode.Continuous
            : CollisionDetectionMode.Discrete;
        // Visibility and the dead-body stop below run even when the game is paused or not running.
        bool visible = _modelVisible && !gameData.hidePlayerModel && player.isAlive;
        if (visible) {
            player.mechaArmorModel._Open();
        }
        else {
            player.mechaArmorModel._Close();
        }
        model.gameObject.SetActive(visible);
        if (!player.isAlive && !player.sailing) {
            velocity = Vector3.zero;
            rigid.velocity = Vector3.zero;
        }
        if (!GameMain.isRunning) {
            return;
        }
        if (GameMain.isPaused || GameMain.isFullscreenPaused) {
            return;
        }
        SetCameraTarget();
        if (gameData.localPlanet != null) {
            // Keeps the body no deeper than 10 units below the planet radius, stopping it if it
            // was.
            float minRadius = gameData.localPlanet.realRadius - 10f;
            if (transform.localPosition.sqrMagnitude < minRadius * minRadius) {
                transform.localPosition = transform.localPosition.normalized * minRadius;
                velocity = Vector3.zero;
            }
        }
        // A pending override wins once. Otherwise uPosition is re-derived from the local position,
        // except after the sail counter reaches 5.
        if (desireUPos.magnitude > 0.1f) {
            player.uPosition = desireUPos;
            desireUPos = VectorLF3.zero;
        }
        else if (actionSail.sailCounter < 5) {
            player.uPosition = gameData.relativePos + Maths.QRotateLF(gameData.relativeRot, (VectorLF3)player.position);
        }
        player.gizmo.DetermineOutlineDrawing();
    }

    public void OpenBlueprintCopyMode() {
        // Refused when no blueprint allowance exists or the local planet has gas items; the build
        // tool closes only when switching from another mode.
        if (GameMain.history.blueprintLimit == 0) {
            return;
        }
        if (gameData.localPlanet != null && gameData.localPlanet.gasItems != null && gameData.localPlanet.gasItems.Length != 0) {
            return;
        }
        if (actionBuild.blueprintMode != EBlueprintMode.Copy) {
            actionBuild.Close();
        }
        if (player.inhandItemId > 0) {
            player.SetHandItems(0, 0, 0);
        }
        cmd.SetNoneCommand();
        cmd.type = ECommand.Build;
        actionBuild.blueprintMode = EBlueprintMode.Copy;
        actionPick.pickMode = false;
        actionPick.picking = false;
        player.combatState = false;
        UIRoot.instance.uiGame.ShutAllFunctionWindow();
    }

    public void OpenBlueprintPasteMode(BlueprintData blueprint, string fullPath) {
        if (GameMain.history.blueprintLimit == 0) {
            return;
        }
        // Refused while the copy tool holds inserter errors. A null blueprint means the clipboard.
        if (actionBuild.blueprintMode == EBlueprintMode.Copy && actionBuild.blueprintCopyTool.hasErrorInserterData) {
            return;
        }
        if (blueprint == null) {
            blueprint = actionBuild.blueprintClipboard;
        }
        // The clone goes to the paste tool, while the uncloned blueprint becomes the clipboard.
        // The gas-planet check comes after the clone.
        BlueprintData blueprintCopy = blueprint.Clone();
        if (BlueprintData.IsNullOrEmpty(blueprintCopy)) {
            return;
        }
        if (gameData.localPlanet != null && gameData.localPlanet.gasItems != null && gameData.localPlanet.gasItems.Length != 0) {
            return;
        }
        if (actionBuild.blueprintMode != EBlueprintMode.Paste) {
            actionBuild.Close();
        }
        actionBuild.blueprintClipboard = blueprint;
        if (player.inhandItemId > 0) {
            player.SetHandItems(0, 0, 0);
        }
        cmd.SetNoneCommand();
        cmd.type = ECommand.Build;
        actionBuild.blueprintPasteTool.blueprint = blueprintCopy;
        actionBuild.blueprintPasteTool.ResetDragboxSize(true, true);
        actionBuild.blueprintPasteTool.blueprintPath = fullPath;
        actionBuild.blueprintMode = EBlueprintMode.Paste;
        actionBuild.blueprintPasteTool.RefreshBlueprintUI();
        actionPick.pickMode = false;
        actionPick.picking = false;
        player.combatState = false;
        UIRoot.instance.uiGame.ShutAllFunctionWindow();
    }

    public void NotifyMovementStateChange(EMovementState before, EMovementState after) {
        if (onMovementStateChange != null) {
            onMovementStateChange.Invoke(before, after);
        }
    }

    /// <summary>
    /// Only acts on a planet. Going from Sail or above to Fly or below is a landing: it records the
    /// planet, marks its factory landed and notifies the scenario. The reverse is a launch: the
    /// planet moves to lastLandPlanetId. Changes within either group do nothing.
    /// </summary>
    private void OnMovementChangeForLandCheck(EMovementState before, EMovementState after) {
        if (player.planetId > 0) {
            if (before >= EMovementState.Sail && after <= EMovementState.Fly) {
                curLandPlanetId = player.planetId;
                if (player.planetData.factory != null) {
                    player.planetData.factory.landed = true;
                }
                if (GameMain.gameScenario != null) {
                    GameMain.gameScenario.NotifyOnLandPlanet(player.planetData);
                }
            }
            else if (before <= EMovementState.Fly && after >= EMovementState.Sail) {
                lastLandPlanetId = curLandPlanetId;
                curLandPlanetId = 0;
                if (GameMain.gameScenario != null) {
                    GameMain.gameScenario.NotifyOnLaunchFromPlanet(player.planetData);
                }
            }
        }
    }

    /// <summary>
    /// Clears both velocity stores and the pending force so nothing moves the body after death.
    /// </summary>
    public void Kill() {
        velocity = Vector3.zero;
        rigid.velocity = Vector3.zero;
        ClearForce();
    }

    public void NotifyOnTravelToStar(StarData starData) {
        if (GameMain.gameScenario != null) {
            GameMain.gameScenario.NotifyOnTravelToStar(starData);
        }
    }

    private void OnCollisionEnter(Collision collision) {
        HandleCollision(collision, false);
    }

    /// <summary>
    /// Contact that persists uses the low damage scale, and first contact the high one.
    /// </summary>
    private void OnCollisionStay(Collision collision) {
        HandleCollision(collision, true);
    }

    private void HandleCollision(Collision collision, bool stay) {
        if (collision.collider == null) {
            return;
        }
        // Layer 9 contacts are ignored.
        if (collision.gameObject.layer == 9) {
            return;
        }
        PlanetFactory factory = gameData.localLoadedPlanetFactory;
        if (factory == null) {
            return;
        }
        PlanetPhysics physics = factory.planet.physics;
        int colliderId = physics.nearColliderLogic.FindColliderId(collision.collider);
        ref ColliderData colliderData = ref physics.GetColliderDataRef(colliderId);
        // Only vegetation colliders with a positive object id count, and the pool slot must still
        // hold that id.
        if (colliderData.objType != EObjectType.Vegetable || colliderData.objId <= 0) {
            return;
        }
        ref VegeData vege = ref factory.vegePool[colliderData.objId];
        if (vege.id != colliderData.objId) {
            return;
        }
        // Larger HpMax resists more. For example 1600 gives 1600 / 100 / 8 + 0.25 = 2.25
        // subtracted from the impact.
        float resistance = LDB.models.modelArray[vege.modelIndex].HpMax / 100 / 8f + 0.25f;
        Vector3 impactVelocity = collision.relativeVelocity;
        Vector3 cameraForward = mainCamera.transform.forward;
        Vector3 up = player.position.normalized;
        Vector3 right = Vector3.Cross(up, cameraForward).normalized;
        Vector3 forward = Vector3.Cross(right, up);
        // Adds the walk the player intends: the input axes in a camera-based frame on the tangent
        // plane, plus a pull toward the order target reaching full speed at about 6.67 units.
        Vector3 moveVelocity = (forward * input0.y + right * input0.x) * mecha.walkSpeed;
        OrderNode order = player.currentOrder;
        if (order != null) {
            Vector3 toTarget = order.target - player.position;
            float targetDistance = toTarget.magnitude;
            Vector3 side = Vector3.Cross(up, toTarget);
            Vector3 orderDirection = Vector3.Cross(side.normalized, up).normalized;
            moveVelocity += orderDirection * mecha.walkSpeed * Mathf.Clamp01(targetDistance * 0.15f);
        }
        // The intended walk counts fully while the impact is slow and fades out as the relative
        // speed reaches about 1.57, so a body pushing against a plant at rest still hits it.
        impactVelocity += moveVelocity * Mathf.Clamp01(1.1f - impactVelocity.magnitude * 0.7f);
        float impact = 0f;
        for (int i = 0; i < collision.contactCount; i++) {
            impact += Mathf.Abs(Vector3.Dot(impactVelocity, collision.contacts[i].normal));
        }
        // Summing over several contacts can exceed the impact speed, so the sum is capped at it.
        if (impact > impactVelocity.magnitude) {
            impact = impactVelocity.magnitude;
        }
        impact -= resistance;
        if (impact > 0f) {
            impact = Mathf.Pow(impact, 1.3f);
            // Example: 0.5 left after resistance becomes about 0.406. On first contact that gives
            // 98, which is not above 99, so no damage. While staying it gives 7, which is above 6,
            // so 7 damage is dealt.
            int damage = (int)(impact * (stay ? 15 : 240) + 0.999);
            if (damage > (stay ? 6 : 99)) {
                SkillTargetLocal target = default(SkillTargetLocal);
                target.id = vege.id;
                target.type = ETargetType.Vegetable;
                SkillTargetLocal caster = default(SkillTargetLocal);
                caster.id = 1;
                caster.type = ETargetType.Player;
                gameData.spaceSector.skillSystem.DamageGroundObjectByLocalCaster(factory, damage, 1, ref target, ref caster);
            }
        }
    }
}
