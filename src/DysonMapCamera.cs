/*
 * Drives an orbit camera for the Dyson sphere editor, which renders into a screen-sized
 * RenderTexture shown in the editor's screen image. Input in FixedUpdate moves the wanted yaw,
 * pitch, distance and target, and each current value then eases toward its wanted value. Every
 * late update, CalcTransform places the camera around the target and shifts the projection centre
 * by a pixel bias. Every 160 frames the texture is checked against the screen size. Opening resets
 * all values to their start settings.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class DysonMapCamera : ManualBehaviour
{
	[Header("References")]
	public UIDysonEditor dysonEditor;

	public RenderTexture screenRT { get; private set; }

	public Camera editorCamera;

	public Light cameraLight;

	public RectTransform uiCanvasTrans;

	public float startPitch = 20f;

	public float startDist = 4.5f;

	public Vector3 startTarget = new Vector3(0f, 0f, 0f);

	public float maxPitch = 89f;

	public float minPitch = -89f;

	public float maxDist = 20f;

	public float minDist = 0.1f;

	public float smooth = 0.25f;

	[Header("Settings")]
	public float startYaw;

	[Header("Runtime")]
	public Vector3 target = Vector3.zero;

	public Vector3 targetWanted = Vector3.zero;

	public float yaw;

	public float yawWanted;

	public float pitch = 30f;

	public float pitchWanted = 30f;

	public float dist = 5f;

	public float distWanted = 5f;

	public float viewCenterPixelBiasX;

	public float viewCenterPixelBiasXWanted;

	public float viewCenterPixelBiasY;

	public float viewCenterPixelBiasYWanted;

	public Vector2 bias = Vector2.zero;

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

	/// <summary>
	/// Current and wanted values are set together so the view starts at rest instead of easing over
	/// from the last session.
	/// </summary>
	protected override void _OnOpen()
	{
		editorCamera.depthTextureMode = DepthTextureMode.Depth;
		yaw = (yawWanted = startYaw);
		pitch = (pitchWanted = startPitch);
		dist = (distWanted = startDist);
		target = (targetWanted = startTarget);
		viewCenterPixelBiasX = (viewCenterPixelBiasXWanted = 0f);
		viewCenterPixelBiasY = (viewCenterPixelBiasYWanted = 0f);
		CalcTransform();
	}

	/// <summary>
	/// Clears drag state so a button held while closing does not keep rotating after reopening.
	/// </summary>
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

	/// <summary>
	/// The texture size is checked only periodically, so a window resize can take up to 160 frames
	/// to reach the render target.
	/// </summary>
	protected override void _OnLateUpdate()
	{
		if (Time.frameCount % 160 == 0)
		{
			CheckOrCreateRTex();
		}
		CalcTransform();
	}

	private void UserInput()
	{
		float yawDelta = 0f;
		float pitchDelta = 0f;
		float panX = 0f;
		float panY = 0f;
		float zoomDelta = 0f;
		// Holding shift discards all input, but the easing below still runs, so the camera
		// finishes any motion already under way.
		if (!VFInput.shift)
		{
			if (!UIBlockZone.blocked && VFInput._cameraRTSRotateButton.onDown)
			{
				rotate1Pressing = true;
			}
			if (!VFInput._cameraRTSRotateButton.pressing)
			{
				rotate1Pressing = false;
			}
			if (rotate1Pressing || rotate2Pressing)
			{
				yawDelta += VFInput.mouseMoveAxis.x * 1.8f;
				pitchDelta += VFInput.mouseMoveAxis.y * -1.2f;
			}
			if (panPressing)
			{
				// Pan speed follows distance, clamped to 0.16–1. For example, dist 2 gives 0.5,
				// and dist 0.1 gives the 0.16 floor.
				float panScale = Mathf.Clamp(dist * 0.25f, 0.16f, 1f);
				panX += VFInput.mouseMoveAxis.x * -0.15f * panScale;
				panY += VFInput.mouseMoveAxis.y * -0.15f * panScale;
			}
			if (!UIBlockZone.blocked)
			{
				zoomDelta = (0f - (VFInput._cameraZoomIn + VFInput._cameraZoomOut)) * GameCamera.camZoomSens * 1.5f;
			}
		}
		targetWanted += transform.right * panX + transform.up * panY;
		yawWanted += yawDelta * GameCamera.camRotSensX;
		pitchWanted += pitchDelta * GameCamera.camRotSensY;
		// Zoom is exponential. A zoomDelta of -1 halves the distance and +1 doubles it, so steps
		// feel the same at any range.
		distWanted *= Mathf.Pow(2f, zoomDelta);
		pitchWanted = Mathf.Clamp(pitchWanted, minPitch, maxPitch);
		distWanted = Mathf.Clamp(distWanted, minDist, maxDist);
		// Each fixed step closes the fraction smooth of the remaining gap. With 0.25, the gap
		// shrinks to 75% per step, so the value approaches the target without overshooting.
		target = Vector3.Lerp(target, targetWanted, smooth);
		yaw = Mathf.Lerp(yaw, yawWanted, smooth);
		pitch = Mathf.Lerp(pitch, pitchWanted, smooth);
		dist = Mathf.Lerp(dist, distWanted, smooth);
		viewCenterPixelBiasX = Mathf.Lerp(viewCenterPixelBiasX, viewCenterPixelBiasXWanted, smooth);
		viewCenterPixelBiasY = Mathf.Lerp(viewCenterPixelBiasY, viewCenterPixelBiasYWanted, smooth);
	}

	private void CalcTransform()
	{
		Vector3 position = Vector3.zero;
		Quaternion rotation = Quaternion.identity;
		// The camera faces along this rotation and is placed dist behind the target, so it orbits
		// the target.
		rotation.eulerAngles = new Vector3(pitch, Mathf.Repeat(yaw, 360f) - 180f, 0f);
		transform.rotation = rotation;
		Vector3 forward = transform.forward;
		position = target - forward * dist;
		transform.position = position;
		if ((Object)(object)cameraLight != (Object)null)
		{
			// The light follows the camera's heading, turned 20 degrees and flattened to
			// horizontal. It is then tipped down with y = -1.2, about 50 degrees below the
			// horizon.
			Vector3 lightDir = Quaternion.Euler(0f, 20f, 0f) * forward;
			lightDir.y = 0f;
			lightDir.Normalize();
			lightDir.y = -1.2f;
			lightDir.Normalize();
			((Component)cameraLight).transform.forward = lightDir;
		}
		// The pixel offset is divided by half the canvas size to give normalized device units. The
		// tiny epsilon avoids dividing by zero. For example, 100 px on a 1000-wide canvas gives
		// -0.2, and the result is clamped to ±0.4.
		bias.x = (0f - viewCenterPixelBiasX) / (uiCanvasTrans.rect.width * 0.5f + 0.0001f);
		bias.y = viewCenterPixelBiasY / (uiCanvasTrans.rect.height * 0.5f + 0.0001f);
		bias.x = Mathf.Clamp(bias.x, -0.4f, 0.4f);
		bias.y = Mathf.Clamp(bias.y, -0.4f, 0.4f);
		Matrix4x4 projectionMatrix = Matrix4x4.Perspective(editorCamera.fieldOfView, editorCamera.aspect, editorCamera.nearClipPlane, editorCamera.farClipPlane);
		// Writing into the projection's third column shifts the image centre off-axis without
		// moving or turning the camera.
		projectionMatrix.m02 = bias.x;
		projectionMatrix.m12 = bias.y;
		editorCamera.projectionMatrix = projectionMatrix;
	}

	/// <summary>
	/// Only wanted values change, so the camera eases to the node. Distance is radius × 0.000375; a
	/// radius of 10000 gives 3.75.
	/// </summary>
	public void FindNode(float longitute, float latitude, float radius)
	{
		yawWanted = 0f - longitute - 180f;
		pitchWanted = latitude;
		distWanted = radius * 1.5f * 0.00025f;
	}

	/// <summary>
	/// The texture is rebuilt when it is missing or its size differs from the screen, and the old
	/// one is released and destroyed first. The camera is then enabled only if creation succeeded.
	/// </summary>
	public void CheckOrCreateRTex()
	{
		if ((Object)(object)screenRT == (Object)null || ((Texture)screenRT).width != Screen.width || ((Texture)screenRT).height != Screen.height)
		{
			if ((Object)(object)screenRT != (Object)null)
			{
				screenRT.Release();
				Object.Destroy((Object)(object)screenRT);
			}
			screenRT = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGBHalf);
			screenRT.antiAliasing = 4;
			screenRT.Create();
			editorCamera.targetTexture = screenRT;
			if ((Object)(object)dysonEditor.screenImage != (Object)null)
			{
				dysonEditor.screenImage.texture = screenRT;
			}
			((Behaviour)editorCamera).enabled = (Object)(object)screenRT != (Object)null && screenRT.IsCreated();
		}
	}

	public void ReleaseRTex()
	{
		if ((Object)(object)screenRT != (Object)null)
		{
			screenRT.Release();
			Object.Destroy((Object)(object)screenRT);
			screenRT = null;
		}
	}

	/// <summary>
	/// Unity calls this after the camera on this object renders, which lets the editor draw over
	/// the finished map.
	/// </summary>
	private void OnPostRender()
	{
		dysonEditor.DrawDysonSphereMapPost();
	}
}
