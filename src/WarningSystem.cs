/*
 * Tracks in-game warnings in a pooled array of WarningData slots, refreshes their state each tick
 * from factory entities, prebuilds, traffic monitors and signs, and tallies active warnings per
 * signal and per detail. New slots come first from a recycle stack, then from a cursor that
 * doubles the pool when it hits capacity. GameTick runs WarningLogic then CriticalLogic;
 * WarningLogic fills the per-tick pool snapshots and counts that CalcFocusDetail and
 * DrawFocusDetail later read. A separate dictionary of critical warnings (so far only low mecha
 * fuel) is joined into one text, with an event raised on change. Init must run before use, and
 * Free releases the GPU buffer and material.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class WarningSystem
{
    public GameData gameData;

    public WarningData[] warningPool;
    private int warningCapacity;
    /// <summary>
    /// Next never-used slot; slot 0 is reserved so an id of 0 can mean "empty", which is why the
    /// cursor starts and resets at 1.
    /// </summary>
    public int warningCursor = 1;
    /// <summary>
    /// Counts live slots as issued minus recycled minus the reserved slot 0, e.g. cursor 6 with 2
    /// recycled gives 3 live warnings.
    /// </summary>
    public int warningTotalCount { get { return warningCursor - warningRecycleCursor - 1; } }
    /// <summary>
    /// Stack of freed slot indices, with warningRecycleCursor as its height; it is sized to the
    /// pool capacity.
    /// </summary>
    private int[] warningRecycle;
    private int warningRecycleCursor;
    /// <summary>
    /// Per-factory pool references captured at the start of each WarningLogic pass; a null entry
    /// marks a missing factory.
    /// </summary>
    private EntityData[][] tmpEntityPools;
    private PrebuildData[][] tmpPrebuildPools;
    private SignData[][] tmpSignPools;
    /// <summary>
    /// Indexed directly by signalId, so signal ids must stay below 65536.
    /// </summary>
    public int[] warningCounts;
    /// <summary>
    /// Distinct active signal ids, at most 2048, sorted ascending at the end of WarningLogic.
    /// </summary>
    public int[] warningSignals;
    public int warningSignalCount;
    public int focusSignalId;
    /// <summary>
    /// Indexed by detailId for the focused signal only, filled by CalcFocusDetail.
    /// </summary>
    public int[] focusDetailCounts;
    public int[] focusDetailSignals;
    public int focusDetailSignalCount;
    public bool checkUpdate;
    public ComputeBuffer instBuffer;
    public Material instMat;
    public Dictionary<ECriticalWarning, CriticalWarningData> criticalWarnings;
    public event Action onCriticalWarningTextChanged;

    public void Init(GameData _gameData)
    {
        this.gameData = _gameData;
        // The pool is created before any warning is issued; NewWarningData grows it from this
        // starting size.
        this.SetWarningCapacity(32);
        
        this.InitCritical();

        this.tmpEntityPools = new EntityData[this.gameData.factories.Length][];
        this.tmpPrebuildPools = new PrebuildData[this.gameData.factories.Length][];
        this.tmpSignPools = new SignData[this.gameData.factories.Length][];
        // Fixed sizes bound the signal and detail ids that can be counted and the number of
        // distinct ids listed.
        this.warningCounts = new int[65536];
        this.warningSignals = new int[2048];
        this.warningSignalCount = 0;
        this.focusDetailCounts = new int[65536];
        this.focusDetailSignals = new int[2048];
        this.focusDetailSignalCount = 0;
        checkUpdate = true;

        // A per-instance copy of the shared material, so setting buffers and vectors on it leaves
        // the configured asset untouched; Free destroys this copy.
        this.instMat = UnityEngine.Object.Instantiate<Material>(Configs.builtin.warningBatchMat);
    }

    public void Free()
    {
        this.gameData = null;
        this.warningPool = null;
        this.warningCursor = 1;
        this.warningCapacity = 0;
        this.warningRecycle = null;
        this.warningRecycleCursor = 0;
        this.FreeCritical();
        if (this.tmpEntityPools != null)
        {
            for (int i = 0; i < this.tmpEntityPools.Length; i++)
                this.tmpEntityPools[i] = null;
            this.tmpEntityPools = null;
        }
        if (this.tmpPrebuildPools != null)
        {
            for (int i = 0; i < this.tmpPrebuildPools.Length; i++)
                this.tmpPrebuildPools[i] = null;
            this.tmpPrebuildPools = null;
        }
        if (this.tmpSignPools != null)
        {
            for (int i = 0; i < this.tmpSignPools.Length; i++)
                this.tmpSignPools[i] = null;
            this.tmpSignPools = null;
        }
        if (this.instBuffer != null)
        {
            this.instBuffer.Release();
            this.instBuffer = null;
        }
        if (this.instMat != null)
        {
            UnityEngine.Object.Destroy(this.instMat);
            this.instMat = null;
        }
        this.warningCounts = null;
        this.warningSignals = null;
        this.warningSignalCount = 0;
        this.focusDetailCounts = null;
        this.focusDetailSignals = null;
        this.focusDetailSignalCount = 0;
        this.focusSignalId = 0;
    }

    public void SetForNewGame()
    {
        // Resetting both cursors marks every slot free without clearing the array; the loops skip
        // slots whose id differs from their index.
        this.warningCursor = 1;
        this.warningRecycleCursor = 0;        
        this.criticalWarnings.Clear();
        this.criticalWarningTexts = "";
    }

    /// <summary>
    /// Rebuilds the pool at a new size, copying the smaller of the old and new capacities. The
    /// recycle stack is reallocated without copying; NewWarningData only grows the pool when that
    /// stack is empty, and Import refills it after resizing.
    /// </summary>
    private void SetWarningCapacity(int newCapacity)
    {
        WarningData[] array = this.warningPool;

        // update warningPool
        this.warningPool = new WarningData[newCapacity];
        this.warningRecycle = new int[newCapacity];
        if (array != null)
            Array.Copy(array, this.warningPool, (newCapacity > this.warningCapacity) ? this.warningCapacity : newCapacity);
        
        // update warningCapacity
        this.warningCapacity = newCapacity;

        // update instBuffer
        if (instBuffer != null)
            this.instBuffer.Release();
        // The GPU buffer is recreated to hold one 40-byte element per slot so SetData can upload
        // the whole pool in DrawFocusDetail; the stride has to match the WarningData layout.
        this.instBuffer = new ComputeBuffer(newCapacity, 40, ComputeBufferType.Default);
    }

    /// <summary>
    /// Returns a reference into the pool, so callers can write further fields in place; the
    /// reference is taken after any growth, because growing replaces the array.
    /// </summary>
    public ref WarningData NewWarningData(int factoryId, int objectId, int signalId)
    {
        int index = 0;
        // first, from recycle
        // second, from pool
        if (this.warningRecycleCursor > 0)
            index = this.warningRecycle[--this.warningRecycleCursor];
        else
        {
            index = this.warningCursor++;
            // Growth happens when the issued index reaches capacity, e.g. with capacity 32 index
            // 32 doubles it to 64 before the slot is touched.
            if (index == this.warningCapacity)
                this.SetWarningCapacity(this.warningCapacity * 2);
        }
        ref WarningData newData = ref warningPool[index];
        newData.id = index;
        newData.state = 0;
        newData.signalId = signalId;
        newData.factoryId = factoryId;
        // A negative factoryId means the warning is not tied to a factory, so it gets astroId 0
        // and no object position.
        if (factoryId >= 0)
            newData.astroId = gameData.factories[factoryId].planetId;
        else
            newData.astroId = 0;
        newData.objectId = objectId;
        if (factoryId >= 0)
        {
            // Positive objectId is an entity id and negative is a prebuild id stored as its
            // negation; the position is raised outward from the planet centre by the model's
            // signHeight.
            if (objectId > 0)
            {
                ref EntityData ptr = ref gameData.factories[factoryId].entityPool[objectId];
                newData.localPos = ptr.pos;
                ModelProto modelProto = LDB.models.Select(ptr.modelIndex);
                if (modelProto != null)
                    newData.localPos += newData.localPos.normalized * modelProto.prefabDesc.signHeight;
            }
            else if (objectId < 0)
            {
                ref PrebuildData ptr = ref gameData.factories[factoryId].prebuildPool[-objectId];
                newData.localPos = ptr.pos;
                ModelProto modelProto = LDB.models.Select(ptr.modelIndex);
                if (modelProto != null)
                    newData.localPos += newData.localPos.normalized * modelProto.prefabDesc.signHeight;
            }
            // Writing the slot index back onto the object links the entity or prebuild to its
            // warning.
            if (objectId > 0)
                gameData.factories[factoryId].entityPool[objectId].warningId = index;
            else if (objectId < 0)
                gameData.factories[factoryId].prebuildPool[-objectId].warningId = index;
        }

        return ref warningPool[index];
    }

    public void RemoveWarningData(int id)
    {
        // A slot whose id is 0 is already empty; returning here stops the same index being pushed
        // onto the recycle stack twice.
        if (warningPool[id].id == 0)
            return;
        warningPool[id].SetEmpty();
        this.warningRecycle[this.warningRecycleCursor++] = id;
    }

    public void GameTick(long time)
    {
        WarningLogic(time);
        CriticalLogic(time);
    }

    public void WarningLogic(long time)
    {
        // Counts and the focus detail are rebuilt from scratch each tick; CalcFocusDetail(0)
        // clears the focus lists and resets focusSignalId to 0.
        Array.Clear(this.warningCounts, 0, this.warningCounts.Length);
        Array.Clear(this.warningSignals, 0, this.warningSignals.Length);
        this.warningSignalCount = 0;
        CalcFocusDetail(0);

        // Bits 12 and 10 of the shared renderer mask switch the two kinds of prebuild warning on
        // or off.
        bool buildingWarningLog = (EntitySignRenderer.buildingWarningMask & (1 << 12)) > 0;
        bool prebuildWarningLog = (EntitySignRenderer.buildingWarningMask & (1 << 10)) > 0;

        // With no live warnings the cursors are rewound to 1, so an emptied pool is compacted
        // instead of being scanned up to an old cursor.
        if (warningTotalCount <= 0)
        {
            this.warningCursor = 1;
            this.warningRecycleCursor = 0;
            return;
        }

        PlanetFactory[] factories = this.gameData.factories;
        int length = factories.Length;
        for (int i = 0; i < length; i++)
        {
            this.tmpEntityPools[i] = (factories[i] != null) ? factories[i].entityPool : null;
            this.tmpPrebuildPools[i] = (factories[i] != null) ? factories[i].prebuildPool : null;
            this.tmpSignPools[i] = (factories[i] != null) ? factories[i].entitySignPool : null;
        }

        if (checkUpdate)
        {
            OnWarningMaskChange();
            checkUpdate = false;
        }

        // First pass refreshes each live slot's state, signalId and detailId from the current
        // object data.
        for (int i = 1; i < warningCursor; i++)
        {
            if (this.warningPool[i].id != i)
                continue;
            int factoryId = this.warningPool[i].factoryId;
            if (factoryId >= 0)
            {
                int objectId = this.warningPool[i].objectId;
                int prebuildId = -objectId;
                int signalId = this.warningPool[i].signalId;
                // Prebuild warnings use the item still required as their state, so a fully
                // supplied prebuild drops out; signal 405 follows mask bit 10 and 513 follows bit
                // 12.
                if (prebuildId > 0)
                {
                    if (signalId == 405)
                    {
                        if (prebuildWarningLog)
                        {
                            this.warningPool[i].state = this.tmpPrebuildPools[factoryId][prebuildId].itemRequired;
                            this.warningPool[i].detailId = this.tmpPrebuildPools[factoryId][prebuildId].protoId;
                        }
                        else
                            this.warningPool[i].state = 0;
                    }
                    else if (signalId == 513)
                    {
                        if (buildingWarningLog)
                        {
                            this.warningPool[i].state = this.tmpPrebuildPools[factoryId][prebuildId].itemRequired;
                            this.warningPool[i].detailId = this.tmpPrebuildPools[factoryId][prebuildId].protoId;
                        }
                        else
                            this.warningPool[i].state = 0;
                    }
                }
                else if (objectId > 0)
                {
                    int monitorId = this.tmpEntityPools[factoryId][objectId].monitorId;
                    // Entities with a traffic monitor report the monitor's alarm; the monitor is
                    // read only if its pool slot still carries the same id.
                    if (monitorId > 0)
                    {
                        if (factories[factoryId].cargoTraffic.monitorPool[monitorId].id == monitorId)
                        {
                            bool isWarning = factories[factoryId].cargoTraffic.monitorPool[monitorId].isSystemAlarming;
                            this.warningPool[i].state = isWarning ? 1 : 0;
                            this.warningPool[i].signalId = isWarning ? factories[factoryId].cargoTraffic.monitorPool[monitorId].systemWarningSignalId : 0;
                            this.warningPool[i].detailId = (isWarning ? this.tmpEntityPools[factoryId][objectId].protoId : 0);
                        }
                    }
                    else
                    {
                        // Otherwise the entity's sign decides: a sign type of 3 gives signal 503,
                        // and type 0 clears the warning. The detail is the entity's proto unless
                        // the sign has an icon, whose signal id is used instead.
                        int signType = (int)this.tmpSignPools[factoryId][objectId].signType;
                        this.warningPool[i].state = ((signType > 0) ? 1 : 0);
                        this.warningPool[i].signalId = ((signType > 0) ? (signType + 500) : 0);
                        int protoId = (int)this.tmpEntityPools[factoryId][objectId].protoId;
                        int iconId = (int)this.tmpSignPools[factoryId][objectId].iconId0;
                        if (iconId > 0)
                            protoId = SignalProtoSet.SignalId((ESignalType)this.tmpSignPools[factoryId][objectId].iconType, iconId);
                        this.warningPool[i].detailId = protoId;
                    }
                }
            }
        }
        // Second pass counts active warnings per signal and records each signal the first time its
        // count goes from 0.
        for (int i = 1; i < this.warningCursor; i++)
        {
            if (this.warningPool[i].id != i)
                continue;
            if (this.warningPool[i].state > 0)
            {
                int signalId = this.warningPool[i].signalId;
                if (warningCounts[signalId] == 0)
                    this.warningSignals[this.warningSignalCount++] = signalId;
                this.warningCounts[signalId]++;
            }
        }
        // Exchange sort, ascending; quadratic, but the list holds at most one entry per distinct
        // signal.
        for (int i = 0; i < this.warningSignalCount - 1; i++)
        {
            for (int j = i + 1; j < this.warningSignalCount; j++)
            {
                if (this.warningSignals[i] > this.warningSignals[j])
                {
                    int temp = this.warningSignals[j];
                    this.warningSignals[j] = this.warningSignals[i];
                    this.warningSignals[i] = temp;
                }
            }
        }
    }
    /// <summary>
    /// Warnings with factoryId -4 carry no object to poll, so their state simply follows bit 11 of
    /// the mask. WarningLogic calls this only when checkUpdate is set, then clears the flag.
    /// </summary>
    public void OnWarningMaskChange()
    {
        bool buildingWarningLog = (EntitySignRenderer.buildingWarningMask & (1 << 11)) > 0;
        for (int i = 1; i < this.warningCursor; i++)
        {
            if (this.warningPool[i].factoryId == -4)
            {
                if (buildingWarningLog)
                    warningPool[i].state = 1;
                else
                    warningPool[i].state = 0;
            }
        }
    }
    /// <summary>
    /// Groups active warnings of one signal by detailId and sorts the detail ids ascending; a
    /// signalId of 0 or less just clears the lists.
    /// </summary>
    public void CalcFocusDetail(int signalId)
    {
        Array.Clear(this.focusDetailCounts, 0, focusDetailCounts.Length);
        Array.Clear(this.focusDetailSignals, 0, focusDetailSignals.Length);
        this.focusDetailSignalCount = 0;
        if (signalId > 0)
        {
            for (int i = 1; i < this.warningCursor; i++)
            {
                if (this.warningPool[i].id != i)
                    continue;
                if (warningPool[i].state > 0 && this.warningPool[i].signalId == signalId)
                {
                    int detailId = this.warningPool[i].detailId;
                    if (this.focusDetailCounts[detailId] == 0)
                        this.focusDetailSignals[this.focusDetailSignalCount++] = this.warningPool[i].detailId;
                    this.focusDetailCounts[detailId]++;
                }
            }
            for (int i = 0; i < this.focusDetailSignalCount - 1; i++)
            {
                for (int j = i + 1; j < this.focusDetailSignalCount; j++)
                {
                    if (this.focusDetailSignals[i] > this.focusDetailSignals[j])
                    {
                        int temp = this.focusDetailSignals[j];
                        this.focusDetailSignals[j] = this.focusDetailSignals[i];
                        this.focusDetailSignals[i] = temp;
                    }
                }
            }
        }
        this.focusSignalId = signalId;
    }

    /// <summary>
    /// Frees every slot with factoryId -3, pushing each one onto the recycle stack.
    /// </summary>
    public void ClearAllTrashWarnings()
    {
        for (int i = 0; i < this.warningCursor; i++)
        {
            if (this.warningPool[i].factoryId == -3)
            {
                this.warningPool[i].SetEmpty();
                this.warningRecycle[this.warningRecycleCursor++] = i;
            }
        }
    }

    public void DrawFocusDetail()
    {
        // Draws only when a signal is focused and at least one warning of it is active this tick.
        if (this.focusSignalId <= 0)
            return;
        if (warningCounts[focusSignalId] <= 0)
            return;
        
        // prepare buffer
        this.instBuffer.SetData(this.warningPool);

        // read buffer through compute shader
        Vector3 cameraPos = GameCamera.main.transform.position;

        ComputeShader warningTransformShader = Configs.GPGPU.WarningTransformShader;
        warningTransformShader.SetInt("_SignalId", this.focusSignalId);
        warningTransformShader.SetBuffer(0, "_WarningBuffer", this.instBuffer);
        warningTransformShader.SetVector("_CameraPos", cameraPos);
        warningTransformShader.SetBuffer(0, "_AstroBuffer", gameData.spaceSector.model.galaxyAstroBuffer);
        // Dispatches enough groups of 128 to cover slots 1 to warningCursor-1, e.g. cursor 300
        // gives 299/128+1 = 3 groups.
        warningTransformShader.Dispatch(0, (warningCursor - 1) / 128 + 1, 1, 1);

        // draw base
        this.instMat.SetBuffer("_WarningBuffer", this.instBuffer);
        this.instMat.SetVector("_PlayerPos", this.gameData.mainPlayer.position);
        // The constant converts degrees to radians, so this passes 2·tan(fov/2) to the shader.
        this.instMat.SetFloat("_2TanHalfFov", Mathf.Tan(GameCamera.main.fieldOfView * 0.017453292f * 0.5f) * 2f);

        // Each pass draws one quad, four vertices, for every slot up to the cursor.
        if (this.instMat.SetPass(0))
            UnityEngine.Graphics.DrawProcedural(MeshTopology.Quads, 4 * warningCursor);
        if (this.instMat.SetPass(1))
            UnityEngine.Graphics.DrawProcedural(MeshTopology.Quads, 4 * warningCursor);
    }

    public void Export(BinaryWriter w)
    {
        // Leading 0 is the format version that Import reads first.
        w.Write(0);
        w.Write(this.warningCapacity);
        w.Write(this.warningCursor);
        w.Write(this.warningRecycleCursor);
        // Writes only issued slots 1 to warningCursor-1, then the live part of the recycle stack;
        // Import reads them back in this exact order.
        for (int i = 1; i < this.warningCursor; i++)
            warningPool[i].Export(w);
        for (int i = 0; i < this.warningRecycleCursor; i++)
            w.Write(this.warningRecycle[i]);
    }

    public void Import(BinaryReader r)
    {
        int version = r.ReadInt32();
        int _warningCapacity = 0;
        _warningCapacity = r.ReadInt32();
        // Resizing before setting the cursors gives a pool and recycle stack large enough for the
        // saved slots and freed indices.
        this.SetWarningCapacity(_warningCapacity);
        this.warningCursor = r.ReadInt32();
        this.warningRecycleCursor = r.ReadInt32();
        for (int i = 1; i < this.warningCursor; i++)
            warningPool[i].Import(r);
        for (int i = 0; i < this.warningRecycleCursor; i++)
            this.warningRecycle[i] = r.ReadInt32();
    }

    public void InitCritical()
    {
        this.criticalWarnings = new Dictionary<ECriticalWarning, CriticalWarningData>();
        this.criticalWarningTexts = "";
    }

    public void FreeCritical()
    {
        if (this.criticalWarnings != null)
        {
            this.criticalWarnings.Clear();
            this.criticalWarnings = null;
        }
        this.criticalWarningTexts = null;
    }

    public void SetCriticalWarning(ECriticalWarning id, int param)
    {
        // None is ignored. An existing warning is updated only when its parameter changes, so
        // repeated calls each tick with the same value do not rebuild the text.
        if (id != ECriticalWarning.None)
        {
            if (criticalWarnings.ContainsKey(id))
            {
                if (criticalWarnings[id].warningParam != param)
                {
                    criticalWarnings[id].warningParam = param;
                    criticalWarnings[id].Update();
                    UpdateCriticalWarningText();
                }
            }
            else
            {
                criticalWarnings.Add(id, new CriticalWarningData(id, param));
                UpdateCriticalWarningText();
            }
        }
    }

    public void UnsetCriticalWarning(ECriticalWarning id)
    {
        // Remove returns false for an absent id, so the text is rebuilt only when something was
        // actually removed.
        if (this.criticalWarnings.Count > 0)
        {
            if (this.criticalWarnings.Remove(id))
                UpdateCriticalWarningText();
        }
    }

    public void CriticalLogic(long time)
    {
        Player player = gameData.mainPlayer;
        // Fuel warning: core energy under 20% of capacity (below 20 for a cap of 100), the reactor
        // empty, and the player alive; otherwise it is cleared.
        if ( (player.mecha.coreEnergy < player.mecha.coreEnergyCap * 0.2f) && player.mecha.reactorEnergy == 0 && player.isAlive)
            this.SetCriticalWarning(ECriticalWarning.Fuel, 0);
        else
            this.UnsetCriticalWarning(ECriticalWarning.Fuel);
    }

    public bool hasCriticalWarning { get { return this.criticalWarnings.Count > 0; } }

    /// <summary>
    /// Joins every warning's text with CRLF between entries and none after the last. The change
    /// event fires only on the non-empty branch, so removing the last warning clears the text
    /// without raising it.
    /// </summary>
    void UpdateCriticalWarningText()
    {
        if (this.criticalWarnings.Count == 0)
        {
            this.criticalWarningTexts = "";
        }
        else
        {
            this.criticalWarningTexts = "";
            int c = this.criticalWarnings.Count;
            int i = 0;
            foreach (KeyValuePair<ECriticalWarning, CriticalWarningData> data in criticalWarnings)
            {
                if (i < c - 1)
                    this.criticalWarningTexts += data.Value.warningText + "\r\n";
                else
                    this.criticalWarningTexts += data.Value.warningText;
                i++;
            }
            if (this.onCriticalWarningTextChanged != null)
                this.onCriticalWarningTextChanged();
        }
    }

    public string criticalWarningTexts { get; private set; }
}
