/*
 * A pooled connector that moves matter and energy between builder records on each logic tick and
 * saves itself in a compact binary form. LogicTick first tops up its own builder from builders A
 * and B. Once its own builder is active, it pushes matter from A to B and balances energy between
 * them by their capacitor and pressure values. It then marks activity in its builder's state and
 * in an animation byte buffer. Export and Import must stay in matching order, and an id of 0
 * stores only the header.
 */
using System.IO;
using UnityEngine;

public struct DFSConnectorComponent : IPoolElement
{
	public int id;

	public int enemyId;

	public int builderId;

	public float size;

	public float length;

	/// <summary>
	/// Per-tick cap on matter moved from A to B; it is multiplied by 30 while hive.turboTicks is
	/// positive.
	/// </summary>
	public int matterSpeed;

	public int builderAId;

	public int builderBId;

	/// <summary>
	/// Counter copied into antBuffer each tick; Export and Import do not include it.
	/// </summary>
	public byte workingStatus;

	public int ID
	{
		get
		{
			return id;
		}
		set
		{
			id = value;
		}
	}

	public void Reset()
	{
		// Zeroes every field, id included, so the slot reads as empty.
		this = default(DFSConnectorComponent);
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		// id and the A and B builder indices are written as ushort, so values above 65535 wrap; an
		// id of 0 writes only these three bytes.
		w.Write((ushort)id);
		if (id > 0)
		{
			w.Write(enemyId);
			w.Write(builderId);
			w.Write(size);
			w.Write(length);
			w.Write(matterSpeed);
			w.Write((ushort)builderAId);
			w.Write((ushort)builderBId);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		id = r.ReadUInt16();
		// This must test the same condition as Export, or every later read in the stream shifts.
		if (id > 0)
		{
			enemyId = r.ReadInt32();
			builderId = r.ReadInt32();
			size = r.ReadSingle();
			length = r.ReadSingle();
			matterSpeed = r.ReadInt32();
			builderAId = r.ReadUInt16();
			builderBId = r.ReadUInt16();
		}
	}

	public void LogicTick(EnemyDFHiveSystem hive, GrowthPattern_DFSpace.Builder[] pbuilders, EnemyBuilderComponent[] builderPool, byte[] antBuffer)
	{
		ref EnemyBuilderComponent reference = ref builderPool[builderId];
		bool flag = false;
		if (reference.state > 0)
		{
			ref EnemyBuilderComponent reference2 = ref builderPool[builderAId];
			ref EnemyBuilderComponent reference3 = ref builderPool[builderBId];
			// Fills from A first, then from B, taking only each one's surplus above minMatter and
			// never going past the own builder's maxMatter. A source is used only when its state
			// is 3 or more. For example, room 100 with A surplus 60 and B surplus 70 takes 60 from
			// A and 40 from B.
			int num = reference.maxMatter - reference.matter;
			if (num > 0 && reference2.state >= 3)
			{
				int num2 = reference2.matter - reference2.minMatter;
				int num3 = ((num2 < num) ? num2 : num);
				if (num3 > 0)
				{
					reference.matter += num3;
					reference2.matter -= num3;
					num -= num3;
				}
			}
			if (num > 0 && reference3.state >= 3)
			{
				int num4 = reference3.matter - reference3.minMatter;
				int num5 = ((num4 < num) ? num4 : num);
				if (num5 > 0)
				{
					reference.matter += num5;
					reference3.matter -= num5;
					num -= num5;
				}
			}
			int num6 = reference.maxEnergy - reference.energy;
			// Energy draws are also capped per source at twice workEnergy, so one tick takes at
			// most four times workEnergy.
			int num7 = reference.workEnergy * 2;
			if (num6 > 0 && reference2.state >= 3)
			{
				int num8 = reference2.energy - reference2.minEnergy;
				int num9 = ((num8 < num6) ? num8 : num6);
				if (num9 > 0)
				{
					num9 = ((num9 < num7) ? num9 : num7);
					reference.energy += num9;
					reference2.energy -= num9;
					num6 -= num9;
				}
			}
			if (num6 > 0 && reference3.state >= 3)
			{
				int num10 = reference3.energy - reference3.minEnergy;
				int num11 = ((num10 < num6) ? num10 : num6);
				if (num11 > 0)
				{
					num11 = ((num11 < num7) ? num11 : num7);
					reference.energy += num11;
					reference3.energy -= num11;
					num6 -= num11;
				}
			}
			// The A-to-B transfer runs only once the own builder's state is 3 or more and both
			// ends have a state above 0. Matter flows one way, limited by A's surplus, B's free
			// room and the speed cap.
			if (reference.state >= 3 && reference2.state > 0 && reference3.state > 0)
			{
				int num12 = reference3.maxMatter - reference3.matter;
				int num13 = reference2.matter - reference2.minMatter;
				int num14 = ((hive.turboTicks > 0) ? (matterSpeed * 30) : matterSpeed);
				int num15 = ((num13 < num12) ? num13 : num12);
				num15 = ((num15 < num14) ? num15 : num14);
				if (num15 > 0)
				{
					reference2.matter -= num15;
					reference3.matter += num15;
					flag = true;
				}
				double energyCapacitor = reference2.energyCapacitor;
				double energyCapacitor2 = reference3.energyCapacitor;
				double num16 = energyCapacitor + energyCapacitor2;
				// Energy moved is capB/(capA+capB) × (pressureA - pressureB) × capA, rounded. A
				// positive amount goes from A to B, capped by A's energySurplus; a negative one
				// goes from B to A, capped by B's. Capacitors 2 and 2 with pressures 10 and 4 give
				// 0.5×6×2 = 6 from A to B.
				double num17 = ((!(num16 > 0.0)) ? 0.0 : (energyCapacitor2 / num16));
				int num18 = (int)(num17 * (double)(reference2.energyPressure - reference3.energyPressure) * energyCapacitor + 0.5);
				if (num18 > 0)
				{
					int num19 = reference2.energySurplus;
					num18 = ((num18 < num19) ? num18 : num19);
					if (num18 > 0)
					{
						reference2.energy -= num18;
						reference3.energy += num18;
					}
				}
				else if (num18 < 0)
				{
					num18 = -num18;
					int num20 = reference3.energySurplus;
					num18 = ((num18 < num20) ? num18 : num20);
					if (num18 > 0)
					{
						reference3.energy -= num18;
						reference2.energy += num18;
					}
				}
				// State 4 marks a tick in which matter moved; energy transfers alone leave it at
				// 3.
				reference.state = (flag ? 4 : 3);
			}
		}
		ref GrowthPattern_DFSpace.Builder reference4 = ref pbuilders[reference.builderIndex];
		// Only builders with this proto id get the counter. It cycles 1..255 while matter flows
		// and drops to 0 on a tick with no matter moved.
		if (reference4.protoId == 8109)
		{
			workingStatus = (byte)(flag ? ((workingStatus % 255) + 1) : 0);
			antBuffer[reference4.antSegOffset] = workingStatus;
		}
	}

	public void DebugGUI(EnemyDFHiveSystem hive)
	{
		GUILayout.Space(6f);
		GUILayout.Label($"Connector [{id}] Info");
		GUILayout.BeginHorizontal();
		GUILayout.Label("Conn Id", GUILayout.Width(85f));
		GUILayout.Label(id.ToString());
		GUILayout.EndHorizontal();
		// A and B are matched against the sector enemy pool; a mismatch prints Missing and skips
		// that side's matter and energy rows.
		int num = hive.builders.buffer[builderAId].enemyId;
		int num2 = hive.sector.enemyPool[num].id;
		int num3 = hive.builders.buffer[builderBId].enemyId;
		int num4 = hive.sector.enemyPool[num3].id;
		GUILayout.BeginHorizontal();
		GUILayout.Label("A ID", GUILayout.Width(85f));
		GUILayout.Label((num == num2) ? num.ToString() : "Missing");
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label("B ID", GUILayout.Width(85f));
		GUILayout.Label((num3 == num4) ? num3.ToString() : "Missing");
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label("Speed", GUILayout.Width(85f));
		GUILayout.Label(matterSpeed.ToString());
		GUILayout.EndHorizontal();
		if (num > 0 && num2 == num)
		{
			ref EnemyBuilderComponent reference = ref hive.builders.buffer[builderAId];
			GUILayout.BeginHorizontal();
			GUILayout.Label("A Matter", GUILayout.Width(85f));
			GUILayout.Label(reference.matter.ToString());
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("A Energy", GUILayout.Width(85f));
			GUILayout.Label(EnemyBuilderComponent.EnergyString(reference.energy));
			GUILayout.EndHorizontal();
		}
		if (num3 > 0 && num4 == num3)
		{
			ref EnemyBuilderComponent reference2 = ref hive.builders.buffer[builderBId];
			GUILayout.BeginHorizontal();
			GUILayout.Label("B Matter", GUILayout.Width(85f));
			GUILayout.Label(reference2.matter.ToString());
			GUILayout.EndHorizontal();
			GUILayout.BeginHorizontal();
			GUILayout.Label("B Energy", GUILayout.Width(85f));
			GUILayout.Label(EnemyBuilderComponent.EnergyString(reference2.energy));
			GUILayout.EndHorizontal();
		}
	}
}
