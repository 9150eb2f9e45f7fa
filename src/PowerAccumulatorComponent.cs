/*
 * Stores an energy accumulator's charge and per-tick input and output limits, with versioned save
 * and load and helpers that cap a tick's transfer by the stored energy.
 */
using System.IO;
// ReSharper disable InconsistentNaming

public struct PowerAccumulatorComponent
{
    public int id;
    public int entityId; // model Id
    public int subId; // sub entity Id
    public int networkId;
    /// <summary>
    /// Per-tick limits; InputCap and OutputCap apply them against the stored energy.
    /// </summary>
    public long inputEnergyPerTick; // w / tick
    public long outputEnergyPerTick; // w / tick
    public long curPower;
    public long curEnergy;
    public long maxEnergy;

    public void SetEmpty()
    {
        id = 0;
        entityId = 0;
        subId = 0;

        networkId = 0;
        inputEnergyPerTick = 0L;
        outputEnergyPerTick = 0L;
        curEnergy = 0L;
        maxEnergy = 0L;
    }

    public void Export(BinaryWriter w)
    {
        w.Write(1);
        w.Write(id);
        w.Write(entityId);
        // subId is stored as one byte, so only values 0..255 round-trip.
        w.Write((byte)subId);
        w.Write(networkId);
        w.Write(inputEnergyPerTick);
        w.Write(outputEnergyPerTick);
        w.Write(curEnergy);
        w.Write(maxEnergy);
    }

    public void Import(BinaryReader r)
    {
        var v = r.ReadInt32();
        id = r.ReadInt32();
        entityId = r.ReadInt32();
        // Data before version 1 has no subId, which then reads as 0.
        subId = v >= 1 ? r.ReadByte() : 0;
        networkId = r.ReadInt32();
        inputEnergyPerTick = r.ReadInt64();
        outputEnergyPerTick = r.ReadInt64();
        curEnergy = r.ReadInt64();
        maxEnergy = r.ReadInt64();
    }

    public long InputCap()
    {
        var limit = maxEnergy - curEnergy;
        // Takes the smaller of the rate and the free room; max 100, current 90 and input 20 give
        // 10.
        return limit >= inputEnergyPerTick ? inputEnergyPerTick : limit;
    }

    public long OutputCap()
    {
        // Output cannot exceed the stored energy, so 5 stored with a rate of 20 gives 5.
        return curEnergy >= outputEnergyPerTick ? outputEnergyPerTick : curEnergy;
    }
}
