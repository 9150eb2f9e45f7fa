/// <summary>
/// Carries a carrier's stage, distance, positions and rotation for UI display; SetPose sets only
/// stage, upos and rot, leaving dist and rpos unchanged.
/// </summary>
public struct DFCarrierUIRenderingData
{
	public int stage;

	public float dist;

	public VectorLF3 upos;

	public UnityEngine.Vector3 rpos;

	public UnityEngine.Quaternion rot;

	public void SetEmpty()
	{
		stage = 0;
		dist = 0f;
		upos = VectorLF3.zero;
		rpos = UnityEngine.Vector3.zero;
		rot = UnityEngine.Quaternion.identity;
	}

	public void SetPose(int _stage, ref VectorLF3 _upos, ref UnityEngine.Quaternion _rot)
	{
		stage = _stage;
		upos = _upos;
		rot = _rot;
	}
}
