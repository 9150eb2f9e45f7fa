/*
 * Serializable records for a dispenser's stored item stack and for a delivery order between two
 * parties, each with binary Export/Import, plus a component holding courier and energy limits.
 */
using System;
using System.IO;
using UnityEngine;

[Serializable]
public struct DispenserStore
{
    public int itemId;
    public int count;
    public int inc;

        public void Export(BinaryWriter w)
        {
            // The leading 0 is a header that Import reads and discards. Both methods must keep the
            // same field order, or every later field shifts.
            w.Write(0);
            w.Write(itemId);
            w.Write(count);
            w.Write(inc);
        }

        public void Import(BinaryReader r)
        {
            r.ReadInt32();
            itemId = r.ReadInt32();
            count = r.ReadInt32();
            inc = r.ReadInt32();
        }
}

[Serializable]
public struct DeliveryLogisticOrder
{
    public int itemId;
    public int otherId;
    public int thisOrdered;
    public int otherOrdered;

        public void Export(BinaryWriter w)
        {
            w.Write(0);
            w.Write(itemId);

            w.Write(otherId);
            w.Write(thisOrdered);
            w.Write(otherOrdered);
        }

        public void Import(BinaryReader r)
        {
            r.ReadInt32();
            itemId = r.ReadInt32();
            otherId = r.ReadInt32();
            thisOrdered = r.ReadInt32();
            otherOrdered = r.ReadInt32();
        }
}

public class DispenserDesc: MonoBehaviour
{
    public int maxCourierCount;
    public long maxEnergyAcc;
}
