// One object a ray went through: what it is and where the ray hit it.
public struct RaycastData
{
	public EObjectType objType;

	public int objId;

	public RCHCPU rch;
}
