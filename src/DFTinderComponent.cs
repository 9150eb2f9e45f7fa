/*
 * Pooled state for a tinder, an enemy unit that carries its builder's matter and energy from a
 * dock at its origin hive to another hive. PrepareDispatchLogic tops the builder up on each call
 * until it is full. It then scores stars with GenerateSortedStarIndices, picks a target hive or
 * creates one by weighted draw, and hands off to DispatchFromHive. TinderSailLogic advances one
 * 1/60 s tick per call through the stage values: leaving the origin dock, flying in universe
 * coordinates while avoiding planets, then docking and emptying into the target hive's builder. A
 * hive's tindersInTransit counter is raised at dispatch and lowered on arrival, which keeps other
 * tinders from choosing that hive meanwhile.
 */
using System;
using System.IO;
using UnityEngine;

public struct DFTinderComponent : IPoolElement
{
	/// <summary>
	/// Wraps the index into the hive's dock array, so index 6 with four docks becomes 2, and caches
	/// that dock. Stage logic reads dock.pos, dock.rot and dock.builderIndex. Import restores
	/// dockIndex but never sets dock.
	/// </summary>
	public void SetDockIndex(EnemyDFHiveSystem _hive, int _dockIndex)
	{
		this.dockIndex = _dockIndex % _hive.tinderDocks.Length;
		this.dock = _hive.tinderDocks[this.dockIndex];
	}

	public int ID
	{
		get
		{
			return this.id;
		}
		set
		{
			this.id = value;
		}
	}

	/// <summary>
	/// Overwrites every field with its default, so a reused pool slot starts with id 0, stage 0 and
	/// no star arrays.
	/// </summary>
	public void Reset()
	{
		this = default(DFTinderComponent);
		this.sortedStarIndices = null;
		this.starValues = null;
		this.starBlankOrbitCount = null;
	}

	/// <summary>
	/// Writes a leading zero byte, then the id as an unsigned 16-bit value. The other fields follow
	/// only when id is above 0, with dockIndex, direction and stage narrowed to 16 bits. dock and
	/// the star arrays are not written, and Import must read in exactly this order.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write((ushort)this.id);
		if (this.id > 0)
		{
			w.Write(this.enemyId);
			w.Write(this.builderId);
			w.Write((short)this.dockIndex);
			w.Write(this.originHiveAstroId);
			w.Write(this.targetHiveAstroId);
			w.Write((short)this.direction);
			w.Write((short)this.stage);
			w.Write(this.uSpeed);
			w.Write(this.param0);
		}
	}

	/// <summary>
	/// Mirrors Export field for field and discards the leading byte. A zero id leaves every other
	/// field untouched.
	/// </summary>
	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = (int)r.ReadUInt16();
		if (this.id > 0)
		{
			this.enemyId = r.ReadInt32();
			this.builderId = r.ReadInt32();
			this.dockIndex = (int)r.ReadInt16();
			this.originHiveAstroId = r.ReadInt32();
			this.targetHiveAstroId = r.ReadInt32();
			this.direction = (int)r.ReadInt16();
			this.stage = (int)r.ReadInt16();
			this.uSpeed = r.ReadSingle();
			this.param0 = r.ReadSingle();
		}
	}

	/// <summary>
	/// Acts only when both the origin and target hives exist. Setting stage to -2 restarts the
	/// undock animation. Incrementing the target's tindersInTransit makes the eligibility test
	/// treat that hive as taken until TinderSailLogic decrements it on arrival.
	/// </summary>
	public void DispatchFromHive(SpaceSector _sector, int _targetHiveAstroId)
	{
		EnemyDFHiveSystem hiveByAstroId = _sector.GetHiveByAstroId(this.originHiveAstroId);
		EnemyDFHiveSystem hiveByAstroId2 = _sector.GetHiveByAstroId(_targetHiveAstroId);
		if (hiveByAstroId != null && hiveByAstroId2 != null)
		{
			this.targetHiveAstroId = _targetHiveAstroId;
			this.stage = -2;
			this.direction = 1;
			hiveByAstroId2.tindersInTransit++;
			hiveByAstroId.RemoveIdleTinder(this.id);
			_sector.enemyAnimPool[this.enemyId].state = 1U;
		}
	}

	/// <summary>
	/// A builder short on matter or energy is topped up and the method returns. Only a full builder
	/// goes on to choose a target.
	/// </summary>
	public void PrepareDispatchLogic(EnemyDFHiveSystem hive)
	{
		ref EnemyBuilderComponent ptr = ref hive.builders.buffer[this.builderId];
		if (ptr.matter < ptr.maxMatter || ptr.energy < ptr.maxEnergy)
		{
			if (hive.realized)
			{
				// A realized hive draws from the builder instance at this dock's builder index.
				// With no instance (id 0), nothing moves on this call.
				int instBuilderId = hive.pbuilders[this.dock.builderIndex].instBuilderId;
				if (instBuilderId > 0)
				{
					ref EnemyBuilderComponent ptr2 = ref hive.builders.buffer[instBuilderId];
					// Matter moved is the least of three values: the deficit, six times spMatter,
					// and the donor's stock above 60% of its max. Example: max 1000 and matter 400
					// give a deficit of 600, spMatter 50 caps it at 300, and a donor at 900 of
					// 1000 offers 300, so 300 moves.
					int num = ptr.maxMatter - ptr.matter;
					int num2 = ptr2.matter - (int)((float)ptr2.maxMatter * 0.6f);
					int num3 = ptr.spMatter * 6;
					num = ((num3 < num) ? num3 : num);
					num3 = ((num < num2) ? num : num2);
					if (num3 > 0)
					{
						ptr.matter += num3;
						ptr2.matter -= num3;
					}
					// Energy follows the same rule, but the cap is a single spEnergy and the donor
					// keeps half its max.
					int num4 = ptr.maxEnergy - ptr.energy;
					int num5 = ptr2.energy - (int)((float)ptr2.maxEnergy * 0.5f);
					num3 = ptr.spEnergy;
					num4 = ((num3 < num4) ? num3 : num4);
					num3 = ((num4 < num5) ? num4 : num5);
					if (num3 > 0)
					{
						ptr.energy += num3;
						ptr2.energy -= num3;
						return;
					}
				}
			}
			else
			{
				// An unrealized hive has no donor, so the builder simply gains up to six spMatter
				// and one spEnergy per call.
				int num6 = ptr.maxMatter - ptr.matter;
				int num7 = ptr.spMatter * 6;
				num6 = ((num7 < num6) ? num7 : num6);
				if (num6 > 0)
				{
					ptr.matter += num6;
				}
				int num8 = ptr.maxEnergy - ptr.energy;
				int num9 = ptr.spEnergy;
				num8 = ((num9 < num8) ? num9 : num8);
				if (num8 > 0)
				{
					ptr.energy += num8;
				}
			}
			return;
		}
		// Rebuilt on each call so the scores reflect current hive states. starValues ends up as
		// running totals, so its last entry is the sum of all scores, and 0 means no star scored
		// anything.
		this.GenerateSortedStarIndices(hive.sector);
		int num10 = this.starValues.Length;
		int num11 = this.starValues[num10 - 1];
		if (num11 == 0)
		{
			if (hive.ticks % 3600 == 0)
			{
				this.GenerateSortedStarIndices(hive.sector);
			}
			return;
		}
		// The draw covers half the total and is squared, then divided back. This biases it towards
		// small values and so towards the first, highest-scored stars. Example: a draw of 50 with
		// a half-total of 100 gives 2500/100 = 25.
		num11 /= 2;
		int num12 = RandomTable.Integer(ref hive.rtseed, num11);
		num12 *= num12;
		num12 /= num11;
		int num13 = -1;
		// Picks the first star whose running total exceeds the draw.
		for (int i = 0; i < num10; i++)
		{
			if (num12 < this.starValues[i])
			{
				num13 = this.sortedStarIndices[i];
				break;
			}
		}
		Assert.False(num13 < 0);
		if (num13 < 0)
		{
			return;
		}
		int num14 = 0;
		// Walks the hives at the chosen star through nextSibling. A hive qualifies in two cases.
		// One: it is realized, not empty, its dock builder has neither full sp nor spMatter worth
		// of matter, and nothing is in transit to it. Two: it is dead and nothing is in transit to
		// it.
		for (EnemyDFHiveSystem enemyDFHiveSystem = hive.sector.dfHives[num13]; enemyDFHiveSystem != null; enemyDFHiveSystem = enemyDFHiveSystem.nextSibling)
		{
			int instBuilderId2 = enemyDFHiveSystem.pbuilders[this.dock.builderIndex].instBuilderId;
			bool flag = instBuilderId2 > 0 && enemyDFHiveSystem.builders.buffer[instBuilderId2].sp >= enemyDFHiveSystem.builders.buffer[instBuilderId2].spMax;
			bool flag2 = instBuilderId2 > 0 && enemyDFHiveSystem.builders.buffer[instBuilderId2].matter >= enemyDFHiveSystem.builders.buffer[instBuilderId2].spMatter;
			if ((enemyDFHiveSystem.realized && !enemyDFHiveSystem.isEmpty && !flag && !flag2 && enemyDFHiveSystem.tindersInTransit <= 0) || (!enemyDFHiveSystem.isAlive && enemyDFHiveSystem.tindersInTransit <= 0))
			{
				// If the star has no blank orbits, the first qualifying hive is taken. Otherwise a
				// hive is accepted only when a draw with bound 10 falls below 6, which leaves a
				// chance to create a new hive instead.
				if (this.starBlankOrbitCount[num13] == 0 || RandomTable.Integer(ref enemyDFHiveSystem.rtseed, 10) < 6)
				{
					num14 = enemyDFHiveSystem.hiveAstroId;
					break;
				}
			}
		}
		// When no hive was accepted, TryCreateNewHive at that star supplies the target.
		if (num14 == 0)
		{
			EnemyDFHiveSystem enemyDFHiveSystem2 = hive.sector.TryCreateNewHive(hive.sector.galaxy.stars[num13]);
			Assert.NotNull(enemyDFHiveSystem2);
			if (enemyDFHiveSystem2 != null)
			{
				num14 = enemyDFHiveSystem2.hiveAstroId;
			}
		}
		Assert.Positive(num14);
		if (num14 > 0)
		{
			this.DispatchFromHive(hive.sector, num14);
		}
	}

	/// <summary>
	/// Hives are looked up by astro id minus 1000000. num3 is about 1/600, so each param0 animation
	/// phase lasts roughly 600 ticks, or ten seconds.
	/// </summary>
	public void TinderSailLogic(SpaceSector sector, AstroData[] galaxyAstros, AstroData[] astros, ref EnemyData enemyData, ref AnimData animData)
	{
		float num = 240f;
		float num2 = 360f;
		float num3 = 0.00166667f;
		EnemyDFHiveSystem enemyDFHiveSystem = sector.dfHivesByAstro[this.originHiveAstroId - 1000000];
		EnemyDFHiveSystem enemyDFHiveSystem2 = sector.dfHivesByAstro[this.targetHiveAstroId - 1000000];
		// Stage -2: the tinder stays pinned to the origin dock while param0 runs the undock
		// animation from 0 to 1. It then resets param0 to 0 and moves on to stage -1.
		if (this.stage == -2)
		{
			this.param0 += num3;
			if (this.param0 < 1f)
			{
				animData.time = this.param0;
			}
			else
			{
				animData.time = 0.999f;
				this.param0 = 0f;
				this.stage = -1;
			}
			enemyData.astroId = this.originHiveAstroId;
			enemyData.pos = this.dock.pos;
			enemyData.rot = this.dock.rot;
			enemyData.vel.x = 0f;
			enemyData.vel.y = 0f;
			enemyData.vel.z = 0f;
			animData.power = 0f;
			this.uSpeed = 0f;
			return;
		}
		// Stage -1: climbs straight up the hive's local y axis, gaining 5/60 speed per tick, until
		// it is more than 1000 units from the dock (1000000 squared). AlterEnemyAstroId(0) then
		// moves the enemy out of the hive's frame for stage 0.
		if (this.stage == -1)
		{
			VectorLF3 vectorLF = enemyData.pos - (VectorLF3)this.dock.pos;
			if (vectorLF.x * vectorLF.x + vectorLF.y * vectorLF.y + vectorLF.z * vectorLF.z > 1000000f)
			{
				this.stage = 0;
				sector.AlterEnemyAstroId(0, ref enemyData);
				return;
			}
			this.uSpeed += 5f / 60f;
			enemyData.vel.x = 0f;
			enemyData.vel.y = this.uSpeed;
			enemyData.vel.z = 0f;
			enemyData.pos.x += enemyData.vel.x * 0.016666666666666666;
			enemyData.pos.y += enemyData.vel.y * 0.016666666666666666;
			enemyData.pos.z += enemyData.vel.z * 0.016666666666666666;
			animData.power = 0.5f;
			return;
		}
		else
		{
			if (this.stage != 0)
			{
				// Stage 1: in the target hive's frame, moves towards the dock at 0.8 times the
				// distance plus 1 per second, capped at 50, and turns at most 0.5 degrees per
				// tick. It docks once within 0.5 units and 0.5 degrees. Example: 20 units away
				// gives speed 17, so it covers 17/60 units this tick.
				if (this.stage == 1)
				{
					VectorLF3 vectorLF2 = (VectorLF3)this.dock.pos - enemyData.pos;
					double num4 = Math.Sqrt(vectorLF2.x * vectorLF2.x + vectorLF2.y * vectorLF2.y + vectorLF2.z * vectorLF2.z);
					float num5 = Quaternion.Angle(this.dock.rot, enemyData.rot);
					if (num4 < 0.5 && num5 < 0.5f)
					{
						this.stage = 2;
						this.param0 = 1f;
						return;
					}
					float num6 = (float)(num4 * 0.8 + 1.0);
					if (num6 > 50f)
					{
						num6 = 50f;
					}
					VectorLF3 vectorLF3 = enemyData.pos;
					enemyData.pos = (VectorLF3)Vector3.MoveTowards((Vector3)enemyData.pos, this.dock.pos, num6 * 0.016666668f);
					enemyData.rot = Quaternion.RotateTowards(enemyData.rot, this.dock.rot, 0.5f);
					// Velocity is taken from the actual displacement, so it stays consistent with
					// MoveTowards stopping at the dock.
					enemyData.vel = (Vector3)((enemyData.pos - vectorLF3) / 0.016666666666666666);
					// While the tinder approaches, an unrealized target is realized if its own
					// condition passes, if a sibling hive at the same star is realized, or if any
					// planet of its star has a factory.
					if (!enemyDFHiveSystem2.realized)
					{
						enemyDFHiveSystem2.DetermineRealizeCondition();
					}
					if (!enemyDFHiveSystem2.realized)
					{
						bool flag = false;
						for (EnemyDFHiveSystem enemyDFHiveSystem3 = enemyDFHiveSystem2.firstSibling; enemyDFHiveSystem3 != null; enemyDFHiveSystem3 = enemyDFHiveSystem3.nextSibling)
						{
							if (enemyDFHiveSystem3.realized)
							{
								flag = true;
								break;
							}
						}
						if (flag)
						{
							enemyDFHiveSystem2.Realize();
						}
					}
					if (!enemyDFHiveSystem2.realized)
					{
						bool flag2 = false;
						foreach (PlanetData planetData in enemyDFHiveSystem2.starData.planets)
						{
							if (planetData.factory != null)
							{
								flag2 = true;
								break;
							}
						}
						if (flag2)
						{
							enemyDFHiveSystem2.Realize();
						}
					}
					animData.power = 0f;
					return;
				}
				// Stage 2: held at the dock while param0 runs the animation back from 1 to 0.
				if (this.stage == 2)
				{
					this.param0 -= num3;
					if (this.param0 < 0f)
					{
						animData.time = 0f;
					}
					else
					{
						animData.time = this.param0;
					}
					enemyData.pos = this.dock.pos;
					enemyData.rot = this.dock.rot;
					enemyData.vel.x = 0f;
					enemyData.vel.y = 0f;
					enemyData.vel.z = 0f;
					animData.power = 0f;
					animData.state = 2U;
					this.uSpeed = 0f;
					// When the animation ends at a realized hive, a builder enemy is created at
					// the dock if missing. The tinder's matter and energy, held in the origin
					// hive's builder buffer, then move into that builder, and the source is
					// zeroed.
					if (this.param0 < 0f)
					{
						this.param0 = 0f;
						animData.state = 0U;
						if (enemyDFHiveSystem2.realized)
						{
							if (enemyDFHiveSystem2.pbuilders[this.dock.builderIndex].instId == 0)
							{
								sector.CreateEnemyFinal(enemyDFHiveSystem2, this.dock.builderIndex, false);
							}
							// If no instance exists even after creation, param0 stays 0 and drops
							// below 0 again next tick, so this block is retried.
							int instId = enemyDFHiveSystem2.pbuilders[this.dock.builderIndex].instId;
							enemyDFHiveSystem2.isEmpty = false;
							if (instId > 0)
							{
								EnemyBuilderComponent[] buffer = enemyDFHiveSystem.builders.buffer;
								EnemyBuilderComponent[] buffer2 = enemyDFHiveSystem2.builders.buffer;
								int builderId = sector.enemyPool[instId].builderId;
								ref EnemyBuilderComponent ptr = ref buffer2[builderId];
								ptr.matter += buffer[this.builderId].matter;
								ptr.energy += buffer[this.builderId].energy;
								buffer[this.builderId].matter = 0;
								buffer[this.builderId].energy = 0;
								this.targetHiveAstroId = 0;
								enemyDFHiveSystem2.tindersInTransit--;
								// The target gains a fifth of any experience lead the origin has;
								// a target already ahead gains nothing. Example: 1000 against 400
								// adds 120.
								int num7 = enemyDFHiveSystem.evolve.exp_total;
								int num8 = enemyDFHiveSystem2.evolve.exp_total;
								int num9 = num7 - num8;
								if (num9 > 0)
								{
									enemyDFHiveSystem2.evolve.AddExp(num9 / 5);
								}
								this.direction = 0;
								return;
							}
						}
						else
						{
							// An unrealized target is only marked as not empty; no resources are
							// transferred.
							enemyDFHiveSystem2.isEmpty = false;
							this.targetHiveAstroId = 0;
							enemyDFHiveSystem2.tindersInTransit--;
							this.direction = 0;
						}
					}
				}
				return;
			}
			// Stage 0: flight in universe coordinates. The target dock's local position is
			// converted using the target astro's position and rotation.
			ref AstroData ptr2 = ref astros[this.originHiveAstroId - 1000000];
			ref AstroData ptr3 = ref astros[this.targetHiveAstroId - 1000000];
			Vector3 vel = enemyData.vel;
			Vector3 normalized = vel.normalized;
			VectorLF3 pos = enemyData.pos;
			Vector3 pos2 = this.dock.pos;
			VectorLF3 vectorLF4;
			DFTinderComponent.lpos2upos_out(ref ptr3.uPos, ref ptr3.uRot, ref pos2, out vectorLF4);
			VectorLF3 vectorLF5;
			vectorLF5.x = vectorLF4.x - pos.x;
			vectorLF5.y = vectorLF4.y - pos.y;
			vectorLF5.z = vectorLF4.z - pos.z;
			double num10 = Math.Sqrt(vectorLF5.x * vectorLF5.x + vectorLF5.y * vectorLF5.y + vectorLF5.z * vectorLF5.z);
			bool flag3 = false;
			// Within 200 units the tinder still moves this tick, and it switches to stage 1 at the
			// end of the tick.
			if (num10 < 200.0)
			{
				flag3 = true;
			}
			// Target speed is about 0.382 times the remaining distance plus 50, capped at 1200.
			// Example: 1000 units away at speed 100 gives 1000/100.1 × 0.382 ≈ 3.82; times 100,
			// plus 50, is about 432.
			double num11 = num10 / ((double)this.uSpeed + 0.1) * 0.382;
			float num12 = 0f;
			float num13 = (float)((double)this.uSpeed * num11) + 50f;
			if (num13 > 1200f)
			{
				num13 = 1200f;
			}
			// Speed rises by 4 per tick (240 per second) but can drop by 360 per tick. Within that
			// band it snaps to the target speed.
			num = 0.016666668f * num;
			if (this.uSpeed < num13 - num)
			{
				this.uSpeed += num;
			}
			else if (this.uSpeed > num13 + num2)
			{
				this.uSpeed -= num2;
			}
			else
			{
				this.uSpeed = num13;
			}
			num12 = this.uSpeed;
			Vector3 vector = Vector3.zero;
			VectorLF3 vectorLF6 = new VectorLF3(0f, 0f, 0f);
			StarData starData = null;
			// Avoidance uses the origin's star when within 1800000 units, otherwise the target's
			// star when within 3240000, otherwise no star at all.
			StarData starData2 = enemyDFHiveSystem.starData;
			VectorLF3 vectorLF7;
			vectorLF7.x = pos.x - starData2.uPosition.x;
			vectorLF7.y = pos.y - starData2.uPosition.y;
			vectorLF7.z = pos.z - starData2.uPosition.z;
			if (Math.Sqrt(vectorLF7.x * vectorLF7.x + vectorLF7.y * vectorLF7.y + vectorLF7.z * vectorLF7.z) < 1800000.0)
			{
				starData = starData2;
			}
			if (starData == null)
			{
				StarData starData3 = enemyDFHiveSystem2.starData;
				VectorLF3 vectorLF8;
				vectorLF8.x = starData3.uPosition.x - pos.x;
				vectorLF8.y = starData3.uPosition.y - pos.y;
				vectorLF8.z = starData3.uPosition.z - pos.z;
				if (Math.Sqrt(vectorLF8.x * vectorLF8.x + vectorLF8.y * vectorLF8.y + vectorLF8.z * vectorLF8.z) < 3240000.0)
				{
					starData = starData3;
				}
			}
			if (starData != null)
			{
				int num14 = -1;
				double num15 = 0.0;
				double num16 = 1E+40;
				int num17 = (int)starData.planetCount;
				float num18 = 5000f + num12;
				// Scans the star's astro and its planets, from astroId through astroId plus
				// planetCount, skipping any with radius below 1. A body is chosen if it lies ahead
				// of the heading or within √7 radii, is the nearest such body, and is within its
				// radius plus 5000 plus the current speed. num15 is the distance along the heading
				// to the point of closest approach.
				for (int i = starData.astroId; i <= starData.astroId + num17; i++)
				{
					float num19 = galaxyAstros[i].uRadius;
					if (num19 >= 1f)
					{
						float num20 = num19 + num18;
						VectorLF3 vectorLF9 = pos - galaxyAstros[i].uPos;
						double num21 = vectorLF9.x * vectorLF9.x + vectorLF9.y * vectorLF9.y + vectorLF9.z * vectorLF9.z;
						double num22 = -(normalized.x * vectorLF9.x + normalized.y * vectorLF9.y + normalized.z * vectorLF9.z);
						if ((num22 > 0.0 || num21 < (double)(num19 * num19 * 7f)) && num21 < num16 && num21 < (double)(num20 * num20))
						{
							num15 = ((num22 < 0.0) ? 0.0 : num22);
							num14 = i;
							num16 = num21;
						}
					}
				}
				if (num14 > 0)
				{
					ref AstroData ptr4 = ref galaxyAstros[num14];
					float num23 = ptr4.uRadius;
					// Astro indices divisible by 100 get 2.5 times their radius as clearance.
					if (num14 % 100 == 0)
					{
						num23 *= 2.5f;
					}
					// num24 grows with how far the body moves per tick, which widens the zone in
					// which the tinder is carried along.
					double num24 = Math.Max(1.0, ((ptr4.uPosNext - ptr4.uPos).magnitude - 0.5) * 0.6);
					double num25 = 1.0 + 1600.0 / (double)num23;
					double num26 = 1.0 + 250.0 / (double)num23;
					num25 *= num24 * num24;
					double num27 = 2.0;
					double num28 = Math.Sqrt(num16);
					double num29 = num28 - (double)num23 * 0.82;
					if (num29 < 1.0)
					{
						num29 = 1.0;
					}
					// Push strength rises with speed and falls as the gap beyond 0.82 radii grows,
					// clamped to 0..1.5.
					double num30 = (double)(num12 - 6f) / num29 * 0.6 - 0.01;
					if (num30 > 1.5)
					{
						num30 = 1.5;
					}
					else if (num30 < 0.0)
					{
						num30 = 0.0;
					}
					// The push points from the body to the predicted closest-approach point. It is
					// full at one radius and fades to zero at two, as 1 minus (n−1)²; at 1.5 radii
					// this gives 0.75.
					VectorLF3 vectorLF10 = pos + (VectorLF3)normalized * num15 - ptr4.uPos;
					double num31 = vectorLF10.magnitude / (double)num23;
					if (num31 < num27)
					{
						double num32 = (num31 - 1.0) / (num27 - 1.0);
						if (num32 < 0.0)
						{
							num32 = 0.0;
						}
						num32 = 1.0 - num32 * num32;
						vector = (Vector3)(vectorLF10.normalized * (num30 * num30 * num32 * 2.0));
					}
					VectorLF3 vectorLF11;
					vectorLF11.x = pos.x - ptr4.uPos.x;
					vectorLF11.y = pos.y - ptr4.uPos.y;
					vectorLF11.z = pos.z - ptr4.uPos.z;
					// The carry weight compares squared distance in radii against the outer bound
					// num25 and the inner bound num26. It is clamped to 0..1 and smoothed by
					// 3x²−2x³: full inside num26, none beyond num25.
					double num33 = num28 / (double)num23;
					num33 *= num33;
					num33 = (num25 - num33) / (num25 - num26);
					if (num33 > 1.0)
					{
						num33 = 1.0;
					}
					else if (num33 < 0.0)
					{
						num33 = 0.0;
					}
					if (num33 > 0.0)
					{
						VectorLF3 right;
						// Maps the position into the body's current frame and back out through its
						// next rotation and position. The weighted difference drags the tinder
						// along with the body's orbit and spin.
						Maths.QInvRotateLF_refout(ref ptr4.uRot, ref vectorLF11, out right);
						VectorLF3 vectorLF12 = Maths.QRotateLF(ptr4.uRotNext, right) + ptr4.uPosNext;
						num33 = (3.0 - num33 - num33) * num33 * num33;
						vectorLF6.x = (vectorLF12.x - pos.x) * num33;
						vectorLF6.y = (vectorLF12.y - pos.y) * num33;
						vectorLF6.z = (vectorLF12.z - pos.z) * num33;
					}
				}
				else
				{
					EnemyDFHiveSystem enemyDFHiveSystem4;
					// With no body nearby, the tinder follows a hive's orbit instead: the closer
					// hive when both hives share a star, otherwise the hive of the star in use.
					if (enemyDFHiveSystem.starData == enemyDFHiveSystem2.starData)
					{
						VectorLF3 vectorLF13 = pos - ptr2.uPos;
						VectorLF3 vectorLF14 = pos - ptr3.uPos;
						double num34 = vectorLF13.x * vectorLF13.x + vectorLF13.y * vectorLF13.y + vectorLF13.z * vectorLF13.z;
						double num35 = vectorLF14.x * vectorLF14.x + vectorLF14.y * vectorLF14.y + vectorLF14.z * vectorLF14.z;
						enemyDFHiveSystem4 = ((num34 < num35) ? enemyDFHiveSystem : enemyDFHiveSystem2);
					}
					else
					{
						enemyDFHiveSystem4 = ((starData == enemyDFHiveSystem.starData) ? enemyDFHiveSystem : enemyDFHiveSystem2);
					}
					ref AstroData ptr5 = ref galaxyAstros[starData.astroId];
					ref AstroData ptr6 = ref astros[enemyDFHiveSystem4.hiveAstroId - 1000000];
					ref VectorLF3 orbitNormal = ref enemyDFHiveSystem4.hiveAstroOrbit.orbitNormal;
					VectorLF3 vectorLF15;
					vectorLF15.x = pos.x - ptr5.uPos.x;
					vectorLF15.y = pos.y - ptr5.uPos.y;
					vectorLF15.z = pos.z - ptr5.uPos.z;
					// The weight depends on height above that orbit's plane through the star: full
					// within 500 units, none beyond 2000, smoothstepped in between.
					double num36 = Math.Abs(vectorLF15.x * orbitNormal.x + vectorLF15.y * orbitNormal.y + vectorLF15.z * orbitNormal.z);
					double num37 = (2000.0 - num36) / 1500.0;
					if (num37 > 1.0)
					{
						num37 = 1.0;
					}
					else if (num37 < 0.0)
					{
						num37 = 0.0;
					}
					if (num37 > 0.0)
					{
						num37 = (3.0 - num37 - num37) * num37 * num37;
						vectorLF6 += enemyDFHiveSystem4.hiveAstroOrbit.GetVelocityAtPoint(ptr5.uPos, pos) * num37;
					}
				}
			}
			// The local up axis is the direction of travel, as in stage -1.
			vel = Maths.Up(enemyData.rot);
			enemyData.vel.x = vel.x * num12;
			enemyData.vel.y = vel.y * num12;
			enemyData.vel.z = vel.z * num12;
			Vector3 vector2;
			vector2.x = vector.x;
			vector2.y = vector.y;
			vector2.z = vector.z;
			// Steering aims at the unit direction to the dock plus the avoidance push. The 90°
			// rotation about x makes LookRotation point the up axis, not forward, along that
			// direction.
			if (num10 > 0.0)
			{
				vector2.x += (float)(vectorLF5.x / num10);
				vector2.y += (float)(vectorLF5.y / num10);
				vector2.z += (float)(vectorLF5.z / num10);
			}
			Quaternion quaternion = Quaternion.LookRotation(vector2) * new Quaternion(0.70710677f, 0f, 0f, 0.70710677f);
			// Turn rate is 3 per second within 10000 units, otherwise uSpeed/1200 per second.
			float d = (num10 < 10000.0) ? 3f : ((float)this.uSpeed / 1200f);
			enemyData.rot = Quaternion.Slerp(enemyData.rot, quaternion, d * 0.016666668f);
			// vectorLF6 is a per-tick displacement, so dividing it by the tick length adds it to
			// the velocity in full.
			enemyData.vel = vel * this.uSpeed + (Vector3)(vectorLF6 / 0.016666666666666666);
			enemyData.pos.x = pos.x + enemyData.vel.x * 0.016666666666666666;
			enemyData.pos.y = pos.y + enemyData.vel.y * 0.016666666666666666;
			enemyData.pos.z = pos.z + enemyData.vel.z * 0.016666666666666666;
			if (flag3)
			{
				this.param0 = 1f;
				this.stage = 1;
				sector.AlterEnemyAstroId(this.targetHiveAstroId, ref enemyData);
			}
			// Engine power is 1 from 700 units out and falls towards 0 at 200.
			animData.power = Mathf.Min(1f, (float)(num10 - 200.0) / 500f);
			return;
		}
	}

	/// <summary>
	/// Scores every star as a target and sorts the stars by score. Distance from the origin hive is
	/// measured in units of 2400000, and the distance weight is 6 over that distance, but 0.75
	/// under one unit. So distance 2 gives 3, and distance 8 gives 0.75.
	/// </summary>
	public void GenerateSortedStarIndices(SpaceSector sector)
	{
		StarData[] stars = sector.galaxy.stars;
		int num = stars.Length;
		this.sortedStarIndices = new int[num];
		this.starValues = new int[num];
		this.starBlankOrbitCount = new int[num];
		float maxDensity = sector.gameData.history.combatSettings.maxDensity;
		VectorLF3 uPos = sector.astros[this.originHiveAstroId - 1000000].uPos;
		for (int i = 0; i < num; i++)
		{
			double num2 = (stars[i].uPosition - uPos).magnitude / 2400000.0;
			double num3 = 6.0 / num2;
			if (num2 < 1.0)
			{
				num3 = 0.75;
			}
			bool flag = stars[i].type == EStarType.BlackHole || stars[i].type == EStarType.NeutronStar;
			int num4 = 0;
			int num5 = 0;
			// At most 8 hive slots count per star.
			int num6 = (int)stars[i].maxHiveCount;
			if (num6 > 8)
			{
				num6 = 8;
			}
			for (EnemyDFHiveSystem enemyDFHiveSystem = sector.dfHives[i]; enemyDFHiveSystem != null; enemyDFHiveSystem = enemyDFHiveSystem.nextSibling)
			{
				int instBuilderId = enemyDFHiveSystem.pbuilders[this.dock.builderIndex].instBuilderId;
				bool flag2 = instBuilderId > 0 && enemyDFHiveSystem.builders.buffer[instBuilderId].sp >= enemyDFHiveSystem.builders.buffer[instBuilderId].spMax;
				bool flag3 = instBuilderId > 0 && enemyDFHiveSystem.builders.buffer[instBuilderId].matter >= enemyDFHiveSystem.builders.buffer[instBuilderId].spMatter;
				// Same eligibility test as in PrepareDispatchLogic. Eligible hives count in num5,
				// the rest count as occupied in num4.
				if ((enemyDFHiveSystem.realized && !enemyDFHiveSystem.isEmpty && !flag2 && !flag3 && enemyDFHiveSystem.tindersInTransit <= 0) || (!enemyDFHiveSystem.isAlive && enemyDFHiveSystem.tindersInTransit <= 0))
				{
					num5++;
				}
				else
				{
					num4++;
				}
			}
			// Blank orbits are the slots left over, floored at 0. They feed the blank-orbit check
			// in PrepareDispatchLogic.
			int num7 = num6 - num5 - num4;
			if (num7 < 0)
			{
				num7 = 0;
			}
			this.starBlankOrbitCount[i] = num7;
			// Score is (blank + 2 × eligible) × distance weight × (1.2 − 0.4 × safetyFactor) ×
			// 100, rounded. Example: 3 blank, 1 eligible, weight 2 and safety 0.5 give 5 × 2 × 1.0
			// × 100 = 1000.
			double num8 = (double)num7 + (double)num5 * 2.0;
			float num9 = 1.2f - stars[i].safetyFactor * 0.4f;
			int num10 = (int)(num8 * num3 * (double)num9 * 100.0 + 0.5);
			this.sortedStarIndices[i] = i;
			this.starValues[i] = num10;
		}
		// Exchange sort, descending by score. Indices are swapped alongside, so
		// sortedStarIndices[i] stays the star of starValues[i].
		for (int j = 0; j < num; j++)
		{
			for (int k = j + 1; k < num; k++)
			{
				if (this.starValues[j] < this.starValues[k])
				{
					int num11 = this.starValues[j];
					this.starValues[j] = this.starValues[k];
					this.starValues[k] = num11;
					int num12 = this.sortedStarIndices[j];
					this.sortedStarIndices[j] = this.sortedStarIndices[k];
					this.sortedStarIndices[k] = num12;
				}
			}
		}
		// Turns the scores into running totals for the weighted draw: scores 1000, 500, 0 become
		// 1000, 1500, 1500.
		int num13 = 0;
		for (int l = 0; l < num; l++)
		{
			num13 += this.starValues[l];
			this.starValues[l] = num13;
		}
	}

	/// <summary>
	/// Rotates a local position by _urot and adds _upos, in double precision. It uses the
	/// unit-quaternion form 2(w²−½)v + 2w(q×v) + 2(q·v)q, with the factor 2 folded into d, d2 and
	/// d3. A non-unit quaternion also scales the result.
	/// </summary>
	public static void lpos2upos_out(ref VectorLF3 _upos, ref Quaternion _urot, ref Vector3 _lpos, out VectorLF3 _result)
	{
		double d = 2.0 * _lpos.x;
		double d2 = 2.0 * _lpos.y;
		double d3 = 2.0 * _lpos.z;
		double d4 = (double)(_urot.w * _urot.w) - 0.5;
		double d5 = (double)_urot.x * d + (double)_urot.y * d2 + (double)_urot.z * d3;
		_result.x = d * d4 + ((double)_urot.y * d3 - (double)_urot.z * d2) * (double)_urot.w + (double)_urot.x * d5 + _upos.x;
		_result.y = d2 * d4 + ((double)_urot.z * d - (double)_urot.x * d3) * (double)_urot.w + (double)_urot.y * d5 + _upos.y;
		_result.z = d3 * d4 + ((double)_urot.x * d2 - (double)_urot.y * d) * (double)_urot.w + (double)_urot.z * d5 + _upos.z;
	}

	/// <summary>
	/// Shows the id and dock index as two labelled rows of an IMGUI layout.
	/// </summary>
	public void DebugGUI()
	{
		GUILayout.Space(6f);
		GUILayout.BeginHorizontal(Array.Empty<GUILayoutOption>());
		GUILayout.Label("Tinder Id", new GUILayoutOption[]
		{
			GUILayout.Width(100f)
		});
		GUILayout.Label(this.id.ToString(), Array.Empty<GUILayoutOption>());
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal(Array.Empty<GUILayoutOption>());
		GUILayout.Label("Dock Index", new GUILayoutOption[]
		{
			GUILayout.Width(120f)
		});
		GUILayout.Label(this.dockIndex.ToString(), Array.Empty<GUILayoutOption>());
		GUILayout.EndHorizontal();
	}

	/// <summary>
	/// Pool slot id. 0 marks an unused slot, and Export stores the id in 16 bits.
	/// </summary>
	public int id;

	/// <summary>
	/// Index into sector.enemyAnimPool for this tinder's enemy.
	/// </summary>
	public int enemyId;

	/// <summary>
	/// Index into the origin hive's builders buffer, which holds the cargo.
	/// </summary>
	public int builderId;

	public int dockIndex;

	public DFDock dock;

	public int originHiveAstroId;

	public int targetHiveAstroId;

	/// <summary>
	/// Set to 1 at dispatch and back to 0 on arrival.
	/// </summary>
	public int direction;

	public int stage;

	/// <summary>
	/// Speed along the heading, in units per second.
	/// </summary>
	public float uSpeed;

	/// <summary>
	/// Animation progress in stages -2 and 2.
	/// </summary>
	public float param0;

	/// <summary>
	/// Values of stage, which TinderSailLogic moves through in the order -2, -1, 0, 1, 2.
	/// </summary>
	public const int IN_ORIGIN_DOCK = -2;

	public const int IN_ORIGIN_HIVE = -1;

	public const int IN_SPACE = 0;

	public const int IN_TARGET_HIVE = 1;

	public const int IN_TARGET_DOCK = 2;

	private const double TICK_DELTA_TIME = 0.016666666666666666;

	/// <summary>
	/// Built by GenerateSortedStarIndices and not serialized.
	/// </summary>
	public int[] sortedStarIndices;

	public int[] starValues;

	/// <summary>
	/// Indexed by star, not by sorted position.
	/// </summary>
	public int[] starBlankOrbitCount;
}
