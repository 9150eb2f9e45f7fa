/*
 * Stores one enemy record as a value type, writes it to and reads it from a binary stream, keeps
 * four boolean flags in the top bits of stateFlags, and computes where a unit sits in a formation.
 * Export and Import mirror each other field by field. Both branch on id, isSpace and dynamic, so
 * these are written before any field whose presence depends on them. The two Formation overloads
 * turn port into a ring and a slot, build a point on a looping path plus a look-ahead point that
 * gives velocity and heading, then carry the pose into the base's frame with the private rotation
 * helpers.
 */
using System;
using System.IO;
using UnityEngine;

public struct EnemyData
{
	/// <summary>
	/// Zeroing every field leaves id at 0, so a later Export writes only the leading byte and id
	/// for this record.
	/// </summary>
	public void SetEmpty()
	{
		this = default(EnemyData);
	}

	public void Export(BinaryWriter w)
	{
		// Import reads this leading byte and discards it, so both sides must keep it.
		w.Write((byte)0);
		w.Write(this.id);
		// A record with an id of zero or less is written as just the leading byte and id, and
		// Import stops at the same point.
		if (this.id <= 0)
		{
			return;
		}
		w.Write(this.protoId);
		w.Write(this.modelIndex);
		w.Write(this.astroId);
		w.Write(this.originAstroId);
		w.Write(this.owner);
		w.Write(this.port);
		w.Write(this.dynamic);
		w.Write(this.isSpace);
		w.Write(this.localized);
		w.Write(this.stateFlags);
		// Space positions keep double precision, while ground positions are narrowed to float.
		// Import must take the same branch, which is why isSpace is written earlier.
		if (this.isSpace)
		{
			w.Write(this.pos.x);
			w.Write(this.pos.y);
			w.Write(this.pos.z);
		}
		else
		{
			w.Write((float)this.pos.x);
			w.Write((float)this.pos.y);
			w.Write((float)this.pos.z);
		}
		w.Write(this.rot.x);
		w.Write(this.rot.y);
		w.Write(this.rot.z);
		w.Write(this.rot.w);
		// Velocity is stored only for dynamic records.
		if (this.dynamic)
		{
			w.Write(this.vel.x);
			w.Write(this.vel.y);
			w.Write(this.vel.z);
		}
		w.Write(this.hash.bits);
		w.Write(this.hashAddress);
		w.Write(this.combatStatId);
		// builderId and every df id are stored in 16 bits, so a value above 65535 comes back as
		// only its low 16 bits.
		w.Write((ushort)this.builderId);
		// The id group depends on the case. Ground static writes five ids, space static writes
		// six, space dynamic writes two, and ground dynamic writes none.
		if (!this.isSpace)
		{
			if (!this.dynamic)
			{
				w.Write((ushort)this.dfGBaseId);
				w.Write((ushort)this.dfGConnectorId);
				w.Write((ushort)this.dfGReplicatorId);
				w.Write((ushort)this.dfGTurretId);
				w.Write((ushort)this.dfGShieldId);
			}
		}
		else if (!this.dynamic)
		{
			w.Write((ushort)this.dfSNodeId);
			w.Write((ushort)this.dfSCoreId);
			w.Write((ushort)this.dfSConnectorId);
			w.Write((ushort)this.dfSReplicatorId);
			w.Write((ushort)this.dfSGammaId);
			w.Write((ushort)this.dfSTurretId);
		}
		else
		{
			w.Write((ushort)this.dfTinderId);
			w.Write((ushort)this.dfRelayId);
		}
		IOHelper.WriteFlexibleInt(w, this.unitId);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		// Import does not reset the remaining fields here, so they keep their previous values.
		// Call SetEmpty first if those values matter.
		if (this.id <= 0)
		{
			return;
		}
		// Reads follow Export's order and widths exactly, so a change on either side must be
		// mirrored on the other.
		this.protoId = r.ReadInt16();
		this.modelIndex = r.ReadInt16();
		this.astroId = r.ReadInt32();
		this.originAstroId = r.ReadInt32();
		this.owner = r.ReadInt16();
		this.port = r.ReadInt16();
		this.dynamic = r.ReadBoolean();
		this.isSpace = r.ReadBoolean();
		this.localized = r.ReadBoolean();
		this.stateFlags = r.ReadByte();
		if (this.isSpace)
		{
			this.pos.x = r.ReadDouble();
			this.pos.y = r.ReadDouble();
			this.pos.z = r.ReadDouble();
		}
		else
		{
			this.pos.x = (double)r.ReadSingle();
			this.pos.y = (double)r.ReadSingle();
			this.pos.z = (double)r.ReadSingle();
		}
		this.rot.x = r.ReadSingle();
		this.rot.y = r.ReadSingle();
		this.rot.z = r.ReadSingle();
		this.rot.w = r.ReadSingle();
		if (this.dynamic)
		{
			this.vel.x = r.ReadSingle();
			this.vel.y = r.ReadSingle();
			this.vel.z = r.ReadSingle();
		}
		this.hash.bits = r.ReadUInt32();
		this.hashAddress = r.ReadInt32();
		this.combatStatId = r.ReadInt32();
		// The value is widened from ushort, so imported ids always fall in 0 to 65535.
		this.builderId = (int)r.ReadUInt16();
		if (!this.isSpace)
		{
			if (!this.dynamic)
			{
				this.dfGBaseId = (int)r.ReadUInt16();
				this.dfGConnectorId = (int)r.ReadUInt16();
				this.dfGReplicatorId = (int)r.ReadUInt16();
				this.dfGTurretId = (int)r.ReadUInt16();
				this.dfGShieldId = (int)r.ReadUInt16();
			}
		}
		else if (!this.dynamic)
		{
			this.dfSNodeId = (int)r.ReadUInt16();
			this.dfSCoreId = (int)r.ReadUInt16();
			this.dfSConnectorId = (int)r.ReadUInt16();
			this.dfSReplicatorId = (int)r.ReadUInt16();
			this.dfSGammaId = (int)r.ReadUInt16();
			this.dfSTurretId = (int)r.ReadUInt16();
		}
		else
		{
			this.dfTinderId = (int)r.ReadUInt16();
			this.dfRelayId = (int)r.ReadUInt16();
		}
		this.unitId = IOHelper.ReadFlexibleInt(r);
	}

	/// <summary>
	/// Uses bit 7 (value 128) of stateFlags. The setter masks with 127 and then optionally ORs in
	/// 128, leaving the other bits unchanged. The three properties below do the same with bits 6, 5
	/// and 4.
	/// </summary>
	public bool isInvincible
	{
		get
		{
			return (this.stateFlags & 128) > 0;
		}
		set
		{
			this.stateFlags = ((!value) ? (byte)(this.stateFlags & 127) : (byte)(this.stateFlags & 127 | 128));
		}
	}

	public bool isAssaultingUnit
	{
		get
		{
			return (this.stateFlags & 64) > 0;
		}
		set
		{
			this.stateFlags = ((!value) ? (byte)(this.stateFlags & 191) : (byte)(this.stateFlags & 191 | 64));
		}
	}

	public bool willBroadcast
	{
		get
		{
			return (this.stateFlags & 32) > 0;
		}
		set
		{
			this.stateFlags = ((!value) ? (byte)(this.stateFlags & 223) : (byte)(this.stateFlags & 223 | 32));
		}
	}

	public bool counterAttack
	{
		get
		{
			return (this.stateFlags & 16) > 0;
		}
		set
		{
			this.stateFlags = ((!value) ? (byte)(this.stateFlags & 239) : (byte)(this.stateFlags & 239 | 16));
		}
	}

	/// <summary>
	/// Applies the rotation matrix built from a quaternion. The doubled components are precomputed,
	/// so each matrix entry costs one add or subtract. A non-unit rotation scales and skews the
	/// result.
	/// </summary>
	private static void RotateVector(ref Vector3 vec, ref Quaternion rotation, out Vector3 result)
	{
		float x2 = rotation.x * 2f;
		float y2 = rotation.y * 2f;
		float z2 = rotation.z * 2f;
		float xx = rotation.x * x2;
		float yy = rotation.y * y2;
		float zz = rotation.z * z2;
		float xy = rotation.x * y2;
		float xz = rotation.x * z2;
		float yz = rotation.y * z2;
		float wx = rotation.w * x2;
		float wy = rotation.w * y2;
		float wz = rotation.w * z2;
		result.x = (1f - (yy + zz)) * vec.x + (xy - wz) * vec.y + (xz + wy) * vec.z;
		result.y = (xy + wz) * vec.x + (1f - (xx + zz)) * vec.y + (yz - wx) * vec.z;
		result.z = (xz - wy) * vec.x + (yz + wx) * vec.y + (1f - (xx + yy)) * vec.z;
	}

	/// <summary>
	/// Does the same float arithmetic as the Vector3 overload and widens to double only on
	/// assignment, so the precision is still float.
	/// </summary>
	private static void RotateVector(ref Vector3 vec, ref Quaternion rotation, out VectorLF3 result)
	{
		float x2 = rotation.x * 2f;
		float y2 = rotation.y * 2f;
		float z2 = rotation.z * 2f;
		float xx = rotation.x * x2;
		float yy = rotation.y * y2;
		float zz = rotation.z * z2;
		float xy = rotation.x * y2;
		float xz = rotation.x * z2;
		float yz = rotation.y * z2;
		float wx = rotation.w * x2;
		float wy = rotation.w * y2;
		float wz = rotation.w * z2;
		result.x = (double)((1f - (yy + zz)) * vec.x + (xy - wz) * vec.y + (xz + wy) * vec.z);
		result.y = (double)((xy + wz) * vec.x + (1f - (xx + zz)) * vec.y + (yz - wx) * vec.z);
		result.z = (double)((xz - wy) * vec.x + (yz + wx) * vec.y + (1f - (xx + yy)) * vec.z);
	}

	/// <summary>
	/// Computes the Hamilton product rotation * q, meaning q is applied first and then rotation.
	/// This carries a local heading into the base's frame.
	/// </summary>
	private static void RotateQuaternion(ref Quaternion q, ref Quaternion rotation, out Quaternion result)
	{
		result.x = rotation.x * q.w + rotation.y * q.z - rotation.z * q.y + rotation.w * q.x;
		result.y = -rotation.x * q.z + rotation.y * q.w + rotation.z * q.x + rotation.w * q.y;
		result.z = rotation.x * q.y - rotation.y * q.x + rotation.z * q.w + rotation.w * q.z;
		result.w = -rotation.x * q.x - rotation.y * q.y - rotation.z * q.z + rotation.w * q.w;
	}

	/// <summary>
	/// Builds a rotation whose z axis is forward and whose y axis follows upDirection. right and up
	/// come from cross products and form the matrix columns. The branch with the largest diagonal
	/// term is chosen so s stays away from zero. right is not normalized, so the inputs should be
	/// unit length with upDirection perpendicular to forward.
	/// </summary>
	private void LookRotation(ref Vector3 forward, ref Vector3 upDirection, out Quaternion result)
	{
		Vector3 right = Vector3.Cross(upDirection, forward);
		Vector3 up = Vector3.Cross(forward, right);
		float trace = right.x + up.y + forward.z;
		if (trace > 0f)
		{
			float s = 2f * Mathf.Sqrt(trace + 1f);
			result.w = 0.25f * s;
			result.x = (up.z - forward.y) / s;
			result.y = (forward.x - right.z) / s;
			result.z = (right.y - up.x) / s;
		}
		else if (right.x > up.y && right.x > forward.z)
		{
			float s = 2f * Mathf.Sqrt(1f + right.x - up.y - forward.z);
			result.w = (up.z - forward.y) / s;
			result.x = 0.25f * s;
			result.y = (up.x + right.y) / s;
			result.z = (forward.x + right.z) / s;
		}
		else if (up.y > forward.z)
		{
			float s = 2f * Mathf.Sqrt(1f + up.y - right.x - forward.z);
			result.w = (forward.x - right.z) / s;
			result.x = (up.x + right.y) / s;
			result.y = 0.25f * s;
			result.z = (forward.y + up.z) / s;
		}
		else
		{
			float s = 2f * Mathf.Sqrt(1f + forward.z - right.x - up.y);
			result.w = (right.y - up.x) / s;
			result.x = (forward.x + right.z) / s;
			result.y = (forward.y + up.z) / s;
			result.z = 0.25f * s;
		}
	}

	/// <summary>
	/// Puts v on a hypotrochoid in the xz plane and leaves v.y untouched: a circle of radius r
	/// rolls inside one of radius R, with the pen at l times r from its centre. ex enlarges R in
	/// the outer factor, and scl scales the result. For example, R 6 and r 4 give ratio 0.667 and
	/// an inner angle of 0.5 theta.
	/// </summary>
	private static void spirograph(float R, float r, float l, float ex, float scl, float theta, ref Vector3 v)
	{
		float ratio = r / R;
		float rest = 1f - ratio;
		float innerAngle = rest / ratio * theta;
		float penOffset = ratio * l;
		v.x = (R + ex) * (rest * Mathf.Cos(theta) + penOffset * Mathf.Cos(innerAngle)) * scl;
		v.z = (R + ex) * (rest * Mathf.Sin(theta) - penOffset * Mathf.Sin(innerAngle)) * scl;
	}

	/// <summary>
	/// This is the ground overload. Protos 8128, 8129 and 8130 get a pose around baseEnemy, and any
	/// other proto returns without writing the outputs. Each case loops with _formTicks, offset per
	/// owner. It puts its path points on a sphere of radius height centred planetRadius below the
	/// base, subtracts planetRadius to make them base-relative, then rotates them by baseEnemy.rot
	/// and adds baseEnemy.pos.
	/// </summary>
	public void Formation(int _formTicks, ref EnemyData baseEnemy, float planetRadius, ref VectorLF3 _pos, ref Quaternion _rot, ref Vector3 _vel)
	{
		int index = (int)(this.port - 1);
		short proto = this.protoId;
		if (proto <= 8128)
		{
			if (proto != 8128)
			{
				return;
			}
			// Each ring has three slots and each layer six rings, and each extra layer adds three
			// to slot. For example, port 23 gives index 22, ring 7, slot 1 and layer 1, so the
			// final ring is 1 and the slot is 4.
			int ring = index / 3;
			int slot = index % 3;
			int layer = ring / 6;
			ring %= 6;
			slot += layer * 3;
			float direction = (float)((ring % 2 == 0) ? -1 : 1);
			// progress runs from 0 to 1 every 1080 ticks, and owner*127 shifts the phase for each
			// owner.
			float progress = (float)((_formTicks + (int)(this.owner * 127)) % 1080) / 1080f;
			float angle = progress * 3.1415927f * 2f * direction;
			float theta = angle + (float)ring * 3.1415927f / 3f + (float)slot * 0.06f;
			float nextTheta = theta + 0.02f * direction;
			float height = 1.5f + planetRadius;
			// Even rings follow a three-lobed radius around 14.5. Odd rings ripple around 20.3,
			// with three sharp bumps from the 30th power. nextRadius repeats the formula at
			// nextTheta so the look-ahead point stays on the same curve.
			float radius = ((ring % 2 == 0) ? (14.5f - 1.5f * Mathf.Cos(3f * theta)) : (20.3f + 2.1f * Mathf.Pow(Mathf.Abs(Mathf.Sin(1.5f * theta)), 30f) + 1.5f * Mathf.Cos(6f * theta)));
			float nextRadius = ((ring % 2 == 0) ? (14.5f - 1.5f * Mathf.Cos(3f * nextTheta)) : (20.3f + 2.1f * Mathf.Pow(Mathf.Abs(Mathf.Sin(1.5f * nextTheta)), 30f) + 1.5f * Mathf.Cos(6f * nextTheta)));
			Vector3 position = new Vector3(radius * Mathf.Cos(theta), height, radius * Mathf.Sin(theta));
			Vector3 nextPosition = new Vector3(nextRadius * Mathf.Cos(nextTheta), height, nextRadius * Mathf.Sin(nextTheta));
			// Normalizing and then scaling by height puts the point on the sphere, and up keeps
			// the unit direction to use as the surface normal.
			Vector3 up = position.normalized;
			position.x = up.x * height;
			position.y = up.y * height;
			position.z = up.z * height;
			nextPosition = nextPosition.normalized;
			nextPosition.x *= height;
			nextPosition.y *= height;
			nextPosition.z *= height;
			Vector3 velocity = new Vector3((nextPosition.x - position.x) * 17.453293f, (nextPosition.y - position.y) * 17.453293f, (nextPosition.z - position.z) * 17.453293f);
			Vector3 forward = velocity.normalized;
			// The clamp holds roll at 0 until progress*16π passes slot/3*12, then lets it rise to
			// π, plus a small sway per slot. Because roll is used as a half angle below, π means
			// one full turn about forward.
			float roll = Mathf.Clamp(progress * 3.1415927f * 16f - (float)(slot / 3 * 12), 0f, 6.2831855f) / 2f + (float)slot * 0.1f * Mathf.Cos(angle);
			float rollSin = Mathf.Sin(roll);
			float rollCos = Mathf.Cos(roll);
			// This is an axis-angle quaternion about the unit vector forward with half angle roll,
			// so it has unit length.
			Quaternion rollRotation = new Quaternion(forward.x * rollSin, forward.y * rollSin, forward.z * rollSin, rollCos);
			Vector3 rolledUp;
			EnemyData.RotateVector(ref up, ref rollRotation, out rolledUp);
			Quaternion localRotation;
			this.LookRotation(ref forward, ref rolledUp, out localRotation);
			// Makes the point base-relative again, then bobs it by up to 0.4 with a phase set by
			// ring and slot.
			position.y -= planetRadius;
			position.y += Mathf.Sin(angle * 6f + (float)(ring * 12 + slot) * 0.35f) * 0.4f;
			EnemyData.RotateVector(ref position, ref baseEnemy.rot, out _pos);
			_pos = _pos + baseEnemy.pos;
			EnemyData.RotateQuaternion(ref localRotation, ref baseEnemy.rot, out _rot);
			EnemyData.RotateVector(ref velocity, ref baseEnemy.rot, out _vel);
			return;
		}
		if (proto == 8129)
		{
			// Each ring has three slots and each layer nine rings. Rings 0 to 5 run in one
			// direction and rings 6 to 8 in the other.
			int ring = index / 3;
			int slot = index % 3;
			int layer = ring / 9;
			ring %= 9;
			slot += layer * 3;
			float direction = (float)((ring <= 5) ? 1 : -1);
			int outerTeeth = 6 + ring % 2;
			int innerTeeth = 4 + ring % 2;
			// Tooth counts alternate with ring parity. Ring 0 gives a period of 90*6*4 = 2160
			// ticks, and ring 1 gives 90*7*5 = 3150.
			int period = 90 * outerTeeth * innerTeeth;
			float progress = (float)((_formTicks + (int)(this.owner * 1211)) % period) / (float)period;
			// angle covers innerTeeth full turns per period. Because outerRadius is a whole
			// number, the inner angle (R-r)/r*theta also ends on whole turns, so the curve closes.
			// For ring 0, theta 8π gives an inner angle of 4π.
			float angle = progress * 3.1415927f * 2f * (float)innerTeeth * direction;
			float height = 13f + planetRadius;
			// The ceiling of x-0.01 rounds up unless x is within 0.01 above a whole number. For
			// example, ring 2 gives 9.2, which becomes 10. scale = 42/outerRadius makes the
			// spirograph's outer factor 42 for every ring.
			float outerRadius = Mathf.Ceil(6f + (float)ring * 1.6f - 0.01f);
			float scale = 42f / outerRadius;
			float penRatio = 0.5f - (float)ring * 0.015f;
			float theta = angle + (float)ring * 5.64f + (float)slot * 0.025f;
			Vector3 position = new Vector3(0f, height, 0f);
			Vector3 nextPosition = new Vector3(0f, height, 0f);
			EnemyData.spirograph(outerRadius, (float)innerTeeth, penRatio, 0f, scale, theta, ref position);
			EnemyData.spirograph(outerRadius, (float)innerTeeth, penRatio, 0f, scale, theta + 0.3f * direction, ref nextPosition);
			Vector3 up = position.normalized;
			position.x = up.x * height;
			position.y = up.y * height;
			position.z = up.z * height;
			nextPosition = nextPosition.normalized;
			nextPosition.x *= height;
			nextPosition.y *= height;
			nextPosition.z *= height;
			// theta advances 2π*innerTeeth/period per tick, so dividing the 0.3 look-ahead by that
			// rate gives the ticks it covers. Multiplying the chord by 60 over that count gives
			// displacement per 60 ticks.
			float speed = 60f / (0.3f / (1f / (float)period * 2f * 3.1415927f * (float)innerTeeth));
			Vector3 velocity = new Vector3((nextPosition.x - position.x) * speed, (nextPosition.y - position.y) * speed, (nextPosition.z - position.z) * speed);
			Vector3 forward = velocity.normalized;
			// Mathf.Repeat restarts the roll on each inner turn instead of once per period.
			float roll = Mathf.Clamp(Mathf.Repeat(progress * (float)innerTeeth, 1f) * 3.1415927f * 16f - (float)(slot / 3 * 12), 0f, 6.2831855f) / 2f;
			float rollSin = Mathf.Sin(roll);
			float rollCos = Mathf.Cos(roll);
			Quaternion rollRotation = new Quaternion(forward.x * rollSin, forward.y * rollSin, forward.z * rollSin, rollCos);
			Vector3 rolledUp;
			EnemyData.RotateVector(ref up, ref rollRotation, out rolledUp);
			Quaternion localRotation;
			this.LookRotation(ref forward, ref rolledUp, out localRotation);
			position.y -= planetRadius;
			position.y += Mathf.Sin(angle * 2.5f + (float)index) * 1.3f;
			// Velocity and heading were taken earlier, so they ignore this extra drift of up to
			// 4.4 on x and z.
			Vector3 offsetPosition = position;
			float drift = angle / (float)innerTeeth * 2f;
			offsetPosition.x += Mathf.Cos((float)index + drift) * 4.4f;
			offsetPosition.z += Mathf.Sin((float)index * 1.313f + drift) * 4.4f;
			EnemyData.RotateVector(ref offsetPosition, ref baseEnemy.rot, out _pos);
			_pos = _pos + baseEnemy.pos;
			EnemyData.RotateQuaternion(ref localRotation, ref baseEnemy.rot, out _rot);
			EnemyData.RotateVector(ref velocity, ref baseEnemy.rot, out _vel);
			return;
		}
		if (proto == 8130)
		{
			// Each ring has two slots and each layer six rings. The tooth counts only set the
			// period, 36*outer*inner, which is 864 for ring 0, and angle covers three turns in
			// that time.
			int ring = index / 2;
			int slot = index % 2;
			int layer = ring / 6;
			ring %= 6;
			slot += layer * 2;
			int outerTeeth = 6 + ring % 2;
			int innerTeeth = 4 + ring % 2;
			int period = 12 * outerTeeth * innerTeeth * 3;
			float angle = (float)((_formTicks + (int)(this.owner * 127)) % period) / (float)period * 3.1415927f * 2f * 3f;
			float height = (float)(22 + ring * 2) + planetRadius;
			float radius = (float)(15 + ring * 2);
			float theta = angle + (float)ring;
			// nextTheta is exactly one tick ahead, so a speed of 60 gives displacement per 60
			// ticks.
			float nextTheta = theta + 1f / (float)period * 3.1415927f * 2f * 3f;
			Vector3 position = new Vector3(radius * Mathf.Cos(theta), height, radius * Mathf.Sin(theta));
			position = position.normalized * height;
			Vector3 nextPosition = new Vector3(radius * Mathf.Cos(nextTheta), height, radius * Mathf.Sin(nextTheta));
			nextPosition = nextPosition.normalized;
			nextPosition.x *= height;
			nextPosition.y *= height;
			nextPosition.z *= height;
			float speed = 60f;
			Vector3 velocity = new Vector3((nextPosition.x - position.x) * speed, (nextPosition.y - position.y) * speed, (nextPosition.z - position.z) * speed);
			position.y -= planetRadius;
			position.y += Mathf.Sin(angle + ((float)(ring * 8 + slot) / 3.3f * 3.1415927f)) * 4f;
			float spin = angle / 3f * 5f;
			float wobble = angle / 3f * 4f;
			Vector3 offsetPosition = position;
			// Each slot orbits the path point at a fixed angle per slot and spins at 5/3 of the
			// path rate.
			offsetPosition.x += Mathf.Cos((float)slot * 3.1415927f / 4f - spin) * (5.5f + Mathf.Cos(wobble));
			offsetPosition.z += Mathf.Sin((float)slot * 3.1415927f / 4f - spin) * (5.5f + Mathf.Cos(spin));
			EnemyData.RotateVector(ref offsetPosition, ref baseEnemy.rot, out _pos);
			// localPosition keeps the rotated offset. up is the direction of the final position
			// from the coordinate origin. Removing the up component from localPosition leaves the
			// forward direction, and the rotation is built directly in world space without a roll.
			Vector3 localPosition = (Vector3)_pos;
			_pos = _pos + baseEnemy.pos;
			Vector3 up = (Vector3)_pos.normalized;
			localPosition = (localPosition - up * Vector3.Dot(up, localPosition)).normalized;
			this.LookRotation(ref localPosition, ref up, out _rot);
			EnemyData.RotateVector(ref velocity, ref baseEnemy.rot, out _vel);
		}
	}

	/// <summary>
	/// This is the space overload. Protos 8111, 8112 and 8113 get poses relative to the coordinate
	/// origin rather than to a base, and any other proto leaves the outputs untouched. For 8111 and
	/// 8112, orbitRadius places a sphere centre that distance below the origin, as planetRadius
	/// does in the ground overload.
	/// </summary>
	public void Formation(int _formTicks, float orbitRadius, ref VectorLF3 _pos, ref Quaternion _rot, ref Vector3 _vel)
	{
		int index = (int)(this.port - 1);
		short proto = this.protoId;
		if (proto <= 8112)
		{
			if (proto == 8111)
			{
				// Units are spaced at a radius of 1920 by a fixed angle per index.
				double angle2 = 1.0471975511965976 * (double)index;
				VectorLF3 position = new VectorLF3(1920.0 * Math.Sin(angle2), 0.0, 1920.0 * Math.Cos(angle2));
				position.y += (double)orbitRadius;
				VectorLF3 up = position.normalized;
				// The point is pushed out along up to a distance of orbitRadius plus 455 from the
				// centre, then shifted back so it is relative to the origin.
				position = up * (position.y + 455.0);
				position.y -= (double)orbitRadius;
				Vector3 forward = (Vector3)position.normalized;
				Vector3 side = Vector3.Cross((Vector3)up, forward);
				// This projects the outward direction onto the plane perpendicular to up, so the
				// unit faces away horizontally. Velocity stays zero.
				side = Vector3.Cross(side.normalized, (Vector3)up);
				forward = side.normalized;
				_rot = Quaternion.LookRotation(forward, (Vector3)up);
				_pos = position;
				_vel.x = 0f;
				_vel.y = 0f;
				_vel.z = 0f;
				return;
			}
			if (proto != 8112)
			{
				return;
			}
			// Each ring has two slots and each layer twelve rings. Rings 0 to 5 sit above and
			// rings 6 to 11 below. band = ring%6 shares radius and scale between the two halves.
			int ring = index / 2;
			int slot = index % 2;
			int layer = ring / 12;
			ring %= 12;
			slot += layer * 2;
			float direction = (float)((ring <= 5) ? 1 : -1);
			int outerTeeth = 6 + ring % 2;
			int innerTeeth = 4 + ring % 2;
			int period = 1800 * outerTeeth * innerTeeth;
			float angle = (float)((_formTicks + (int)(this.owner * 19351)) % period) / (float)period * 3.1415927f * 2f * (float)innerTeeth * direction;
			int band = ring % 6;
			float altitude = direction * (float)(195 + 140 * (ring % 3)) - 37f;
			float outerRadius = Mathf.Ceil(7f + (float)band * 2f - 0.01f);
			float scale = 1650f + (float)band * 220f;
			// Only band 2 (scale 2090) falls in the first window and only band 5 (scale 2750) in
			// the second. For example, ring 2 has altitude 438, which becomes 858, and scale 2090,
			// which becomes 2590. Ring 8 ends with altitude -932 and scale 2890.
			if (altitude > 0f)
			{
				if (scale < 2100f && scale > 1900f)
				{
					scale += 500f;
					altitude += 420f;
				}
				if (scale < 2800f && scale > 2600f)
				{
					scale += 500f;
					altitude += 280f;
				}
			}
			else
			{
				altitude -= 140f;
				if (scale < 2100f && scale > 1900f)
				{
					scale += 800f;
					altitude -= 280f;
				}
			}
			scale /= outerRadius;
			float height = altitude + orbitRadius;
			float penRatio = 0.35f - (float)band * 0.01f;
			float theta = angle + (float)ring * 5.64f + (float)slot * 0.005f;
			Vector3 position2 = new Vector3(0f, height, 0f);
			Vector3 nextPosition = new Vector3(0f, height, 0f);
			EnemyData.spirograph(outerRadius, (float)innerTeeth, penRatio, 1.5f, scale, theta, ref position2);
			EnemyData.spirograph(outerRadius, (float)innerTeeth, penRatio, 1.5f, scale, theta + 0.01f * direction, ref nextPosition);
			Vector3 up2 = position2.normalized;
			position2.x = up2.x * height;
			position2.y = up2.y * height;
			position2.z = up2.z * height;
			nextPosition = nextPosition.normalized;
			nextPosition.x *= height;
			nextPosition.y *= height;
			nextPosition.z *= height;
			// Uses the same speed derivation as proto 8129, with a 0.01 look-ahead. Heading uses
			// up2 directly and applies no roll.
			float speed = 60f / (0.01f / (1f / (float)period * 2f * 3.1415927f * (float)innerTeeth));
			_vel = new Vector3((nextPosition.x - position2.x) * speed, (nextPosition.y - position2.y) * speed, (nextPosition.z - position2.z) * speed);
			Vector3 forward2 = _vel.normalized;
			this.LookRotation(ref forward2, ref up2, out _rot);
			position2.y -= orbitRadius;
			position2.y += Mathf.Sin(angle * 5f + (float)index) * 10f;
			_pos = (VectorLF3)position2;
			float drift = angle / (float)innerTeeth;
			// Adds a drift of up to 20, plus a lateral spread per slot. (slot+1)%3-1 maps slots 0,
			// 1 and 2 to 0, 1 and -1. slot/3-1 is -1 for slots 0 to 2. The spread grows by up to
			// 110 with the squared heading.
			_pos.x += Math.Cos((double)((float)index + drift)) * 20.0 + (float)((slot + 1) % 3 - 1) * (100f + forward2.x * forward2.x * 110f);
			_pos.z += Math.Sin((double)((float)index * 1.313f + drift)) * 20.0 + (float)(slot / 3 - 1) * (100f + forward2.z * forward2.z * 110f);
			return;
		}
		if (proto == 8113)
		{
			// Each group has forty members and each wave twelve groups, and multiplying by 4.334
			// mod 12 scatters the groups. For example, index 41 gives group 4, seat 1, column 1,
			// row -2 and tier 1.
			int group = index / 40;
			int member = index % 40;
			int wave = group / 12;
			group = (int)(group * 4.334f) % 12;
			int seat = member + wave * 40;
			int column = seat % 5;
			// row ranges from -2 to 5. Negative rows take the ring branch, and rows 0 to 5 form
			// the grid.
			int row = seat / 5 % 8 - 2;
			int tier = (seat / 40 + 1) % 3;
			float phase = (float)column + (float)row * 5f + (float)tier * 10f + 10f;
			phase = Mathf.Floor(phase * 3.101f);
			// phase ends as a whole number minus 14.5, ranging from -14.5 to 14.5. Divided by 30,
			// it spreads ring units up to half a group either side.
			phase = Mathf.Repeat(phase, 30f) - 14.5f;
			float sideSign = (float)((group % 2 == 0) ? -1 : 1);
			if (row >= 0)
			{
				// The grid uses a spacing of 200 per column and tier and 300 per row, shifted by
				// group parity. The half angle π*group/12 turns the groups a twelfth of a turn
				// apart.
				Vector3 offset = new Vector3((float)((column - 2) * 200), (float)((tier - 1) * 200), (float)(row * 300)) + new Vector3(0f, sideSign * 600f - 350f, 4000f + sideSign * 500f);
				float halfAngle = 3.1415927f * (float)group / 12f;
				_rot = new Quaternion(0f, Mathf.Sin(halfAngle), 0f, Mathf.Cos(halfAngle));
				EnemyData.RotateVector(ref offset, ref _rot, out _pos);
			}
			else
			{
				// Ring units sit 4900 from the origin at a height of -350. Using yaw/2 as the half
				// angle makes _rot face along yaw.
				float yaw = ((float)group + phase / 30f) * 3.1415927f / 6f;
				yaw += 3.1415927f;
				_pos = new VectorLF3(4900.0 * Math.Sin((double)yaw), -350.0, 4900.0 * Math.Cos((double)yaw));
				_rot = new Quaternion(0f, Mathf.Sin(yaw / 2f), 0f, Mathf.Cos(yaw / 2f));
			}
			_vel.x = 0f;
			_vel.y = 0f;
			_vel.z = 0f;
		}
	}

	/// <summary>
	/// An id of zero or less marks an empty record.
	/// </summary>
	public int id;

	public short protoId;

	public short modelIndex;

	public int astroId;

	public int originAstroId;

	public short owner;

	/// <summary>
	/// This is the one-based formation slot, and Formation uses port-1 as its index.
	/// </summary>
	public short port;

	public bool dynamic;

	public bool isSpace;

	public bool localized;

	/// <summary>
	/// Bits 4 to 7 belong to the flag properties, and the whole byte is serialized.
	/// </summary>
	public byte stateFlags;

	public VectorLF3 pos;

	public Quaternion rot;

	public Vector3 vel;

	public SimpleHash hash;

	public int hashAddress;

	public int combatStatId;

	public int builderId;

	public int dfGBaseId;

	public int dfGConnectorId;

	public int dfGReplicatorId;

	public int dfGTurretId;

	public int dfGShieldId;

	public int dfSCoreId;

	public int dfSNodeId;

	public int dfSConnectorId;

	public int dfSReplicatorId;

	public int dfSGammaId;

	public int dfSTurretId;

	public int dfTinderId;

	public int dfRelayId;

	public int unitId;

	/// <summary>
	/// These four ids are never written by Export or read by Import.
	/// </summary>
	public int modelId;

	public int mmblockId;

	public int colliderId;

	public int audioId;
}
