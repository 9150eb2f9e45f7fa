/*
 * Drives the scene camera once per frame. LateUpdate calls FrameLogic, which runs Logic to pick a
 * scene index for finalBlender and a mode index for gameBlender, and to set the culling mask,
 * blend time, planet collision limits and poser targets. Every CameraPoser in cameraPosers then
 * calculates in list order, and finalPoser's pose is applied to the main camera. Awake gathers the
 * child posers, including inactive ones, sorts them, and publishes the static main and instance,
 * which the static screenshot methods rely on. Start initializes each poser, and OnDestroy frees
 * them and clears the statics.
 */
using System.Collections.Generic;
using UnityEngine;


public class GameCamera : MonoBehaviour
{
	public static float camRotSensX = 1;
	public static float camRotSensY = 1;
	public static float camZoomSens = 1;

	[Header("最终摄像机状态")]
	public CameraPoser finalPoser;
	private CameraPoser debugPoser;
	public Light camLight;

	[Header("目标控制器")]
	public OffsetPoser rtsTarget;
	public FixedPoser rtsTargetOffset;
	public FixedPoser[] animationOffsets;
	public OffsetPoser buildTarget;
	public OffsetPoser globeTarget;
	public FixedPoser finalMenu;

	public RTSPoser rtsPoser;
	public RTSPoser buildPoser;
	public PlanetPoser planetPoser;
	public SailPoser sailPoser;
	public GraticulePoser blueprintPoser;
	public ThirdPersonPoser galaxySelectPoser;

	public static int sceneIndex = 0;

	[Header("效果控制器")]
	public SphereCollisionPoser planetCollisionPoser;

	[Header("融合器")]
	public CameraPoseBlender finalBlender;
	public CameraPoseBlender gameBlender;

	[Header("全局参数")]
	public float generalYaw = 0;
	public float generalPitch = 0;
	public float generalDist = 0;
	public bool sailOverride = false;
	/// <summary>
	/// Reset to null at the start of each Logic call and set only in the sail, build, blueprint and
	/// RTS branches. It stays null in override and planet modes and whenever the player has no
	/// camera target.
	/// </summary>
	public static Transform generalTarget { get; private set; }
	public int overrideGameMode = -1;
	public bool planetMode;

	public const int MENU_SCENE = 0;
	public const int GAME_SCENE = 1;
	public const int GALAXY_SELECT_SCENE = 2;
	public const int COMBAT_CUTSCENE = 3;
	public const int MILKY_WAY_SCENE = 4;
	public const int RTS_MODE = 0;
	public const int BUILD_MODE = 1;
	public const int PLANET_MODE = 2;
	public const int SAIL_MODE = 3;
	public const int BLUEPRINT_MODE = 4;

	public static Camera main { get; private set; }
	public static GameCamera instance { get; private set; }

	/// <summary>
	/// These read the blender's chosen index rather than its weights, so they change as soon as
	/// Logic selects a mode, even in the middle of a blend.
	/// </summary>
	public bool isRtsMode => gameBlender.index == RTS_MODE;
	public bool isBuildMode => gameBlender.index == BUILD_MODE;
	public bool isPlanetMode => gameBlender.index == PLANET_MODE;
	public bool isSailMode => gameBlender.index == SAIL_MODE;
	public bool isBlueprintMode => gameBlender.index == BLUEPRINT_MODE;

	private LayerMaskPreset menuLayerMask, gameLayerMask, combatCutsceneLayerMask, galaxySelectLayerMask;

	public float rtsFocusLR;
	public float rtsFocusT;

	public void ResetAll3rdPersonCameraPoses()
	{
		rtsPoser.ResetVars();
		buildPoser.ResetVars();
		planetPoser.ResetVars();
	}

	/// <summary>
	/// Restores the 0.6 blend time and calls ToWanted on the RTS, build, planet and sail posers.
	/// </summary>
	public void SetReady()
	{
		gameBlender.blendTime = 0.6f;
		rtsPoser.ToWanted();
		buildPoser.ToWanted();
		planetPoser.ToWanted();
		sailPoser.ToWanted();
	}

	/// <summary>
	/// The getter reads only the first offset and returns zero for an empty array. The setter
	/// writes every offset, so all of them match after each set.
	/// </summary>
	public Vector3 animationOffset
	{
		get
		{
			if (animationOffsets.Length == 0)
				return Vector3.zero;
			return animationOffsets[0].transform.localPosition;
		}
		set
		{
			for (int i = 0; i < animationOffsets.Length; i++)
				animationOffsets[i].transform.localPosition = value;
		}
	}

	public Quaternion animationRotation
	{
		get
		{
			if (animationOffsets.Length == 0)
				return Quaternion.identity;
			return animationOffsets[0].transform.localRotation;
		}
		set
		{
			for (int i = 0; i < animationOffsets.Length; i++)
				animationOffsets[i].transform.localRotation = value;
		}
	}

	public void Logic()
	{
		Player mainPlayer = GameMain.mainPlayer;
		int sceneIdx;
		// Without game data, or in the menu demo, galaxy select wins over the combat cutscene,
		// which wins over the plain menu. A running milky-way logic then overrides every choice.
		if (GameMain.isNull || DSPGame.IsMenuDemo)
		{
			if (UIRoot.instance.galaxySelect.active)
				sceneIdx = GALAXY_SELECT_SCENE;
			else if (DSPGame.IsCombatCutscene)
				sceneIdx = COMBAT_CUTSCENE;
			else
				sceneIdx = MENU_SCENE;
		}
		else
		{
			sceneIdx = GAME_SCENE;
		}
		if (DSPGame.milkyWayLogic.running)
			sceneIdx = MILKY_WAY_SCENE;

		finalBlender.index = sceneIdx;
		sceneIndex = sceneIdx;

		// Outside galaxy select, that poser is held at its begin yaw and pitch, so each entry into
		// the scene starts from the same view.
		if (sceneIdx != GALAXY_SELECT_SCENE)
		{
			galaxySelectPoser.yawWanted = galaxySelectPoser.yaw = galaxySelectPoser.yawBegin;
			galaxySelectPoser.pitchWanted = galaxySelectPoser.pitch = galaxySelectPoser.pitchBegin;
		}

		int cl = 0;

		if (sceneIdx == MENU_SCENE)
		{
			cl = (int)menuLayerMask;
			if (GameMain.instance != null && GameMain.instance.isMenuDemo)
			{
				if(DSPGame.LoadDemoIndex >= -2)
				{
					// Moves the camera pose saved in preferences into the local frame by
					// subtracting relativePos and inverse-rotating by relativeRot.
					finalMenu.transform.position = (Vector3)Maths.QInvRotateLF(GameMain.data.relativeRot, GameMain.preferences.cameraUPos - GameMain.data.relativePos);
					finalMenu.transform.rotation = Quaternion.Inverse(GameMain.data.relativeRot) * GameMain.preferences.cameraURot;

					// Cycles through four states of 80 seconds of Time.time each, so 320 seconds
					// in total; for example, Time.time 200 gives state 2. State and LoadDemoIndex
					// then choose the field of view and any change to the base pose set just
					// above.
					int state = (int)(Time.time / 80);
					if (state % 4 == 0)
					{
						finalMenu.fov = 60;
					}
					else if (state % 4 == 1)
					{
						finalMenu.fov = 60;
					}
					else if (state % 4 == 2)
					{
						if (DSPGame.LoadDemoIndex == -1)
						{
							finalMenu.fov = 60;
							Vector3 angle = finalMenu.transform.localEulerAngles;
							Vector3 pos = finalMenu.transform.position;
							finalMenu.transform.localEulerAngles = new Vector3(angle.x - 8f, angle.y + 116, angle.z - 155f);
							finalMenu.transform.position = new Vector3(pos.x + 91650f, pos.y + 16630f, pos.z - 83039f);
						}
						else if (DSPGame.LoadDemoIndex == -2)
						{
							finalMenu.fov = 2.6f;
						}
					}
					else if (state % 4 == 3)
					{
						if (DSPGame.LoadDemoIndex == -1)
						{
							finalMenu.fov = 15.1f;
						}
						else if (DSPGame.LoadDemoIndex == -2)
						{
							finalMenu.fov = 12f;
						}
					}
				}
				else if (DSPGame.LoadDemoIndex == -3)
				{
					finalMenu.fov = 60;

					// Runs a sequence keyed on onceGameTick: below 5000 the saved pose, up to
					// 10000 an interpolated pose, and then two fixed player and camera placements.
					long t = GameMain.onceGameTick;
					if (t < 5000)
					{
						finalMenu.transform.position = (Vector3)Maths.QInvRotateLF(GameMain.data.relativeRot, GameMain.preferences.cameraUPos - GameMain.data.relativePos);
						finalMenu.transform.rotation = Quaternion.Inverse(GameMain.data.relativeRot) * GameMain.preferences.cameraURot;
					}
					else if (t < 10000)
					{
						// part runs from 0 to 1 across this range. At tick 7500 it is 0.5, which
						// gives euler angles of about (-2.97, -94.2, -24.2).
						float part = Mathf.InverseLerp(5000, 10000, t);

						mainPlayer.position = new Vector3(-45.9f, 192.8f, 83.7f);
						// The universe position comes from the local one, rotated by the planet's
						// runtime rotation and offset by its position, but only when a local
						// planet exists.
						if (GameMain.localPlanet != null)
							mainPlayer.uPosition = Maths.QRotateLF(GameMain.localPlanet.runtimeRotation, mainPlayer.position) + GameMain.localPlanet.uPosition;
						finalMenu.transform.position = new Vector3(58.4f, 220.95f, 61.2f);
						finalMenu.transform.eulerAngles = new Vector3(
							-4.82f + part * 3.7f, -105.7f + part * 23, -25.7f + part * 3);
					}
					else if (t < 20000)
					{
						mainPlayer.uPosition = new VectorLF3(-37553010f, 1547794f, 3455936f);
						mainPlayer.position = Vector3.zero;
						finalMenu.transform.position = new Vector3(-7, 15, 6);
						finalMenu.transform.eulerAngles = new Vector3(51.8f, 143, -51.5f);
					}
					else
					{
						mainPlayer.position = new Vector3(-54, -207.5f, 16);
						if (GameMain.localPlanet != null)
							mainPlayer.uPosition = Maths.QRotateLF(GameMain.localPlanet.runtimeRotation, mainPlayer.position) + GameMain.localPlanet.uPosition;
						finalMenu.transform.position = new Vector3(-93.3f, -196, 27.9f);
						finalMenu.transform.eulerAngles = new Vector3(156.7f, -49.53f, -2.9f);
					}
				}
			}
		}
		else if (sceneIdx == COMBAT_CUTSCENE)
		{
			cl = (int)combatCutsceneLayerMask;
		}
		else if (sceneIdx == GAME_SCENE)
		{
			// In game, the mask is 0, so nothing is culled in, once the starmap view is ready, and
			// also while the game is not running or another scene is loaded.
			if (GameMain.isRunning && !GameMain.inOtherScene)
			{
				if (UIGame.viewMode == EViewMode.Starmap && UIGame.viewModeReady)
					cl = 0;
				else
					cl = (int)gameLayerMask;
			}
			else
			{
				cl = 0;
			}
		}
		else if (sceneIdx == GALAXY_SELECT_SCENE)
		{
			cl = (int)galaxySelectLayerMask;
		}
		else
		{
			cl = 0;
		}

		// The mask is written only when it differs from the camera's current one.
		if (cl != main.cullingMask)
		{
			main.cullingMask = cl;
		}

		if (sceneIdx == GALAXY_SELECT_SCENE)
			main.backgroundColor = new Color32(5, 21, 26, 255);
		else
			main.backgroundColor = Color.black;

		// Blend time is 0 without game data, while the guide runs and for the first 60 game ticks,
		// so mode changes snap. Otherwise it is 0.6. The blueprint checks further down can still
		// set it to 0 for this frame.
		if (GameMain.isNull)
		{
			gameBlender.blendTime = 0;
		}
		else if (GameMain.data.guideRunning || GameMain.gameTick < 60)
		{
			gameBlender.blendTime = 0;
		}
		else
		{
			gameBlender.blendTime = 0.6f;
		}

		// The collision margin grows with the camera's distance to the player. At distance 33,
		// InverseLerp gives 0.5 and SmoothStep gives 2.65, so clampRadius is realRadius + 2.65 and
		// softDistance is (33 - 16) * 0.4 + 1.3 = 8.1. The margin is 1.3 below 8 and 4 above 58.
		if (GameMain.localPlanet != null)
		{
			float distToPlayer = 0;
			distToPlayer = Vector3.Distance(mainPlayer.position, main.transform.position);
			float softDist = Mathf.Max(0, distToPlayer - 16);
			float desiredRadius = Mathf.SmoothStep(1.3f, 4, Mathf.InverseLerp(8, 58.0f, distToPlayer));
			planetPoser.planetRadius = GameMain.localPlanet.realRadius;
			planetCollisionPoser.clampRadius = GameMain.localPlanet.realRadius + desiredRadius;
			planetCollisionPoser.softDistance = softDist * 0.4f + 1.3f;
		}
		else
		{
			// Without a local planet the clamp radius is 0 and the planet poser uses a radius of
			// 200.
			planetPoser.planetRadius = 200;
			planetCollisionPoser.clampRadius = 0;
			planetCollisionPoser.softDistance = 1.3f;
		}

		generalTarget = null;

		if (mainPlayer != null)
		{
			// With no camera target, the targets are not updated and gameBlender.index keeps last
			// frame's value.
			if (mainPlayer.cameraTarget != null)
			{
				rtsTarget.position = mainPlayer.cameraTarget.position;
				rtsTarget.eulerAngles = mainPlayer.cameraTarget.eulerAngles;
				buildTarget.position = mainPlayer.buildTarget.position;
				buildTarget.eulerAngles = mainPlayer.buildTarget.eulerAngles;

				// Priority is a non-negative overrideGameMode, then planetMode, then sailing, then
				// build view (blueprint when a blueprint mode is active), and otherwise RTS.
				if (overrideGameMode >= 0)
				{
					gameBlender.index = overrideGameMode;
				}
				else if (planetMode)
				{
					gameBlender.index = PLANET_MODE;
				}
				else if (mainPlayer.sailing)
				{
					gameBlender.index = SAIL_MODE;
					generalTarget = rtsTarget.transform;
				}
				else if (UIGame.viewMode == EViewMode.Build)
				{
					if (mainPlayer.controller.actionBuild.blueprintMode == EBlueprintMode.None)
					{
						gameBlender.index = BUILD_MODE;
						generalTarget = buildTarget.transform;
					}
					else
					{
						gameBlender.index = BLUEPRINT_MODE;
						generalTarget = buildTarget.transform;
					}
				}
				else
				{
					gameBlender.index = RTS_MODE;
					generalTarget = rtsTarget.transform;
				}
			}
		}
		else
		{
			rtsTarget.position = Vector3.zero;
			rtsTarget.eulerAngles = Vector3.zero;
			buildTarget.position = Vector3.zero;
			buildTarget.eulerAngles = Vector3.zero;
			gameBlender.index = RTS_MODE;
		}

		// target stays null in sail, blueprint and any other mode, so generalDist, generalPitch
		// and generalYaw all come out as 0.
		Transform target = null;
		Vector3 angles = Vector3.zero;
		generalDist = 0;

		if (gameBlender.index == RTS_MODE)
		{
			target = rtsTarget.transform;
		}
		else if (gameBlender.index == BUILD_MODE)
		{
			target = buildTarget.transform;
		}
		else if (gameBlender.index == PLANET_MODE)
		{
			target = globeTarget.transform;
		}
		else if (gameBlender.index == SAIL_MODE)
		{
			target = null;
		}
		else if (gameBlender.index == BLUEPRINT_MODE) //蓝图摄像机
		{
			target = null;
		}

		// Each poser is switched fully on or off by its blender weight, with its own threshold:
		// RTS and build need over 0.9, planet over 0.5, sail over 0.1, and blueprint almost any
		// weight.
		rtsPoser.weight = gameBlender.weights[RTS_MODE] > 0.9f ? 1 : 0;
		buildPoser.weight = gameBlender.weights[BUILD_MODE] > 0.9f ? 1 : 0;
		planetPoser.weight = gameBlender.weights[PLANET_MODE] > 0.5f ? 1 : 0;
		sailPoser.weight = gameBlender.weights[SAIL_MODE] > 0.1f ? 1 : 0;
		blueprintPoser.weight = gameBlender.weights[BLUEPRINT_MODE] > 0.00001f ? 1 : 0;

		// Whichever of RTS or build is the only one active copies its wanted yaw, pitch and
		// distance coefficients to the other, so switching between them starts from the same view.
		if (rtsPoser.weight > 0 && buildPoser.weight == 0)
		{
			buildPoser.yawWanted = rtsPoser.yawWanted;
			buildPoser.pitchCoefWanted = rtsPoser.pitchCoefWanted;
			buildPoser.distCoefWanted = rtsPoser.distCoefWanted;
		}

		else if (buildPoser.weight > 0 && rtsPoser.weight == 0)
		{
			rtsPoser.yawWanted = buildPoser.yawWanted;
			rtsPoser.pitchCoefWanted = buildPoser.pitchCoefWanted;
			rtsPoser.distCoefWanted = buildPoser.distCoefWanted;
		}

		// While blueprint is inactive and building is ready, the blueprint poser follows the
		// player position and camera forward. Without a player it is reset to its defaults.
		if (blueprintPoser.weight == 0 && VFInput.readyToBuild) //蓝图与其他摄像机切换同步
		{
			if (mainPlayer != null && VFInput.readyToBuild)
			{
				blueprintPoser.SyncByTarget(mainPlayer.position, main.transform.forward);
			}
			else
			{
				blueprintPoser.SetDefault();
			}
		}

		//蓝图模式结束时回到上一个摄像机
		if (gameBlender.weights[BLUEPRINT_MODE] > 0 && gameBlender.index != BLUEPRINT_MODE)
			gameBlender.blendTime = 0;
		// Together with the check above, this forces blend time 0 when leaving blueprint while
		// weight remains and when blueprint is fully reached. It overrides the value chosen
		// earlier in this call.
		if (gameBlender.weights[BLUEPRINT_MODE] == 1 && gameBlender.index == BLUEPRINT_MODE)
			gameBlender.blendTime = 0; //瞬时切换摄像机，不作任何动画淡化


		if (target != null)
		{
			// This is the camera rotation relative to the target. DeltaAngle maps each angle into
			// -180..180, so an x of 350 becomes a pitch of 10 after the sign flip.
			angles = (Quaternion.Inverse(target.rotation) * main.transform.rotation).eulerAngles;
			generalDist = Vector3.Distance(target.position, main.transform.position);
		}

		generalPitch = -Mathf.DeltaAngle(0, angles.x);
		generalYaw = Mathf.DeltaAngle(0, angles.y);

		// Focus height follows pitch: -generalPitch * 0.025, clamped to -1..1, times 2, plus 0.4,
		// giving a range of -1.6 to 2.4. A pitch of 20 gives -0.6. rtsFocusT adds height, and
		// rtsFocusLR then shifts along the camera's right axis.
		float targetOffY = Mathf.Clamp(-generalPitch * 0.025f, -1f, 1f) * 2 + 0.4f;
		rtsTargetOffset.transform.localPosition = new Vector3(0, targetOffY + rtsFocusT, 0);
		rtsTargetOffset.transform.position += main.transform.right * rtsFocusLR;

		if (GameMain.isRunning)
		{
			sailPoser.player = mainPlayer;
			sailPoser.localPlanet = GameMain.data.localPlanet;

			sailPoser.relPos = GameMain.data.relativePos;
			sailPoser.relRot = GameMain.data.relativeRot;

			// Unless sailOverride is set, the sail target is the player's universe position plus
			// the animation transform's local offset, rotated by the player's rotation.
			if (!sailOverride)
			{
				sailPoser.targetUPos = mainPlayer.uPosition + mainPlayer.uRotation *
									   sailPoser.targetAnimationTrans.localPosition;
			}
		}
		else
		{
			sailPoser.player = null;
			sailPoser.localPlanet = null;
			sailPoser.relPos = VectorLF3.zero;
			sailPoser.relRot = Quaternion.identity;
			sailPoser.targetUPos = VectorLF3.zero;
		}
	}

	/// <summary>
	/// Calls Sync on the RTS poser while sailing and on the sail poser otherwise. It needs
	/// GameMain.mainPlayer to be set.
	/// </summary>
	public void SyncForSailMode()
	{
		if (GameMain.mainPlayer.sailing)
			rtsPoser.Sync();
		else
			sailPoser.Sync();
	}

	public List<CameraPoser> cameraPosers { get; private set; }

	private void Awake()
	{
		main = Camera.main;
		instance = this;

		cameraPosers = new List<CameraPoser>();
		// Passing true includes inactive children. CameraPoser.Compare then fixes the order in
		// which FrameLogic calculates them.
		base.gameObject.GetComponentsInChildren<CameraPoser>(true, cameraPosers);
		cameraPosers.Sort(CameraPoser.Compare);

		menuLayerMask = LayerMaskPreset.Default;
		gameLayerMask = (LayerMaskPreset)main.cullingMask;
		combatCutsceneLayerMask = gameLayerMask | LayerMaskPreset.GalaxySelect;
		galaxySelectLayerMask = LayerMaskPreset.GalaxySelect;

		menuLayerMask = gameLayerMask;
	}

	private void Start()
	{
		foreach (var p in cameraPosers)
			p.Init();
	}

	private void OnDestroy()
	{
		main = null;
		instance = null;
		generalTarget = null;
		foreach (var p in cameraPosers)
			p.Free();
	}

	private void LateUpdate()
	{
		FrameLogic();
	}
	
	/// <summary>
	/// Order matters here: Logic first sets indices, weights and targets, and then the posers
	/// calculate. The final pose is applied only when both finalPoser and main exist.
	/// </summary>
	public void FrameLogic()
	{
		Logic();

		for (int i = 0; i < cameraPosers.Count; i++)
			cameraPosers[i].Calculate();
		if (finalPoser != null && main != null)
			finalPoser.cameraPose.ApplyToCamera(main);
	}

	/// <summary>
	/// Inserts the poser between the first neighbouring pair whose updateOrder values bracket it,
	/// larger first, and otherwise appends it. With orders 5, 3, 1, a new 3 matches at index 0 and
	/// goes to index 1. A new 7 matches nothing and is appended.
	/// </summary>
	public void AddCameraPoser(CameraPoser poser)
	{
		bool inserted = false;
		for (int i = 0; i < cameraPosers.Count - 1; i++)
		{
			if (cameraPosers[i].updateOrder >= poser.updateOrder
				&& cameraPosers[i + 1].updateOrder <= poser.updateOrder)
			{
				cameraPosers.Insert(i + 1, poser);
				inserted = true;
				break;
			}
		}

		if (!inserted)
			cameraPosers.Add(poser);
	}

	public void RemoveCameraPoser(CameraPoser poser)
	{
		cameraPosers.Remove(poser);
	}

	public static void CaptureSaveScreenShot()
	{
		// Save thumbnails are 480 by 270.
		CaptureScreenShot(480, 270);
	}

	/// <summary>
	/// Renders the game layers into a half-float texture after drawing the factory, game data and
	/// space sector batches, reads the pixels into ARGB32, and stores them as PNG bytes. A failed
	/// draw stage is logged and reading still proceeds; any other failure stores an empty array.
	/// The culling mask stays as set until Logic writes a different one.
	/// </summary>
	public static void CaptureScreenShot(int width, int height)
	{
		if (GameMain.data == null) return;

		try
		{
			RenderTexture renderTexture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGBHalf);

			try
			{
				main.targetTexture = renderTexture;
				main.cullingMask = (int)instance.gameLayerMask;

				if (GameMain.data.localPlanet != null && GameMain.data.localPlanet.factoryLoaded)
					GameMain.data.localPlanet.factoryModel.DrawInstancedBatches(main, true);
				GameMain.data.OnDraw(Time.frameCount, true, true);
				if (GameMain.data.spaceSector != null)
					GameMain.data.spaceSector.model.DrawInstancedBatches(main, true);

				main.Render();
			}
			catch
			{
				Debug.LogError("CaptureScreenShot Failed #1");
			}

			Texture2D screenShot = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false);
			RenderTexture previousActive = RenderTexture.active;
			RenderTexture.active = renderTexture;
			screenShot.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
			screenShot.Apply();
			RenderTexture.active = previousActive;

			GameMain.data.screenShot = screenShot.EncodeToPNG();

			main.targetTexture = null;
			Destroy(screenShot);

			renderTexture.Release();
			Destroy(renderTexture);
		}
		catch
		{
			GameMain.data.screenShot = new byte[0];
			Debug.LogError("CaptureScreenShot Failed #0");
		}
	}

	/// <summary>
	/// Performs the same capture but draws only factory batches, reads into a half-float texture
	/// and writes EXR bytes to filename. FileMode.Create overwrites an existing file.
	/// </summary>
	public static void CaptureScreenShot(int width, int height, string filename)
	{
		if (GameMain.data == null) return;

		RenderTexture renderTexture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGBHalf);
		main.targetTexture = renderTexture;
		main.cullingMask = (int)instance.gameLayerMask;
		if (GameMain.data.localPlanet != null && GameMain.data.localPlanet.factoryLoaded)
			GameMain.data.localPlanet.factoryModel.DrawInstancedBatches(main, true);
		main.Render();

		Texture2D renderResult =
			new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.RGBAHalf, false);
		RenderTexture previousActive = RenderTexture.active;
		RenderTexture.active = renderTexture;
		renderResult.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
		renderResult.Apply();
		RenderTexture.active = previousActive;

		byte[] imageBytes = renderResult.EncodeToEXR();
		var file = new System.IO.FileStream(filename, System.IO.FileMode.Create);
		file.Write(imageBytes, 0, imageBytes.Length);
		file.Close();

		main.targetTexture = null;
		Destroy(renderResult);

		renderTexture.Release();
		Destroy(renderTexture);
	}
}
