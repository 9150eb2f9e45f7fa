/*
 * A box gizmo sized in voxel units on a bone: a ghost plate scaled to a block size, with four
 * corner boxes just outside it, is eased between minSize and maxSize by t. Static tests check
 * whether a ray comes toward the transform from above, and Raycast gives the world-space hit
 * distance on the plate's box.
 */
using UnityEngine;

public class UIMechaCreateBoneGizmo : MonoBehaviour
{
	public Renderer plateGhost;

	public LineRenderer verticalLine;

	public Renderer centerDot;

	public Renderer box0;

	public Renderer box1;

	public Renderer box2;

	public Renderer box3;

	public Renderer box4;

	public Vector3 minSize = new Vector3(5f, 1f, 5f);

	public Vector3 maxSize = new Vector3(5f, 1f, 5f);

	public float t;

	public void SetVoxelSize(int voxel_size)
	{
		// One local unit is voxel_size thousandths of a world unit, so voxel size 20 gives a scale
		// of 0.02.
		base.transform.localScale = Vector3.one * 0.001f * voxel_size;
	}

	public void SetBlockSize(Vector3 size)
	{
		plateGhost.transform.localScale = size;
		// Each corner box sits half a unit past an x/z corner at half height; a 4×1×4 block puts
		// box1 at (2.5, 0.5, 2.5).
		box1.transform.localPosition = new Vector3(size.x / 2f + 0.5f, size.y / 2f, size.z / 2f + 0.5f);
		box2.transform.localPosition = new Vector3((0f - size.x) / 2f - 0.5f, size.y / 2f, size.z / 2f + 0.5f);
		box3.transform.localPosition = new Vector3((0f - size.x) / 2f - 0.5f, size.y / 2f, (0f - size.z) / 2f - 0.5f);
		box4.transform.localPosition = new Vector3(size.x / 2f + 0.5f, size.y / 2f, (0f - size.z) / 2f - 0.5f);
	}

	public void SetBlockSizeByT()
	{
		SetBlockSize(Vector3.Lerp(minSize, maxSize, t));
	}

	public void UpdateT(bool cast)
	{
		if (cast)
		{
			// t moves 30% of the way toward 1 or 0 on each call, and the plate's _Multiplier is 4
			// while picked and 1 otherwise.
			t = Mathf.Lerp(t, 1f, 0.3f);
			plateGhost.material.SetFloat("_Multiplier", 4f);
		}
		else
		{
			t = Mathf.Lerp(t, 0f, 0.3f);
			plateGhost.material.SetFloat("_Multiplier", 1f);
		}
		SetBlockSizeByT();
	}

	public static bool RaySwept(Transform transform, Ray ray, int voxel_size, Vector3 max_size)
	{
		Vector3 vector = transform.InverseTransformPoint(ray.origin);
		Vector3 vector2 = transform.InverseTransformVector(ray.direction);
		vector2.Normalize();
		ray = new Ray(vector, vector2);
		// num is the cosine between the ray and the direction back to the local origin. Above
		// 0.05, with the ray start's local y above 0.02, it means the ray begins above the bone's
		// plane and heads roughly toward it.
		float num = Vector3.Dot(-vector.normalized, vector2);
		float y = vector.normalized.y;
		// This overload also needs the ray's closest point to the origin to be within 1.6 times
		// max_size in world units, and never under 0.3.
		if (num > 0.05f && y > 0.02f && ray.GetPoint(Vector3.Dot(-vector, vector2)).magnitude < Mathf.Max(0.3f, max_size.magnitude * 1.6f * 0.001f * (float)voxel_size))
		{
			return true;
		}
		return false;
	}

	public static bool RaySwept(Transform transform, Ray ray)
	{
		Vector3 vector = transform.InverseTransformPoint(ray.origin);
		Vector3 vector2 = transform.InverseTransformVector(ray.direction);
		vector2.Normalize();
		ray = new Ray(vector, vector2);
		float num = Vector3.Dot(-vector.normalized, vector2);
		float y = vector.normalized.y;
		if (num > 0.05f && y > 0.02f)
		{
			return true;
		}
		return false;
	}

	public float Raycast(Ray ray)
	{
		float num = 0f;
		Vector3 vector = base.transform.InverseTransformPoint(ray.origin);
		Vector3 vector2 = base.transform.InverseTransformVector(ray.direction);
		vector2.Normalize();
		float num2 = Vector3.Dot(-vector, vector2);
		// The ray start moves to 50 local units before the closest approach, or stays put if that
		// point is nearer; the offset is added back to the result.
		num2 -= 50f;
		if (num2 < 0f)
		{
			num2 = 0f;
		}
		// The test runs against a box centred on the origin with half the plate scale as extents,
		// up to 3000 units; a miss leaves 0, and a hit is turned into world units by the x scale.
		if (Phys.RayCastOBB(vector + vector2 * num2, vector2, 3000f, plateGhost.transform.localScale / 2f, Vector3.zero, Quaternion.identity, out var result))
		{
			num = result.dist + num2;
			num *= base.transform.localScale.x;
		}
		return num;
	}
}
