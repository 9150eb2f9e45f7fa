/*
 * Bends voxel mesh geometry into an arc around a chosen plane. Init, OnSizeChange or OnExpand set
 * the across extent (size) and along extent (length), and Normalize turns angle into radians and
 * fills three per-step tables. Filter then reads those tables to remap each vertex, normal and
 * tangent by its position along the length. Normalize has to run before Filter bends anything,
 * because Init and Import only leave zero-filled tables. Import and Export round-trip axis, size,
 * length and angle as four bytes followed by an Int32.
 */
using System.IO;
using UnityEngine;

public class VoxelFilter_Fan : VoxelFilter
{
	/// <summary>
	/// Table capacity. GenerateMapping writes indices 0..length inclusive, so length has to stay at
	/// or below 255, which is also the most a single byte in Export can hold.
	/// </summary>
	public const int MAX_ARR_LEN = 256;

	/// <summary>
	/// Tenths of a degree. Normalize clamps it to ±3600 (±360°). The sign picks the side the bend
	/// curves toward, and 0 makes Filter return without changing anything.
	/// </summary>
	public int angle;

	/// <summary>
	/// Absolute bend in radians. The direction comes from the sign of angle, not from this value.
	/// </summary>
	private double rad;

	/// <summary>
	/// Number of integer steps along the bent axis. The tables hold one entry per step, from 0 to
	/// length.
	/// </summary>
	public int length;

	/// <summary>
	/// Point on the arc where the across coordinate is zero, one per integer step along the length,
	/// in a local frame of (along, unused, across).
	/// </summary>
	private Vector3[] zero_map;

	/// <summary>
	/// Unit direction of the arc at each step, which is the derivative of zero_map with respect to
	/// the step angle.
	/// </summary>
	private Vector3[] tgx_map;

	/// <summary>
	/// Unit direction across the arc at each step, perpendicular to tgx_map. A vertex's across
	/// coordinate is scaled by this vector.
	/// </summary>
	private Vector3[] tgz_map;

	private const double DEG2RAD = 0.017453292519943295;

	private const double PI = 3.1415927410125732;

	private const double DOUBLE_PI = 6.2831854820251465;

	public override int classId
	{
		get
		{
			return 2;
		}
	}

	public override string displayName
	{
		get
		{
			return "扇形扭曲";
		}
	}

	/// <summary>
	/// Picks which mesh axis runs along the bend (length) and which runs across it (size). An axis
	/// value outside these four leaves size and length unchanged.
	/// </summary>
	public override void Init(EAxis _axis, IntVector3 _size)
	{
		axis = _axis;
		if (axis == EAxis.XZ)
		{
			size = _size.x;
			length = _size.z;
		}
		else if (axis == EAxis.ZX)
		{
			size = _size.z;
			length = _size.x;
		}
		else if (axis == EAxis.YX)
		{
			size = _size.y;
			length = _size.x;
		}
		else if (axis == EAxis.YZ)
		{
			size = _size.y;
			length = _size.z;
		}
		angle = 0;
		// Leaves the tables zeroed and angle at 0. Normalize has to be called once angle is set,
		// or Filter will read empty tables.
		ResetData();
	}

	private void ResetData()
	{
		angle = 0;
		zero_map = new Vector3[MAX_ARR_LEN];
		tgx_map = new Vector3[MAX_ARR_LEN];
		tgz_map = new Vector3[MAX_ARR_LEN];
	}

	public override void Free()
	{
		axis = EAxis.None;
		angle = 0;
		zero_map = null;
		tgx_map = null;
		tgz_map = null;
		size = 0;
	}

	public override void OnSizeChange(int _newsize0, int _newsize1)
	{
		// New extents take effect only through Normalize, which rebuilds the tables for them.
		size = _newsize0;
		length = _newsize1;
		Normalize();
	}

	public override void OnExpand(int _head, int _tail, int _left, int _right)
	{
		// Head and tail grow the across extent, and left and right grow the along extent. When all
		// four are zero, the table rebuild is skipped.
		if (_head != 0 || _tail != 0 || _left != 0 || _right != 0)
		{
			size += _head;
			size += _tail;
			length += _left;
			length += _right;
			Normalize();
		}
	}

	public override void Normalize()
	{
		// Clamps to ±3600. For example, 4000 becomes 3600 and -5000 becomes -3600.
		angle = ((angle < 3600) ? ((angle >= -3600) ? angle : (-3600)) : 3600);
		// For example, angle 900 gives 90° and rad ≈ 1.5708. A negative angle gives the same rad
		// once it is made positive below.
		rad = (double)angle * 0.1 * DEG2RAD;
		if (rad < 0.0)
		{
			rad = 0.0 - rad;
		}
		GenerateMapping();
	}

	private void GenerateMapping()
	{
		// Positive bend: the circle's centre lies on the negative-across side, so the across=0 row
		// is the inner edge and tgz points away from the centre.
		if (angle > 0)
		{
			// Radius of the across=0 row: the arc radius for the given length, less half the size.
			// For example, length 10, size 4, rad 1.5708 gives 6.366 − 2 = 4.366.
			double num = (double)length / rad - (double)size * 0.5;
			// Lower bound on the radius, which falls from 2 toward 0 as the bend nears a full
			// turn. For example, rad π gives 1.
			double num2 = (1.0 - rad / DOUBLE_PI) * 2.0;
			if (num < num2)
			{
				num = num2;
			}
			// Centre is placed so that at step angle 0 the arc passes through (length/2, 0, 0),
			// keeping the middle of the strip fixed.
			VectorLF3 vectorLF = new VectorLF3((double)length * 0.5, 0.0, 0.0 - num);
			// Angle per integer step. For example, 1.5708 / 10 ≈ 0.157.
			double num3 = rad / (double)length;
			for (int i = 0; i <= length; i++)
			{
				// Step angles run from −rad/2 to +rad/2, symmetric about the middle step.
				double num4 = (0.0 - rad) / 2.0 + num3 * (double)i;
				zero_map[i] = (Vector3)new VectorLF3(vectorLF.x + num * System.Math.Sin(num4), vectorLF.y, vectorLF.z + num * System.Math.Cos(num4));
				tgx_map[i] = (Vector3)new VectorLF3(System.Math.Cos(num4), 0.0, 0.0 - System.Math.Sin(num4));
				tgz_map[i] = (Vector3)new VectorLF3(System.Math.Sin(num4), 0.0, System.Math.Cos(num4));
			}
		}
		else if (angle < 0)
		{
			// Negative bend: the centre lies on the positive-across side, so the across=0 row is
			// the outer edge and its radius adds half the size.
			double num5 = (double)length / rad + (double)size * 0.5;
			// The minimum adds size so that the far row (across = size) keeps the same floor
			// radius as in the positive case.
			double num6 = (1.0 - rad / DOUBLE_PI) * 2.0 + (double)size;
			if (num5 < num6)
			{
				num5 = num6;
			}
			// As in the positive case, step angle 0 maps to (length/2, 0, 0).
			VectorLF3 vectorLF2 = new VectorLF3((double)length * 0.5, 0.0, num5);
			double num7 = rad / (double)length;
			for (int j = 0; j <= length; j++)
			{
				double num8 = (0.0 - rad) / 2.0 + num7 * (double)j;
				zero_map[j] = (Vector3)new VectorLF3(vectorLF2.x + num5 * System.Math.Sin(num8), vectorLF2.y, vectorLF2.z - num5 * System.Math.Cos(num8));
				// tgx is the derivative of this zero_map, and tgz points toward the centre,
				// mirroring the positive case.
				tgx_map[j] = (Vector3)new VectorLF3(System.Math.Cos(num8), 0.0, System.Math.Sin(num8));
				tgz_map[j] = (Vector3)new VectorLF3(0.0 - System.Math.Sin(num8), 0.0, System.Math.Cos(num8));
			}
		}
	}

	public override void Filter(int x, int y, int z, ref Vector3 vertex, ref Vector3 normal, ref Vector4 tangent)
	{
		// With no bend, vertex, normal and tangent pass through untouched.
		if (angle == 0)
		{
			return;
		}
		// ZX: mesh x runs along the bend (table component .x) and mesh z runs across it (table
		// .z). Mesh y and tangent.w are never changed.
		if (axis == EAxis.ZX)
		{
			float x2 = vertex.x;
			float z2 = vertex.z;
			float x3 = normal.x;
			float z3 = normal.z;
			float x4 = tangent.x;
			float z4 = tangent.z;
			// Before the first step, the vertex continues straight along the first step's tangent,
			// offset by how far x lies below 0.
			if (x2 <= 0f)
			{
				// Position is the arc point plus the across offset along tgz. Normal and tangent
				// only have their in-plane components rotated into the local frame.
				vertex.x = zero_map[0].x + tgz_map[0].x * z2 + tgx_map[0].x * x2;
				vertex.z = zero_map[0].z + tgz_map[0].z * z2 + tgx_map[0].z * x2;
				normal.x = x3 * tgx_map[0].x + z3 * tgz_map[0].x;
				normal.z = x3 * tgx_map[0].z + z3 * tgz_map[0].z;
				tangent.x = x4 * tgx_map[0].x + z4 * tgz_map[0].x;
				tangent.z = x4 * tgx_map[0].z + z4 * tgz_map[0].z;
			}
			else if (x2 >= (float)length)
			{
				// Past the last step, the vertex continues straight along the end tangent by the
				// overshoot x − length.
				vertex.x = zero_map[length].x + tgz_map[length].x * z2 + tgx_map[length].x * (x2 - (float)length);
				vertex.z = zero_map[length].z + tgz_map[length].z * z2 + tgx_map[length].z * (x2 - (float)length);
				normal.x = x3 * tgx_map[length].x + z3 * tgz_map[length].x;
				normal.z = x3 * tgx_map[length].z + z3 * tgz_map[length].z;
				tangent.x = x4 * tgx_map[length].x + z4 * tgz_map[length].x;
				tangent.z = x4 * tgx_map[length].z + z4 * tgz_map[length].z;
			}
			else
			{
				// The small bias makes a value just under an integer, such as 2.99995, count as
				// step 3. This can push the result to length itself, with a negative fraction,
				// which the snap below handles.
				int num = (int)(x2 + 0.0001f);
				float num2 = x2 - (float)num;
				// Within 0.001 of a step, that step's entry is used directly, so entry num + 1 is
				// never read.
				if (num2 < 0.001f)
				{
					vertex.x = zero_map[num].x + tgz_map[num].x * z2;
					vertex.z = zero_map[num].z + tgz_map[num].z * z2;
					normal.x = x3 * tgx_map[num].x + z3 * tgz_map[num].x;
					normal.z = x3 * tgx_map[num].z + z3 * tgz_map[num].z;
					tangent.x = x4 * tgx_map[num].x + z4 * tgz_map[num].x;
					tangent.z = x4 * tgx_map[num].z + z4 * tgz_map[num].z;
				}
				else
				{
					// Here num + 1 is at most length, because x2 < length. For example, x2 = 3.4
					// blends entries 3 and 4 with weight 0.4.
					int num3 = num + 1;
					vertex.x = Lerp(zero_map[num].x + tgz_map[num].x * z2, zero_map[num3].x + tgz_map[num3].x * z2, num2);
					vertex.z = Lerp(zero_map[num].z + tgz_map[num].z * z2, zero_map[num3].z + tgz_map[num3].z * z2, num2);
					normal.x = Lerp(x3 * tgx_map[num].x + z3 * tgz_map[num].x, x3 * tgx_map[num3].x + z3 * tgz_map[num3].x, num2);
					normal.z = Lerp(x3 * tgx_map[num].z + z3 * tgz_map[num].z, x3 * tgx_map[num3].z + z3 * tgz_map[num3].z, num2);
					tangent.x = Lerp(x4 * tgx_map[num].x + z4 * tgz_map[num].x, x4 * tgx_map[num3].x + z4 * tgz_map[num3].x, num2);
					tangent.z = Lerp(x4 * tgx_map[num].z + z4 * tgz_map[num].z, x4 * tgx_map[num3].z + z4 * tgz_map[num3].z, num2);
				}
			}
		}
		else if (axis == EAxis.XZ)
		{
			// XZ: mesh z runs along the bend and mesh x across it, so table .x is written into z
			// and table .z into x.
			float z5 = vertex.z;
			float x5 = vertex.x;
			float z6 = normal.z;
			float x6 = normal.x;
			float z7 = tangent.z;
			float x7 = tangent.x;
			if (z5 <= 0f)
			{
				vertex.z = zero_map[0].x + tgz_map[0].x * x5 + tgx_map[0].x * z5;
				vertex.x = zero_map[0].z + tgz_map[0].z * x5 + tgx_map[0].z * z5;
				normal.z = z6 * tgx_map[0].x + x6 * tgz_map[0].x;
				normal.x = z6 * tgx_map[0].z + x6 * tgz_map[0].z;
				tangent.z = z7 * tgx_map[0].x + x7 * tgz_map[0].x;
				tangent.x = z7 * tgx_map[0].z + x7 * tgz_map[0].z;
			}
			else if (z5 >= (float)length)
			{
				vertex.z = zero_map[length].x + tgz_map[length].x * x5 + tgx_map[length].x * (z5 - (float)length);
				vertex.x = zero_map[length].z + tgz_map[length].z * x5 + tgx_map[length].z * (z5 - (float)length);
				normal.z = z6 * tgx_map[length].x + x6 * tgz_map[length].x;
				normal.x = z6 * tgx_map[length].z + x6 * tgz_map[length].z;
				tangent.z = z7 * tgx_map[length].x + x7 * tgz_map[length].x;
				tangent.x = z7 * tgx_map[length].z + x7 * tgz_map[length].z;
			}
			else
			{
				int num4 = (int)(z5 + 0.0001f);
				float num5 = z5 - (float)num4;
				if (num5 < 0.001f)
				{
					vertex.z = zero_map[num4].x + tgz_map[num4].x * x5;
					vertex.x = zero_map[num4].z + tgz_map[num4].z * x5;
					normal.z = z6 * tgx_map[num4].x + x6 * tgz_map[num4].x;
					normal.x = z6 * tgx_map[num4].z + x6 * tgz_map[num4].z;
					tangent.z = z7 * tgx_map[num4].x + x7 * tgz_map[num4].x;
					tangent.x = z7 * tgx_map[num4].z + x7 * tgz_map[num4].z;
				}
				else
				{
					int num6 = num4 + 1;
					vertex.z = Lerp(zero_map[num4].x + tgz_map[num4].x * x5, zero_map[num6].x + tgz_map[num6].x * x5, num5);
					vertex.x = Lerp(zero_map[num4].z + tgz_map[num4].z * x5, zero_map[num6].z + tgz_map[num6].z * x5, num5);
					normal.z = Lerp(z6 * tgx_map[num4].x + x6 * tgz_map[num4].x, z6 * tgx_map[num6].x + x6 * tgz_map[num6].x, num5);
					normal.x = Lerp(z6 * tgx_map[num4].z + x6 * tgz_map[num4].z, z6 * tgx_map[num6].z + x6 * tgz_map[num6].z, num5);
					tangent.z = Lerp(z7 * tgx_map[num4].x + x7 * tgz_map[num4].x, z7 * tgx_map[num6].x + x7 * tgz_map[num6].x, num5);
					tangent.x = Lerp(z7 * tgx_map[num4].z + x7 * tgz_map[num4].z, z7 * tgx_map[num6].z + x7 * tgz_map[num6].z, num5);
				}
			}
		}
		else if (axis == EAxis.YX)
		{
			// YX: mesh x runs along the bend and mesh y across it. Table .z feeds the y
			// components.
			float x8 = vertex.x;
			float y1 = vertex.y;
			float x9 = normal.x;
			float y2 = normal.y;
			float x10 = tangent.x;
			float y3 = tangent.y;
			if (x8 <= 0f)
			{
				vertex.x = zero_map[0].x + tgz_map[0].x * y1 + tgx_map[0].x * x8;
				vertex.y = zero_map[0].z + tgz_map[0].z * y1 + tgx_map[0].z * x8;
				normal.x = x9 * tgx_map[0].x + y2 * tgz_map[0].x;
				normal.y = x9 * tgx_map[0].z + y2 * tgz_map[0].z;
				tangent.x = x10 * tgx_map[0].x + y3 * tgz_map[0].x;
				tangent.y = x10 * tgx_map[0].z + y3 * tgz_map[0].z;
			}
			else if (x8 >= (float)length)
			{
				vertex.x = zero_map[length].x + tgz_map[length].x * y1 + tgx_map[length].x * (x8 - (float)length);
				vertex.y = zero_map[length].z + tgz_map[length].z * y1 + tgx_map[length].z * (x8 - (float)length);
				normal.x = x9 * tgx_map[length].x + y2 * tgz_map[length].x;
				normal.y = x9 * tgx_map[length].z + y2 * tgz_map[length].z;
				tangent.x = x10 * tgx_map[length].x + y3 * tgz_map[length].x;
				tangent.y = x10 * tgx_map[length].z + y3 * tgz_map[length].z;
			}
			else
			{
				int num7 = (int)(x8 + 0.0001f);
				float num8 = x8 - (float)num7;
				if (num8 < 0.001f)
				{
					vertex.x = zero_map[num7].x + tgz_map[num7].x * y1;
					vertex.y = zero_map[num7].z + tgz_map[num7].z * y1;
					normal.x = x9 * tgx_map[num7].x + y2 * tgz_map[num7].x;
					normal.y = x9 * tgx_map[num7].z + y2 * tgz_map[num7].z;
					tangent.x = x10 * tgx_map[num7].x + y3 * tgz_map[num7].x;
					tangent.y = x10 * tgx_map[num7].z + y3 * tgz_map[num7].z;
				}
				else
				{
					int num9 = num7 + 1;
					vertex.x = Lerp(zero_map[num7].x + tgz_map[num7].x * y1, zero_map[num9].x + tgz_map[num9].x * y1, num8);
					vertex.y = Lerp(zero_map[num7].z + tgz_map[num7].z * y1, zero_map[num9].z + tgz_map[num9].z * y1, num8);
					normal.x = Lerp(x9 * tgx_map[num7].x + y2 * tgz_map[num7].x, x9 * tgx_map[num9].x + y2 * tgz_map[num9].x, num8);
					normal.y = Lerp(x9 * tgx_map[num7].z + y2 * tgz_map[num7].z, x9 * tgx_map[num9].z + y2 * tgz_map[num9].z, num8);
					tangent.x = Lerp(x10 * tgx_map[num7].x + y3 * tgz_map[num7].x, x10 * tgx_map[num9].x + y3 * tgz_map[num9].x, num8);
					tangent.y = Lerp(x10 * tgx_map[num7].z + y3 * tgz_map[num7].z, x10 * tgx_map[num9].z + y3 * tgz_map[num9].z, num8);
				}
			}
		}
		else
		{
			// Any axis other than the four handled here returns without change.
			if (axis != EAxis.YZ)
			{
				return;
			}
			// YZ: mesh z runs along the bend and mesh y across it.
			float z8 = vertex.z;
			float y4 = vertex.y;
			float z9 = normal.z;
			float y5 = normal.y;
			float z10 = tangent.z;
			float y6 = tangent.y;
			if (z8 <= 0f)
			{
				vertex.z = zero_map[0].x + tgz_map[0].x * y4 + tgx_map[0].x * z8;
				vertex.y = zero_map[0].z + tgz_map[0].z * y4 + tgx_map[0].z * z8;
				normal.z = z9 * tgx_map[0].x + y5 * tgz_map[0].x;
				normal.y = z9 * tgx_map[0].z + y5 * tgz_map[0].z;
				tangent.z = z10 * tgx_map[0].x + y6 * tgz_map[0].x;
				tangent.y = z10 * tgx_map[0].z + y6 * tgz_map[0].z;
			}
			else if (z8 >= (float)length)
			{
				vertex.z = zero_map[length].x + tgz_map[length].x * y4 + tgx_map[length].x * (z8 - (float)length);
				vertex.y = zero_map[length].z + tgz_map[length].z * y4 + tgx_map[length].z * (z8 - (float)length);
				normal.z = z9 * tgx_map[length].x + y5 * tgz_map[length].x;
				normal.y = z9 * tgx_map[length].z + y5 * tgz_map[length].z;
				tangent.z = z10 * tgx_map[length].x + y6 * tgz_map[length].x;
				tangent.y = z10 * tgx_map[length].z + y6 * tgz_map[length].z;
			}
			else
			{
				int num10 = (int)(z8 + 0.0001f);
				float num11 = z8 - (float)num10;
				if (num11 < 0.001f)
				{
					vertex.z = zero_map[num10].x + tgz_map[num10].x * y4;
					vertex.y = zero_map[num10].z + tgz_map[num10].z * y4;
					normal.z = z9 * tgx_map[num10].x + y5 * tgz_map[num10].x;
					normal.y = z9 * tgx_map[num10].z + y5 * tgz_map[num10].z;
					tangent.z = z10 * tgx_map[num10].x + y6 * tgz_map[num10].x;
					tangent.y = z10 * tgx_map[num10].z + y6 * tgz_map[num10].z;
				}
				else
				{
					int num12 = num10 + 1;
					vertex.z = Lerp(zero_map[num10].x + tgz_map[num10].x * y4, zero_map[num12].x + tgz_map[num12].x * y4, num11);
					vertex.y = Lerp(zero_map[num10].z + tgz_map[num10].z * y4, zero_map[num12].z + tgz_map[num12].z * y4, num11);
					normal.z = Lerp(z9 * tgx_map[num10].x + y5 * tgz_map[num10].x, z9 * tgx_map[num12].x + y5 * tgz_map[num12].x, num11);
					normal.y = Lerp(z9 * tgx_map[num10].z + y5 * tgz_map[num10].z, z9 * tgx_map[num12].z + y5 * tgz_map[num12].z, num11);
					tangent.z = Lerp(z10 * tgx_map[num10].x + y6 * tgz_map[num10].x, z10 * tgx_map[num12].x + y6 * tgz_map[num12].x, num11);
					tangent.y = Lerp(z10 * tgx_map[num10].z + y6 * tgz_map[num10].z, z10 * tgx_map[num12].z + y6 * tgz_map[num12].z, num11);
				}
			}
		}
	}

	private static Vector3 TangentToNormal(Vector3 tangent)
	{
		// Turns the vector a quarter turn counter-clockwise in the XY plane, drops z and
		// normalizes.
		return new Vector3(0f - tangent.y, tangent.x, 0f).normalized;
	}

	private static VectorLF3 TangentToNormal(VectorLF3 tangent)
	{
		return new VectorLF3(0.0 - tangent.y, tangent.x, 0.0).normalized;
	}

	private static float Lerp(float a, float b, float t)
	{
		// Unclamped. A t outside 0..1 extrapolates.
		return a + (b - a) * t;
	}

	public override void Import(BinaryReader r)
	{
		// Tables come back zeroed. Normalize has to run before Filter uses the imported angle.
		ResetData();
		// Skips the leading byte that Export writes as 0.
		r.ReadByte();
		axis = (EAxis)r.ReadByte();
		size = r.ReadByte();
		length = r.ReadByte();
		angle = r.ReadInt32();
	}

	public override void Export(BinaryWriter w)
	{
		// Size and length are cast to byte, so only values from 0 to 255 round-trip.
		w.Write((byte)0);
		w.Write((byte)axis);
		w.Write((byte)size);
		w.Write((byte)length);
		w.Write(angle);
	}
}
