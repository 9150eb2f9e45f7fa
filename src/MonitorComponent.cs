/*
 * Measures item flow on a belt for a monitor building and drives its alarms, speaker, animation
 * and, in sandbox, item spawning or removal. MonitorDesc holds editable defaults, and
 * MonitorComponent holds the runtime state. Each InternalUpdate call samples one belt position and
 * turns the cargo's movement since the last tick into a per-tick amount. Each item of stack counts
 * as 10 in that amount. The call pushes that amount into a rolling window of periodTickCount ticks
 * and keeps cargoFlow as the window's sum. GetLogicState compares cargoFlow with targetCargoBytes
 * through passOperator, and Alarming builds on that result. Export and Import must keep the same
 * field order, with a leading version number that Import uses to skip fields absent from older
 * data.
 */
using System;
using System.IO;
using UnityEngine;
// ReSharper disable ArrangeConstructorOrDestructorBody
// ReSharper disable InconsistentNaming

// ReSharper disable Unity.InefficientPropertyAccess
/// <summary>
/// Inspector-side settings for a monitor. The colour fields use a three-digit 000-333 form.
/// </summary>
public class MonitorDesc : MonoBehaviour
{
    // 配置数据
    public int offset = 0; //监视偏移
    /// <summary>
    /// Compared against the windowed flow sum, so one item per period is 10 here;
    /// SetTargetCargoBytes clamps it to 0..72000.
    /// </summary>
    public int targetCargoBytes = 0; //目标监视值
    public int systemWarningMode = 0; //附加警报

    public int signalId = 402; //警报信号ID
    public int monitorMode = 0; //警报模式
    public int spawnOperator = 0; //生成运算符
    public int cargoFilter = 0; //过滤器
    /// <summary>
    /// MonitorComponent clamps the period to at most 3600 ticks, and InternalUpdate raises anything
    /// below 60 to 60.
    /// </summary>
    public int periodTickCount = 360; //监视周期
    /// <summary>
    /// Index into the comparison list in GetLogicState, so 5 selects flow below target.
    /// </summary>
    public int passOperator = 5; //及格运算符
    public int passColorId = 113; //及格颜色(000-333)
    public int failColorId = 13; //不及格颜(000-333)
}

/// <summary>
/// Per-monitor state kept by value in a pool; callers must hold it by ref so the rolling arrays and
/// counters persist between ticks.
/// </summary>
public struct MonitorComponent
{
    /// <summary>
    /// None is returned until a full window has been sampled, and also for a passOperator outside
    /// 0..5.
    /// </summary>
    public enum ELogicState
    {
        None,
        Fail,
        Pass
    }

    public int id;
    public int entityId;
    public int pcId;

    public int speakerId; // 扬声器ID

    // 监视对象
    public int targetBeltId; // 监视皮带ID
    /// <summary>
    /// Added to the belt's pivot index to pick the sampled position; SetTargetBelt keeps it within
    /// -5..5.
    /// </summary>
    public sbyte offset; // 监视偏移（正负5格）
    private const int kOffsetRange = 5; // 偏移量范围限制

    // 实际公式常数
    public int targetCargoBytes; // 目标流量

    // 监视数据
    private ushort periodTickCount; // 监视周期
    /// <summary>
    /// Counts sampled ticks, stopping at twice the period; GetLogicState needs at least one full
    /// period, and isPrewarm reports the capped value.
    /// </summary>
    public ushort prewarmSampleTick;

    //缓存的上一次采样的最后一个物品
    public int lastCargoId;
    /// <summary>
    /// Id of the cargo found 10 indices ahead of the read position on the previous tick, or -1;
    /// lets the next tick tell a cargo it already saw ahead apart from a new one.
    /// </summary>
    public int formerCargoId; //前一个物品
    /// <summary>
    /// Position of the sampled cargo within its 10-index span on the previous tick, 0..9, or -1
    /// when nothing matched.
    /// </summary>
    public int lastCargoOffset;
    public byte lastCargoStack;

    /// <summary>
    /// One slot per tick of the window, oldest at index 0 and newest at the end; length must equal
    /// periodTickCount.
    /// </summary>
    public sbyte[] cargoBytesArray; // 物品数量
    /// <summary>
    /// Running value of cargoFlow recorded after each tick, in the same order as cargoBytesArray.
    /// </summary>
    public int[] periodCargoBytesArray; //周期内物品数量

    // 物品流速
    public int totalCargoBytes; // 通过传送带的物品总数（保留作历史统计）
    /// <summary>
    /// Sum of cargoBytesArray; it is not saved, so Import and SetPeriodTickCount rebuild it from
    /// the samples.
    /// </summary>
    public int cargoFlow; // 单位时间物品流速
    private const int kMaxPeriodTickCount = 3600; // 最大周期 tick 数（60s）

    // 颜色/逻辑
    public byte passOperator; // 及格运算符
    public byte passColorId; // 及格颜色
    public byte failColorId; // 不及格颜色

    // 警报
    public byte alarmMode; // 警报运算符 0 无警报 1不及格 2及格 3物品过滤 4反向物品过滤 5不及格且有物品 6不及格且物品有空余
    public int cargoFilter; // 过滤器 物品ID 0为不过滤
    public bool isSpeakerAlarming; // 是否由扬声器发声
    public int systemWarningMode; // 是否能发送警报信号
    public int systemWarningSignalId; // 警报信号物品ID
    public bool isSystemAlarming; // 是否正在警报

    //物品生成模式
    public byte spawnItemOperator; //生成模式
    /// <summary>
    /// Fractional stack count owed by the spawn logic; it grows each powered sandbox tick and drops
    /// by what is actually inserted or removed.
    /// </summary>
    public double spawnItemAccumulator; //生成计数器

    public int curPeriodTickCount => periodTickCount;
    /// <summary>
    /// With a target of 3600 and a period of 360 this gives 10; a zero period gives an infinite or
    /// NaN float rather than an exception.
    /// </summary>
    public float perTickCargoBytes => (float)targetCargoBytes / periodTickCount;
    public bool isPrewarm => prewarmSampleTick == periodTickCount * 2;

    /// <summary>
    /// Puts the slot back to its unused state; -1 in the last-cargo fields means nothing was seen,
    /// matching the empty cases in InternalUpdate.
    /// </summary>
    public void SetEmpty()
    {
        id = 0;
        entityId = 0;
        pcId = 0;
        speakerId = 0;
        targetBeltId = 0;
        offset = 0;
        targetCargoBytes = 0;
        periodTickCount = 0;
        prewarmSampleTick = 0;

        lastCargoId = -1;
        formerCargoId = -1;
        lastCargoOffset = -1;
        lastCargoStack = 0;

        // Zero-length arrays match the zero period, so Export writes no samples for an empty slot.
        cargoBytesArray = new sbyte[0];
        periodCargoBytesArray = new int[0];

        totalCargoBytes = 0;
        passColorId = 0;
        failColorId = 0;
        alarmMode = 0;
        cargoFilter = 0;
        passOperator = 0;
        isSpeakerAlarming = false;
        systemWarningMode = 0;
        systemWarningSignalId = 0;
        isSystemAlarming = false;
        spawnItemOperator = 0;
        spawnItemAccumulator = 0;
    }

    /// <summary>
    /// Writes format version 2; cargoFlow and the two alarming flags are not written because Import
    /// and the next update recompute them.
    /// </summary>
    public void Export(BinaryWriter w)
    {
        w.Write(2);
        w.Write(id);
        w.Write(entityId);
        w.Write(pcId);
        w.Write(speakerId);
        w.Write(targetBeltId);
        w.Write(offset);
        w.Write(targetCargoBytes);
        w.Write(periodTickCount);
        w.Write(prewarmSampleTick);
        IOHelper.WriteFlexibleInt(w, lastCargoId);
        IOHelper.WriteFlexibleInt(w, formerCargoId);
        IOHelper.WriteFlexibleInt(w, lastCargoOffset);
        w.Write(lastCargoStack);
        // Both loops rely on the arrays holding at least periodTickCount entries.
        for (var i = 0; i < periodTickCount; i++)
        {
            w.Write(cargoBytesArray[i]);
        }

        for (var i = 0; i < periodTickCount; i++)
        {
            IOHelper.WriteFlexibleInt(w, periodCargoBytesArray[i]);
        }

        IOHelper.WriteFlexibleInt(w, totalCargoBytes);
        w.Write(passColorId);
        w.Write(failColorId);
        w.Write(alarmMode);
        w.Write(cargoFilter);
        w.Write(passOperator);
        IOHelper.WriteFlexibleInt(w, systemWarningMode);
        IOHelper.WriteFlexibleInt(w, systemWarningSignalId);
        w.Write(spawnItemOperator);
        // 存 float 精度足够
        w.Write((float)spawnItemAccumulator);
    }

    /// <summary>
    /// Version 0 data stores the target as UInt16 and has no last stack; data older than version 2
    /// has no spawn fields, so those keep their current values.
    /// </summary>
    public void Import(BinaryReader r)
    {
        var v = r.ReadInt32();
        id = r.ReadInt32();
        entityId = r.ReadInt32();
        pcId = r.ReadInt32();
        speakerId = r.ReadInt32();
        targetBeltId = r.ReadInt32();
        offset = r.ReadSByte();
        if (v >= 1)
        {
            targetCargoBytes = r.ReadInt32();
        }
        else
        {
            targetCargoBytes = r.ReadUInt16();
        }

        periodTickCount = r.ReadUInt16();
        prewarmSampleTick = r.ReadUInt16();
        lastCargoId = IOHelper.ReadFlexibleInt(r);
        formerCargoId = IOHelper.ReadFlexibleInt(r);
        lastCargoOffset = IOHelper.ReadFlexibleInt(r);
        if (v >= 1)
        {
            lastCargoStack = r.ReadByte();
        }

        // Arrays are rebuilt at the stored period length, so the invariant that their length
        // equals periodTickCount holds after loading.
        cargoBytesArray = new sbyte[periodTickCount];
        periodCargoBytesArray = new int[periodTickCount];
        cargoFlow = 0;
        for (var i = 0; i < periodTickCount; i++)
        {
            cargoBytesArray[i] = r.ReadSByte();
            cargoFlow += cargoBytesArray[i];
        }

        for (var i = 0; i < periodTickCount; i++)
        {
            periodCargoBytesArray[i] = IOHelper.ReadFlexibleInt(r);
        }

        totalCargoBytes = IOHelper.ReadFlexibleInt(r);
        passColorId = r.ReadByte();
        failColorId = r.ReadByte();
        alarmMode = r.ReadByte();
        cargoFilter = r.ReadInt32();
        passOperator = r.ReadByte();
        systemWarningMode = IOHelper.ReadFlexibleInt(r);
        systemWarningSignalId = IOHelper.ReadFlexibleInt(r);
        if (v >= 2)
        {
            spawnItemOperator = r.ReadByte();
            spawnItemAccumulator = r.ReadSingle();
        }
    }

    /// <summary>
    /// The power consumer asks for energy only while a belt is assigned.
    /// </summary>
    public void SetPCState(PowerConsumerComponent[] pcPool)
    {
        ref var pc = ref pcPool[pcId];
        pc.SetRequiredEnergy(targetBeltId > 0);
    }

    public void SetPassColorId(byte _colorId)
    {
        passColorId = _colorId;
    }

    public void SetFailColorId(byte _colorId)
    {
        failColorId = _colorId;
    }

    public void SetPassOperator(byte _operator)
    {
        // Values above 5 would make GetLogicState return None, so they are clamped to the last
        // operator.
        if (_operator > 5) _operator = 5;
        passOperator = _operator;
    }

    /// <summary>
    /// Accepts only 0 off, 1 fill and 2 remove; setting the current value again returns early and
    /// keeps the accumulator.
    /// </summary>
    public void SetSpawnOperator(byte _operator)
    {
        if (_operator is < 0 or > 2)
        {
            return;
        }

        if (_operator == spawnItemOperator)
        {
            return;
        }

        spawnItemOperator = _operator;
        ResetSpawnAccum();
    }

    public void SetMonitorMode(byte _mode)
    {
        // Alarm modes run 0..6 in Alarming, so larger values are clamped to 6.
        if (_mode > 6) _mode = 6;
        alarmMode = _mode;
    }

    public void SetSystemWarningMode(int _mode)
    {
        systemWarningMode = _mode;
    }

    public void SetSystemWarningSignalId(int _signalId)
    {
        systemWarningSignalId = _signalId;
    }

    public void SetCargoFilter(int _filter)
    {
        // Changing the filter changes which items count, so the spawn accumulator restarts.
        if (cargoFilter != _filter)
        {
            cargoFilter = _filter;
            ResetSpawnAccum();
        }
    }

    public void SetTargetBelt(int _beltId, int _offset)
    {
        // For example an offset of 8 becomes 5 and -9 becomes -5; the stored sbyte is only updated
        // when belt or offset actually changes.
        if (_offset > 5) _offset = 5;
        if (_offset < -5) _offset = -5;
        if (targetBeltId != _beltId || offset != _offset)
        {
            targetBeltId = _beltId;
            offset = (sbyte)_offset;
            ResetSpawnAccum();
        }
    }

    public void SetTargetCargoBytes(int _targetCargoBytes)
    {
        // Clamps the target to 0..72000 and resets the accumulator only on a real change.
        if (_targetCargoBytes < 0)
        {
            _targetCargoBytes = 0;
        }
        else if (_targetCargoBytes > 64800 + 7200)
        {
            _targetCargoBytes = 64800 + 7200;
        }

        if (targetCargoBytes != _targetCargoBytes)
        {
            targetCargoBytes = _targetCargoBytes;
            ResetSpawnAccum();
        }
    }

    /// <summary>
    /// Resizes both rolling arrays while keeping the newest samples at the end. Shrinking 360 to 60
    /// copies old slots 300..359 into 0..59. Growing 60 to 360 copies the 60 old slots into
    /// 300..359 and leaves zeros before them.
    /// </summary>
    public void SetPeriodTickCount(int _periodTickCount)
    {
        if (periodTickCount == (ushort)_periodTickCount)
        {
            return;
        }

        // The equality test above runs before this clamp, so the clamp decides the final length.
        if (_periodTickCount > kMaxPeriodTickCount)
        {
            _periodTickCount = kMaxPeriodTickCount;
        }

        if (_periodTickCount < 0)
        {
            _periodTickCount = 0;
        }

        var lastCargoBytesArray = cargoBytesArray;
        cargoBytesArray = new sbyte[_periodTickCount];
        Array.Clear(cargoBytesArray, 0, _periodTickCount);

        if (lastCargoBytesArray != null)
        {
            var n = _periodTickCount > periodTickCount ? 0 : (periodTickCount - _periodTickCount);
            var p = _periodTickCount > periodTickCount ? (_periodTickCount - periodTickCount) : 0;
            Array.Copy(lastCargoBytesArray, n, cargoBytesArray, p,
                _periodTickCount > periodTickCount ? periodTickCount : _periodTickCount);
        }

        var lastPeriodCargoBytesArray = periodCargoBytesArray;
        periodCargoBytesArray = new int[_periodTickCount];
        Array.Clear(periodCargoBytesArray, 0, _periodTickCount);

        if (lastPeriodCargoBytesArray != null)
        {
            var n = _periodTickCount > periodTickCount ? 0 : (periodTickCount - _periodTickCount);
            var p = _periodTickCount > periodTickCount ? (_periodTickCount - periodTickCount) : 0;
            Array.Copy(lastPeriodCargoBytesArray, n, periodCargoBytesArray, p,
                _periodTickCount > periodTickCount ? periodTickCount : _periodTickCount);
        }

        periodTickCount = (ushort)_periodTickCount;
        // 修改了周期长度，必须再预热一次cargoBytesArray
        prewarmSampleTick = 0;
        cargoFlow = 0;
        for (var i = 0; i < cargoBytesArray.Length; i++)
        {
            cargoFlow += cargoBytesArray[i];
        }

        ResetSpawnAccum();
    }

    public void ResetSpawnAccum()
    {
        spawnItemAccumulator = 0;
    }

    public int GetCargoSpeed()
    {
        // Reports 0 when there is no belt or period, and otherwise the raw window sum.
        if (targetBeltId == 0 || cargoFlow == 0 || periodTickCount == 0)
        {
            return 0;
        }

        return cargoFlow;
    }

    public ELogicState GetLogicState()
    {
        // No verdict until at least one full period has been sampled; after that, for example,
        // operator 2 with target 600 and flow 600 gives Pass.
        if (prewarmSampleTick < periodTickCount)
        {
            return ELogicState.None;
        }

        // 0 =, 1 !=, 2 >=, 3 >, 4 <=, 5 <
        if (passOperator == 0)
        {
            return cargoFlow == targetCargoBytes ? ELogicState.Pass : ELogicState.Fail;
        }

        if (passOperator == 1)
        {
            return cargoFlow == targetCargoBytes ? ELogicState.Fail : ELogicState.Pass;
        }

        if (passOperator == 2)
        {
            return cargoFlow >= targetCargoBytes ? ELogicState.Pass : ELogicState.Fail;
        }

        if (passOperator == 3)
        {
            return cargoFlow > targetCargoBytes ? ELogicState.Pass : ELogicState.Fail;
        }

        if (passOperator == 4)
        {
            return cargoFlow <= targetCargoBytes ? ELogicState.Pass : ELogicState.Fail;
        }

        if (passOperator == 5)
        {
            return cargoFlow < targetCargoBytes ? ELogicState.Pass : ELogicState.Fail;
        }

        return ELogicState.None;
    }

    /// <summary>
    /// Wraps the path lookup so that cargo not matching a nonzero filter looks like an empty slot,
    /// with id and offset -1 and item 0.
    /// </summary>
    private void GetCargoAtIndexByFilter(int filter, CargoPath path, int index, out Cargo cargo, out int cargoId,
        out int offset)
    {
        path.GetCargoAtIndex(index, out cargo, out cargoId, out offset);
        // 在cargoId >= 0 的前提下，若过滤器有效（filter 为 0 时过滤器不进行过滤）且物品不匹配
        if (cargoId < 0 || cargo.item == filter || filter == 0)
        {
            return;
        }

        cargo.item = 0;
        cargo.position = Vector3.zero;
        cargo.rotation = Quaternion.identity;
        cargoId = -1;
        offset = -1;
    }

    /// <summary>
    /// Decides whether an alarm mode fires. Modes 1 and 2 follow the logic state. Modes 3 and 4
    /// check the indices starting at the belt's pivot, one per unit of belt speed. Modes 5 and 6
    /// combine a cargo check with Fail.
    /// </summary>
    private bool Alarming(CargoTraffic _traffic, int _mode)
    {
        if (targetBeltId == 0 || periodTickCount == 0 || _mode == 0)
        {
            return false;
        }

        var targetBelt = _traffic.beltPool[targetBeltId];
        // A pool slot whose id no longer matches means the belt entry has changed, so no alarm
        // fires.
        if (targetBelt.id != targetBeltId)
        {
            return false;
        }

        var logicState = GetLogicState();
        if (_mode == 1)
        {
            return logicState == ELogicState.Fail;
        }

        if (_mode == 2)
        {
            return logicState == ELogicState.Pass;
        }

        var pathId = targetBelt.segPathId;
        var path = _traffic.GetCargoPath(pathId);

        var cargoIndex = targetBelt.segIndex + targetBelt.segPivotOffset;
        var anyCargoId = -1;
        var anyOffset = -1;
        var allPass = true;
        // allPass stays true when the path is missing or the belt speed is 0, since no index is
        // tested.
        if (path != null)
        {
            for (var i = 0; i < targetBelt.speed; i++)
            {
                GetCargoAtIndexByFilter(cargoFilter, path, cargoIndex + i, out var _, out anyCargoId, out anyOffset);
                if (anyCargoId >= 0)
                {
                    continue;
                }

                allPass = false;
                break;
            }
        }

        if (_mode == 3)
        {
            return allPass;
        }

        if (_mode == 4)
        {
            return !allPass;
        }

        if (_mode == 5)
        {
            return allPass && logicState == ELogicState.Fail;
        }

        if (_mode == 6)
        {
            allPass = true;
            if (path != null)
            {
                // Scans 51 indices, from 25 before the pivot to 25 after it, clamped to the path
                // bounds; on a closed path the lowest index used is 9. Fires when any of them
                // lacks matching cargo while the state is Fail.
                var minIndex = path.closed ? 9 : 0;
                var pathLength = path.pathLength;
                const int beltLength = 25;
                for (var i = -beltLength; i < beltLength + 1; i++)
                {
                    var index = cargoIndex + i;
                    index = index < minIndex ? minIndex : index;
                    index = index >= pathLength ? pathLength - 1 : index;
                    GetCargoAtIndexByFilter(cargoFilter, path, index, out var _, out anyCargoId, out anyOffset);
                    if (anyCargoId >= 0)
                    {
                        continue;
                    }

                    allPass = false;
                    break;
                }
            }

            return !allPass && logicState == ELogicState.Fail;
        }

        return false;
    }


    /// <summary>
    /// Runs once per tick. It shifts the window and samples the belt to get this tick's amount,
    /// applies sandbox spawning, then updates alarms, speaker and animation data; the window must
    /// be shifted before the new amount is written into its last slot.
    /// </summary>
    public void InternalUpdate(CargoTraffic _traffic, bool sandbox, EntityData[] _entityPool,
        SpeakerComponent[] _speakerPool,
        AnimData[] _animPool)
    {
        // A period below 60 is raised here, which also reallocates the arrays and restarts
        // prewarm.
        if (periodTickCount < 60)
        {
            SetPeriodTickCount(60);
        }

        // 计算总流量
        var newCargoFlow = 0;

        // 扣除即将移出窗口的数据
        cargoFlow -= cargoBytesArray[0];
        // 移动窗口，把时间最远的抛出窗口 让时间近的能够紧凑相加
        Array.Copy(cargoBytesArray, 1, cargoBytesArray, 0, periodTickCount - 1);
        // 这个情况不应该出现
        if (periodCargoBytesArray == null || periodCargoBytesArray.Length != cargoBytesArray.Length)
        {
            SetPeriodTickCount(periodTickCount);
        }

        //更新物品监视数量滚动数组
        Array.Copy(periodCargoBytesArray, 1, periodCargoBytesArray, 0, periodTickCount - 1);

        // Provisional values for the newest slot; the valid-belt branch overwrites both once the
        // tick's amount is known.
        cargoBytesArray[periodTickCount - 1] = 0;
        periodCargoBytesArray[periodTickCount - 1] = cargoFlow;

        var networkId = _traffic.factory.powerSystem.consumerPool[pcId].networkId;
        var network = _traffic.factory.powerSystem.netPool[networkId];
        // Power ratio is 0 when the consumer has no network; the monitor counts as powered only
        // above 0.1.
        var powerRatio = network != null && networkId > 0 ? (float)network.consumerRatio : 0f;
        var power = powerRatio > 0.1f;

        // 获取目标皮带
        ref var belt = ref _traffic.beltPool[targetBeltId];
        // Copies back the id stored in the pool slot, so the monitor treats itself as unassigned
        // whenever that id is not positive.
        targetBeltId = belt.id;
        var valid = targetBeltId > 0;
        if (valid)
        {
            // 计算读取位置
            var segIndex = belt.segIndex;
            // The read position is the belt's pivot index plus the monitor offset, and testIndex
            // looks 10 indices further along the path.
            var readIndex = segIndex + belt.segPivotOffset + offset;
            var testIndex = readIndex + 10;
            // 获取皮带缓存和物品路径
            var pathId = belt.segPathId;
            var path = _traffic.GetCargoPath(pathId);
            var cargoId = -1; // 监视位置的物品id
            var anyOffset = -1;
            var formerCargoOffset = -1;
            if (path != null)
            {
                // 读取预热时间加1
                if (prewarmSampleTick < periodTickCount * 2)
                {
                    prewarmSampleTick++;
                }

                GetCargoAtIndexByFilter(cargoFilter, path, readIndex, out var cargo, out cargoId,
                    out anyOffset);
                // Case 0 with offset 3 and stack 2 adds (10-3-1)*2 = 12 for a new cargo, but
                // subtracts (3+1)*2 = 8 if it is the cargo seen ahead last tick.
                if (lastCargoId == -1 && cargoId >= 0)
                {
                    // 情况 0 上一次读取为空，现在读到了物品
                    if (cargoId == formerCargoId)
                    {
                        newCargoFlow -= (anyOffset + 1) * cargo.stack;
                    }
                    else
                    {
                        newCargoFlow += (10 - anyOffset - 1) * cargo.stack;
                    }
                }
                // 情况 1 上一次和这一次都读到了物品
                else if (lastCargoId >= 0 && cargoId >= 0)
                {
                    // Same cargo moving from offset 7 to 4 with stack 1 adds 3. The ahead-cargo
                    // case with last offset 2 and new offset 8, both stack 1, gives 3+1-20 = -16.
                    // A mismatch with the same numbers gives 4.
                    if (lastCargoId == cargoId)
                    {
                        // 监视物品和上一次监视物品相同
                        newCargoFlow += (lastCargoOffset - anyOffset) * cargo.stack;
                    }
                    else if (formerCargoId == cargoId)
                    {
                        // 新物品为之前测得的前置物品
                        newCargoFlow += (lastCargoOffset + 1) * lastCargoStack + (10 - anyOffset - 1) * cargo.stack -
                                        10 * (lastCargoStack + cargo.stack);
                    }
                    else
                    {
                        // 新旧物品不匹配
                        newCargoFlow += (lastCargoOffset + 1) * lastCargoStack + (10 - anyOffset - 1) * cargo.stack;
                    }
                }
                // 情况 2 上一次读到了物品，这一次没有读到物品
                else if (lastCargoId >= 0 && cargoId == -1)
                {
                    // With last offset 2 and stack 1, the cargo that left adds 3.
                    newCargoFlow += (lastCargoOffset + 1) * lastCargoStack;
                }

                // Saved for the next tick's case choice; a filtered-out or empty read stores id
                // and offset -1.
                lastCargoId = cargoId;
                lastCargoOffset = anyOffset;
                lastCargoStack = cargo.stack;

                // Near the end of the path there is nothing ahead to check, so the ahead id
                // becomes -1.
                if (testIndex < path.pathLength)
                {
                    // 将前置物品设为formerCargoId
                    GetCargoAtIndexByFilter(cargoFilter, path, testIndex, out var cargoTest,
                        out formerCargoId,
                        out formerCargoOffset);
                }
                else
                {
                    formerCargoId = -1;
                }

                // 沙盒模式物品生成/删除
                if (sandbox && spawnItemOperator > 0 && power)
                {
                    int cargoPerSpeed;
                    if (belt.speed == 1)
                    {
                        cargoPerSpeed = 10;
                    }
                    else if (belt.speed == 2)
                    {
                        cargoPerSpeed = 5;
                    }
                    else
                    {
                        cargoPerSpeed = 2;
                    }

                    // 每监视物品数量
                    var securityCargoBytes = targetCargoBytes / 10.0;
                    // 每 tick 应有物品数量
                    var desiredCargoBytesPerSecond = power ? powerRatio * securityCargoBytes / periodTickCount : 0;
                    spawnItemAccumulator += desiredCargoBytesPerSecond;

                    // 平均一次可检测到的最大物品数量
                    var maxStackCount = (int)(desiredCargoBytesPerSecond * cargoPerSpeed + 0.99996);
                    // 限制范围防止溢出
                    if (maxStackCount < 1)
                    {
                        maxStackCount = 1;
                    }
                    else if (maxStackCount > 4)
                    {
                        maxStackCount = 4;
                    }

                    if (spawnItemOperator == 2)
                    {
                        maxStackCount = 4;
                    }

                    // 使 accumulator 封顶至最高累计物品
                    if (spawnItemAccumulator >= maxStackCount + 0.99996)
                    {
                        spawnItemAccumulator = maxStackCount + 0.99996;
                    }

                    // The tiny bias lets a value like 2.9999999999 count as 2 or 3 as intended
                    // before flooring; the result never exceeds maxStackCount.
                    var addingStackCount = (int)(spawnItemAccumulator + 0.00000001);
                    // 累计值防溢出
                    if (addingStackCount >= maxStackCount)
                    {
                        addingStackCount = maxStackCount;
                    }

                    if (addingStackCount > 0)
                    {
                        // 生成物品 模式1 填充
                        if (cargoFilter > 0 && spawnItemOperator == 1)
                        {
                            var totalAdded = 0;
                            //最尾端判断
                            var monitorTestIndex = readIndex + 10;
                            var cargoIndexTest = path.QueryItemAtIndex(monitorTestIndex, out var cargoStackTest,
                                out _);
                            //尾端物品合法
                            if (cargoIndexTest == cargoFilter)
                            {
                                var cargoIdTest = path.GetCargoIdAtIndex(monitorTestIndex, 10);
                                var spaceLeft = maxStackCount - cargoStackTest;
                                if (spaceLeft > 0)
                                {
                                    totalAdded = addingStackCount >= spaceLeft
                                        ? spaceLeft
                                        : addingStackCount;
                                    path.cargoContainer.cargoPool[cargoIdTest].stack += (byte)totalAdded;
                                }
                            }
                            // 尾端物品非法or空气泡
                            else if (path.TryInsertItem(monitorTestIndex, cargoFilter,
                                         (byte)addingStackCount, 0))
                            {
                                totalAdded = addingStackCount;
                            }

                            spawnItemAccumulator -= totalAdded;
                            // Inserted items are counted into this tick's flow at 10 per item,
                            // matching the window's units.
                            newCargoFlow += totalAdded * 10;
                        }
                        // 模式2 删除
                        else if (spawnItemOperator == 2)
                        {
                            // Remove mode works on the cargo 10 indices behind the read position.
                            // It deletes the whole cargo when enough is owed, or otherwise lowers
                            // its stack, for example 4 to 3 when 1 is owed.
                            var index = readIndex - 10;
                            var removeCargoId = path.GetCargoIdAtIndex(index, 10);
                            if (removeCargoId >= 0)
                            {
                                var totalRemoved = 0;
                                var itemId1 = path.QueryItemAtIndex(index, out var cargoTest1, out _);
                                if (cargoFilter == 0 || (cargoFilter > 0 && itemId1 == cargoFilter))
                                {
                                    if (addingStackCount >= cargoTest1)
                                    {
                                        path.RemoveCargoAtIndex(index);
                                        totalRemoved = cargoTest1;
                                    }
                                    else
                                    {
                                        path.cargoContainer.cargoPool[removeCargoId].stack -= (byte)addingStackCount;
                                        totalRemoved = addingStackCount;
                                    }

                                    spawnItemAccumulator -= totalRemoved;
                                    newCargoFlow += totalRemoved * 10;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // 验证失败则设置为0
                newCargoFlow = 0;
            }

            // 累计流量
            cargoFlow += newCargoFlow;
            // Running total since placement, used for the animation's item counter.
            totalCargoBytes += newCargoFlow;

            cargoBytesArray[periodTickCount - 1] = (sbyte)newCargoFlow;
            periodCargoBytesArray[periodTickCount - 1] = cargoFlow;
            // The speaker also needs power, while the system warning is judged on the logic and
            // cargo alone.
            isSpeakerAlarming = Alarming(_traffic, alarmMode) && power;
            isSystemAlarming = Alarming(_traffic, systemWarningMode);
            if (isSpeakerAlarming)
            {
                _speakerPool[speakerId].Play(ESpeakerPlaybackOrigin.Current, 0f);
            }
            else
            {
                _speakerPool[speakerId].Stop();
            }
        }
        else
        {
            // No target belt means no valid samples, so prewarm restarts and the speaker is
            // silenced.
            prewarmSampleTick = 0;
            _speakerPool[speakerId].Stop();
        }

        _speakerPool[speakerId].SetPowerRatio(powerRatio);

        // Packs both colour codes into one number, for example 113 and 13 become 113013.
        _animPool[entityId].prepare_length = passColorId * 1000 + failColorId; // 颜色
        // Item count, with each item counted as 10 in totalCargoBytes, keeping only the low 25
        // bits.
        _animPool[entityId].state = (uint)((totalCargoBytes / 10) & 0x01_ff_ff_ff); // 经历物品
        // Scales the window's item count to a 3600-tick period, for example flow 600 over 360
        // ticks gives 60 / 0.1 = 600.
        _animPool[entityId].working_length =
            Mathf.FloorToInt((cargoFlow * 0.1f) / (periodTickCount / 3600f)); // 流量
        _animPool[entityId].power = powerRatio; // 电力

        // Packs display state into digits: logic state 0..2, plus 20 when monitor and belt
        // rotations match within 0.001 degrees or 10 otherwise, plus 200, plus 2000 once prewarmed
        // or 1000 before. Pass, aligned and prewarmed gives 2222, and an invalid or unpowered
        // monitor gives 100.
        _animPool[entityId].time = valid && power
            ? (int)GetLogicState()
            + (Quaternion.Angle(_entityPool[entityId].rot, _entityPool[belt.entityId].rot) < 0.001f
                ? 20
                : 10)
            + (valid ? 200 : 100)
            + (prewarmSampleTick >= periodTickCount ? 2000 : 1000)
            : 100;
    }
}
