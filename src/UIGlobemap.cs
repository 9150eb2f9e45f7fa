/*
 * Runs a planet-view overlay. Opening it puts the game camera into planet mode, and each update
 * moves a fade value toward a target; the window closes once both are zero. FadeIn aims the planet
 * camera from where the main camera sits and records the yaw to restore. FadeOut sets the target
 * to zero and puts the RTS and build cameras back to that yaw. It then either waits for the planet
 * camera to swing back to its start rotation or closes at once. While sandbox tools are on and the
 * star map is not shown, holding the right mouse button still fills a circle gizmo and then moves
 * the player to the picked point.
 */
#pragma warning disable CS8618
using UnityEngine;

public class UIGlobemap : ManualBehaviour
{
	public UIGame uiGame;

	private GameCamera gameCamera;

	/// <summary>
	/// Moves toward fadeTarget at 1.2 per second and is clamped to 0..1, so a full fade takes about
	/// 0.83 s.
	/// </summary>
	private float fade;

	private float fadeTarget;

	private const float minFade = 0f;

	private const float maxFade = 1f;

	private const float fadeSpeed = 1.2f;

	/// <summary>
	/// Captured in FadeIn and written back to both the RTS and build cameras by FadeOut.
	/// </summary>
	private float origin_yaw;

	private float origin_pitch;

	/// <summary>
	/// The planet camera rotation chosen by FadeIn; fading out and ResetPlanetPoser both steer back
	/// to it.
	/// </summary>
	private Quaternion start_rotation;

	public bool isShieldVisible;

	public float modeEnterTime;

	[Header("teleport")]
	private CircleGizmo teleportGizmo0;

	private CircleGizmo teleportGizmo1;

	/// <summary>
	/// Seconds the button must stay held after the fixed 0.2 s delay, so the default needs about
	/// 0.7 s in all.
	/// </summary>
	public float teleportCd = 0.5f;

	public float gizmoRadius = 1f;

	public float bodyRadius = 0.5f;

	public Vector3 teleportTargetPos = Vector3.zero;

	public float mouseRPressingTime;

	/// <summary>
	/// Set by LocalPlanetTeleport; it makes FadeOut close at once instead of waiting for the camera
	/// to swing back.
	/// </summary>
	public bool hasTeleported;

	/// <summary>
	/// Cancels the current hold when the mouse moves or the player dies, and stays set until the
	/// button is released.
	/// </summary>
	private bool ignoreTeleport;

	public float th = 0.1f;

	public float h = 2f;

	public bool modeReady
	{
		get
		{
			if (active)
			{
				return fade >= 1f;
			}
			return false;
		}
	}

	protected override bool _OnInit()
	{
		gameCamera = GameCamera.instance;
		uiGame = UIRoot.instance.uiGame;
		return true;
	}

	protected override void _OnFree()
	{
		gameCamera = null;
		uiGame = null;
	}

	protected override void _OnOpen()
	{
		modeEnterTime = 0f;
		mouseRPressingTime = 0f;
		gameCamera.planetMode = true;
		hasTeleported = false;
	}

	protected override void _OnClose()
	{
		gameCamera.planetMode = false;
		fade = 0f;
		fadeTarget = 0f;
		modeEnterTime = 0f;
		mouseRPressingTime = 0f;
		if (teleportGizmo0 != null)
		{
			teleportGizmo0.Close();
			teleportGizmo0 = null;
		}
		if (teleportGizmo1 != null)
		{
			teleportGizmo1.Close();
			teleportGizmo1 = null;
		}
	}

	protected override void _OnUpdate()
	{
		if (GameMain.localPlanet == null)
		{
			CloseImmediate();
		}
		// Example: with a deltaTime of 0.016, fade changes by 0.0192 in that frame.
		if (fade < fadeTarget)
		{
			fade += Time.deltaTime * 1.2f;
			fade = Mathf.Clamp(fade, 0f, 1f);
		}
		else if (fade > fadeTarget)
		{
			fade -= Time.deltaTime * 1.2f;
			fade = Mathf.Clamp(fade, 0f, 1f);
		}
		if (fade <= 0f && fadeTarget <= 0f)
		{
			_Close();
		}
		if (modeReady)
		{
			modeEnterTime += Time.deltaTime;
			// After more than 4 s in the ready state, the key is registered on every 60th frame.
			if (modeEnterTime > 4f && Time.frameCount % 60 == 0)
			{
				GameMain.history.RegFeatureKey(1000105);
			}
		}
		if (!VFInput.inFullscreenGUI)
		{
			if (VFInput._cameraToTheNorth && !VFInput.inputing)
			{
				NKey();
			}
			if (VFInput.escape)
			{
				VFInput.UseEscape();
				if (VFInput.inCombatScreenGUI)
				{
					GameMain.mainPlayer.combatState = false;
				}
				else
				{
					FadeOut();
				}
				VFInput.ResetAllAxes();
			}
		}
		// While fading out, the camera is steered back to start_rotation at no less than 40% of
		// its maximum distance. Once both the up and forward axes are within 12 degrees, fade is
		// snapped to the target, so the check above closes the window on the next update.
		if (fadeTarget <= 0f)
		{
			PlanetPoser planetPoser = gameCamera.planetPoser;
			planetPoser.rotationWanted = start_rotation;
			planetPoser.distWanted = Mathf.Max(planetPoser.dist, planetPoser.distMax * 0.4f);
			if (Vector3.Angle(planetPoser.rotation * Vector3.up, start_rotation * Vector3.up) < 12f && Vector3.Angle(planetPoser.rotation * Vector3.forward, start_rotation * Vector3.forward) < 12f)
			{
				fade = fadeTarget;
			}
		}
		if (GameMain.sandboxToolsEnabled && UIGame.viewMode != EViewMode.Starmap)
		{
			TeleportLogic();
		}
	}

	public void FadeIn()
	{
		_Open();
		PlanetPoser planetPoser = gameCamera.planetPoser;
		fadeTarget = 1f;
		Transform transform = GameCamera.main.transform;
		Vector3 normalized = transform.position.normalized;
		// Up is the direction from the planet centre to the camera, and forward is the camera's
		// right crossed with it, so the view starts level with the current heading.
		Quaternion quaternion = Quaternion.LookRotation(Vector3.Cross(transform.right, normalized).normalized, normalized);
		start_rotation = (planetPoser.rotationWanted = quaternion);
		planetPoser.distWanted = planetPoser.distMax;
		planetPoser.ToWanted();
		origin_yaw = gameCamera.generalYaw;
		origin_pitch = 0.2f;
	}

	public void FadeOut()
	{
		fadeTarget = 0f;
		gameCamera.rtsPoser.yawWanted = origin_yaw;
		gameCamera.buildPoser.yawWanted = origin_yaw;
		gameCamera.rtsPoser.pitchCoefWanted = origin_pitch;
		gameCamera.buildPoser.pitchCoefWanted = origin_pitch;
		gameCamera.rtsPoser.distCoefWanted = 0.7f;
		gameCamera.buildPoser.distCoefWanted = 0.7f;
		gameCamera.rtsPoser.ToWanted();
		gameCamera.buildPoser.ToWanted();
		// When sailing or after a teleport, the window closes now with a 5-frame immediate blend
		// instead of waiting for fade to reach zero.
		if (GameMain.mainPlayer.sailing || hasTeleported)
		{
			gameCamera.gameBlender.immediateBlendFrames = 5;
			_Close();
		}
	}

	public void ResetPlanetPoser()
	{
		PlanetPoser planetPoser = gameCamera.planetPoser;
		// Unlike the easing in _OnUpdate, this sets the current and wanted values together, so the
		// camera jumps there.
		planetPoser.rotation = (planetPoser.rotationWanted = start_rotation);
		planetPoser.dist = (planetPoser.distWanted = Mathf.Max(planetPoser.dist, planetPoser.distMax * 0.4f));
	}

	public void TeleportLogic()
	{
		// A new press picks the target once, and the timer starts from zero.
		if (Input.GetMouseButtonDown(1))
		{
			Player mainPlayer = GameMain.mainPlayer;
			if (mainPlayer != null && mainPlayer.planetData != null && mainPlayer.factory != null && mainPlayer.planetData.factoryLoaded && !mainPlayer.sailing)
			{
				CommandState cmd = mainPlayer.controller.cmd;
				if (cmd.raycast.castVege.id != 0 || cmd.raycast.castVein.id != 0 || cmd.raycast.castEntity.id != 0 || cmd.raycast.castPrebuild.id != 0)
				{
					Vector3 castObjectPos = cmd.raycast.castObjectPos;
					// Backs off from the object toward the player. Example: a size magnitude of 10
					// and bodyRadius 0.5 give 3 + 0.5 + 0.1 = 3.6 units.
					float num = cmd.raycast.castObjectSize.magnitude * 0.3f + bodyRadius + 0.1f;
					Vector3 normalized = (castObjectPos - mainPlayer.position).normalized;
					teleportTargetPos = castObjectPos - normalized * num;
				}
				else
				{
					int num2 = ((mainPlayer.planetData.type == EPlanetType.Gas) ? 2000 : 800);
					// If the ray misses, the target keeps its earlier value, which is zero after
					// any frame without the button held, so the hold branch is skipped.
					if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out var hitInfo, num2, 8720, QueryTriggerInteraction.Collide))
					{
						teleportTargetPos = hitInfo.point;
					}
				}
				if (mainPlayer.planetData.type == EPlanetType.Gas)
				{
					// On gas planets the target is lifted 20 units outward along its radial
					// direction.
					teleportTargetPos += teleportTargetPos.normalized * 20f;
				}
			}
			mouseRPressingTime = 0f;
			SetTeleportPercent(0f);
		}
		if (Input.GetMouseButtonUp(1))
		{
			ignoreTeleport = false;
		}
		if (Input.GetMouseButton(1) && teleportTargetPos.magnitude > 0.1f && !ignoreTeleport)
		{
			if (VFInput.mouseMoveAxis.magnitude > th || !GameMain.mainPlayer.isAlive)
			{
				ignoreTeleport = true;
				mouseRPressingTime = 0f;
			}
			mouseRPressingTime += Time.deltaTime;
			// Example: at 0.45 s held with teleportCd 0.5, the percent is (0.45 - 0.2) / 0.5 =
			// 0.5. The teleport fires once 0.495 s have passed after the delay.
			if (mouseRPressingTime > 0.2f)
			{
				if (teleportGizmo0 == null || !teleportGizmo0.active)
				{
					SetTeleportGizmo(teleportTargetPos);
				}
				float num3 = mouseRPressingTime - 0.2f;
				float num4 = num3 / teleportCd;
				num4 = Mathf.Clamp01(num4);
				SetTeleportPercent(num4);
				if ((double)num3 >= 0.99 * (double)teleportCd)
				{
					LocalPlanetTeleport(teleportTargetPos);
					GameMain.mainPlayer.ClearOrders();
					// Clearing the target stops the hold from firing again, and the next frame
					// takes the else branch, which closes the gizmos.
					teleportTargetPos = Vector3.zero;
					mouseRPressingTime = 0f;
				}
			}
		}
		else
		{
			if (teleportTargetPos.magnitude < 0.1f)
			{
				if (teleportGizmo0 != null)
				{
					teleportGizmo0.Close();
					teleportGizmo0 = null;
				}
				if (teleportGizmo1 != null)
				{
					teleportGizmo1.Close();
					teleportGizmo1 = null;
				}
			}
			teleportTargetPos = Vector3.zero;
			mouseRPressingTime = 0f;
		}
	}

	public void SetTeleportGizmo(Vector3 pos)
	{
		if (teleportGizmo0 != null)
		{
			teleportGizmo0.Close();
			teleportGizmo0 = null;
		}
		if (teleportGizmo1 != null)
		{
			teleportGizmo1.Close();
			teleportGizmo1 = null;
		}
		// Lifts the gizmo 0.1 units outward so it sits above the surface.
		pos = pos.normalized * (pos.magnitude + 0.1f);
		// The inner circle shows the fill percent; the outer, larger one only spins at 60.
		teleportGizmo0 = CircleGizmo.Create(3, pos, gizmoRadius);
		teleportGizmo0.multiplier = 2.5f;
		teleportGizmo0.alphaMultiplier = 1f;
		teleportGizmo0.fadeInScale = 1.3f;
		teleportGizmo0.fadeInTime = 0.13f;
		teleportGizmo0.fadeInFalloff = 0.5f;
		teleportGizmo0.color = Configs.builtin.gizmoColors[4];
		teleportGizmo0.rotateSpeed = 0f;
		teleportGizmo0.percent = 0f;
		teleportGizmo0.Open();
		teleportGizmo1 = CircleGizmo.Create(4, pos, gizmoRadius * 1.25f);
		teleportGizmo1.color = Configs.builtin.gizmoColors[4];
		teleportGizmo1.multiplier = 2f;
		teleportGizmo1.alphaMultiplier = 0.7f;
		teleportGizmo1.fadeInScale = 1.3f;
		teleportGizmo1.fadeInTime = 0.13f;
		teleportGizmo1.fadeInFalloff = 0.5f;
		teleportGizmo1.rotateSpeed = 60f;
		teleportGizmo1.Open();
	}

	public void SetTeleportPercent(float percent)
	{
		if (teleportGizmo0 != null && teleportGizmo0.active)
		{
			teleportGizmo0.percent = percent;
		}
	}

	public void LocalPlanetTeleport(Vector3 pos)
	{
		Player mainPlayer = GameMain.mainPlayer;
		Vector3 normalized = pos.normalized;
		// The player lands 2 + h units above the point along its radial direction, which is 4
		// units with the default h.
		Vector3 vector = pos + normalized * 2f;
		mainPlayer.position = vector + h * normalized;
		// uPosition is set to the planet's uPosition plus the new local position turned by the
		// planet's runtime rotation.
		mainPlayer.uPosition = mainPlayer.planetData.uPosition + mainPlayer.planetData.runtimeRotation * mainPlayer.position;
		// Gas planets put the player in flight; any other type makes the player walk.
		if (mainPlayer.planetData.type != EPlanetType.Gas)
		{
			mainPlayer.movementState = EMovementState.Walk;
		}
		else
		{
			mainPlayer.movementState = EMovementState.Fly;
		}
		hasTeleported = true;
	}

	public void CloseImmediate()
	{
		FadeOut();
		gameCamera.gameBlender.immediateBlendFrames = 5;
		_Close();
	}

	/// <summary>
	/// Keeps the view's up axis and turns its forward toward the part of world up that is
	/// perpendicular to that axis. It does nothing until fade passes 0.3.
	/// </summary>
	public void NKey()
	{
		if (fade > 0.3f)
		{
			Vector3 vector = gameCamera.planetPoser.rotation * Vector3.up;
			Vector3 vector2 = Vector3.up;
			Vector3 normalized = Vector3.Cross(vector, vector2).normalized;
			// Skipped when the two axes are parallel, since their cross product then has no
			// direction.
			if (normalized.sqrMagnitude > 0.1f)
			{
				Vector3 vector3 = Vector3.Cross(normalized, vector);
				gameCamera.planetPoser.rotationWanted = Quaternion.LookRotation(vector3, vector);
			}
		}
	}
}
