/*
 * Drives a sailing HUD panel that shows speed, a distance readout, warp bars and two compass
 * materials for the player in flight. _OnOpen caches the game data and main player, and _OnClose
 * clears them. _OnUpdate reads them every frame without null checks, so it relies on running only
 * while the panel is open. Each frame it picks a speed and a distance, formats them into metre, AU
 * or light-year units, maps them to bar fill amounts, and writes per-body directions and
 * thresholds into the shader properties of both compass images.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UISailPanel : ManualBehaviour
{
	[SerializeField]
	public UnityEngine.UI.Image speedBar;
	[SerializeField]
	public UnityEngine.UI.Image altBar;
	[SerializeField]
	public UnityEngine.UI.Image warpBar1;
	[SerializeField]
	public UnityEngine.UI.Image warpBar2;
	[SerializeField]
	public UnityEngine.UI.Image warpBar3;
	[SerializeField]
	public UnityEngine.UI.Image campass1;
	[SerializeField]
	public UnityEngine.UI.Image campass2;
	[SerializeField]
	public UnityEngine.UI.Text speedValueText;
	[SerializeField]
	public UnityEngine.UI.Text altValueText;
	[SerializeField]
	public UnityEngine.UI.Text speedLabelText;
	[SerializeField]
	public UnityEngine.UI.Text altLabelText;
	private GameData gameData;
	private Player player;
	/// <summary>
	/// Seconds for which some body has stayed in the flight cone without a break. It is reset to
	/// zero on open, when near a planet, and whenever no target is found.
	/// </summary>
	private float targetTime;
	protected override void _OnCreate()
	{
	}
	protected override void _OnDestroy()
	{
	}
	protected override bool _OnInit()
	{
		return true;
	}
	protected override void _OnFree()
	{
	}
	protected override void _OnOpen()
	{
		gameData = GameMain.data;
		player = GameMain.mainPlayer;
		targetTime = 0f;
	}
	protected override void _OnClose()
	{
		gameData = null;
		player = null;
	}
	/// <summary>
	/// The shown speed includes warp velocity while warping. The speed bar uses only the sail
	/// velocity.
	/// </summary>
	protected override void _OnUpdate()
	{
		StarData star = gameData.localStar;
		PlanetData planet = gameData.localPlanet;
		float delta = Time.deltaTime;
		PlayerMove_Sail actionSail = player.controller.actionSail;
		VectorLF3 velo = actionSail.visual_uvel;
		double speed = 0.0;
		double sailSpeed = 0.0;
		if (player.warping)
		{
			sailSpeed = velo.magnitude;
			speed = (velo + actionSail.currentWarpVelocity).magnitude;
		}
		else
		{
			sailSpeed = (speed = velo.magnitude);
		}
		double distance = 0.0;
		string distanceLabel = "";
		// A non-null local planet switches the readout to altitude: the length of player.position
		// minus the planet's realRadius.
		if (planet != null)
		{
			distanceLabel = Localization.Translate("高度") + "\r\n";
			distance = player.position.magnitude - (double)planet.realRadius;
			targetTime = 0f;
		}
		else
		{
			// Otherwise the method scans bodies for two results: the nearest surface overall, and
			// the nearest body lying almost straight along the direction of travel. 1e30 marks
			// "nothing found yet".
			double targetDistance = 1e+30;
			double nearestDistance = 1e+30;
			bool hasTarget = false;
			VectorLF3 normalized = player.uVelocity.normalized;
			double minTargetDistance = 1e+30;
			double minDistance = 1e+30;
			for (int i = 0; (star != null) && (i < star.planetCount); i++)
			{
				VectorLF3 v2 = star.planets[i].uPosition - player.uPosition;
				double magnitude = v2.magnitude;
				v2.x /= magnitude;
				v2.y /= magnitude;
				v2.z /= magnitude;
				// Both vectors are unit length, so this dot product is the cosine of the angle
				// between flight direction and body. Above 0.9986 the body counts as a target.
				double dotValue2 = v2.x * normalized.x + v2.y * normalized.y + v2.z * normalized.z;
				magnitude -= star.planets[i].realRadius;
				if (dotValue2 > 0.9986 && magnitude < minTargetDistance)
				{
					targetDistance = magnitude;
					hasTarget = true;
					minTargetDistance = magnitude;
				}
				if (magnitude < minDistance)
				{
					nearestDistance = magnitude;
					minDistance = magnitude;
				}
			}
			// minTargetDistance and minDistance carry over from the planet loop, so stars and
			// planets compete for the same nearest and target slots.
			GalaxyData galaxy = gameData.galaxy;
			for (int j = 0; j < galaxy.starCount; j++)
			{
				VectorLF3 v2 = galaxy.stars[j].uPosition - player.uPosition;
				double magnitude = v2.magnitude;
				v2.x /= magnitude;
				v2.y /= magnitude;
				v2.z /= magnitude;
				double dotValue2 = v2.x * normalized.x + v2.y * normalized.y + v2.z * normalized.z;
				// A star's distance is measured to a sphere of radius viewRadius minus 120.
				magnitude -= galaxy.stars[j].viewRadius - 120;
				if (dotValue2 > 0.9986 && magnitude < minTargetDistance)
				{
					targetDistance = magnitude;
					hasTarget = true;
					minTargetDistance = magnitude;
				}
				if (magnitude < minDistance)
				{
					nearestDistance = magnitude;
					minDistance = magnitude;
				}
			}
			if (hasTarget)
			{
				targetTime += delta;
			}
			else
			{
				targetTime = 0f;
			}
			// The label switches to target distance only after a target has held for more than 2
			// continuous seconds. This stops the readout flickering when the heading briefly
			// sweeps past a body.
			if (targetTime > 2.0)
			{
				distanceLabel = Localization.Translate("目标距离") + "\r\n";
				distance = targetDistance;
			}
			else
			{
				distanceLabel = Localization.Translate("最近天体") + "\r\n";
				distance = nearestDistance;
			}
		}
		// Three unit bands are used. For example, 5000 rounds to "5000"; 80000 shows 80000/40000 =
		// "2.00" with the AU label; 600000 or more is divided by 2400000. Adding 0.5 before the
		// int cast rounds non-negative values to the nearest integer.
		if (speed < 10000.0)
		{
			speedValueText.text = ((int)(speed + 0.5)).ToString();
			speedLabelText.text = Localization.Translate("航行速度");
		}
		else if (speed < 600000.0)
		{
			speedValueText.text = (speed / 40000.0).ToString("0.00");
			speedLabelText.text = Localization.Translate("速度日地距");
		}
		else
		{
			speedValueText.text = (speed / 2400000.0).ToString("0.00");
			speedLabelText.text = Localization.Translate("速度光年");
		}
		// Same banding as speed. The unit suffix is appended after the label chosen above.
		if (distance < 10000.0)
		{
			altValueText.text = ((int)(distance + 0.5)).ToString();
			altLabelText.text = distanceLabel + "m";
		}
		else if (distance < 600000.0)
		{
			altValueText.text = (distance / 40000.0).ToString("0.00");
			altLabelText.text = distanceLabel + "AU";
		}
		else
		{
			altValueText.text = (distance / 2400000.0).ToString("0.00");
			altLabelText.text = distanceLabel + Localization.Translate("光年");
		}
		// A 0.6 power curve makes low speeds more visible. For example, 1000/2000 = 0.5 gives
		// about 0.66, and 2000 or more fills the bar.
		double speedFill = Math.Pow(sailSpeed / 2000.0, 0.6);
		if (speedFill < 0.0)
		{
			speedFill = 0.0;
		}
		else if (speedFill > 1.0)
		{
			speedFill = 1.0;
		}
		// Below 1000 a power curve fills up to 0.7, and above it a log scale adds 0.1 per factor
		// of ten. Both branches give 0.7 at exactly 1000, and 10000 gives 0.8. The bar clamps to 1
		// at one million.
		double altFill = (distance >= 1000.0) ? (Math.Log10(distance / 1000.0) * 0.1 + 0.7) : (Math.Pow(distance / 1000.0, 0.6) * 0.7);
		if (altFill < 0.0)
		{
			altFill = 0.0;
		}
		else if (altFill > 1.0)
		{
			altFill = 1.0;
		}
		speedBar.fillAmount = (float)speedFill;
		altBar.fillAmount = (float)altFill;
		// The warp state is clamped to 0..1, then curved. For example, 0.5 becomes about 0.68. All
		// three warp bars get the same value.
		float warpFill = Mathf.Clamp01(player.warpState);
		warpFill = Mathf.Pow(warpFill, 0.55f);
		warpBar1.fillAmount = warpFill;
		warpBar2.fillAmount = warpFill;
		warpBar3.fillAmount = warpFill;
		if (star != null)
		{
			// The direction to the star is rotated into the player's local frame by the inverse of
			// uRotation before going to the shader.
			Vector3 starDir = (Vector3)Maths.QInvRotateLF(player.uRotation, star.uPosition - player.uPosition);
			double starDistance = (star.uPosition - player.uPosition).magnitude;
			double starRadius = star.viewRadius + 150f;
			double starThresh = 0.0;
			if (starDistance > starRadius)
			{
				// Outside the padded radius the threshold is 1 - (r/d)². For example, at d = 2r it
				// is 0.75. Inside the radius the value is negative, growing more negative with
				// depth.
				starThresh = (starDistance * starDistance - starRadius * starRadius) / (starDistance * starDistance);
			}
			else
			{
				starThresh = (starDistance - starRadius) * 0.0020000000949949026;
			}
			// Capped at 0.999, so very distant bodies never reach the 1 used for empty slots.
			if (starThresh > 0.999)
			{
				starThresh = 0.999;
			}
			campass1.material.SetVector("_Direction0", starDir);
			campass2.material.SetVector("_Direction0", starDir);
			campass1.material.SetFloat("_DotThresh0", (float)starThresh);
			campass2.material.SetFloat("_DotThresh0", (float)starThresh);
		}
		else
		{
			// With no local star, the star slot gets a zero direction and a threshold of 1.
			campass1.material.SetVector("_Direction0", Vector4.zero);
			campass2.material.SetVector("_Direction0", Vector4.zero);
			campass1.material.SetFloat("_DotThresh0", 1f);
			campass2.material.SetFloat("_DotThresh0", 1f);
		}
		// Planets 0 to 5 map to shader slots _Direction1 to _Direction6 and _DotThresh1 to
		// _DotThresh6. Slot 0 is the star. Planets past the sixth match no branch and are not
		// shown.
		for (int k = 0; (star != null) && (k < star.planetCount); k++)
		{
			PlanetData planetData = star.planets[k];
			Vector3 planetDir = (Vector3)Maths.QInvRotateLF(player.uRotation, planetData.uPosition - player.uPosition);
			double planetDistance = (planetData.uPosition - player.uPosition).magnitude;
			// Planets use a 100 padding on realRadius and a 0.005 scale inside it, where the star
			// uses a 150 padding on viewRadius and a 0.002 scale.
			double planetRadius = planetData.realRadius + 100f;
			double planetThresh = 0.0;
			if (planetDistance > planetRadius)
			{
				planetThresh = (planetDistance * planetDistance - planetRadius * planetRadius) / (planetDistance * planetDistance);
			}
			else
			{
				planetThresh = (planetDistance - planetRadius) * 0.004999999888241291;
			}
			if (planetThresh > 0.999)
			{
				planetThresh = 0.999;
			}
			if (k == 0)
			{
				campass1.material.SetVector("_Direction1", planetDir);
				campass2.material.SetVector("_Direction1", planetDir);
				campass1.material.SetFloat("_DotThresh1", (float)planetThresh);
				campass2.material.SetFloat("_DotThresh1", (float)planetThresh);
			}
			if (k == 1)
			{
				campass1.material.SetVector("_Direction2", planetDir);
				campass2.material.SetVector("_Direction2", planetDir);
				campass1.material.SetFloat("_DotThresh2", (float)planetThresh);
				campass2.material.SetFloat("_DotThresh2", (float)planetThresh);
			}
			if (k == 2)
			{
				campass1.material.SetVector("_Direction3", planetDir);
				campass2.material.SetVector("_Direction3", planetDir);
				campass1.material.SetFloat("_DotThresh3", (float)planetThresh);
				campass2.material.SetFloat("_DotThresh3", (float)planetThresh);
			}
			if (k == 3)
			{
				campass1.material.SetVector("_Direction4", planetDir);
				campass2.material.SetVector("_Direction4", planetDir);
				campass1.material.SetFloat("_DotThresh4", (float)planetThresh);
				campass2.material.SetFloat("_DotThresh4", (float)planetThresh);
			}
			if (k == 4)
			{
				campass1.material.SetVector("_Direction5", planetDir);
				campass2.material.SetVector("_Direction5", planetDir);
				campass1.material.SetFloat("_DotThresh5", (float)planetThresh);
				campass2.material.SetFloat("_DotThresh5", (float)planetThresh);
			}
			if (k == 5)
			{
				campass1.material.SetVector("_Direction6", planetDir);
				campass2.material.SetVector("_Direction6", planetDir);
				campass1.material.SetFloat("_DotThresh6", (float)planetThresh);
				campass2.material.SetFloat("_DotThresh6", (float)planetThresh);
			}
		}
		// Clears every slot from planetCount up to 5 with a zero direction and a threshold of 1.
		// Without this, values from a previous star with more planets would stay on the materials.
		// When there are six or more planets, nothing is cleared.
		for (int l = (star != null) ? star.planetCount : 0; l < 6; l++)
		{
			if (l == 0)
			{
				campass1.material.SetVector("_Direction1", Vector4.zero);
				campass2.material.SetVector("_Direction1", Vector4.zero);
				campass1.material.SetFloat("_DotThresh1", 1f);
				campass2.material.SetFloat("_DotThresh1", 1f);
			}
			if (l == 1)
			{
				campass1.material.SetVector("_Direction2", Vector4.zero);
				campass2.material.SetVector("_Direction2", Vector4.zero);
				campass1.material.SetFloat("_DotThresh2", 1f);
				campass2.material.SetFloat("_DotThresh2", 1f);
			}
			if (l == 2)
			{
				campass1.material.SetVector("_Direction3", Vector4.zero);
				campass2.material.SetVector("_Direction3", Vector4.zero);
				campass1.material.SetFloat("_DotThresh3", 1f);
				campass2.material.SetFloat("_DotThresh3", 1f);
			}
			if (l == 3)
			{
				campass1.material.SetVector("_Direction4", Vector4.zero);
				campass2.material.SetVector("_Direction4", Vector4.zero);
				campass1.material.SetFloat("_DotThresh4", 1f);
				campass2.material.SetFloat("_DotThresh4", 1f);
			}
			if (l == 4)
			{
				campass1.material.SetVector("_Direction5", Vector4.zero);
				campass2.material.SetVector("_Direction5", Vector4.zero);
				campass1.material.SetFloat("_DotThresh5", 1f);
				campass2.material.SetFloat("_DotThresh5", 1f);
			}
			if (l == 5)
			{
				campass1.material.SetVector("_Direction6", Vector4.zero);
				campass2.material.SetVector("_Direction6", Vector4.zero);
				campass1.material.SetFloat("_DotThresh6", 1f);
				campass2.material.SetFloat("_DotThresh6", 1f);
			}
		}
	}
}
