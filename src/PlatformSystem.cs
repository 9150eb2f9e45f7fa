using System;
using System.IO;
using UnityEngine;

/// <summary>
/// The foundation laid on a planet: one byte per cell of the planet's latitude-longitude grid,
/// the foundation type in the top 3 bits and its colour in the low 5. Cells are counted row by
/// row from the south pole; reformOffsets holds the first cell of each row. Colours 0-15 are the
/// built-in ones, 16-31 the planet's custom colours.
/// </summary>
public class PlatformSystem
{
	public PlanetData planet;

	public int segment;

	public int latitudeCount;

	public int maxReformCount;

	public int[] reformOffsets;

	public byte[] reformData;

	public Color[] reformCustomColors;

	public Texture2D reformColorsTex;

	public ComputeBuffer reformOffsetsBuffer;

	public ComputeBuffer reformDataBuffer;

	private const int kGridPerSeg = 5;

	public PlatformSystem(PlanetData _planet)
	{
		this.planet = _planet;
		this.segment = (int)(_planet.radius / 4f + 0.1f) * 4;
		this.latitudeCount = this.segment * kGridPerSeg / 2;
		this.reformOffsets = new int[this.latitudeCount];
		int total = 0;
		for (int row = 0; row < this.latitudeCount; row++)
		{
			this.reformOffsets[row] = total;
			total += this.RowCellCount(row);
		}
		this.maxReformCount = total;
		this.reformCustomColors = new Color[16];
		for (int i = 0; i < 16; i++)
		{
			this.reformCustomColors[i] = Color.white;
		}
	}

	/// <summary>
	/// Rows nearer the poles have fewer cells, as the grid's longitude steps are wider there.
	/// </summary>
	private int RowCellCount(int row)
	{
		int half = this.latitudeCount / 2;
		int fromEquator = (row >= half) ? (row - half) : (half - 1 - row);
		return PlanetGrid.DetermineLongitudeSegmentCount(fromEquator / kGridPerSeg, this.segment) * kGridPerSeg;
	}

	/// <summary>
	/// The foundation data, its GPU buffers and the colour texture are made on first use.
	/// </summary>
	public void EnsureReformData()
	{
		if (this.reformData != null)
		{
			return;
		}
		this.reformData = new byte[this.maxReformCount];
		this.reformOffsetsBuffer = new ComputeBuffer(this.latitudeCount, 4, ComputeBufferType.Default);
		this.reformDataBuffer = new ComputeBuffer((this.maxReformCount + 3) / 4, 4, ComputeBufferType.Default);
		this.reformOffsetsBuffer.SetData(this.reformOffsets);
		this.reformDataBuffer.SetData(this.reformData);
		this.RefreshColorsTexture();
	}

	public void RefreshColorsTexture()
	{
		if (this.reformColorsTex == null)
		{
			this.reformColorsTex = new Texture2D(32, 1, TextureFormat.RGBA32, false);
		}
		Color[] colors = new Color[32];
		Color[] builtin = Configs.builtin?.reformColors;
		for (int i = 0; i < 16; i++)
		{
			colors[i] = (builtin != null && i < builtin.Length) ? builtin[i] : Color.white;
			colors[16 + i] = this.reformCustomColors[i];
		}
		this.reformColorsTex.SetPixels(colors);
		this.reformColorsTex.Apply();
	}

	public int GetReformIndexForPosition(Vector3 pos)
	{
		Vector3 n = pos.normalized;
		float latStep = (float)(Math.PI * 2.0 / (this.segment * kGridPerSeg));
		float lat = Mathf.Asin(Mathf.Clamp(n.y, -1f, 1f));
		int row = Mathf.Clamp(Mathf.FloorToInt((lat + Mathf.PI * 0.5f) / latStep), 0, this.latitudeCount - 1);
		float lon = (n.x * n.x + n.z * n.z < 1E-12f) ? 0f : Mathf.Atan2(n.x, -n.z);
		int cells = this.RowCellCount(row);
		int col = Mathf.FloorToInt((lon + Mathf.PI) / (Mathf.PI * 2f) * cells);
		col = ((col % cells) + cells) % cells;
		return this.reformOffsets[row] + col;
	}

	public int GetReformType(int index)
	{
		if (this.reformData == null || index < 0 || index >= this.maxReformCount)
		{
			return 0;
		}
		return this.reformData[index] >> 5;
	}

	public int GetReformColor(int index)
	{
		if (this.reformData == null || index < 0 || index >= this.maxReformCount)
		{
			return 0;
		}
		return this.reformData[index] & 31;
	}

	public void SetReformType(int index, int type)
	{
		this.EnsureReformData();
		if (index >= 0 && index < this.maxReformCount)
		{
			this.reformData[index] = (byte)(((type & 7) << 5) | (this.reformData[index] & 31));
		}
	}

	public void SetReformColor(int index, int color)
	{
		this.EnsureReformData();
		if (index >= 0 && index < this.maxReformCount)
		{
			this.reformData[index] = (byte)((this.reformData[index] & 0xE0) | (color & 31));
		}
	}

	/// <summary>
	/// Any foundation counts as reformed ground.
	/// </summary>
	public bool IsTerrainReformed(int type)
	{
		return type > 0;
	}

	/// <summary>
	/// Bare ground and type 2 foundation, which takes the look of the ground, show the terrain.
	/// </summary>
	public bool IsTerrainMapping(int type)
	{
		return type == 0 || type == 2;
	}

	public int GetReformedCount()
	{
		if (this.reformData == null)
		{
			return 0;
		}
		int count = 0;
		for (int i = 0; i < this.maxReformCount; i++)
		{
			if ((this.reformData[i] >> 5) > 0)
			{
				count++;
			}
		}
		return count;
	}

	public bool IsAllReformed()
	{
		return this.reformData != null && this.GetReformedCount() == this.maxReformCount;
	}

	public void Free()
	{
		this.reformData = null;
		this.reformOffsets = null;
		this.reformOffsetsBuffer?.Release();
		this.reformOffsetsBuffer = null;
		this.reformDataBuffer?.Release();
		this.reformDataBuffer = null;
		this.reformColorsTex = null;
		this.planet = null;
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.reformData != null);
		if (this.reformData != null)
		{
			w.Write(this.reformData.Length);
			w.Write(this.reformData);
		}
		for (int i = 0; i < 16; i++)
		{
			w.Write(this.reformCustomColors[i].r);
			w.Write(this.reformCustomColors[i].g);
			w.Write(this.reformCustomColors[i].b);
			w.Write(this.reformCustomColors[i].a);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		if (r.ReadBoolean())
		{
			int length = r.ReadInt32();
			byte[] data = r.ReadBytes(length);
			this.EnsureReformData();
			Array.Copy(data, this.reformData, Math.Min(length, this.maxReformCount));
		}
		for (int i = 0; i < 16; i++)
		{
			this.reformCustomColors[i] = new Color(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
		}
	}
}
