/*
 * A pooled core that spends its builder's matter and energy in steps to build relays and tinders,
 * then queues them on the hive. Relay steps advance while the hive has fewer idle relays than
 * relay docks. Tinder work waits for a minimum tick, at least 75% matter and 50% energy, and a
 * random trigger on key ticks; after that it advances every qualifying tick. LogicTickVirtual
 * replays the same schedule from prefab constants without a builder, keeping tinder progress in
 * the pattern builder's savedWorkProgress. Export and Import mirror each other, and an id of 0
 * stores only the header.
 */
using System.IO;
using UnityEngine;

public struct DFSCoreComponent : IPoolElement
{
	public int id;

	public int enemyId;

	public int builderId;

	public int coreIndex;

	public int buildRelaySpMatter;

	public int buildRelaySpEnergy;

	public int buildRelaySp;

	public int buildRelaySpMax;

	public int buildRelayCount;

	public int buildTinderSpMatter;

	public int buildTinderSpEnergy;

	public int buildTinderSp;

	public int buildTinderSpMax;

	public int buildTinderCount;

	public int buildTinderTriggerMinTick;

	public int buildTinderTriggerKeyTick;

	public float buildTinderTriggerProbability;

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
		this = default(DFSCoreComponent);
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		// id is written as ushort, the counters as full ints and the probability as a float;
		// Import reads them back in this same order.
		w.Write((ushort)id);
		if (id > 0)
		{
			w.Write(enemyId);
			w.Write(builderId);
			w.Write(coreIndex);
			w.Write(buildRelaySpMatter);
			w.Write(buildRelaySpEnergy);
			w.Write(buildRelaySp);
			w.Write(buildRelaySpMax);
			w.Write(buildRelayCount);
			w.Write(buildTinderSpMatter);
			w.Write(buildTinderSpEnergy);
			w.Write(buildTinderSp);
			w.Write(buildTinderSpMax);
			w.Write(buildTinderCount);
			w.Write(buildTinderTriggerMinTick);
			w.Write(buildTinderTriggerKeyTick);
			w.Write(buildTinderTriggerProbability);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		id = r.ReadUInt16();
		if (id > 0)
		{
			enemyId = r.ReadInt32();
			builderId = r.ReadInt32();
			coreIndex = r.ReadInt32();
			buildRelaySpMatter = r.ReadInt32();
			buildRelaySpEnergy = r.ReadInt32();
			buildRelaySp = r.ReadInt32();
			buildRelaySpMax = r.ReadInt32();
			buildRelayCount = r.ReadInt32();
			buildTinderSpMatter = r.ReadInt32();
			buildTinderSpEnergy = r.ReadInt32();
			buildTinderSp = r.ReadInt32();
			buildTinderSpMax = r.ReadInt32();
			buildTinderCount = r.ReadInt32();
			buildTinderTriggerMinTick = r.ReadInt32();
			buildTinderTriggerKeyTick = r.ReadInt32();
			buildTinderTriggerProbability = r.ReadSingle();
		}
	}

	public void LogicTick(EnemyDFHiveSystem hive)
	{
		ref EnemyBuilderComponent reference = ref hive.builders.buffer[builderId];
		if (reference.state >= 3)
		{
			bool flag = false;
			if (hive.idleRelayCount < hive.relayDocks.Length)
			{
				// The test is strictly greater, so a builder holding exactly the step cost does
				// not advance.
				if (reference.matter > buildRelaySpMatter && reference.energy > buildRelaySpEnergy)
				{
					reference.matter -= buildRelaySpMatter;
					reference.energy -= buildRelaySpEnergy;
					buildRelaySp++;
					flag = true;
					hive.matterConsumeStat += buildRelaySpMatter;
				}
				if (buildRelaySp >= buildRelaySpMax)
				{
					buildRelaySp = 0;
					// Each core owns six relay slots: core 2 with buildRelayCount 7 queues slot
					// 2×6 + 7%6 = 13.
					hive.AddRelayDeferred(coreIndex * 6 + buildRelayCount % 6);
					buildRelayCount++;
				}
			}
			if (hive.ticks >= buildTinderTriggerMinTick && hive.idleTinderCount < hive.tinderDocks.Length && (double)reference.matter >= (double)reference.maxMatter * 0.75 && (double)reference.energy >= (double)reference.maxEnergy * 0.5)
			{
				// After a tinder has started (buildTinderSp above 0), it advances on each
				// qualifying tick. Otherwise a roll on every buildTinderTriggerKeyTick-th tick can
				// start it.
				if (buildTinderSp > 0)
				{
					if (reference.matter > buildTinderSpMatter && reference.energy > buildTinderSpEnergy)
					{
						reference.matter -= buildTinderSpMatter;
						reference.energy -= buildTinderSpEnergy;
						buildTinderSp++;
						flag = true;
						hive.matterConsumeStat += buildTinderSpMatter;
					}
					if (buildTinderSp >= buildTinderSpMax)
					{
						buildTinderSp = 0;
						// buildTinderCount % 1 is always 0, so the tinder is queued at coreIndex.
						hive.AddTinderDeferred(coreIndex + buildTinderCount % 1);
						buildTinderCount++;
					}
				}
				else if (hive.ticks % buildTinderTriggerKeyTick == 0 && (float)RandomTable.Integer(ref hive.rtseed, 10000) < buildTinderTriggerProbability * 10000f - 0.5f)
				{
					// This first step starts a tinder once the roll passes. The threshold is
					// p×10000 - 0.5, so a probability of 0.02 gives 199.5.
					reference.matter -= buildTinderSpMatter;
					reference.energy -= buildTinderSpEnergy;
					buildTinderSp++;
					flag = true;
					hive.matterConsumeStat += buildTinderSpMatter;
				}
			}
			// State 4 if any step was paid this tick, otherwise 3.
			reference.state = (flag ? 4 : 3);
		}
	}

	public static void LogicTickVirtual(EnemyDFHiveSystem hive, int coreIndex)
	{
		// Build constants come from the prefab at model index 273, and nothing happens until
		// hive.ticks passes its enemySpMax.
		PrefabDesc prefabDesc = SpaceSector.PrefabDescByModelIndex[273];
		ref GrowthPattern_DFSpace.Builder reference = ref hive.pbuilders[hive.coreDocks[coreIndex].builderIndex];
		if (hive.ticks <= prefabDesc.enemySpMax)
		{
			return;
		}
		if (hive.idleRelayCount < hive.relayDocks.Length)
		{
			// Relay progress follows the tick count, one step per tick, and matter is counted in
			// the stat without any stock being reduced. With dfsCoreBuildRelaySpMax 600, 1200
			// ticks past the start queues slot coreIndex×6 + 2.
			int num = hive.ticks - prefabDesc.enemySpMax;
			hive.matterConsumeStat += prefabDesc.dfsCoreBuildRelaySpMatter;
			if (num % prefabDesc.dfsCoreBuildRelaySpMax == 0)
			{
				int num2 = num / prefabDesc.dfsCoreBuildRelaySpMax;
				hive.AddRelayDeferred(coreIndex * 6 + num2 % 6);
			}
		}
		if (hive.ticks >= prefabDesc.dfsCoreBuildTinderTriggerMinTick && hive.idleTinderCount < hive.tinderDocks.Length)
		{
			// savedWorkProgress plays the part that buildTinderSp plays in LogicTick.
			if (reference.savedWorkProgress > 0)
			{
				reference.savedWorkProgress++;
				hive.matterConsumeStat += prefabDesc.dfsCoreBuildTinderSpMatter;
				if (reference.savedWorkProgress >= prefabDesc.dfsCoreBuildTinderSpMax)
				{
					reference.savedWorkProgress = 0;
					hive.AddTinderDeferred(coreIndex);
				}
			}
			else if (hive.ticks % prefabDesc.dfsCoreBuildTinderTriggerKeyTick == 0 && (float)RandomTable.Integer(ref hive.rtseed, 10000) < prefabDesc.dfsCoreBuildTinderTriggerProbability * 10000f - 0.5f)
			{
				reference.savedWorkProgress++;
				hive.matterConsumeStat += prefabDesc.dfsCoreBuildTinderSpMatter;
			}
		}
	}

	public void DebugGUI(EnemyDFHiveSystem hive)
	{
		GUILayout.Space(6f);
		GUILayout.BeginHorizontal();
		GUILayout.Label("Core Info", GUILayout.Width(100f));
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label("Core Id", GUILayout.Width(100f));
		GUILayout.Label(id.ToString());
		GUILayout.EndHorizontal();
		// Progress rows are shown only while a build is under way.
		if (buildRelaySp > 0)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label("Build Relay", GUILayout.Width(130f));
			GUILayout.Label($"{buildRelaySp}/{buildRelaySpMax}");
			GUILayout.EndHorizontal();
		}
		if (buildTinderSp > 0)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label("Build Tinder", GUILayout.Width(130f));
			GUILayout.Label($"{buildTinderSp}/{buildTinderSpMax}");
			GUILayout.EndHorizontal();
		}
		ref EnemyBuilderComponent reference = ref hive.builders.buffer[builderId];
		GUILayout.BeginHorizontal();
		GUILayout.Label("Matter", GUILayout.Width(80f));
		GUILayout.Label($"{reference.matter}/{reference.maxMatter}");
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label("Energy", GUILayout.Width(80f));
		GUILayout.Label($"{reference.energy}/{reference.maxEnergy}");
		GUILayout.EndHorizontal();
	}
}
