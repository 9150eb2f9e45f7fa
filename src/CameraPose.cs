/*
 * Bundles a camera's position, rotation, field of view and clip distances into one value that can
 * be built from raw values, a Transform or a Camera, blended with Lerp and written back with
 * ApplyToCamera. Constructors that omit lens values use 60 degrees, 0.1 and 1000, while the Camera
 * overload copies the camera's own settings. When the pose is applied, a lens value that is zero
 * or negative leaves the camera's setting unchanged.
 */
using UnityEngine;

public struct CameraPose
{
	public Pose pose;

	public float fov;

	public float near;

	public float far;

	public CameraPose(Pose pose)
	{
		this.pose = pose;
		fov = 60f;
		this.near = 0.1f;
		this.far = 1000f;
	}

	public CameraPose(Pose pose, float fov)
	{
		this.pose = pose;
		this.fov = fov;
		this.near = 0.1f;
		this.far = 1000f;
	}

	public CameraPose(Pose pose, float fov, float near, float far)
	{
		this.pose = pose;
		this.fov = fov;
		this.near = near;
		this.far = far;
	}

	public CameraPose(Vector3 pos)
	{
		pose.position = pos;
		pose.rotation = Quaternion.identity;
		fov = 60f;
		this.near = 0.1f;
		this.far = 1000f;
	}

	public CameraPose(Vector3 pos, Quaternion rot)
	{
		pose.position = pos;
		pose.rotation = rot;
		fov = 60f;
		this.near = 0.1f;
		this.far = 1000f;
	}

	public CameraPose(Vector3 pos, Quaternion rot, float fov)
	{
		pose.position = pos;
		pose.rotation = rot;
		this.fov = fov;
		this.near = 0.1f;
		this.far = 1000f;
	}

	public CameraPose(Vector3 pos, Quaternion rot, float fov, float near, float far)
	{
		pose.position = pos;
		pose.rotation = rot;
		this.fov = fov;
		this.near = near;
		this.far = far;
	}

	public CameraPose(Transform t)
	{
		pose.position = t.position;
		pose.rotation = t.rotation;
		fov = 60f;
		this.near = 0.1f;
		this.far = 1000f;
	}

	public CameraPose(Transform t, float fov)
	{
		pose.position = t.position;
		pose.rotation = t.rotation;
		this.fov = fov;
		this.near = 0.1f;
		this.far = 1000f;
	}

	public CameraPose(Transform t, float fov, float near, float far)
	{
		pose.position = t.position;
		pose.rotation = t.rotation;
		this.fov = fov;
		this.near = near;
		this.far = far;
	}

	public CameraPose(Camera cam)
	{
		pose.position = cam.transform.position;
		pose.rotation = cam.transform.rotation;
		fov = cam.fieldOfView;
		this.near = cam.nearClipPlane;
		this.far = cam.farClipPlane;
	}

	public Vector3 position
	{
		get
		{
			return pose.position;
		}
		set
		{
			pose.position = value;
		}
	}

	public Quaternion rotation
	{
		get
		{
			return pose.rotation;
		}
		set
		{
			pose.rotation = value;
		}
	}

	/// <summary>
	/// Unity reports each angle in 0 to 360, so each is first wrapped into -180 to 180. If pitch
	/// then lies beyond ±90, the rotation is rewritten as the same orientation with pitch mirrored
	/// and yaw and roll turned by 180. For example, (120, 30, 10) becomes (60, -150, -170).
	/// </summary>
	public Vector3 eulerAngles
	{
		get
		{
			Vector3 eulerAngles = pose.rotation.eulerAngles;
			eulerAngles.x = Mathf.Repeat(eulerAngles.x + 180f, 360f) - 180f;
			eulerAngles.y = Mathf.Repeat(eulerAngles.y + 180f, 360f) - 180f;
			eulerAngles.z = Mathf.Repeat(eulerAngles.z + 180f, 360f) - 180f;
			if (eulerAngles.x > 90f)
			{
				eulerAngles.x = 180f - eulerAngles.x;
				eulerAngles.y = ((eulerAngles.y > 0f) ? (eulerAngles.y - 180f) : (eulerAngles.y + 180f));
				eulerAngles.z = ((eulerAngles.z > 0f) ? (eulerAngles.z - 180f) : (eulerAngles.z + 180f));
			}
			else if (eulerAngles.x < -90f)
			{
				eulerAngles.x = -180f - eulerAngles.x;
				eulerAngles.y = ((eulerAngles.y > 0f) ? (eulerAngles.y - 180f) : (eulerAngles.y + 180f));
				eulerAngles.z = ((eulerAngles.z > 0f) ? (eulerAngles.z - 180f) : (eulerAngles.z + 180f));
			}
			return eulerAngles;
		}
		set
		{
			pose.rotation = Quaternion.Euler(value);
		}
	}

	/// <summary>
	/// Pitch and roll are negated into Euler x and z, so a positive pitch raises the view instead
	/// of tilting it down.
	/// </summary>
	public void SetYawPitchRoll(float yaw, float pitch, float roll)
	{
		eulerAngles = new Vector3(0f - pitch, yaw, 0f - roll);
	}

	public Vector3 forward => pose.forward;

	public Vector3 right => pose.right;

	public Vector3 up => pose.up;

	public Vector3 back => -pose.forward;

	public Vector3 left => -pose.right;

	public Vector3 down => -pose.up;

	public Ray ray => new Ray(position, forward);

	/// <summary>
	/// Near is written before far because far is kept at least 0.01 beyond the camera's new near
	/// plane. For example, near 0.5 and far 0.2 give far = max(max(0.2, 1), 0.51) = 1. Fov is
	/// clamped to 1–150 degrees.
	/// </summary>
	public void ApplyToCamera(Camera cam)
	{
		Transform transform = cam.transform;
		transform.position = pose.position;
		transform.rotation = pose.rotation;
		if (fov > 0f)
		{
			cam.fieldOfView = Mathf.Clamp(fov, 1f, 150f);
		}
		if (near > 0f)
		{
			cam.nearClipPlane = Mathf.Max(near, 0.01f);
		}
		if (far > 0f)
		{
			cam.farClipPlane = Mathf.Max(Mathf.Max(far, 1f), cam.nearClipPlane + 0.01f);
		}
	}

	/// <summary>
	/// Rotation uses Slerp so it turns at an even angular rate. Unity's Lerp and Slerp clamp t to
	/// 0–1, so the blend never overshoots either pose.
	/// </summary>
	public static CameraPose Lerp(CameraPose _from, CameraPose _to, float t)
	{
		return new CameraPose(Vector3.Lerp(_from.position, _to.position, t), Quaternion.Slerp(_from.rotation, _to.rotation, t), Mathf.Lerp(_from.fov, _to.fov, t), Mathf.Lerp(_from.near, _to.near, t), Mathf.Lerp(_from.far, _to.far, t));
	}

	/// <summary>
	/// Origin, no rotation, default lens.
	/// </summary>
	public static CameraPose identity => new CameraPose(Vector3.zero);
}
