using System;

/// <summary>
/// A coarse spatial hash: space is cut into 40-unit cells and each cell maps to one of 32 bits,
/// so a position's bits can be tested quickly against a mask of the cells around a point.
/// </summary>
[Serializable]
public struct SimpleHash
{
	private const double CELL = 40.0;

	private static uint CellBit(int cx, int cy, int cz)
	{
		int h = cx * 73856093 ^ cy * 19349663 ^ cz * 83492791;
		return 1u << (h & 31);
	}

	public void InitHashBits(double x, double y, double z)
	{
		this.bits = SimpleHash.CellBit((int)Math.Floor(x / CELL), (int)Math.Floor(y / CELL), (int)Math.Floor(z / CELL));
	}

	public void SetEmpty()
	{
		this.bits = 0u;
	}

	/// <summary>
	/// True when this position's cell may lie inside the cells that the mask covers.
	/// </summary>
	public bool MaskPass(uint mask)
	{
		return (this.bits & mask) == this.bits;
	}

	/// <summary>
	/// The bits of every cell within gridSize cells of the point, in each axis.
	/// </summary>
	public static uint GenerateHashMask(double x, double y, double z, int gridSize)
	{
		int cx = (int)Math.Floor(x / CELL);
		int cy = (int)Math.Floor(y / CELL);
		int cz = (int)Math.Floor(z / CELL);
		uint mask = 0u;
		for (int i = -gridSize; i <= gridSize; i++)
		{
			for (int j = -gridSize; j <= gridSize; j++)
			{
				for (int k = -gridSize; k <= gridSize; k++)
				{
					mask |= SimpleHash.CellBit(cx + i, cy + j, cz + k);
					if (mask == uint.MaxValue)
					{
						return mask;
					}
				}
			}
		}
		return mask;
	}

	public uint bits;
}
