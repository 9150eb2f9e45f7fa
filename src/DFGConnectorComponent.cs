/*
 * Stores a connector that links builders A and B through its own builder, writes and reads it as
 * binary, and runs its per-tick flow. Each tick first tops up the connector's own builder with
 * matter and energy from A and then from B. Then, if all three builders are active, it moves
 * matter from A to B and shifts energy between them by capacitor and pressure. Finally it writes a
 * one-byte flag into the truck buffer. DebugGUI reads the ground system's builder and enemy pools
 * to show both ends.
 */
using System.IO;
using UnityEngine;

public struct DFGConnectorComponent: IPoolElement
{
    public int id;
    public int enemyId;
    public int builderId;
    public int baseId;
    public float length;
    public int matterSpeed;
    public int builderAId;
    public int builderBId;
    public int ID { get { return this.id; } set { this.id = value; } }

    public void Reset() { this = default(DFGConnectorComponent); }

    /// <summary>
    /// Writes a zero byte, then the id narrowed to 16 bits; the other fields follow only for an id
    /// above zero, with the A and B ids also narrowed to 16 bits. Import reads the same order and
    /// widths, so the two must change together.
    /// </summary>
    public void Export(BinaryWriter w)
    {
        w.Write((byte)0);
        w.Write((ushort)this.id);
        if (this.id > 0)
        {
            w.Write(this.enemyId);
            w.Write(this.builderId);
            w.Write(this.baseId);
            w.Write(this.length);
            w.Write(this.matterSpeed);
            w.Write((ushort)this.builderAId);
            w.Write((ushort)this.builderBId);
        }
    }

    /// <summary>
    /// When the stored id is zero, only the id is read and every other field keeps its previous
    /// value.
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
            this.length = r.ReadSingle();
            this.matterSpeed = r.ReadInt32();
            this.builderAId = r.ReadUInt16();
            this.builderBId = r.ReadUInt16();
        }
    }

    /// <summary>
    /// Runs only while this builder's state is above zero; otherwise the truck flag is cleared.
    /// State 3 and up counts as active.
    /// </summary>
    public void LogicTick(DFGBaseComponent @base, EnemyBuilderComponent[] builderPool, byte[] truckBuffer)
    {
        ref EnemyBuilderComponent thisBuilder = ref builderPool[this.builderId];
        int thisCls = thisBuilder.state;
        if (thisCls > 0)
        {
            ref EnemyBuilderComponent builderA = ref builderPool[this.builderAId];
            ref EnemyBuilderComponent builderB = ref builderPool[this.builderBId];
            // A is drawn on before B. Example: maxMatter 100 and matter 60 need 40; A holding 30
            // with a reserve of 10 gives 20, then B holding 50 with a reserve of 10 gives the
            // other 20.
            int remainAmount = thisBuilder.maxMatter - thisBuilder.matter;

            if (remainAmount > 0 && builderA.state >= 3)
            {
                // An A whose builderIndex is 1 keeps no matter reserve; any other A keeps
                // minMatter, and B always keeps minMatter.
                int minRetain = builderA.builderIndex == 1 ? 0 : builderA.minMatter;
                int available = builderA.matter - minRetain;
                int transfer = (available < remainAmount) ? available : remainAmount;
                if (transfer > 0)
                {
                    thisBuilder.matter += transfer;
                    builderA.matter -= transfer;
                    remainAmount -= transfer;
                }
            }
            if (remainAmount > 0 && builderB.state >= 3)
            {
                int minRetain = builderB.minMatter;
                int available = builderB.matter - minRetain;
                int transfer = (available < remainAmount) ? available : remainAmount;
                if (transfer > 0)
                {
                    thisBuilder.matter += transfer;
                    builderB.matter -= transfer;
                    remainAmount -= transfer;
                }
            }

            int remainEnergy = thisBuilder.maxEnergy - thisBuilder.energy;
            // Each source gives at most twice this builder's workEnergy per tick, so workEnergy 5
            // caps A and B at 10 each; matter refill has no such cap.
            int energyPerWork = thisBuilder.workEnergy * 2;
            if (remainEnergy > 0 && builderA.state >= 3)
            {
                int available = builderA.energy - builderA.minEnergy;
                int transfer = (available < remainEnergy) ? available : remainEnergy;
                if (transfer > 0)
                {
                    transfer = (transfer < energyPerWork) ? transfer : energyPerWork;
                    thisBuilder.energy += transfer;
                    builderA.energy -= transfer;
                    remainEnergy -= transfer;
                }
            }
            if (remainEnergy > 0 && builderB.state >= 3)
            {
                int available = builderB.energy - builderB.minEnergy;
                int transfer = (available < remainEnergy) ? available : remainEnergy;
                if (transfer > 0)
                {
                    transfer = (transfer < energyPerWork) ? transfer : energyPerWork;
                    thisBuilder.energy += transfer;
                    builderB.energy -= transfer;
                    remainEnergy -= transfer;
                }
            }

            // Runs after the refill, so the connector's own builder is served before A feeds B,
            // and only when both ends have a state above zero.
            if (thisBuilder.state >= 3 && builderA.state > 0 && builderB.state > 0)
            {
                bool matterTransferred = false;
                int minRetainA = builderA.builderIndex == 1 ? 0 : builderA.minMatter;
                int spaceB = builderB.maxMatter - builderB.matter;
                int availableA = builderA.matter - minRetainA;
                // Matter per tick is the smallest of A's amount above its reserve, B's free space,
                // and matterSpeed, which grows 100 times while the base has turbo ticks left
                // (speed 2 allows 200).
                int turboTickLimit = @base.turboTicks > 0 ? matterSpeed * 100 : matterSpeed;
                int matterFlow = (availableA < spaceB) ? availableA : spaceB;
                matterFlow = (matterFlow < turboTickLimit) ? matterFlow : turboTickLimit;
                if (matterFlow > 0)
                {
                    builderA.matter -= matterFlow;
                    builderB.matter += matterFlow;
                    matterTransferred = true;
                }

                // Flow is B's share of total capacitor times the pressure gap times A's capacitor,
                // rounded: capA 100, capB 300 and a gap of 0.2 give 0.75 × 0.2 × 100 = 15. Two
                // zero capacitors give a share of 0 and no flow.
                double capA = builderA.energyCapacitor;
                double capB = builderB.energyCapacitor;
                double capTotal = capA + capB;
                double flowRatioB = capTotal > 0 ? capB / capTotal : 0.0;
                double pressureDiff = builderA.energyPressure - builderB.energyPressure;
                double pressureFactor = flowRatioB * pressureDiff;
                int energyFlow = (int)(pressureFactor * capA + 0.5);
                // A positive flow moves energy from A to B, a negative one from B to A, each
                // capped by the sender's energySurplus.
                if (energyFlow > 0)
                {
                    int availA = builderA.energySurplus;
                    energyFlow = (energyFlow < availA) ? energyFlow : availA;
                    if (energyFlow > 0)
                    {
                        builderA.energy -= energyFlow;
                        builderB.energy += energyFlow;
                    }
                }
                else if (energyFlow < 0)
                {
                    energyFlow = -energyFlow;
                    int availB = builderB.energySurplus;
                    energyFlow = (energyFlow < availB) ? energyFlow : availB;
                    if (energyFlow > 0)
                    {
                        builderB.energy -= energyFlow;
                        builderA.energy += energyFlow;
                    }
                }

                // State 4 marks a tick that moved matter; moving only energy leaves it at 3.
                thisBuilder.state = matterTransferred ? 4 : 3;
            }

            // The flag is 1 only when this builder is active and both ends have sp above zero; its
            // slot comes from this builder's entry in the base's pbuilders table.
            truckBuffer[@base.pbuilders[thisBuilder.builderIndex].truckSegOffset] =
                (thisBuilder.state >= 3 && builderA.sp > 0 && builderB.sp > 0) ? (byte)1 : (byte)0;
        }
        else
        {
            truckBuffer[@base.pbuilders[thisBuilder.builderIndex].truckSegOffset] = 0;
        }
    }

    public void DebugGUI(EnemyDFGroundSystem system)
    {
        GUILayout.Space(6);
        GUILayout.Label($"Connector [{this.id}] Info");

        GUILayout.BeginHorizontal();
        GUILayout.Label("Conn Id", GUILayout.Width(85));
        GUILayout.Label($"{this.id}");
        GUILayout.EndHorizontal();

        int enemyAId = system.builders.buffer[this.builderAId].enemyId;
        // An endpoint counts as present only when its enemy pool slot still holds the same id;
        // otherwise it shows Missing.
        int refEnemyAId = system.factory.enemyPool[enemyAId].id;
        int enemyBId = system.builders.buffer[this.builderBId].enemyId;
        int refEnemyBId = system.factory.enemyPool[enemyBId].id;

        GUILayout.BeginHorizontal();
        GUILayout.Label("A ID", GUILayout.Width(85));
        GUILayout.Label(enemyAId == refEnemyAId ? $"{enemyAId}" : $"Missing");
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("B ID", GUILayout.Width(85));
        GUILayout.Label(enemyBId == refEnemyBId ? $"{enemyBId}" : $"Missing");
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Speed", GUILayout.Width(85));
        GUILayout.Label($"{this.matterSpeed}");
        GUILayout.EndHorizontal();

        // Resources are drawn only for a present endpoint with an enemy id above zero.
        if (enemyAId > 0 && refEnemyAId == enemyAId)
        {
            ref EnemyBuilderComponent builderA = ref system.builders.buffer[this.builderAId];
            GUILayout.BeginHorizontal();
            GUILayout.Label("A Matter", GUILayout.Width(85));
            GUILayout.Label($"{builderA.matter}");
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            GUILayout.Label("A Energy", GUILayout.Width(85));
            GUILayout.Label($"{EnemyBuilderComponent.EnergyString(builderA.energy)}");
            GUILayout.EndHorizontal();
        }
        if (enemyBId > 0 && refEnemyBId == enemyBId)
        {
            ref EnemyBuilderComponent builderB = ref system.builders.buffer[this.builderBId];
            GUILayout.BeginHorizontal();
            GUILayout.Label("B Matter", GUILayout.Width(85));
            GUILayout.Label($"{builderB.matter}");
            GUILayout.EndHorizontal();
            GUILayout.BeginHorizontal();
            GUILayout.Label("B Energy", GUILayout.Width(85));
            GUILayout.Label($"{EnemyBuilderComponent.EnergyString(builderB.energy)}");
            GUILayout.EndHorizontal();
        }
    }
}
