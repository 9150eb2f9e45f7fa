/*
 * Orbit camera driven by the mouse around an optional target. Each LateUpdate runs UserInput,
 * which moves the wanted yaw, pitch, distance and pan offset and eases the live values toward
 * them, and then CalcTransform, which builds the pose from those live values. Start copies the
 * inspector distance and offset into their wanted fields so that the first frames have no target
 * to ease toward and the camera does not jump.
 */
using UnityEngine;

public class EasyCamera : MonoBehaviour
{
	private void UserInput()
	{
		float num = 0f, num2 = 0f;
		// Orbiting happens only while the right mouse button is held, and vertical mouse motion is
		// negated, so dragging up lowers pitch.
		if (Input.GetMouseButton(1))
		{
			num += Input.GetAxis("Mouse X") * 5f * this.sens;
			num2 += Input.GetAxis("Mouse Y") * -5f * this.sens;
		}
		this.yaw_wanted += num;
		this.pitch_wanted += num2;
		// Pitch is clamped to ±85 degrees so the view never reaches straight up or down.
		this.pitch_wanted = Mathf.Clamp(this.pitch_wanted, -85f, 85f);
		this.yaw = Lerp.Tween(this.yaw, this.yaw_wanted, 12f);
		this.pitch = Lerp.Tween(this.pitch, this.pitch_wanted, 12f);
		float axis = Input.GetAxis("Mouse Wheel") * this.sens;
		if (!Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift) && axis != 0f)
		{
			if (this.fovMode)
			{
				this.fov -= axis * 10f;
			}
			if (this.distanceMode)
			{
				// Each wheel unit scales the wanted distance by a power of two: +1 doubles it and
				// -1 halves it. Holding either Shift key disables this zoom.
				this.dist_wanted *= Mathf.Pow(2f, axis);
			}
		}
		this.distance = Mathf.Lerp(this.distance, this.dist_wanted, this.smooth);
		this.fov = Mathf.Clamp(this.fov, 20f, 120f);
		if (Input.GetMouseButton(2))
		{
			this.abs_offset_wanted -= base.transform.right * Input.GetAxis("Mouse X") * this.distance * 0.1f * this.sens;
			this.abs_offset_wanted -= base.transform.up * Input.GetAxis("Mouse Y") * this.distance * 0.1f * this.sens;
		}
		this.abs_offset = Vector3.Lerp(this.abs_offset, this.abs_offset_wanted, this.smooth);
	}

	public void CalcTransform()
	{
		Vector3 vector = Vector3.zero;
		Quaternion quaternion = Quaternion.identity;
		quaternion.eulerAngles = new Vector3(this.pitch, this.yaw, 0f);
		if (this.target != null)
		{
			vector = this.target.position + this.abs_offset;
			if (this.follow_rotation)
			{
				quaternion = this.target.rotation * quaternion;
			}
		}
		else
		{
			base.transform.position = Vector3.zero;
		}
		base.transform.rotation = Quaternion.Slerp(base.transform.rotation, quaternion, this.smooth);
		// Forward is read after the rotation is set, so the camera sits distance units behind the
		// anchor point along its new facing.
		vector -= base.transform.forward * this.distance;
		base.transform.position = vector;
		this.cam.fieldOfView = this.fov;
	}

	private void Start()
	{
		this.cam = base.gameObject.GetComponent<Camera>();
		this.abs_offset_wanted = this.abs_offset;
		this.dist_wanted = this.distance;
		this.CalcTransform();
	}

	private void LateUpdate()
	{
		this.UserInput();
		this.CalcTransform();
	}

	public Transform target;

	public float distance = 50f;

	private float pitch = 30f, pitch_wanted = 30f;

	private float yaw, yaw_wanted;

	public float dist_wanted = 50f, fov = 60f;

	public float smooth = 0.2f, sens = 1f;

	public bool distanceMode = true;

	public bool follow_rotation;

	public bool fovMode;

	public Vector3 abs_offset, abs_offset_wanted;

	private Camera cam;
}
