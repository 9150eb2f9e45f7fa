/*
 * Drives an orbit camera for the mecha editor and renders it into an off-screen texture that the
 * editor UI shows. FixedUpdate turns mouse and zoom input into the *Wanted fields, clamps them,
 * and eases the live yaw, pitch, distance, target and pixel bias toward them. _OnLateUpdate then
 * rebuilds the transform, the light direction and an off-centre projection from the live values.
 * _OnOpen resets live and wanted values to the start settings. The render texture is made on
 * create, remade when the screen size changes and released on destroy. Other code, such as the
 * bone brush, writes the Wanted fields and limits directly.
 */
using UnityEngine;

public class MechaEditorCamera : ManualBehaviour
{
	[Header("References")]
	public Camera editorCamera;

	public UIMechaEditor mechaEditor;

	public Light cameraLight;

	public Transform materialRenderingTrans;

	public Vector3 materialRenderingTransEuler;

	public RectTransform uiCanvasTrans;

	public float startPitch = 20f;

	public float startDist = 4.5f;

	public Vector3 startTarget = new Vector3(0f, 1.7f, 0f);

	public float maxPitch = 80f;

	public float minPitch = -20f;

	public float maxDist = 20f;

	public float minDist = 0.1f;

	public float smooth = 0.2f;

	[Header("Settings")]
	public float startYaw;

	/// <summary>
	/// Extra height added to the wanted target so that a low pitch cannot sink the camera under the
	/// floor; it is recomputed on every input step.
	/// </summary>
	public float targetWantedRise;

	[Header("Runtime")]
	public Vector3 target = Vector3.zero;

	public Vector3 targetWanted = Vector3.zero;

	public float yaw;

	public float yawWanted;

	public float pitch = 30f;

	public float pitchWanted = 30f;

	public float dist = 5f;

	public float distWanted = 5f;

	/// <summary>
	/// Screen offset of the view centre in canvas pixels; CalcTransform turns it into a lens shift
	/// of the projection.
	/// </summary>
	public float viewCenterPixelBiasX = 200f;

	public float viewCenterPixelBiasXWanted = 200f;

	public float viewCenterPixelBiasY;

	public float viewCenterPixelBiasYWanted;

	public Vector2 bias = Vector2.zero;

	public RenderTexture screenRT { get; private set; }

	private bool rotate1Pressing;

	private bool rotate2Pressing;

	private bool panPressing;

	protected override void _OnCreate()
	{
		CheckOrCreateRTex();
	}

	protected override void _OnDestroy()
	{
		ReleaseRTex();
	}

	protected override void _OnOpen()
	{
		yaw = (yawWanted = startYaw);
		pitch = (pitchWanted = startPitch);
		dist = (distWanted = startDist);
		targetWanted = (target = startTarget);
		viewCenterPixelBiasX = (viewCenterPixelBiasXWanted = 200f);
		viewCenterPixelBiasY = (viewCenterPixelBiasYWanted = 0f);
		CalcTransform();
	}

	protected override void _OnClose()
	{
		rotate1Pressing = false;
		rotate2Pressing = false;
		panPressing = false;
	}

	private void FixedUpdate()
	{
		if (active)
		{
			UserInput();
		}
	}

	protected override void _OnLateUpdate()
	{
		// The texture size is checked against the screen only every 160 frames, so a resize shows
		// up after a short delay.
		if (Time.frameCount % 160 == 0)
		{
			CheckOrCreateRTex();
		}
		CalcTransform();
	}

	/// <summary>
	/// A drag starts only when the UI is not blocking (the roll and pan buttons must also be off
	/// the gizmo), but it goes on until its button is released; while shift is held no input is
	/// read, though the easing still runs.
	/// </summary>
	private void UserInput()
	{
		float num = 0f;
		float num2 = 0f;
		float num3 = 0f;
		float num4 = 0f;
		float num5 = 0f;
		if (!VFInput.shift)
		{
			if (!UIBlockZone.blocked && VFInput._cameraRTSRotateButton.onDown)
			{
				rotate1Pressing = true;
			}
			if (!UIBlockZone.blocked && !mechaEditor.input.onGizmo && VFInput._cameraRTSRollButton.onDown)
			{
				rotate2Pressing = true;
			}
			if (!UIBlockZone.blocked && !mechaEditor.input.onGizmo && Input.GetMouseButtonDown(0))
			{
				panPressing = true;
			}
			if (!VFInput._cameraRTSRotateButton.pressing)
			{
				rotate1Pressing = false;
			}
			if (!VFInput._cameraRTSRollButton.pressing)
			{
				rotate2Pressing = false;
			}
			if (!Input.GetMouseButton(0))
			{
				panPressing = false;
			}
			if (rotate1Pressing || rotate2Pressing)
			{
				// Rotation is slower up close: dist 4.5 gives 1.22, clamped to 1, and dist 0.5
				// gives 0.58, raised to 0.6.
				float num6 = Mathf.Clamp(dist * 0.16f + 0.5f, 0.6f, 1f);
				num += Input.GetAxis("Mouse X") * 6f * num6;
				num2 += Input.GetAxis("Mouse Y") * -4f * num6;
			}
			if (panPressing)
			{
				// Pan speed also scales with distance: dist 2 gives 0.5, and below 0.64 it stays
				// at 0.16.
				float num7 = Mathf.Clamp(dist * 0.25f, 0.16f, 1f);
				num3 += Input.GetAxis("Mouse X") * -0.15f * num7;
				num4 += Input.GetAxis("Mouse Y") * -0.15f * num7;
			}
			if (!UIBlockZone.blocked)
			{
				// Zoom works as an exponent, because distWanted is multiplied by 2 to this power,
				// so one unit doubles or halves the distance.
				num5 = (0f - (VFInput._cameraZoomIn + VFInput._cameraZoomOut)) * GameCamera.camZoomSens * 1.5f;
			}
		}
		// Panning moves along the camera's current right and up axes, and the target is then kept
		// inside a fixed box.
		targetWanted += base.transform.right * num3 + base.transform.up * num4;
		yawWanted += num * GameCamera.camRotSensX;
		pitchWanted += num2 * GameCamera.camRotSensY;
		distWanted *= Mathf.Pow(2f, num5);
		targetWanted.x = Mathf.Clamp(targetWanted.x, -3.5f, 3.5f);
		targetWanted.y = Mathf.Clamp(targetWanted.y, 0.1f, 4f);
		targetWanted.z = Mathf.Clamp(targetWanted.z, -2f, 2f);
		pitchWanted = Mathf.Clamp(pitchWanted, minPitch, maxPitch);
		distWanted = Mathf.Clamp(distWanted, minDist, maxDist);
		targetWantedRise = 0f;
		// num10 is the lowest pitch that keeps the camera at least 0.1 above the ground. Camera
		// height is target.y + sin(pitch)*dist, so pitch must be at least
		// -asin((target.y-0.1)/dist); target.y 1.7 and dist 4.5 give about -20.8°. At a ratio of 1
		// or more, every pitch down to -90 is allowed.
		float num8 = (targetWanted.y - 0.1f) / distWanted;
		float num10;
		if (num8 < 1f)
		{
			float num9 = 0f - Mathf.Asin(num8);
			num10 = num9 * 57.29578f;
		}
		else
		{
			num10 = -90f;
		}
		// A pitch below that limit raises the target instead, by the height gap plus 1%, and the
		// limit is computed again for the raised target so that the requested pitch can stay.
		if (pitchWanted < num10)
		{
			float num11 = Mathf.Sin(num10 * 0.017453292f);
			float num12 = Mathf.Sin(pitchWanted * 0.017453292f);
			targetWantedRise = (num11 - num12) * distWanted * 1.01f;
			num8 = (targetWanted.y - 0.1f + targetWantedRise) / distWanted;
			if (num8 < 1f)
			{
				float num9 = 0f - Mathf.Asin(num8);
				num10 = num9 * 57.29578f;
			}
			else
			{
				num10 = -90f;
			}
		}
		pitchWanted = Mathf.Clamp(pitchWanted, Mathf.Max(num10, minPitch), maxPitch);
		// Each live value moves the fraction smooth toward its wanted value on every fixed step;
		// with 0.2, about 89% of a change is covered after 10 steps.
		target = Vector3.Lerp(target, targetWanted + Vector3.up * targetWantedRise, smooth);
		yaw = Mathf.Lerp(yaw, yawWanted, smooth);
		pitch = Mathf.Lerp(pitch, pitchWanted, smooth);
		dist = Mathf.Lerp(dist, distWanted, smooth);
		viewCenterPixelBiasX = Mathf.Lerp(viewCenterPixelBiasX, viewCenterPixelBiasXWanted, smooth);
		viewCenterPixelBiasY = Mathf.Lerp(viewCenterPixelBiasY, viewCenterPixelBiasYWanted, smooth);
	}

	private void CalcTransform()
	{
		Vector3 zero = Vector3.zero;
		Quaternion identity = Quaternion.identity;
		// Repeat minus 180 wraps the heading, so yaw 0 becomes -180° and the camera then looks
		// along negative z from behind +z.
		identity.eulerAngles = new Vector3(pitch, Mathf.Repeat(yaw, 360f) - 180f, 0f);
		base.transform.rotation = identity;
		Vector3 forward = base.transform.forward;
		zero = target - forward * dist;
		base.transform.position = zero;
		// The light is turned 20° from the camera's heading, flattened, and then given y -1.2
		// before normalizing, which points it about 50° below the horizontal.
		Vector3 vector = Quaternion.Euler(0f, 20f, 0f) * forward;
		vector.y = 0f;
		vector.Normalize();
		vector.y = -1.2f;
		vector.Normalize();
		cameraLight.transform.forward = vector;
		materialRenderingTrans.localRotation = cameraLight.transform.rotation * Quaternion.Euler(materialRenderingTransEuler);
		// Pixel bias is divided by half the canvas size to give a normalized offset, and 0.0001
		// keeps a zero-size rect from dividing by zero; 200 pixels on a 1920-wide canvas gives
		// about -0.21, within the ±0.4 clamp.
		bias.x = (0f - viewCenterPixelBiasX) / (uiCanvasTrans.rect.width * 0.5f + 0.0001f);
		bias.y = viewCenterPixelBiasY / (uiCanvasTrans.rect.height * 0.5f + 0.0001f);
		bias.x = Mathf.Clamp(bias.x, -0.4f, 0.4f);
		bias.y = Mathf.Clamp(bias.y, -0.4f, 0.4f);
		// Writing m02 and m12 shifts the projected image without turning the camera, so the view
		// centre moves while the orbit stays on target.
		Matrix4x4 matrix4x = Matrix4x4.Perspective(editorCamera.fieldOfView, editorCamera.aspect, editorCamera.nearClipPlane, editorCamera.farClipPlane);
		matrix4x.m02 = bias.x;
		matrix4x.m12 = bias.y;
		editorCamera.projectionMatrix = matrix4x;
	}

	private void OnPostRender()
	{
	}

	public void CheckOrCreateRTex()
	{
		// A texture is rebuilt only when it is missing or its size differs from the screen; the
		// old one is released and destroyed first.
		if (screenRT == null || screenRT.width != Screen.width || screenRT.height != Screen.height)
		{
			if (screenRT != null)
			{
				screenRT.Release();
				Object.Destroy(screenRT);
			}
			screenRT = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGBHalf);
			// Anti-aliasing is set before the texture is created on the GPU.
			screenRT.antiAliasing = 4;
			screenRT.Create();
			editorCamera.targetTexture = screenRT;
			if (mechaEditor.screenImage != null)
			{
				mechaEditor.screenImage.texture = screenRT;
			}
			// The camera renders only if the GPU texture was actually created.
			editorCamera.enabled = screenRT != null && screenRT.IsCreated();
		}
	}

	public void ReleaseRTex()
	{
		if (screenRT != null)
		{
			screenRT.Release();
			Object.Destroy(screenRT);
			screenRT = null;
		}
	}
}
