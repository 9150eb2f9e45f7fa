/// <summary>
/// Holds a carrier's pose relative to a reference frame, for rendering. SetPose rotates the world
/// offset upos - rpos by the inverse of rrot to get a float position. It also left-multiplies urot
/// by that inverse. SetEmpty gives a zero position, identity rotation and zero animation vector.
/// </summary>
public struct DFCarrierRenderingData
{
	public UnityEngine.Vector3 pos;

	public UnityEngine.Quaternion rot;

	public UnityEngine.Vector4 anim;

	/// <summary>
	/// 44 equals pos, rot and anim laid out as 11 four-byte floats.
	/// </summary>
	public const int dataLen = 44;

	public void SetEmpty()
	{
		pos = UnityEngine.Vector3.zero;
		rot = UnityEngine.Quaternion.identity;
		anim = UnityEngine.Vector4.zero;
	}

	public void SetPose(ref VectorLF3 upos, ref UnityEngine.Quaternion urot, ref VectorLF3 rpos, ref UnityEngine.Quaternion rrot)
	{
		QInvRotateLF_ref(ref rrot, ref upos, ref rpos, ref pos);
		Maths.QInvMultiply_ref(ref rrot, ref urot, out rot);
	}

	public static void QInvRotateLF_ref(ref UnityEngine.Quaternion q, ref VectorLF3 upos, ref VectorLF3 rpos, ref UnityEngine.Vector3 result)
	{
		// Computes d(2w²-1) - 2w(q×d) + 2q(q·d) with d = upos - rpos, which is d rotated by the
		// conjugate of q. The difference is taken in double before narrowing to float, so large
		// world coordinates keep their precision. With q as identity (w = 1), num4 is 0.5 and the
		// result is d itself.
		double num = 2.0 * (upos.x - rpos.x);
		double num2 = 2.0 * (upos.y - rpos.y);
		double num3 = 2.0 * (upos.z - rpos.z);
		double num4 = (double)(q.w * q.w) - 0.5;
		double num5 = q.x * num + q.y * num2 + q.z * num3;
		result.x = (float)(num * num4 - ((double)q.y * num3 - (double)q.z * num2) * (double)q.w + (double)q.x * num5);
		result.y = (float)(num2 * num4 - ((double)q.z * num - (double)q.x * num3) * (double)q.w + (double)q.y * num5);
		result.z = (float)(num3 * num4 - ((double)q.x * num2 - (double)q.y * num) * (double)q.w + (double)q.z * num5);
	}
}
