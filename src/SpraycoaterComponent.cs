/*
 * Holds one spraycoater's state: the cargo belt it sprays onto, the inc belt it is refilled from,
 * and the loaded inc item with its remaining uses. InternalUpdate runs each tick. It pulls inc
 * items off the inc belt into incCount and extraIncCount, charges sprayTime from network power and
 * belt speed, and at 10000 writes an inc value onto the cargo under it. It also packs display
 * state into the AnimData entry. SetCargoBeltId and SetIncBeltId call Reshape, which measures
 * nearby belt geometry into animation lengths. SetPCState turns the power demand on or off.
 */
using System.IO;
using UnityEngine;

public struct SpraycoaterComponent
{
	public void SetEmpty()
	{
		this.id = 0;
		this.entityId = 0;
		this.pcId = 0;
		this.cargoBeltId = 0;
		this.incBeltId = 0;
		this.incItemId = 0;
		this.incAbility = 0;
		this.incSprayTimes = 0;
		this.incCount = 0;
		this.extraIncCount = 0;
		this.incCapacity = 0;
		this.sprayTime = 0;
		this.cargoBeltItemId = 0;
	}

	public void Export(BinaryWriter w)
	{
		// Version 1: Import reads extraIncCount only when the version is at least 1.
		// cargoBeltItemId is not stored, because InternalUpdate sets it again from the belt.
		w.Write(1);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.pcId);
		IOHelper.WriteFlexibleInt(w, this.cargoBeltId);
		IOHelper.WriteFlexibleInt(w, this.incBeltId);
		IOHelper.WriteFlexibleInt(w, this.incItemId);
		IOHelper.WriteFlexibleInt(w, this.incAbility);
		IOHelper.WriteFlexibleInt(w, this.incSprayTimes);
		IOHelper.WriteFlexibleInt(w, this.incCount);
		IOHelper.WriteFlexibleInt(w, this.extraIncCount);
		IOHelper.WriteFlexibleInt(w, this.incCapacity);
		IOHelper.WriteFlexibleInt(w, this.sprayTime);
	}

	public void Import(BinaryReader r)
	{
		int num = r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.pcId = r.ReadInt32();
		this.cargoBeltId = IOHelper.ReadFlexibleInt(r);
		this.incBeltId = IOHelper.ReadFlexibleInt(r);
		this.incItemId = IOHelper.ReadFlexibleInt(r);
		this.incAbility = IOHelper.ReadFlexibleInt(r);
		this.incSprayTimes = IOHelper.ReadFlexibleInt(r);
		this.incCount = IOHelper.ReadFlexibleInt(r);
		// Version 0 streams have no extra count, so it starts at zero.
		if (num >= 1)
		{
			this.extraIncCount = IOHelper.ReadFlexibleInt(r);
		}
		else
		{
			this.extraIncCount = 0;
		}
		this.incCapacity = IOHelper.ReadFlexibleInt(r);
		this.sprayTime = IOHelper.ReadFlexibleInt(r);
	}

	/// <summary>
	/// Power is requested only while the spray timer is below 10000, a cargo belt is attached, and
	/// an item was last seen on it.
	/// </summary>
	public void SetPCState(PowerConsumerComponent[] pcPool)
	{
		ref PowerConsumerComponent ptr = ref pcPool[this.pcId];
		ptr.SetRequiredEnergy(this.sprayTime < 10000 && this.cargoBeltId > 0 && this.cargoBeltItemId != 0);
	}

	/// <summary>
	/// Reshape runs right after the change so the animation matches the new belt layout;
	/// SetIncBeltId does the same.
	/// </summary>
	public void SetCargoBeltId(PlanetFactory _factory, AnimData[] _animPool, int _cargoBeltId)
	{
		this.cargoBeltId = _cargoBeltId;
		this.Reshape(_factory, _animPool);
	}

	public void SetIncBeltId(PlanetFactory _factory, AnimData[] _animPool, int _incBeltId)
	{
		this.incBeltId = _incBeltId;
		this.Reshape(_factory, _animPool);
	}

	/// <summary>
	/// Works on the position projected to radius 200. vector2 is the east–west tangent there, and
	/// num is how closely the forward axis follows it: 1 facing east–west, 0 facing north–south.
	/// The returned x and y are offsets and z is a length, all derived from the latitude spacing
	/// num7.
	/// </summary>
	public static Vector3 GetReshapeData(Vector3 _pos, Quaternion _rot)
	{
		Vector3 vector = _pos;
		Vector3 rhs = Maths.Forward(_rot);
		Vector3 normalized = vector.normalized;
		// Near the poles the tangent is undefined, so zero is returned; Reshape returns early
		// there and leaves the AnimData entry unchanged.
		if (normalized.x * normalized.x + normalized.z * normalized.z <= 1E-06f)
		{
			return Vector3.zero;
		}
		vector = normalized * 200f;
		Vector3 normalized2;
		if (vector.y > 0f)
		{
			normalized2 = (new Vector3(0f, 200f, 0f) - vector).normalized;
		}
		else
		{
			normalized2 = (new Vector3(0f, -200f, 0f) - vector).normalized;
		}
		Vector3 vector2 = Vector3.Cross(normalized, normalized2);
		float num = Mathf.Abs(Vector3.Dot(vector2, rhs));
		int longitudeSegmentCount = BlueprintUtils.GetLongitudeSegmentCount(normalized, 200);
		int num2 = longitudeSegmentCount * 5;
		// Radius of the latitude circle at this point on the radius-200 sphere, e.g. 200 at the
		// equator, where the dot with up is 0.
		float num3 = Mathf.Pow(1f - Mathf.Pow(Mathf.Abs(Vector3.Dot(normalized, Vector3.up)), 2f), 0.5f) * 200f;
		float num4 = 1256.6371f;
		float num5 = num3 * 3.1415927f * 2f;
		float num6 = num4 * 0.001f;
		// Circumference of that circle divided by five times the blueprint longitude segment
		// count.
		float num7 = num5 / (float)num2;
		float num8 = (num7 - num6) * num;
		float num9 = Mathf.Sin(6.2831855f / (float)num2 * 3.1415927f * 0.25f) * num7 * num;
		float num10 = -num9 * (2.4f / num7);
		float num11 = -num9 * ((2.4f + num8) / num7);
		// The sign of the facing direction along the tangent flips x and y.
		float num12 = Mathf.Sign(Vector3.Dot(vector2, rhs));
		num10 *= num12;
		num11 *= num12;
		return new Vector3(num10, num11, num8);
	}

	public void Reshape(PlanetFactory factory, AnimData[] _animPool)
	{
		Vector3 pos = factory.entityPool[this.entityId].pos;
		Quaternion rot = factory.entityPool[this.entityId].rot;
		Vector3 rhs = Maths.Forward(rot);
		Vector3 normalized = pos.normalized;
		if (normalized.x * normalized.x + normalized.z * normalized.z <= 1E-06f)
		{
			return;
		}
		pos = normalized * 200f;
		Vector3 normalized2;
		if (pos.y > 0f)
		{
			normalized2 = (new Vector3(0f, 200f, 0f) - pos).normalized;
		}
		else
		{
			normalized2 = (new Vector3(0f, -200f, 0f) - pos).normalized;
		}
		// Same alignment factor as num in GetReshapeData.
		float num = Mathf.Abs(Vector3.Dot(Vector3.Cross(normalized, normalized2), rhs));
		Vector3 reshapeData = SpraycoaterComponent.GetReshapeData(pos, rot);
		float x = reshapeData.x;
		float y = reshapeData.y;
		float z = reshapeData.z;
		ModelProto modelProto = LDB.models.Select(factory.entityPool[this.entityId].modelIndex);
		Pose[] addonAreaColPoses = modelProto.prefabDesc.addonAreaColPoses;
		Vector3[] addonAreaSize = modelProto.prefabDesc.addonAreaSize;
		// Replaces z with the signed distance from the inc belt to the line through addon area 1,
		// scaled by the alignment factor.
		if (this.incBeltId != 0)
		{
			Vector3 vector = pos + rot * addonAreaColPoses[1].position;
			Vector3 vector2 = pos + rot * (addonAreaColPoses[1].position + addonAreaColPoses[1].forward * addonAreaSize[1].z * 2.5f);
			Vector3 vector3 = pos + rot * (addonAreaColPoses[1].position - addonAreaColPoses[1].forward * addonAreaSize[1].z * 2.5f);
			Vector3 normalized3 = factory.entityPool[factory.cargoTraffic.beltPool[this.incBeltId].entityId].pos.normalized;
			vector = vector.normalized * 200f;
			vector2 = vector2.normalized * 200f;
			vector3 = vector3.normalized * 200f;
			normalized3 *= 200f;
			float num2 = Maths.DistancePointLine(normalized3, vector2, vector3);
			z = -Mathf.Sign(Vector3.Dot((normalized3 - vector).normalized, rhs)) * num2 * num;
		}
		// This must run after the inc-belt block, because vector6 uses the z that block may have
		// replaced.
		if (this.cargoBeltId != 0)
		{
			int entityId = factory.cargoTraffic.beltPool[this.cargoBeltId].entityId;
			Vector3 vector4 = pos + rot * addonAreaColPoses[0].position;
			Vector3 vector5 = pos + rot * (addonAreaColPoses[0].position + addonAreaColPoses[0].forward * 2.4f);
			Vector3 vector6 = pos + rot * (addonAreaColPoses[0].position - addonAreaColPoses[0].forward * (2.4f + z));
			vector4 = vector4.normalized * 200f;
			vector5 = vector5.normalized * 200f;
			vector6 = vector6.normalized * 200f;
			int num3;
			// Reads connections 0 and 1 of the cargo belt's entity; 0 means none.
			factory.ReadObjectConn(entityId, 0, out bool flag, out num3, out int num4);
			int num5 = num3;
			factory.ReadObjectConn(entityId, 1, out flag, out num3, out num4);
			int num6 = num3;
			float num7 = 0f;
			Vector3 vector7 = vector5;
			Vector3 vector8 = vector5;
			float num8 = 0f;
			Vector3 vector9 = vector6;
			Vector3 vector10 = vector6;
			if (num5 != 0)
			{
				Vector3 normalized4;
				// A positive id indexes entityPool and a negative id indexes prebuildPool at -id.
				if (num5 > 0)
				{
					normalized4 = factory.entityPool[num5].pos;
				}
				else
				{
					normalized4 = factory.prebuildPool[-num5].pos;
				}
				normalized4 = normalized4.normalized;
				normalized4 *= 200f;
				// A neighbour ahead along forward redraws the x line (vector7, vector8), and one
				// behind redraws the y line (vector9, vector10).
				bool flag2 = Mathf.Sign(Vector3.Dot((normalized4 - vector4).normalized, rhs)) > 0f;
				Vector3 vector11 = (normalized4 - vector4).normalized;
				Vector3.Angle(rhs, vector11);
				if (flag2)
				{
					vector7 = vector4 + vector11 * 5f;
					vector8 = vector4 - vector11 * 5f;
				}
				else
				{
					vector9 = vector4 + vector11 * 5f;
					vector10 = vector4 - vector11 * 5f;
				}
				// If the neighbour itself links onward on the same connection, the line is aimed
				// at that farther object instead, and it also sets the side sign below.
				factory.ReadObjectConn(num5, 0, out flag, out num3, out num4);
				int num9 = num3;
				if (num9 != 0)
				{
					Vector3 normalized5;
					if (num9 > 0)
					{
						normalized5 = factory.entityPool[num9].pos;
					}
					else
					{
						normalized5 = factory.prebuildPool[-num9].pos;
					}
					normalized5 = normalized5.normalized;
					normalized5 *= 200f;
					vector11 = (normalized5 - vector4).normalized;
					Vector3.Angle(rhs, vector11);
					if (flag2)
					{
						vector7 = vector4 + vector11 * 5f;
						vector8 = vector4 - vector11 * 5f;
					}
					else
					{
						vector9 = vector4 + vector11 * 5f;
						vector10 = vector4 - vector11 * 5f;
					}
					normalized4 = normalized5;
				}
				Vector3 rhs2 = Vector3.Cross(rhs, normalized);
				if (flag2)
				{
					num7 = -Mathf.Sign(Vector3.Dot((normalized4 - vector4).normalized, rhs2));
					x = Maths.DistancePointLine(vector5, vector7, vector8) * num7;
				}
				else
				{
					num8 = -Mathf.Sign(Vector3.Dot((normalized4 - vector4).normalized, rhs2));
					y = Maths.DistancePointLine(vector6, vector9, vector10) * num8;
				}
			}
			// Connection 1 is handled the same way and can overwrite an x or y set by connection
			// 0.
			if (num6 != 0)
			{
				Vector3 normalized6;
				if (num6 > 0)
				{
					normalized6 = factory.entityPool[num6].pos;
				}
				else
				{
					normalized6 = factory.prebuildPool[-num6].pos;
				}
				normalized6 = normalized6.normalized;
				normalized6 *= 200f;
				bool flag3 = Mathf.Sign(Vector3.Dot((normalized6 - vector4).normalized, rhs)) > 0f;
				Vector3 vector12 = (normalized6 - vector4).normalized;
				Vector3.Angle(rhs, vector12);
				if (flag3)
				{
					vector7 = vector4 + vector12 * 5f;
					vector8 = vector4 - vector12 * 5f;
				}
				else
				{
					vector9 = vector4 + vector12 * 5f;
					vector10 = vector4 - vector12 * 5f;
				}
				factory.ReadObjectConn(num6, 1, out flag, out num3, out num4);
				int num10 = num3;
				if (num10 != 0)
				{
					Vector3 normalized7;
					if (num10 > 0)
					{
						normalized7 = factory.entityPool[num10].pos;
					}
					else
					{
						normalized7 = factory.prebuildPool[-num10].pos;
					}
					normalized7 = normalized7.normalized;
					normalized7 *= 200f;
					vector12 = (normalized7 - vector4).normalized;
					Vector3.Angle(rhs, vector12);
					if (flag3)
					{
						vector7 = vector4 + vector12 * 5f;
						vector8 = vector4 - vector12 * 5f;
					}
					else
					{
						vector9 = vector4 + vector12 * 5f;
						vector10 = vector4 - vector12 * 5f;
					}
					normalized6 = normalized7;
				}
				Vector3 rhs2 = Vector3.Cross(rhs, normalized);
				if (flag3)
				{
					num7 = -Mathf.Sign(Vector3.Dot((normalized6 - vector4).normalized, rhs2));
					x = Maths.DistancePointLine(vector5, vector7, vector8) * num7;
				}
				else
				{
					num8 = -Mathf.Sign(Vector3.Dot((normalized6 - vector4).normalized, rhs2));
					y = Maths.DistancePointLine(vector6, vector9, vector10) * num8;
				}
			}
		}
		// prepare_length packs both offsets, e.g. x 0.01 and y -0.005 give round(2)·400 +
		// round(-1) = 799.
		_animPool[this.entityId].working_length = -1.265f - z;
		_animPool[this.entityId].prepare_length = Mathf.Round(y * 200f) + Mathf.Round(x * 200f) * 400f;
	}

	public void InternalUpdate(CargoTraffic _traffic, AnimData[] _animPool, int[] consumeRegister)
	{
		// The capacity check comes before loading, so one pick can add whole incSprayTimes per
		// item and pass incCapacity.
		if (this.incBeltId > 0 && this.incCount + this.extraIncCount < this.incCapacity)
		{
			BeltComponent beltComponent = _traffic.beltPool[this.incBeltId];
			CargoPath cargoPath = _traffic.GetCargoPath(beltComponent.segPathId);
			if (cargoPath != null)
			{
				if (cargoPath.GetCargoAtIndex(beltComponent.segIndex + beltComponent.segPivotOffset, out Cargo cargo, out int num, out int num10))
				{
					// Once the stock is used up, a different item on the inc belt may replace the
					// current one.
					if (cargo.item != this.incItemId && this.incCount == 0 && this.incCount == 0)
					{
						this.incItemId = 0;
						this.incAbility = 0;
					}
					// Only items listed in the model's prefabDesc.incItemId are accepted; anything
					// else leaves incItemId 0 and nothing is picked.
					if (this.incItemId == 0 && cargo.item != 0)
					{
						PrefabDesc prefabDesc = LDB.models.Select(_traffic.factory.entityPool[this.entityId].modelIndex).prefabDesc;
						for (int i = 0; i < prefabDesc.incItemId.Length; i++)
						{
							if (cargo.item == prefabDesc.incItemId[i])
							{
								ItemProto itemProto = LDB.items.Select(prefabDesc.incItemId[i]);
								this.incItemId = prefabDesc.incItemId[i];
								this.incAbility = itemProto.Ability;
								this.incSprayTimes = itemProto.HpMax;
								break;
							}
						}
					}
					// Picks from a window of 5 positions starting 2 before the belt's own
					// position.
					if (this.incItemId != 0 && this.incItemId == cargo.item && cargoPath.TryPickItem(beltComponent.segIndex + beltComponent.segPivotOffset - 2, 5, this.incItemId, out byte b, out byte b2) > 0)
					{
						int num2 = (int)b2;
						// Spreads the picked inc total b2 over the b items, capped at 10 each: b 2
						// and b2 5 give round(5/2) = 3, then 2/1 = 2.
						for (int j = 0; j < (int)b; j++)
						{
							int num3 = (int)(b - j);
							int num4 = (int)((float)num2 / (float)num3 + 0.5f);
							num4 = ((num4 > 10) ? 10 : num4);
							this.incCount += this.incSprayTimes;
							this.extraIncCount += (int)((double)this.incSprayTimes * ((double)Cargo.incTable[num4] * 0.001) + 0.1);
							num2 -= num4;
						}
					}
				}
			}
		}
		int num5 = _traffic.factory.powerSystem.consumerPool[this.pcId].networkId;
		PowerNetwork powerNetwork = _traffic.factory.powerSystem.netPool[num5];
		// Below a 0.1 ratio the coater counts as unpowered and neither charges nor sprays.
		float num6 = (powerNetwork != null && num5 > 0) ? ((float)powerNetwork.consumerRatio) : 0f;
		bool flag2 = num6 > 0.1f;
		bool flag3 = false;
		if (this.cargoBeltId > 0)
		{
			BeltComponent beltComponent2 = _traffic.beltPool[this.cargoBeltId];
			CargoPath cargoPath2 = _traffic.GetCargoPath(beltComponent2.segPathId);
			if (this.sprayTime < 10000)
			{
				// At ratio 1 and belt speed 1 this adds 1000 per tick, so ten ticks charge it.
				this.sprayTime += ((int)(1000f * num6) * beltComponent2.speed * (flag2 ? 1 : 0));
			}
			else
			{
				// While charged, the item id is cleared each tick and set again below only if the
				// coater is powered and cargo sits at the belt position.
				this.cargoBeltItemId = 0;
			}
			if (flag2 && cargoPath2 != null && cargoPath2.GetCargoAtIndex(beltComponent2.segIndex + beltComponent2.segPivotOffset, out Cargo cargo2, out int num7, out int num11) && this.sprayTime >= 10000)
			{
				// Sprays at most as many items as the stack holds, limited by the remaining uses.
				int num8 = ((int)cargo2.stack > this.incCount + this.extraIncCount) ? (this.incCount + this.extraIncCount) : ((int)cargo2.stack);
				// Sprays only when this raises the cargo's inc; otherwise the timer stays charged.
				if (num8 * this.incAbility > (int)cargo2.inc)
				{
					this.sprayTime -= 10000;
					flag3 = true;
					cargoPath2.cargoContainer.cargoPool[num7].inc = (byte)(num8 * this.incAbility);
					// The extra uses are spent first; any shortfall is taken from incCount.
					this.extraIncCount -= num8;
					if (this.extraIncCount < 0)
					{
						int incCount = this.incCount;
						this.incCount += this.extraIncCount;
						this.extraIncCount = 0;
						// Counts whole inc items used up, e.g. incSprayTimes 12 with incCount
						// going from 24 to 20 adds 2 - 1 = 1.
						consumeRegister[this.incItemId] += incCount / this.incSprayTimes - this.incCount / this.incSprayTimes;
						if (this.incCount <= 0)
						{
							this.incItemId = 0;
							this.incAbility = 0;
						}
					}
				}
				this.cargoBeltItemId = (int)cargo2.item;
			}
		}
		// Recovers the counter kept in the thousands of state and steps it toward zero.
		int num9 = Mathf.RoundToInt((float)_animPool[this.entityId].state * 0.001f);
		if (num9 > 0)
		{
			num9--;
		}
		if (flag3)
		{
			// A spray restarts the counter, e.g. 0 becomes 60, and 30 is raised to 45.
			if (num9 < 15)
			{
				num9 = 60 - num9;
			}
			else if (num9 < 45)
			{
				num9 = 45;
			}
		}
		ref AnimData ptr = ref _animPool[this.entityId];
		// Packs state as 1 when powered, plus incAbility·10, plus 100 while an item is present and
		// the timer is charging, plus the counter·1000.
		ptr.state = (uint)((flag2 ? 1 : 0) + this.incAbility * 10 + ((this.cargoBeltItemId != 0 && this.sprayTime < 10000) ? 100 : 0) + num9 * 1000);
		// Fill fraction of incCapacity.
		_animPool[this.entityId].time = (float)(this.incCount + this.extraIncCount) / (float)this.incCapacity;
		_animPool[this.entityId].power = num6;
	}

	public int id;

	public int entityId;

	public int pcId;

	public int cargoBeltId;

	public int incBeltId;

	public int incItemId;

	public int incAbility;

	/// <summary>
	/// Uses added per inc item picked, taken from the item's HpMax.
	/// </summary>
	public int incSprayTimes;

	public int incCount;

	/// <summary>
	/// Bonus uses from the picked items' inc values, spent before incCount.
	/// </summary>
	public int extraIncCount;

	public int incCapacity;

	/// <summary>
	/// Charge that reaches 10000 to allow a spray, which then subtracts 10000.
	/// </summary>
	public int sprayTime;

	public int cargoBeltItemId;
}
