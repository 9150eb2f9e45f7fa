/*
 * Draws a world-space sailing board that points the player toward the navigation target, which is
 * a planet, a star or a cosmic message. DetermineVisible reads the target from PlayerNavigation,
 * resolves its display name and opens or closes the board. _OnLateUpdate only does work once
 * DetermineVisible has set astroId or msgId. Each late update places the board between a pose in
 * front of the player and a camera-fixed pose, blended by warpState. It also computes distance,
 * ETA, bias angle, yaw and pitch text.
 */
using System;
using XGamingRuntime;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System.Diagnostics.CodeAnalysis;


public class UISailIndicator : ManualBehaviour
{
	[SerializeField]
	public UIGame uiGame;

	[SerializeField]
	public Transform trans;

	[SerializeField]
	public GameObject group;

	[SerializeField]
	public TextMesh targetText;

	[SerializeField]
	public TextMesh distText;

	[SerializeField]
	public TextMesh etaText;

	[SerializeField]
	public TextMesh biasText;

	[SerializeField]
	public TextMesh yawText;

	[SerializeField]
	public TextMesh yawSignText;

	[SerializeField]
	public TextMesh pitchText;

	[SerializeField]
	public TextMesh pitchSignText;

	private GameData gameData;

	private Player player;

	private PlayerNavigation nav;

	private GalaxyData galaxy;

	private Transform camTrans;

	private string destName = "";

	/// <summary>
	/// Camera-relative position and Euler rotation the board takes at full warp.
	/// </summary>
	public Vector3 warpBoardPos;

	public Vector3 warpBoardRot;

	private int astroId;

	private int msgId;

	/// <summary>
	/// Counts late updates so the name and ETA text refresh only every 20th frame.
	/// </summary>
	private int frame;

	protected override bool _OnInit()
	{
		gameData = data as GameData;
		player = gameData.mainPlayer;
		nav = player.navigation;
		galaxy = gameData.galaxy;
		camTrans = GameCamera.main.transform;
		return true;
	}

	protected override void _OnFree()
	{
		gameData = null;
		player = null;
		nav = null;
		galaxy = null;
		camTrans = null;
	}

	protected override void _OnOpen()
	{
		frame = 0;
	}

	protected override void _OnClose()
	{
		frame = 0;
		destName = "";
		astroId = 0;
		msgId = 0;
	}

	public void DetermineVisible()
	{
		astroId = nav.indicatorAstroId;
		msgId = nav.indicatorMsgId;
		// Ids divisible by 100 are stars, looked up as astroId / 100. Others are planets. For
		// example, 205 is a planet and 300 is star 3.
		if (astroId % 100 != 0)
		{
			PlanetData planetData = galaxy.PlanetById(astroId);
			if (planetData == null)
			{
				astroId = 0;
				destName = "";
			}
			else
			{
				destName = planetData.displayName;
			}
		}
		else
		{
			StarData starData = galaxy.StarById(astroId / 100);
			if (starData == null)
			{
				astroId = 0;
				destName = "";
			}
			else
			{
				destName = starData.displayName;
			}
		}
		// A message target overrides the name. Ids above CosmicMessageProto.maxProtoId use a
		// second label.
		if (msgId != 0)
		{
			destName = Localization.Translate("宇宙讯息");
			if (msgId > CosmicMessageProto.maxProtoId)
			{
				destName = Localization.Translate("黑雾通讯器");
			}
		}
		bool active = false;
		if (player.sailing)
		{
			VectorLF3 targetPos = VectorLF3.zero;
			if (astroId != 0)
			{
				targetPos = galaxy.astrosData[astroId].uPos;
			}
			else if (msgId != 0)
			{
				targetPos = GameMain.gameScenario.cosmicMessageManager.messages[msgId].uPosition;
			}
			VectorLF3 playerPos = player.uPosition;
			VectorLF3 offset = targetPos - playerPos;
			double safeRadius = 0.0;
			if (astroId != 0)
			{
				// The approach ends at the body's radius plus 60, or within 1 unit of a message.
				safeRadius = galaxy.astrosData[astroId].uRadius + 60f;
			}
			else if (msgId != 0)
			{
				safeRadius = 1.0;
			}
			if (offset.magnitude - safeRadius >= 0.0)
			{
				active = true;
			}
		}
		// The board is hidden when the camera is more than 150 units from the player.
		if (active && (camTrans.position - player.position).magnitude > 150f)
		{
			active = false;
		}
		if (astroId != 0 || msgId != 0)
		{
			if (active)
			{
				_Open();
			}
			else
			{
				_Close();
			}
		}
		else
		{
			_Close();
		}
	}

	protected override void _OnLateUpdate()
	{
		if (player == null)
		{
			return;
		}
		if (astroId > 0 || msgId > 0)
		{
			VectorLF3 targetPos = VectorLF3.zero;
			if (astroId != 0)
			{
				targetPos = galaxy.astrosData[astroId].uPos;
			}
			else if (msgId != 0)
			{
				targetPos = GameMain.gameScenario.cosmicMessageManager.messages[msgId].uPosition;
			}
			VectorLF3 playerPos = player.uPosition;
			VectorLF3 offset = targetPos - playerPos;
			VectorLF3 direction = offset.normalized;
			double safeRadius = 0.0;
			if (astroId != 0)
			{
				safeRadius = galaxy.astrosData[astroId].uRadius + 60f;
			}
			else if (msgId != 0)
			{
				safeRadius = 1.0;
			}
			double distance = offset.magnitude;
			double remainDist = distance - safeRadius;
			if (remainDist < 0.0)
			{
				remainDist = 0.0;
			}
			VectorLF3 velocity = player.uVelocity + player.controller.actionSail.currentWarpVelocity;
			VectorLF3 relVelocity = velocity;
			if (astroId != 0)
			{
				// Subtracts the body's own motion (next-tick position minus current, times 60), so
				// speed and ETA are relative to a moving body.
				relVelocity = velocity - (galaxy.astrosData[astroId].uPosNext - targetPos) * 60.0;
			}
			VectorLF3 velocityDir = relVelocity.normalized;
			Quaternion sailRot = Quaternion.LookRotation((Vector3)velocity.normalized, player.uRotation * Vector3.up);
			// Target direction in a frame facing along the velocity with the player's up. Yaw and
			// pitch are taken from it.
			VectorLF3 localDir = Maths.QInvRotateLF(sailRot, offset).normalized;
			Quaternion lookRot = Quaternion.LookRotation((Vector3)offset.normalized, gameData.relativeRot * camTrans.up);
			// projLength is the signed distance to the closest approach along the relative
			// velocity. closestPos is that point on the line.
			double projLength = VectorLF3.Dot(offset, velocityDir);
			VectorLF3 closestPos = playerPos + velocityDir.normalized * projLength;
			VectorLF3 camPos = (VectorLF3)(gameData.relativeRot * camTrans.position) + gameData.relativePos;
			Quaternion camRot = gameData.relativeRot * camTrans.rotation;
			// Without warp the board sits 6 units toward the target plus a camera-space offset of
			// (1.8, 4, 0), tilted 25°.
			VectorLF3 boardPos = playerPos + direction * 6.0 + Maths.QRotateLF(camRot, new VectorLF3(1.8, 4.0, 0.0));
			Quaternion boardRot = lookRot * Quaternion.Euler(25f, 0f, 0f);
			// warpState, from 0 to 1, linearly blends position and slerps rotation toward the
			// camera-fixed warp pose.
			boardPos = boardPos * (double)(1f - player.warpState) + (camPos + Maths.QRotateLF(camRot, warpBoardPos)) * (double)player.warpState;
			boardRot = Quaternion.Slerp(boardRot, camRot * Quaternion.Euler(warpBoardRot), player.warpState);
			trans.position = (Vector3)Maths.QInvRotateLF(gameData.relativeRot, boardPos - gameData.relativePos);
			trans.rotation = Quaternion.Inverse(gameData.relativeRot) * boardRot;
			// For example, a camera 44 units away gives (44 + 6) × 0.07 = 3.5. It is clamped to at
			// least 1, then square-rooted to about 1.87.
			float scale = ((camTrans.position - player.position).magnitude + 6f) * 0.07f;
			if (scale < 1f)
			{
				scale = 1f;
			}
			scale = Mathf.Pow(scale, 0.5f);
			group.transform.localScale = new Vector3(scale, scale, scale);
			// The text group hides when the board turns more than 82° from the camera's forward,
			// or when the player model is hidden.
			if (Vector3.Angle(camTrans.forward, trans.forward) > 82f || !player.controller.modelVisible)
			{
				if (group.activeSelf)
				{
					group.SetActive(false);
				}
			}
			else if (!group.activeSelf)
			{
				group.SetActive(true);
			}
			double etaSeconds = 0.0;
			int etaState = 0;
			double speed = relVelocity.magnitude;
			bool willHit = false;
			// etaState: 1 inside the safe radius, 0 when an ETA is computed, -2 when slower than
			// 0.5 while not more than 50 units behind, and -1 otherwise.
			if (remainDist <= 0.0)
			{
				etaState = 1;
			}
			else if (projLength > -50.0 && speed >= 0.5)
			{
				if (projLength < 0.0)
				{
					projLength = 0.0 - projLength;
				}
				double missDist = (closestPos - targetPos).magnitude;
				double travelDist = 0.0;
				// If the closest approach enters the safe sphere, travel ends at the entry point.
				// For example, radius 100, miss 60 and projLength 1000 give a half chord of 80 and
				// travel of 920. Otherwise the estimate gets a '*'.
				if (missDist < safeRadius)
				{
					willHit = true;
					double halfChord = Math.Sqrt(safeRadius * safeRadius - missDist * missDist);
					travelDist = projLength - halfChord;
				}
				else
				{
					willHit = false;
					travelDist = projLength + missDist - safeRadius;
				}
				etaSeconds = travelDist / speed;
				etaState = 0;
			}
			else if (projLength > -50.0 && speed < 0.5)
			{
				etaState = -2;
			}
			else
			{
				etaState = -1;
			}
			// Capped at 359999 seconds, which prints as 99 59 59.
			if (etaSeconds > 359999.0)
			{
				etaSeconds = 359999.0;
			}
			double biasAngle = VectorLF3.AngleDEG(relVelocity, offset);
			double yawAngle = Math.Atan2(localDir.x, localDir.z) / Math.PI * 180.0;
			double pitchAngle = Math.Asin(localDir.y) / Math.PI * 180.0;
			int etaTotal = (int)(etaSeconds + 0.5);
			int etaSec = etaTotal % 60;
			int etaMinTotal = etaTotal / 60;
			int etaMin = etaMinTotal % 60;
			int etaHour = etaMinTotal / 60;
			// Angles become whole arcminutes. For example, 12.5° is 750, giving 12 degrees and 30
			// minutes.
			int biasTotal = (int)(biasAngle * 60.0);
			int biasMin = biasTotal % 60;
			int biasDeg = biasTotal / 60;
			int yawTotal = (int)(yawAngle * 60.0);
			int yawSigned = yawTotal;
			// The sign is kept in yawSigned for its own text mesh, and only the magnitude is
			// split.
			if (yawTotal < 0)
			{
				yawTotal = -yawTotal;
			}
			int yawMin = yawTotal % 60;
			yawTotal /= 60;
			int yawDeg = yawTotal;
			int pitchTotal = (int)(pitchAngle * 60.0);
			int pitchSigned = pitchTotal;
			if (pitchTotal < 0)
			{
				pitchTotal = -pitchTotal;
			}
			int pitchMin = pitchTotal % 60;
			pitchTotal /= 60;
			int pitchDeg = pitchTotal;
			double distValue = remainDist;
			string format = "{0:0} m";
			// Units are chosen from the full distance but show remainDist, at 2400000 per LY and
			// 40000 per AU. A distance of 100000 displays remainDist / 40000 in AU.
			if (distance >= 2.4e+07)
			{
				distValue /= 2400000.0;
				format = "{0:0.000} LY";
			}
			else if (distance >= 2400000.0)
			{
				distValue /= 2400000.0;
				format = "{0:0.0000} LY";
			}
			else if (distance >= 2000.0)
			{
				distValue /= 40000.0;
				format = "{0:0.000} AU";
			}
			if (frame % 20 == 0)
			{
				targetText.text = destName;
				if (etaState == 1)
				{
					etaText.text = "-- -- --";
				}
				else if (etaState == 0)
				{
					etaText.text = string.Format("{0:00} {1:00} {2:00} {3}", etaHour, etaMin, etaSec, willHit ? "" : "*");
				}
				else if (etaState == -1)
				{
					etaText.text = "-- -- --";
				}
				else
				{
					etaText.text = "-- -- --";
				}
			}
			distText.text = string.Format(format, distValue);
			biasText.text = string.Format("{0:000} {1:00}", biasDeg, biasMin);
			yawText.text = string.Format("{0:000} {1:00}", yawDeg, yawMin);
			yawSignText.text = ((yawSigned > 0) ? "+" : ((yawSigned < 0) ? "-" : ""));
			pitchText.text = string.Format("{0:000} {1:00}", pitchDeg, pitchMin);
			pitchSignText.text = ((pitchSigned > 0) ? "+" : ((pitchSigned < 0) ? "-" : ""));
			frame++;
		}
	}
}
