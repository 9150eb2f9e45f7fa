/*
 * Shows a live inspector for one conveyor belt of the local planet's factory and lets the player
 * edit that belt. Setting beltId while the window is active, or opening the window, binds it and
 * resets its counters through OnBeltIdChange. Each frame _OnUpdate re-reads the belt and its cargo
 * path to refresh the labels, the item icon and the signal tag, and handles press-and-hold putting
 * or picking of items. _OnFixedUpdate samples cargo movement at the belt's pivot to estimate a
 * measured throughput. OnReverseButtonClick reverses the whole cargo path: it rewires belts,
 * attached machines and inserters, then puts the cargo back at mirrored positions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIBeltWindow : ManualBehaviour
{
    /// <summary>
    /// The setter calls OnBeltIdChange only when the id really changes, so assigning the current id
    /// again does not reset the sampling counters or the tooltip.
    /// </summary>
    public int beltId
    {
        get
        {
            return this._beltId;
        }
        set
        {
            if (this._beltId != value)
            {
                this._beltId = value;
                this.OnBeltIdChange();
            }
        }
    }

    protected override void _OnCreate()
    {
        // The measured-speed label starts hidden and empty; _OnFixedUpdate keeps writing to it,
        // but nothing here enables it.
        this.runtimeSpeedText.enabled = false;
        this.runtimeSpeedText.text = "";
        // The prefab's starting tag sprite is kept as the "no tag" image, so it can be restored
        // whenever a belt has no signal icon or its tag is cleared.
        this.tagNotSelectedSprite = this.iconTagImage.sprite;
    }

    protected override void _OnDestroy()
    {
    }

    protected override bool _OnInit()
    {
        return true;
    }

    protected override void _OnFree()
    {
    }

    protected override void _OnRegEvent()
    {
        this.iconTagButton.onClick += this.OnTagSelectButtonClick;
        this.iconTagButton.onRightClick += this.OnTagSelectButtonRightClick;
        this.iconTagCountInput.onEndEdit.AddListener(new UnityAction<string>(this.OnTagCountInputEndEdit));
        this.reverseButton.onClick += this.OnReverseButtonClick;
    }

    protected override void _OnUnregEvent()
    {
        this.iconTagButton.onClick -= this.OnTagSelectButtonClick;
        this.iconTagButton.onRightClick -= this.OnTagSelectButtonRightClick;
        // RemoveAllListeners drops every listener on onEndEdit, not just the one added in
        // _OnRegEvent.
        this.iconTagCountInput.onEndEdit.RemoveAllListeners();
        this.reverseButton.onClick -= this.OnReverseButtonClick;
    }

    protected override void _OnOpen()
    {
        // The factory, traffic and player references are bound only when the local planet has a
        // factory; otherwise they keep their values, and the first update closes the window if
        // factory is null.
        if (GameMain.localPlanet != null && GameMain.localPlanet.factory != null)
        {
            this.factory = GameMain.localPlanet.factory;
            this.traffic = this.factory.cargoTraffic;
            this.player = GameMain.mainPlayer;
            // OnBeltIdChange returns early while the window is inactive, so a beltId assigned
            // before opening is only applied here.
            this.OnBeltIdChange();
        }
        this.emptyTime = 0f;
        this.tickCount = 0L;
        this.cargoBytesPast = 0L;
        this.lastCargoId = -1;
        this.lastCargoOffset = -1;
        // Making the window the last sibling draws it above the other UI under the same parent.
        base.transform.SetAsLastSibling();
    }

    protected override void _OnClose()
    {
        // This check must run before beltId is reset below, because it compares the inspected
        // entity's belt against the current beltId.
        if (this.beltId != 0 && this.factory != null)
        {
            PlayerAction_Inspect actionInspect = this.player.controller.actionInspect;
            // The player's inspection is cleared only when it points at the entity that owns this
            // belt, so inspecting something else is left alone.
            if (actionInspect.inspectId > 0 && actionInspect.inspectType == EObjectType.Entity && this.factory.entityPool[actionInspect.inspectId].beltId == this.beltId)
            {
                actionInspect.InspectNothing();
            }
        }
        // This goes through the beltId setter, so OnBeltIdChange runs if the id was non-zero.
        this.beltId = 0;
        this.factory = null;
        this.traffic = null;
        this.player = null;
        this.pointerPress = false;
        this.pointerPut = false;
        this.emptyTime = 0f;
        this.tickCount = 0L;
        this.cargoBytesPast = 0L;
        this.lastCargoId = -1;
        this.lastCargoOffset = -1;
        // The signal picker was opened by this window with OnTagItemPickerReturn as its callback,
        // so it is closed together with the window.
        if (UISignalPicker.isOpened)
        {
            UISignalPicker.Close();
        }
    }

    protected override void _OnUpdate()
    {
        if (this.beltId == 0 || this.factory == null)
        {
            this._Close();
            return;
        }
        BeltComponent beltComponent = this.traffic.beltPool[this.beltId];
        // The pool slot no longer holds this belt (its id differs), so the window closes rather
        // than showing another belt's data.
        if (beltComponent.id != this.beltId)
        {
            this._Close();
            return;
        }
        int segPathId = beltComponent.segPathId;
        CargoPath cargoPath = this.traffic.GetCargoPath(segPathId);
        float beltLength = 0f;
        int pathNodeCount = 0;
        int pathCargoCount = 0;
        int itemId = 0;
        int itemInc = 0;
        int itemStack = 0;
        ItemProto itemProto = null;
        if (cargoPath != null)
        {
            int startIndex = beltComponent.segIndex;
            int endIndex = beltComponent.segIndex + beltComponent.segLength - 1;
            if (startIndex < 4)
            {
                startIndex = 4;
            }
            if (endIndex > cargoPath.pathLength - 5 - 1)
            {
                endIndex = cargoPath.pathLength - 5 - 1;
            }
            for (int i = startIndex; i < endIndex; i++)
            {
                Vector3 pos0 = cargoPath.pointPos[i];
                Vector3 pos1 = cargoPath.pointPos[i + 1];
                beltLength += Vector3.Distance(pos0, pos1);
            }
            if (startIndex > 4)
            {
                Vector3 startPos0 = cargoPath.pointPos[startIndex];
                Vector3 startPos1 = cargoPath.pointPos[startIndex - 1];
                beltLength += Vector3.Distance(startPos0, startPos1) * 0.5f;
            }
            if (endIndex < cargoPath.pathLength - 5 - 1)
            {
                Vector3 endPos0 = cargoPath.pointPos[endIndex];
                Vector3 endPos1 = cargoPath.pointPos[endIndex + 1];
                beltLength += Vector3.Distance(endPos0, endPos1) * 0.5f;
            }
            pathNodeCount = cargoPath.belts.Count;
            // The loop counts every position whose byte equals 246 and skips the next nine, so
            // each match takes ten positions (nine skipped plus the loop increment).
            for (int i = 0; i < cargoPath.pathLength; i++)
            {
                if (cargoPath.buffer[i] == 246)
                {
                    pathCargoCount++;
                    i += 9;
                }
            }
            // The item shown is the one at the belt's pivot, which is segIndex + segPivotOffset in
            // path coordinates.
            int cargoIndex = beltComponent.segIndex + beltComponent.segPivotOffset;
            Cargo cargo;
            int cargoId;
            int cargoOffset;
            if (cargoPath.GetCargoAtIndex(cargoIndex, out cargo, out cargoId, out cargoOffset))
            {
                itemId = cargo.item;
                itemInc = cargo.inc;
                itemStack = cargo.stack;
                itemProto = LDB.items.Select(itemId);
            }
            else
            {
                itemId = 0;
                itemInc = 0;
                itemStack = 0;
                itemProto = null;
            }
            // While the take-back control is held, each frame either puts one held item on the
            // belt or picks items up. Which of the two is fixed at press time by
            // OnTakeBackPointerDown.
            if (this.pointerPress)
            {
                if (this.pointerPut)
                {
                    if (this.player.inhandItemId > 0 && this.player.inhandItemCount > 0)
                    {
                        // The average increment per held item is clamped to 0..10 before it is
                        // stored as a byte, e.g. an increment total of 25 over 10 items gives
                        // level 2.
                        int incLevel = (int)(this.player.inhandItemInc / this.player.inhandItemCount);
                        incLevel = ((incLevel <= 0) ? 0 : ((incLevel > 10) ? 10 : incLevel));
                        if (this.traffic.PutItemOnBelt(this.beltId, this.player.inhandItemId, (byte)incLevel))
                        {
                            int usedInc;
                            // One item leaves the hand only when PutItemOnBelt succeeds; once the
                            // count reaches zero the hand is cleared completely.
                            this.player.UseHandItems(1, out usedInc);
                            if (this.player.inhandItemCount == 0)
                            {
                                this.player.SetHandItems(0, 0, 0);
                            }
                        }
                    }
                }
                else if (itemProto != null)
                {
                    // Items are picked up only while an item is showing at the pivot, so holding
                    // on an empty belt does nothing.
                    this.traffic.PickupBeltItems(this.player, this.beltId, false);
                }
            }
        }
        // The belt's speed field is scaled by 60/10 for the per-second label, e.g. speed 1 shows
        // as 6.
        float speedPerSecond = beltComponent.speed * 60f / 10f;
        this.idText.text = "节点号".Translate() + this.beltId;
        // The length label shows the belt's segment range [segIndex, segIndex + segLength - 1] and
        // then the pivot index after "@".
        this.lengthText.text = string.Concat(new object[]
        {
            "带长度".Translate(),
            "[",
            beltComponent.segIndex,
            " , ",
            beltComponent.segIndex + beltComponent.segLength - 1,
            "] @ ",
            beltComponent.segIndex + beltComponent.segPivotOffset
        });
        this.speedText.text = "带速度".Translate() + speedPerSecond + "货物每秒".Translate();
        this.pathIdText.text = "线路号".Translate() + segPathId;
        this.pathNodeCntText.text = "线路节点数".Translate() + pathNodeCount;
        this.pathCargoCntText.text = "线路货物数".Translate() + pathCargoCount;
        this.pathBufferCntText.text = "线路总容量".Translate() + cargoPath.cargoCapacity.ToString("0");
        // The reverse button appears only when the path has between 2 and 1023 belts.
        this.reverseButton.gameObject.SetActive(pathNodeCount > 1 && pathNodeCount < 1024);
        this.itemIcon.sprite = ((itemProto != null) ? itemProto.iconSprite : null);
        this.itemIcon.enabled = (this.itemIcon.sprite != null);
        if (itemProto != null)
        {
            this.itemUIButton.tips.itemId = itemProto.ID;
            this.itemUIButton.tips.itemInc = itemInc;
            this.itemUIButton.tips.itemCount = itemStack;
            this.itemUIButton.tips.type = UIButton.ItemTipType.Item;
            // A cargo at the pivot resets the empty timer, so the tooltip keeps following each new
            // item.
            this.emptyTime = 0f;
        }
        else
        {
            // The tooltip is cleared only after the pivot has stayed empty for more than 2
            // seconds, so short gaps between cargos do not blank it.
            this.emptyTime += Time.deltaTime;
            if (this.emptyTime > 2f)
            {
                this.itemUIButton.tips.itemId = 0;
                this.itemUIButton.tips.itemInc = 0;
                this.itemUIButton.tips.itemCount = 0;
                this.itemUIButton.tips.type = UIButton.ItemTipType.Item;
            }
        }
        // The arrow image follows the average increment per stacked item, clamped to 10 as an
        // index into fastIncArrowTable; e.g. inc 8 on stack 4 looks up entry 2. Only table values
        // 1, 2 and 3 show an arrow.
        int incAverage = (itemStack > 0 && itemInc > 0) ? (itemInc / itemStack) : 0;
        int incArrow = Cargo.fastIncArrowTable[(incAverage > 10) ? 10 : incAverage];
        this.inc1Image.enabled = (incArrow == 1);
        this.inc2Image.enabled = (incArrow == 2);
        this.inc3Image.enabled = (incArrow == 3);
        // The tag icon is read from the owning entity's sign data; an id with no sprite shows the
        // "no tag" sprite.
        int signalId = (int)this.factory.entitySignPool[beltComponent.entityId].iconId0;
        Sprite sprite = LDB.signals.IconSprite(signalId);
        if (sprite != null)
        {
            this.iconTagImage.sprite = sprite;
        }
        else
        {
            this.iconTagImage.sprite = this.tagNotSelectedSprite;
        }
        // event_lock stays set while the input's text is changed from code, so
        // OnTagCountInputEndEdit ignores edits that the window itself makes.
        this.event_lock = true;
        this.iconTagCountInput.gameObject.SetActive(signalId > 0);
        // The count text is refreshed only while the field is unfocused, so typing is not
        // overwritten each frame.
        if (!this.iconTagCountInput.isFocused)
        {
            if (signalId > 0)
            {
                float signalCount = this.factory.entitySignPool[beltComponent.entityId].count0;
                // Negative stored counts are shown as 0.
                if (signalCount < 0f)
                {
                    signalCount = 0f;
                }
                this.iconTagCountInput.text = signalCount.ToString();
            }
            else
            {
                this.iconTagCountInput.text = "";
            }
        }
        this.event_lock = false;
    }

    public void _OnFixedUpdate()
    {
        // Same binding checks as _OnUpdate; the window closes if the belt is gone.
        if (this.beltId == 0 || this.factory == null)
        {
            this._Close();
            return;
        }
        BeltComponent beltComponent = this.traffic.beltPool[this.beltId];
        if (beltComponent.id != this.beltId)
        {
            this._Close();
            return;
        }
        int segPathId = beltComponent.segPathId;
        CargoPath cargoPath = this.traffic.GetCargoPath(segPathId);
        if (cargoPath != null)
        {
            int cargoIndex = beltComponent.segIndex + beltComponent.segPivotOffset;
            int cargoId;
            int cargoOffset;
            Cargo cargo;
            cargoPath.GetCargoAtIndex(cargoIndex, out cargo, out cargoId, out cargoOffset);
            // The first tick after a reset only records a baseline; movement is added only from
            // the second sample on.
            if (this.tickCount > 0L)
            {
                // The cases below treat each cargo as ten positions long, with offsets decreasing
                // as a cargo advances. A cargo that appears at offset 7 counts 10 - 7 - 1 = 2.
                if (this.lastCargoId == -1 && cargoId >= 0)
                {
                    this.cargoBytesPast += (long)(10 - cargoOffset - 1);
                }
                else if (this.lastCargoId >= 0 && cargoId == -1)
                {
                    // A cargo that has just left after offset 2 counts 2 + 1 = 3 positions.
                    this.cargoBytesPast += (long)(this.lastCargoOffset + 1);
                }
                else if (this.lastCargoId >= 0 && cargoId >= 0)
                {
                    if (this.lastCargoId == cargoId)
                    {
                        // The same cargo moving from offset 6 to 4 counts 2.
                        this.cargoBytesPast += (long)(this.lastCargoOffset - cargoOffset);
                    }
                    else
                    {
                        // A new cargo following another: last offset 1, new offset 8 counts 1 - 8
                        // + 10 = 3, i.e. 2 to clear the old cargo plus 1 into the new one.
                        this.cargoBytesPast += (long)(this.lastCargoOffset - cargoOffset + 10);
                    }
                }
            }
            this.lastCargoId = cargoId;
            this.lastCargoOffset = cargoOffset;
            // The belt is marked selected again on every fixed tick the path exists.
            this.factory.cargoTraffic.SetBeltSelected(this.beltId);
        }
        // Average positions per tick are scaled by 3600/10; e.g. 20 positions over 60 ticks gives
        // 20 / 60 * 3600 / 10 = 120, shown as "120.0 /min".
        double runtimeSpeed = (this.tickCount > 0L) ? ((double)this.cargoBytesPast / (double)this.tickCount * 3600.0 / 10.0) : 0.0;
        // The label is rewritten only every tenth tick, starting with tick 0.
        if (this.tickCount % 10L == 0L)
        {
            this.runtimeSpeedText.text = (((this.cargoBytesPast > 0L) ? (runtimeSpeed.ToString("0.0") + " /min") : "") + "\r\n" + cargoPath.pathLength.ToString() + " bytes\r\n(Editor Only)");
        }
        this.tickCount += 1L;
    }

    private void OnBeltIdChange()
    {
        // Rebinding only happens while the window is active; _OnOpen calls this again so a pending
        // id is applied then.
        if (!base.active)
        {
            return;
        }
        if (this.beltId == 0 || this.factory == null)
        {
            this._Close();
            return;
        }
        BeltComponent beltComponent = this.traffic.beltPool[this.beltId];
        if (beltComponent.id != this.beltId)
        {
            this._Close();
            return;
        }
        // The title is the name of the item proto whose id equals the belt entity's protoId.
        int protoId = this.factory.entityPool[beltComponent.entityId].protoId;
        ItemProto itemProto = LDB.items.Select(protoId);
        this.titleText.text = itemProto.name;
        // Tooltip, throughput sampling and tag input all start over for the new belt, so old
        // readings are not carried across.
        this.itemUIButton.tips.itemId = 0;
        this.itemUIButton.tips.itemInc = 0;
        this.itemUIButton.tips.itemCount = 0;
        this.itemUIButton.tips.type = UIButton.ItemTipType.Item;
        this.tickCount = 0L;
        this.cargoBytesPast = 0L;
        this.lastCargoId = -1;
        this.lastCargoOffset = -1;
        // The lock keeps this code-side change of the count text from being written back as a
        // signal number.
        this.event_lock = true;
        int signalId = (int)this.factory.entitySignPool[beltComponent.entityId].iconId0;
        this.iconTagCountInput.gameObject.SetActive(signalId > 0);
        if (signalId > 0)
        {
            float signalCount = this.factory.entitySignPool[beltComponent.entityId].count0;
            if (signalCount < 0f)
            {
                signalCount = 0f;
            }
            this.iconTagCountInput.text = signalCount.ToString();
        }
        else
        {
            this.iconTagCountInput.text = "";
        }
        this.event_lock = false;
    }

    public void OnTagSelectButtonClick(int obj)
    {
        // A held item becomes the tag directly, and the hand is emptied instead of opening the
        // picker.
        if (this.player.inhandItemId > 0)
        {
            this.OnTagItemPickerReturn(this.player.inhandItemId);
            this.player.SetHandItems(0, 0, 0);
            return;
        }
        // A second click while the picker is open closes it, so the button works as a toggle.
        if (UISignalPicker.isOpened)
        {
            UISignalPicker.Close();
            return;
        }
        // The picker opens offset from the window's anchored position by (-300, 235) and reports
        // its choice through OnTagItemPickerReturn.
        UISignalPicker.Popup(this.windowTrans.anchoredPosition + new Vector2(-300f, 235f), new Action<int>(this.OnTagItemPickerReturn));
    }

    /// <summary>
    /// A right click applies any held item as the tag, as a left click does; otherwise it clears
    /// the tag.
    /// </summary>
    public void OnTagSelectButtonRightClick(int obj)
    {
        if (this.player.inhandItemId > 0)
        {
            this.OnTagItemPickerReturn(this.player.inhandItemId);
            this.player.SetHandItems(0, 0, 0);
            return;
        }
        this.OnTagItemPickerReturn(0);
    }

    public void OnTagCountInputEndEdit(string str)
    {
        // Text changes made by this window while event_lock is set are ignored here.
        if (this.event_lock)
        {
            return;
        }
        if (base.active)
        {
            if (this.beltId == 0 || this.factory == null)
            {
                return;
            }
            BeltComponent beltComponent = this.traffic.beltPool[this.beltId];
            if (beltComponent.id != this.beltId)
            {
                return;
            }
            float count;
            // Input that fails float.TryParse (current culture) is dropped; the next unfocused
            // update shows the stored count again.
            if (float.TryParse(str, out count))
            {
                this.factory.cargoTraffic.SetBeltSignalNumber(beltComponent.entityId, count);
            }
        }
    }

    public void OnTagItemPickerReturn(int signalId)
    {
        if (!base.active)
        {
            return;
        }
        if (this.beltId == 0 || this.factory == null)
        {
            this._Close();
            return;
        }
        BeltComponent beltComponent = this.traffic.beltPool[this.beltId];
        if (beltComponent.id != this.beltId)
        {
            this._Close();
            return;
        }
        // Any id without an icon sprite, including 0, clears the tag to 0 and restores the "no
        // tag" sprite.
        Sprite sprite = LDB.signals.IconSprite(signalId);
        if (sprite != null)
        {
            this.factory.cargoTraffic.SetBeltSignalIcon(beltComponent.entityId, signalId);
            this.iconTagImage.sprite = sprite;
            return;
        }
        this.factory.cargoTraffic.SetBeltSignalIcon(beltComponent.entityId, 0);
        this.iconTagImage.sprite = this.tagNotSelectedSprite;
    }

    public PrefabDesc GetPrefabDesc(int objId)
    {
        // Positive ids index entityPool, negative ids index prebuildPool at -objId, and 0 gives
        // null. A model with no proto also gives null.
        if (objId == 0)
        {
            return null;
        }
        if (objId > 0)
        {
            ModelProto modelProto = LDB.models.Select((int)this.factory.entityPool[objId].modelIndex);
            if (modelProto == null)
            {
                return null;
            }
            return modelProto.prefabDesc;
        }
        else
        {
            ModelProto modelProto2 = LDB.models.Select((int)this.factory.prebuildPool[-objId].modelIndex);
            if (modelProto2 == null)
            {
                return null;
            }
            return modelProto2.prefabDesc;
        }
    }

    public void OnTakeBackPointerDown()
    {
        // pointerPut is decided once at press time: put if the hand holds items, otherwise pick
        // up. _OnUpdate then repeats that action every frame until release.
        this.pointerPress = true;
        if (this.player.inhandItemId > 0 && this.player.inhandItemCount > 0)
        {
            this.pointerPut = true;
            return;
        }
        this.pointerPut = false;
    }

    public void OnTakeBackPointerUp()
    {
        this.pointerPress = false;
        this.pointerPut = false;
    }

    public void OnReverseButtonClick(int obj)
    {
        if (this.factory == null)
        {
            return;
        }
        CargoTraffic cargoTraffic = this.factory.cargoTraffic;
        CargoContainer cargoContainer = this.factory.cargoContainer;
        BeltComponent[] beltPool = cargoTraffic.beltPool;
        EntityData[] entityPool = this.factory.entityPool;
        FactorySystem factorySystem = this.factory.factorySystem;
        FactoryStorage factoryStorage = this.factory.factoryStorage;
        PowerSystem powerSystem = this.factory.powerSystem;
        DefenseSystem defenseSystem = this.factory.defenseSystem;
        // The path's belt ids are copied into _tmp_ids and their components into the array before
        // anything is rewired, since later steps read their old inputs and outputs.
        CargoPath cargoPath = cargoTraffic.GetCargoPath(beltPool[this.beltId].segPathId);
        this._tmp_ids.Clear();
        this._tmp_ids.AddRange(cargoPath.belts);
        BeltComponent[] array = new BeltComponent[this._tmp_ids.Count];
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = beltPool[this._tmp_ids[i]];
        }
        this._tmp_cargos.Clear();
        byte[] buffer = cargoPath.buffer;
        int pathLength = cargoPath.pathLength;
        // The scan steps over five positions after a zero byte (four skipped plus the loop
        // increment) and over ten after a 250 byte. Each cargo found is taken off the path.
        for (int j = 0; j < pathLength; j++)
        {
            if (buffer[j] == 0)
            {
                j += 4;
            }
            if (j >= pathLength)
            {
                break;
            }
            if (buffer[j] == 250)
            {
                Cargo cargo = cargoPath.PickCargoAtIndexDirect(j);
                // Each cargo is stored at the mirrored index pathLength - 1 - j - 1; e.g.
                // pathLength 100 and j = 20 gives 78.
                this._tmp_cargos.Add(cargo.GetCargoView(pathLength - 1 - j - 1));
                j += 9;
            }
        }
        // All belts of the path are disconnected first, so the per-belt rewiring below starts from
        // bare belts.
        for (int i = 0; i < array.Length; i++)
        {
            cargoTraffic.AlterBeltConnections(array[i].id, 0, 0, 0, 0, false);
        }
        for (int i = 0; i < array.Length; i++)
        {
            int entityId = array[i].entityId;
            int id = array[i].id;
            bool conn0IsOutput;
            int conn0ObjId;
            int conn0Offset;
            this.factory.ReadObjectConn(entityId, 0, out conn0IsOutput, out conn0ObjId, out conn0Offset);
            bool conn1IsOutput;
            int conn1ObjId;
            int conn1Offset;
            this.factory.ReadObjectConn(entityId, 1, out conn1IsOutput, out conn1ObjId, out conn1Offset);
            // Belt neighbours in slots 0 and 1 are dropped here; belt-to-belt links are rebuilt in
            // the last loop from the recorded components.
            if (conn0ObjId != 0 && this.GetPrefabDesc(conn0ObjId).isBelt)
            {
                conn0ObjId = 0;
            }
            if (conn1ObjId != 0 && this.GetPrefabDesc(conn1ObjId).isBelt)
            {
                conn1ObjId = 0;
            }
            // Slots 0 to 3 are cleared before anything is rewritten. Entity neighbours (positive
            // ids) are disconnected, while prebuilds (negative ids) are only rewritten.
            this.factory.ClearObjectConn(entityId, 0);
            this.factory.ClearObjectConn(entityId, 1);
            this.factory.ClearObjectConn(entityId, 2);
            this.factory.ClearObjectConn(entityId, 3);
            if (conn0ObjId > 0)
            {
                this.factory.ApplyEntityDisconnection(conn0ObjId, entityId, conn0Offset, 0);
            }
            if (conn1ObjId > 0)
            {
                this.factory.ApplyEntityDisconnection(conn1ObjId, entityId, conn1Offset, 1);
            }
            // The former slot 0 neighbour moves to slot 1 and the former slot 1 neighbour to slot
            // 0, each with its direction flag flipped, which turns the belt end around.
            if (conn0ObjId != 0)
            {
                this.factory.WriteObjectConn(entityId, 1, !conn0IsOutput, conn0ObjId, conn0Offset);
            }
            if (conn1ObjId != 0)
            {
                this.factory.WriteObjectConn(entityId, 0, !conn1IsOutput, conn1ObjId, conn1Offset);
            }
            // After the swap, slot 0's neighbour is handled as the output side and slot 1's as the
            // input side. Prebuild ids are clamped to 0 before the pool lookups.
            if (conn0ObjId > 0 || conn1ObjId > 0)
            {
                int outputObjId;
                int inputObjId;
                int offset;
                int inputOffset;
                bool isOutput;
                this.factory.ReadObjectConn(entityId, 0, out isOutput, out outputObjId, out offset);
                bool isOutput2;
                this.factory.ReadObjectConn(entityId, 1, out isOutput2, out inputObjId, out inputOffset);
                int splitterId = 0;
                int splitterId2 = 0;
                int minerId = 0;
                int stationId = 0;
                int tankId = 0;
                int tankId2 = 0;
                int fractionatorId = 0;
                int fractionatorId2 = 0;
                int powerExcId = 0;
                int powerExcId2 = 0;
                int pilerId = 0;
                int pilerId2 = 0;
                if (outputObjId < 0)
                {
                    outputObjId = 0;
                }
                if (inputObjId < 0)
                {
                    inputObjId = 0;
                }
                splitterId = entityPool[outputObjId].splitterId;
                splitterId2 = entityPool[inputObjId].splitterId;
                minerId = entityPool[inputObjId].minerId;
                stationId = entityPool[inputObjId].stationId;
                tankId = entityPool[outputObjId].tankId;
                tankId2 = entityPool[inputObjId].tankId;
                fractionatorId = entityPool[outputObjId].fractionatorId;
                fractionatorId2 = entityPool[inputObjId].fractionatorId;
                powerExcId = entityPool[outputObjId].powerExcId;
                powerExcId2 = entityPool[inputObjId].powerExcId;
                pilerId = entityPool[outputObjId].pilerId;
                pilerId2 = entityPool[inputObjId].pilerId;
                // Only the first matching machine kind in this else-if chain is reconnected. A
                // miner is set to insert into this belt only if the same input entity has no
                // station.
                if (splitterId > 0)
                {
                    cargoTraffic.ConnectToSplitter(splitterId, id, offset, true);
                }
                else if (splitterId2 > 0)
                {
                    cargoTraffic.ConnectToSplitter(splitterId2, id, inputOffset, false);
                }
                else if (pilerId > 0)
                {
                    cargoTraffic.RematchPilerConnection(pilerId);
                }
                else if (pilerId2 > 0)
                {
                    cargoTraffic.RematchPilerConnection(pilerId2);
                }
                else if (minerId > 0)
                {
                    if (stationId == 0)
                    {
                        factorySystem.SetMinerInsertTarget(minerId, entityId);
                    }
                }
                else if (tankId > 0)
                {
                    factoryStorage.SetTankBelt(tankId, id, offset, false);
                }
                else if (tankId2 > 0)
                {
                    factoryStorage.SetTankBelt(tankId2, id, inputOffset, true);
                }
                else if (fractionatorId > 0)
                {
                    factorySystem.SetFractionatorBelt(fractionatorId, id, offset, false);
                }
                else if (fractionatorId2 > 0)
                {
                    factorySystem.SetFractionatorBelt(fractionatorId2, id, inputOffset, true);
                }
                else if (powerExcId > 0)
                {
                    powerSystem.SetExchangerBelt(powerExcId, id, offset, false);
                }
                else if (powerExcId2 > 0)
                {
                    powerSystem.SetExchangerBelt(powerExcId2, id, inputOffset, true);
                }
                // Output and input links to non-belt entities are applied after the
                // machine-specific hookup.
                if (outputObjId > 0)
                {
                    this.factory.ApplyEntityOutput(entityId, outputObjId, 0, offset, 0);
                }
                if (inputObjId > 0)
                {
                    this.factory.ApplyEntityInput(entityId, inputObjId, 1, inputOffset, 0);
                }
            }
            // Slots 4 to 11 hold attached objects; an inserter's pick or insert offset along the
            // belt is negated so it stays at the same spot after reversal. Prebuilds get the same
            // treatment through prebuildPool.
            for (int k = 4; k < 12; k++)
            {
                bool isPick;
                int readObjectId;
                int readOffset;
                this.factory.ReadObjectConn(entityId, k, out isPick, out readObjectId, out readOffset);
                if (readObjectId > 0)
                {
                    int inserterId = entityPool[readObjectId].inserterId;
                    if (inserterId != 0)
                    {
                        if (isPick)
                        {
                            factorySystem.inserterPool[inserterId].pickOffset = (short)(-factorySystem.inserterPool[inserterId].pickOffset);
                        }
                        else
                        {
                            factorySystem.inserterPool[inserterId].insertOffset = (short)(-factorySystem.inserterPool[inserterId].insertOffset);
                        }
                    }
                }
                else if (readObjectId < 0)
                {
                    if (isPick)
                    {
                        this.factory.prebuildPool[-readObjectId].pickOffset = (short)(-this.factory.prebuildPool[-readObjectId].pickOffset);
                    }
                    else
                    {
                        this.factory.prebuildPool[-readObjectId].insertOffset = (short)(-this.factory.prebuildPool[-readObjectId].insertOffset);
                    }
                }
            }
        }
        for (int i = 0; i < array.Length; i++)
        {
            int mainInputId = array[i].mainInputId;
            int outputId = array[i].outputId;
            int leftInputId = array[i].leftInputId;
            int rightInputId = array[i].rightInputId;
            if (outputId > 0)
            {
                // An output is kept only if it is a belt of this path whose main input is this
                // belt; any other target is dropped.
                int outputIndex = this._tmp_ids.IndexOf(outputId);
                if (outputIndex < 0)
                {
                    outputId = 0;
                }
                else if (array[outputIndex].mainInputId != this._tmp_ids[i])
                {
                    outputId = 0;
                }
            }
            // With no output kept, side inputs survive only if both are present; a single side
            // input is dropped.
            if (outputId == 0)
            {
                if (leftInputId == 0 || rightInputId == 0)
                {
                    leftInputId = 0;
                    rightInputId = 0;
                }
            }
            // Side inputs that equal the main input, or that belong to this path, are dropped so
            // that only outside feeders remain.
            if (leftInputId > 0 && leftInputId == mainInputId)
            {
                leftInputId = 0;
            }
            if (rightInputId > 0 && rightInputId == mainInputId)
            {
                rightInputId = 0;
            }
            if (leftInputId > 0 && this._tmp_ids.Contains(leftInputId))
            {
                leftInputId = 0;
            }
            if (rightInputId > 0 && this._tmp_ids.Contains(rightInputId))
            {
                rightInputId = 0;
            }
            // After the belt connections are set, object slots 1, 2 and 3 are written for the
            // output and the two side inputs, pointing at the belts' entities.
            cargoTraffic.AlterBeltConnections(array[i].id, mainInputId, outputId, leftInputId, rightInputId, false);
            if (outputId > 0)
            {
                this.factory.WriteObjectConn(array[i].entityId, 1, false, beltPool[outputId].entityId, 0);
            }
            if (leftInputId > 0)
            {
                this.factory.WriteObjectConn(array[i].entityId, 2, false, beltPool[leftInputId].entityId, 0);
            }
            if (rightInputId > 0)
            {
                this.factory.WriteObjectConn(array[i].entityId, 3, false, beltPool[rightInputId].entityId, 0);
            }
        }
        // The path is looked up again because rewiring may have replaced it; its length and buffer
        // are read afresh for reinsertion.
        cargoPath = cargoTraffic.GetCargoPath(beltPool[this.beltId].segPathId);
        pathLength = cargoPath.pathLength;
        buffer = cargoPath.buffer;
        int minIndex = 4;
        int maxIndex = pathLength - 5 - 1;
        // Cargo is reinserted only at mirrored indices within [4, pathLength - 6]. Cargo outside
        // that range, or that InsertItemDirectWithFastCheck rejects, is offered to the player's
        // package with the belt's entity id.
        for (int l = 0; l < this._tmp_cargos.Count; l++)
        {
            if (this._tmp_cargos[l].signIndex >= minIndex && this._tmp_cargos[l].signIndex <= maxIndex)
            {
                if (!cargoPath.InsertItemDirectWithFastCheck(this._tmp_cargos[l].signIndex, this._tmp_cargos[l].item, (byte)this._tmp_cargos[l].stack, (byte)this._tmp_cargos[l].inc))
                {
                    this.player.TryAddItemToPackage(this._tmp_cargos[l].item, this._tmp_cargos[l].stack, this._tmp_cargos[l].inc, true, beltPool[this.beltId].entityId, false);
                }
            }
            else
            {
                this.player.TryAddItemToPackage(this._tmp_cargos[l].item, this._tmp_cargos[l].stack, this._tmp_cargos[l].inc, true, beltPool[this.beltId].entityId, false);
            }
        }
        // Both scratch lists are emptied so the next reversal starts clean.
        this._tmp_cargos.Clear();
        this._tmp_ids.Clear();
    }

    /// <summary>
    /// Losing application focus releases the hold state, because the pointer-up event may never
    /// reach this window.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            this.pointerPress = false;
            this.pointerPut = false;
        }
    }

    [SerializeField]
    public RectTransform windowTrans;

    [SerializeField]
    public Text titleText;

    [SerializeField]
    public Text idText;

    [SerializeField]
    public Text lengthText;

    [SerializeField]
    public Text speedText;

    [SerializeField]
    public Text pathIdText;

    [SerializeField]
    public Text pathBufferCntText;

    [SerializeField]
    public Text pathNodeCntText;

    [SerializeField]
    public Text pathCargoCntText;

    [SerializeField]
    public Text runtimeSpeedText;

    [SerializeField]
    public Image itemIcon;

    [SerializeField]
    public Image inc1Image;

    [SerializeField]
    public Image inc2Image;

    [SerializeField]
    public Image inc3Image;

    [SerializeField]
    public UIButton itemUIButton;

    [SerializeField]
    public UIButton iconTagButton;

    [SerializeField]
    public Image iconTagImage;

    [SerializeField]
    public InputField iconTagCountInput;

    [SerializeField]
    public UIButton reverseButton;

    /// <summary>
    /// The sprite taken from iconTagImage at creation, shown whenever the belt has no valid tag.
    /// </summary>
    private Sprite tagNotSelectedSprite;

    public PlanetFactory factory;

    public CargoTraffic traffic;

    public Player player;

    /// <summary>
    /// Scratch list of the path's belt ids, reused across reversals and cleared at the start and
    /// end of each.
    /// </summary>
    private List<int> _tmp_ids = new List<int>();

    /// <summary>
    /// Scratch list of cargo views taken off the path during a reversal, waiting to be reinserted.
    /// </summary>
    private List<CargoView> _tmp_cargos = new List<CargoView>();

    /// <summary>
    /// Positions of cargo movement counted past the pivot since the last reset.
    /// </summary>
    private long cargoBytesPast;

    /// <summary>
    /// Fixed ticks sampled since the last reset; the divisor of the measured speed.
    /// </summary>
    private long tickCount;

    /// <summary>
    /// Cargo id seen at the pivot on the previous tick, -1 if none.
    /// </summary>
    private int lastCargoId;

    private int lastCargoOffset;

    private int _beltId;

    /// <summary>
    /// Seconds the pivot has stayed empty; the tooltip clears once this passes 2.
    /// </summary>
    private float emptyTime;

    /// <summary>
    /// Set while the window writes the count input itself, so the end-edit handler skips that
    /// change.
    /// </summary>
    private bool event_lock;

    /// <summary>
    /// True between take-back pointer down and up, or until focus is lost.
    /// </summary>
    private bool pointerPress;

    /// <summary>
    /// Chosen at press time: true to put held items on the belt, false to pick up.
    /// </summary>
    private bool pointerPut;
}
