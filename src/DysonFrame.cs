/*
 * Represents one frame between two nodes of a layer and keeps it linked into both nodes' frame
 * lists. Export and Import use the full layout, including layerId, spA and spB. The blueprint pair
 * leaves those out, takes the layer id from the caller and starts spA and spB at 0. Both import
 * paths resolve node ids through FindNode, recompute spMax from the arc length, clamp spA and spB
 * to half of it, and fill the cached segment points.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

public class DysonFrame
{
	public DysonFrame()
	{
		this.SetEmpty();
	}

	public void SetEmpty()
	{
		this.id = 0;
		this.protoId = 0;
		this.layerId = 0;
		this.reserved = false;
		this.nodeA = null;
		this.nodeB = null;
		this.euler = false;
		this.spA = 0;
		this.spB = 0;
		this.spMax = 0;
		this.modelIdx = 0;
		this.modelCount = 0;
		this.segPoints = null;
		this.color = new Color32(0, 0, 0, 0);
	}

	public void Export(BinaryWriter w)
	{
		w.Write(1);
		w.Write(this.id);
		w.Write(this.protoId);
		w.Write(this.layerId);
		w.Write(this.reserved);
		w.Write(this.nodeA.id);
		w.Write(this.nodeB.id);
		w.Write(this.euler);
		w.Write(this.spA);
		w.Write(this.spB);
		w.Write(this.spMax);
		w.Write(this.color.r);
		w.Write(this.color.g);
		w.Write(this.color.b);
		w.Write(this.color.a);
	}

	/// <summary>
	/// Reads a version int (Export writes 1) and reads the four colour bytes only when it is at
	/// least 1. The stored spMax is read to keep the stream aligned, then replaced by segCount ×
	/// 10.
	/// </summary>
	public void Import(BinaryReader r, DysonSphere dysonSphere)
	{
		this.SetEmpty();
		int num = r.ReadInt32();
		this.id = r.ReadInt32();
		this.protoId = r.ReadInt32();
		this.layerId = r.ReadInt32();
		this.reserved = r.ReadBoolean();
		int num2 = r.ReadInt32();
		int num3 = r.ReadInt32();
		this.euler = r.ReadBoolean();
		this.spA = r.ReadInt32();
		this.spB = r.ReadInt32();
		this.spMax = r.ReadInt32();
		this.nodeA = dysonSphere.FindNode(this.layerId, num2);
		this.nodeB = dysonSphere.FindNode(this.layerId, num3);
		Assert.NotNull(this.nodeA);
		Assert.NotNull(this.nodeB);
		// The Contains checks keep the frame from being listed twice, for instance when both ids
		// resolve to the same node.
		if (this.nodeA != null && !this.nodeA.frames.Contains(this))
		{
			this.nodeA.frames.Add(this);
		}
		if (this.nodeB != null && !this.nodeB.frames.Contains(this))
		{
			this.nodeB.frames.Add(this);
		}
		this.spMax = this.segCount * 10;
		if (this.spA > this.spMax / 2)
		{
			this.spA = this.spMax / 2;
		}
		if (this.spB > this.spMax / 2)
		{
			this.spB = this.spMax / 2;
		}
		this.GetSegments();
		if (num >= 1)
		{
			this.color = default(Color32);
			this.color.r = r.ReadByte();
			this.color.g = r.ReadByte();
			this.color.b = r.ReadByte();
			this.color.a = r.ReadByte();
		}
	}

	/// <summary>
	/// Field order must stay in step with ImportFromBlueprint, which reads the colour before
	/// resolving nodes.
	/// </summary>
	public void ExportAsBlueprint(BinaryWriter w)
	{
		w.Write(1);
		w.Write(this.id);
		w.Write(this.protoId);
		w.Write(this.reserved);
		w.Write(this.nodeA.id);
		w.Write(this.nodeB.id);
		w.Write(this.euler);
		w.Write(this.spMax);
		w.Write(this.color.r);
		w.Write(this.color.g);
		w.Write(this.color.b);
		w.Write(this.color.a);
	}

	public void ImportFromBlueprint(BinaryReader r, DysonSphere dysonSphere, int _layerId)
	{
		this.SetEmpty();
		this.layerId = _layerId;
		this.spA = 0;
		this.spB = 0;
		int num = r.ReadInt32();
		this.id = r.ReadInt32();
		this.protoId = r.ReadInt32();
		this.reserved = r.ReadBoolean();
		int num2 = r.ReadInt32();
		int num3 = r.ReadInt32();
		this.euler = r.ReadBoolean();
		this.spMax = r.ReadInt32();
		if (num >= 1)
		{
			this.color = default(Color32);
			this.color.r = r.ReadByte();
			this.color.g = r.ReadByte();
			this.color.b = r.ReadByte();
			this.color.a = r.ReadByte();
		}
		this.nodeA = dysonSphere.FindNode(_layerId, num2);
		this.nodeB = dysonSphere.FindNode(_layerId, num3);
		Assert.NotNull(this.nodeA);
		Assert.NotNull(this.nodeB);
		if (this.nodeA != null && !this.nodeA.frames.Contains(this))
		{
			this.nodeA.frames.Add(this);
		}
		if (this.nodeB != null && !this.nodeB.frames.Contains(this))
		{
			this.nodeB.frames.Add(this);
		}
		this.spMax = this.segCount * 10;
		if (this.spA > this.spMax / 2)
		{
			this.spA = this.spMax / 2;
		}
		if (this.spB > this.spMax / 2)
		{
			this.spB = this.spMax / 2;
		}
		this.GetSegments();
	}

	public void Free()
	{
		this.SetEmpty();
		this.segPoints = null;
	}

	/// <summary>
	/// Arc angle times radius gives arc length; dividing by 600, rounding half up and doubling
	/// gives an even count of at least 2. For example, angle 0.3 rad at radius 4000 gives 1200/600
	/// + 0.5 = 2.5, truncated to 2 and doubled to 4, so spMax becomes 40.
	/// </summary>
	public int segCount
	{
		get
		{
			int num = (int)(Mathf.Acos(Vector3.Dot(this.nodeA.pos.normalized, this.nodeB.pos.normalized)) * this.nodeA.pos.magnitude / 600f + 0.5f);
			num *= 2;
			if (num <= 0)
			{
				num = 2;
			}
			return num;
		}
	}

	/// <summary>
	/// Samples the midpoint of each equal piece: segCount 4 gives t = 0.125, 0.375, 0.625 and
	/// 0.875.
	/// </summary>
	public Vector3[] segPos()
	{
		Vector3[] array = new Vector3[this.segCount];
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = this.Interpolate(((float)i + 0.5f) / (float)this.segCount);
		}
		return array;
	}

	public Vector3 Interpolate(float t)
	{
		Vector3 result;
		if (this.euler)
		{
			result = Maths.Elerp(this.nodeA.pos, this.nodeB.pos, t);
		}
		else
		{
			result = Vector3.Slerp(this.nodeA.pos, this.nodeB.pos, t);
		}
		return result;
	}

	/// <summary>
	/// Computed once and cleared only by SetEmpty or Free, so later node moves do not update it.
	/// Non-euler frames keep just the endpoints. Euler frames walk 40 samples and keep a point
	/// whenever a sample between the last kept point and the current one lies more than 15 units
	/// from the plane through the origin and those two points. The kept count then sets how many
	/// equal steps are regenerated: 3 kept points give 4 points at t = 0, 1/3, 2/3 and 1.
	/// </summary>
	public List<Vector3> GetSegments()
	{
		if (this.segPoints == null)
		{
			this.segPoints = new List<Vector3>();
			if (!this.euler)
			{
				this.segPoints.Add(this.nodeA.pos);
				this.segPoints.Add(this.nodeB.pos);
			}
			else
			{
				int num = 40;
				float num2 = 15f;
				Vector3 item = this.nodeA.pos;
				this.segPoints.Add(item);
				int num3 = 0;
				for (int i = 1; i < num; i++)
				{
					Vector3 vector = Maths.Elerp(this.nodeA.pos, this.nodeB.pos, (float)i / (float)num);
					Plane plane = new Plane(Vector3.zero, item, vector);
					for (int j = num3 + 1; j < i; j++)
					{
						Vector3 inPt = Maths.Elerp(this.nodeA.pos, this.nodeB.pos, (float)j / (float)num);
						if (Mathf.Abs(plane.GetDistanceToPoint(inPt)) > num2)
						{
							item = vector;
							this.segPoints.Add(item);
							num3 = i;
							break;
						}
					}
				}
				int count = this.segPoints.Count;
				this.segPoints.Clear();
				for (int k = 0; k <= count; k++)
				{
					this.segPoints.Add(Maths.Elerp(this.nodeA.pos, this.nodeB.pos, (float)k / (float)count));
				}
			}
		}
		return this.segPoints;
	}

	public int id;

	public int protoId;

	public int layerId;

	public bool reserved;

	public DysonNode nodeA;

	public DysonNode nodeB;

	public bool euler;

	public int spA;

	public int spB;

	public int spMax;

	public int modelIdx;

	public int modelCount;

	private List<Vector3> segPoints;

	public Color32 color;

	public const float kSegLength = 300f;

	public const int kSpPerSeg = 10;
}
