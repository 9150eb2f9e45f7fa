/*
 * Models one ground enemy base as a poolable record that ties its own enemy entry, builder, relay,
 * hive and ruin to three unit formations, an evolve/threat block, a hatred list and a small stack
 * of incoming skills. LogicTick runs each tick: it steps the turbo timer, sinks or lifts the
 * base's collider chain as the builder is destroyed or rebuilt, books matter and energy, and feeds
 * player and craft hatred. UpdateFactoryThreat builds threat from nearby power networks and the
 * player; when threat reaches its maximum it picks a target and calls LaunchAssault, which sends
 * formation units there. UpdateHatred and the UnderAttack overloads wake dormant formation ports
 * through groundSystem.ActivateUnit. InitFormations and InitIncomingSkills must run before these
 * methods, Reset frees that state again, and Import rebuilds it from a stream written by Export.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The pool uses the ID property and Reset; an id of 0 marks the slot as free, and Export writes
/// nothing past the header in that case.
/// </summary>
public class DFGBaseComponent : IPoolElement
{
	/// <summary>
	/// Export stores this as a ushort, so it must stay within 0..65535 to come back unchanged on
	/// Import.
	/// </summary>
	public int id;

	/// <summary>
	/// Index into groundSystem.factory.enemyPool for the base's own enemy record; its pos and
	/// colliderId drive range checks, collider moves and assault geometry.
	/// </summary>
	public int enemyId;

	public int builderId;

	/// <summary>
	/// GetRelay uses this together with hiveAstroId; either being 0 means there is no relay.
	/// </summary>
	public int relayId;

	public int relayEnemyId;

	public int hiveAstroId;

	/// <summary>
	/// Nonzero while a ruin belongs to the base; LogicTick removes the ruin and clears this once
	/// the builder has at least 1 sp.
	/// </summary>
	public int ruinId;

	public EnemyDFGroundSystem groundSystem;

	/// <summary>
	/// Growth-pattern slots; instBuilderId indexes groundSystem.builders.buffer, and a value of 0
	/// or less means the slot has no built instance.
	/// </summary>
	public GrowthPattern_DFGround.Builder[] pbuilders;

	/// <summary>
	/// Counts LogicTick calls; UpdateFactoryThreat uses it to pick nodes round-robin, to seed its
	/// random jitter and as the phase of its sine term.
	/// </summary>
	public int ticks;

	/// <summary>
	/// Countdown of ticks that still call ActiveAllUnit; UnderAttack() sets it to 6, and while it
	/// is positive the other UnderAttack overloads do nothing.
	/// </summary>
	public int activeTick;

	/// <summary>
	/// Positive means a turbo counting down, negative means a repress cooldown counting up to 0,
	/// and 0 means idle.
	/// </summary>
	public int turboTicks;

	/// <summary>
	/// Length of the cooldown that follows a turbo; LogicTick clears it as soon as turboTicks
	/// returns to 0.
	/// </summary>
	public int turboRepress;

	/// <summary>
	/// Index 0 holds the units counted as raiders and index 1 the rangers (protoId 8128 and 8129 in
	/// LaunchAssault); index 2 is never sent on assaults.
	/// </summary>
	public EnemyFormation[] forms;

	public EvolveData evolve;

	public HatredList hatred;

	/// <summary>
	/// Fixed 16-slot stack; only the first incomingSkillsCursor entries are live.
	/// </summary>
	public SKILLID[] incomingSkills;

	public int incomingSkillsCursor;

	/// <summary>
	/// Set by DetermineCurrentSensorRange; LogicTick uses it as the radius for craft hatred and as
	/// the base of the player check.
	/// </summary>
	public float currentSensorRange;

	public int currentIncomingAssaultingUnitCount;

	public Vector3 currentIncomingAssaultingUnitPos;

	public double currentClosetIncomingAssaultingUnitDist2;

	/// <summary>
	/// The ready counts are read here by UpdateFactoryThreat, but nothing in this class writes
	/// them.
	/// </summary>
	public int currentReadyUnitCount;

	public int currentReadyRaiderCount;

	public int currentReadyRangerCount;

	public int currentActivatedUnitCount;

	/// <summary>
	/// LogicTick zeroes both values every tick and then recomputes them, so they only cover the
	/// latest tick.
	/// </summary>
	public int currentMatterGen;

	public int currentEnergyUse;

	/// <summary>
	/// Counts ticks spent at 0 sp; the collider chain is pushed inward only while this is still 0,
	/// so the sink happens once per destruction.
	/// </summary>
	private int _destoryed_move;

	/// <summary>
	/// Distance each collider is moved along the planet radial when the base is destroyed or
	/// rebuilt; the two moves cancel each other.
	/// </summary>
	private const float kDestroyedMoveOffset = 9.5f;

	private const int kMaxActiveTick = 6;

	public const int kMaxSkillsCount = 16;

	/// <summary>
	/// Square of BASE_RADIUS: 11.25 × 11.25 = 126.5625.
	/// </summary>
	public const float BASE_SQR_RADIUS = 126.5625f;

	public const float BASE_RADIUS = 11.25f;

	public const int kBaseRuinModelIndex = 406;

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

	/// <summary>
	/// Accepts t only when no turbo is running or no repress is pending. A cooldown phase always
	/// has a nonzero repress, so it blocks new turbos, while a running turbo with zero repress can
	/// be overwritten.
	/// </summary>
	public void TrySetTurbo(int t)
	{
		if (turboTicks == 0 || turboRepress == 0)
		{
			turboTicks = t;
		}
	}

	/// <summary>
	/// Requires all three formations to be allocated.
	/// </summary>
	public int totalUnitCount => forms[0].unitCount + forms[1].unitCount + forms[2].unitCount;

	/// <summary>
	/// Counts pattern slots whose builder still occupies its own buffer slot (id equals the index),
	/// has full sp and has state 3 or higher.
	/// </summary>
	public int totalAvailableStructureCount
	{
		get
		{
			int num = 0;
			EnemyBuilderComponent[] buffer = groundSystem.builders.buffer;
			for (int i = 0; i < pbuilders.Length; i++)
			{
				int instBuilderId = pbuilders[i].instBuilderId;
				if (instBuilderId > 0 && buffer[instBuilderId].id == instBuilderId && buffer[instBuilderId].sp == buffer[instBuilderId].spMax && buffer[instBuilderId].state >= 3)
				{
					num++;
				}
			}
			return num;
		}
	}

	/// <summary>
	/// Tag 3 is the port value LaunchAssault writes for units it sends out; only formations 0 and 1
	/// are checked because only they launch assaults.
	/// </summary>
	public int totalAssaultingUnitCount => forms[0].UnitCountWithTag(3) + forms[1].UnitCountWithTag(3);

	public bool hasAssaultingUnit => forms[0].HasUnitWithTag(3) || forms[1].HasUnitWithTag(3);

	public int totalIncomingAssaultingUnitCount => currentIncomingAssaultingUnitCount;

	public bool hasIncomingAssaultingUnit => currentIncomingAssaultingUnitCount > 0;

	/// <summary>
	/// Same test as totalAvailableStructureCount, but skips slots marked isConn.
	/// </summary>
	public int totalAvailableBuildingCount
	{
		get
		{
			int num = 0;
			EnemyBuilderComponent[] buffer = groundSystem.builders.buffer;
			for (int i = 0; i < pbuilders.Length; i++)
			{
				if (!pbuilders[i].isConn)
				{
					int instBuilderId = pbuilders[i].instBuilderId;
					if (instBuilderId > 0 && buffer[instBuilderId].id == instBuilderId && buffer[instBuilderId].sp == buffer[instBuilderId].spMax && buffer[instBuilderId].state >= 3)
					{
						num++;
					}
				}
			}
			return num;
		}
	}

	/// <summary>
	/// Port counts are 72, 108 and 48, and units[] is read at indices 1..portCount. Import builds
	/// its own formations and does not call this.
	/// </summary>
	public void InitFormations()
	{
		forms = new EnemyFormation[3];
		forms[0] = new EnemyFormation();
		forms[1] = new EnemyFormation();
		forms[2] = new EnemyFormation();
		forms[0].SetPortCount(72);
		forms[1].SetPortCount(108);
		forms[2].SetPortCount(48);
	}

	public void InitIncomingSkills()
	{
		incomingSkills = new SKILLID[16];
		incomingSkillsCursor = 0;
	}

	/// <summary>
	/// Expects forms and incomingSkills to be allocated; each formation is freed before the
	/// references are dropped.
	/// </summary>
	public void Reset()
	{
		id = 0;
		enemyId = 0;
		builderId = 0;
		relayId = 0;
		relayEnemyId = 0;
		hiveAstroId = 0;
		ruinId = 0;
		groundSystem = null;
		pbuilders = null;
		ticks = 0;
		activeTick = 0;
		turboTicks = 0;
		turboRepress = 0;
		evolve.Reset();
		hatred.Reset();
		for (int i = 0; i < forms.Length; i++)
		{
			forms[i].Free();
			forms[i] = null;
		}
		forms = null;
		for (int j = 0; j < incomingSkills.Length; j++)
		{
			incomingSkills[j] = default(SKILLID);
		}
		incomingSkills = null;
		incomingSkillsCursor = 0;
	}

	/// <summary>
	/// Leading byte 1 is the format version that Import checks; fields are written in exactly the
	/// order Import reads them.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write((byte)1);
		w.Write((ushort)id);
		if (id <= 0)
		{
			return;
		}
		w.Write(enemyId);
		w.Write(builderId);
		w.Write(relayId);
		w.Write(relayEnemyId);
		w.Write(hiveAstroId);
		w.Write(ruinId);
		w.Write(ticks);
		w.Write(activeTick);
		w.Write(turboTicks);
		w.Write(turboRepress);
		forms[0].Export(w);
		forms[1].Export(w);
		forms[2].Export(w);
		evolve.Export(w);
		hatred.Export(w);
		// Only the live skills are written, each as an id followed by an int type.
		w.Write(incomingSkillsCursor);
		for (int i = 0; i < incomingSkillsCursor; i++)
		{
			w.Write(incomingSkills[i].id);
			w.Write((int)incomingSkills[i].type);
		}
		w.Write(pbuilders.Length);
		for (int j = 0; j < pbuilders.Length; j++)
		{
			pbuilders[j].Export(w);
		}
	}

	/// <summary>
	/// A version byte of 0 means an older stream with no activeTick and no skill list; those fields
	/// then keep their init or current values.
	/// </summary>
	public void Import(BinaryReader r)
	{
		int num = r.ReadByte();
		id = r.ReadUInt16();
		if (id <= 0)
		{
			return;
		}
		enemyId = r.ReadInt32();
		builderId = r.ReadInt32();
		relayId = r.ReadInt32();
		relayEnemyId = r.ReadInt32();
		hiveAstroId = r.ReadInt32();
		ruinId = r.ReadInt32();
		ticks = r.ReadInt32();
		if (num > 0)
		{
			activeTick = r.ReadInt32();
		}
		turboTicks = r.ReadInt32();
		turboRepress = r.ReadInt32();
		// New formations are always created here rather than reused, so call Reset first when
		// reloading a pooled instance.
		forms = new EnemyFormation[3];
		forms[0] = new EnemyFormation();
		forms[1] = new EnemyFormation();
		forms[2] = new EnemyFormation();
		forms[0].Import(r);
		forms[1].Import(r);
		forms[2].Import(r);
		evolve.Import(r);
		hatred.Import(r);
		InitIncomingSkills();
		if (num > 0)
		{
			// Entries past the 16-slot capacity are still read so the stream stays aligned for the
			// builder data. The cursor keeps the count from the stream, though.
			incomingSkillsCursor = r.ReadInt32();
			for (int i = 0; i < incomingSkillsCursor; i++)
			{
				if (i < 16)
				{
					incomingSkills[i].id = r.ReadInt32();
					incomingSkills[i].type = (ESkillType)r.ReadInt32();
				}
				else
				{
					r.ReadInt32();
					r.ReadInt32();
				}
			}
		}
		int num2 = r.ReadInt32();
		pbuilders = new GrowthPattern_DFGround.Builder[num2];
		for (int j = 0; j < num2; j++)
		{
			pbuilders[j].Import(r);
		}
	}

	/// <summary>
	/// Returns null unless both ids are set, the hive exists, and the relay in that slot still
	/// carries relayId, which rejects a slot that has been reused.
	/// </summary>
	public DFRelayComponent GetRelay()
	{
		if (relayId == 0)
		{
			return null;
		}
		if (hiveAstroId == 0)
		{
			return null;
		}
		EnemyDFHiveSystem hiveByAstroId = groundSystem.factory.sector.GetHiveByAstroId(hiveAstroId);
		if (hiveByAstroId != null)
		{
			DFRelayComponent dFRelayComponent = hiveByAstroId.relays[relayId];
			if (dFRelayComponent != null && dFRelayComponent.id == relayId)
			{
				return dFRelayComponent;
			}
		}
		return null;
	}

	/// <summary>
	/// Example: Normal with rank 20 gives 40 + 20 + 20/8 (integer, 2) = 62; Rampage with rank 0
	/// gives 62 + 20 = 82; Peaceful, Cautious or any other level falls to 0.8 and gives 52.
	/// </summary>
	public void DetermineCurrentSensorRange(EAggressiveLevel aggressiveLevel)
	{
		float num = 1f;
		switch (aggressiveLevel)
		{
		case EAggressiveLevel.Sharp:
			num = 1.25f;
			break;
		case EAggressiveLevel.Normal:
			num = 1f;
			break;
		case EAggressiveLevel.Rampage:
			num = 1.55f;
			break;
		default:
			num = 0.8f;
			break;
		}
		currentSensorRange = 40f * num + 20f + (float)(evolve.rank / 8);
	}

	public void LogicTick(ref EnemyBuilderComponent builder, EAggressiveLevel agglv, long gameTick)
	{
		PlanetFactory factory = groundSystem.factory;
		PlanetData planet = groundSystem.planet;
		// Turbo cycle example: turboTicks 60 and turboRepress 30 count down to 0, flip to -30,
		// count back up to 0, and then the repress is cleared.
		ticks++;
		if (turboTicks > 0)
		{
			turboTicks--;
			if (turboTicks == 0)
			{
				turboTicks = -turboRepress;
			}
		}
		else if (turboTicks < 0)
		{
			turboTicks++;
		}
		if (turboTicks == 0)
		{
			turboRepress = 0;
		}
		// With the builder destroyed, the collider chain is walked via link until id 0 and each
		// collider is moved 9.5 toward the planet centre, on the first such tick only.
		if (builder.sp == 0)
		{
			PlanetPhysics physics = planet.physics;
			if (physics != null)
			{
				ref EnemyData[] enemyPool = ref factory.enemyPool;
				_ = (VectorLF3)enemyPool[enemyId].pos;
				int num = enemyPool[enemyId].colliderId;
				ref ColliderData colliderDataRef = ref physics.GetColliderDataRef(num);
				Vector3 vector = -colliderDataRef.pos.normalized;
				while (num != 0 && _destoryed_move < 1)
				{
					colliderDataRef.pos += vector * 9.5f;
					num = colliderDataRef.link;
					colliderDataRef = ref physics.GetColliderDataRef(num);
				}
				if (_destoryed_move < 1)
				{
					physics.SetPlanetPhysicsColliderDirty();
				}
				_destoryed_move++;
			}
			// The counter is reset when physics is missing or this is not the local planet, so the
			// sink is applied again once physics exists.
			if (physics == null || planet != GameMain.data.localPlanet)
			{
				_destoryed_move = 0;
			}
		}
		// A builder below full sp cannot operate, so its state is forced to 0 until it is complete
		// again.
		if (builder.sp < builder.spMax)
		{
			builder.state = 0;
			// On rebuild the ruin is removed and each collider is moved 9.5 outward along its own
			// radial, undoing the earlier sink.
			if (ruinId != 0 && builder.sp >= 1)
			{
				factory.RemoveRuinWithComponet(ruinId);
				ruinId = 0;
				PlanetPhysics physics2 = planet.physics;
				if (physics2 != null)
				{
					ref EnemyData[] enemyPool2 = ref factory.enemyPool;
					_ = (VectorLF3)enemyPool2[enemyId].pos;
					int num2 = enemyPool2[enemyId].colliderId;
					ref ColliderData colliderDataRef2 = ref physics2.GetColliderDataRef(num2);
					Vector3 normalized = colliderDataRef2.pos.normalized;
					while (num2 != 0)
					{
						colliderDataRef2.pos += normalized * 9.5f;
						num2 = colliderDataRef2.link;
						colliderDataRef2 = ref physics2.GetColliderDataRef(num2);
					}
					_destoryed_move = 0;
					physics2.SetPlanetPhysicsColliderDirty();
				}
			}
		}
		currentMatterGen = 0;
		currentEnergyUse = 0;
		// State 3 or higher counts as complete; 4 marks it as producing this tick.
		if (builder.state >= 3)
		{
			builder.state = 4;
			currentMatterGen += builder.genMatter;
			currentEnergyUse += builder.workEnergy;
			// A burst runs in the last two turbo ticks or when threat is full. It adds up to 9
			// extra cycles, limited by free matter space and by energy at double cost. Example:
			// gen 10, room 60 gives 6; energy 500 over (20·2) gives 12; 6 cycles add 60 matter and
			// use 240 energy.
			if ((turboTicks > 0 && turboTicks < 3) || evolve.threat >= evolve.maxThreat)
			{
				if (builder.genMatter > 0)
				{
					int num3 = (builder.maxMatter - builder.matter) / builder.genMatter;
					int num4 = builder.energy / (builder.workEnergy * 2);
					int num5 = ((num3 < num4) ? num3 : num4);
					num5 = ((num5 < 9) ? num5 : 9);
					builder.matter += builder.genMatter * num5;
					builder.energy -= builder.workEnergy * num5 * 2;
					currentMatterGen += builder.genMatter * num5;
					currentEnergyUse += builder.workEnergy * num5 * 2;
				}
			}
		}
		// Hatred upkeep starts above Peaceful, but new player or craft hatred is added only above
		// Cautious (flag).
		if (agglv > EAggressiveLevel.Peaceful)
		{
			ref VectorLF3 pos = ref factory.enemyPool[enemyId].pos;
			bool flag = agglv > EAggressiveLevel.Cautious;
			int value = 0;
			float num6 = 1f;
			switch (agglv)
			{
			case EAggressiveLevel.Sharp:
				num6 = 1.25f;
				value = 180000;
				break;
			case EAggressiveLevel.Normal:
				num6 = 1f;
				value = 108000;
				break;
			case EAggressiveLevel.Rampage:
				num6 = 1.55f;
				value = 288000;
				break;
			default:
				num6 = 0.8f;
				break;
			}
			float f = currentSensorRange;
			// The player test reaches 70% of the player's shield radius past the sensor range, so
			// the player is noticed before crafts would be.
			float num7 = f + factory.skillSystem.playerEnergyShieldRadius * 0.7f;
			float num8 = f * f;
			float num9 = num7 * num7;
			bool flag2 = false;
			ref HatredTarget reference = ref hatred.max;
			Vector3 vector = groundSystem.local_player_pos;
			float num10 = vector.x - (float)pos.x;
			float num11 = vector.y - (float)pos.y;
			float num12 = vector.z - (float)pos.z;
			float num13 = num10 * num10 + num11 * num11 + num12 * num12;
			if (num13 < num9)
			{
				if (groundSystem.local_player_exist_alive && flag)
				{
					float num14 = Mathf.Sqrt(num13);
					// Falls off linearly from full strength at 19 or less to 0 at num7. Example:
					// Normal, num7 69, distance 44 gives (44−19)/(69−19) = 0.5, so 4000.
					float num15 = (1f - Mathf.Clamp01((num14 - 19f) / (num7 - 19f))) * 8000f * num6 * num6;
					hatred.HateTarget(ETargetType.Player, 1, (int)num15, value, EHatredOperation.Add);
				}
			}
			else
			{
				// With the player out of range, only the first Player slot found is cut to two
				// thirds; the division happens first, so 10 becomes 3·2 = 6.
				for (int i = 0; i < 8; i++)
				{
					if (i == 0)
					{
						reference = ref hatred.max;
					}
					else if (i == 1)
					{
						reference = ref hatred.h1;
					}
					else if (i == 2)
					{
						reference = ref hatred.h2;
					}
					else if (i == 3)
					{
						reference = ref hatred.h3;
					}
					else if (i == 4)
					{
						reference = ref hatred.h4;
					}
					else if (i == 5)
					{
						reference = ref hatred.h5;
					}
					else if (i == 6)
					{
						reference = ref hatred.h6;
					}
					else
					{
						if (i != 7)
						{
							continue;
						}
						reference = ref hatred.min;
					}
					if (reference.target != 0 && reference.targetType == ETargetType.Player)
					{
						reference.value /= 3;
						reference.value *= 2;
						flag2 = true;
						break;
					}
				}
			}
			CraftData[] craftPool = factory.craftPool;
			// The eight hatred slots run in order max, h1..h6, min. A dynamic craft outside the
			// sensor range f is dropped from the list.
			for (int j = 0; j < 8; j++)
			{
				if (j == 0)
				{
					reference = ref hatred.max;
				}
				else if (j == 1)
				{
					reference = ref hatred.h1;
				}
				else if (j == 2)
				{
					reference = ref hatred.h2;
				}
				else if (j == 3)
				{
					reference = ref hatred.h3;
				}
				else if (j == 4)
				{
					reference = ref hatred.h4;
				}
				else if (j == 5)
				{
					reference = ref hatred.h5;
				}
				else if (j == 6)
				{
					reference = ref hatred.h6;
				}
				else
				{
					if (j != 7)
					{
						continue;
					}
					reference = ref hatred.min;
				}
				if (reference.target != 0 && reference.targetType == ETargetType.Craft)
				{
					ref CraftData reference2 = ref craftPool[reference.objectId];
					if (reference2.dynamic)
					{
						num10 = (float)(reference2.pos.x - pos.x);
						num11 = (float)(reference2.pos.y - pos.y);
						num12 = (float)(reference2.pos.z - pos.z);
						num13 = num10 * num10 + num11 * num11 + num12 * num12;
						if (!(num13 < num8))
						{
							reference.target = 0;
							reference.value = 0;
							flag2 = true;
						}
					}
				}
			}
			// Arrange runs only if a slot value changed, to restore the list's order.
			if (flag2)
			{
				hatred.Arrange();
			}
			if (flag)
			{
				HashSystem hashSystemDynamic = factory.hashSystemDynamic;
				int[] hashPool = hashSystemDynamic.hashPool;
				int[] bucketOffsets = hashSystemDynamic.bucketOffsets;
				hashSystemDynamic.GetBucketIdxesInArea((Vector3)pos, f);
				int activeBucketsCount = hashSystemDynamic.activeBucketsCount;
				for (int k = 0; k < activeBucketsCount; k++)
				{
					int num16 = hashSystemDynamic.activeBuckets[k];
					int num17 = bucketOffsets[num16];
					int num18 = hashSystemDynamic.bucketCursors[num16];
					for (int l = 0; l < num18; l++)
					{
						int num19 = num17 + l;
						int num20 = hashPool[num19];
						// Hash entries carry a type in the top 4 bits (6 for crafts) and the craft
						// id in the low 28 bits. Stale ids and invincible crafts are skipped.
						if (num20 == 0 || num20 >> 28 != 6)
						{
							continue;
						}
						int num21 = num20 & 0xFFFFFFF;
						ref CraftData reference3 = ref craftPool[num21];
						if (reference3.id != num21 || reference3.isInvincible)
						{
							continue;
						}
						VectorLF3 vectorLF = reference3.pos - pos;
						num13 = (float)vectorLF.sqrMagnitude;
						if (num13 < num8)
						{
							float num22 = Mathf.Sqrt(num13);
							// Same falloff as the player check but over f with a 12000 base,
							// scaled by the square of the aggression factor.
							float num23 = (1f - Mathf.Clamp01((num22 - 19f) / (f - 19f))) * 12000f * num6 * num6;
							hatred.HateTarget(EObjectType.Craft, num21, (int)num23, value, EHatredOperation.Add);
						}
					}
				}
				// Clears the active bucket list filled by GetBucketIdxesInArea so the shared hash
				// system starts clean for the next query.
				hashSystemDynamic.ClearActiveBuckets();
			}
		}
		// Each tick of the countdown wakes every dormant unit again; a negative value is clamped
		// back to 0.
		if (activeTick > 0)
		{
			activeTick--;
			ActiveAllUnit(gameTick);
		}
		if (activeTick < 0)
		{
			activeTick = 0;
		}
		// While skills are pending, formation 2's dormant units are woken, unless the activeTick
		// countdown is already running.
		if (incomingSkillsCursor > 0)
		{
			UnderAttack(2);
		}
	}

	public void UpdateFactoryThreat(ref EnemyBuilderComponent builder, EAggressiveLevel agglv, float power_threat_factor, float player_threat, int assaulting_base_cnt)
	{
		// No threat is built at Cautious or below.
		if (agglv <= EAggressiveLevel.Cautious)
		{
			return;
		}
		// During a wave, waveTicks keeps counting while any assaulting unit remains and returns to
		// 0 once none do; no threat is gained in either case.
		if (evolve.waveTicks > 0)
		{
			if (hasAssaultingUnit)
			{
				evolve.waveTicks++;
			}
			else
			{
				evolve.waveTicks = 0;
			}
			return;
		}
		PlanetFactory factory = groundSystem.factory;
		int seed = factory.planet.seed;
		PowerSystem powerSystem = factory.powerSystem;
		ref EnemyData reference = ref factory.enemyPool[enemyId];
		float num = (float)reference.pos.x;
		float num2 = (float)reference.pos.y;
		float num3 = (float)reference.pos.z;
		double num4 = 0.0;
		if (evolve.waveTicks == 0 && powerSystem.nodeCount > 0)
		{
			int num5 = ticks;
			for (int i = 1; i < powerSystem.netCursor; i++)
			{
				PowerNetwork powerNetwork = powerSystem.netPool[i];
				if (powerNetwork == null || powerNetwork.id != i)
				{
					continue;
				}
				// Power strength is served plus export plus a twentieth of capacity. With x =
				// E/200000 the curve is x² + x^1.35·(1−x) below 1 and ln x + 1 above, then divided
				// by 3. Example: x = 1 gives 1/3.
				long num6 = powerNetwork.energyServed + powerNetwork.energyExport + powerNetwork.energyCapacity / 20;
				int count = powerNetwork.nodes.Count;
				if (count <= 0 || num6 <= 0)
				{
					continue;
				}
				double num7 = (double)num6 / 200000.0;
				double num8 = ((num7 < 1.0) ? (num7 * num7 + Math.Pow(num7, 1.35) * (1.0 - num7)) : (Math.Log(num7) + 1.0));
				num8 /= 3.0;
				// Only one node per network is sampled each call, chosen round-robin by ticks.
				PowerNetworkStructures.Node node = powerNetwork.nodes[num5 % count];
				float num9 = (float)node.x - num;
				float num10 = (float)node.y - num2;
				float num11 = (float)node.z - num3;
				// Distance weight 200000/(d² + 120000) gives about 1.67 at distance 0 and halves
				// at d² = 280000.
				float num12 = 200000f / (num9 * num9 + num10 * num10 + num11 * num11 + 120000f);
				num4 += num8 * (double)num12;
			}
		}
		if (player_threat > 0f)
		{
			// Player pressure uses the same distance weight, scaled by 0.0004.
			double num13 = (reference.pos - groundSystem.local_player_pos_lf).sqrMagnitude;
			double num14 = 200000.0 / (num13 + 120000.0);
			double num15 = (double)player_threat * num14 * 0.0004;
			num4 += num15;
		}
		if (num4 > 0.0 || evolve.threat > 0)
		{
			if (forms[0].HasUnitWithTag(1) || forms[1].HasUnitWithTag(1) || currentReadyUnitCount > 0)
			{
				// Threat grows only while units are ready. The gain factor is 320 ± 40, varying
				// slowly with ticks and offset by id and seed, then divided by 1 + 3n² for n
				// assaulting bases, so n = 1 quarters it.
				double num16 = 320.0 + 40.0 * Math.Sin((double)ticks * 0.0005 + (double)id * 1.91 + (double)seed);
				num16 /= (double)(1 + assaulting_base_cnt * assaulting_base_cnt * 3);
				num4 *= num16;
				num4 *= (double)power_threat_factor;
				// A random term scaled by 0.001 is added before truncation to int, so small gains
				// still sometimes count.
				evolve.threat += (int)(num4 + (double)RandomTable.Integer(ref groundSystem.rtseed, 1000) * 0.001);
			}
			else
			{
				// With no ready units, threat decays by about 1.7% per call.
				evolve.threat = (int)((double)evolve.threat * 0.9834);
			}
			// An incomplete builder sheds 15% plus 1000 threat per call, but never goes below 0.
			if (builder.state < 3)
			{
				evolve.threat = (int)((double)evolve.threat * 0.85);
				evolve.threat -= 1000;
				if (evolve.threat < 0)
				{
					evolve.threat = 0;
				}
			}
		}
		if (evolve.threat >= evolve.maxThreat)
		{
			evolve.threat = evolve.maxThreat;
			// Wave sizes come from the wave count. Raiders are capped by formation 0's supply
			// (never below 12) and rangers by formation 1's supply.
			EvolveData.GetGoundAssaultCountByWaves(evolve.waves, agglv, out var raiders, out var rangers, out var raiderPorts, out var rangerPorts);
			int num17 = forms[0].supply;
			if (num17 < 12)
			{
				num17 = 12;
			}
			int num18 = forms[1].supply;
			if (raiders > num17)
			{
				raiders = num17;
			}
			if (rangers > num18)
			{
				rangers = num18;
			}
			bool flag = true;
			// The first three waves need every missing raider available in formation; later waves
			// need only a sixth of each group, so launches start with partly filled formations.
			if (evolve.waves < 3)
			{
				int num19 = raiders - currentReadyRaiderCount;
				if (num19 > 0 && !forms[0].TestUnitCountEnoughInForm(num19))
				{
					flag = false;
				}
			}
			else
			{
				int num20 = raiders / 6 - currentReadyRaiderCount;
				int num21 = rangers / 6 - currentReadyRangerCount;
				if ((num20 > 0 && !forms[0].TestUnitCountEnoughInForm(num20)) || (num21 > 0 && !forms[1].TestUnitCountEnoughInForm(num21)))
				{
					flag = false;
				}
			}
			turboTicks = 60;
			turboRepress = 0;
			evolve.waveAsmTicks++;
			// After 120 calls at full threat without a launch, threat and the assembly timer are
			// reset.
			if (evolve.waveAsmTicks >= 120)
			{
				evolve.threat = 0;
				evolve.threatshr = 0;
				evolve.waveAsmTicks = 0;
			}
			if (flag)
			{
				_ = powerSystem.nodeCursor;
				PowerNodeComponent[] nodePool = powerSystem.nodePool;
				EntityData[] entityPool = factory.entityPool;
				double num22 = 0.0;
				Vector3 zero = Vector3.zero;
				float num23 = 0f;
				float num24 = 0f;
				float num25 = 0f;
				uint num26 = (uint)ticks;
				int num27;
				for (int j = 1; j < powerSystem.netCursor; j++)
				{
					PowerNetwork powerNetwork2 = powerSystem.netPool[j];
					if (powerNetwork2 == null || powerNetwork2.id != j)
					{
						continue;
					}
					long num28 = powerNetwork2.energyServed + powerNetwork2.energyExport + powerNetwork2.energyCapacity / 20;
					if (powerNetwork2.nodes.Count <= 0 || num28 <= 0)
					{
						continue;
					}
					double num29 = (double)num28 / 200000.0;
					double num30 = ((num29 < 1.0) ? (num29 * num29 + Math.Pow(num29, 1.35) * (1.0 - num29)) : (Math.Log(num29) + 1.0));
					num30 /= 3.0;
					// Only nodes with consumers, a generator, an accumulator or an exchanger
					// compete. The first matching case in the chain sets the multiplier, so a busy
					// node (more than 10 consumers) ignores its generator.
					foreach (PowerNetworkStructures.Node node2 in powerNetwork2.nodes)
					{
						num27 = node2.consumers.Count;
						if (num27 <= 0 && node2.genId <= 0 && node2.accId <= 0 && node2.excId <= 0)
						{
							continue;
						}
						num23 = (float)node2.x - num;
						num24 = (float)node2.y - num2;
						num25 = (float)node2.z - num3;
						float num31 = 200000f / (num23 * num23 + num24 * num24 + num25 * num25 + 120000f);
						double num32 = num30 * (double)num31;
						if (num27 > 10)
						{
							num32 *= 1.6 + (double)num27 * 0.02;
						}
						else if (node2.genId > 0)
						{
							num32 *= 1.9;
						}
						else if (node2.excId > 0)
						{
							num32 *= 2.1;
						}
						else if (node2.accId > 0)
						{
							num32 *= 1.4;
						}
						// A multiplicative congruential step (×48271 modulo 2147483647) seeded
						// from ticks adds a jitter factor between 0.85 and 1.15 for each node.
						num26 = (uint)(((ulong)((num26 % 2147483646u + 1u) * 48271L) % 2147483647uL) - 1);
						double num33 = (double)num26 / 2147483646.0 * 0.3;
						num32 *= 0.85 + num33;
						if (num32 > num22)
						{
							num22 = num32;
							zero.x = num23;
							zero.y = num24;
							zero.z = num25;
						}
					}
				}
				BeaconComponent[] buffer = factory.defenseSystem.beacons.buffer;
				num27 = factory.defenseSystem.beacons.cursor;
				for (int k = 1; k < num27; k++)
				{
					// Beacons on networks served at 10% or more score a flat 10 times the distance
					// weight and can outrank power nodes.
					if (buffer[k].id == k && powerSystem.networkServes[nodePool[buffer[k].pnId].networkId] >= 0.1f)
					{
						int entityId = buffer[k].entityId;
						num23 = entityPool[entityId].pos.x - num;
						num24 = entityPool[entityId].pos.y - num2;
						num25 = entityPool[entityId].pos.z - num3;
						float num34 = 200000f / (num23 * num23 + num24 * num24 + num25 * num25 + 120000f);
						double num35 = 10f * num34;
						if (num35 > num22)
						{
							num22 = num35;
							zero.x = num23;
							zero.y = num24;
							zero.z = num25;
						}
					}
				}
				// With no scored target, a grounded living player is used instead, and every unit
				// gets a port target.
				if (num22 == 0.0 && groundSystem.local_player_grounded_alive)
				{
					num22 = 10.0;
					Vector3 vector = groundSystem.local_player_pos;
					zero = new Vector3(vector.x - num, vector.y - num2, vector.z - num3);
					raiderPorts = raiders;
					rangerPorts = rangers;
				}
				if (num22 > 0.0)
				{
					// The target is pushed 50 further along the base-to-target direction.
					zero += zero.normalized * 50f;
					Vector3 tarPos = new Vector3((float)num + zero.x, (float)num2 + zero.y, (float)num3 + zero.z);
					// Per-unit threat is 4/5 of an even share. Example: maxThreat 10000 and 10
					// units give 800 each; the remaining 2000 is taken off first. Waves 0–2 use 1
					// per unit.
					int num36 = evolve.maxThreat / (raiders + rangers) * 4 / 5;
					if (evolve.waves < 3)
					{
						num36 = 1;
					}
					int num37 = evolve.maxThreat - num36 * (raiders + rangers);
					evolve.threat -= num37;
					LaunchAssault(tarPos, 30f, raiders, rangers, raiderPorts, rangerPorts, num36);
					evolve.threat = 0;
					evolve.threatshr = 0;
					// LaunchAssault has already incremented waves, so the new maximum belongs to
					// the next wave.
					evolve.maxThreat = EvolveData.GetGroundThreatMaxByWaves(evolve.waves, agglv);
					return;
				}
			}
		}
		else
		{
			evolve.waveAsmTicks = 0;
		}
	}

	/// <summary>
	/// Spends hatred.max in hatredTake chunks, up to maxDispatch units. Each dispatch re-Arranges,
	/// so max may switch targets. Example: value 250 with take 100 allows two dispatches and leaves
	/// 50.
	/// </summary>
	public void UpdateHatred(long gameTick, int hatredTake, int maxDispatch)
	{
		ref EnemyUnitComponent[] buffer = ref groundSystem.units.buffer;
		int cursor = groundSystem.units.cursor;
		if (hatred.max.value < hatredTake)
		{
			return;
		}
		for (int i = 1; i < cursor; i++)
		{
			if (maxDispatch <= 0 || hatred.max.value < hatredTake)
			{
				return;
			}
			if (buffer[i].id == i && buffer[i].baseId == id)
			{
				if (buffer[i].behavior == EEnemyBehavior.KeepForm)
				{
					buffer[i].hatred.HateTarget(hatred.max.objectType, hatred.max.objectId, hatredTake, hatredTake, EHatredOperation.Set);
					buffer[i].behavior = EEnemyBehavior.SeekForm;
					hatred.max.value -= hatredTake;
					hatred.Arrange();
					maxDispatch--;
				}
				else if (buffer[i].behavior == EEnemyBehavior.Engage && buffer[i].hatred.max.objectId == hatred.max.objectId && buffer[i].hatred.max.value < hatredTake)
				{
					buffer[i].hatred.max.value = hatredTake;
				}
			}
		}
		// Dormant ports (value 1) are activated next; the break leaves only the current formation,
		// and the next one checks again.
		for (int j = 0; j < 3; j++)
		{
			for (int portCount = forms[j].portCount, k = 1; k <= portCount; k++)
			{
				if (forms[j].units[k] != 1)
				{
					continue;
				}
				if (maxDispatch <= 0 || hatred.max.value < hatredTake)
				{
					break;
				}
				int num = groundSystem.ActivateUnit(id, j, k, gameTick);
				if (num > 0)
				{
					buffer[num].hatred.HateTarget(hatred.max.objectType, hatred.max.objectId, hatredTake, hatredTake, EHatredOperation.Set);
					buffer[num].behavior = EEnemyBehavior.SeekForm;
					hatred.max.value -= hatredTake;
					hatred.Arrange();
					maxDispatch--;
				}
			}
		}
	}

	/// <summary>
	/// Clears hatred slots whose entity or craft is gone, whose craft became invincible, or whose
	/// target is the dead player. The list is not re-Arranged here.
	/// </summary>
	public void PostGameTick(PlanetFactory factory, Player player)
	{
		EntityData[] entityPool = factory.entityPool;
		CraftData[] craftPool = factory.craftPool;
		ref HatredTarget target = ref hatred.max;
		for (int i = 0; i < 8; i++)
		{
			if (i == 0)
			{
				target = ref hatred.max;
			}
			else if (i == 1)
			{
				target = ref hatred.h1;
			}
			else if (i == 2)
			{
				target = ref hatred.h2;
			}
			else if (i == 3)
			{
				target = ref hatred.h3;
			}
			else if (i == 4)
			{
				target = ref hatred.h4;
			}
			else if (i == 5)
			{
				target = ref hatred.h5;
			}
			else if (i == 6)
			{
				target = ref hatred.h6;
			}
			else
			{
				if (i != 7)
				{
					continue;
				}
				target = ref hatred.min;
			}
			if (target.target != 0)
			{
				if (target.targetType == ETargetType.Entity && entityPool[target.objectId].id == 0)
				{
					target.target = 0;
					target.value = 0;
				}
				if (target.targetType == ETargetType.Craft && (craftPool[target.objectId].id == 0 || craftPool[target.objectId].isInvincible))
				{
					target.target = 0;
					target.value = 0;
				}
				if (target.targetType == ETargetType.Player && !player.isAlive)
				{
					target.target = 0;
					target.value = 0;
				}
			}
		}
	}

	public void UnderAttack(Vector3 center, float radius, int setStateTick = 120)
	{
		if (activeTick > 0)
		{
			return;
		}
		EnemyData inObj = default(EnemyData);
		PlanetData planet = groundSystem.planet;
		long num = GameMain.gameTick;
		// The formation phase is (seed + gameTick) mod 151200, so the slot positions computed here
		// match the current formation layout.
		int num2 = (int)((long)(planet.seed + num) % 151200);
		ref EnemyData reference = ref groundSystem.factory.enemyPool[enemyId];
		float realRadius = planet.realRadius;
		VectorLF3 outLPos = VectorLF3.zero;
		Vector3 inBaseForward = Vector3.zero;
		Quaternion inRot = Quaternion.identity;
		float x = center.x;
		float y = center.y;
		float z = center.z;
		float num3 = radius * radius;
		for (int i = 0; i < forms.Length; i++)
		{
			EnemyFormation enemyFormation = forms[i];
			for (int j = 1; j <= enemyFormation.portCount; j++)
			{
				if (enemyFormation.units[j] != 1)
				{
					continue;
				}
				// Builds a temporary EnemyData for port j of formation i and asks Formation for
				// that port's position, so only ports inside the radius are woken.
				inObj.protoId = (short)(i + 8128);
				inObj.owner = (short)id;
				inObj.port = (short)j;
				inObj.Formation(num2, ref reference, realRadius, ref outLPos, ref inRot, ref inBaseForward);
				float num4 = (float)outLPos.x - x;
				float num5 = (float)outLPos.y - y;
				float num6 = (float)outLPos.z - z;
				if (num4 * num4 + num5 * num5 + num6 * num6 < num3)
				{
					int num7 = groundSystem.ActivateUnit(id, i, j, num);
					if (num7 > 0)
					{
						ref EnemyUnitComponent reference2 = ref groundSystem.units.buffer[num7];
						reference2.behavior = EEnemyBehavior.KeepForm;
						reference2.stateTick = setStateTick;
					}
				}
			}
		}
	}

	public void UnderAttack(int formId)
	{
		if (activeTick > 0)
		{
			return;
		}
		long gameTick = GameMain.gameTick;
		EnemyFormation enemyFormation = forms[formId];
		for (int i = 1; i <= enemyFormation.portCount; i++)
		{
			if (enemyFormation.units[i] == 1)
			{
				int num = groundSystem.ActivateUnit(id, formId, i, gameTick);
				if (num > 0)
				{
					ref EnemyUnitComponent reference = ref groundSystem.units.buffer[num];
					reference.behavior = EEnemyBehavior.KeepForm;
					reference.stateTick = 120;
				}
			}
		}
	}

	public void UnderAttack()
	{
		// LogicTick then calls ActiveAllUnit on each of the next six ticks.
		activeTick = 6;
	}

	public void ActiveAllUnit(long gameTick)
	{
		ref EnemyUnitComponent[] buffer = ref groundSystem.units.buffer;
		int cursor = groundSystem.units.cursor;
		// Units of this base other than Initial or Defense get stateTick 60; then every dormant
		// port is activated in KeepForm.
		for (int i = 1; i < cursor; i++)
		{
			if (buffer[i].baseId != id)
			{
				continue;
			}
			switch (buffer[i].behavior)
			{
			case EEnemyBehavior.Initial:
			case EEnemyBehavior.Defense:
				break;
			default:
				buffer[i].stateTick = 60;
				break;
			}
		}
		int num = forms.Length;
		for (int j = 0; j < num; j++)
		{
			EnemyFormation enemyFormation = forms[j];
			for (int k = enemyFormation.portCount, l = 1; l <= k; l++)
			{
				if (enemyFormation.units[l] == 1)
				{
					int num2 = groundSystem.ActivateUnit(id, j, l, gameTick);
					if (num2 > 0)
					{
						ref EnemyUnitComponent reference = ref buffer[num2];
						reference.behavior = EEnemyBehavior.KeepForm;
						reference.stateTick = 60;
					}
				}
			}
		}
	}

	public void LaunchAssault(Vector3 tarPos, float expandRadius, int unitCount0, int unitCount1, int ap0, int ap1, int unitThreat)
	{
		long sceneGameTick = GameMain.gameTick;
		ref EnemyData[] enemyPool = ref groundSystem.factory.enemyPool;
		// Negating w gives the conjugate of the base rotation, which moves each unit's offset into
		// the base's frame. Rotation a then rebuilds the same layout at the target, which has been
		// rescaled to the base's radius.
		Quaternion a = Maths.SphericalRotation(tarPos, 0f);
		Quaternion b = enemyPool[enemyId].rot;
		b.w = -b.w;
		VectorLF3 a2 = enemyPool[enemyId].pos;
		Vector3 normalized = tarPos.normalized;
		tarPos = normalized * (float)a2.magnitude;
		int astroId = groundSystem.factory.planet.astroId;
		bool flag = false;
		ref EnemyUnitComponent[] buffer = ref groundSystem.units.buffer;
		int cursor = groundSystem.units.cursor;
		// Units already spawned and keeping formation are used first; the dormant ports of
		// formations 0 and 1 are activated only for the remainder.
		for (int i = 1; i < cursor && (unitCount0 > 0 || unitCount1 > 0); i++)
		{
			ref EnemyUnitComponent reference = ref buffer[i];
			if (reference.id != i || reference.baseId != id || reference.behavior != EEnemyBehavior.KeepForm)
			{
				continue;
			}
			ref EnemyData reference2 = ref enemyPool[reference.enemyId];
			int num = reference2.protoId - 8128;
			if ((num != 0 || unitCount0 <= 0) && (num != 1 || unitCount1 <= 0))
			{
				continue;
			}
			Vector3 a3 = (Vector3)Maths.QRotateLF(b, reference2.pos - a2);
			Vector3 vector = Maths.QRotate(a, a3) + tarPos;
			float magnitude = vector.magnitude;
			Vector3 vector2 = normalized * magnitude;
			// The second waypoint is pushed expandRadius away from the target axis and projected
			// back to the same radius, so the group spreads out on arrival.
			Vector3 v = (vector - vector2).normalized * expandRadius + vector;
			v = v.normalized * magnitude;
			reference.assaults.OrderTarget(vector, astroId);
			reference.assaults.OrderTarget(v, astroId);
			reference.assaults.threatCarry += unitThreat;
			if (num == 0)
			{
				// Only the first ap0 or ap1 units get the fixed targetObject value; the rest carry
				// just the waypoints.
				if (ap0 > 0)
				{
					reference.assaults.targetObject = 1006632961;
					ap0--;
				}
				unitCount0--;
			}
			else
			{
				if (ap1 > 0)
				{
					reference.assaults.targetObject = 1006632961;
					ap1--;
				}
				unitCount1--;
			}
			reference.behavior = EEnemyBehavior.SeekTarget;
			reference2.isAssaultingUnit = true;
			if (reference2.port > 0)
			{
				forms[num].units[reference2.port] = 3;
			}
			evolve.threat -= unitThreat;
			flag = true;
		}
		for (int j = 1; j <= forms[0].portCount; j++)
		{
			if (unitCount0 <= 0)
			{
				break;
			}
			if (forms[0].units[j] != 1)
			{
				continue;
			}
			int num2 = groundSystem.ActivateUnit(id, 0, j, sceneGameTick);
			if (num2 > 0)
			{
				ref EnemyUnitComponent reference3 = ref groundSystem.units.buffer[num2];
				Vector3 a4 = (Vector3)Maths.QRotateLF(b, enemyPool[reference3.enemyId].pos - a2);
				Vector3 vector3 = Maths.QRotate(a, a4) + tarPos;
				float magnitude2 = vector3.magnitude;
				Vector3 vector4 = normalized * magnitude2;
				Vector3 v2 = (vector3 - vector4).normalized * expandRadius + vector3;
				v2 = v2.normalized * magnitude2;
				reference3.assaults.OrderTarget(vector3, astroId);
				reference3.assaults.OrderTarget(v2, astroId);
				reference3.assaults.threatCarry += unitThreat;
				if (ap0 > 0)
				{
					reference3.assaults.targetObject = 1006632961;
					ap0--;
				}
				reference3.behavior = EEnemyBehavior.SeekTarget;
				enemyPool[reference3.enemyId].isAssaultingUnit = true;
				forms[0].units[j] = 3;
				evolve.threat -= unitThreat;
				unitCount0--;
				flag = true;
			}
		}
		for (int k = 1; k <= forms[1].portCount; k++)
		{
			if (unitCount1 <= 0)
			{
				break;
			}
			if (forms[1].units[k] != 1)
			{
				continue;
			}
			int num3 = groundSystem.ActivateUnit(id, 1, k, sceneGameTick);
			if (num3 > 0)
			{
				ref EnemyUnitComponent reference4 = ref groundSystem.units.buffer[num3];
				Vector3 a5 = (Vector3)Maths.QRotateLF(b, enemyPool[reference4.enemyId].pos - a2);
				Vector3 vector5 = Maths.QRotate(a, a5) + tarPos;
				float magnitude3 = vector5.magnitude;
				Vector3 vector6 = normalized * magnitude3;
				Vector3 v3 = (vector5 - vector6).normalized * expandRadius + vector5;
				v3 = v3.normalized * magnitude3;
				reference4.assaults.OrderTarget(vector5, astroId);
				reference4.assaults.OrderTarget(v3, astroId);
				reference4.assaults.threatCarry += unitThreat;
				if (ap1 > 0)
				{
					reference4.assaults.targetObject = 1006632961;
					ap1--;
				}
				reference4.behavior = EEnemyBehavior.SeekTarget;
				enemyPool[reference4.enemyId].isAssaultingUnit = true;
				forms[1].units[k] = 3;
				evolve.threat -= unitThreat;
				unitCount1--;
				flag = true;
			}
		}
		// The wave count rises even when no unit was sent, but waveTicks starts the wave phase
		// only if at least one was.
		evolve.waves++;
		if (groundSystem.maxAssaultWaves < evolve.waves)
		{
			groundSystem.maxAssaultWaves = evolve.waves;
		}
		if (evolve.threat < 0)
		{
			evolve.threat = 0;
			evolve.threatshr = 0;
		}
		if (flag)
		{
			evolve.waveTicks = 1;
			evolve.waveAsmTicks = 0;
		}
	}

	public void AddIncomingSkill(int skillId, ESkillType skillType)
	{
		// A push onto a full stack of 16 is silently dropped.
		if (incomingSkillsCursor < 16)
		{
			incomingSkills[incomingSkillsCursor++] = new SKILLID(skillId, skillType);
		}
	}

	/// <summary>
	/// Removes only the first matching entry by shifting the later ones left. Example: [A,B,C]
	/// minus B gives [A,C] and cursor 2.
	/// </summary>
	public void RemoveIncomingSkill(int skillId, ESkillType skillType)
	{
		int num = -1;
		for (int i = 0; i < incomingSkillsCursor; i++)
		{
			if (num >= 0)
			{
				incomingSkills[i - 1] = incomingSkills[i];
			}
			else if (incomingSkills[i].id == skillId && incomingSkills[i].type == skillType)
			{
				num = i;
			}
		}
		if (num >= 0)
		{
			incomingSkillsCursor--;
		}
	}

	/// <summary>
	/// The caller must pass an index below incomingSkillsCursor.
	/// </summary>
	public void RemoveIncomingSkill(int index)
	{
		if (incomingSkillsCursor > 0 && index >= 0)
		{
			for (int i = index + 1; i < incomingSkillsCursor; i++)
			{
				incomingSkills[i - 1] = incomingSkills[i];
			}
			incomingSkillsCursor--;
		}
	}

	public void DebugGUI()
	{
		GUILayout.Space(6f);
		GUILayout.BeginHorizontal();
		GUILayout.Label("Base Id", GUILayout.Width(100f));
		GUILayout.Label(id.ToString());
		GUILayout.EndHorizontal();
		// Splits ticks into base-60 fields for hh:mm:ss. Example: 223500 gives 62:05:00.
		int num = ticks;
		int num2 = num / 60;
		int num3 = num2 / 60;
		num %= 60;
		num2 %= 60;
		GUILayout.BeginHorizontal();
		GUILayout.Label("Ticks", GUILayout.Width(100f));
		GUILayout.Label($"{num3:00}:{num2:00}:{num:00}");
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label("Relay Id/Hive Astro", GUILayout.Width(150f));
		GUILayout.Label($"{relayId}/{hiveAstroId}");
		GUILayout.EndHorizontal();
		if (turboTicks != 0)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label("Turbo", GUILayout.Width(90f));
			GUILayout.Label($"{turboTicks} turbo / {turboRepress} repress");
			GUILayout.EndHorizontal();
		}
		GUILayout.BeginHorizontal();
		GUILayout.Label("Threat", GUILayout.Width(90f));
		GUILayout.Label($"{evolve.threat}/{evolve.maxThreat}");
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label("Level", GUILayout.Width(90f));
		GUILayout.Label($"{evolve.level}  {evolve.exp_total}  {evolve.expf}/{EvolveData.levelExps[evolve.level]}");
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label("Rank", GUILayout.Width(90f));
		GUILayout.Label($"{evolve.rank}   (base {evolve.rankBase}");
		GUILayout.EndHorizontal();
	}
}
