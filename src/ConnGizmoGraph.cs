/*
 * Holds up to 256 target points with colors, plus a parallel set of displayed points that ease
 * toward them. Callers set the count with SetPointCount, append with AddPoint and call
 * UpdatePoints each frame to move pointsCurrent toward points.
 */
using System;
using UnityEngine;

public class ConnGizmoGraph
{
	public ConnGizmoGraph()
	{
		this.pointsCurrent = new Vector3[256];
		this.points = new Vector3[256];
		this.colors = new uint[256];
		this.pointCount = 0;
		this.currentPointCount = 0;
	}

	public void UpdatePoints()
	{
		// Graphs of two points or fewer move 0.7 of the way per call; longer ones move 0.32.
		float lerpFactor = 0.32f;
		if (this.pointCount <= 2)
		{
			lerpFactor = 0.7f;
		}
		for (int i = 0; i < this.pointCount; i++)
		{
			float sqrMagnitude = (this.pointsCurrent[i] - this.points[i]).sqrMagnitude;
			float sqrMagnitude2 = this.pointsCurrent[i].sqrMagnitude;
			// Slerp needs a non-zero current vector, so a point that is already at its target or
			// sits at zero snaps instead.
			if (sqrMagnitude > 1E-06 && sqrMagnitude2 > 1E-06)
			{
				this.pointsCurrent[i] = Vector3.Slerp(this.pointsCurrent[i], this.points[i], lerpFactor);
			}
			else
			{
				this.pointsCurrent[i] = this.points[i];
			}
		}
	}

	public void AddPoint(Vector3 point, uint color)
	{
		// At most 256 points fit; the arrays have a fixed size.
		this.points[this.pointCount] = point;
		this.colors[this.pointCount] = color;
		this.pointCount++;
		// With setCurrent false, SetPointCount keeps currentPointCount. Points re-added into
		// previously used slots then ease from their old displayed positions instead of snapping.
		if (this.currentPointCount < this.pointCount)
		{
			// Writes the current value into the slot of the point just added.
			this.pointsCurrent[this.pointCount - 1] = point;
			this.currentPointCount = this.pointCount;
		}
	}

	public void SetPointCount(int count, bool setCurrent)
	{
		this.pointCount = count;
		Array.Clear(this.points, count, 256 - count);
		if (setCurrent)
		{
			this.currentPointCount = count;
			Array.Clear(this.pointsCurrent, this.currentPointCount, 256 - count);
		}
	}

	private const int arrLength = 256;

	public Vector3[] pointsCurrent;

	public Vector3[] points;

	public uint[] colors;

	public int pointCount;

	private int currentPointCount;
}
