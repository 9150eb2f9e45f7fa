using System;
using UnityEngine;

/// <summary>
/// Camera of the starmap screen. It orbits the starmap's view target at dist (in starmap units,
/// 0.00025 of universe units): dragging with the rotate button turns the view rotation, the zoom
/// keys change distWanted exponentially between the minimum of the current target and the
/// starmap's outer limit, and the view target can be locked onto a planet, star or player.
/// </summary>
public class StarmapCamera : MonoBehaviour
{
	public UIStarmap uiStarmap;

	public double dist = 3000.0;

	public double distWanted = 3000.0;

	/// <summary>Nearest distance allowed; set by the locked target.</summary>
	private double distMin = 0.2;

	/// <summary>Farthest distance, at which the starmap can step out to the galaxy view.</summary>
	private const double distMax = 45000.0;

	private bool rotatePressing;

	private UIStarmap starmap => (this.uiStarmap != null) ? this.uiStarmap : UIRoot.instance.uiGame.starmap;

	/// <summary>
	/// Locks the view onto the given target (the first non-null of planet, star and player) with
	/// the offset, easing the distance to distWanted, never nearer than minDist. With toggle set,
	/// asking again for the target already locked releases the lock instead.
	/// </summary>
	public void SetViewTarget(PlanetData planet, StarData star, Player player, VectorLF3 offset, double minDist, double _distWanted, bool toggle = false)
	{
		UIStarmap map = this.starmap;
		if (toggle && map.viewPlanet == planet && map.viewStar == star && map.viewPlayer == player)
		{
			this.DisablePositionLock();
			return;
		}
		// The current view point is kept across the change of reference, then eased to the target.
		VectorLF3 upos = map.viewTargetUPos;
		Quaternion urot = map.viewTargetURot;
		Quaternion urotWanted = map.viewTargetURotWanted;
		map.viewPlanet = planet;
		map.viewStar = star;
		map.viewPlayer = player;
		map.viewTargetUPos = upos;
		map.viewTargetURot = urot;
		map.viewTargetURotWanted = urotWanted;
		map.viewTargetLPosWanted = offset;
		this.distMin = minDist;
		this.distWanted = Math.Min(Math.Max(_distWanted, this.distMin), StarmapCamera.distMax);
	}

	/// <summary>
	/// Releases the target lock, keeping the view where it is.
	/// </summary>
	public void DisablePositionLock()
	{
		UIStarmap map = this.starmap;
		VectorLF3 upos = map.viewTargetUPos;
		VectorLF3 uposWanted = map.viewTargetUPosWanted;
		Quaternion urot = map.viewTargetURot;
		Quaternion urotWanted = map.viewTargetURotWanted;
		this.SetRotationLock(false);
		map.viewPlanet = null;
		map.viewStar = null;
		map.viewPlayer = null;
		map.viewTargetUPos = upos;
		map.viewTargetUPosWanted = uposWanted;
		map.viewTargetURot = urot;
		map.viewTargetURotWanted = urotWanted;
		this.distMin = 0.2;
	}

	/// <summary>
	/// Locks the view rotation to the viewed planet's rotation, or releases it; the view does not
	/// jump either way.
	/// </summary>
	public void SetRotationLock(bool on)
	{
		UIStarmap map = this.starmap;
		Quaternion urot = map.viewTargetURot;
		Quaternion urotWanted = map.viewTargetURotWanted;
		map.lockRotation = on;
		map.viewTargetURot = urot;
		map.viewTargetURotWanted = urotWanted;
	}

	/// <summary>
	/// Turns the view so that galactic north is up, keeping the pitch.
	/// </summary>
	public void SetNorth()
	{
		UIStarmap map = this.starmap;
		Vector3 forward = map.viewTargetURotWanted * Vector3.forward;
		float pitch = Mathf.Asin(Mathf.Clamp(-forward.y, -1f, 1f)) * Mathf.Rad2Deg;
		map.viewTargetURotWanted = Quaternion.Euler(pitch, 0f, 0f);
	}

	private void Update()
	{
		UIStarmap map = this.starmap;
		if (map == null || !map.active)
		{
			this.rotatePressing = false;
			return;
		}
		this.UserInput(map);
		// Eased per frame like the view target, with the same damping.
		this.dist = Lerp.Tween(this.dist, this.distWanted, (double)map.viewDamp);
		Quaternion rot = map.viewTargetURot;
		base.transform.localRotation = rot;
		base.transform.localPosition = rot * new Vector3(0f, 0f, (float)(-this.dist));
	}

	private void UserInput(UIStarmap map)
	{
		if (VFInput.inputing)
		{
			return;
		}
		if (!VFInput.onGUI && VFInput._cameraRTSRotateButton.onDown)
		{
			this.rotatePressing = true;
		}
		if (!VFInput._cameraRTSRotateButton.pressing)
		{
			this.rotatePressing = false;
		}
		if (this.rotatePressing)
		{
			float yawDelta = VFInput.mouseMoveAxis.x * 1.8f * GameCamera.camRotSensX;
			float pitchDelta = VFInput.mouseMoveAxis.y * -1.2f * GameCamera.camRotSensY;
			Quaternion wanted = map.viewTargetURotWanted;
			// Yaw turns about the galactic up axis, pitch about the view's own right axis.
			wanted = Quaternion.AngleAxis(yawDelta, Vector3.up) * wanted * Quaternion.AngleAxis(pitchDelta, Vector3.right);
			map.viewTargetURotWanted = wanted;
		}
		if (!VFInput.onGUI)
		{
			float zoomDelta = (0f - (VFInput._cameraZoomIn + VFInput._cameraZoomOut)) * GameCamera.camZoomSens * 1.5f;
			this.distWanted *= Math.Pow(2.0, (double)zoomDelta);
		}
		this.distWanted = Math.Min(Math.Max(this.distWanted, this.distMin), StarmapCamera.distMax);
	}
}
