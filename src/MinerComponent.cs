/*
 * Holds one miner's state for vein, oil and water extraction and advances it each tick.
 * InternalUpdate adds progress to time against period, turns whole periods into waiting items,
 * drains vein amounts through a seeded random draw, and pushes up to four items per call into
 * insertTarget through the factory. DetermineState and SetPCState read the same time and period
 * fields to pick a work state and a power demand. Export and Import carry the fields through a
 * versioned binary layout. The removal helpers shift entries down so the first veinCount slots of
 * veins hold the vein ids in use.
 */
using System;
using System.IO;
using UnityEngine;

public struct MinerComponent
{
	public void Export(BinaryWriter w)
	{
		// Writes a leading version number of 1; Import reads it first and expects speedDamper only
		// when it is at least 1.
		w.Write(1);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.pcId);
		w.Write((int)this.type);
		w.Write(this.speed);
		w.Write(this.speedDamper);
		w.Write(this.time);
		w.Write(this.period);
		w.Write(this.insertTarget);
		w.Write((int)this.workstate);
		// A null veins array is written as a count of 0 with no entries.
		if (this.veins != null)
		{
			w.Write(this.veinCount);
			for (int i = 0; i < this.veinCount; i++)
			{
				w.Write(this.veins[i]);
			}
		}
		else
		{
			w.Write(0);
		}
		w.Write(this.currentVeinIndex);
		w.Write(this.minimumVeinAmount);
		w.Write(this.productId);
		w.Write(this.productCount);
		w.Write(this.seed);
	}

	public void Import(BinaryReader r)
	{
		int num = r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.pcId = r.ReadInt32();
		this.type = (EMinerType)r.ReadInt32();
		this.speed = r.ReadInt32();
		// Data with a version below 1 has no speedDamper field, so the damper defaults to 1 and
		// leaves speed unscaled.
		if (num >= 1)
		{
			this.speedDamper = r.ReadSingle();
		}
		else
		{
			this.speedDamper = 1f;
		}
		this.time = r.ReadInt32();
		this.period = r.ReadInt32();
		this.insertTarget = r.ReadInt32();
		this.workstate = (EWorkState)r.ReadInt32();
		this.veinCount = r.ReadInt32();
		// With a count of 0 the existing veins array is left as it is; only veinCount marks it
		// empty.
		if (this.veinCount > 0)
		{
			this.veins = new int[this.veinCount];
			for (int i = 0; i < this.veinCount; i++)
			{
				this.veins[i] = r.ReadInt32();
			}
		}
		this.currentVeinIndex = r.ReadInt32();
		this.minimumVeinAmount = r.ReadInt32();
		this.productId = r.ReadInt32();
		this.productCount = r.ReadInt32();
		this.seed = r.ReadUInt32();
	}

	public void SetEmpty()
	{
		this.id = 0;
		this.entityId = 0;
		this.pcId = 0;
		this.type = EMinerType.None;
		this.speed = 0;
		this.speedDamper = 0f;
		this.time = 0;
		this.period = 0;
		this.insertTarget = 0;
		this.workstate = EWorkState.Idle;
		this.veinCount = 0;
		// The veins array is cleared but kept, so a later InitVeinArray with a count no larger
		// than its length reuses it.
		if (this.veins != null)
		{
			Array.Clear(this.veins, 0, this.veins.Length);
		}
		this.currentVeinIndex = 0;
		this.productId = 0;
		this.productCount = 0;
	}

	/// <summary>
	/// Allocates only when veins is missing or too short, then zeroes every slot so callers fill
	/// the first vcnt; a zero count just marks the list empty.
	/// </summary>
	public void InitVeinArray(int vcnt)
	{
		if (vcnt == 0)
		{
			this.veinCount = 0;
			return;
		}
		if (this.veins == null || this.veins.Length < vcnt)
		{
			this.veins = new int[vcnt];
		}
		this.veinCount = vcnt;
		Array.Clear(this.veins, 0, this.veins.Length);
	}

	/// <summary>
	/// Removes zero ids in place while keeping order, then zeroes the tail; for example [5,0,7]
	/// with veinCount 3 becomes [5,7,0] with veinCount 2.
	/// </summary>
	public void ArrangeVeinArray()
	{
		if (this.veins == null)
		{
			return;
		}
		int i = 0;
		while (i < this.veinCount)
		{
			// i stays put after a removal because the shift moved the next unchecked id into slot
			// i.
			if (this.veins[i] == 0)
			{
				this.veinCount--;
				if (this.veinCount - i > 0)
				{
					Array.Copy(this.veins, i + 1, this.veins, i, this.veinCount - i);
				}
			}
			else
			{
				i++;
			}
		}
		if (this.veins.Length - this.veinCount > 0)
		{
			Array.Clear(this.veins, this.veinCount, this.veins.Length - this.veinCount);
		}
	}

	/// <summary>
	/// index must be below veinCount; for example removing index 0 from [3,4,5] leaves [4,5,0] with
	/// veinCount 2.
	/// </summary>
	public void RemoveVeinFromArray(int index)
	{
		if (this.veins == null)
		{
			return;
		}
		this.veins[index] = 0;
		this.veinCount--;
		if (this.veinCount - index > 0)
		{
			Array.Copy(this.veins, index + 1, this.veins, index, this.veinCount - index);
		}
		if (this.veins.Length - this.veinCount > 0)
		{
			Array.Clear(this.veins, this.veinCount, this.veins.Length - this.veinCount);
		}
	}

	/// <summary>
	/// Demand is speedDamper times speed squared divided by 100000000 for any state above Idle,
	/// else zero; speed 10000 with damper 1 gives 1.0.
	/// </summary>
	public void SetPCState(PowerConsumerComponent[] pcPool)
	{
		this.DetermineState();
		ref PowerConsumerComponent ptr = ref pcPool[this.pcId];
		ptr.SetRequiredEnergy((this.workstate > EWorkState.Idle) ? ((double)(this.speedDamper * (float)this.speed * (float)this.speed) / 100000000.0) : 0.0);
	}

	/// <summary>
	/// Vein and oil miners with no veins go Idle and reset time; otherwise time below period means
	/// Running and a full period means Full; other types are Idle.
	/// </summary>
	public void DetermineState()
	{
		if (this.type == EMinerType.Vein)
		{
			if (this.veinCount == 0)
			{
				this.time = 0;
				this.workstate = EWorkState.Idle;
				return;
			}
			if (this.time < this.period)
			{
				this.workstate = EWorkState.Running;
				return;
			}
			this.workstate = EWorkState.Full;
			return;
		}
		else if (this.type == EMinerType.Oil)
		{
			if (this.veinCount == 0)
			{
				this.time = 0;
				this.workstate = EWorkState.Idle;
				return;
			}
			if (this.time < this.period)
			{
				this.workstate = EWorkState.Running;
				return;
			}
			this.workstate = EWorkState.Full;
			return;
		}
		else
		{
			if (this.type == EMinerType.Water)
			{
				if (this.time < this.period)
				{
					this.workstate = EWorkState.Running;
					return;
				}
				this.workstate = EWorkState.Full;
				return;
			}
			else
			{
				this.workstate = EWorkState.Idle;
			}
			return;
		}
	}

	/// <summary>
	/// Keeps the smallest positive amount among listed veins whose pool id still matches. It stays
	/// int.MaxValue for non-vein miners or when no vein qualifies, and is 0 when the list is empty.
	/// </summary>
	public void GetMinimumVeinAmount(PlanetFactory factory, VeinData[] veinPool)
	{
		this.minimumVeinAmount = int.MaxValue;
		if (this.type != EMinerType.Vein)
		{
			return;
		}
		if (this.veinCount > 0)
		{
			for (int i = 0; i < this.veinCount; i++)
			{
				int num = this.veins[i];
				if (num > 0 && veinPool[num].id == num && veinPool[num].amount > 0 && veinPool[num].amount < this.minimumVeinAmount)
				{
					this.minimumVeinAmount = veinPool[num].amount;
				}
			}
			return;
		}
		this.minimumVeinAmount = 0;
	}

	public void GetTotalVeinAmount(VeinData[] veinPool)
	{
		this.totalVeinAmount = 0L;
		if (this.type == EMinerType.Vein)
		{
			for (int i = 0; i < this.veinCount; i++)
			{
				int num = this.veins[i];
				if (num > 0 && veinPool[num].id == num)
				{
					this.totalVeinAmount += (long)veinPool[num].amount;
				}
			}
		}
	}

	/// <summary>
	/// Returns 1 when progress was added to time this call, else 0. Power below 0.1 halts
	/// everything, output included, and no new items are made once 50 are waiting.
	/// </summary>
	public uint InternalUpdate(PlanetFactory factory, VeinData[] veinPool, float power, float miningRate, float miningSpeed, int[] productRegister)
	{
		if (power < 0.1f)
		{
			return 0U;
		}
		uint num = 0U;
		if (this.type == EMinerType.Vein)
		{
			if (this.veinCount > 0)
			{
				if (this.time <= this.period)
				{
					// Progress scales with veinCount, so a miner over three veins fills its period
					// three times as fast as over one.
					this.time += (int)(power * this.speedDamper * (float)this.speed * miningSpeed * (float)this.veinCount);
					num += 1U;
				}
				if (this.time >= this.period)
				{
					// currentVeinIndex moves on after a draw that leaves the vein non-empty and is
					// wrapped below, so the listed veins are mined in turn.
					int num2 = this.veins[this.currentVeinIndex];
					Assert.Positive((long)num2);
					lock (veinPool)
					{
						// A pool entry whose id is 0 is dropped from the list; the increment is
						// applied again before returning 0.
						if (veinPool[num2].id == 0)
						{
							this.RemoveVeinFromArray(this.currentVeinIndex);
							this.GetMinimumVeinAmount(factory, veinPool);
							if (this.veinCount > 1)
							{
								this.currentVeinIndex %= this.veinCount;
							}
							else
							{
								this.currentVeinIndex = 0;
							}
							this.time += (int)(power * this.speedDamper * (float)this.speed * miningSpeed * (float)this.veinCount);
							return 0U;
						}
						// Output continues only while the vein yields the product already held, so
						// one miner holds one item type.
						if (this.productCount < 50 && (this.productId == 0 || (int)this.productId == (int)veinPool[num2].productId))
						{
							this.productId = veinPool[num2].productId;
							// num3 counts whole periods; each cycle makes one item, and num4
							// counts the cycles used.
							int num3 = this.time / this.period;
							int num4 = 0;
							if (veinPool[num2].amount > 0)
							{
								if (miningRate > 0f)
								{
									int num5 = 0;
									// Each cycle still makes an item, but the vein loses a unit
									// only when the draw falls under miningRate; with rate 0.5
									// over 4 cycles about 2 units leave while 4 items are made.
									// The loop stops once draws reach the remaining amount.
									if (miningRate < 0.99999f)
									{
										for (int i = 0; i < num3; i++)
										{
											// Advances seed by a multiply-and-modulo step, so
											// draws follow from the saved seed; dividing by
											// 2147483646 gives a fraction from 0 to 1.
											this.seed = (uint)((ulong)(this.seed % 2147483646U + 1U) * 48271UL % 2147483647UL) - 1U;
											num5 += ((this.seed / 2.147483646E+09 < (double)miningRate) ? 1 : 0);
											num4++;
											if (num5 == veinPool[num2].amount)
											{
												break;
											}
										}
									}
									else
									{
										// At full rate each cycle costs one unit, limited by what
										// the vein still holds.
										num4 = ((num3 > veinPool[num2].amount) ? veinPool[num2].amount : num3);
										num5 = num4;
									}
									if (num5 > 0)
									{
										int groupIndex = (int)veinPool[num2].groupIndex;
										veinPool[num2].amount -= num5;
										if (veinPool[num2].amount < this.minimumVeinAmount)
										{
											this.minimumVeinAmount = veinPool[num2].amount;
										}
										factory.veinGroups[groupIndex].amount -= num5;
										// The animation value rises as the amount falls below
										// 20000; amount 10000 gives 1 - 0.5 = 0.5.
										factory.veinAnimPool[num2].time = ((veinPool[num2].amount < 20000) ? (1f - (float)veinPool[num2].amount * 5E-05f) : 0f);
										if (veinPool[num2].amount <= 0)
										{
											// An exhausted vein is removed from the factory and
											// its group recalculated before it leaves this miner's
											// list.
											factory.RemoveVeinWithComponents(num2);
											factory.RecalculateVeinGroup(groupIndex);
											factory.NotifyVeinExhausted();
											this.RemoveVeinFromArray(this.currentVeinIndex);
											this.GetMinimumVeinAmount(factory, veinPool);
										}
										else
										{
											this.currentVeinIndex++;
										}
									}
								}
								else
								{
									// A rate of zero or less makes every cycle yield without
									// draining the vein.
									num4 = num3;
								}
								this.productCount += num4;
								lock (productRegister)
								{
									productRegister[(int)this.productId] += num4;
									factory.AddMiningFlagUnsafe(veinPool[num2].type);
									factory.AddVeinMiningFlagUnsafe(veinPool[num2].type);
								}
							}
							else
							{
								this.RemoveVeinFromArray(this.currentVeinIndex);
								this.GetMinimumVeinAmount(factory, veinPool);
							}
							// Only used cycles are subtracted, so leftover time carries into the
							// next tick.
							this.time -= this.period * num4;
							if (this.veinCount > 1)
							{
								this.currentVeinIndex %= this.veinCount;
							}
							else
							{
								this.currentVeinIndex = 0;
							}
						}
					}
				}
			}
		}
		else if (this.type == EMinerType.Oil)
		{
			if (this.veinCount > 0)
			{
				int num7 = (int)this.veins[0];
				lock (veinPool)
				{
					// Oil progress scales with the vein amount times oilSpeedMultiplier instead of
					// a vein count; adding 0.5 rounds the increment.
					float num8 = (float)veinPool[num7].amount * VeinData.oilSpeedMultiplier;
					if (this.time < this.period)
					{
						this.time += (int)(power * this.speedDamper * (float)this.speed * miningSpeed * num8 + 0.5f);
						num += 1U;
					}
					if (this.time >= this.period && this.productCount < 50)
					{
						this.productId = veinPool[num7].productId;
						int num9 = this.time / this.period;
						int num10 = 0;
						// num12 caps the drain at the amount above 2500, so oil never falls below
						// 2500, while every cycle still makes an item.
						if (miningRate > 0f && veinPool[num7].amount > 2500)
						{
							int num11 = 0;
							int num12 = veinPool[num7].amount - 2500;
							for (int j = 0; j < num9; j++)
							{
								this.seed = (uint)((ulong)(this.seed % 2147483646U + 1U) * 48271UL % 2147483647UL) - 1U;
								num11 += ((this.seed / 2.147483646E+09 < (double)miningRate) ? 1 : 0);
								num10++;
							}
							if (num11 > 0)
							{
								if (num11 > num12)
								{
									num11 = num12;
								}
								veinPool[num7].amount -= num11;
								factory.veinGroups[(int)veinPool[num7].groupIndex].amount -= num11;
								factory.veinAnimPool[num7].time = ((veinPool[num7].amount < 25000) ? (1f - (float)veinPool[num7].amount * VeinData.oilSpeedMultiplier) : 0f);
							}
						}
						else
						{
							num10 = num9;
						}
						this.productCount += num10;
						lock (productRegister)
						{
							productRegister[(int)this.productId] += num10;
						}
						this.time -= this.period * num10;
					}
				}
			}
		}
		else if (this.type == EMinerType.Water)
		{
			if (this.time < this.period)
			{
				this.time += (int)(power * this.speedDamper * (float)this.speed * miningSpeed);
				num += 1U;
			}
			if (this.time >= this.period)
			{
				int num14 = this.time / this.period;
				// The planet's waterItemId sets the product; when it is not positive, time is
				// still consumed but nothing is made.
				if (this.productCount < 50)
				{
					this.productId = factory.planet.waterItemId;
					if (this.productId > 0)
					{
						this.productCount += num14;
						lock (productRegister)
						{
							productRegister[(int)this.productId] += num14;
						}
					}
					else
					{
						this.productId = 0;
					}
					this.time -= this.period * num14;
				}
			}
		}
		if (this.productCount > 0 && (this.insertTarget > 0 && this.productId > 0))
		{
			// Batch size follows throughput: 36000000 / period * miningSpeed, times veinCount or
			// the oil factor, then (value - 0.01) / 1800 + 1 clamped to 1..4; a throughput of 3600
			// gives 3599 / 1800 + 1 = 2.
			double num15 = 36000000.0 / (double)this.period * (double)miningSpeed;
			if (this.type == EMinerType.Vein)
			{
				num15 *= (double)this.veinCount;
			}
			else if (this.type == EMinerType.Oil)
			{
				num15 *= (double)((float)veinPool[(int)this.veins[0]].amount * VeinData.oilSpeedMultiplier);
			}
			int num16 = (int)(num15 - 0.009999999776482582) / 1800 + 1;
			num16 = ((num16 < 4) ? ((num16 < 1) ? 1 : num16) : 4);
			int num17 = (this.productCount < num16) ? this.productCount : num16;
			byte b;
			int num18 = factory.InsertInto(this.insertTarget, 0, this.productId, (byte)num17, 0, out b);
			// Only what InsertInto accepted leaves productCount; the rest waits for a later tick.
			this.productCount -= num18;
			// An emptied vein miner drops its product so its next vein may yield another item; oil
			// and water miners keep theirs.
			if (this.productCount == 0 && this.type == EMinerType.Vein)
			{
				this.productId = 0;
			}
		}
		return num;
	}

	/// <summary>
	/// Non-vein prefabs accept any position.
	/// </summary>
	public static bool IsTargetVeinInRange(Vector3 vPos, Pose lPose, PrefabDesc desc)
	{
		Vector3 forward = lPose.forward;
		if (desc.veinMiner)
		{
			if (desc.isVeinCollector)
			{
				// The collector checks from a point 10 units behind the pose: within 10 units
				// overall, 7.75 along the back axis and 6.25 sideways, the values of kMK2FanLength
				// and kMK2FanWidth.
				Vector3 vector;
				vector.x = lPose.position.x - forward.x * 10f;
				vector.y = lPose.position.y - forward.y * 10f;
				vector.z = lPose.position.z - forward.z * 10f;
				Vector3 vector2 = -forward;
				Vector3 right = lPose.right;
				Vector3 vector3 = vPos - vector;
				float sqrMagnitude = vector3.sqrMagnitude;
				float num = Mathf.Abs(Vector3.Dot(vector3, vector2));
				float num2 = Mathf.Abs(Vector3.Dot(vector3, right));
				return sqrMagnitude <= 100f && num <= 7.75f && num2 <= 6.25f;
			}
			Vector3 vector4;
			// The other vein miner checks from 1.2 units behind the pose, after removing the
			// offset's component along up.
			vector4.x = lPose.position.x - forward.x * 1.2f;
			vector4.y = lPose.position.y - forward.y * 1.2f;
			vector4.z = lPose.position.z - forward.z * 1.2f;
			Vector3 vector5 = -forward;
			Vector3 up = lPose.up;
			Vector3 vector6 = vPos - vector4;
			float num3 = Vector3.Dot(up, vector6);
			vector6.x -= up.x * num3;
			vector6.y -= up.y * num3;
			vector6.z -= up.z * num3;
			float sqrMagnitude2 = vector6.sqrMagnitude;
			float num4 = Vector3.Dot(vector6.normalized, vector5);
			// 60.0625 is kFanRadius squared (7.75 * 7.75); the cosine against the back axis must
			// reach kFanDot, about 43 degrees, and the removed height must stay within
			// kMaxHeightShiftAllow.
			return sqrMagnitude2 <= 60.0625f && 0.73f <= num4 && Mathf.Abs(num3) <= 2f;
		}
		return true;
	}

	public int id;

	public int entityId;

	public int pcId;

	public EMinerType type;

	public int speed;

	public float speedDamper;

	/// <summary>
	/// Each full period of time is one production cycle.
	/// </summary>
	public int time;

	public int period;

	public int insertTarget;

	public EWorkState workstate;

	public int[] veins;

	public int veinCount;

	public int currentVeinIndex;

	public int minimumVeinAmount;

	public int productId;

	public int productCount;

	public long totalVeinAmount;

	/// <summary>
	/// The seed is exported with the miner, so draws continue from it after Import.
	/// </summary>
	public uint seed;

	public const int kMaxStack = 50;

	public const float kFanDot = 0.73f;

	public const float kFanRadius = 7.75f;

	public const float kMaxHeightShiftAllow = 2f;

	public const float kOilAmountInvMultiplier = 0.40111667f;

	public const float kOilAmountMultiplier = 2.4930403f;

	public const float kMK2FanLength = 7.75f;

	public const float kMK2FanWidth = 6.25f;
}
