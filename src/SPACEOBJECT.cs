/// <summary>
/// One instance slot of a SpaceObjectRenderer: the object id (0 marks a free slot), the astro it is
/// placed relative to, and its local pose. The layout (two uints and seven floats, 36 bytes)
/// matches the instance buffer's stride.
/// </summary>
public struct SPACEOBJECT
{
	public uint objId;

	public uint astroId;

	public float posx;

	public float posy;

	public float posz;

	public float rotx;

	public float roty;

	public float rotz;

	public float rotw;
}
