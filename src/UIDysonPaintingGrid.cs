using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A paintable cell grid over a Dyson layer's sphere. The cells are cellCount points spread
/// evenly over the unit sphere (a Fibonacci lattice); each cell's color lives in cellColors,
/// the array the selected layer stores. The paint brush casts the mouse ray onto the sphere,
/// marks the cells under the brush as cursor cells and paints them.
/// </summary>
public class UIDysonPaintingGrid : ManualBehaviour
{
	/// <summary>Number of cells of this grid; the layer's color array has exactly this length.</summary>
	public int cellCount;

	/// <summary>Radius of the sphere the grid lies on, the orbit radius of the layer.</summary>
	public float realRadius;

	public Color32[] cellColors;

	private Vector3[] cellDirs;

	private float cellAngle;

	private List<int> cursorCells;

	/// <summary>True when any cell holds paint.</summary>
	public bool isPainted
	{
		get
		{
			if (this.cellColors == null)
			{
				return false;
			}
			for (int i = 0; i < this.cellColors.Length; i++)
			{
				if (this.cellColors[i].a > 0)
				{
					return true;
				}
			}
			return false;
		}
	}

	protected override void _OnCreate()
	{
		this.cursorCells = new List<int>();
		this.cellDirs = new Vector3[this.cellCount];
		// Golden-angle spiral: cell i sits at height 1 - (2i + 1) / n, turned by the golden angle
		// from the one before, which spaces the cells evenly.
		float goldenAngle = Mathf.PI * (3f - Mathf.Sqrt(5f));
		for (int i = 0; i < this.cellCount; i++)
		{
			float y = 1f - (2f * (float)i + 1f) / (float)this.cellCount;
			float r = Mathf.Sqrt(Mathf.Max(0f, 1f - y * y));
			float theta = goldenAngle * (float)i;
			this.cellDirs[i] = new Vector3(Mathf.Cos(theta) * r, y, Mathf.Sin(theta) * r);
		}
		// Each cell covers 4π/n of the sphere; the angle of a cap of that area is the cell size.
		this.cellAngle = (this.cellCount > 0) ? (Mathf.Sqrt(4f * Mathf.PI / (float)this.cellCount) * Mathf.Rad2Deg) : 0f;
	}

	protected override void _OnDestroy()
	{
		this.cursorCells = null;
		this.cellDirs = null;
	}

	protected override void _OnClose()
	{
		this.cursorCells.Clear();
		this.cellColors = null;
	}

	/// <summary>
	/// Casts a ray onto the grid's sphere: the hit point in world space and the nearest cell.
	/// </summary>
	public bool RayCast(Ray ray, out Vector3 realPoint, out int pId)
	{
		realPoint = Vector3.zero;
		pId = -1;
		if (this.cellCount <= 0 || this.realRadius <= 0f)
		{
			return false;
		}
		Vector3 origin = base.transform.InverseTransformPoint(ray.origin);
		Vector3 dir = (Quaternion.Inverse(base.transform.rotation) * ray.direction).normalized;
		if (!Phys.RayCastSphere(origin, dir, this.realRadius * 4f, Vector3.zero, this.realRadius, out RCHCPU rch))
		{
			return false;
		}
		realPoint = base.transform.TransformPoint(rch.point);
		pId = this.NearestCell(rch.point.normalized);
		return pId >= 0;
	}

	/// <summary>
	/// Casts the ray and marks as cursor cells those within size cells of the hit; false, with no
	/// cursor cells, when the ray misses.
	/// </summary>
	public bool RayCastAndHightlight(Ray ray, int size)
	{
		this.cursorCells.Clear();
		if (!this.RayCast(ray, out Vector3 _, out int pId))
		{
			return false;
		}
		Vector3 center = this.cellDirs[pId];
		float maxAngle = this.cellAngle * ((float)Mathf.Max(size, 1) - 0.5f);
		for (int i = 0; i < this.cellCount; i++)
		{
			if (i == pId || Vector3.Angle(center, this.cellDirs[i]) <= maxAngle)
			{
				this.cursorCells.Add(i);
			}
		}
		return true;
	}

	public Color32 PickColorFromCell(int pId)
	{
		if (this.cellColors == null || pId < 0 || pId >= this.cellColors.Length)
		{
			return new Color32(0, 0, 0, 0);
		}
		return this.cellColors[pId];
	}

	/// <summary>
	/// Paints the cursor cells and hands the colors to the selected layer, which keeps them.
	/// </summary>
	public void PaintCells(Color32 color)
	{
		if (this.cellColors == null || this.cursorCells.Count == 0)
		{
			return;
		}
		foreach (int cell in this.cursorCells)
		{
			if (cell < this.cellColors.Length)
			{
				this.cellColors[cell] = color;
			}
		}
		UIDysonEditor editor = UIRoot.instance.uiGame.dysonEditor;
		DysonSphereLayer layer = (editor != null && editor.selection != null) ? editor.selection.singleSelectedLayer : null;
		if (layer != null)
		{
			layer.SetPaintingData(this.cellColors);
		}
	}

	public void ClearCursorCells()
	{
		this.cursorCells.Clear();
	}

	/// <summary>
	/// Draws the cursor cells over the sphere for the editor camera; drawing only.
	/// </summary>
	public void OnCameraPostRender(Camera cam, Quaternion rotation)
	{
	}

	private int NearestCell(Vector3 dir)
	{
		int best = -1;
		float bestDot = float.MinValue;
		for (int i = 0; i < this.cellCount; i++)
		{
			float dot = Vector3.Dot(dir, this.cellDirs[i]);
			if (dot > bestDot)
			{
				bestDot = dot;
				best = i;
			}
		}
		return best;
	}
}
