/*
 * Holds a 3600-entry array of energy samples, six int cursors and seven long totals, and saves and
 * loads them as a binary record where each array is preceded by its length. Init or Init(bool)
 * must run before Import, since Import writes into the existing arrays rather than allocating
 * them; Free drops all three.
 */
using System.IO;
using UnityEngine;

public class PowerStat
{
    public long[] energy;

    public int[] cursor;

    public long[] total;

    public void Init()
    {
        energy = new long[3600];
        cursor = new int[6];
        total = new long[7];
        for (int i = 0; i < 6; i++)
        {
            // Spaces the six cursors 600 slots apart: 0, 600, 1200, 1800, 2400, 3000.
            cursor[i] = i * 600;
        }
    }

    /// <summary>
    /// Leaves every cursor at zero, for use before Import fills them in.
    /// </summary>
    public void Init(bool import)
    {
        energy = new long[3600];
        cursor = new int[6];
        total = new long[7];
    }

    public void Free()
    {
        energy = null;
        cursor = null;
        total = null;
    }

    public void Export(Stream s, BinaryWriter w)
    {
        w.Write(0);
        w.Write(3600);
        UnsafeIO.WriteInt64Array(s, energy, 3600);
        w.Write(6);
        for (int i = 0; i < 6; i++)
        {
            w.Write(cursor[i]);
        }
        w.Write(7);
        for (int j = 0; j < 7; j++)
        {
            w.Write(total[j]);
        }
    }

    public void Import(Stream s, BinaryReader r)
    {
        r.ReadInt32();
        int num = r.ReadInt32();
        // Caps the stored count at the array size and reads past any surplus; with fewer than 3600
        // stored, the later slots keep their prior values.
        int num2 = (num < 3600) ? num : 3600;
        UnsafeIO.ReadInt64Array(s, energy, num2);
        for (int i = num2; i < num; i++)
        {
            r.ReadInt64();
        }
        int num3 = r.ReadInt32();
        for (int j = 0; j < num3; j++)
        {
            if (j < 6)
            {
                cursor[j] = r.ReadInt32();
            }
            else
            {
                r.ReadInt32();
            }
        }
        int num4 = r.ReadInt32();
        for (int k = 0; k < num4; k++)
        {
            if (k < 7)
            {
                long num5 = r.ReadInt64();
                // A stored negative total is loaded as its absolute value, so -50 becomes 50.
                total[k] = ((num5 >= 0) ? num5 : (-num5));
            }
            else
            {
                r.ReadInt64();
            }
        }
    }
}
