/// <summary>
/// One instance slot of an ObjectRenderer: the object id (0 marks a free slot) and its pose. The
/// layout (one uint and seven floats, 32 bytes) matches the instance buffer's stride.
/// </summary>
public struct GPUOBJECT
{
	public uint objId;

	public float posx;

	public float posy;

	public float posz;

	public float rotx;

	public float roty;

	public float rotz;

	public float rotw;
}
