/// <summary>
/// A ray hit computed on the CPU in double precision, for large coordinates.
/// </summary>
public struct RCHCPULF
{
	public double dist;

	public VectorLF3 point;

	public VectorLF3 normal;
}
