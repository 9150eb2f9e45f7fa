using System;
using UnityEngine;

// A planet's surface data: a square grid of stride x stride cells folded onto the sphere (an
// octahedral map, so that grid neighbours are surface neighbours), with each cell's height in
// hundredths of a unit, its biome, the vegetable placed on it and its modification (flattening)
// state, plus the vein and vegetable pools the planet was generated with.
public class PlanetRawData
{
	public int precision;

	public int stride;

	public int dataLength;

	public Vector3[] vertices;

	public ushort[] heightData;

	public byte[] biomoData;

	public ushort[] vegeIds;

	// Two cells a byte, four bits each: bits 0-1 the level (0 to 3) the cell is pulled toward its
	// plane, bits 2-3 the plane.
	public byte[] modData;

	public VeinData[] veinPool;

	public int veinCursor;

	public VegeData[] vegePool;

	public int vegeCursor;

	// The height of plane 0 (the flattened ground); each plane above it is 4/3 higher.
	private float planeHeight0;

	public PlanetRawData(int _precision, float _realRadius)
	{
		this.precision = _precision;
		this.stride = (_precision + 1) * 2;
		this.dataLength = this.stride * this.stride;
		this.planeHeight0 = _realRadius + 0.2f;
		this.vertices = new Vector3[this.dataLength];
		this.heightData = new ushort[this.dataLength];
		this.biomoData = new byte[this.dataLength];
		this.vegeIds = new ushort[this.dataLength];
		this.modData = new byte[this.dataLength / 2];
		this.veinPool = new VeinData[64];
		this.veinCursor = 1;
		this.vegePool = new VegeData[256];
		this.vegeCursor = 1;
	}

	public void CalcVerts()
	{
		for (int i = 0; i < this.dataLength; i++)
		{
			float u = ((i % this.stride) + 0.5f) / this.stride * 2f - 1f;
			float v = ((i / this.stride) + 0.5f) / this.stride * 2f - 1f;
			float y = 1f - Math.Abs(u) - Math.Abs(v);
			if (y < 0f)
			{
				float fu = (1f - Math.Abs(v)) * ((u >= 0f) ? 1f : -1f);
				float fv = (1f - Math.Abs(u)) * ((v >= 0f) ? 1f : -1f);
				u = fu;
				v = fv;
			}
			this.vertices[i] = new Vector3(u, y, v).normalized;
		}
	}

	// Grid coordinates (in cells, cell centres at whole numbers) of a direction.
	private void GridCoord(Vector3 pos, out float gx, out float gy)
	{
		float sum = Math.Abs(pos.x) + Math.Abs(pos.y) + Math.Abs(pos.z);
		if (sum <= 0f)
		{
			gx = 0f;
			gy = 0f;
			return;
		}
		float u = pos.x / sum;
		float v = pos.z / sum;
		if (pos.y < 0f)
		{
			float fu = (1f - Math.Abs(v)) * ((u >= 0f) ? 1f : -1f);
			float fv = (1f - Math.Abs(u)) * ((v >= 0f) ? 1f : -1f);
			u = fu;
			v = fv;
		}
		gx = (u + 1f) * 0.5f * this.stride - 0.5f;
		gy = (v + 1f) * 0.5f * this.stride - 0.5f;
		float max = this.stride - 1;
		gx = (gx < 0f) ? 0f : ((gx > max) ? max : gx);
		gy = (gy < 0f) ? 0f : ((gy > max) ? max : gy);
	}

	public int QueryIndex(Vector3 pos)
	{
		float gx;
		float gy;
		this.GridCoord(pos, out gx, out gy);
		return (int)(gy + 0.5f) * this.stride + (int)(gx + 0.5f);
	}

	public int GetModLevel(int index)
	{
		return (this.modData[index >> 1] >> ((index & 1) << 2)) & 3;
	}

	public int GetModPlane(int index)
	{
		return (this.modData[index >> 1] >> (((index & 1) << 2) + 2)) & 3;
	}

	public void SetModLevel(int index, int level)
	{
		int shift = (index & 1) << 2;
		this.modData[index >> 1] = (byte)((this.modData[index >> 1] & ~(3 << shift)) | ((level & 3) << shift));
	}

	public void SetModPlane(int index, int plane)
	{
		int shift = ((index & 1) << 2) + 2;
		this.modData[index >> 1] = (byte)((this.modData[index >> 1] & ~(3 << shift)) | ((plane & 3) << shift));
	}

	private float CellHeight(int index, bool modified)
	{
		float h = this.heightData[index] * 0.01f;
		if (modified)
		{
			int level = this.GetModLevel(index);
			if (level > 0)
			{
				float plane = this.planeHeight0 + this.GetModPlane(index) * 1.3333334f;
				h += (plane - h) * level * 0.33333334f;
			}
		}
		return h;
	}

	private float Sample(Vector3 pos, bool modified)
	{
		float gx;
		float gy;
		this.GridCoord(pos, out gx, out gy);
		int x0 = (int)gx;
		int y0 = (int)gy;
		int x1 = (x0 + 1 < this.stride) ? (x0 + 1) : x0;
		int y1 = (y0 + 1 < this.stride) ? (y0 + 1) : y0;
		float tx = gx - x0;
		float ty = gy - y0;
		float h00 = this.CellHeight(y0 * this.stride + x0, modified);
		float h10 = this.CellHeight(y0 * this.stride + x1, modified);
		float h01 = this.CellHeight(y1 * this.stride + x0, modified);
		float h11 = this.CellHeight(y1 * this.stride + x1, modified);
		float a = h00 + (h10 - h00) * tx;
		float b = h01 + (h11 - h01) * tx;
		return a + (b - a) * ty;
	}

	public float QueryHeight(Vector3 pos)
	{
		return this.Sample(pos, false);
	}

	public float QueryModifiedHeight(Vector3 pos)
	{
		return this.Sample(pos, true);
	}

	public int AddVeinData(VeinData vein)
	{
		if (this.veinCursor >= this.veinPool.Length)
		{
			Array.Resize(ref this.veinPool, this.veinPool.Length * 2);
		}
		vein.id = this.veinCursor;
		this.veinPool[this.veinCursor] = vein;
		return this.veinCursor++;
	}

	public int AddVegeData(VegeData vege)
	{
		if (this.vegeCursor >= this.vegePool.Length)
		{
			Array.Resize(ref this.vegePool, this.vegePool.Length * 2);
		}
		vege.id = this.vegeCursor;
		this.vegePool[this.vegeCursor] = vege;
		return this.vegeCursor++;
	}

	// Removes every vegetable standing within one unit of the surface point in the direction of pos.
	public void EraseVegetableAtPoint(Vector3 pos)
	{
		Vector3 dir = pos.normalized;
		for (int i = 1; i < this.vegeCursor; i++)
		{
			if (this.vegePool[i].id != i)
			{
				continue;
			}
			Vector3 vpos = this.vegePool[i].pos;
			float r = vpos.magnitude;
			if ((vpos - dir * r).sqrMagnitude < 1f)
			{
				this.vegePool[i].id = 0;
			}
		}
	}
}
