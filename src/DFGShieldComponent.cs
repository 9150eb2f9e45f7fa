/*
 * Holds a shield's id and its enemy, builder and base ids, and writes or reads them in the same
 * layout as the connector and replicator: a zero byte, a 16-bit id, then the rest only for an id
 * above zero.
 */
using System.IO;
using UnityEngine;

public struct DFGShieldComponent: IPoolElement
{
    public int id;
    public int enemyId;
    public int builderId;
    public int baseId;
    public int ID { get { return this.id; } set { this.id = value; } }

    public void Reset() { this = default(DFGShieldComponent); }

    public void Export(BinaryWriter w)
    {
        w.Write((byte)0);
        w.Write((ushort)this.id);
        if (this.id > 0)
        {
            w.Write(this.enemyId);
            w.Write(this.builderId);
            w.Write(this.baseId);
        }
    }

    /// <summary>
    /// When the stored id is zero, every field other than id keeps its previous value.
    /// </summary>
    public void Import(BinaryReader r)
    {
        r.ReadByte();
        this.id = r.ReadUInt16();
        if (this.id > 0)
        {
            this.enemyId = r.ReadInt32();
            this.builderId = r.ReadInt32();
            this.baseId = r.ReadInt32();
        }
    }

    public void LogicTick(DFGBaseComponent gbase, EnemyBuilderComponent[] builderPool, AnimData[] animPool)
    {
        ref EnemyBuilderComponent builder = ref builderPool[this.builderId];
        int thisCls = builder.state;
    }
}
