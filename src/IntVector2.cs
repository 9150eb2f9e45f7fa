using System;

/// <summary>
/// A two-component integer vector, used for grid positions and sizes.
/// </summary>
[Serializable]
public struct IntVector2
{
	public IntVector2(int x_, int y_)
	{
		this.x = x_;
		this.y = y_;
	}

	public static IntVector2 one
	{
		get
		{
			return new IntVector2(1, 1);
		}
	}

	public int x;

	public int y;
}
