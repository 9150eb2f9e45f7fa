/*
 * Runs the player's build mode. Each game tick it refreshes cached references to the local
 * planet's factory and decides from the in-hand item and input whether build mode should be on,
 * rewriting the controller command as it does so. While on, it drives a fixed array of build tools
 * through close, open, tick and close passes between the model's early and late ticks. It also
 * pans the on-surface build target and performs single-object upgrade and dismantle, moving items
 * between hand, package and factory. Init creates the tools; SetReady then hands each of them the
 * game data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class PlayerAction_Build : PlayerAction
{
    public bool active
    {
        get;
        private set;
    }

    /// <summary>
    /// Starts at index 1, so noneTool is never returned. The first active tool in array order wins,
    /// and the result is null when build mode is off or no other tool is active.
    /// </summary>
    public BuildTool activeTool
    {
        get
        {
            if (this.active)
            {
                for (int i = 1; i < this.tools.Length; i++)
                {
                    BuildTool buildTool = this.tools[i];
                    if (buildTool.active)
                    {
                        return buildTool;
                    }
                }
            }
            return null;
        }
    }

    public EBlueprintMode blueprintMode
    {
        get;
        set;
    }

    public override void Init(Player _player)
    {
        base.Init(_player);
        this.gameData = this.controller.gameData;
        this.history = this.gameData.history;
        this.templatePreviews = new List<BuildPreview>(16);
        this.blueprintMode = EBlueprintMode.None;
        this.model = new BuildModel();
        this.model.Init(this);
        this.noneTool = new BuildTool_None();
        this.clickTool = new BuildTool_Click();
        this.pathTool = new BuildTool_Path();
        this.inserterTool = new BuildTool_Inserter();
        this.reformTool = new BuildTool_Reform();
        this.dismantleTool = new BuildTool_Dismantle();
        this.upgradeTool = new BuildTool_Upgrade();
        this.blueprintCopyTool = new BuildTool_BlueprintCopy();
        this.blueprintPasteTool = new BuildTool_BlueprintPaste();
        this.addonTool = new BuildTool_Addon();
        // Array order is the order in which ticks, closes and notifications reach tools;
        // activeTool relies on noneTool being at index 0.
        this.tools = new BuildTool[]
        {
            this.noneTool,
            this.clickTool,
            this.pathTool,
            this.inserterTool,
            this.reformTool,
            this.dismantleTool,
            this.upgradeTool,
            this.blueprintCopyTool,
            this.blueprintPasteTool,
            this.addonTool
        };
    }

    /// <summary>
    /// Uses the gameData captured in Init, so Init must have run first.
    /// </summary>
    public void SetReady()
    {
        foreach (BuildTool buildTool in this.tools)
        {
            buildTool._Init(this.gameData);
        }
    }

    /// <summary>
    /// Build mode is closed before each tool and the model are freed.
    /// </summary>
    public override void Free()
    {
        this.Close();
        foreach (BuildTool buildTool in this.tools)
        {
            buildTool._Free();
        }
        this.model.Free();
        if (this.templatePreviews != null)
        {
            this.templatePreviews.Clear();
            this.templatePreviews = null;
        }
        base.Free();
    }

    /// <summary>
    /// Only the inactive-to-active transition sets the flag, captures factory references and opens
    /// the model; repeated calls do nothing.
    /// </summary>
    public void Open()
    {
        if (!this.active)
        {
            this.active = true;
            this.SetFactoryReferences();
            this.model.Open();
        }
    }

    /// <summary>
    /// Only acts on an active-to-inactive transition. It closes every tool and the model, drops
    /// factory references, resets the command to None, empties the template, regenerates previews
    /// and resets input axes.
    /// </summary>
    public void Close()
    {
        if (this.active)
        {
            this.active = false;
            foreach (BuildTool buildTool in this.tools)
            {
                buildTool._Close();
            }
            this.model.Close();
            this.UnsetFactoryReferences();
            this.controller.cmd.SetNoneCommand();
            BuildingParameters.template.SetEmpty();
            this.NotifyTemplateChange();
            VFInput.ResetAllAxes();
        }
    }

    public override void GameTick(long timei)
    {
        // Refreshed every tick before DetermineActive, since the local planet or its loaded state
        // can differ from the last tick.
        this.SetFactoryReferences();
        this.SetToolsFactoryReferences();
        // Besides returning the result, this call rewrites controller.cmd.
        bool flag = this.DetermineActive();
        if (flag)
        {
            this.Open();
        }
        else
        {
            this.Close();
        }
        if (this.active)
        {
            this.model.EarlyGameTick();
            // The close pass runs before the open pass, so tools that stopped qualifying are
            // closed before newly qualifying ones open.
            foreach (BuildTool buildTool in this.tools)
            {
                if (!buildTool.DetermineActive())
                {
                    buildTool._Close();
                }
            }
            foreach (BuildTool buildTool2 in this.tools)
            {
                if (buildTool2.DetermineActive())
                {
                    buildTool2._Open();
                }
            }
            // Every tool is ticked, whether or not it opened.
            foreach (BuildTool buildTool3 in this.tools)
            {
                buildTool3._GameTick(timei);
            }
            // Re-checked after ticking, so any tool that no longer qualifies is closed before
            // LateGameTick.
            foreach (BuildTool buildTool4 in this.tools)
            {
                if (!buildTool4.DetermineActive())
                {
                    buildTool4._Close();
                }
            }
            this.model.LateGameTick();
        }
        // Re-evaluated after the tools ran. Esc handling happens only while build mode still
        // holds.
        if (!this.DetermineActive())
        {
            this.Close();
        }
        else
        {
            this.EscLogic();
        }
        // Runs every tick, even when build mode is off.
        this.reformTool.RegisterItemConsumption();
    }

    /// <summary>
    /// Caches references only if the local planet and its factory are both loaded. Otherwise all
    /// six are nulled, so a null factory means there is no usable planet.
    /// </summary>
    public void SetFactoryReferences()
    {
        this.planet = this.gameData.localPlanet;
        if (this.planet != null && this.planet.loaded && this.planet.factoryLoaded)
        {
            this.factory = this.planet.factory;
            this.factoryModel = this.planet.factoryModel;
            this.nearcdLogic = this.planet.physics.nearColliderLogic;
            this.planetPhysics = this.planet.physics;
            this.planetAux = this.planet.aux;
            return;
        }
        this.planet = null;
        this.factory = null;
        this.factoryModel = null;
        this.nearcdLogic = null;
        this.planetPhysics = null;
        this.planetAux = null;
    }

    public void SetToolsFactoryReferences()
    {
        foreach (BuildTool buildTool in this.tools)
        {
            buildTool.SetFactoryReferences();
        }
    }

    public void UnsetFactoryReferences()
    {
        this.planet = null;
        this.factory = null;
        this.factoryModel = null;
        this.nearcdLogic = null;
        this.planetPhysics = null;
        this.planetAux = null;
    }

    /// <summary>
    /// Works as a state update, not a pure query. It sets the command type, mode, refId, stage and
    /// state from the in-hand item, and it can clear the template.
    /// </summary>
    public bool DetermineActive()
    {
        if (this.player.inhandItemId > 0)
        {
            ItemProto itemProto = LDB.items.Select(this.player.inhandItemId);
            if (itemProto != null)
            {
                // An item counts as buildable only if it CanBuild and input is ready. On a gas
                // planet it also needs BuildInGas.
                bool flag = itemProto.CanBuild && VFInput.readyToBuild;
                if (this.planet != null && this.planet.type == EPlanetType.Gas && !itemProto.BuildInGas)
                {
                    flag = false;
                }
                // An unbuildable item becomes a Hand command, and mode carries the item's
                // BuildMode only for Build.
                this.controller.cmd.type = ((!flag) ? ECommand.Hand : ECommand.Build);
                this.controller.cmd.mode = ((this.controller.cmd.type != ECommand.Build) ? 0 : itemProto.BuildMode);
                // Switching to a different item resets stage and state and closes every tool, so
                // tool progress never carries across items.
                if (this.controller.cmd.refId != this.player.inhandItemId)
                {
                    this.controller.cmd.refId = this.player.inhandItemId;
                    this.controller.cmd.stage = 0;
                    this.controller.cmd.state = 0;
                    foreach (BuildTool buildTool in this.tools)
                    {
                        buildTool._Close();
                    }
                }
                // A template saved for another item is discarded and the previews are regenerated.
                if (this.player.inhandItemId != 0 && BuildingParameters.template.itemId != this.player.inhandItemId)
                {
                    BuildingParameters.template.SetEmpty();
                    this.NotifyTemplateChange();
                }
            }
            else
            {
                // An id with no prototype clears the whole command.
                this.controller.cmd.SetNoneCommand();
            }
        }
        else if (this.controller.cmd.type == ECommand.Hand)
        {
            // With an empty hand, a Hand command is fully cleared.
            this.controller.cmd.SetNoneCommand();
        }
        else if (this.controller.cmd.type == ECommand.Build)
        {
            // A Build command keeps its type but loses mode and refId. Any other command keeps
            // type and mode but loses refId and stage.
            if (this.controller.cmd.mode > 0)
            {
                this.controller.cmd.mode = 0;
            }
            this.controller.cmd.refId = 0;
        }
        else
        {
            this.controller.cmd.refId = 0;
            this.controller.cmd.stage = 0;
        }
        // Build mode is on only for a Build command with input ready. In that case the
        // cancel-inserter key strips inserters from the template.
        bool flag2 = this.controller.cmd.type == ECommand.Build && VFInput.readyToBuild;
        if (flag2 && VFInput._cancelTemplateInserter.onDown)
        {
            BuildingParameters.template.ClearInserters();
            this.NotifyTemplateChange();
        }
        return flag2;
    }

    public void EscLogic()
    {
        if (this.active)
        {
            // With no tool active, the cancel, escape or build-mode key closes build mode. This
            // needs no god-mode mecha move and a pointer inside the screen and off the GUI. Both
            // keys are marked used first.
            if (this.activeTool == null)
            {
                bool flag = !VFInput._godModeMechaMove;
                bool flag2 = VFInput.rtsCancel.onDown || VFInput.escKey.onDown || VFInput.escape || VFInput._buildModeKey;
                bool flag3 = !VFInput.onGUI && VFInput.inScreen;
                if (flag && flag2 && flag3)
                {
                    VFInput.UseBuildKey();
                    VFInput.UseEscape();
                    this.Close();
                }
            }
            else
            {
                // With a tool active, the tool handles Esc instead of build mode closing.
                this.activeTool.EscLogic();
            }
        }
    }

    /// <summary>
    /// Eases player.buildTarget toward a wanted position. When operationWhenBuild is set, the
    /// target snaps to the camera target. While active, the target pans with screen-edge scrolling
    /// and movement input. While inactive, it drifts back to the camera target.
    /// </summary>
    public void UpdateBuildTarget()
    {
        if (PlayerController.operationWhenBuild)
        {
            this.player.buildTarget.position = this.player.cameraTarget.position;
            this.player.buildTarget.rotation = this.player.cameraTarget.rotation;
            return;
        }
        if (this.active)
        {
            // A target within 1 unit of the origin is treated as unset and is reset to the camera
            // target.
            if (this.player.buildTarget.position.sqrMagnitude < 1f)
            {
                this.player.buildTarget.position = this.player.cameraTarget.position;
                this.player.buildTarget.rotation = this.player.transform.rotation;
                this.buildTargetPositionWanted = this.player.buildTarget.position;
            }
            Vector2 zero = Vector3.zero;
            Vector3 mousePosition = Input.mousePosition;
            float x = mousePosition.x;
            // x, num, num2 and y are the pointer's distances to the left, top, right and bottom
            // edges. Screen y grows upward, so the top distance is height minus y.
            float num = (float)Screen.height - mousePosition.y;
            float num2 = (float)Screen.width - mousePosition.x;
            float y = mousePosition.y;
            if (Application.isFocused)
            {
                // Within 20 px of an edge, the push grows linearly. At 5 px it is 1 - 5*0.05 =
                // 0.75, at 0 px it is 1, and at 20 px it is 0. The -1 bound still accepts one
                // pixel outside the screen.
                if (x < 20f && x >= -1f)
                {
                    zero.x -= Mathf.Clamp01(1f - x * 0.05f);
                }
                if (num < 20f && num >= -1f)
                {
                    zero.y += Mathf.Clamp01(1f - num * 0.05f);
                }
                if (num2 < 20f && num2 >= -1f)
                {
                    zero.x += Mathf.Clamp01(1f - num2 * 0.05f);
                }
                if (y < 20f && y >= -1f)
                {
                    zero.y -= Mathf.Clamp01(1f - y * 0.05f);
                }
            }
            if (!VFInput._godModeMechaMove)
            {
                zero += (Vector2)this.controller.input0;
            }
            // Normalizing keeps combined edge and key input from panning faster. Unity leaves a
            // zero vector as zero.
            zero.Normalize();
            Vector3 forward = this.controller.mainCamera.transform.forward;
            Vector3 normalized = this.player.buildTarget.position.normalized;
            // The target's normalized position serves as local up. Crossing it with the camera
            // forward gives a tangent right, and crossing back gives a tangent forward, so panning
            // stays along the surface.
            Vector3 normalized2 = Vector3.Cross(normalized, forward).normalized;
            forward = Vector3.Cross(normalized2, normalized);
            float magnitude = this.player.buildTarget.position.magnitude;
            // Speed is 40 units/s scaled by the camera's height above the target. A 100-unit gap
            // gives Clamp01(1.5+0.05) = 1, and a 20-unit gap gives 0.35.
            Vector3 vector = (zero.x * normalized2 + zero.y * forward) * 40f * Mathf.Clamp01((GameCamera.main.transform.position.magnitude - this.player.buildTarget.position.magnitude) * 0.015f + 0.05f);
            this.buildTargetPositionWanted += vector * Time.deltaTime;
            float num3 = this.player.mecha.buildArea;
            if (this.planet != null && this.planet.type == EPlanetType.Gas)
            {
                // On gas planets the reach is 2.44 times the mecha's build area.
                num3 *= 2.44f;
            }
            // The offset from the player is clamped to the reach, then rescaled to the target's
            // previous radius so the target stays on the same sphere.
            Vector3 vector2 = Vector3.ClampMagnitude(this.buildTargetPositionWanted - this.player.position, num3);
            this.buildTargetPositionWanted = this.player.position + vector2;
            this.buildTargetPositionWanted = this.buildTargetPositionWanted.normalized * magnitude;
            // Each call covers 20% of the remaining angle.
            this.player.buildTarget.position = Vector3.Slerp(this.player.buildTarget.position, this.buildTargetPositionWanted, 0.2f);
            forward = this.player.cameraTarget.forward;
            normalized2 = Vector3.Cross(normalized, forward).normalized;
            forward = Vector3.Cross(normalized2, normalized);
            // Facing comes from the camera target's forward, projected onto the tangent plane.
            this.player.buildTarget.rotation = Quaternion.LookRotation(forward, normalized);
            return;
        }
        // When inactive, the target eases 10% per call back toward the camera target and player
        // rotation. The wanted position is kept equal to the target, so the next activation pans
        // from here.
        this.player.buildTarget.position = Vector3.Slerp(this.player.buildTarget.position, this.player.cameraTarget.position, 0.1f);
        this.player.buildTarget.rotation = Quaternion.Slerp(this.player.buildTarget.rotation, this.player.transform.rotation, 0.1f);
        this.buildTargetPositionWanted = this.player.buildTarget.position;
    }

    /// <summary>
    /// A positive objId indexes entityPool and a negative one indexes prebuildPool by -objId. Zero
    /// or an empty slot returns false with error 0. A grade above 0 takes precedence over upgrade.
    /// The result is true only when UpgradeFinally ran, and error 1 means the items were short.
    /// </summary>
    public bool DoUpgradeObject(int objId, int grade, int upgrade, out int error)
    {
        this.SetFactoryReferences();
        error = 0;
        if (objId == 0)
        {
            return false;
        }
        if (objId > 0 && this.factory.entityPool[objId].id == 0)
        {
            return false;
        }
        if (objId < 0 && this.factory.prebuildPool[-objId].id == 0)
        {
            return false;
        }
        bool result = false;
        ItemProto itemProto = this.noneTool.GetItemProto(objId);
        if (itemProto != null && itemProto.canUpgrade)
        {
            int num = itemProto.ID;
            ItemProto itemProto2 = itemProto;
            int num2 = num;
            if (grade > 0)
            {
                itemProto2 = itemProto.GetGradeItem(grade);
                num2 = itemProto2.ID;
            }
            else if (upgrade != 0)
            {
                itemProto2 = itemProto.GetUpgradeItem(this.history, upgrade);
                num2 = itemProto2.ID;
            }
            // When the target item equals the current one, the method returns false with error 0.
            if (num != num2)
            {
                int num3 = this.ObjectAssetValue(objId);
                int syncItemId = num2;
                int num4 = num3;
                int num5 = num4;
                int itemInc = 0;
                if (num4 > 0)
                {
                    // The hand is used only if it holds the new item in sufficient count.
                    // Otherwise items are taken from the package tail.
                    if (this.player.inhandItemId == syncItemId && this.player.inhandItemCount >= num5)
                    {
                        int num6;
                        this.player.UseHandItems(num5, out num6);
                    }
                    else
                    {
                        // TakeTailItems can lower num5 and change syncItemId through ref, so the
                        // check below compares both against the request.
                        this.player.package.TakeTailItems(ref syncItemId, ref num5, out itemInc, false);
                    }
                }
                if (num5 >= num4 && syncItemId == num2)
                {
                    this.factory.UpgradeFinally(this.player, objId, itemProto2);
                    result = true;
                    if (num3 > 0)
                    {
                        // The old item is refunded with the inc value of the taken items, which is
                        // 0 when the hand paid.
                        int num7 = this.player.TryAddItemToPackage(num, num3, itemInc, true, objId, false);
                        UIItemup.Up(num, num7);
                    }
                }
                else
                {
                    error = 1;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Uses the same id validation as DoUpgradeObject. It refunds ObjectAssetValue items to the
    /// package and then dismantles, returning true.
    /// </summary>
    public bool DoDismantleObject(int objId)
    {
        this.SetFactoryReferences();
        if (objId == 0)
        {
            return false;
        }
        if (objId > 0 && this.factory.entityPool[objId].id == 0)
        {
            return false;
        }
        if (objId < 0 && this.factory.prebuildPool[-objId].id == 0)
        {
            return false;
        }
        ItemProto itemProto = this.noneTool.GetItemProto(objId);
        int num = (itemProto == null) ? 0 : itemProto.ID;
        int num2 = num;
        if (objId > 0)
        {
            EntityData[] entityPool = this.factory.entityPool;
            PowerSystem powerSystem = this.factory.powerSystem;
            int num3 = objId;
            int powerAccId = entityPool[num3].powerAccId;
            // For an entity whose accumulator is at full energy, the refund switches to the next
            // item id. This applies when the entity's item has HeatValue 0 and the next item
            // shares its model index with HeatValue equal to that max energy.
            if (powerAccId > 0 && powerSystem.accPool[powerAccId].curEnergy == powerSystem.accPool[powerAccId].maxEnergy)
            {
                ItemProto itemProto2 = LDB.items.Select(entityPool[num3].protoId);
                if (itemProto2 != null && itemProto2.HeatValue == 0L)
                {
                    int modelIndex = itemProto2.ModelIndex;
                    itemProto2 = LDB.items.Select(entityPool[num3].protoId + 1);
                    if (itemProto2 != null && itemProto2.HeatValue == powerSystem.accPool[powerAccId].maxEnergy && modelIndex == itemProto2.ModelIndex)
                    {
                        num2++;
                    }
                }
            }
        }
        int num4 = this.ObjectAssetValue(objId);
        if (num4 > 0)
        {
            int num5 = this.player.TryAddItemToPackage(num2, num4, 0, true, objId, false);
            UIItemup.Up(num2, num5);
        }
        // Receives the original item id num by ref, not the possibly incremented refund id num2.
        this.factory.DismantleFinally(this.player, objId, ref num);
        return true;
    }

    /// <summary>
    /// Returns 0 for id 0 or for a prebuild that still needs items, and 1 otherwise. An unfinished
    /// prebuild therefore refunds nothing on dismantle and costs nothing to upgrade.
    /// </summary>
    public int ObjectAssetValue(int objId)
    {
        if (objId == 0)
        {
            return 0;
        }
        if (objId < 0 && this.factory.prebuildPool[-objId].itemRequired > 0)
        {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Sent to every tool in array order; NotifyDismantled and NotifyKilled below follow the same
    /// pattern.
    /// </summary>
    public void NotifyBuilt(int preObjId, int postObjId)
    {
        foreach (BuildTool buildTool in this.tools)
        {
            buildTool.NotifyBuilt(preObjId, postObjId);
        }
    }

    public void NotifyDismantled(int objId)
    {
        foreach (BuildTool buildTool in this.tools)
        {
            buildTool.NotifyDismantled(objId);
        }
    }

    public void NotifyKilled(int preObjId, int postObjId)
    {
        foreach (BuildTool buildTool in this.tools)
        {
            buildTool.NotifyKilled(preObjId, postObjId);
        }
    }

    /// <summary>
    /// Rebuilds templatePreviews from the current template after each template change in this
    /// class.
    /// </summary>
    public void NotifyTemplateChange()
    {
        BuildingParameters.template.GenerateBuildPreviews(this.templatePreviews);
    }

    public GameData gameData;

    public GameHistoryData history;

    /// <summary>
    /// Holds the same instances as the typed tool fields below.
    /// </summary>
    public BuildTool[] tools;

    public BuildTool_None noneTool;

    public BuildTool_Click clickTool;

    public BuildTool_Path pathTool;

    public BuildTool_Inserter inserterTool;

    public BuildTool_Reform reformTool;

    public BuildTool_Dismantle dismantleTool;

    public BuildTool_Upgrade upgradeTool;

    public BuildTool_BlueprintCopy blueprintCopyTool;

    public BuildTool_BlueprintPaste blueprintPasteTool;

    public BuildTool_Addon addonTool;

    public BuildModel model;

    /// <summary>
    /// These six references are null whenever the local planet or its factory is not loaded.
    /// </summary>
    public PlanetData planet;

    public PlanetFactory factory;

    public FactoryModel factoryModel;

    public NearColliderLogic nearcdLogic;

    public PlanetPhysics planetPhysics;

    public PlanetAuxData planetAux;

    public List<BuildPreview> templatePreviews;

    public BlueprintData blueprintClipboard;

    /// <summary>
    /// Surface point that buildTarget eases toward while build mode is active.
    /// </summary>
    public Vector3 buildTargetPositionWanted = Vector3.zero;
}
