/*
 * Implements the terrain-reform brush: each tick it finds the ground under the mouse, snaps a
 * square brush of grid points there, prices the edit in sand and items, and applies it while the
 * confirm button is held. _OnTick fixes the order: it clears the cursor buffers, checks the held
 * item, then runs UpdateRaycast, colliders, gizmos and ReformAction. UpdateRaycast leaves its
 * results in shared fields (reformCenterPoint, cursorPoints, cursorIndices, disableOrExtra,
 * removeBasePitRuinId) that ReformAction reads in the same tick. In combat mode a nearby ruin or
 * enemy base adds a circular pit area that is either kept out of the brush or flattened with it.
 */
using System;
using UnityEngine;

public class BuildTool_Reform : BuildTool
{
    /// <summary>
    /// Rebuilds the cursor from scratch each call. Every output is zeroed first, so a failed
    /// raycast or a cursor over the GUI leaves cursorValid false and the command state at 0.
    /// </summary>
    public void UpdateRaycast()
    {
        this.castGround = false;
        this.castGroundPos = Vector3.zero;
        this.cursorValid = false;
        this.cursorTarget = Vector3.zero;
        this.reformCenterPoint = Vector3.zero;
        Vector3 origin = Vector3.zero;
        this.controller.cmd.target = (origin = Vector3.zero);
        this.controller.cmd.test = origin;
        if (!VFInput.onGUIOperate && VFInput.inScreen)
        {
            RaycastHit raycastHit;
            // The mask value is used as it stands; both raycasts below share it.
            int layerMask = 528;
            this.castGround = Physics.Raycast(this.mouseRay, out raycastHit, 400f, layerMask, QueryTriggerInteraction.Collide);
            if (!this.castGround)
            {
                // If the forward cast misses, a second cast starts 200 units out along the mouse
                // ray and points back toward its origin. Together the two casts cover the same
                // 400-unit span from opposite ends.
                this.castGround = Physics.Raycast(new Ray(this.mouseRay.GetPoint(200f), -this.mouseRay.direction), out raycastHit, 200f, layerMask, QueryTriggerInteraction.Collide);
            }
            if (this.castGround)
            {
                Vector3 point;
                this.controller.cmd.target = (point = raycastHit.point);
                this.controller.cmd.test = (point = point);
                this.castGroundPos = point;
                // 0 means the brush snaps normally. The combat branch below may raise it to 1 or
                // 2; if it stays 0, the plain snap after that branch runs.
                this.disableOrExtra = 0;
                if (this.gameData.gameDesc.isCombatMode)
                {
                    EnemyDFGroundSystem enemySystem = this.factory.enemySystem;
                    RuinData[] ruinPool = this.factory.ruinPool;
                    int ruinCursor = this.factory.ruinCursor;
                    int nearestRuinId = 0;
                    float nearestSqrDist = float.MaxValue;
                    // Squared at once, so the search radius is 22.5 units and the squared value is
                    // 506.25. Both the ruin and the base searches compare squared distances
                    // against it.
                    float searchSqrRadius = 22.5f;
                    searchSqrRadius *= searchSqrRadius;
                    for (int i = 1; i < ruinCursor; i++)
                    {
                        // A slot counts only while its id equals its index and it has the given
                        // model index; other slots are free or hold other ruins.
                        if (ruinPool[i].id == i && ruinPool[i].modelIndex == 406)
                        {
                            Vector3 offset = this.castGroundPos - ruinPool[i].pos;
                            float sqrMagnitude = offset.sqrMagnitude;
                            // The second test keeps the nearest match. For example, ruins at
                            // squared distances 300 and 120 end with the one at 120.
                            if (sqrMagnitude < searchSqrRadius && sqrMagnitude < nearestSqrDist)
                            {
                                nearestSqrDist = sqrMagnitude;
                                nearestRuinId = i;
                            }
                        }
                    }
                    int nearestBaseId = 0;
                    EnemyData[] enemyPool = this.factory.enemyPool;
                    DFGBaseComponent[] buffer = enemySystem.bases.buffer;
                    int cursor = enemySystem.bases.cursor;
                    for (int j = 1; j < cursor; j++)
                    {
                        DFGBaseComponent baseComponent = buffer[j];
                        if (baseComponent != null && baseComponent.id == j)
                        {
                            Vector3 offset = this.castGroundPos - (Vector3)enemyPool[baseComponent.enemyId].pos;
                            float sqrMagnitude2 = offset.sqrMagnitude;
                            // nearestSqrDist carries over from the ruin search, so a base wins
                            // only if it is strictly nearer than the best ruin. It then clears the
                            // ruin choice, so at most one of the two ids is non-zero after this
                            // loop.
                            if (sqrMagnitude2 < searchSqrRadius && sqrMagnitude2 < nearestSqrDist)
                            {
                                nearestSqrDist = sqrMagnitude2;
                                nearestRuinId = 0;
                                nearestBaseId = j;
                            }
                        }
                    }
                    if (nearestRuinId > 0 || nearestBaseId > 0)
                    {
                        if (nearestRuinId > 0)
                        {
                            this.disableOrExtraCenter = ruinPool[nearestRuinId].pos;
                        }
                        else if (nearestBaseId > 0)
                        {
                            this.disableOrExtraCenter = (Vector3)enemyPool[buffer[nearestBaseId].enemyId].pos;
                        }
                        // The pit circle has a radius of 11.25 units, and 126.5625 is 11.25
                        // squared. That radius is passed as a plain 11.25 in the flatten calls.
                        this.disableOrExtraSqrRadius = 126.5625f;
                        this.factory.platformSystem.EnsureReformData();
                        // When a base was chosen it is tested directly. When a ruin was chosen,
                        // the base whose ruinId points at that ruin is looked up, and baseId stays
                        // 0 if none does.
                        int baseId = nearestBaseId;
                        int ruinBaseId = 0;
                        if (nearestRuinId > 0)
                        {
                            ruinBaseId = 0;
                            for (int k = 1; k < cursor; k++)
                            {
                                DFGBaseComponent candidateBase = buffer[k];
                                if (candidateBase != null && candidateBase.id == k && candidateBase.ruinId == nearestRuinId)
                                {
                                    ruinBaseId = k;
                                    break;
                                }
                            }
                            baseId = ruinBaseId;
                        }
                        // When that base passes CheckBaseCanRemoved, the pit is not offered for
                        // removal. Mode 1 snaps the brush with the circle excluded, so the brush
                        // does not reform inside it.
                        if (baseId > 0 && enemySystem.CheckBaseCanRemoved(baseId) > 0)
                        {
                            this.disableOrExtra = 1;
                            this.cursorPointCount = this.planet.aux.ReformSnapExceptDisableCircle(this.castGroundPos, this.brushSize, this.brushType, this.brushColor, this.disableOrExtraCenter, this.disableOrExtraSqrRadius, this.cursorPoints, this.cursorIndices, this.factory.platformSystem, out this.reformCenterPoint);
                            this.removeBasePitRuinId = 0;
                        }
                        else
                        {
                            // A geothermal generator, built or only planned as a prebuild, that is
                            // tied to this ruin also keeps the circle excluded.
                            bool hasGeothermal = false;
                            PowerGeneratorComponent[] genPool = this.factory.powerSystem.genPool;
                            int genCursor = this.factory.powerSystem.genCursor;
                            for (int l = 1; l < genCursor; l++)
                            {
                                ref PowerGeneratorComponent generator = ref genPool[l];
                                if (generator.id == l && generator.geothermal && generator.baseRuinId == nearestRuinId)
                                {
                                    hasGeothermal = true;
                                    break;
                                }
                            }
                            if (!hasGeothermal)
                            {
                                PrebuildData[] prebuildPool = this.factory.prebuildPool;
                                int prebuildCursor = this.factory.prebuildCursor;
                                for (int m = 1; m < prebuildCursor; m++)
                                {
                                    PrebuildData prebuildData = prebuildPool[m];
                                    // For prebuilds the ruin link is read from parameters[0],
                                    // because a prebuild has no baseRuinId field to check.
                                    if (prebuildData.id == m && PlanetFactory.PrefabDescByModelIndex[(int)prebuildData.modelIndex].geothermal && prebuildData.parameters[0] == nearestRuinId)
                                    {
                                        hasGeothermal = true;
                                        break;
                                    }
                                }
                            }
                            if (hasGeothermal)
                            {
                                this.disableOrExtra = 1;
                                this.cursorPointCount = this.planet.aux.ReformSnapExceptDisableCircle(this.castGroundPos, this.brushSize, this.brushType, this.brushColor, this.disableOrExtraCenter, this.disableOrExtraSqrRadius, this.cursorPoints, this.cursorIndices, this.factory.platformSystem, out this.reformCenterPoint);
                                this.removeBasePitRuinId = 0;
                            }
                            else
                            {
                                // Only this path lets the brush touch the pit. The loop stops at
                                // the first snapped point inside the circle.
                                this.cursorPointCount = this.planet.aux.ReformSnap(this.castGroundPos, this.brushSize, this.brushType, this.brushColor, this.cursorPoints, this.cursorIndices, this.factory.platformSystem, out this.reformCenterPoint);
                                bool enteredPit = false;
                                bool touchesPit = false;
                                for (int n = 0; n < this.cursorPointCount; n++)
                                {
                                    Vector3 offset = this.cursorPoints[n] - this.disableOrExtraCenter;
                                    if (offset.sqrMagnitude <= this.disableOrExtraSqrRadius)
                                    {
                                        touchesPit = true;
                                        // removeBasePitRuinId keeps its value between ticks.
                                        // enteredPit is therefore true only on the first tick the
                                        // brush reaches this pit, and false while the brush stays
                                        // on it.
                                        if (this.removeBasePitRuinId == nearestRuinId)
                                        {
                                            break;
                                        }
                                        enteredPit = true;
                                        this.removeBasePitRuinId = nearestRuinId;
                                        break;
                                    }
                                }
                                // Moving the brush off the circle clears the pit choice, so the
                                // extra circle is dropped.
                                if (!touchesPit)
                                {
                                    this.removeBasePitRuinId = 0;
                                }
                                // Mode 2 adds the whole pit circle to the edit. Its points and
                                // reform indices go into the separate extra buffers, so the
                                // brush's own cursorPoints are left as snapped.
                                if (this.removeBasePitRuinId > 0)
                                {
                                    this.disableOrExtra = 2;
                                    this.circlePointCount = this.planet.aux.ReformSnapCircle(31, this.brushType, this.brushColor, this.disableOrExtraCenter, this.disableOrExtraSqrRadius, this.extraCirclePoints, this.extraCircleIndices, this.cursorIndices, this.factory.platformSystem);
                                    // The circle's sand cost is computed once, when the brush
                                    // first enters the pit, and stored in reformCircleNeedSand.
                                    // ReformAction reuses the stored value on later ticks while
                                    // the pit stays selected.
                                    if (enteredPit)
                                    {
                                        this.reformCircleNeedSand = this.factory.ComputeFlattenTerrainReform(this.extraCirclePoints, this.disableOrExtraCenter, 11.25f, this.circlePointCount, 3f, 1f);
                                    }
                                }
                            }
                        }
                    }
                }
                // Reached outside combat mode, when no ruin or base was found, or when every
                // combat branch left the mode at 0. Any pit state from an earlier tick is cleared
                // here.
                if (this.disableOrExtra == 0)
                {
                    this.factory.platformSystem.EnsureReformData();
                    this.cursorPointCount = this.planet.aux.ReformSnap(this.castGroundPos, this.brushSize, this.brushType, this.brushColor, this.cursorPoints, this.cursorIndices, this.factory.platformSystem, out this.reformCenterPoint);
                    this.disableOrExtraCenter = Vector3.zero;
                    this.disableOrExtraSqrRadius = 0f;
                    this.removeBasePitRuinId = 0;
                }
                this.cursorTarget = this.reformCenterPoint;
                this.cursorValid = true;
            }
        }
        // cmd.state is 1 only for a valid snapped cursor, and cmd.target then holds the snapped
        // center rather than the raw hit point.
        this.controller.cmd.state = (this.cursorValid ? 1 : 0);
        this.controller.cmd.target = (this.cursorValid ? this.cursorTarget : Vector3.zero);
    }

    /// <summary>
    /// Runs after UpdateRaycast in the same tick and relies on its fields. It shows the cost in the
    /// cursor text and, while confirm is held, applies the reform. It also tracks the drawing flag
    /// so that scenario listeners hear when a stroke starts and ends.
    /// </summary>
    public void ReformAction()
    {
        // keepDrawing is set only on the path where a stroke is live. Every other path, including
        // an out-of-range target, clears drawing at the end of the method.
        bool keepDrawing = false;
        int[] consumeRegister = GameMain.statistics.production.factoryStatPool[this.factory.index].consumeRegister;
        bool wasDrawing = this.drawing;
        // Clamps brushSize to the range 1 to 10, matching MAX_BRUSH_SIZE. The 100-slot cursor
        // buffers hold one entry per cell of a 10 by 10 brush.
        if (this.brushSize < 1)
        {
            this.brushSize = 1;
        }
        else if (this.brushSize > 10)
        {
            this.brushSize = 10;
        }
        // The range check uses squared lengths, so no square root is taken. The snapped center
        // must lie within the mecha's build area of the player.
        if ((this.reformCenterPoint - this.player.position).sqrMagnitude > this.player.mecha.buildArea * this.player.mecha.buildArea)
        {
            if (!VFInput.onGUIOperate)
            {
                this.actionBuild.model.cursorText = Localization.Translate("目标超出范围");
                this.actionBuild.model.cursorState = -1;
                UICursor.SetCursor(ECursor.Ban);
            }
        }
        else
        {
            if (!VFInput.onGUIOperate)
            {
                UICursor.SetCursor(ECursor.Reform);
            }
            bool brushChanged = false;
            if (VFInput._cursorPlusKey.onDown)
            {
                if (this.brushSize < 10)
                {
                    this.brushSize++;
                    brushChanged = true;
                    // Growing the brush marks the larger area's index slots as -1, which the apply
                    // loop treats as no reform cell. For example, growing from size 3 to 4 resets
                    // the first 16 slots.
                    for (int i = 0; i < this.brushSize * this.brushSize; i++)
                    {
                        this.cursorIndices[i] = -1;
                    }
                }
            }
            else if (VFInput._cursorMinusKey.onDown && this.brushSize > 1)
            {
                this.brushSize--;
                brushChanged = true;
            }
            // The flatten radius grows linearly with brush size. For example, size 2 gives
            // 1.981892.
            float reformRadius = 0.990946f * (float)this.brushSize;
            int needSandCount = 0;
            needSandCount = this.factory.ComputeFlattenTerrainReform(this.cursorPoints, this.reformCenterPoint, reformRadius, this.cursorPointCount, 3f, 1f);
            if (this.removeBasePitRuinId > 0)
            {
                // Removing a pit adds REMOVE_BASE_NEED_SAND plus the stored circle cost. The
                // circle's points are added to the count, so items are charged for them too.
                needSandCount += 100000;
                needSandCount += this.reformCircleNeedSand;
                this.cursorPointCount += this.circlePointCount;
            }
            // Rescales the cost by the proliferator level of the items this edit would take. A
            // negative value means the edit yields sand.
            needSandCount = this.GetNeedSandCountByInc(this.handItem.ID, this.cursorPointCount, needSandCount);
            if (this.cursorValid && !VFInput.onGUIOperate)
            {
                // The text is chosen by sign: a positive value shows a cost, zero shows only the
                // brush size, and a negative value shows the sand gained.
                if (needSandCount > 0)
                {
                    this.actionBuild.model.cursorText = string.Concat(new string[]
                    {
                        Localization.Translate("沙土消耗"),
                        " ",
                        needSandCount.ToString(),
                        " ",
                        Localization.Translate("个沙土"),
                        "\n",
                        Localization.Translate("改造大小"),
                        this.brushSize.ToString(),
                        "x",
                        this.brushSize.ToString()
                    });
                }
                else if (needSandCount == 0)
                {
                    this.actionBuild.model.cursorText = Localization.Translate("改造大小") + this.brushSize.ToString() + "x" + this.brushSize.ToString();
                }
                else
                {
                    int gotSandCount = -needSandCount;
                    this.actionBuild.model.cursorText = string.Concat(new string[]
                    {
                        Localization.Translate("沙土获得"),
                        " ",
                        gotSandCount.ToString(),
                        " ",
                        Localization.Translate("个沙土"),
                        "\n",
                        Localization.Translate("改造大小"),
                        this.brushSize.ToString(),
                        "x",
                        this.brushSize.ToString()
                    });
                }
                if (VFInput._buildConfirm.pressing)
                {
                    bool onDown = VFInput._buildConfirm.onDown;
                    if (onDown)
                    {
                        this.drawing = true;
                    }
                    // Drawing starts only on the press frame. If the press begins over a spot
                    // where this branch is not reached, holding confirm later does not start a
                    // stroke.
                    if (this.drawing)
                    {
                        keepDrawing = true;
                        // The edit is applied again only when the snapped center moved or the
                        // brush size changed, so holding still does not charge repeatedly. Both
                        // tests use a non-short-circuit OR. Nothing is applied while the cursor is
                        // over the GUI.
                        if (((this.lastReformPoint.x != this.reformCenterPoint.x || this.lastReformPoint.y != this.reformCenterPoint.y || this.lastReformPoint.z != this.reformCenterPoint.z) | brushChanged) && !VFInput.onGUI)
                        {
                            // Needs one reform item per snapped point, counting both the held
                            // stack and the package.
                            if ((long)(this.player.package.GetItemCount(this.handItem.ID) + this.player.inhandItemCount) >= (long)this.cursorPointCount)
                            {
                                // With this history feature key set and sandbox tools enabled, the
                                // sand cost is zeroed. Items are still checked and consumed.
                                if (GameMain.data.history.HasFeatureKey(1100001) && GameMain.sandboxToolsEnabled)
                                {
                                    needSandCount = 0;
                                }
                                long sandLeft = this.player.sandCount - (long)needSandCount;
                                // The sand balance may not go negative. A gain makes needSandCount
                                // negative, which raises sandLeft.
                                if (sandLeft >= 0L)
                                {
                                    this.factory.FlattenTerrainReform(this.reformCenterPoint, reformRadius, this.brushSize, this.buryVeins, 3f);
                                    VFAudio.Create("reform-terrain", null, this.reformCenterPoint, true, 4, -1, -1L);
                                    this.player.SetSandCount(sandLeft);
                                    // The negated value is passed so that gained sand counts up
                                    // the history value and spent sand counts it down.
                                    this.SetHistorySandGotFeature(-needSandCount);
                                    // Only the brush's square of indices is recoloured; the pit
                                    // circle's indices are handled separately below. A cell is
                                    // written only when its type or colour differs from the brush.
                                    int brushArea = this.brushSize * this.brushSize;
                                    for (int j = 0; j < brushArea; j++)
                                    {
                                        int reformIndex = this.cursorIndices[j];
                                        if (reformIndex >= 0)
                                        {
                                            int reformType = this.factory.platformSystem.GetReformType(reformIndex);
                                            int reformColor = this.factory.platformSystem.GetReformColor(reformIndex);
                                            bool typeChanged = reformType != this.brushType;
                                            bool colorChanged = reformColor != this.brushColor;
                                            if (typeChanged || colorChanged)
                                            {
                                                this.factory.platformSystem.SetReformType(reformIndex, this.brushType);
                                                this.factory.platformSystem.SetReformColor(reformIndex, this.brushColor);
                                            }
                                        }
                                    }
                                    // The pit circle is flattened with burying forced on and
                                    // recoloured like the brush cells. The base pit is then
                                    // removed and the scenario is notified.
                                    if (this.removeBasePitRuinId > 0)
                                    {
                                        this.factory.ComputeFlattenTerrainReform(this.extraCirclePoints, this.disableOrExtraCenter, 11.25f, this.circlePointCount, 3f, 1f);
                                        this.factory.FlattenTerrainReform(this.disableOrExtraCenter, 11.25f, 31, true, 3f);
                                        for (int k = 0; k < this.circlePointCount; k++)
                                        {
                                            int circleIndex = this.extraCircleIndices[k];
                                            if (circleIndex >= 0)
                                            {
                                                int reformType2 = this.factory.platformSystem.GetReformType(circleIndex);
                                                int reformColor2 = this.factory.platformSystem.GetReformColor(circleIndex);
                                                bool circleTypeChanged = reformType2 != this.brushType;
                                                bool circleColorChanged = reformColor2 != this.brushColor;
                                                if (circleTypeChanged || circleColorChanged)
                                                {
                                                    this.factory.platformSystem.SetReformType(circleIndex, this.brushType);
                                                    this.factory.platformSystem.SetReformColor(circleIndex, this.brushColor);
                                                }
                                            }
                                        }
                                        this.factory.enemySystem.RemoveBasePit(this.removeBasePitRuinId);
                                        GameMain.gameScenario.NotifyOnRemovePit();
                                    }
                                    // Items are taken from the held stack first and then from the
                                    // tail of the package. The consumption statistic is credited
                                    // with the full point count, pit points included.
                                    int usedHandCount = 0;
                                    int remainingCount = this.cursorPointCount;
                                    if (this.player.inhandItemCount > 0)
                                    {
                                        usedHandCount = ((this.cursorPointCount < this.player.inhandItemCount) ? this.cursorPointCount : this.player.inhandItemCount);
                                        int handItemInc;
                                        this.player.UseHandItems(usedHandCount, out handItemInc);
                                        remainingCount -= usedHandCount;
                                    }
                                    int itemId = this.handItem.ID;
                                    consumeRegister[itemId] += this.cursorPointCount;
                                    int takenInc;
                                    this.player.package.TakeTailItems(ref itemId, ref remainingCount, out takenInc, false);
                                    itemId = this.handItem.ID;
                                    if (GameMain.gameScenario != null && this.cursorPointCount > 0)
                                    {
                                        GameMain.gameScenario.NotifyOnBuild(this.planet.id, itemId, 0);
                                    }
                                    GameMain.history.MarkItemBuilt(itemId, this.cursorPointCount);
                                }
                                else if (onDown)
                                {
                                    UIRealtimeTip.Popup(Localization.Translate("沙土不足"), true, 0);
                                }
                            }
                            else if (onDown)
                            {
                                UIRealtimeTip.Popup(Localization.Translate("物品不足"), true, 1);
                            }
                        }
                        // Records the center just applied, or just refused, so the same spot is
                        // not retried on the next tick.
                        this.lastReformPoint = this.reformCenterPoint;
                    }
                    else
                    {
                        // While confirm is held without an active stroke, the reset center makes
                        // the first applied tick of a later stroke always count as a move.
                        this.lastReformPoint = Vector3.zero;
                    }
                }
                else
                {
                    this.drawing = false;
                    this.lastReformPoint = Vector3.zero;
                }
            }
        }
        // Assigns false in every case, because keepDrawing is false here.
        if (!keepDrawing)
        {
            this.drawing = keepDrawing;
        }
        // A change in drawing is reported to the scenario: 1 (BEGIN_REFORM) when a stroke starts
        // and 2 (END_REFORM) when it ends.
        if (wasDrawing != this.drawing && GameMain.gameScenario != null)
        {
            GameMain.gameScenario.NotifyOnDoReformOpt(wasDrawing ? 2 : 1);
        }
    }

    /// <summary>
    /// Flushes the consumption that RemoveBasePit has collected in itemRegister into the factory's
    /// statistics for the fixed item id, then resets the count. Calling it again with nothing
    /// pending does nothing.
    /// </summary>
    public void RegisterItemConsumption()
    {
        if (this.itemRegister > 0)
        {
            GameMain.statistics.production.factoryStatPool[this.factory.index].consumeRegister[1131] += this.itemRegister;
            this.itemRegister = 0;
        }
    }

    /// <summary>
    /// Splits the inc total m over n items when p of them are taken, and returns the taken share.
    /// Afterwards n and m hold what is left. Example: n=5, m=14, p=3 gives 2 per item with
    /// remainder 4; then n=2 and the remainder becomes 2; 3*2+2=8 is returned and m becomes 6. With
    /// n equal to 0 nothing is changed and 0 is returned.
    /// </summary>
    private int split_inc(ref int n, ref int m, int p)
    {
        if (n == 0)
        {
            return 0;
        }
        int incPerItem = m / n;
        int remainder = m - incPerItem * n;
        n -= p;
        remainder -= n;
        incPerItem = ((remainder <= 0) ? (incPerItem * p) : (incPerItem * p + remainder));
        m -= incPerItem;
        return incPerItem;
    }

    /// <summary>
    /// Each time the tool is set up, it starts with a 2 by 2 brush, no stroke, no pit selected and
    /// no pending item register.
    /// </summary>
    protected override void _OnInit()
    {
        this.brushSize = 2;
        this.brushDecalType = this.brushType;
        this.buryVeins = false;
        this.drawing = false;
        this.disableOrExtra = 0;
        this.removeBasePitRuinId = 0;
        this.itemRegister = 0;
    }

    protected override void _OnFree()
    {
        this.brushSize = 0;
        this.buryVeins = false;
    }

    protected override void _OnOpen()
    {
    }

    protected override void _OnClose()
    {
        // Closing mid-stroke still sends the end-of-stroke notification, so listeners never see a
        // stroke that does not end.
        if (this.drawing && GameMain.gameScenario != null)
        {
            GameMain.gameScenario.NotifyOnDoReformOpt(2);
        }
        this.drawing = false;
        this.lastReformPoint = Vector3.zero;
        Array.Clear(this.cursorPoints, 0, this.cursorPoints.Length);
        Array.Clear(this.cursorIndices, 0, this.cursorIndices.Length);
        this.disableOrExtra = 0;
        this.removeBasePitRuinId = 0;
    }

    /// <summary>
    /// The buffers are cleared first so that no snapped points from the previous tick remain.
    /// Losing a valid reform item closes the tool before any raycast.
    /// </summary>
    protected override void _OnTick(long time)
    {
        Array.Clear(this.cursorPoints, 0, this.cursorPoints.Length);
        Array.Clear(this.cursorIndices, 0, this.cursorIndices.Length);
        if (!this.UpdateHandItem())
        {
            this._Close();
            return;
        }
        this.UpdateRaycast();
        this.UpdateCollidersForCursor();
        this.UpdateGizmos(this.actionBuild.model);
        this.ReformAction();
    }

    public override bool DetermineActive()
    {
        // The tool is active only for command mode 4 outside blueprint mode; UpdateHandItem checks
        // the same mode value on the held item.
        return this.actionBuild.blueprintMode == EBlueprintMode.None && this.controller.cmd.mode == 4;
    }

    public bool UpdateHandItem()
    {
        this.handItem = LDB.items.Select(this.controller.cmd.refId);
        return this.handItem != null && this.handItem.BuildMode == 4;
    }

    /// <summary>
    /// Cancel is accepted only outside god-mode mecha movement and with the cursor in the scene.
    /// The used keys are consumed so that other handlers do not act on them. At stage 0 cancel
    /// drops the held item and closes the tool; at any other stage it only returns to stage 0.
    /// </summary>
    public override void EscLogic()
    {
        bool notGodMove = !VFInput._godModeMechaMove;
        bool cancelPressed = VFInput.rtsCancel.onDown || VFInput.escKey.onDown || VFInput.escape || VFInput._buildModeKey;
        bool cursorInScene = !VFInput.onGUI && VFInput.inScreen;
        if (notGodMove && cancelPressed && cursorInScene)
        {
            VFInput.UseBuildKey();
            VFInput.UseEscape();
            VFInput.UseMouseRight();
            if (this.controller.cmd.stage == 0)
            {
                this.player.SetHandItems(0, 0, 0);
                this._Close();
                return;
            }
            this.controller.cmd.stage = 0;
        }
    }

    /// <summary>
    /// Estimates the proliferator bonus without taking any items. First the held stack is simulated
    /// with split_inc on local copies. The rest comes from a TakeTailItems run on tmpPackage, which
    /// is refreshed from the player's package when the tool is not active.
    /// </summary>
    public int GetNeedSandCountByInc(int itemId, int pointCount, int needSandCount)
    {
        int averageInc = 0;
        double incRatio = 0.0;
        if (pointCount > 0 && needSandCount != 0)
        {
            int remaining = pointCount;
            int totalInc = 0;
            int handCount = this.player.inhandItemCount;
            int handInc = this.player.inhandItemInc;
            int takeFromHand = (remaining < handCount) ? remaining : handCount;
            int handIncTaken = this.split_inc(ref handCount, ref handInc, takeFromHand);
            totalInc += handIncTaken;
            remaining -= takeFromHand;
            if (remaining > 0)
            {
                int takeItemId = itemId;
                int takeCount = remaining;
                int takeInc = 0;
                if (!this.active)
                {
                    if (this.tmpPackage == null)
                    {
                        this.tmpPackage = new StorageComponent(this.player.package.size);
                    }
                    if (this.tmpPackage.size != this.player.package.size)
                    {
                        this.tmpPackage.SetSize(this.player.package.size);
                    }
                    Array.Copy(this.player.package.grids, this.tmpPackage.grids, this.tmpPackage.size);
                }
                this.tmpPackage.TakeTailItems(ref takeItemId, ref takeCount, out takeInc, false);
                remaining -= takeCount;
                totalInc += takeInc;
            }
            // Converts the count still untaken into the number of items actually found. The
            // average inc is taken over that number, not over pointCount.
            remaining = pointCount - remaining;
            if (remaining > 0 && totalInc > 0)
            {
                averageInc = totalInc / remaining;
                // The average is capped at 10 before it indexes the table.
                incRatio = Cargo.incTableMilli[(averageInc > 10) ? 10 : averageInc];
                if (needSandCount > 0)
                {
                    // Costs shrink and gains grow by the table ratio. For example, a ratio of 0.1
                    // turns a cost of 200 into 180, and a gain of -200 into -220. The int cast
                    // truncates toward zero.
                    needSandCount = (int)((double)needSandCount * (1.0 - incRatio));
                }
                else
                {
                    needSandCount = (int)((double)needSandCount * (1.0 + incRatio));
                }
            }
        }
        return needSandCount;
    }

    /// <summary>
    /// Removes the pit at the given ruin without the brush, using the same pricing as the brush
    /// path: a flat 100000 plus the flatten cost of the 11.25-unit circle, adjusted for inc. It
    /// returns false, after a popup, if items or sand are short. Consumption is held in
    /// itemRegister until RegisterItemConsumption flushes it.
    /// </summary>
    public bool RemoveBasePit(int removeBasePitRuinId)
    {
        this.factory.platformSystem.EnsureReformData();
        Vector3 pos = this.factory.ruinPool[removeBasePitRuinId].pos;
        // Null is passed in place of the brush's index buffer. The circle here is the pit's circle
        // alone, with no brush cells.
        this.circlePointCount = this.planet.aux.ReformSnapCircle(31, this.brushType, this.brushColor, pos, 126.5625f, this.extraCirclePoints, this.extraCircleIndices, null, this.factory.platformSystem);
        int needSandCount = 100000;
        needSandCount += this.factory.ComputeFlattenTerrainReform(this.extraCirclePoints, pos, 11.25f, this.circlePointCount, 3f, 1f);
        int itemId = 1131;
        needSandCount = this.GetNeedSandCountByInc(itemId, this.circlePointCount, needSandCount);
        if ((long)(this.player.package.GetItemCount(itemId) + this.player.inhandItemCount) >= (long)this.circlePointCount)
        {
            if (GameMain.data.history.HasFeatureKey(1100001) && GameMain.sandboxToolsEnabled)
            {
                needSandCount = 0;
            }
            long sandLeft = this.player.sandCount - (long)needSandCount;
            if (sandLeft < 0L)
            {
                UIRealtimeTip.Popup(Localization.Translate("沙土不足"), true, 0);
                return false;
            }
            // Unlike the brush path, the pit is removed before the terrain is flattened. This path
            // also sends an end-of-stroke notification itself.
            this.factory.enemySystem.RemoveBasePit(removeBasePitRuinId);
            VFAudio.Create("reform-terrain", null, pos, true, 4, -1, -1L);
            if (GameMain.gameScenario != null)
            {
                GameMain.gameScenario.NotifyOnRemovePit();
                GameMain.gameScenario.NotifyOnDoReformOpt(2);
            }
            this.player.SetSandCount(sandLeft);
            this.SetHistorySandGotFeature(-needSandCount);
            this.factory.FlattenTerrainReform(pos, 11.25f, 31, true, 3f);
            for (int i = 0; i < this.circlePointCount; i++)
            {
                int circleIndex = this.extraCircleIndices[i];
                if (circleIndex >= 0)
                {
                    int reformType = this.factory.platformSystem.GetReformType(circleIndex);
                    int reformColor = this.factory.platformSystem.GetReformColor(circleIndex);
                    bool typeChanged = reformType != this.brushType;
                    bool colorChanged = reformColor != this.brushColor;
                    if (typeChanged || colorChanged)
                    {
                        this.factory.platformSystem.SetReformType(circleIndex, this.brushType);
                        this.factory.platformSystem.SetReformColor(circleIndex, this.brushColor);
                    }
                }
            }
            int usedHandCount = 0;
            int remainingCount = this.circlePointCount;
            if (this.player.inhandItemCount > 0)
            {
                usedHandCount = ((this.circlePointCount < this.player.inhandItemCount) ? this.circlePointCount : this.player.inhandItemCount);
                int handItemInc;
                this.player.UseHandItems(usedHandCount, out handItemInc);
                remainingCount -= usedHandCount;
            }
            this.itemRegister += this.circlePointCount;
            int takenInc;
            this.player.package.TakeTailItems(ref itemId, ref remainingCount, out takenInc, false);
            itemId = 1131;
            if (GameMain.gameScenario != null && this.circlePointCount > 0)
            {
                GameMain.gameScenario.NotifyOnBuild(this.planet.id, itemId, 0);
            }
            GameMain.history.MarkItemBuilt(itemId, this.circlePointCount);
        }
        else
        {
            UIRealtimeTip.Popup(Localization.Translate("物品不足"), true, 1);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Keeps a running sand total in a history feature value. The value is clamped at zero, so
    /// spending more than was counted leaves 0 rather than a negative number.
    /// </summary>
    private void SetHistorySandGotFeature(int sandChange)
    {
        int sandGot = GameMain.data.history.GetFeatureValue(2130001);
        sandGot += sandChange;
        if (sandGot < 0)
        {
            sandGot = 0;
        }
        GameMain.data.history.SetFeatureValue(2130001, sandGot);
    }

    public Vector3 castGroundPos = Vector3.zero;

    public int brushType = 1;

    public ItemProto handItem;

    public bool castGround;

    public bool cursorValid;

    public Vector3 cursorTarget;

    public const int MAX_BRUSH_SIZE = 10;

    public const int BEGIN_REFORM = 1;

    public const int END_REFORM = 2;

    public int brushSize;

    public int brushDecalType;

    public int brushColor;

    /// <summary>
    /// Sized 100 for a 10 by 10 brush at MAX_BRUSH_SIZE; cursorPointCount gives how many entries
    /// are valid.
    /// </summary>
    public Vector3[] cursorPoints = new Vector3[100];

    /// <summary>
    /// Holds one reform-grid index per brush cell. A value below 0 means the cell is skipped when
    /// recolouring.
    /// </summary>
    public int[] cursorIndices = new int[100];

    public int cursorPointCount;

    /// <summary>
    /// The center last applied during a stroke; Vector3.zero is used as the reset value.
    /// </summary>
    private Vector3 lastReformPoint;

    public Vector3 reformCenterPoint;

    /// <summary>
    /// 0 means a normal snap. 1 means the pit circle is excluded from the brush. 2 means the pit
    /// circle is reformed along with the brush.
    /// </summary>
    public int disableOrExtra;

    public Vector3 disableOrExtraCenter;

    /// <summary>
    /// Squared radius of the pit circle: 126.5625 while a pit is tracked, 0 otherwise.
    /// </summary>
    public float disableOrExtraSqrRadius;

    public int circlePointCount;

    public Vector3[] extraCirclePoints = new Vector3[400];

    public int[] extraCircleIndices = new int[400];

    /// <summary>
    /// Sand cost of the pit circle alone, computed when the brush enters the pit. ReformAction adds
    /// it to the brush cost.
    /// </summary>
    public int reformCircleNeedSand;

    public int itemRegister;

    /// <summary>
    /// Ruin id of the pit that the current brush touches and will remove, or 0 for none. It
    /// persists across ticks so that entering the pit can be told apart from staying on it.
    /// </summary>
    private int removeBasePitRuinId;

    public const int REMOVE_BASE_NEED_SAND = 100000;

    public bool buryVeins;

    public bool drawing;
}
