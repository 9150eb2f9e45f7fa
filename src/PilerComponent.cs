/*
 * Moves cargo between two belt paths on each tick. InternalUpdate takes items off the end of the
 * input path into two cache slots and inserts them at the head of the output path. Pile mode
 * merges pairs and Split mode halves stacks. timeSpend is the shared work meter: it fills with
 * power and belt speed, and a pick made when it is full subtracts 10000 and starts a cooldown in
 * cacheCdTick. SetPCState reads the same meter to decide whether energy is needed, and Export and
 * Import keep a versioned layout that InternalUpdate's slot use depends on.
 */
using System.IO;
using UnityEngine;

public class PilerDesc : MonoBehaviour
{
}

/// <summary>
/// Moves belt items from an input to an output belt. Pile merges stacks up to 4. Split halves
/// stacks. Two cache slots hold items in transit.
/// </summary>
public struct PilerComponent
{
    // 皮带缓存
    public byte cacheCargoStack1;
    public byte cacheCargoInc1;
    public byte cacheCargoStack2;
    public byte cacheCargoInc2;
    /// <summary>
    /// Ticks left before a lone slot 1 item may be emitted in Pile mode. InternalUpdate counts it
    /// down at the start of every update and returns 1 while it is above zero.
    /// </summary>
    public byte cacheCdTick;
    /// <summary>
    /// Item id 0 marks an empty slot. Every slot check in InternalUpdate tests the id, not the
    /// stack.
    /// </summary>
    public short cacheItemId1;
    public short cacheItemId2;

    public int id, entityId, pcId;
    public PilerState pilerState;

    // 逻辑缓存
    public int inputBeltId;
    public int outputBeltId;
    /// <summary>
    /// Work meter where 10000 is one operation. It only grows while below 10000, so it can end up
    /// to one tick's gain above that value.
    /// </summary>
    public int timeSpend;
    /// <summary>
    /// The slower of the two belt speeds, capped at 3 and set to 0 when the piler is not
    /// configured. It is recomputed on every update and is not saved.
    /// </summary>
    public int slowlyBeltSpeed;

    //是否单对单正向增补，非则正向分流
    public bool isWorkForward => pilerState == PilerState.Pile;

    public void SetEmpty()
    {
        id = 0;
        entityId = 0;
        pcId = 0;
        pilerState = PilerState.None;
        inputBeltId = 0;
        outputBeltId = 0;
        cacheItemId1 = 0;
        cacheCargoStack1 = 0;
        cacheCargoInc1 = 0;
        cacheItemId2 = 0;
        cacheCargoStack2 = 0;
        cacheCargoInc2 = 0;
        cacheCdTick = 0;
        timeSpend = 0;
        slowlyBeltSpeed = 0;
    }

    public void Export(BinaryWriter w)
    {
        // Save format version 1. Import mirrors this order.
        w.Write(1);
        w.Write(id);
        w.Write(entityId);
        w.Write(pcId);
        w.Write((byte)pilerState);
        IOHelper.WriteFlexibleInt(w, inputBeltId);
        IOHelper.WriteFlexibleInt(w, outputBeltId);
        w.Write(cacheItemId1);
        w.Write(cacheCargoStack1);
        w.Write(cacheCargoInc1);
        w.Write(cacheItemId2);
        w.Write(cacheCargoStack2);
        w.Write(cacheCargoInc2);
        w.Write(cacheCdTick);
        w.Write(timeSpend);
    }

    public void Import(BinaryReader r)
    {
        var v = r.ReadInt32();
        id = r.ReadInt32();
        entityId = r.ReadInt32();
        pcId = r.ReadInt32();
        pilerState = (PilerState)r.ReadByte();
        inputBeltId = IOHelper.ReadFlexibleInt(r); // cant ensure abs(beltId) < 32768
        outputBeltId = IOHelper.ReadFlexibleInt(r);
        cacheItemId1 = r.ReadInt16();
        cacheCargoStack1 = r.ReadByte();
        cacheCargoInc1 = r.ReadByte();
        if (v >= 1)
        {
            cacheItemId2 = r.ReadInt16();
            cacheCargoStack2 = r.ReadByte();
            cacheCargoInc2 = r.ReadByte();
        }
        else
        {
            cacheItemId2 = 0;
            cacheCargoStack2 = 0;
            cacheCargoInc2 = 0;
            // Version 0 kept a split's pending item in slot 1. Split now emits from slot 2, so the
            // item is moved there.
            if (pilerState == PilerState.Split)
            {
                cacheItemId2 = cacheItemId1;
                cacheCargoStack2 = cacheCargoStack1;
                cacheCargoInc2 = cacheCargoInc1;
                cacheItemId1 = 0;
                cacheCargoStack1 = 0;
                cacheCargoInc1 = 0;
            }
        }

        cacheCdTick = r.ReadByte();
        timeSpend = r.ReadInt32();
    }

    public void SetPCState(PowerConsumerComponent[] pcPool)
    {
        ref var pc = ref pcPool[pcId];
        // Energy is requested only while the meter is short of a full operation and both belts are
        // set, matching the timeSpend < 10000 guard in InternalUpdate.
        pc.SetRequiredEnergy(timeSpend < 10000 && inputBeltId > 0 && outputBeltId > 0);
    }

    /// <summary>
    /// Cooldown ticks indexed by slowlyBeltSpeed-1, for slower belt tiers 1, 2 and 3+.
    /// </summary>
    private static byte[] cacheCdTickArray = { 10, 5, 2 };

    /// <summary>
    /// Returns 1 while a cooldown is pending, otherwise 0. powerRatio is always set, even when the
    /// piler is idle.
    /// </summary>
    public uint InternalUpdate(CargoTraffic _traffic, AnimData[] _animPool, out float powerRatio)
    {
        // This runs before any pick can set a new cooldown, which is why the picks store the table
        // value plus one.
        if (cacheCdTick > 0)
        {
            cacheCdTick--;
        }

        // power statistics
        var networkId = _traffic.factory.powerSystem.consumerPool[pcId].networkId;
        var network = _traffic.factory.powerSystem.netPool[networkId];
        powerRatio = network != null && networkId > 0 ? (float)network.consumerRatio : 0f;
        var power = powerRatio > 0.1f;

        // When the piler is not configured, no belt is touched and no work builds up, but a
        // pending cooldown still drains and is still reported.
        if (inputBeltId == 0 || outputBeltId == 0 || pilerState == PilerState.None)
        {
            slowlyBeltSpeed = 0;
            if (cacheCdTick >= 1)
            {
                return 1;
            }

            return 0;
        }

        // The paths are used without a null check, so nonzero belt ids are expected to point at
        // live belts that have paths.
        var inputBelt = _traffic.beltPool[inputBeltId];
        var inputPath = _traffic.GetCargoPath(inputBelt.segPathId);
        var outputBelt = _traffic.beltPool[outputBeltId];
        var outputPath = _traffic.GetCargoPath(outputBelt.segPathId);

        // slowlyBeltSpeed - 1 later indexes cacheCdTickArray, so both belt speeds must be at least
        // 1.
        slowlyBeltSpeed = inputBelt.speed > outputBelt.speed ? outputBelt.speed : inputBelt.speed;
        // Any speed above 2 maps to 3 so it can index cacheCdTickArray.
        slowlyBeltSpeed = slowlyBeltSpeed > 2 ? 3 : slowlyBeltSpeed;

        // Pile is paced by the input belt speed and Split by the output belt speed. Without power
        // the meter stands still. Example: speed 2 at ratio 0.5 adds 2 * 500 = 1000 per tick.
        if (timeSpend < 10000)
        {
            // Work builds up by belt speed × 1000 × power ratio. One full operation costs 10000,
            // so a speed-1 belt at full power needs 10 ticks.
            timeSpend += power
                ? (pilerState == PilerState.Pile ? inputBelt.speed : outputBelt.speed) *
                  (int)(1000 * powerRatio)
                : 0;
        }

        // flag2 means a full operation is paid for and power is present on this tick.
        var flag2 = power && !(timeSpend < 10000);
        if (pilerState == PilerState.Pile)
        {
            if (flag2)
            {
                // A paid pick happens only while slot 2 is free. Any item in slot 1 moves to slot
                // 2 and the new item goes into slot 1, so the two can be merged below.
                if (cacheItemId2 == 0)
                {
                    var index = inputPath.TryPickCargoAtEnd();
                    if (index >= 0)
                    {
                        ref var cargo2 = ref inputPath.cargoContainer.cargoPool[index];
                        if (cacheItemId1 != 0)
                        {
                            cacheItemId2 = cacheItemId1;
                            cacheCargoStack2 = cacheCargoStack1;
                            cacheCargoInc2 = cacheCargoInc1;
                        }

                        cacheItemId1 = cargo2.item;
                        cacheCargoStack1 = cargo2.stack;
                        cacheCargoInc1 = cargo2.inc;
                        // The lone-item cooldown is 11, 6 or 3 for slower speed 1, 2 or 3+.
                        cacheCdTick = (byte)(cacheCdTickArray[slowlyBeltSpeed - 1] + 1);
                        timeSpend -= 10000;
                        inputPath.cargoContainer.RemoveCargo(index);
                    }
                }
            }
            else if (cacheItemId1 == 0)
            {
                // When no operation is paid for, an item is still pulled into an empty slot 1 at
                // no cost and with no cooldown.
                var index = inputPath.TryPickCargoAtEnd();
                if (index >= 0)
                {
                    ref var cargo2 = ref inputPath.cargoContainer.cargoPool[index];
                    cacheItemId1 = cargo2.item;
                    cacheCargoStack1 = cargo2.stack;
                    cacheCargoInc1 = cargo2.inc;
                    inputPath.cargoContainer.RemoveCargo(index);
                }
            }

            // A negative result means the output head has no room. Nothing is emitted and the
            // caches keep their items.
            var index3 = outputPath.TestBlankAtHead();
            if (index3 >= 0)
            {
                if (cacheItemId1 != 0 && cacheItemId2 != 0)
                {
                    if (cacheItemId1 == cacheItemId2)
                    {
                        // Only stacks of up to 4 are emitted. Example: 3+3 items with 12 inc emits
                        // 4 items with inc (12/6*4)+0.5 = 8, and keeps 2 items with 4 inc in slot
                        // 1.
                        if (cacheCargoStack1 + cacheCargoStack2 > 4)
                        {
                            var num6 = cacheCargoStack1 + cacheCargoStack2;
                            var num7 = cacheCargoInc1 + cacheCargoInc2;
                            var num8 = (byte)((num7 / (float)num6 * 4) + 0.5f);
                            var cargoId = outputPath.cargoContainer.AddCargo(cacheItemId1, 4, num8);
                            outputPath.InsertCargoAtHeadDirect(cargoId, index3);
                            cacheCargoStack1 = (byte)(num6 - 4);
                            cacheCargoInc1 = (byte)(num7 - num8);
                            cacheItemId2 = 0;
                            cacheCargoStack2 = 0;
                            cacheCargoInc2 = 0;
                        }
                        else
                        {
                            // Up to 4 combined items go out as one stack with inc summed, and both
                            // slots clear. Example: 1 + 2 emits a stack of 3.
                            var cargoId = outputPath.cargoContainer.AddCargo(cacheItemId1,
                                (byte)(cacheCargoStack1 + cacheCargoStack2),
                                (byte)(cacheCargoInc1 + cacheCargoInc2));
                            outputPath.InsertCargoAtHeadDirect(cargoId, index3);
                            cacheItemId1 = 0;
                            cacheCargoStack1 = 0;
                            cacheCargoInc1 = 0;
                            cacheItemId2 = 0;
                            cacheCargoStack2 = 0;
                            cacheCargoInc2 = 0;
                        }
                    }
                    else
                    {
                        // Different items are never merged. Slot 2 goes out alone and slot 1 stays
                        // to pair with the next pick.
                        var cargoId = outputPath.cargoContainer.AddCargo(cacheItemId2, cacheCargoStack2,
                            cacheCargoInc2);
                        outputPath.InsertCargoAtHeadDirect(cargoId, index3);
                        cacheItemId2 = 0;
                        cacheCargoStack2 = 0;
                        cacheCargoInc2 = 0;
                    }
                }
                else if (cacheCdTick == 0 && cacheItemId1 != 0)
                {
                    // A lone slot 1 item waits for the cooldown, which leaves time for a paid pick
                    // to bring a second item to merge with it.
                    var cargoId = outputPath.cargoContainer.AddCargo(cacheItemId1, cacheCargoStack1,
                        cacheCargoInc1);
                    outputPath.InsertCargoAtHeadDirect(cargoId, index3);
                    cacheItemId1 = 0;
                    cacheCargoStack1 = 0;
                    cacheCargoInc1 = 0;
                }
            }
        }
        else
        {
            // Split reads new input only when both slots are empty, so one stack is fully emitted
            // before the next is taken.
            if (cacheItemId1 == 0 && cacheItemId2 == 0)
            {
                var index = inputPath.TryPickCargoAtEnd();
                // The pick comes before the power check. Without a paid operation, the else branch
                // moves the whole item into slot 2 unsplit.
                if (flag2)
                {
                    if (index >= 0)
                    {
                        ref var cargo7 = ref inputPath.cargoContainer.cargoPool[index];
                        // Splits a stack, rounding half up for the first part. A stack of 3 gives
                        // 2 now and 1 later. Inc is shared in proportion.
                        var b = (byte)((cargo7.stack / 2f) + 0.5f);
                        var b2 = (byte)((cargo7.inc / (float)cargo7.stack * b) + 0.5f);
                        // The first half goes into slot 2, which is the slot that emits first.
                        cacheItemId2 = cargo7.item;
                        cacheCargoStack2 = b;
                        cacheCargoInc2 = b2;
                        // A remainder exists only for stacks of 2 or more. A single item goes out
                        // whole, with no cooldown and no work spent.
                        if ((int)cargo7.stack > (int)b)
                        {
                            cacheItemId1 = cargo7.item;
                            cacheCargoStack1 = (byte)((int)cargo7.stack - (int)b);
                            cacheCargoInc1 = (byte)((int)cargo7.inc - (int)b2);
                            // The split cooldown is twice the table value plus one: 21, 11 or 5.
                            cacheCdTick = (byte)((cacheCdTickArray[slowlyBeltSpeed - 1] * 2) + 1);
                            timeSpend -= 10000;
                        }

                        inputPath.cargoContainer.RemoveCargo(index);
                    }
                }
                else if (index >= 0)
                {
                    ref var cargo12 = ref inputPath.cargoContainer.cargoPool[index];
                    cacheItemId2 = cargo12.item;
                    cacheCargoStack2 = cargo12.stack;
                    cacheCargoInc2 = cargo12.inc;
                    inputPath.cargoContainer.RemoveCargo(index);
                }
            }

            var index9 = outputPath.TestBlankAtHead();
            if (cacheItemId2 != 0 && index9 >= 0)
            {
                var cargoId = outputPath.cargoContainer.AddCargo(cacheItemId2, cacheCargoStack2, cacheCargoInc2);
                outputPath.InsertCargoAtHeadDirect(cargoId, index9);
                // Slot 1 moves into slot 2 so the remaining half goes out next.
                cacheItemId2 = cacheItemId1;
                cacheCargoStack2 = cacheCargoStack1;
                cacheCargoInc2 = cacheCargoInc1;
                cacheItemId1 = 0;
                cacheCargoStack1 = 0;
                cacheCargoInc1 = 0;
            }
        }

        // Same rule as the early return: 1 while the cooldown is still counting down.
        return cacheCdTick < 1 ? 0u : 1u;
    }
}
