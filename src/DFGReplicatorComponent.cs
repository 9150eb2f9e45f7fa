/*
 * Stores a replicator that turns its builder's matter and energy into formation units, writes and
 * reads it as binary, and advances production each tick. Each production step costs
 * productSpMatter and productSpEnergy and adds one to productSp. Each time productSp reaches
 * productSpMax, the formation gets a unit. On the local side, the ground system is also asked to
 * spawn that unit at the saved pose, velocity and tick. While the base has turbo ticks, several
 * steps may run in one tick, bounded by resources and by turboSpeed scaled by the aggressive
 * level.
 */
using System.IO;
using UnityEngine;

public struct DFGReplicatorComponent: IPoolElement
{
    public int id;
    public int enemyId;
    public int builderId;
    public int baseId;
    public int productId;
    public int productFormId;
    public int productSpMatter;
    public int productSpEnergy;
    public int productSpMax;
    public int turboSpeed;
    public int unitSupply;
    // 出生点位姿、速度和时刻
    public Vector3 productInitialPos;
    public Quaternion productInitialRot;
    public Vector3 productInitialVel;
    public int productInitialTick;
    // 当前的生产进度
    public int productSp;
    public int ID { get { return this.id; } set { this.id = value; } }

    public void Reset() { this = default(DFGReplicatorComponent); }

    /// <summary>
    /// Most fields are narrowed on write to 16 or 8 bits, so values must fit those widths to read
    /// back unchanged; Import must keep the same order and widths.
    /// </summary>
    public void Export(BinaryWriter w)
    {
        w.Write((byte)0);
        w.Write((ushort)this.id);
        if (this.id > 0)
        {
            w.Write(this.enemyId);
            w.Write(this.builderId);
            w.Write((short)this.baseId);
            w.Write((short)this.productId);
            w.Write((byte)this.productFormId);
            w.Write((ushort)this.productSpMatter);
            w.Write(this.productSpEnergy);
            w.Write((ushort)this.productSpMax);
            w.Write((ushort)this.turboSpeed);
            w.Write((byte)this.unitSupply);
            w.Write(this.productInitialPos.x);
            w.Write(this.productInitialPos.y);
            w.Write(this.productInitialPos.z);
            w.Write(this.productInitialRot.x);
            w.Write(this.productInitialRot.y);
            w.Write(this.productInitialRot.z);
            w.Write(this.productInitialRot.w);
            w.Write(this.productInitialVel.x);
            w.Write(this.productInitialVel.y);
            w.Write(this.productInitialVel.z);
            w.Write((ushort)this.productInitialTick);
            w.Write((ushort)this.productSp);
        }
    }

    /// <summary>
    /// When the stored id is zero, only the id is read and the other fields keep their previous
    /// values.
    /// </summary>
    public void Import(BinaryReader r)
    {
        r.ReadByte();
        this.id = r.ReadUInt16();
        if (this.id > 0)
        {
            this.enemyId = r.ReadInt32();
            this.builderId = r.ReadInt32();
            this.baseId = r.ReadInt16();
            this.productId = r.ReadInt16();
            this.productFormId = r.ReadByte();
            this.productSpMatter = r.ReadUInt16();
            this.productSpEnergy = r.ReadInt32();
            this.productSpMax = r.ReadUInt16();
            this.turboSpeed = r.ReadUInt16();
            this.unitSupply = r.ReadByte();
            this.productInitialPos.x = r.ReadSingle();
            this.productInitialPos.y = r.ReadSingle();
            this.productInitialPos.z = r.ReadSingle();
            this.productInitialRot.x = r.ReadSingle();
            this.productInitialRot.y = r.ReadSingle();
            this.productInitialRot.z = r.ReadSingle();
            this.productInitialRot.w = r.ReadSingle();
            this.productInitialVel.x = r.ReadSingle();
            this.productInitialVel.y = r.ReadSingle();
            this.productInitialVel.z = r.ReadSingle();
            this.productInitialTick = r.ReadUInt16();
            this.productSp = r.ReadUInt16();
        }
    }

    /// <summary>
    /// Does nothing unless the builder state is 3 or more. After that it sets state 4 when the
    /// formation has a vacancy and a positive supply balance, and 3 otherwise.
    /// </summary>
    public void LogicTick(DFGBaseComponent gbase, EnemyBuilderComponent[] builderPool, EAggressiveLevel agglv, float turboRatio, bool isLocal)
    {
        // DEFINE: 暂时强制加速比为1
        turboRatio = 1.0f;
        // 只有主动建设时才有交互
        ref EnemyBuilderComponent builder = ref builderPool[this.builderId];
        if (builder.state >= 3)
        {
            bool working = false;
            EnemyFormation thisForm = gbase.forms[this.productFormId];
            if (thisForm.vacancyCount > 0 && thisForm.supplyBalance > 0)
            {
                if (gbase.turboTicks > 0)
                {
                    // Counts the steps affordable now: matter 25 at cost 1 allows 25 and energy 95
                    // at cost 10 allows 9, so at most 9.
                    int matterMove = builder.matter / this.productSpMatter;
                    int energyMove = builder.energy / this.productSpEnergy;
                    int maxMove = matterMove < energyMove ? matterMove : energyMove;
                    if (maxMove >= 1)
                    {
                        int maxTickMove = 1;
                        // The cap is turboSpeed times a level factor plus 0.5, truncated. With
                        // turboSpeed 5, Rampage gives 6, Sharp 5, Normal 4, and Torpid, Passive
                        // and Dummy 3; any other level keeps the cap at 1.
                        switch (agglv)
                        {
                        case EAggressiveLevel.Rampage:
                            maxTickMove = (int)((float)this.turboSpeed * turboRatio * 1.2f + 0.5f);
                            break;
                        case EAggressiveLevel.Sharp:
                            maxTickMove = (int)((float)this.turboSpeed * turboRatio * 1.0f + 0.5f);
                            break;
                        case EAggressiveLevel.Normal:
                            maxTickMove = (int)((float)this.turboSpeed * turboRatio * 0.8f + 0.5f);
                            break;
                        case EAggressiveLevel.Torpid:
                            maxTickMove = (int)((float)this.turboSpeed * turboRatio * 0.5f + 0.5f);
                            break;
                        case EAggressiveLevel.Passive:
                            maxTickMove = (int)((float)this.turboSpeed * turboRatio * 0.5f + 0.5f);
                            break;
                        case EAggressiveLevel.Dummy:
                            maxTickMove = (int)((float)this.turboSpeed * turboRatio * 0.5f + 0.5f);
                            break;
                        }
                        // With the numbers above under Sharp, min(9, 5) = 5 steps are paid for at
                        // once.
                        maxMove = maxMove < maxTickMove ? maxMove : maxTickMove;
                        builder.matter -= this.productSpMatter * maxMove;
                        builder.energy -= this.productSpEnergy * maxMove;
                        this.productSp += maxMove;
                        // The loop carries the overflow, so productSp 8 plus 5 steps against a max
                        // of 10 adds one unit and leaves 3.
                        while (this.productSp >= this.productSpMax)
                        {
                            this.productSp -= this.productSpMax;
                            // The unit is added to the formation on every side; only the spawn
                            // request needs the local side and a unit id above zero.
                            int unitId = thisForm.AddUnit();
                            if (isLocal && unitId > 0)
                            {
                                gbase.groundSystem.InitiateUnitDeferred(this.baseId, this.productFormId, unitId,
                                    this.productInitialPos, this.productInitialRot, this.productInitialVel, this.productInitialTick);
                            }
                        }
                    }
                }
                else
                {
                    // Without turbo, at most one step runs per tick, and only when both costs are
                    // fully covered.
                    if (builder.matter >= this.productSpMatter && builder.energy >= this.productSpEnergy)
                    {
                        builder.matter -= this.productSpMatter;
                        builder.energy -= this.productSpEnergy;
                        this.productSp += 1;
                        while (this.productSp >= this.productSpMax)
                        {
                            this.productSp -= this.productSpMax;
                            int unitId = thisForm.AddUnit();
                            if (isLocal && unitId > 0)
                            {
                                gbase.groundSystem.InitiateUnitDeferred(this.baseId, this.productFormId, unitId,
                                    this.productInitialPos, this.productInitialRot, this.productInitialVel, this.productInitialTick);
                            }
                        }
                    }
                }
                // Set whenever the formation can take units, even if no step could be paid for
                // this tick.
                working = true;
            }
            builder.state = working ? 4 : 3;
        }
    }

    public void DebugGUI()
    {
        GUILayout.Space(6);
        GUILayout.BeginHorizontal();
        GUILayout.Label("Replicate", GUILayout.Width(150));
        GUILayout.Label($"{this.productSp}/{this.productSpMax}");
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Maps a product proto id to a formation index by subtracting a fixed offset; ids below that
    /// offset give negative results.
    /// </summary>
    public static int ProductToForm(int _protoId)
    {
        return _protoId - 8128;
    }
}
