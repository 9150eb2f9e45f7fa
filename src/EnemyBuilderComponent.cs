/*
 * Holds the state of one enemy builder as a pooled value type. It tracks matter and energy stores,
 * construction progress as sp out of spMax, a power state from 0 to 4, and a cursor used to feed
 * another builder. LogicTick either advances construction or, once construction is complete,
 * generates resources and settles the state. BuildLogic_Space and BuildLogic_Ground alternate
 * between two phases: moving matter and energy into a connected unfinished builder, and a cooldown
 * that ends by picking the next target. SetPattern and SetPatternMatter rescale progress from a
 * growth-pattern entry, and RefreshAnimation_* copy the state into AnimData. Export and Import
 * must keep the same field order and widths.
 */
using System;
using System.IO;
using UnityEngine;

public struct EnemyBuilderComponent : IPoolElement
{
	/// <summary>
	/// Pool slot id. A value of 0 or below marks an empty slot, and Export and Import then handle
	/// only the header byte and this id.
	/// </summary>
	public int id;

	public int enemyId;

	public int matter;

	public int energy;

	public int minMatter;

	public int minEnergy;

	public int maxMatter;

	public int maxEnergy;

	/// <summary>
	/// Added to matter each tick by LogicTick once construction is complete, but only while the
	/// builder is powered (state 3 or higher) and matter is below maxMatter.
	/// </summary>
	public int genMatter;

	public int genEnergy;

	/// <summary>
	/// Number of construction steps done. The builder counts as complete when sp equals spMax.
	/// </summary>
	public int sp;

	public int spMax;

	/// <summary>
	/// Matter paid for each construction step in LogicTick. MergeSpMatter multiplies it when steps
	/// are merged.
	/// </summary>
	public int spMatter;

	public int spEnergy;

	/// <summary>
	/// Holds one of the state constants below. LogicTick compares them by order (&lt;= 2, &gt;= 3,
	/// &gt;= 4), so their numeric order matters.
	/// </summary>
	public int state;

	/// <summary>
	/// Drained each tick in state 2 or 3. In state 4, workEnergy is drained instead.
	/// </summary>
	public int idleEnergy;

	public int workEnergy;

	/// <summary>
	/// Index into the growth-pattern builder array. Values of 0 or below make the
	/// RefreshAnimation_* methods do nothing.
	/// </summary>
	public int builderIndex;

	/// <summary>
	/// Pool id of the builder currently being fed, or 0 for none. During target selection it
	/// briefly holds a position in the connections array.
	/// </summary>
	public int buildCursor;

	/// <summary>
	/// Remaining transfer ticks before the builder returns to cooldown.
	/// </summary>
	public int buildChance;

	/// <summary>
	/// Ticks left before the next target is chosen. RefreshAnimation_Ground also writes -1 or 0
	/// here.
	/// </summary>
	public int buildCDTime;

	/// <summary>
	/// BuildLogic_Space sets the cooldown to this value plus one, because the decrement later in
	/// the same call uses up one tick at once.
	/// </summary>
	public const int buildCDTimeMax_Space = 60;

	public const int buildCDTimeMax_Ground = 10;

	public const int NOT_CONSTRUCTED = 0;

	public const int NO_POWER = 1;

	public const int NOT_ENOUGH_POWER = 2;

	public const int IDLE = 3;

	public const int WORKING = 4;

	/// <summary>
	/// Gives where energy sits between minEnergy and maxEnergy, without clamping. For example, min
	/// 100, max 300 and energy 200 give 0.5, and energy below the minimum gives a negative value.
	/// Equal bounds return 0 rather than dividing by zero.
	/// </summary>
	public double energyPressure
	{
		get
		{
			if (this.maxEnergy != this.minEnergy)
			{
				return (double)(this.energy - this.minEnergy) / (double)(this.maxEnergy - this.minEnergy);
			}
			return 0.0;
		}
	}

	public int energyCapacitor
	{
		get
		{
			return this.maxEnergy - this.minEnergy;
		}
	}

	/// <summary>
	/// Negative when energy is below minEnergy.
	/// </summary>
	public int energySurplus
	{
		get
		{
			return this.energy - this.minEnergy;
		}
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
	/// Overwrites every field with its default, so id becomes 0 and the slot reads as empty.
	/// </summary>
	public void Reset()
	{
		this = default(EnemyBuilderComponent);
	}

	/// <summary>
	/// Writes a leading zero byte, which Import reads and discards. state is narrowed to short, and
	/// the four build fields to ushort, so values outside those ranges wrap.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.id);
		if (this.id > 0)
		{
			w.Write(this.enemyId);
			w.Write(this.matter);
			w.Write(this.energy);
			w.Write(this.minMatter);
			w.Write(this.minEnergy);
			w.Write(this.maxMatter);
			w.Write(this.maxEnergy);
			w.Write(this.genMatter);
			w.Write(this.genEnergy);
			w.Write(this.sp);
			w.Write(this.spMax);
			w.Write(this.spMatter);
			w.Write(this.spEnergy);
			w.Write((short)this.state);
			w.Write(this.idleEnergy);
			w.Write(this.workEnergy);
			w.Write((ushort)this.builderIndex);
			w.Write((ushort)this.buildCursor);
			w.Write((ushort)this.buildChance);
			// RefreshAnimation_Ground can leave -1 here, which would wrap to 65535 as a ushort.
			// The value is clamped on the struct itself, so exporting also changes it.
			if (this.buildCDTime < 0)
			{
				this.buildCDTime = 0;
			}
			w.Write((ushort)this.buildCDTime);
		}
	}

	/// <summary>
	/// Mirrors Export field for field. For an empty slot only id is read and every other field
	/// keeps its prior value.
	/// </summary>
	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		if (this.id > 0)
		{
			this.enemyId = r.ReadInt32();
			this.matter = r.ReadInt32();
			this.energy = r.ReadInt32();
			this.minMatter = r.ReadInt32();
			this.minEnergy = r.ReadInt32();
			this.maxMatter = r.ReadInt32();
			this.maxEnergy = r.ReadInt32();
			this.genMatter = r.ReadInt32();
			this.genEnergy = r.ReadInt32();
			this.sp = r.ReadInt32();
			this.spMax = r.ReadInt32();
			this.spMatter = r.ReadInt32();
			this.spEnergy = r.ReadInt32();
			this.state = (int)r.ReadInt16();
			this.idleEnergy = r.ReadInt32();
			this.workEnergy = r.ReadInt32();
			this.builderIndex = (int)r.ReadUInt16();
			this.buildCursor = (int)r.ReadUInt16();
			this.buildChance = (int)r.ReadUInt16();
			this.buildCDTime = (int)r.ReadUInt16();
		}
	}

	/// <summary>
	/// Has two modes. While sp &lt; spMax, the state is 0 and one step is paid for only if both
	/// energy and matter cover it; otherwise nothing changes. Once complete, the power state is
	/// set, then generation, then the drain. Example: with workEnergy 10, idleEnergy 4, energy 7
	/// and no generation, state becomes 2 and energy falls to 3. On the next tick, 3 is below
	/// idleEnergy, so state becomes 1 and energy is cleared to 0.
	/// </summary>
	public void LogicTick()
	{
		if (this.sp < this.spMax)
		{
			this.state = 0;
			if (this.energy >= this.spEnergy && this.matter >= this.spMatter)
			{
				this.sp++;
				this.energy -= this.spEnergy;
				this.matter -= this.spMatter;
				if (this.sp == this.spMax)
				{
					// Clearing the cooldown on completion lets the next BuildLogic call start
					// choosing a target at once.
					this.buildCDTime = 0;
				}
				return;
			}
		}
		else
		{
			if (this.energy < this.workEnergy)
			{
				this.state = ((this.energy < this.idleEnergy) ? 1 : 2);
			}
			else if (this.state <= 2)
			{
				this.state = 3;
			}
			if (this.genMatter > 0 && this.state >= 3 && this.matter < this.maxMatter)
			{
				this.matter += this.genMatter;
				this.state = 4;
			}
			// Energy generation does not depend on the power state. It also sets state 4, so the
			// workEnergy drain below applies in the same tick.
			if (this.genEnergy > 0 && this.energy < this.maxEnergy)
			{
				this.energy += this.genEnergy;
				this.state = 4;
			}
			if (this.state >= 4)
			{
				this.energy -= this.workEnergy;
				return;
			}
			if (this.state > 1)
			{
				this.energy -= this.idleEnergy;
				return;
			}
			// Reached only in state 1 with no generation. The remaining energy is cleared.
			this.energy = 0;
		}
	}

	/// <summary>
	/// Called each tick, this first runs the transfer phase when there is no cooldown. If the
	/// cursor is 0, or its slot's id no longer matches, or the target is complete, the cooldown is
	/// set to 1. The block below then decrements that to 0, so a new target is selected within the
	/// same call.
	/// </summary>
	public void BuildLogic_Space(EnemyDFHiveSystem hive, EnemyBuilderComponent[] builderPool, GrowthPattern_DFSpace.Builder[] pbuilders)
	{
		if (this.buildCDTime <= 0)
		{
			if (this.buildCursor == 0 || builderPool[this.buildCursor].id != this.buildCursor || builderPool[this.buildCursor].sp == builderPool[this.buildCursor].spMax)
			{
				this.buildCursor = 0;
				this.buildChance = 0;
				this.buildCDTime = 1;
			}
			else
			{
				ref EnemyBuilderComponent ptr = ref builderPool[this.buildCursor];
				// Tops the target up toward three steps' worth of matter, capped by the pattern's
				// matterSpeed and by this builder's own matter. Example: spMatter 100 and target
				// matter 50 give 250; matterSpeed 120 cuts that to 120; own matter 80 cuts it to
				// 80.
				int num = ptr.spMatter * 3 - ptr.matter;
				int num2 = (int)pbuilders[ptr.builderIndex].matterSpeed;
				num = ((num < num2) ? num : num2);
				num = ((this.matter < num) ? this.matter : num);
				// Tops energy up toward two steps' worth, limited only by this builder's own
				// energy. A negative result, when the target already holds more, skips the
				// transfer below.
				int num3 = ptr.spEnergy * 2 - ptr.energy;
				num3 = ((this.energy < num3) ? this.energy : num3);
				if (num > 0)
				{
					ptr.matter += num;
					this.matter -= num;
					this.state = 4;
					// Only matter sent from space builders is added to the hive's consumption
					// statistic.
					hive.matterConsumeStat += num;
				}
				if (num3 > 0)
				{
					ptr.energy += num3;
					this.energy -= num3;
					this.state = 4;
				}
				// When the chances run out, the cooldown is set to 61. The decrement below makes
				// that 60 in the same call.
				this.buildChance--;
				if (this.buildChance <= 0)
				{
					this.buildCursor = 0;
					this.buildChance = 0;
					this.buildCDTime = 60 + 1;
				}
			}
		}
		if (this.buildCDTime > 0)
		{
			this.buildCDTime--;
			if (this.buildCDTime <= 0)
			{
				this.buildCDTime = 0;
				this.buildChance = 0;
				this.buildCursor = 0;
				int[] connections = pbuilders[this.builderIndex].connections;
				int num4 = connections.Length;
				if (num4 > 0)
				{
					// Picks a random connection from the hive's seed. buildCursor is used here as
					// a position in connections, not as a pool id.
					this.buildCursor = RandomTable.Integer(ref hive.rtseed, num4);
					// A connection whose rank is above the hive's evolve rank is skipped this
					// round.
					if ((int)pbuilders[connections[this.buildCursor]].rank <= (int)hive.evolve.rank)
					{
						int instBuilderId = (int)pbuilders[connections[this.buildCursor]].instBuilderId;
						// An instBuilderId of 0 means the connection has no instance yet. A spawn
						// is requested only when own matter exceeds half the connection's
						// matterSpeed. Either way the cooldown stays 0, so selection runs again on
						// the next call.
						if (instBuilderId == 0)
						{
							if (this.matter > (int)pbuilders[connections[this.buildCursor]].matterSpeed / 2)
							{
								hive.AddEnemyDeferred(connections[this.buildCursor]);
							}
							this.buildCursor = 0;
							return;
						}
						this.buildCursor = instBuilderId;
						// A complete instance needs no feeding, so the cursor is dropped and
						// selection repeats on the next call.
						if (builderPool[instBuilderId].sp == builderPool[instBuilderId].spMax)
						{
							this.buildCursor = 0;
							return;
						}
						// Sets the transfer length to 2^(k/10 + 3.5) rounded to nearest, where k
						// is the random integer. For example, k = 0 gives 2^3.5 ≈ 11.3, which
						// becomes 11, and k = 10 gives ≈ 22.6, which becomes 23.
						this.buildChance = (int)(Mathf.Pow(2f, (float)RandomTable.Integer(ref hive.rtseed, 50) / 10f + 3.5f) + 0.5f);
						return;
					}
					else
					{
						this.buildCursor = 0;
					}
				}
			}
		}
	}

	/// <summary>
	/// Follows the same two-phase logic as BuildLogic_Space, with these differences: pattern data
	/// and rank come from the base, the cooldown is 10 + 1 ticks, matter is not counted in a
	/// statistic, spawn requests carry the base id, and the chance formula differs.
	/// </summary>
	public void BuildLogic_Ground(EnemyDFGroundSystem system, EnemyBuilderComponent[] builderPool, DFGBaseComponent @base)
	{
		if (this.buildCDTime <= 0)
		{
			if (this.buildCursor == 0 || builderPool[this.buildCursor].id != this.buildCursor || builderPool[this.buildCursor].sp == builderPool[this.buildCursor].spMax)
			{
				this.buildCursor = 0;
				this.buildChance = 0;
				this.buildCDTime = 1;
			}
			else
			{
				ref EnemyBuilderComponent ptr = ref builderPool[this.buildCursor];
				int num = ptr.spMatter * 3 - ptr.matter;
				int num2 = (int)@base.pbuilders[ptr.builderIndex].matterSpeed;
				num = ((num < num2) ? num : num2);
				num = ((this.matter < num) ? this.matter : num);
				int num3 = ptr.spEnergy * 2 - ptr.energy;
				num3 = ((this.energy < num3) ? this.energy : num3);
				if (num > 0)
				{
					ptr.matter += num;
					this.matter -= num;
					this.state = 4;
				}
				if (num3 > 0)
				{
					ptr.energy += num3;
					this.energy -= num3;
					this.state = 4;
				}
				this.buildChance--;
				if (this.buildChance <= 0)
				{
					this.buildCursor = 0;
					this.buildChance = 0;
					this.buildCDTime = 10 + 1;
				}
			}
		}
		if (this.buildCDTime > 0)
		{
			this.buildCDTime--;
			if (this.buildCDTime <= 0)
			{
				this.buildCDTime = 0;
				this.buildChance = 0;
				this.buildCursor = 0;
				int[] connections = @base.pbuilders[this.builderIndex].connections;
				int num4 = connections.Length;
				if (num4 > 0)
				{
					this.buildCursor = RandomTable.Integer(ref system.rtseed, num4);
					if ((int)@base.pbuilders[connections[this.buildCursor]].rank <= (int)@base.evolve.rank)
					{
						int instBuilderId = (int)@base.pbuilders[connections[this.buildCursor]].instBuilderId;
						if (instBuilderId == 0)
						{
							if (this.matter > (int)@base.pbuilders[connections[this.buildCursor]].matterSpeed / 2)
							{
								system.AddEnemyDeferred((int)@base.id, connections[this.buildCursor]);
							}
							this.buildCursor = 0;
							return;
						}
						this.buildCursor = instBuilderId;
						if (builderPool[instBuilderId].sp == builderPool[instBuilderId].spMax)
						{
							this.buildCursor = 0;
							return;
						}
						// Example: with k = 0, 2^4 = 16, so the builder gets 16 transfer ticks.
						this.buildChance = (int)(Mathf.Pow(2f, (float)RandomTable.Integer(ref system.rtseed, 30) / 10f + 4f) + 0.5f);
						return;
					}
					else
					{
						this.buildCursor = 0;
					}
				}
			}
		}
	}

	/// <summary>
	/// Any state above 0 forces immediate mode, but a turret whose animation time is past 2 keeps
	/// its own timeline. Connectors show plain progress. Immediate mode snaps to the staged time.
	/// Otherwise buildCDTime is set to -1 while the animation has not yet reached the stage for the
	/// next step, and to 0 once it has.
	/// </summary>
	public void RefreshAnimation_Ground(GrowthPattern_DFGround.Builder[] pbuilders, ref AnimData anim, bool immediate)
	{
		if (this.builderIndex <= 0)
		{
			return;
		}
		if (this.state > 0)
		{
			immediate = true;
		}
		bool isTurret = pbuilders[this.builderIndex].isTurret;
		if (isTurret && anim.time > 2f)
		{
			immediate = false;
		}
		if (pbuilders[this.builderIndex].isConn)
		{
			anim.time = this.spProgress;
		}
		else if (immediate)
		{
			anim.time = this.groundBuildingAnimTime;
			if (this.state == 0)
			{
				this.buildCDTime = 0;
			}
		}
		else
		{
			// Uses integer division. Example: sp 3 and spMax 10 give 16 / 10 = 1, plus 1 is 2,
			// times 0.2 is 0.4.
			float num = ((this.sp + 1) * 4 / this.spMax + 1) * 0.2f;
			this.buildCDTime = ((anim.time < num) ? -1 : 0);
		}
		if (!isTurret)
		{
			anim.state = (uint)this.state;
			// Power shows 1 only when energy covers idleEnergy.
			anim.power = ((this.energy >= this.idleEnergy) ? 1f : 0f);
		}
	}

	/// <summary>
	/// Rounds progress down to five stages from 0.2 to 1.0, using integer division. For example, sp
	/// 5 of 10 gives 0.6 and sp equal to spMax gives 1.0. sp 0 returns 0.05 so the building is not
	/// fully hidden.
	/// </summary>
	public float groundBuildingAnimTime
	{
		get
		{
			if (this.sp == 0)
			{
				return 0.05f;
			}
			return (this.sp * 4 / this.spMax + 1) * 0.2f;
		}
	}

	/// <summary>
	/// The space variant has no immediate flag. Non-connectors always show sp / spMax, except
	/// turrets whose animation time is past 2.
	/// </summary>
	public void RefreshAnimation_Space(GrowthPattern_DFSpace.Builder[] pbuilders, ref AnimData anim)
	{
		if (this.builderIndex <= 0)
		{
			return;
		}
		bool isTurret = pbuilders[this.builderIndex].isTurret;
		if (pbuilders[this.builderIndex].isConn)
		{
			anim.time = this.spProgress;
		}
		else if (!isTurret || anim.time <= 2f)
		{
			anim.time = this.spaceBuildingAnimTime;
		}
		if (!isTurret)
		{
			anim.state = (uint)this.state;
			anim.power = ((this.energy >= this.idleEnergy) ? 1f : 0f);
		}
	}

	public float spaceBuildingAnimTime
	{
		get
		{
			return (float)this.sp / (float)this.spMax;
		}
	}

	public float spProgress
	{
		get
		{
			return (float)this.sp / (float)this.spMax;
		}
	}

	/// <summary>
	/// Merges every scale steps into one. The step matter cost is multiplied, while spMax and sp
	/// are divided with rounding half up. spMax never drops below 1, and sp that had progress never
	/// rounds to 0. Example: spMatter 10, spMax 100, sp 7 and scale 4 give spMatter 40, spMax 25
	/// and sp 2 (1.75 rounded).
	/// </summary>
	private void MergeSpMatter(int scale)
	{
		this.spMatter *= scale;
		this.spMax = (int)((double)this.spMax / (double)scale + 0.5);
		if (this.spMax < 1)
		{
			this.spMax = 1;
		}
		bool hadProgress = this.sp > 0;
		this.sp = (int)((double)this.sp / (double)scale + 0.5);
		if (hadProgress && this.sp < 1)
		{
			this.sp = 1;
		}
	}

	/// <summary>
	/// Applies a space pattern entry and turns the pattern's matterProvided into construction
	/// progress and stored matter. It then merges steps and derives energy and state.
	/// </summary>
	public void SetPatternMatter(ref GrowthPattern_DFSpace.Builder pbuilder)
	{
		if (this.spMatter < 1)
		{
			this.spMatter = 1;
		}
		// Scales the step count by lengthFactor, rounded to nearest.
		this.spMax = (int)(this.spMax * pbuilder.lengthFactor + 0.5);
		if (this.builderIndex == 1)
		{
			// For builderIndex 1, progress is taken from the virtual hive's remaining matter minus
			// matterProvided, and matter is set to matterProvided. Energy is set from a fixed
			// total only when the builder is still incomplete.
			int num = EnemyDFConfigs.VirtualHiveRemainMatterByTicks(0);
			this.sp = (num - pbuilder.matterProvided) / this.spMatter;
			if (this.sp >= this.spMax)
			{
				this.sp = this.spMax;
			}
			else
			{
				this.energy = 81000000 - this.sp * this.spEnergy;
			}
			this.matter = ((pbuilder.matterProvided > 0) ? pbuilder.matterProvided : 0);
		}
		else
		{
			// Uses spMax exactly when the provided matter equals the matter needed, so rounding
			// cannot leave a finished builder one step short. Otherwise progress is rounded:
			// spMatter 30 with 100 provided gives 3.
			this.sp = ((pbuilder.matterProvided > 0 && pbuilder.matterProvided == pbuilder.matterNeeded) ? this.spMax : ((int)((double)pbuilder.matterProvided / (double)this.spMatter + 0.5)));
			if (this.sp > this.spMax)
			{
				this.sp = this.spMax;
			}
			// Matter beyond the full build cost becomes stored matter, capped at maxMatter.
			int num2 = pbuilder.matterProvided - this.spMax * this.spMatter;
			if (num2 > 0)
			{
				this.matter = num2;
			}
			if (this.matter > this.maxMatter)
			{
				this.matter = this.maxMatter;
			}
		}
		// Adding 0.99999 before truncating approximates a ceiling. Example: matterSpeed 100 and
		// spMatter 30 give 3.33, which becomes 4, so steps are merged by 4. This runs after sp is
		// set, so sp is rescaled as well.
		int num3 = (int)((double)pbuilder.matterSpeed / (double)this.spMatter + 0.99999);
		if (num3 > 1)
		{
			this.MergeSpMatter(num3);
		}
		// A finished builder starts at the midpoint of its energy range. An unfinished one is
		// given at least two steps' worth of energy.
		if (this.sp >= this.spMax)
		{
			this.energy = (this.minEnergy + this.maxEnergy) / 2;
		}
		else if (this.energy < this.spEnergy * 2)
		{
			this.energy = this.spEnergy * 2;
		}
		// Derives the state the same way as LogicTick's completed branch, but without generation
		// or drain.
		if (this.sp < this.spMax)
		{
			this.state = 0;
			return;
		}
		if (this.energy < this.workEnergy)
		{
			this.state = ((this.energy < this.idleEnergy) ? 1 : 2);
			return;
		}
		if (this.state <= 2)
		{
			this.state = 3;
		}
	}

	/// <summary>
	/// Applies only the step scaling and merging plus the state derivation. sp, matter and energy
	/// keep their current values.
	/// </summary>
	public void SetPattern(ref GrowthPattern_DFSpace.Builder pbuilder)
	{
		if (this.spMatter < 1)
		{
			this.spMatter = 1;
		}
		this.spMax = (int)(this.spMax * pbuilder.lengthFactor + 0.5);
		int num = (int)((double)pbuilder.matterSpeed / (double)this.spMatter + 0.99999);
		if (num > 1)
		{
			this.MergeSpMatter(num);
		}
		if (this.sp < this.spMax)
		{
			this.state = 0;
			return;
		}
		if (this.energy < this.workEnergy)
		{
			this.state = ((this.energy < this.idleEnergy) ? 1 : 2);
			return;
		}
		if (this.state <= 2)
		{
			this.state = 3;
		}
	}

	/// <summary>
	/// Matches the space variant's general branch, but an unfinished builder's energy is set to
	/// exactly two steps' worth rather than raised to at least that.
	/// </summary>
	public void SetPatternMatter(ref GrowthPattern_DFGround.Builder pbuilder)
	{
		if (this.spMatter < 1)
		{
			this.spMatter = 1;
		}
		this.spMax = (int)(this.spMax * pbuilder.lengthFactor + 0.5);
		this.sp = ((pbuilder.matterProvided > 0 && pbuilder.matterProvided == pbuilder.matterNeeded) ? this.spMax : ((int)((double)pbuilder.matterProvided / (double)this.spMatter + 0.5)));
		if (this.sp > this.spMax)
		{
			this.sp = this.spMax;
		}
		int num = pbuilder.matterProvided - this.spMax * this.spMatter;
		if (num > 0)
		{
			this.matter = num;
		}
		if (this.matter > this.maxMatter)
		{
			this.matter = this.maxMatter;
		}
		int num2 = (int)((double)pbuilder.matterSpeed / (double)this.spMatter + 0.99999);
		if (num2 > 1)
		{
			this.MergeSpMatter(num2);
		}
		if (this.sp >= this.spMax)
		{
			this.energy = (this.minEnergy + this.maxEnergy) / 2;
		}
		else
		{
			this.energy = this.spEnergy * 2;
		}
		if (this.sp < this.spMax)
		{
			this.state = 0;
			return;
		}
		if (this.energy < this.workEnergy)
		{
			this.state = ((this.energy < this.idleEnergy) ? 1 : 2);
			return;
		}
		if (this.state <= 2)
		{
			this.state = 3;
		}
	}

	/// <summary>
	/// Ground counterpart of SetPattern, with identical logic.
	/// </summary>
	public void SetPattern(ref GrowthPattern_DFGround.Builder pbuilder)
	{
		if (this.spMatter < 1)
		{
			this.spMatter = 1;
		}
		this.spMax = (int)(this.spMax * pbuilder.lengthFactor + 0.5);
		int num = (int)((double)pbuilder.matterSpeed / (double)this.spMatter + 0.99999);
		if (num > 1)
		{
			this.MergeSpMatter(num);
		}
		if (this.sp < this.spMax)
		{
			this.state = 0;
			return;
		}
		if (this.energy < this.workEnergy)
		{
			this.state = ((this.energy < this.idleEnergy) ? 1 : 2);
			return;
		}
		if (this.state <= 2)
		{
			this.state = 3;
		}
	}

	/// <summary>
	/// Draws a debug panel using Unity immediate-mode GUILayout calls, so it must run inside an
	/// OnGUI pass. Every state of 4 or above is labelled Working.
	/// </summary>
	public void DebugGUI()
	{
		GUILayout.Space(6f);
		GUILayout.Label(string.Format("Builder [{0}] Info", this.id), Array.Empty<GUILayoutOption>());
		GUILayout.BeginHorizontal(Array.Empty<GUILayoutOption>());
		GUILayout.Label("Sp", new GUILayoutOption[]
		{
			GUILayout.Width(60f)
		});
		GUILayout.Label((this.sp == this.spMax) ? string.Format("{0}", this.spMax) : string.Format("{0}/{1}", this.sp, this.spMax), Array.Empty<GUILayoutOption>());
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal(Array.Empty<GUILayoutOption>());
		GUILayout.Label("State", new GUILayoutOption[]
		{
			GUILayout.Width(60f)
		});
		if (this.state == 0)
		{
			GUILayout.Label("Not constructed", Array.Empty<GUILayoutOption>());
		}
		else if (this.state == 1)
		{
			GUILayout.Label("No power", Array.Empty<GUILayoutOption>());
		}
		else if (this.state == 2)
		{
			GUILayout.Label("Low power", Array.Empty<GUILayoutOption>());
		}
		else if (this.state == 3)
		{
			GUILayout.Label("Idle", Array.Empty<GUILayoutOption>());
		}
		else
		{
			GUILayout.Label("Working", Array.Empty<GUILayoutOption>());
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal(Array.Empty<GUILayoutOption>());
		GUILayout.Label("Matter", new GUILayoutOption[]
		{
			GUILayout.Width(60f)
		});
		GUILayout.Label(string.Format("{0}/{1}/{2}", this.matter, this.minMatter, this.maxMatter), Array.Empty<GUILayoutOption>());
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal(Array.Empty<GUILayoutOption>());
		GUILayout.Label("Energy", new GUILayoutOption[]
		{
			GUILayout.Width(60f)
		});
		GUILayout.Label(EnemyBuilderComponent.EnergyString(this.energy) + "/" + EnemyBuilderComponent.EnergyString(this.minEnergy) + "/" + EnemyBuilderComponent.EnergyString(this.maxEnergy), Array.Empty<GUILayoutOption>());
		GUILayout.EndHorizontal();
		if (this.sp < this.spMax)
		{
			GUILayout.BeginHorizontal(Array.Empty<GUILayoutOption>());
			GUILayout.Label("Matter -/+", new GUILayoutOption[]
			{
				GUILayout.Width(85f)
			});
			GUILayout.Label(string.Format("-{0} / sp", this.spMatter), Array.Empty<GUILayoutOption>());
			GUILayout.EndHorizontal();
		}
		else if (this.genMatter > 0)
		{
			GUILayout.BeginHorizontal(Array.Empty<GUILayoutOption>());
			GUILayout.Label("Matter -/+", new GUILayoutOption[]
			{
				GUILayout.Width(85f)
			});
			GUILayout.Label(string.Format("+{0}", this.genMatter), Array.Empty<GUILayoutOption>());
			GUILayout.EndHorizontal();
		}
		GUILayout.BeginHorizontal(Array.Empty<GUILayoutOption>());
		GUILayout.Label("Energy -/+", new GUILayoutOption[]
		{
			GUILayout.Width(85f)
		});
		if (this.sp >= this.spMax)
		{
			// Labels the builder as a pure generator, a pure consumer, or a mixed builder,
			// depending on which energy rates are zero.
			if (this.workEnergy == 0 && this.idleEnergy == 0 && this.genEnergy > 0)
			{
				GUILayout.Label("+" + EnemyBuilderComponent.PowerString(this.genEnergy), Array.Empty<GUILayoutOption>());
			}
			else if (this.workEnergy > 0 && this.idleEnergy > 0 && this.genEnergy == 0)
			{
				GUILayout.Label(string.Concat(new string[]
				{
					"-",
					EnemyBuilderComponent.PowerString(this.workEnergy),
					"/-",
					EnemyBuilderComponent.PowerString(this.idleEnergy)
				}), Array.Empty<GUILayoutOption>());
			}
			else
			{
				GUILayout.Label(string.Concat(new string[]
				{
					"-",
					EnemyBuilderComponent.PowerString(this.workEnergy),
					"/-",
					EnemyBuilderComponent.PowerString(this.idleEnergy),
					"/+",
					EnemyBuilderComponent.PowerString(this.genEnergy)
				}), Array.Empty<GUILayoutOption>());
			}
		}
		else
		{
			GUILayout.Label("-" + EnemyBuilderComponent.EnergyString(this.spEnergy) + " / sp", Array.Empty<GUILayoutOption>());
		}
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal(Array.Empty<GUILayoutOption>());
		GUILayout.Label("PBIndex", new GUILayoutOption[]
		{
			GUILayout.Width(85f)
		});
		GUILayout.Label(this.builderIndex.ToString(), Array.Empty<GUILayoutOption>());
		GUILayout.EndHorizontal();
		// While a transfer is active, the cooldown line is skipped.
		if (this.buildChance > 0)
		{
			GUILayout.BeginHorizontal(Array.Empty<GUILayoutOption>());
			GUILayout.Label("Building", new GUILayoutOption[]
			{
				GUILayout.Width(85f)
			});
			GUILayout.Label(string.Format("[{0}] : {1} chance(s)", this.buildCursor, this.buildChance), Array.Empty<GUILayoutOption>());
			GUILayout.EndHorizontal();
			return;
		}
		if (this.buildCDTime > 0)
		{
			GUILayout.BeginHorizontal(Array.Empty<GUILayoutOption>());
			GUILayout.Label("Building", new GUILayoutOption[]
			{
				GUILayout.Width(85f)
			});
			GUILayout.Label(string.Format("Waiting for {0} ticks", this.buildCDTime), Array.Empty<GUILayoutOption>());
			GUILayout.EndHorizontal();
		}
	}

	/// <summary>
	/// The buffer starts as nine spaces and a unit letter for WriteKMG1000 to fill. 1000L makes the
	/// multiplication 64-bit so large energies do not overflow an int. TrimStart with no characters
	/// removes the leftover leading whitespace.
	/// </summary>
	public static string EnergyString(int energy)
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder("         J");
		StringBuilderUtility.WriteKMG1000(sb, 8, 1000L * energy, true);
		return sb.ToString().TrimStart(Array.Empty<char>());
	}

	public static string PowerString(int energy)
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder("         W");
		StringBuilderUtility.WriteKMG1000(sb, 8, 1000L * energy, true);
		return sb.ToString().TrimStart(Array.Empty<char>());
	}
}
