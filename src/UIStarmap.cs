/*
 * Shows the star map: a camera renders the galaxy into a render texture the size of the screen,
 * which a RawImage on a fading canvas displays, with marker UIs for stars, planets and hives
 * placed over it. Star markers are built once per galaxy in _OnInit. Planet and hive markers exist
 * only for the star system in viewStarSystem and are swapped through pools whenever SetViewStar
 * changes it. Each frame, _OnUpdate eases the view pivot, finds the hovered body, rebuilds the
 * cursor tooltip and steps the canvas fade, and _OnLateUpdate places the player marker, grid and
 * orientation gizmo. Scene positions are universe offsets from the view pivot multiplied by
 * kScaleFactor, and the pivot itself is stored relative to whichever planet, star or player
 * anchors the view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIStarmap : ManualBehaviour
{
	[SerializeField]
	public UIStarmapPlanet planetUIPrefab;

	[SerializeField]
	public UIStarmapStar starUIPrefab;

	[SerializeField]
	public UIStarmapDFHive dfHiveUIPrefab;

	[SerializeField]
	public GameObject starmapObjectGroup;

	[SerializeField]
	public GameObject starmapScreenUI;

	[SerializeField]
	public Camera screenCamera;

	[SerializeField]
	public StarmapCamera screenCameraController;

	[SerializeField]
	public Camera gizmoCamera;

	[SerializeField]
	public Material[] gizmoMats;

	[SerializeField]
	public Transform gizmoTransform;

	[SerializeField]
	public Renderer starmapBaseGrid;

	[SerializeField]
	public CanvasGroup screenCanvas;

	[SerializeField]
	public RawImage screenImage;

	[SerializeField]
	public UIButton northButton;

	[SerializeField]
	public UIButton lockNorthButton;

	[SerializeField]
	public UIButton lockRotationButton;

	[SerializeField]
	public UIButton lockPositionButton;

	[SerializeField]
	public Transform playerTrack;

	[SerializeField]
	public Text playerNameText;

	[SerializeField]
	public RectTransform cursorViewTrans;

	[SerializeField]
	public Text cursorViewText;

	[SerializeField]
	public GameObject cursorFunctionGroup;

	[SerializeField]
	public UIButton cursorFunctionButton1;

	[SerializeField]
	public UIButton cursorFunctionButton2;

	[SerializeField]
	public UIButton cursorFunctionButton3;

	[SerializeField]
	public RectTransform cursorFunctionIcon1;

	[SerializeField]
	public Text cursorFunctionText1;

	[SerializeField]
	public RectTransform cursorRightDeco;

	[SerializeField]
	public UIButton fastTravelButton;

	[SerializeField]
	public CanvasGroup fastTravelTip;

	[SerializeField]
	public Image fastTravelRightClickCircle;

	[SerializeField]
	public Text fastTravelRightClickTip;

	/// <summary>
	/// Marker whose text the cursor tooltip holds now. UpdateCursorView rebuilds the text only when
	/// the marker differs from this one, so clearing it here every 15 frames and on close makes
	/// distances and times refresh.
	/// </summary>
	private object cursorViewDisplayObject;

	/// <summary>
	/// Freed planet markers kept for reuse by SetViewStar, taken from the end of the list. Only
	/// DestroyAllStarUIs destroys them.
	/// </summary>
	private List<UIStarmapPlanet> planetUIPool;

	private List<UIStarmapDFHive> dfHiveUIPool;

	/// <summary>
	/// One marker per galaxy star, at the same index as galaxy.stars, created in CreateAllStarUIs.
	/// </summary>
	[NonSerialized]
	public UIStarmapStar[] starUIs;

	/// <summary>
	/// Markers for the planets of viewStarSystem, one per planet. Null while no system is viewed.
	/// </summary>
	[NonSerialized]
	public UIStarmapPlanet[] planetUIs;

	/// <summary>
	/// Markers for the hives of viewStarSystem. Null when no system is viewed or the viewed star
	/// has no hive.
	/// </summary>
	[NonSerialized]
	public UIStarmapDFHive[] dfHiveUIs;

	private GalaxyData galaxy;

	private SpaceSector spaceSector;

	/// <summary>
	/// Set each frame by a ray test against the gizmo sphere. OnNorthButtonClick acts only while it
	/// is true.
	/// </summary>
	private bool mouseOnGizmo;

	/// <summary>
	/// Seconds the player has been fast travelling, reset to 0 otherwise. The travel tip fades in
	/// once it passes 0.3.
	/// </summary>
	public float fastTravelTime;

	[NonSerialized]
	public UIStarmapStar mouseHoverStar;

	[NonSerialized]
	public UIStarmapPlanet mouseHoverPlanet;

	/// <summary>
	/// Body picked by the last click. Every handler that sets one of the two focus fields clears
	/// the other, so at most one is non-null.
	/// </summary>
	[NonSerialized]
	public UIStarmapStar focusStar;

	[NonSerialized]
	public UIStarmapPlanet focusPlanet;

	/// <summary>
	/// Current camera pivot, kept local to the anchor body. _OnUpdate moves it toward
	/// viewTargetLPosWanted each frame.
	/// </summary>
	[NonSerialized]
	public VectorLF3 viewTargetLPos;

	[NonSerialized]
	public VectorLF3 viewTargetLPosWanted;

	/// <summary>
	/// Current pivot rotation. It is planet-local only while lockRotation is on and viewPlanet is
	/// set, and universe-space otherwise.
	/// </summary>
	[NonSerialized]
	public Quaternion viewTargetLRot;

	[NonSerialized]
	public Quaternion viewTargetLRotWanted;

	/// <summary>
	/// Anchors for the pivot. The conversion properties check viewPlanet first, then viewStar, then
	/// viewPlayer, and treat the pivot as a universe position when all three are null.
	/// </summary>
	[NonSerialized]
	public PlanetData viewPlanet;

	[NonSerialized]
	public StarData viewStar;

	[NonSerialized]
	public Player viewPlayer;

	[NonSerialized]
	public bool lockRotation;

	[NonSerialized]
	public bool lockNorth;

	/// <summary>
	/// Copy of viewTargetUPos taken in each _OnUpdate, so the pivot can be read without an
	/// instance.
	/// </summary>
	public static VectorLF3 viewTargetStatic;

	/// <summary>
	/// Universe units to scene units. For example, a body 8000 universe units from the pivot is
	/// drawn 2 scene units away (8000 × 0.00025).
	/// </summary>
	public const double kScaleFactor = 0.00025;

	/// <summary>
	/// Fade goal: 1 after _OnOpen, 0 after FadeOut. The canvas alpha moves toward it, and reaching
	/// 0 with this at 0 closes the map.
	/// </summary>
	private float targetAlpha;

	/// <summary>
	/// Seconds spent fully opened since the last open or close, counted in _OnLateUpdate.
	/// </summary>
	public float modeEnterTime;

	/// <summary>
	/// Static flag raised while switching to the galaxy-wide view. It freezes hover picking, hides
	/// the player marker and keeps the gizmo camera off.
	/// </summary>
	public static bool isChangingToMilkyWay;

	/// <summary>
	/// Set by the click handlers so the next UpdateCursorView rebuilds the text even for the same
	/// marker. That call clears it again.
	/// </summary>
	private bool forceUpdateCursorView;

	/// <summary>
	/// True while a sandbox right-click hold is in progress and has not been cancelled.
	/// </summary>
	public bool fastTravelRightPressing;

	private VectorLF3 fastTravelRightTarget;

	private StarData fastTravelRightTargetStar;

	private PlanetData fastTravelRightTargetPlanet;

	/// <summary>
	/// Seconds accumulated over map updates, reset on close. It is the clock for the 0.3 s
	/// double-click test.
	/// </summary>
	private double _managedTime;

	private double _lastClickTime;

	/// <summary>
	/// Rate that _OnUpdate passes to Lerp.Tween when easing the pivot position and rotation.
	/// </summary>
	public float viewDamp = 15f;

	private Vector3 fastTravelRightDownMousePos = Vector3.zero;

	/// <summary>
	/// Right-hold timer. A press sets it to -0.25, and it counts up while the button is held. The
	/// circle shows above 0, travel fires above 1.5, and FadeOut is refused while it is above -0.2.
	/// The default and reset values are both at or below -0.2, so they leave FadeOut usable.
	/// </summary>
	public float fastTravelRightDownTime = -0.3f;

	/// <summary>
	/// Star system whose planets and hives have markers. It is written by SetViewStar and nulled by
	/// the recycle methods.
	/// </summary>
	public StarData viewStarSystem { get; private set; }

	/// <summary>
	/// Pivot in universe coordinates. With a planet anchor the local offset is rotated by the
	/// planet's runtime rotation, so the pivot turns with the planet. With a star or player anchor
	/// it is a plain offset. The setter applies the inverse conversion, so a get returns what was
	/// set.
	/// </summary>
	public VectorLF3 viewTargetUPos
	{
		get
		{
			if (viewPlanet != null)
			{
				return viewPlanet.uPosition + Maths.QRotateLF(viewPlanet.runtimeRotation, viewTargetLPos);
			}
			if (viewStar != null)
			{
				return viewStar.uPosition + viewTargetLPos;
			}
			if (viewPlayer != null)
			{
				return viewPlayer.uPosition + viewTargetLPos;
			}
			return viewTargetLPos;
		}
		set
		{
			if (viewPlanet != null)
			{
				viewTargetLPos = Maths.QInvRotateLF(viewPlanet.runtimeRotation, value - viewPlanet.uPosition);
				return;
			}
			if (viewStar != null)
			{
				viewTargetLPos = value - viewStar.uPosition;
				return;
			}
			if (viewPlayer != null)
			{
				viewTargetLPos = value - viewPlayer.uPosition;
				return;
			}
			viewTargetLPos = value;
		}
	}

	/// <summary>
	/// Pivot rotation in universe space. It composes with the planet rotation only while rotation
	/// is locked to a viewed planet, and passes through unchanged otherwise.
	/// </summary>
	public Quaternion viewTargetURot
	{
		get
		{
			if (lockRotation && viewPlanet != null)
			{
				return viewPlanet.runtimeRotation * viewTargetLRot;
			}
			return viewTargetLRot;
		}
		set
		{
			if (lockRotation && viewPlanet != null)
			{
				viewTargetLRot = Quaternion.Inverse(viewPlanet.runtimeRotation) * value;
				return;
			}
			viewTargetLRot = value;
		}
	}

	/// <summary>
	/// Same anchor conversion as viewTargetUPos, applied to the target position that the current
	/// pivot eases toward.
	/// </summary>
	public VectorLF3 viewTargetUPosWanted
	{
		get
		{
			if (viewPlanet != null)
			{
				return viewPlanet.uPosition + Maths.QRotateLF(viewPlanet.runtimeRotation, viewTargetLPosWanted);
			}
			if (viewStar != null)
			{
				return viewStar.uPosition + viewTargetLPosWanted;
			}
			if (viewPlayer != null)
			{
				return viewPlayer.uPosition + viewTargetLPosWanted;
			}
			return viewTargetLPosWanted;
		}
		set
		{
			if (viewPlanet != null)
			{
				viewTargetLPosWanted = Maths.QInvRotateLF(viewPlanet.runtimeRotation, value - viewPlanet.uPosition);
				return;
			}
			if (viewStar != null)
			{
				viewTargetLPosWanted = value - viewStar.uPosition;
				return;
			}
			if (viewPlayer != null)
			{
				viewTargetLPosWanted = value - viewPlayer.uPosition;
				return;
			}
			viewTargetLPosWanted = value;
		}
	}

	/// <summary>
	/// Same conversion as viewTargetURot, applied to the wanted rotation.
	/// </summary>
	public Quaternion viewTargetURotWanted
	{
		get
		{
			if (lockRotation && viewPlanet != null)
			{
				return viewPlanet.runtimeRotation * viewTargetLRotWanted;
			}
			return viewTargetLRotWanted;
		}
		set
		{
			if (lockRotation && viewPlanet != null)
			{
				viewTargetLRotWanted = Quaternion.Inverse(viewPlanet.runtimeRotation) * value;
				return;
			}
			viewTargetLRotWanted = value;
		}
	}

	/// <summary>
	/// The camera's local position is a scaled offset from the pivot, so dividing by kScaleFactor
	/// and adding the pivot gives universe coordinates. For example, a local z of -2 puts the
	/// camera 8000 units behind the pivot.
	/// </summary>
	public VectorLF3 screenCameraUPos => (VectorLF3)screenCameraController.transform.localPosition / kScaleFactor + viewTargetUPos;

	/// <summary>
	/// True whenever any anchor is set. _OnUpdate uses it to enable the lock buttons.
	/// </summary>
	public bool lockPosition => viewPlanet != null || viewStar != null || viewPlayer != null;

	public RenderTexture starmapRT { get; private set; }

	/// <summary>
	/// Requires the fade to be complete. isNearlyFullOpened accepts half alpha instead.
	/// </summary>
	public bool isFullOpened => active && (double)targetAlpha >= 1.0 && (double)screenCanvas.alpha >= 1.0;

	public bool isNearlyFullOpened => active && (double)targetAlpha >= 1.0 && (double)screenCanvas.alpha >= 0.5;

	/// <summary>
	/// Builds the render texture at creation, so the camera has a target before the first open.
	/// </summary>
	protected override void _OnCreate()
	{
		galaxy = null;
		spaceSector = null;
		CheckOrCreateRTex();
	}

	protected override void _OnDestroy()
	{
		galaxy = null;
		spaceSector = null;
		ReleaseRTex();
	}

	/// <summary>
	/// Init fails when the bound data is not GameData. Star markers are built now for the whole
	/// galaxy, while planet and hive markers wait for SetViewStar.
	/// </summary>
	protected override bool _OnInit()
	{
		galaxy = null;
		spaceSector = null;
		GameData gameData = data as GameData;
		if (gameData == null)
		{
			return false;
		}
		planetUIPool = new List<UIStarmapPlanet>(8);
		dfHiveUIPool = new List<UIStarmapDFHive>(4);
		galaxy = gameData.galaxy;
		spaceSector = gameData.spaceSector;
		starUIs = new UIStarmapStar[galaxy.starCount];
		viewStarSystem = null;
		planetUIs = null;
		dfHiveUIs = null;
		lockNorth = true;
		isChangingToMilkyWay = false;
		CreateAllStarUIs();
		GC.Collect();
		return true;
	}

	/// <summary>
	/// Destroys every marker, pooled ones included, before dropping the galaxy.
	/// </summary>
	protected override void _OnFree()
	{
		galaxy = null;
		DestroyAllStarUIs();
		GC.Collect();
	}

	/// <summary>
	/// Starts the canvas at alpha 0 and targets 1. At 5 per second the fade-in takes 0.2 s.
	/// </summary>
	protected override void _OnOpen()
	{
		for (int i = 0; i < starUIs.Length; i++)
		{
			starUIs[i]._Open();
		}
		starmapObjectGroup.SetActive(value: true);
		starmapScreenUI.SetActive(value: true);
		isChangingToMilkyWay = false;
		screenCanvas.alpha = 0f;
		targetAlpha = 1f;
		modeEnterTime = 0f;
		VFAudio.Create("common-popup-4", null, Vector3.zero, true, 2, -1, -1L);
		GameMain.data.starmapViewStar = viewStarSystem;
		GameMain.data.starmapViewPos = viewTargetUPos;
	}

	/// <summary>
	/// SetViewStar(null) goes first, so the current system's planet and hive markers return to the
	/// pools and its hive previews close before the star markers close.
	/// </summary>
	protected override void _OnClose()
	{
		SetViewStar(null);
		for (int i = 0; i < starUIs.Length; i++)
		{
			starUIs[i]._Close();
		}
		starmapObjectGroup.SetActive(value: false);
		screenCanvas.alpha = 0f;
		targetAlpha = 0f;
		modeEnterTime = 0f;
		cursorViewDisplayObject = null;
		_managedTime = 0.0;
		_lastClickTime = 0.0;
		focusPlanet = null;
		focusStar = null;
		isChangingToMilkyWay = false;
		GameMain.data.starmapViewStar = null;
		GameMain.data.starmapViewPos = VectorLF3.zero;
	}

	/// <summary>
	/// Hooks the three cursor buttons and the fast-travel button. _OnUnregEvent removes the same
	/// four handlers.
	/// </summary>
	protected override void _OnRegEvent()
	{
		cursorFunctionButton1.onClick += OnCursorFunction1Click;
		cursorFunctionButton2.onClick += OnCursorFunction2Click;
		cursorFunctionButton3.onClick += OnCursorFunction3Click;
		fastTravelButton.onClick += OnFastTravelButtonClick;
	}

	protected override void _OnUnregEvent()
	{
		cursorFunctionButton1.onClick -= OnCursorFunction1Click;
		cursorFunctionButton2.onClick -= OnCursorFunction2Click;
		cursorFunctionButton3.onClick -= OnCursorFunction3Click;
		fastTravelButton.onClick -= OnFastTravelButtonClick;
	}

	protected override void _OnUpdate()
	{
		_managedTime += Time.deltaTime;
		// Eases the stored local pivot, not the universe one, so an anchor that moves or rotates
		// carries the pivot along while it settles.
		viewTargetLPos = Lerp.Tween(viewTargetLPos, viewTargetLPosWanted, viewDamp);
		viewTargetLRot = Lerp.Tween(viewTargetLRot, viewTargetLRotWanted, viewDamp);
		MouseHoverCheck();
		for (int i = 0; i < starUIs.Length; i++)
		{
			starUIs[i]._Update();
		}
		if (planetUIs != null)
		{
			for (int j = 0; j < planetUIs.Length; j++)
			{
				planetUIs[j]._Update();
			}
		}
		// Hives with no structure or unit are closed and skip updating, but keep their slot in the
		// array. They reopen once they have content.
		if (dfHiveUIs != null)
		{
			int num = 0;
			while (num < dfHiveUIs.Length)
			{
				UIStarmapDFHive uIStarmapDFHive = dfHiveUIs[num];
				if (uIStarmapDFHive.hive.hasAnyStructureOrUnit)
				{
					uIStarmapDFHive._Open();
					uIStarmapDFHive._Update();
				}
				else
				{
					uIStarmapDFHive._Close();
				}
				int num2 = num + 1;
				num = num2;
			}
		}
		// Every 160 frames, rebuilds the render texture if the screen size has changed.
		if (Time.frameCount % 160 == 0)
		{
			CheckOrCreateRTex();
		}
		if (Time.frameCount % 15 == 0)
		{
			cursorViewDisplayObject = null;
		}
		// Steps alpha by 5 per second toward targetAlpha and clamps it to [0,1]. Input is accepted
		// only above 0.3, so a nearly faded map stops taking clicks.
		if (screenCanvas.alpha < targetAlpha)
		{
			screenCanvas.alpha += Time.deltaTime * 5f;
		}
		else if (screenCanvas.alpha > targetAlpha)
		{
			screenCanvas.alpha -= Time.deltaTime * 5f;
		}
		screenCanvas.alpha = Mathf.Clamp01(screenCanvas.alpha);
		screenCanvas.interactable = (screenCanvas.blocksRaycasts = screenCanvas.alpha > 0.3f);
		lockNorthButton.highlighted = lockNorth;
		lockRotationButton.highlighted = lockRotation;
		lockPositionButton.highlighted = lockPosition;
		// The lock buttons can be clicked only while a planet, star or player anchors the view.
		lockRotationButton.button.interactable = lockPosition;
		lockPositionButton.button.interactable = lockPosition;
		// The gizmo camera renders only when fully faded in, outside the galaxy-view switch, and
		// while the player is alive.
		gizmoCamera.enabled = !isChangingToMilkyWay && screenCanvas.alpha > 0.99f && GameMain.mainPlayer.isAlive;
		Ray ray = gizmoCamera.ViewportPointToRay(gizmoCamera.ScreenToViewportPoint(Input.mousePosition));
		// Casts the mouse ray (max 5 units) against a 0.6-radius sphere 0.65 above the gizmo. A
		// hit highlights every gizmo material and enables its tip.
		if (Phys.RayCastSphere(ray.origin, ray.direction, 5f, gizmoTransform.position + new Vector3(0f, 0.65f, 0f), 0.6f, out var _))
		{
			Material[] array = gizmoMats;
			for (int k = 0; k < array.Length; k++)
			{
				array[k].SetFloat("_Highlight", 1f);
			}
			mouseOnGizmo = true;
			northButton.tips.level = 1;
		}
		else
		{
			Material[] array = gizmoMats;
			for (int k = 0; k < array.Length; k++)
			{
				array[k].SetFloat("_Highlight", 0f);
			}
			mouseOnGizmo = false;
			northButton.tips.level = 3;
			northButton.CloseTip();
		}
		if (VFInput._straightenStarmap && !VFInput.inputing)
		{
			screenCameraController.SetNorth();
		}
		viewTargetStatic = viewTargetUPos;
		// Feeds the tip fade below. The tip fades in only after 0.3 s of continuous fast travel.
		if (GameMain.mainPlayer.controller.actionSail.fastTravelling)
		{
			fastTravelTime += Time.deltaTime;
		}
		else
		{
			fastTravelTime = 0f;
		}
		fastTravelTip.alpha = Lerp.Tween(fastTravelTip.alpha, (float)((fastTravelTime > 0.3f) ? 1 : 0), 20f);
		// Right-hold fast travel runs only in sandbox mode. Otherwise its progress circle is kept
		// hidden.
		if (GameMain.sandboxToolsEnabled)
		{
			SandboxRightClickFastTravelLogic();
		}
		else
		{
			fastTravelRightClickCircle.gameObject.SetActive(value: false);
		}
		// Finishes a FadeOut: the map closes only once alpha has actually reached 0.
		if (screenCanvas.alpha == 0f && targetAlpha <= 0f)
		{
			_Close();
		}
		// Publishes the viewed system and pivot each update, so game data follows the map.
		GameMain.data.starmapViewStar = viewStarSystem;
		GameMain.data.starmapViewPos = viewTargetUPos;
	}

	protected override void _OnLateUpdate()
	{
		for (int i = 0; i < starUIs.Length; i++)
		{
			starUIs[i]._LateUpdate();
		}
		if (planetUIs != null)
		{
			for (int j = 0; j < planetUIs.Length; j++)
			{
				planetUIs[j]._LateUpdate();
			}
		}
		if (dfHiveUIs != null)
		{
			for (int k = 0; k < dfHiveUIs.Length; k++)
			{
				dfHiveUIs[k]._LateUpdate();
			}
		}
		// After more than 6 s fully opened, registers the feature key, attempted once every 60
		// frames.
		if (isFullOpened)
		{
			modeEnterTime += Time.deltaTime;
			if (modeEnterTime > 6f && Time.frameCount % 60 == 0)
			{
				GameMain.history.RegFeatureKey(1000106);
			}
		}
		// Puts the player marker at the player's scaled offset from the pivot. Scaling it by
		// camera distance keeps its size on screen roughly constant.
		playerTrack.position = (Vector3)((GameMain.mainPlayer.uPosition - viewTargetUPos) * kScaleFactor);
		playerTrack.rotation = GameMain.mainPlayer.uRotation;
		if (isChangingToMilkyWay)
		{
			playerTrack.localScale = Vector3.zero;
		}
		else
		{
			playerTrack.localScale = Vector3.one * (screenCamera.transform.position - playerTrack.position).magnitude;
		}
		Vector2 rectPoint = Vector2.zero;
		// Without a projection, WorldPointIntoScreen leaves the point at (-3000,-3000) and the
		// label is hidden.
		bool flag = !isChangingToMilkyWay && WorldPointIntoScreen(playerTrack.position, out rectPoint);
		// Offsets the name label 35 to the right, or 35 to the left past x 600. It goes 19 down,
		// or 19 up below y -350. Rounding keeps the text pixel-aligned.
		rectPoint.x += ((rectPoint.x > 600f) ? (-35) : 35);
		rectPoint.y += ((rectPoint.y < -350f) ? 19 : (-19));
		rectPoint.x = Mathf.Round(rectPoint.x);
		rectPoint.y = Mathf.Round(rectPoint.y);
		playerNameText.rectTransform.anchoredPosition = rectPoint;
		playerNameText.gameObject.SetActive(flag);
		playerNameText.text = GameMain.mainPlayer.mecha.appearance.displayName;
		starmapBaseGrid.transform.position = (Vector3)(-viewTargetUPos * kScaleFactor);
		// Hides the grid under camera distance 15000 and ramps its alpha from 0 to 0.3 over
		// 15000–25000. For example, 20000 gives 0.5 × 0.3 = 0.15.
		if (screenCameraController.dist < 15000.0)
		{
			starmapBaseGrid.gameObject.SetActive(value: false);
		}
		else
		{
			starmapBaseGrid.gameObject.SetActive(value: true);
			float value = Mathf.Clamp01((float)(screenCameraController.dist - 15000.0) / 10000f) * 0.3f;
			starmapBaseGrid.material.SetFloat("_AlphaMultiplier", value);
		}
		// Copies the map camera's rotation and backs off 3 units along the view direction, so the
		// gizmo turns with the view.
		gizmoCamera.transform.localRotation = screenCamera.transform.localRotation;
		gizmoCamera.transform.localPosition = gizmoCamera.transform.forward * -3f + new Vector3(0f, 0.35f, 0f);
		// Gizmo viewport scale: heights under 900 scale down (720 → 0.8), exactly 2160 uses 2,
		// above 1280 uses height/1280 (1440 → 1.125), and 900–1280 stays 1.
		float num = 1f;
		if (Screen.height < 900)
		{
			num = (float)Screen.height / 900f;
		}
		else if (Screen.height == 2160)
		{
			num = 2f;
		}
		else if (Screen.height > 1280)
		{
			num = (float)Screen.height / 1280f;
		}
		// The 128×128 viewport, scaled, sits 176 from the right edge with its bottom at height −
		// 140, near the top-right corner.
		gizmoCamera.pixelRect = new Rect(Mathf.Round((float)Screen.width - 176f * num), Mathf.Round((float)Screen.height - 140f * num), Mathf.Round(128f * num), Mathf.Round(128f * num));
		if (viewStarSystem != null)
		{
			// Draws the viewed star's Dyson sphere here only when spheres are set to render on the
			// star map.
			DysonSphere dysonSphere = GameMain.data.dysonSpheres[viewStarSystem.index];
			if (dysonSphere != null && DysonSphere.renderPlace == ERenderPlace.Starmap)
			{
				dysonSphere.DrawModel();
			}
		}
		GameMain.data.starmapViewStar = viewStarSystem;
		GameMain.data.starmapViewPos = viewTargetUPos;
	}

	/// <summary>
	/// Picks at most one hovered star or planet, then refreshes the tooltip.
	/// </summary>
	private void MouseHoverCheck()
	{
		// During the galaxy-view switch the hover fields keep their last values and the tooltip is
		// not refreshed.
		if (isChangingToMilkyWay)
		{
			return;
		}
		mouseHoverPlanet = null;
		mouseHoverStar = null;
		// First tries a physics hit within 300 units on a single fixed layer, matching the hit
		// collider to a star object or planet renderer.
		Physics.Raycast(screenCamera.ScreenPointToRay(Input.mousePosition), out RaycastHit hitInfo, 300f, 1048576);
		GameObject x = ((hitInfo.collider != null) ? hitInfo.collider.gameObject : null);
		if (x != null)
		{
			for (int i = 0; i < starUIs.Length; i++)
			{
				if (starUIs[i].starObject.gameObject == x)
				{
					mouseHoverStar = starUIs[i];
					break;
				}
			}
			if (planetUIs != null)
			{
				for (int j = 0; j < planetUIs.Length; j++)
				{
					if (planetUIs[j].planetRenderer.gameObject == x)
					{
						mouseHoverPlanet = planetUIs[j];
						break;
					}
				}
			}
		}
		else
		{
			// With no collider hit, the nearest projected marker within a squared screen distance
			// of 600 (about 24.5 px) is picked. Points with depth under 0.1 are skipped.
			Vector3 mousePosition = Input.mousePosition;
			mousePosition.z = 0f;
			float num = 600f;
			for (int k = 0; k < starUIs.Length; k++)
			{
				Vector3 localPosition = starUIs[k].starObject.transform.localPosition;
				Vector3 vector = screenCamera.WorldToScreenPoint(localPosition);
				if (!(vector.z < 0.1f))
				{
					vector.z = 0f;
					float sqrMagnitude = (vector - mousePosition).sqrMagnitude;
					if (sqrMagnitude < num)
					{
						num = sqrMagnitude;
						mouseHoverStar = starUIs[k];
					}
				}
			}
			// Planets may be up to twice the best star's squared distance away, capped at 600, and
			// a winning planet clears the star. For example, a star at 100 lets a planet within
			// 200 take over.
			num *= 2f;
			if (num > 600f)
			{
				num = 600f;
			}
			if (planetUIs != null)
			{
				for (int j = 0; j < planetUIs.Length; j++)
				{
					Vector3 localPosition2 = planetUIs[j].planetRenderer.transform.localPosition;
					Vector3 vector2 = screenCamera.WorldToScreenPoint(localPosition2);
					if (!(vector2.z < 0.1f))
					{
						vector2.z = 0f;
						float sqrMagnitude2 = (vector2 - mousePosition).sqrMagnitude;
						if (sqrMagnitude2 < num)
						{
							num = sqrMagnitude2;
							mouseHoverPlanet = planetUIs[j];
							mouseHoverStar = null;
						}
					}
				}
			}
		}
		UpdateCursorView();
	}

	/// <summary>
	/// Chooses the body for the tooltip, fills the function buttons for a focused body, and
	/// rebuilds the tooltip text only when its marker changes or a rebuild is forced.
	/// </summary>
	private void UpdateCursorView()
	{
		bool flag = false;
		UIStarmapPlanet uIStarmapPlanet = mouseHoverPlanet;
		UIStarmapStar uIStarmapStar = mouseHoverStar;
		// A focused planet overrides hover, so its tooltip stays up wherever the mouse goes.
		if (focusPlanet != null)
		{
			Player mainPlayer = GameMain.mainPlayer;
			uIStarmapPlanet = focusPlanet;
			uIStarmapStar = null;
			cursorFunctionGroup.SetActive(value: true);
			// Fast travel is offered only in sandbox mode, for a planet the player is not on, and
			// while not warping.
			bool active = GameMain.sandboxToolsEnabled && mainPlayer.planetId != focusPlanet.planet.id && !mainPlayer.warping;
			fastTravelButton.gameObject.SetActive(active);
			EPin planetPin = GameMain.history.GetPlanetPin(focusPlanet.planet.id);
			RectTransform rectTransform = cursorFunctionIcon1;
			float x = 0f;
			float y = 0f;
			int z;
			// Pin state sets the icon's turn: Hide 90°, Show -90°, otherwise 0°. It also picks the
			// matching label key.
			switch (planetPin)
			{
			default:
				z = 0;
				break;
			case EPin.Hide:
				z = 90;
				break;
			case EPin.Show:
				z = -90;
				break;
			}
			rectTransform.localEulerAngles = new Vector3(x, y, z);
			cursorFunctionText1.text = Localization.Translate(planetPin switch
			{
				EPin.Hide => "天体隐藏标签", 
				EPin.Show => "天体显示标签", 
				_ => "天体自动标签", 
			});
			fastTravelButton.button.interactable = (!mainPlayer.fastTravelling && mainPlayer.isAlive);
		}
		else if (focusStar != null)
		{
			uIStarmapPlanet = null;
			uIStarmapStar = focusStar;
			cursorFunctionGroup.SetActive(value: true);
			fastTravelButton.gameObject.SetActive(value: false);
			EPin starPin = GameMain.history.GetStarPin(focusStar.star.id);
			RectTransform rectTransform2 = cursorFunctionIcon1;
			float x2 = 0f;
			float y2 = 0f;
			int z2;
			switch (starPin)
			{
			default:
				z2 = 0;
				break;
			case EPin.Hide:
				z2 = 90;
				break;
			case EPin.Show:
				z2 = -90;
				break;
			}
			rectTransform2.localEulerAngles = new Vector3(x2, y2, z2);
			cursorFunctionText1.text = Localization.Translate(starPin switch
			{
				EPin.Hide => "天体隐藏标签", 
				EPin.Show => "天体显示标签", 
				_ => "天体自动标签", 
			});
		}
		else
		{
			cursorFunctionGroup.SetActive(value: false);
			fastTravelButton.gameObject.SetActive(value: false);
		}
		// When both a planet and a star are candidates, the planet's tooltip wins.
		if (uIStarmapPlanet != null)
		{
			uIStarmapStar = null;
		}
		if (uIStarmapPlanet != null && uIStarmapPlanet.projected)
		{
			flag = true;
			cursorViewTrans.anchoredPosition = uIStarmapPlanet.projectedCoord;
			// The stored object is compared as a Unity object reference. An unchanged marker keeps
			// its old text until the 15-frame clear or a click forces a rebuild.
			if ((UnityEngine.Object)cursorViewDisplayObject != uIStarmapPlanet || forceUpdateCursorView)
			{
				string text = "";
				string text2 = "";
				string text3 = "";
				PlanetData planet = uIStarmapPlanet.planet;
				string text4 = "";
				// Adds the coloured singularity text when the planet has a singularity or orbits
				// another body.
				if (planet.singularity > EPlanetSingularity.None || planet.orbitAround > 0)
				{
					text4 = "<color=\"#FD965EC0\">" + planet.singularityString + "</color>";
				}
				text = string.Format(Localization.Translate("行星类型") + "\r\n", planet.typeString, text4);
				if (uIStarmapPlanet == focusPlanet)
				{
					text = "<color=\"#FFFFFFB0\">" + focusPlanet.planet.displayName + "</color>\r\n" + text;
				}
				Player mainPlayer2 = GameMain.mainPlayer;
				// Gap from the player to the planet surface less a further 50. Below 50 it shows
				// as landed, or as approached for gas planets. Below 5000 it is formatted raw, and
				// beyond that it is divided by 40000 or 2400000 for the two larger-distance keys.
				double num = (planet.uPosition - mainPlayer2.uPosition).magnitude - planet.realRadius - 50.0;
				if (num < 50.0)
				{
					text2 = string.Format((planet.type != EPlanetType.Gas) ? Localization.Translate("已登陆") : Localization.Translate("已靠近"));
				}
				else if (num < 5000.0)
				{
					text2 = string.Format(Localization.Translate("距离米"), num);
				}
				else if (num < 2400000.0)
				{
					text2 = string.Format(Localization.Translate("距离日距"), num / 40000.0);
				}
				else
				{
					text2 = string.Format(Localization.Translate("距离光年"), num / 2400000.0);
				}
				// Speed used for the time estimate. The 0.0001 floor only stands in below thruster
				// level 2, where sail speed is used. From level 3, 3% of warp speed is added
				// inside the local system and 98% outside it.
				double num2 = 0.0001;
				if (mainPlayer2.mecha.thrusterLevel >= 2)
				{
					num2 = mainPlayer2.mecha.maxSailSpeed;
				}
				if (mainPlayer2.mecha.thrusterLevel >= 3 && uIStarmapPlanet.planet.star == GameMain.localStar)
				{
					num2 += mainPlayer2.mecha.maxWarpSpeed * 0.03;
				}
				if (mainPlayer2.mecha.thrusterLevel >= 3 && uIStarmapPlanet.planet.star != GameMain.localStar)
				{
					num2 += mainPlayer2.mecha.maxWarpSpeed * 0.98;
				}
				// Seconds to arrive. On a planet, up to 10 s more are added as altitude falls
				// below 800 (altitude 400 adds 5). Trips to another system add 24 s.
				float num3 = (float)(num / num2);
				if (mainPlayer2.planetId != 0)
				{
					float num4 = mainPlayer2.position.magnitude - mainPlayer2.planetData.realRadius;
					num3 += Mathf.Clamp01((800f - num4) / 800f) * 10f;
				}
				if (mainPlayer2.mecha.thrusterLevel >= 3 && uIStarmapPlanet.planet.star != GameMain.localStar)
				{
					num3 += 24f;
				}
				// Splits whole seconds into hours, minutes and seconds. For example, 3725 s gives
				// 1 h, 2 min, 5 s.
				int num5 = (int)num3 / 3600;
				int num6 = (int)num3 / 60 % 60;
				int num7 = (int)num3 % 60;
				// A time is shown only beyond distance 900. Above 720000 s, the engine-requirement
				// text uses 2 inside distance 2400000 and 4 beyond it.
				if (num > 900.0)
				{
					if (num3 < 60f)
					{
						text3 = string.Format(Localization.Translate("最快秒"), num7);
					}
					else if (num3 < 600f)
					{
						text3 = string.Format(Localization.Translate("最快分秒"), num6, num7);
					}
					else if (num3 < 3600f)
					{
						text3 = string.Format(Localization.Translate("最快分钟"), num6);
					}
					else if (num3 < 720000f)
					{
						text3 = string.Format(Localization.Translate("最快小时"), num5, num6);
					}
					else if (num < 2400000.0)
					{
						text3 = string.Format(Localization.Translate("需要驱动引擎"), 2);
					}
					else
					{
						text3 = string.Format(Localization.Translate("需要驱动引擎"), 4);
					}
				}
				cursorViewText.text = text + text2 + text3;
				// Sizes the frame to half the text's preferred size plus padding, and matches the
				// side decoration to the frame height minus 12.
				float x3 = (cursorViewText.preferredWidth * 0.5f + 44f) / 2f * 2f;
				cursorViewTrans.sizeDelta = new Vector2(x3, cursorViewText.preferredHeight * 0.5f + 14f);
				cursorRightDeco.sizeDelta = new Vector2(cursorViewTrans.sizeDelta.y - 12f, 5f);
				cursorViewDisplayObject = uIStarmapPlanet;
			}
		}
		else if (uIStarmapStar != null && uIStarmapStar.projected)
		{
			flag = true;
			cursorViewTrans.anchoredPosition = uIStarmapStar.projectedCoord;
			if ((UnityEngine.Object)cursorViewDisplayObject != uIStarmapStar || forceUpdateCursorView)
			{
				string text5 = "";
				string text6 = "";
				string text7 = "";
				StarData star = uIStarmapStar.star;
				text5 = star.typeString + "\r\n";
				if (uIStarmapStar == focusStar)
				{
					text5 = "<color=\"#FFFFFFB0\">" + focusStar.star.displayName + "</color>\r\n" + text5;
				}
				Player mainPlayer3 = GameMain.mainPlayer;
				// Star gap uses the physics radius less a further 100. The estimate below differs
				// from the planet one: the landed bonus is up to 9 s, interstellar trips add 20 s,
				// times appear only beyond 5000, and the hour range uses a different key.
				double num8 = (star.uPosition - mainPlayer3.uPosition).magnitude - star.physicsRadius - 100.0;
				if (num8 < 50.0)
				{
					text6 = string.Format(Localization.Translate("已靠近"));
				}
				else if (num8 < 5000.0)
				{
					text6 = string.Format(Localization.Translate("距离米"), num8);
				}
				else if (num8 < 2400000.0)
				{
					text6 = string.Format(Localization.Translate("距离日距"), num8 / 40000.0);
				}
				else
				{
					text6 = string.Format(Localization.Translate("距离光年"), num8 / 2400000.0);
				}
				double num9 = 0.0001;
				if (mainPlayer3.mecha.thrusterLevel >= 2)
				{
					num9 = mainPlayer3.mecha.maxSailSpeed;
				}
				if (mainPlayer3.mecha.thrusterLevel >= 3 && uIStarmapStar.star == GameMain.localStar)
				{
					num9 += mainPlayer3.mecha.maxWarpSpeed * 0.03;
				}
				if (mainPlayer3.mecha.thrusterLevel >= 3 && uIStarmapStar.star != GameMain.localStar)
				{
					num9 += mainPlayer3.mecha.maxWarpSpeed * 0.98;
				}
				float num10 = (float)(num8 / num9);
				if (mainPlayer3.planetId != 0)
				{
					float num11 = mainPlayer3.position.magnitude - mainPlayer3.planetData.realRadius;
					num10 += Mathf.Clamp01((800f - num11) / 800f) * 9f;
				}
				if (mainPlayer3.mecha.thrusterLevel >= 3 && uIStarmapStar.star != GameMain.localStar)
				{
					num10 += 20f;
				}
				int num12 = (int)num10 / 3600;
				int num13 = (int)num10 / 60 % 60;
				int num14 = (int)num10 % 60;
				if (num8 > 5000.0)
				{
					if (num10 < 60f)
					{
						text7 = string.Format(Localization.Translate("最快秒"), num14);
					}
					else if (num10 < 600f)
					{
						text7 = string.Format(Localization.Translate("最快分秒"), num13, num14);
					}
					else if (num10 < 3600f)
					{
						text7 = string.Format(Localization.Translate("最快分钟"), num13);
					}
					else if (num10 < 720000f)
					{
						text7 = string.Format(Localization.Translate("需要驱动引擎4"), num12, num13);
					}
					else if (num8 < 2400000.0)
					{
						text7 = string.Format(Localization.Translate("需要驱动引擎"), 2);
					}
					else
					{
						text7 = string.Format(Localization.Translate("需要驱动引擎"), 4);
					}
				}
				cursorViewText.text = text5 + text6 + text7;
				cursorViewTrans.sizeDelta = new Vector2(cursorViewText.preferredWidth * 0.5f + 44f, cursorViewText.preferredHeight * 0.5f + 14f);
				cursorRightDeco.sizeDelta = new Vector2(cursorViewTrans.sizeDelta.y - 12f, 5f);
				cursorViewDisplayObject = uIStarmapStar;
			}
		}
		// The forced rebuild is consumed on every call, even when nothing was displayed.
		forceUpdateCursorView = false;
		cursorViewTrans.gameObject.SetActive(flag);
	}

	public void FadeIn()
	{
		_Open();
	}

	/// <summary>
	/// Only lowers targetAlpha. The close itself happens in _OnUpdate once alpha reaches 0. Ignored
	/// while fast travelling or while a right-hold is running.
	/// </summary>
	public void FadeOut()
	{
		if (!GameMain.mainPlayer.fastTravelling && !(fastTravelRightDownTime > -0.2f))
		{
			targetAlpha = 0f;
			cursorViewDisplayObject = null;
			_managedTime = 0.0;
			_lastClickTime = 0.0;
			focusPlanet = null;
			focusStar = null;
		}
	}

	/// <summary>
	/// Recreates the texture only when missing or sized differently from the screen, releasing the
	/// old one first. The new one has a 24-bit depth buffer, half-float colour and 4× MSAA. The map
	/// camera is enabled only if creation succeeded.
	/// </summary>
	public void CheckOrCreateRTex()
	{
		if (starmapRT == null || starmapRT.width != Screen.width || starmapRT.height != Screen.height)
		{
			if (starmapRT != null)
			{
				starmapRT.Release();
				UnityEngine.Object.Destroy(starmapRT);
			}
			starmapRT = new RenderTexture(Screen.width, Screen.height, 24, RenderTextureFormat.ARGBHalf);
			starmapRT.antiAliasing = 4;
			starmapRT.Create();
			screenCamera.targetTexture = starmapRT;
			if (screenImage != null)
			{
				screenImage.texture = starmapRT;
			}
			screenCamera.enabled = starmapRT != null && starmapRT.IsCreated();
		}
	}

	public void ReleaseRTex()
	{
		if (starmapRT != null)
		{
			starmapRT.Release();
			UnityEngine.Object.Destroy(starmapRT);
			starmapRT = null;
		}
	}

	/// <summary>
	/// Instantiates each star marker beside its prefab under the same parent, in galaxy order.
	/// </summary>
	private void CreateAllStarUIs()
	{
		for (int i = 0; i < galaxy.starCount; i++)
		{
			StarData star = galaxy.stars[i];
			starUIs[i] = UnityEngine.Object.Instantiate(starUIPrefab, starUIPrefab.transform.parent);
			starUIs[i]._Create();
			starUIs[i]._Init(star);
		}
	}

	/// <summary>
	/// While the map is inactive, any star is treated as null. Hive previews are closed on the old
	/// system and opened on the new one on every call. Markers are rebuilt only when the star
	/// changes or forceRefresh is set.
	/// </summary>
	public void SetViewStar(StarData star, bool forceRefresh = false)
	{
		if (!active)
		{
			star = null;
		}
		if (viewStarSystem != null)
		{
			SetHivePreviewInStar(viewStarSystem, open: false);
		}
		if (star != null)
		{
			SetHivePreviewInStar(star, open: true);
		}
		if (viewStarSystem != star || forceRefresh)
		{
			// Recycling nulls viewStarSystem, so it is reassigned only after the new markers are
			// in place.
			RecycleCurrentPlanetUIs();
			RecycleCurrentDFHiveUIs();
			if (star != null)
			{
				planetUIs = new UIStarmapPlanet[star.planetCount];
				for (int i = 0; i < star.planetCount; i++)
				{
					PlanetData planet = star.planets[i];
					if (planetUIPool.Count > 0)
					{
						planetUIs[i] = planetUIPool[planetUIPool.Count - 1];
						planetUIPool.RemoveAt(planetUIPool.Count - 1);
					}
					else
					{
						planetUIs[i] = UnityEngine.Object.Instantiate(planetUIPrefab, planetUIPrefab.transform.parent);
						planetUIs[i]._Create();
					}
					planetUIs[i]._Init(planet);
					planetUIs[i]._Open();
				}
				// The array is sized from the sector's count, then filled by walking that star's
				// hive sibling list.
				int num = spaceSector.QueryHiveCountInStar(star.index);
				if (num > 0)
				{
					dfHiveUIs = new UIStarmapDFHive[num];
					EnemyDFHiveSystem enemyDFHiveSystem = spaceSector.dfHives[star.index];
					int num2 = 0;
					while (enemyDFHiveSystem != null)
					{
						if (dfHiveUIPool.Count > 0)
						{
							dfHiveUIs[num2] = dfHiveUIPool[dfHiveUIPool.Count - 1];
							dfHiveUIPool.RemoveAt(dfHiveUIPool.Count - 1);
						}
						else
						{
							dfHiveUIs[num2] = UnityEngine.Object.Instantiate(dfHiveUIPrefab, dfHiveUIPrefab.transform.parent);
							dfHiveUIs[num2]._Create();
						}
						dfHiveUIs[num2]._Init(enemyDFHiveSystem);
						dfHiveUIs[num2]._Open();
						num2++;
						enemyDFHiveSystem = enemyDFHiveSystem.nextSibling;
					}
				}
			}
			viewStarSystem = star;
		}
	}

	/// <summary>
	/// Walks the star's hive list, opening or closing previews. It stops at the first realized hive
	/// and leaves that one and all later siblings untouched.
	/// </summary>
	public void SetHivePreviewInStar(StarData star, bool open)
	{
		if (star == null)
		{
			return;
		}
		for (EnemyDFHiveSystem enemyDFHiveSystem = spaceSector.dfHives[star.index]; enemyDFHiveSystem != null; enemyDFHiveSystem = enemyDFHiveSystem.nextSibling)
		{
			if (enemyDFHiveSystem.realized)
			{
				break;
			}
			if (open)
			{
				enemyDFHiveSystem.OpenPreview();
			}
			else
			{
				enemyDFHiveSystem.ClosePreview();
			}
		}
	}

	/// <summary>
	/// Frees each planet marker into the pool and drops the array. Null slots are skipped.
	/// </summary>
	private void RecycleCurrentPlanetUIs()
	{
		viewStarSystem = null;
		if (planetUIs != null)
		{
			for (int i = 0; i < planetUIs.Length; i++)
			{
				UIStarmapPlanet uIStarmapPlanet = planetUIs[i];
				if (!(uIStarmapPlanet == null))
				{
					uIStarmapPlanet._Free();
					planetUIPool.Add(uIStarmapPlanet);
				}
			}
		}
		planetUIs = null;
	}

	private void RecycleCurrentDFHiveUIs()
	{
		viewStarSystem = null;
		if (dfHiveUIs != null)
		{
			for (int i = 0; i < dfHiveUIs.Length; i++)
			{
				UIStarmapDFHive uIStarmapDFHive = dfHiveUIs[i];
				if (!(uIStarmapDFHive == null))
				{
					uIStarmapDFHive._Free();
					dfHiveUIPool.Add(uIStarmapDFHive);
				}
			}
		}
		dfHiveUIs = null;
	}

	/// <summary>
	/// Returns live markers to the pools first, so a single pass over each pool destroys every
	/// planet and hive marker. Star markers follow.
	/// </summary>
	private void DestroyAllStarUIs()
	{
		RecycleCurrentPlanetUIs();
		RecycleCurrentDFHiveUIs();
		foreach (UIStarmapPlanet item in planetUIPool)
		{
			if (!(item == null))
			{
				item._Destroy();
			}
		}
		planetUIPool.Clear();
		planetUIPool = null;
		foreach (UIStarmapDFHive item2 in dfHiveUIPool)
		{
			if (!(item2 == null))
			{
				item2._Destroy();
			}
		}
		dfHiveUIPool.Clear();
		dfHiveUIPool = null;
		UIStarmapStar[] array = starUIs;
		foreach (UIStarmapStar uIStarmapStar in array)
		{
			if (!(uIStarmapStar == null))
			{
				uIStarmapStar._Destroy();
			}
		}
		starUIs = null;
	}

	/// <summary>
	/// Projects a scene point to the map camera's screen, then casts through the overlay camera
	/// onto the screen canvas's z=0 plane. rectPoint is returned in that canvas's local
	/// coordinates. Points behind either camera return false with (-3000,-3000).
	/// </summary>
	public bool WorldPointIntoScreen(Vector3 worldPoint, out Vector2 rectPoint)
	{
		rectPoint = new Vector2(-3000f, -3000f);
		Vector3 vector = screenCamera.WorldToScreenPoint(worldPoint);
		if (vector.z < 0.001f)
		{
			return false;
		}
		Ray ray = UIRoot.instance.overlayCanvas.worldCamera.ScreenPointToRay(vector);
		RectTransform rectTransform = screenCanvas.transform as RectTransform;
		ray.origin = rectTransform.InverseTransformPoint(ray.origin);
		ray.direction = rectTransform.InverseTransformVector(ray.direction);
		Plane plane = new Plane(Vector3.forward, 0f);
		if (plane.Raycast(ray, out var enter))
		{
			if (enter < 0.001f)
			{
				return false;
			}
			rectPoint.x = ray.origin.x + ray.direction.x * enter;
			rectPoint.y = ray.origin.y + ray.direction.y * enter;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Both fast-travel starters act only in sandbox mode and while not warping.
	/// </summary>
	public void StartFastTravelToPlanet(PlanetData destPlanet)
	{
		if (GameMain.sandboxToolsEnabled && !GameMain.mainPlayer.warping)
		{
			GameMain.mainPlayer.controller.actionSail.StartFastTravelToPlanet(destPlanet);
		}
	}

	public void StartFastTravelToUPosition(VectorLF3 uPos)
	{
		if (GameMain.sandboxToolsEnabled && !GameMain.mainPlayer.warping)
		{
			GameMain.mainPlayer.controller.actionSail.StartFastTravelToUPosition(uPos);
		}
	}

	/// <summary>
	/// Left click selects in priority order planet, star, blank. Right click clears focus and, in
	/// sandbox mode, starts a hold timed from -0.25.
	/// </summary>
	public void OnScreenClick(BaseEventData evtData)
	{
		if (evtData is PointerEventData pointerEventData)
		{
			if (pointerEventData.button == PointerEventData.InputButton.Left)
			{
				if (mouseHoverPlanet != null)
				{
					OnPlanetClick(mouseHoverPlanet);
				}
				else if (mouseHoverStar != null)
				{
					OnStarClick(mouseHoverStar);
				}
				else
				{
					OnBlankClick();
				}
			}
			else if (pointerEventData.button == PointerEventData.InputButton.Right)
			{
				OnBlankClick();
				ResetRightClickFastTravelVars();
				if (GameMain.sandboxToolsEnabled && !GameMain.mainPlayer.warping)
				{
					fastTravelRightDownMousePos = Input.mousePosition;
					fastTravelRightPressing = true;
					fastTravelRightDownTime = -0.25f;
				}
			}
		}
	}

	/// <summary>
	/// Drives the sandbox right-hold: cancel checks, progress circle, target tracking, and travel
	/// once the hold passes 1.5.
	/// </summary>
	private void SandboxRightClickFastTravelLogic()
	{
		if (!GameMain.sandboxToolsEnabled)
		{
			return;
		}
		if (GameMain.mainPlayer.warping || !GameMain.mainPlayer.isAlive)
		{
			ResetRightClickFastTravelVars();
		}
		if (fastTravelRightPressing)
		{
			if (Input.GetMouseButton(1))
			{
				// Moving more than 8 px (64 squared) before the timer reaches 0 cancels the hold.
				// After that, dragging is allowed.
				if ((Input.mousePosition - fastTravelRightDownMousePos).sqrMagnitude > 64f && fastTravelRightDownTime < 0f)
				{
					fastTravelRightPressing = false;
				}
			}
			else
			{
				fastTravelRightPressing = false;
			}
		}
		// The circle appears only after the 0.25 s lead-in. The rotation lock is released once the
		// timer passes 0.
		fastTravelRightClickCircle.gameObject.SetActive(fastTravelRightPressing && fastTravelRightDownTime > 0f);
		if (fastTravelRightPressing)
		{
			fastTravelRightDownTime += Time.deltaTime;
			if (fastTravelRightDownTime > 0f)
			{
				screenCameraController.SetRotationLock(on: false);
			}
			// Fill counts from the end of the lead-in. It is full at 1.5, when travel fires.
			fastTravelRightClickCircle.fillAmount = fastTravelRightDownTime / 1.5f;
			// The target is recomputed every frame from the current hover. Losing it cancels the
			// hold.
			if (!CalcRightClickFastTravelTarget(Input.mousePosition))
			{
				fastTravelRightPressing = false;
				ResetRightClickFastTravelVars();
				fastTravelRightClickCircle.gameObject.SetActive(value: false);
				return;
			}
			VectorLF3 u = fastTravelRightTarget;
			if (fastTravelRightTargetPlanet != null)
			{
				fastTravelRightClickTip.text = string.Format(Localization.Translate("准备快速传送"), fastTravelRightTargetPlanet.displayName);
				u = fastTravelRightTargetPlanet.uPosition;
			}
			else if (fastTravelRightTargetStar != null)
			{
				fastTravelRightClickTip.text = string.Format(Localization.Translate("准备快速传送"), fastTravelRightTargetStar.displayName);
				u = fastTravelRightTargetStar.uPosition;
			}
			else
			{
				fastTravelRightClickTip.text = string.Format(Localization.Translate("准备快速传送"), Localization.Translate("深空"));
			}
			VectorLF3 vectorLF = (u - viewTargetUPos) * kScaleFactor;
			Vector3 vector = screenCamera.WorldToScreenPoint((Vector3)vectorLF);
			Vector2 sizeDelta = (UIRoot.instance.overlayCanvas.transform as RectTransform).sizeDelta;
			fastTravelRightClickCircle.rectTransform.anchoredPosition = new Vector2(Mathf.Round(vector.x * sizeDelta.x / (float)Screen.width), Mathf.Round(vector.y * sizeDelta.y / (float)Screen.height));
			// With no target star, the circle follows the mouse. Otherwise it sits on the target
			// projected to overlay-canvas units.
			if (fastTravelRightTargetStar == null)
			{
				fastTravelRightClickCircle.rectTransform.anchoredPosition = new Vector2(Mathf.Round(Input.mousePosition.x * sizeDelta.x / (float)Screen.width), Mathf.Round(Input.mousePosition.y * sizeDelta.y / (float)Screen.height));
			}
			else
			{
				fastTravelRightClickCircle.rectTransform.anchoredPosition = new Vector2(Mathf.Round(vector.x * sizeDelta.x / (float)Screen.width), Mathf.Round(vector.y * sizeDelta.y / (float)Screen.height));
			}
		}
		else
		{
			ResetRightClickFastTravelVars();
		}
		// A cancelled or idle hold reset the timer to -0.25 above, so only a live hold reaches
		// this point.
		if (!(fastTravelRightDownTime > 1.5f))
		{
			return;
		}
		// Before travelling, the view anchors on the target planet (with the player) or the target
		// star, or the position lock is dropped for a deep-space target.
		if (fastTravelRightTargetPlanet != null)
		{
			SetViewStar(fastTravelRightTargetStar);
			screenCameraController.SetViewTarget(fastTravelRightTargetPlanet, null, GameMain.mainPlayer, VectorLF3.zero, 0.2, 1.0);
		}
		else if (fastTravelRightTargetStar != null)
		{
			SetViewStar(fastTravelRightTargetStar, forceRefresh: true);
			screenCameraController.SetViewTarget(null, fastTravelRightTargetStar, GameMain.mainPlayer, VectorLF3.zero, (float)fastTravelRightTargetStar.physicsRadius * kScaleFactor, (float)fastTravelRightTargetStar.physicsRadius * kScaleFactor * 5f);
		}
		else
		{
			screenCameraController.DisablePositionLock();
		}
		DoRightClickFastTravel();
	}

	private void ResetRightClickFastTravelVars()
	{
		fastTravelRightDownMousePos = Vector3.zero;
		fastTravelRightPressing = false;
		fastTravelRightDownTime = -0.25f;
		fastTravelRightTarget = VectorLF3.zero;
		fastTravelRightTargetStar = null;
		fastTravelRightTargetPlanet = null;
	}

	/// <summary>
	/// Sets the right-hold target fields, preferring a hovered planet, then a hovered star, then a
	/// point in the viewed system's plane. Returns false when none applies.
	/// </summary>
	private bool CalcRightClickFastTravelTarget(Vector3 mousePosition)
	{
		Ray ray = screenCamera.ScreenPointToRay(mousePosition);
		VectorLF3 vector = screenCameraUPos;
		VectorLF3 vectorLF = viewTargetUPos - screenCameraUPos;
		VectorLF3 direction = (VectorLF3)ray.direction;
		Player mainPlayer = GameMain.mainPlayer;
		if (mouseHoverPlanet != null)
		{
			fastTravelRightTargetPlanet = mouseHoverPlanet.planet;
			fastTravelRightTargetStar = fastTravelRightTargetPlanet.star;
			VectorLF3 vectorLF2 = vector - fastTravelRightTargetPlanet.uPosition;
			VectorLF3 vectorLF3 = mainPlayer.uPosition - fastTravelRightTargetPlanet.uPosition;
			// Target is on the camera side of the planet at min(radius + 300, player distance +
			// 5). For example, radius 200 with the player 1000 away gives 500.
			fastTravelRightTarget = fastTravelRightTargetPlanet.uPosition + vectorLF2.normalized * Math.Min(fastTravelRightTargetPlanet.realRadius + 300.0, vectorLF3.magnitude + 5.0);
			return true;
		}
		if (mouseHoverStar != null)
		{
			fastTravelRightTargetPlanet = null;
			fastTravelRightTargetStar = mouseHoverStar.star;
			VectorLF3 vectorLF4 = vector - fastTravelRightTargetStar.uPosition;
			VectorLF3 vectorLF5 = mainPlayer.uPosition - fastTravelRightTargetStar.uPosition;
			// Same rule for stars, using the physics radius plus 500.
			fastTravelRightTarget = fastTravelRightTargetStar.uPosition + vectorLF4.normalized * Math.Min((double)fastTravelRightTargetStar.physicsRadius + 500.0, vectorLF5.magnitude + 5.0);
			return true;
		}
		fastTravelRightTargetPlanet = null;
		fastTravelRightTargetStar = null;
		fastTravelRightTarget = vector;
		// Only when viewing a system and the camera is within 2400000 of the pivot: the mouse ray
		// is cast up to 4800000 against a flat box 1.2 system radii wide and 1 unit thick around
		// the star.
		if (viewStarSystem != null && vectorLF.magnitude < 2400000.0)
		{
			double num = viewStarSystem.systemRadius * 40000.0;
			VectorLF3 vectorLF6 = viewStarSystem.uPosition - new VectorLF3(num * 1.2000000476837158, 1.0, num * 1.2000000476837158);
			VectorLF3 vectorLF7 = viewStarSystem.uPosition + new VectorLF3(num * 1.2000000476837158, 1.0, num * 1.2000000476837158);
			if (Phys.RayCastAABB((Vector3)vector, (Vector3)direction, 4800000f, (Vector3)vectorLF6, (Vector3)vectorLF7, out var rch))
			{
				fastTravelRightTarget = (VectorLF3)rch.point;
				fastTravelRightTargetStar = null;
				fastTravelRightTargetPlanet = null;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A planet target goes through planet travel. Star and deep-space targets use the computed
	/// position. The hold is then reset.
	/// </summary>
	private void DoRightClickFastTravel()
	{
		if (GameMain.sandboxToolsEnabled && GameMain.data.mainPlayer.isAlive)
		{
			if (fastTravelRightTargetPlanet != null)
			{
				StartFastTravelToPlanet(fastTravelRightTargetPlanet);
			}
			else
			{
				StartFastTravelToUPosition(fastTravelRightTarget);
			}
			ResetRightClickFastTravelVars();
		}
	}

	/// <summary>
	/// The first click on a planet focuses it and resets the click time to 0, so that click never
	/// counts toward a double click. A later pair of clicks on the focused planet within 0.3 s
	/// anchors the camera at 3–6 planet radii and clears focus.
	/// </summary>
	public void OnPlanetClick(UIStarmapPlanet planet)
	{
		VFAudio.Create("ui-click-0", null, Vector3.zero, true, 1, -1, -1L);
		if (focusPlanet != planet)
		{
			// The position lock is released if the view is anchored on a different planet or on
			// any star.
			if (viewPlanet != null && planet.planet != viewPlanet || viewStar != null)
			{
				screenCameraController.DisablePositionLock();
			}
			focusPlanet = planet;
			focusStar = null;
			_lastClickTime = 0.0;
		}
		else
		{
			if (_managedTime - _lastClickTime < 0.3)
			{
				screenCameraController.SetViewTarget(planet.planet, null, null, VectorLF3.zero, planet.planet.realRadius * kScaleFactor * 3.0, planet.planet.realRadius * kScaleFactor * 6.0, toggle: true);
				focusPlanet = null;
				focusStar = null;
				_lastClickTime = 0.0;
			}
			_lastClickTime = _managedTime;
		}
		forceUpdateCursorView = true;
	}

	/// <summary>
	/// Same focus and double-click rules as OnPlanetClick. The anchor distance range starts at 0.9
	/// physics radii. It ends at a radius-based distance if this star is already viewed, otherwise
	/// at 1.7 system radii.
	/// </summary>
	public void OnStarClick(UIStarmapStar star)
	{
		VFAudio.Create("ui-click-1", null, Vector3.zero, true, 1, -1, -1L);
		if (focusStar != star)
		{
			if (viewPlanet != null || (viewStar != null && star.star != viewStar))
			{
				screenCameraController.DisablePositionLock();
			}
			focusPlanet = null;
			focusStar = star;
			_lastClickTime = 0.0;
		}
		else
		{
			if (_managedTime - _lastClickTime < 0.3)
			{
				screenCameraController.SetViewTarget(null, star.star, null, VectorLF3.zero, (float)star.star.physicsRadius * 0.9f * kScaleFactor, ((viewStar == star.star) ? ((float)star.star.physicsRadius * Mathf.Pow(star.star.radius * 0.4f, -0.4f) * 3f) : ((double)star.star.systemRadius * 1.7 * 40000.0)) * kScaleFactor, toggle: true);
				// The star's system is opened for planet markers if it is the local star, within
				// 1.44E+07 at observe level 3, at level 4 or above, or if it has any factory.
				if (star.star == GameMain.localStar && GameMain.localStar != null)
				{
					SetViewStar(star.star, forceRefresh: true);
				}
				else if (GameMain.history.universeObserveLevel == 3)
				{
					if ((GameMain.mainPlayer.uPosition - star.star.uPosition).magnitude < 1.44E+07)
					{
						SetViewStar(star.star, forceRefresh: true);
					}
				}
				else if (GameMain.history.universeObserveLevel >= 4)
				{
					SetViewStar(star.star, forceRefresh: true);
				}
				else if (star.star.hasAnyFactory)
				{
					SetViewStar(star.star, forceRefresh: true);
				}
				focusPlanet = null;
				focusStar = null;
				_lastClickTime = 0.0;
			}
			_lastClickTime = _managedTime;
		}
		forceUpdateCursorView = true;
	}

	/// <summary>
	/// The lock is released only when the cleared focus differs from the anchor.
	/// </summary>
	public void OnBlankClick()
	{
		if (viewPlanet != null && focusPlanet != null && focusPlanet.planet != viewPlanet)
		{
			screenCameraController.DisablePositionLock();
		}
		else if (viewStar != null && focusStar != null && focusStar.star != viewStar)
		{
			screenCameraController.DisablePositionLock();
		}
		focusPlanet = null;
		focusStar = null;
		_lastClickTime = 0.0;
		forceUpdateCursorView = true;
	}

	public void OnNorthButtonClick()
	{
		if (mouseOnGizmo)
		{
			screenCameraController.SetNorth();
		}
	}

	public void OnLockNorthButtonClick()
	{
		lockNorth = !lockNorth;
	}

	/// <summary>
	/// Without an anchor, the button can only turn the rotation lock off.
	/// </summary>
	public void OnLockRotationButtonClick()
	{
		if (lockPosition)
		{
			screenCameraController.SetRotationLock(!lockRotation);
		}
		else
		{
			screenCameraController.SetRotationLock(on: false);
		}
	}

	public void OnLockPositionButtonClick()
	{
		screenCameraController.DisablePositionLock();
	}

	public void OnQuitButtonClick()
	{
		FadeOut();
	}

	/// <summary>
	/// Toggles the pin of the focused body. The tooltip picks up the new state on its next rebuild.
	/// </summary>
	public void OnCursorFunction1Click(int obj)
	{
		if (focusPlanet != null)
		{
			GameMain.history.TogglePlanetPin(focusPlanet.planet.id);
		}
		else if (focusStar != null)
		{
			GameMain.history.ToggleStarPin(focusStar.star.id);
		}
	}

	/// <summary>
	/// Same camera anchoring as a double click on the focused body. Stars here open their system
	/// only under the observe-level rules.
	/// </summary>
	public void OnCursorFunction2Click(int obj)
	{
		if (focusPlanet != null)
		{
			screenCameraController.SetViewTarget(focusPlanet.planet, null, null, VectorLF3.zero, focusPlanet.planet.realRadius * kScaleFactor * 3.0, focusPlanet.planet.realRadius * kScaleFactor * 6.0, toggle: true);
			focusPlanet = null;
			focusStar = null;
			_lastClickTime = 0.0;
		}
		else if (focusStar != null)
		{
			screenCameraController.SetViewTarget(null, focusStar.star, null, VectorLF3.zero, (float)focusStar.star.physicsRadius * 0.9f * kScaleFactor, ((viewStar == focusStar.star) ? ((float)focusStar.star.physicsRadius * Mathf.Pow(focusStar.star.radius * 0.4f, -0.4f) * 3f) : ((double)focusStar.star.systemRadius * 1.7 * 40000.0)) * kScaleFactor, toggle: true);
			if (GameMain.history.universeObserveLevel == 3)
			{
				if ((GameMain.mainPlayer.uPosition - focusStar.star.uPosition).magnitude < 1.44E+07)
				{
					SetViewStar(focusStar.star, forceRefresh: true);
				}
			}
			else if (GameMain.history.universeObserveLevel == 4)
			{
				SetViewStar(focusStar.star, forceRefresh: true);
			}
			focusPlanet = null;
			focusStar = null;
			_lastClickTime = 0.0;
		}
	}

	/// <summary>
	/// Sets the navigation indicator to the focused body, or clears it if already set. Planets use
	/// their id, stars their astroId. Focus is dropped afterwards.
	/// </summary>
	public void OnCursorFunction3Click(int obj)
	{
		PlayerNavigation navigation = GameMain.mainPlayer.navigation;
		if (focusPlanet != null)
		{
			if (navigation.indicatorAstroId == focusPlanet.planet.id)
			{
				navigation.indicatorAstroId = 0;
			}
			else
			{
				navigation.indicatorAstroId = focusPlanet.planet.id;
			}
		}
		else if (focusStar != null)
		{
			if (navigation.indicatorAstroId == focusStar.star.astroId)
			{
				navigation.indicatorAstroId = 0;
			}
			else
			{
				navigation.indicatorAstroId = focusStar.star.astroId;
			}
		}
		focusPlanet = null;
		focusStar = null;
		_lastClickTime = 0.0;
	}

	public void OnFastTravelButtonClick(int obj)
	{
		if (GameMain.sandboxToolsEnabled && focusPlanet != null)
		{
			StartFastTravelToPlanet(focusPlanet.planet);
		}
	}

	/// <summary>
	/// Ignored during fast travel. Otherwise clears hover and focus, marks the game as in another
	/// scene, and hides the screen UI.
	/// </summary>
	public void ChangingToMilkyWay()
	{
		if (!GameMain.mainPlayer.fastTravelling)
		{
			isChangingToMilkyWay = true;
			focusStar = null;
			mouseHoverStar = null;
			mouseHoverPlanet = null;
			focusPlanet = null;
			GameMain.inOtherScene = true;
			starmapScreenUI.SetActive(value: false);
		}
	}

	/// <summary>
	/// Clears the switch flag and restores the screen UI.
	/// </summary>
	public void OnExitFromMilkyWay()
	{
		isChangingToMilkyWay = false;
		starmapScreenUI.SetActive(value: true);
	}
}
