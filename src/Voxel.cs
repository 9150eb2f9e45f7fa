/// <summary>
/// Packs a voxel into a shape byte and a style byte; an int converts implicitly, giving bits 8–15
/// to shape and bits 0–7 to style.
/// </summary>
public struct Voxel
{
	public byte shape;

	public byte style;

	public Voxel(int _shape, int _style)
	{
		shape = (byte)_shape;
		style = (byte)_style;
	}

	public Voxel(byte _shape, byte _style)
	{
		shape = _shape;
		style = _style;
	}

	public Voxel(int _val)
	{
		shape = (byte)((_val >> 8) & 0xFF);
		style = (byte)(_val & 0xFF);
	}

	public static implicit operator Voxel(int _val)
	{
		return new Voxel(_val);
	}
}
