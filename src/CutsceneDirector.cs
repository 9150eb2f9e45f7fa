/*
 * Plays a list of cutscene executors in step with background music time and gives them shared
 * helpers. _OnCreate builds one FixedPoser per scene and registers it at the same index in
 * camPoseBlender. _OnInit hands each scene the game data and this director, then caches the star,
 * planet, factory, sector and hive that scenes read when they open. Each _OnUpdate pins the
 * player, switches scenes when bgmAudio passes the next startTime, updates the current scene and
 * copies the splash alphas. Other methods toggle rendering, spawn model-only crafts and enemies,
 * and write positions straight into GPU instance pools.
 */
using System;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

public class CutsceneDirector : ManualBehaviour
{
    [ContextMenuItem("Apply", "SetDebugScene")]
    public int debugSceneIndex = -1;

    [HideInInspector] public AudioSource bgmAudio;

    public GameData demoGamedata;

    public CameraPoseBlender camPoseBlender;

    public ShakeFXPoser camShakePoser;

    public Transform CamPoserGroup;

    public PostProcessingProfile cineProfile;

    public bool useResourcePostProfile;

    public Text subtitleText;

    public CutsceneExecutor[] scenes;

    public CanvasGroup blackSplash;

    public CanvasGroup whiteSplash;
    /// <summary>
    /// Scenes set these fields rather than the canvases; _OnUpdate copies them to blackSplash and
    /// whiteSplash every frame while playing.
    /// </summary>
    public float blackSplashAlpha;
    public float whiteSplashAlpha;

    public PlanetData localPlanet;

    public StarData localStar;

    public PlanetFactory factory;

    public SpaceSector sector;

    public EnemyDFHiveSystem hive;

    public GameObject starmapGroup;

    public GameObject[] inActiveStarmapObjects;

    public GameObject virtualStarmap;

    /// <summary>
    /// Local position the main player is pinned to on every update while playing; SetPlayerFixPos
    /// changes it.
    /// </summary>
    public Vector3 playerFixPos;

    /// <summary>
    /// Index of the scene being updated. It also selects the camera poser, because posers share the
    /// scene indices.
    /// </summary>
    private int index;
    private bool playing;
    /// <summary>
    /// Model indices whose renderers get LOD culling switched off in PreperaCombatCutScene.
    /// </summary>
    public const int kHumpbackModelIndex = 284;
    public const int kCoreModelIndex = 273;
    public const int kWarshipFModelIndex = 452;
    public const int kWarshipAModelIndex = 451;

    public PostProcessingProfile currentScenePostProfile
    {
        get
        {
            // Returns null when index is past the last scene or the current scene has no profile
            // instance.
            if (index < scenes.Length && scenes[index].postProfileInst != null) return scenes[index].postProfileInst;
            return null;
        }
    }

    public int currentSceneIndex => index;

    public float currentSceneTime
    {
        get
        {
            if (index < scenes.Length) return scenes[index].time;
            return 0f;
        }
    }

    /// <summary>
    /// While set, every update resets the hatred of all live ground units.
    /// </summary>
    private bool forceClearUnitHatred;

    /// <summary>
    /// Scene opened by SetDebugScene, or -1. It is kept apart from index so that Replay and a later
    /// SetDebugScene can close it.
    /// </summary>
    private int _debugSceneIndex = -1;

    protected override void _OnCreate()
    {
        var len = scenes.Length;
        // All scenes are created first. Each then gets a new GameObject under CamPoserGroup, named
        // after the scene and carrying a FixedPoser, which is stored on the scene and in srcPosers
        // at the same index.
        Array.ForEach(scenes, (x) => x._Create());
        camPoseBlender.srcPosers = new CameraPoser[len];
        for (var i = 0; i < len; i++)
        {
            var go = new GameObject(scenes[i].name);
            go.transform.SetParent(CamPoserGroup);
            scenes[i].camPoser = go.AddComponent<FixedPoser>();
            camPoseBlender.srcPosers[i] = scenes[i].camPoser;
        }
    }

    protected override void _OnDestroy()
    {
        Array.ForEach(scenes, (x) => x._Free());
    }

    protected override bool _OnInit()
    {
        demoGamedata = base.data as GameData;
        index = 0;
        debugSceneIndex = -1;
        _debugSceneIndex = -1;
        var len = scenes.Length;
        for (var i = 0; i < len; i++)
        {
            // gameData and director are assigned before each scene's _Init is called.
            scenes[i].gameData = demoGamedata;
            scenes[i].director = this;
            scenes[i]._Init(null);
        }

        camPoseBlender.Init();
        // Executors read these cached references in their _OnOpen, so _OnInit has to run before
        // the director opens. The hive is the sector's entry at the local star's index.
        localStar = demoGamedata.localStar;
        localPlanet = demoGamedata.localPlanet;
        factory = localPlanet.factory;
        sector = demoGamedata.spaceSector;
        hive = sector.dfHives[localStar.index];
        return true;
    }

    protected override void _OnFree()
    {
        playing = false;
        index = 0;
        Array.ForEach(scenes, (x) => x._Free());
    }

    protected override void _OnRegEvent()
    {
    }

    protected override void _OnUnregEvent()
    {
    }

    protected override void _OnOpen()
    {
        index = 0;
        playing = true;
        blackSplashAlpha = 0f;
        whiteSplashAlpha = 0f;
        blackSplash.alpha = 0f;
        whiteSplash.alpha = 0f;
        // Combat setup runs before scene 0 opens. The scene's clock is aligned with the current
        // BGM time right after opening.
        PreperaCombatCutScene();
        scenes[index]._Open();
        scenes[index].SyncTimeWithBGM(bgmAudio.time);
    }

    protected override void _OnClose()
    {
        index = 0;
        playing = false;
        blackSplashAlpha = 0f;
        whiteSplashAlpha = 0f;
        blackSplash.alpha = 0f;
        whiteSplash.alpha = 0f;
        // Every scene is closed, not only the current one. Ship and trash rendering, the wreckage
        // limit from the global option and the update rate are restored here.
        Array.ForEach(scenes, (x) => x._Close());
        SetRenderShipTrash(true, true);
        WreckageContainer.maxFragment = DSPGame.globalOption.wreckageLimit;
        FPSController.SetFixUPS(0);
    }

    protected override void _OnUpdate()
    {
        if (!playing) return;
        GameMain.mainPlayer.position = playerFixPos;
        if (forceClearUnitHatred) ClearUnitHatred();
        // SyncIndex runs before the scene update, so a switched-to scene gets its first update in
        // the same frame.
        SyncIndex();
        scenes[index]._Update();
        // The blender follows index, so it uses the current scene's poser.
        camPoseBlender.index = index;
        blackSplash.alpha = blackSplashAlpha;
        whiteSplash.alpha = whiteSplashAlpha;
    }

    protected override void _OnLateUpdate()
    {
        if (!playing) return;
        scenes[index]._LateUpdate();
    }

    [ContextMenu("Replay")]
    private void Replay()
    {
        // Closes the current scene and any debug scene, restarts bgmAudio from 0 and reopens scene
        // 0 with its time synced.
        if (!playing) return;
        scenes[index]._Close();
        if (_debugSceneIndex >= 0) scenes[_debugSceneIndex]._Close();
        index = 0;
        debugSceneIndex = -1;
        _debugSceneIndex = -1;
        bgmAudio.time = 0;
        bgmAudio.Stop();
        bgmAudio.Play();
        scenes[index]._Open();
        scenes[index].SyncTimeWithBGM(bgmAudio.time);
    }


    public void SyncIndex()
    {
        // Advances at most one scene per call and never past the last. With start times 0, 12 and
        // 30 and BGM at 13, index goes from 0 to 1. A jump to 31 needs two calls to reach scene 2.
        if (index >= scenes.Length - 1) return;
        if (bgmAudio.time >= scenes[index + 1].startTime)
        {
            scenes[index]._Close();
            index++;
            scenes[index]._Open();
            scenes[index].SyncTimeWithBGM(bgmAudio.time);
            camPoseBlender.index = index;
            // The camera logic runs right after the switch so it picks up the new poser index in
            // the same frame.
            GameCamera.instance.FrameLogic();
        }
    }

    public void SetSubtitle(string text, float alpha = 0)
    {
        // Non-null text is translated through Localization and shown with the given alpha, which
        // defaults to 0 (fully transparent), keeping the existing colour. Null hides the subtitle
        // object.
        if (text != null)
        {
            subtitleText.gameObject.SetActive(true);
            subtitleText.text = Localization.Translate(text);
            subtitleText.color =
                new Color(subtitleText.color.r, subtitleText.color.g, subtitleText.color.b, alpha);
        }
        else
        {
            subtitleText.gameObject.SetActive(false);
        }
    }

    public void OpenGalaxyMap()
    {
        // Shows the group, the virtual starmap and all its direct children, and hides each listed
        // object. CloseGalaxyMap hides the first three again but does not reactivate that list.
        starmapGroup.SetActive(true);
        virtualStarmap.SetActive(true);
        foreach (Transform item in virtualStarmap.transform) item.gameObject.SetActive(true);
        for (var i = 0; i < inActiveStarmapObjects.Length; i++) inActiveStarmapObjects[i].SetActive(false);
    }

    public void CloseGalaxyMap()
    {
        starmapGroup.SetActive(false);
        virtualStarmap.SetActive(false);
        foreach (Transform item in virtualStarmap.transform) item.gameObject.SetActive(false);
    }

    public void SetDebugScene()
    {
        // Closes the current scene and any earlier debug scene, then opens the chosen one while
        // index stays unchanged; negative values do nothing.
        if (debugSceneIndex >= 0)
        {
            scenes[index]._Close();
            if (_debugSceneIndex >= 0) scenes[_debugSceneIndex]._Close();
            _debugSceneIndex = debugSceneIndex;
            scenes[_debugSceneIndex]._Open();
        }
    }

    public void SetPlanetModelState(bool state)
    {
        // Toggles the planet simulator's atmosphere object and its collider object.
        var simulator = GameMain.universeSimulator.FindPlanetSimulator(localPlanet);
        simulator.atmoTrans0.gameObject.SetActive(state);
        simulator.sphereCollider.gameObject.SetActive(state);
    }

    public void SetFactoryModelState(bool render)
    {
        // When render is false, every listed factory layer and the power arcs are switched off;
        // true turns them back on.
        var model = localPlanet.factoryModel;
        model.disableCargos = !render;
        model.disableDFTrucks = !render;
        model.disableDFUnits = !render;
        model.disableEntitySigns = !render;
        model.disableFactoryEntities = !render;
        model.disableLogisticCouriers = !render;
        model.disableLogisticDrones = !render;
        model.disableMinimapBatches = !render;
        model.disableTraffics = !render;
        model.drawPowerArc = render;
    }

    public void SetSpaceModelState(bool state)
    {
        var model = sector.model;
        // One flag switches all space rendering of the sector model.
        model.disableAll = !state;
    }

    public void SetRenderShipTrash(bool renderShip, bool renderTrash)
    {
        var game = GameMain.instance;
        game.disableLogisticShip = !renderShip;
        game.disableTrash = !renderTrash;
    }

    public void ForcePlanetFacing(Vector3 dir)
    {
        // Vector3.Angle is unsigned (0 to 180 degrees), so dir and its mirror across the forward
        // axis give the same turn: (1,0,0) and (-1,0,0) both turn 90 degrees about Vector3.down.
        // The local sun direction is then recomputed from the new rotation.
        var angle = Vector3.Angle(Vector3.forward, dir);
        localPlanet.runtimeRotation = localPlanet.runtimeSystemRotation * Quaternion.AngleAxis(angle, Vector3.down);
        localPlanet.runtimeLocalSunDirection = Maths.QInvRotate(localPlanet.runtimeRotation, -localPlanet.runtimePosition);
    }

    public void SetPlayerModelState(bool render)
    {
        GameMain.mainPlayer.controller.modelVisible = render;
    }

    public void SetPlayerFixPos(Vector3 pos)
    {
        playerFixPos = pos;
        GameMain.mainPlayer.position = pos;
        // uPosition maps the local position into universe space with the game data's relative
        // rotation and position, keeping both positions in agreement.
        GameMain.mainPlayer.uPosition = demoGamedata.relativePos + Maths.QRotateLF(demoGamedata.relativeRot, pos);
    }

    public void SetForceClearUnitHatred(bool clear)
    {
        forceClearUnitHatred = clear;
    }

    public void ClearUnitHatred()
    {
        var combatGroundSystem = factory.combatGroundSystem;
        var unitpool = combatGroundSystem.units.buffer;
        var cursor = combatGroundSystem.units.cursor;
        // Slot 0 is skipped, and only slots whose id equals their index are live.
        for (var i = 1; i < cursor; i++)
            if (unitpool[i].id == i)
                unitpool[i].hatred.Reset();
    }

    public void PreperaCombatCutScene()
    {
        // Switches off turrets, HP bars, the player model, dfVeinOn and entity signs and icons,
        // and disables LOD culling for the four model renderers. It also caps wreckage at 500,
        // mutes skill audio, lowers the three damage scales, pins the player and fixes the update
        // rate at 30.
        SetTurretActive(false);
        sector.model.disableHPBars = true;
        SetPlayerModelState(false);
        sector.model.gpuiManager.GetObjectRenderer(kHumpbackModelIndex).SetLODCullingShaderKernelId("_NOLODCulling");
        sector.model.gpuiManager.GetObjectRenderer(kCoreModelIndex).SetLODCullingShaderKernelId("_NOLODCulling");
        sector.model.gpuiManager.GetObjectRenderer(kWarshipFModelIndex).SetLODCullingShaderKernelId("_NOLODCulling");
        sector.model.gpuiManager.GetObjectRenderer(kWarshipAModelIndex).SetLODCullingShaderKernelId("_NOLODCulling");
        UIRoot.instance.uiGame.dfVeinOn = false;
        EntitySignRenderer.showSign = false;
        EntitySignRenderer.showIcon = false;
        WreckageContainer.maxFragment = 500;
        demoGamedata.spaceSector.skillSystem.audio.muteAll = true;
        GameMain.history.kineticDamageScale = 0.1f;
        GameMain.history.blastDamageScale = 0.05f;
        GameMain.history.energyDamageScale = 0.1f;
        // The planet's own wreckage limit follows the new maxFragment.
        if (localPlanet != null) localPlanet.factoryModel.SetWreckageLimit(WreckageContainer.maxFragment);
        SetPlayerFixPos(new Vector3(198.5f, -25.7f, -0.5f));
        FPSController.SetFixUPS(30);
    }

    public void SetTurretActive(bool state)
    {
        var turrets = factory.defenseSystem.turrets;
        var cursor = turrets.cursor;
        ref var buffer = ref turrets.buffer;
        // Turrets are walked from the top down, skipping slot 0 and dead slots; state restores
        // each turret's own capability mask.
        for (var i = cursor - 1; i >= 1; i--)
            if (buffer[i].id == i)
                buffer[i].vsSettings = state ? buffer[i].vsCaps : VSLayerMask.None;
    }

    public int CreateCraftWithModelOnly(int protoId, int astroId, int ownerId, int port, EPrototype prototype, VectorLF3 pos,
        Quaternion rot, Vector3 vel)
    {
        var modelIndex = 0;
        var isDynamic = false;
        var isSpaceCraft = false;
        // Only Item prototypes are looked up; others keep model index 0 and non-dynamic, non-space
        // flags. An unknown Item id, or one that is not a craft, returns 0 before anything is
        // added.
        if (prototype == EPrototype.Item)
        {
            var itemProto = LDB.items.Select(protoId);
            if (itemProto == null || !itemProto.isCraft) return 0;
            modelIndex = itemProto.ModelIndex;
            isDynamic = itemProto.isDynamicCraft;
            isSpaceCraft = itemProto.isSpaceCraft;
        }
        var craftData = new CraftData
        {
            protoId = (short)protoId,
            modelIndex = (short)modelIndex,
            astroId = astroId,
            owner = (short)ownerId,
            port = (short)port,
            prototype = prototype,
            dynamic = isDynamic,
            isSpace = isSpaceCraft,
            pos = pos,
            rot = rot,
            vel = vel
        };
        // The craft is always added. Display components are built only when a prefab exists for
        // the model index and the sector has a model, but the id is returned either way.
        var id = sector.AddCraftData(ref craftData);
        if (SpaceSector.PrefabDescByModelIndex[(int)craftData.modelIndex] == null) return id;
        if (sector.model != null) sector.CreateCraftDisplayComponents(id);
        return id;
    }

    public int CreateCraftWithModelOnly(int protoId, int ownerId, int port, EPrototype prototype, Vector3 pos,
        Quaternion rot, Vector3 vel)
    {
        var modelIndex = 0;
        var isDynamic = false;
        var isSpaceCraft = false;
        if (prototype == EPrototype.Item)
        {
            var itemProto = LDB.items.Select(protoId);
            if (itemProto == null || !itemProto.isCraft) return 0;
            modelIndex = itemProto.ModelIndex;
            isDynamic = itemProto.isDynamicCraft;
            isSpaceCraft = itemProto.isSpaceCraft;
            // For Items, the owner must be a nonzero, live craft in the factory's craft pool;
            // otherwise 0 is returned and nothing is added.
            if (ownerId == 0 || factory.craftPool[ownerId].id != ownerId) return 0;
        }

        var craftData = new CraftData
        {
            protoId = (short)protoId,
            modelIndex = (short)modelIndex,
            astroId = localPlanet.id,
            owner = (short)ownerId,
            port = (short)port,
            prototype = prototype,
            dynamic = isDynamic,
            isSpace = isSpaceCraft,
            pos = (VectorLF3)pos,
            rot = rot,
            vel = vel
        };
        var num = factory.AddCraftData(ref craftData);
        if (PlanetFactory.PrefabDescByModelIndex[(int)craftData.modelIndex] == null) return num;
        // Display components are created only once the factory is loaded or its loading stage has
        // reached 5.
        if (localPlanet.factoryLoaded || localPlanet.factingCompletedStage >= 5)
            factory.CreateCraftDisplayComponents(num);
        return num;
    }

    public int CreateEnemyWithModelOnly(EnemyDFHiveSystem hive, int protoId, int astroId, VectorLF3 lpos, Quaternion lrot)
    {
        // An unknown enemy proto returns 0. Otherwise the enemy is added as a localized space
        // object tied to the hive, dynamic unless the proto is a building, with zero velocity and
        // no state flags.
        var enemyProto = LDB.enemies.Select(protoId);
        if (enemyProto != null)
        {
            var enemyData = new EnemyData
            {
                protoId = (short)protoId,
                modelIndex = (short)enemyProto.ModelIndex,
                astroId = astroId,
                originAstroId = hive.hiveAstroId,
                owner = (short)(hive.hiveAstroId - 1000000),
                port = 0,
                dynamic = !enemyProto.IsBuilding,
                isSpace = true,
                localized = true,
                pos = lpos,
                rot = lrot,
                vel = Vector3.zero,
                stateFlags = 0
            };
            var id = sector.AddEnemyData(ref enemyData);
            // As with crafts, the id is returned even when no prefab exists and no display
            // component is made.
            if (SpaceSector.PrefabDescByModelIndex[(int)enemyData.modelIndex] == null) return id;
            if (sector.model != null) sector.CreateEnemyDisplayComponents(id, hive, false);
            return id;
        }

        return 0;
    }

    public void ForceRenderFactory()
    {
        localPlanet.factoryModel.DrawInstancedBatches(Camera.main, true);
    }

    public void ForceRenderSpace()
    {
        sector.model.DrawInstancedBatches(Camera.main, true);
    }

    public void RefreshGroundEnemyGUPInst(ref EnemyData enemy, float anim = 0f)
    {
        // The dirty flag is always set. The slot at modelId is written only when the renderer at
        // modelIndex is a DynamicRenderer: positions are narrowed from double to float, and anim
        // goes into the x of extraPool.
        localPlanet.factoryModel.enemyUnitsDirty = true;
        if (localPlanet.factoryModel.gpuiManager.objectRenderers[enemy.modelIndex] is DynamicRenderer renderer)
        {
            ref var data = ref renderer.instPool[enemy.modelId];
            data.posx = (float)enemy.pos.x;
            data.posy = (float)enemy.pos.y;
            data.posz = (float)enemy.pos.z;
            data.rotx = enemy.rot.x;
            data.roty = enemy.rot.y;
            data.rotz = enemy.rot.z;
            data.rotw = enemy.rot.w;
            renderer.extraPool[enemy.modelId].x = anim;
        }
    }

    public void RefreshSpaceEnemyGUPInst(ref EnemyData enemy)
    {
        // Space enemies follow the same pattern with a SpaceObjectRenderer, also writing astroId
        // but no animation value.
        sector.model.enemyUnitsDirty = true;
        if (sector.model.gpuiManager.objectRenderers[enemy.modelIndex] is SpaceObjectRenderer renderer)
        {
            ref var data = ref renderer.instPool[enemy.modelId];
            data.astroId = (uint)enemy.astroId;
            data.posx = (float)enemy.pos.x;
            data.posy = (float)enemy.pos.y;
            data.posz = (float)enemy.pos.z;
            data.rotx = enemy.rot.x;
            data.roty = enemy.rot.y;
            data.rotz = enemy.rot.z;
            data.rotw = enemy.rot.w;
        }
    }

    public void RefreshSpaceCraftGUPInst(ref CraftData craft)
    {
        // Space crafts use a SpaceDynamicRenderer and mark craftDirty instead of enemyUnitsDirty.
        sector.model.craftDirty = true;
        if (sector.model.gpuiManager.objectRenderers[craft.modelIndex] is SpaceDynamicRenderer renderer)
        {
            ref var data = ref renderer.instPool[craft.modelId];
            data.astroId = (uint)craft.astroId;
            data.posx = (float)craft.pos.x;
            data.posy = (float)craft.pos.y;
            data.posz = (float)craft.pos.z;
            data.rotx = craft.rot.x;
            data.roty = craft.rot.y;
            data.rotz = craft.rot.z;
            data.rotw = craft.rot.w;
        }
    }

    public void RefreshGroundCraftGUPInst(ref CraftData craft, float anim = 0f)
    {
        // Ground crafts mirror ground enemies, marking craftDirty and storing anim in extraPool.
        localPlanet.factoryModel.craftDirty = true;
        if (localPlanet.factoryModel.gpuiManager.objectRenderers[craft.modelIndex] is DynamicRenderer renderer)
        {
            ref var data = ref renderer.instPool[craft.modelId];
            data.posx = (float)craft.pos.x;
            data.posy = (float)craft.pos.y;
            data.posz = (float)craft.pos.z;
            data.rotx = craft.rot.x;
            data.roty = craft.rot.y;
            data.rotz = craft.rot.z;
            data.rotw = craft.rot.w;
            renderer.extraPool[craft.modelId].x = anim;
        }
    }
}
