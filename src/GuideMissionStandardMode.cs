/*
 * Flies the player in from deep space to the planet's birth point as a scripted arrival, then
 * hands control back on the ground. Init records the landing target and creates the capsule. Start
 * builds a four-node Bezier path with CalculateCurve and places the player on it, so Init must run
 * before Start. GameTick then advances one Stage per fixed 1/60 s tick: path flight, brief free
 * steering, scripted descent with an optional enemy-base close-up, touchdown, landing. Skip and
 * BeforeStartGame jump straight to the landed state. Free reverses the camera, UI and event
 * changes.
 */
using System;
using UnityEngine;

public class GuideMissionStandardMode : CustomMission
{
	/// <summary>
	/// Current phase of the sequence; as the first enum value, Curve is the starting stage until
	/// code assigns another.
	/// </summary>
	public GuideMissionStandardMode.Stage stage;

	public SpaceCapsule spaceCapsule;

	public GameObject bezierObject;

	public NGPT.BezierPath bezierPath;

	/// <summary>
	/// Landing point in the planet's local space (its birth point); targetUPos is the same point in
	/// universe space.
	/// </summary>
	public Vector3 targetPos;

	public Quaternion targetRot;

	public VectorLF3 targetUPos;

	public Quaternion targetURot;

	/// <summary>
	/// Horizontal speed the descent steers toward; it counts down each tick, and reaching 40 ends
	/// ArriveA or DFCloseup.
	/// </summary>
	public double arriveHorzSpeedWanted = 100.0;

	/// <summary>
	/// Arc length already travelled along the Bezier path, compared with curveLength to detect the
	/// end of the Curve stage.
	/// </summary>
	public float curveDistance;

	public float curveLength;

	public float curveSpeed;

	/// <summary>
	/// Steering blend from 0 to 1 used during descent; it rises by 1/120 per tick, so it saturates
	/// after 2 s.
	/// </summary>
	public float arriveControl;

	/// <summary>
	/// Kinematic state integrated by this class during descent, then copied onto the player each
	/// tick.
	/// </summary>
	public VectorLF3 arriveUVel;

	public VectorLF3 arriveUPos;

	/// <summary>
	/// Snapshot of capsule position and rotation taken on each tick while ArriveB is in its first
	/// half.
	/// </summary>
	public VectorLF3 arriveUPosMark;

	public Quaternion arriveURotMark;

	public DFGBaseComponent closeupDFBase;

	/// <summary>
	/// Close-up look target in planet-local space: 8 units above the chosen enemy base's surface
	/// point.
	/// </summary>
	public Vector3 closeupLPos;

	public float closeupTime;

	/// <summary>
	/// Camera anchor captured during the first 0.5 s of DFCloseup, before the approach blend
	/// starts.
	/// </summary>
	public Vector3 closeupCamStayPos;

	public SailPoser sailPoser;

	/// <summary>
	/// Player rotation from the previous tick; GameTick uses the change from it to turn the camera
	/// with the capsule.
	/// </summary>
	public Quaternion lastURot;

	public float curveTime;

	/// <summary>
	/// Timer reused by several stages at different rates; it is reset to 0 whenever a stage that
	/// uses it begins.
	/// </summary>
	public float arriveLandTime;

	public const float kBezierScale = 1f;

	/// <summary>
	/// Each flag makes its advisor tip or sound fire once; tip3Played also guards tip 59 in combat
	/// mode.
	/// </summary>
	private bool tip1Played;

	private bool tip2Played;

	private bool tip3Played;

	private bool sfxDfPlayed;

	public bool isLandReady;

	private VFAudio land_sfx;

	public override void Init(GameData _gameData)
	{
		base.Init(_gameData);
		// The universe position is the planet's position plus the rotated local point, so it
		// tracks the planet's current rotation.
		this.localPlanet = this.gameData.localPlanet;
		this.targetPos = this.localPlanet.birthPoint;
		this.targetUPos = this.localPlanet.uPosition + (VectorLF3)(this.localPlanet.runtimeRotation * this.targetPos);
		this.targetRot = Maths.SphericalRotation(this.localPlanet.birthPoint, 0f);
		this.targetURot = this.localPlanet.runtimeRotation * this.targetRot;
		this.spaceCapsule = SpaceCapsule.CreateInstance(this.player, this.localPlanet, this.player.position);
		this.sailPoser = GameCamera.instance.sailPoser;
		// The terrain under the landing spot is flattened once the factory loads; Free removes
		// this handler.
		this.localPlanet.onFactoryLoaded += new Action<PlanetData>(this.OnPlanetFactoryLoad);
	}

	public override void Skip(GameData _gameData)
	{
		// Sets up the same references as Init without calling base.Init, then builds the landed
		// scene directly: flattened pad, capsule placed as vegetation, landing place initialised.
		this.gameData = _gameData;
		this.player = this.gameData.mainPlayer;
		this.controller = this.player.controller;
		this.localPlanet = this.gameData.localPlanet;
		this.targetPos = this.localPlanet.birthPoint;
		this.targetUPos = this.localPlanet.uPosition + (VectorLF3)(this.localPlanet.runtimeRotation * this.targetPos);
		this.targetRot = Maths.SphericalRotation(this.localPlanet.birthPoint, 0f);
		this.targetURot = this.localPlanet.runtimeRotation * this.targetRot;
		// Flattens a 10 x 5 x 10 box around the landing point, the same call OnPlanetFactoryLoad
		// makes.
		this.localPlanet.factory.FlattenTerrain(this.targetPos, this.targetRot, new Bounds(Vector3.zero, new Vector3(10f, 5f, 10f)), 6f, 1f, false, true, false, true);
		this.CreateSpaceCapsuleVegetable();
		this.gameData.InitLandingPlace();
		this.player.controller.memCameraTargetRot = this.targetRot;
		this.player.cameraTarget.rotation = this.targetRot;
	}

	public override void Free()
	{
		// Every override the sequence set is switched off here, so leaving at any stage restores
		// normal camera and control.
		this.localPlanet.onFactoryLoaded -= new Action<PlanetData>(this.OnPlanetFactoryLoad);
		this.gameData.hidePlayerModel = false;
		this.gameData.disableController = false;
		this.sailPoser.disableRot = false;
		this.sailPoser.disableDist = false;
		this.sailPoser.disableFov = false;
		this.sailPoser.disablePose = false;
		UIRoot.instance?.uiGame.prologueScanner._Close();
		GameCamera gameCamera = GameCamera.instance;
		if (gameCamera != null)
		{
			gameCamera.sailOverride = false;
			gameCamera.overrideGameMode = -1;
			gameCamera.rtsPoser.disableDist = false;
		}
		SpaceCapsule.DestroyInstance();
		if (this.bezierObject != null)
		{
			UnityEngine.Object.Destroy(this.bezierObject);
			this.bezierObject = null;
		}
		base.Free();
	}

	public override void Start()
	{
		// The path must exist before sampling it; CalculateCurve also seeds curveSpeed from the
		// capsule's speed curve at 0.
		this.CalculateCurve();
		NGPT.Path.Location locationByLength = this.bezierPath.GetLocationByLength(0f, -1, Space.World);
		Vector3 startPoint = this.bezierPath.GetPoint(locationByLength, Space.World) / 1f;
		Vector3 direction = this.bezierPath.GetDerivative(locationByLength, Space.World).normalized;
		// The up vector mixes world up with the radial direction of the start point so the initial
		// roll is not purely world-aligned.
		Quaternion startRot = Quaternion.LookRotation(direction, (Vector3.up + startPoint.normalized).normalized);
		this.player.movementState = EMovementState.Sail;
		this.player.uPosition = startPoint;
		this.player.uRotation = startRot;
		this.player.uVelocity = direction * this.curveSpeed;
		Vector3 toPlanet = ((Vector3)this.localPlanet.uPosition - startPoint).normalized;
		Vector3 toStar = ((Vector3)this.localPlanet.star.uPosition - startPoint).normalized;
		// A lerp factor of 3.5 extrapolates past the star direction (toPlanet + 3.5 * (toStar -
		// toPlanet)), and subtracting 0.1 * up tilts the view slightly downward.
		Vector3 viewDir = (Vector3.LerpUnclamped(toPlanet, toStar, 3.5f) - Vector3.up * 0.1f).normalized;
		// The random term jitters the camera's up vector by at most 0.1, varying the opening roll
		// between runs.
		this.sailPoser.targetURot = (this.sailPoser.targetURotWanted = Quaternion.LookRotation(viewDir, Vector3.up + UnityEngine.Random.insideUnitSphere * 0.1f));
		this.sailPoser.distCoef = 0.25f;
		this.sailPoser.distCoefWanted = 0.25f;
		this.lastURot = startRot;
		this.spaceCapsule.animTime = 0f;
		UIRoot.instance.uiGame.prologueSubtitle._Open();
		// Stops a landing sound left over from an earlier run so ArriveB can create a new one.
		if (this.land_sfx != null)
		{
			this.land_sfx.occupied = false;
			this.land_sfx.Stop();
			this.land_sfx = null;
		}
	}

	public override void End()
	{
		// Pending advisor tips are dropped so none queued during the sequence appear after it
		// ends.
		UIRoot.instance.uiGame.advisorTip.requests.Clear();
		UIRoot.instance.uiGame.advisorTip.FadeOutAndStop();
	}

	public override void BeforeStartGame()
	{
		this.player.uVelocity = VectorLF3.zero;
		this.player.movementState = EMovementState.Walk;
		this.player.controller.velocityOnLanding = Vector3.zero;
		if (this.player.animator != null)
		{
			this.player.animator.Refresh();
		}
		// Forces the Land stage, so any later GameTick only runs the landing countdown.
		this.stage = GuideMissionStandardMode.Stage.Land;
		Vector3 birthPoint = this.localPlanet.birthPoint;
		this.player.position = birthPoint;
		this.player.uPosition = this.localPlanet.uPosition + (VectorLF3)(this.localPlanet.runtimeRotation * birthPoint);
		// Zero-length simulator ticks around ArrivePlanet recompute positions without advancing
		// time, before the camera frame runs.
		GameMain.universeSimulator.GameTick(0.0);
		this.gameData.ArrivePlanet(this.localPlanet);
		GameMain.universeSimulator.GameTick(0.0);
		GameCamera.instance.FrameLogic();
		this.gameData.InitLandingPlace();
		this.player.controller.memCameraTargetRot = this.targetRot;
		this.player.cameraTarget.rotation = this.targetRot;
		this.gameData.hidePlayerModel = false;
		this.gameData.disableController = false;
		GameCamera.instance.sailOverride = false;
		GameCamera.instance.overrideGameMode = -1;
		GameCamera.instance.rtsPoser.disableDist = false;
		this.player.controller.cameraTargetLockExternal = false;
		this.CreateSpaceCapsuleVegetable();
	}

	/// <summary>
	/// Flattens the landing pad, then walks every hive system of the local star through its
	/// nextSibling chain.
	/// </summary>
	public void OnPlanetFactoryLoad(PlanetData planet)
	{
		this.localPlanet.factory.FlattenTerrain(this.targetPos, this.targetRot, new Bounds(Vector3.zero, new Vector3(10f, 5f, 10f)), 6f, 1f, false, true, false, true);
		SpaceSector spaceSector = this.gameData.spaceSector;
		EnemyDFHiveSystem enemyDFHiveSystem = spaceSector.dfHives[this.localPlanet.star.index];
		while (enemyDFHiveSystem != null)
		{
			for (int i = 0; i < enemyDFHiveSystem.relays.cursor; i++)
			{
				DFRelayComponent dfrelayComponent = enemyDFHiveSystem.relays[i];
				// Only relays aimed at this planet with baseState 1 and stage 2 are realised into
				// planet bases.
				if (dfrelayComponent != null && dfrelayComponent.targetAstroId == planet.astroId && dfrelayComponent.baseState == 1 && dfrelayComponent.stage == 2)
				{
					dfrelayComponent.RealizePlanetBase(spaceSector);
				}
			}
			enemyDFHiveSystem = enemyDFHiveSystem.nextSibling;
		}
	}

	/// <summary>
	/// Places the capsule as a vegetation object of proto 9999 at 0.2 above the surface under the
	/// landing point, with the landing rotation.
	/// </summary>
	public void CreateSpaceCapsuleVegetable()
	{
		Vector3 position = this.targetPos.normalized * (this.localPlanet.realRadius + 0.2f);
		VegeProto vegeProto = LDB.veges.Select(9999);
		VegeData vegeData = default(VegeData);
		vegeData.protoId = 9999;
		vegeData.modelIndex = (short)vegeProto.ModelIndex;
		vegeData.pos = position;
		vegeData.rot = this.targetRot;
		vegeData.scl = Vector3.one;
		vegeData.hash.InitHashBits(vegeData.pos.x, vegeData.pos.y, vegeData.pos.z);
		int vegeId = this.localPlanet.factory.AddVegeData(vegeData);
		VegeData[] vegePool = this.localPlanet.factory.vegePool;
		// The GPU instance model is registered and its id stored in the pool entry, so the pool
		// array must be re-indexed after AddVegeData.
		vegePool[vegeId].modelId = this.localPlanet.factoryModel.gpuiManager.AddModel((int)vegeData.modelIndex, vegeId, position, this.targetRot, true);
		ColliderData[] colliders = vegeProto.prefabDesc.colliders;
		for (int i = 0; colliders != null && i < colliders.Length; i++)
		{
			// Each collider is bound with the entry's current colliderId, and the returned id
			// replaces it, so the colliders are linked one after another.
			vegePool[vegeId].colliderId = this.localPlanet.physics.AddColliderData(colliders[i].BindToObject(vegeId, vegePool[vegeId].colliderId, EObjectType.Vegetable, position, this.targetRot, Vector3.one));
		}
		this.localPlanet.physics.SetPlanetPhysicsColliderDirty();
	}

	public override void GameTick()
	{
		this.spaceCapsule.landanim.enabled = true;
		this.spaceCapsule.landanim.weight = 1f;
		this.spaceCapsule.landanim.speed = 0f;
		this.gameData.hidePlayerModel = true;
		// The controller stays disabled in every stage except Drive; the ArriveA, DFCloseup,
		// ArriveB and Land branches also disable it themselves.
		this.gameData.disableController = (this.stage != GuideMissionStandardMode.Stage.Drive);
		VectorLF3 offset = this.player.uPosition - this.localPlanet.uPosition;
		double distance = offset.magnitude;
		// Altitude is taken before this tick moves the player, so the stage checks below use last
		// tick's position.
		float altitude = (float)distance - this.localPlanet.realRadius;
		if (this.stage == GuideMissionStandardMode.Stage.Curve)
		{
			this.sailPoser.disableFov = true;
			offset = this.player.uPosition - GameMain.localStar.uPosition;
			distance = offset.magnitude;
			// Speed scales with distance from the star in star radii: at 2 radii or less the
			// factor is 0.1; at 5 radii (5-2)*0.3 = 0.9 gives 1.0, the maximum.
			float speedFactor = Mathf.Clamp(((float)distance / GameMain.localStar.physicsRadius - 2f) * 0.3f, 0f, 0.9f) + 0.1f;
			this.curveSpeed = this.spaceCapsule.speedOverCurveTime.Evaluate(this.curveDistance / this.curveLength) * speedFactor;
			// Every tick is treated as exactly 1/60 s, so progress depends on tick count rather
			// than wall time.
			this.curveDistance += (float)((double)this.curveSpeed * 0.016666666666666666);
			NGPT.Path.Location locationByLength = this.bezierPath.GetLocationByLength(this.curveDistance * 1f, -1, Space.World);
			Vector3 point = this.bezierPath.GetPoint(locationByLength, Space.World) / 1f;
			Vector3 derivative = this.bezierPath.GetDerivative(locationByLength, Space.World);
			Vector3 direction = derivative.normalized;
			Quaternion curveRot = Quaternion.LookRotation(direction, Vector3.up);
			// The capsule's turn since last tick is applied to both camera rotations, keeping the
			// camera's view relative to the capsule.
			Quaternion deltaRot = curveRot * Quaternion.Inverse(this.lastURot);
			this.sailPoser.targetURot = deltaRot * this.sailPoser.targetURot;
			this.sailPoser.targetURotWanted = deltaRot * this.sailPoser.targetURotWanted;
			this.player.uPosition = point;
			this.player.uRotation = curveRot;
			this.player.uVelocity = direction * this.curveSpeed;
			this.lastURot = this.player.uRotation;
			// The camera is pulled toward the flight direction between 15 and 18 s, above speed
			// 3000, or in the last 1000 units of path.
			bool alignCamera = (this.curveTime > 15f && this.curveTime < 18f) || this.curveSpeed > 3000f || this.curveLength - this.curveDistance < 1000f;
			if (this.curveLength - this.curveDistance < 1000f)
			{
				this.sailPoser.disableRot = true;
			}
			else
			{
				this.sailPoser.disableRot = false;
			}
			// Field of view widens logarithmically with speed: at 2000, 55 + ln(2) * 15 is about
			// 65.4 degrees.
			this.sailPoser.fov = 55f + Mathf.Log(this.curveSpeed / 2000f + 1f) * 15f;
			if (alignCamera)
			{
				// Mouse movement weakens the pull; a movement magnitude of 10 or more cancels it,
				// and at rest it is 1.5% per tick.
				float alignRate = Mathf.Clamp01(1f - VFInput.mouseMoveAxis.magnitude / 10f) * 0.015f;
				this.sailPoser.targetURot = Quaternion.Slerp(this.sailPoser.targetURot, curveRot, alignRate);
				this.sailPoser.targetURotWanted = Quaternion.Slerp(this.sailPoser.targetURotWanted, curveRot, alignRate);
			}
			this.curveTime += 0.0166666675f;
			// Switching when the next step would overshoot keeps GetLocationByLength from being
			// asked for a length past the path end.
			if (this.curveDistance + this.curveSpeed * 0.016666666666666666 > this.curveLength)
			{
				this.sailPoser.disableRot = false;
				this.curveTime = 0f;
				this.stage = GuideMissionStandardMode.Stage.Drive;
			}
			this.spaceCapsule.animTime = 0f;
			if (this.curveTime > 7.5f && !this.tip1Played)
			{
				UIRoot.instance.uiGame.RequestAdvisorTip(1);
				this.tip1Played = true;
			}
			if (this.curveTime > 36f && !this.tip2Played)
			{
				UIRoot.instance.uiGame.RequestAdvisorTip(2);
				this.tip2Played = true;
			}
			// The local planet is forced once altitude is under 9000, ahead of the Drive stage's
			// own 5000 threshold.
			this.forceLocalPlanet = (altitude < 9000f);
		}
		else if (this.stage == GuideMissionStandardMode.Stage.Drive)
		{
			UIRoot.instance.uiGame.prologueSubtitle._Close();
			this.sailPoser.disableFov = false;
			this.gameData.disableController = false;
			// Player steering is allowed here, but speed is capped at 500.
			if (this.player.uVelocity.magnitude > 500.0)
			{
				this.player.uVelocity = this.player.uVelocity.normalized * 500.0;
			}
			if (altitude < 400f)
			{
				// Captures current velocity and position as the starting state the descent
				// integrates from.
				this.stage = GuideMissionStandardMode.Stage.ArriveA;
				this.arriveHorzSpeedWanted = 70.0;
				this.arriveUVel = this.player.uVelocity;
				this.arriveUPos = this.player.uPosition;
				this.arriveLandTime = 0f;
				this.closeupTime = 0f;
			}
			if (altitude < 900f)
			{
				double speed = this.player.uVelocity.magnitude;
				// Below 900 altitude, speed approaches 100, the fixed point of s*0.98+2; 500
				// becomes 492 on the first tick.
				speed = speed * 0.98 + 2.0;
				this.player.uVelocity = this.player.uVelocity.normalized * speed;
			}
			// In combat mode with tips shown, tip 3 is skipped so the same flag can later gate tip
			// 59 instead.
			if (altitude < 600f && (!this.gameData.gameDesc.isCombatMode || !UIAdvisorTip.showAdvisorTips) && !this.tip3Played)
			{
				UIRoot.instance.uiGame.RequestAdvisorTip(3);
				this.tip3Played = true;
			}
			this.forceLocalPlanet = (altitude < 5000f);
			this.lastURot = this.player.uRotation;
			this.spaceCapsule.animTime = 0f;
		}
		else if (this.stage == GuideMissionStandardMode.Stage.ArriveA || this.stage == GuideMissionStandardMode.Stage.DFCloseup)
		{
			this.gameData.disableController = true;
			VectorLF3 planetToArrive = this.arriveUPos - this.localPlanet.uPosition;
			VectorLF3 horzVel;
			VectorLF3 vertVel;
			Maths.HorzVertVector(this.arriveUVel, planetToArrive.normalized, out horzVel, out vertVel);
			// closeupTime stays 0 in ArriveA, so descent is 20 there; in DFCloseup it drops by 3
			// per second to a floor of 5 after 5 s.
			float descendSpeed = 20f - this.closeupTime * 3f;
			if (descendSpeed < 5f)
			{
				descendSpeed = 5f;
			}
			// The target velocity keeps the current horizontal heading at the wanted speed and
			// adds a fixed downward component along the radial direction.
			VectorLF3 wantedVel = horzVel.normalized * this.arriveHorzSpeedWanted - planetToArrive.normalized * (double)descendSpeed;
			float velAngle = Vector3.Angle(wantedVel, this.arriveUVel);
			// Larger angles get a smaller blend fraction; at full control and 10 degrees the rate
			// is 0.7/10 = 0.07 per tick.
			float steerRate = this.arriveControl * 0.7f / Mathf.Max(5f, velAngle);
			this.arriveUVel = Vector3.Slerp(this.arriveUVel, wantedVel, steerRate);
			this.arriveUPos += this.arriveUVel * 0.016666666666666666;
			this.player.uPosition = this.arriveUPos;
			this.player.uVelocity = this.arriveUVel;
			// The capsule only slowly turns toward its velocity, with the radial direction as up.
			this.player.uRotation = Quaternion.Slerp(this.player.uRotation, Quaternion.LookRotation(this.arriveUVel, planetToArrive.normalized), 0.005f);
			this.lastURot = this.player.uRotation;
			if (this.stage == GuideMissionStandardMode.Stage.ArriveA)
			{
				// From 70 at entry, 0.05 per tick reaches 40 after 600 ticks, i.e. 10 s, unless
				// the close-up interrupts.
				this.arriveHorzSpeedWanted -= 0.05;
				this.arriveControl += 0.008333334f;
				if (this.arriveControl > 1f)
				{
					this.arriveControl = 1f;
				}
				GameCamera.instance.sailOverride = true;
				// The camera target trails the capsule by 10 units per second of arrival time.
				this.sailPoser.targetUPos = this.player.uPosition + Maths.QRotateLF(this.player.uRotation, new VectorLF3(0f, 0f, -this.arriveLandTime * 10f));
				this.arriveLandTime += 0.0166666675f;
				if (this.gameData.gameDesc.isCombatMode && UIAdvisorTip.showAdvisorTips)
				{
					ObjectPool<DFGBaseComponent> bases = this.localPlanet.factory.enemySystem.bases;
					DFGBaseComponent nearestBase = null;
					Vector3 nearestPos = Vector3.zero;
					float nearestSqrDist = 1E+10f;
					// Slot 0 is skipped, and slots whose stored id differs from the index are
					// ignored as vacant.
					for (int i = 1; i < bases.cursor; i++)
					{
						DFGBaseComponent baseComponent = bases[i];
						if (baseComponent != null && baseComponent.id == i)
						{
							ref EnemyData enemy = ref this.localPlanet.factory.enemyPool[baseComponent.enemyId];
							Vector3 toEnemy = (Vector3)enemy.pos - this.player.position;
							float sqrMagnitude = toEnemy.sqrMagnitude;
							if (sqrMagnitude < nearestSqrDist)
							{
								nearestBase = baseComponent;
								nearestPos = (Vector3)enemy.pos;
								nearestSqrDist = sqrMagnitude;
							}
						}
					}
					if (nearestBase != null)
					{
						// The wanted speed is already 69.95 on the first tick, so tip 59 fires at
						// once when a base exists.
						if (this.arriveHorzSpeedWanted <= 70.0 && !this.tip3Played)
						{
							UIRoot.instance.uiGame.RequestAdvisorTip(59);
							this.tip3Played = true;
						}
						// 64.8 is reached after 104 ticks (about 1.7 s) and 64 after 120 ticks (2
						// s), so the sound leads the close-up.
						if (this.arriveHorzSpeedWanted <= 64.80000305175781 && !this.sfxDfPlayed)
						{
							VFAudio encounterSfx = VFAudio.Create("encounter-df", null, Vector3.zero, false, 0, -1, -1L);
							// Multiplied by the sound volume this yields max(music volume, 0.9 *
							// sound volume); the 0.0001 prevents division by zero.
							encounterSfx.volumeMultiplier = Mathf.Max(VFAudio.finalMusicVolume, VFAudio.finalSoundVolume * 0.9f) / (VFAudio.finalSoundVolume + 0.0001f);
							encounterSfx.Play();
							this.sfxDfPlayed = true;
						}
						if (this.arriveHorzSpeedWanted <= 64.0)
						{
							this.closeupDFBase = nearestBase;
							this.closeupLPos = nearestPos.normalized * (this.localPlanet.realRadius + 8f);
							this.stage = GuideMissionStandardMode.Stage.DFCloseup;
							this.closeupTime = 0f;
							UIRoot.instance.uiGame.prologueScanner._Open();
						}
					}
				}
			}
			else
			{
				// From 64 this rate takes about 1128 ticks, roughly 18.8 s, to reach 40, which
				// sets the close-up's length.
				this.arriveHorzSpeedWanted -= 0.021266667048136394;
				this.arriveControl += 0.008333334f;
				if (this.arriveControl > 1f)
				{
					this.arriveControl = 1f;
				}
				GameCamera.instance.sailOverride = true;
				this.sailPoser.disableRot = true;
				this.sailPoser.disableDist = true;
				this.sailPoser.disableFov = true;
				this.sailPoser.disablePose = true;
				this.gameData.disableController = true;
				this.arriveLandTime += 0.0166666675f;
				this.closeupTime += 0.0166666675f;
				// approachLerp ramps between 0.5 and 3 s, tiltLerp between 3 and about 6.3 s, and
				// zoomLerp between 7 and about 7.3 s.
				float approachLerp = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((this.closeupTime - 0.5f) * 0.4f));
				float zoomLerp = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((this.closeupTime - 7f) * 3.5f));
				float tiltLerp = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((this.closeupTime - 3f) * 0.3f));
				this.sailPoser.targetUPos = this.player.uPosition + Maths.QRotateLF(this.player.uRotation, new VectorLF3(0f, 0f, -this.arriveLandTime * 10f));
				CameraPose cameraPose = this.CalcSailPosePose();
				if (approachLerp <= 0f)
				{
					// While approach is 0 the anchor follows the default pose, pushed ahead along
					// the capsule's velocity in planet-local space.
					this.closeupCamStayPos = cameraPose.position + this.localPlanet.runtimeRotation.QInvRotate(this.player.uVelocity) * 1.4f;
				}
				Vector3 stayDir = this.closeupCamStayPos.normalized;
				Vector3 baseDir = this.closeupLPos.normalized;
				// Two candidate camera spots lie 62% of the way from the base direction toward
				// either perpendicular side, at the anchor's distance.
				Vector3 sideAxis = Vector3.Cross(baseDir, stayDir).normalized;
				Vector3 leftDir = Vector3.Cross(sideAxis, baseDir).normalized;
				Vector3 rightDir = Vector3.Cross(baseDir, sideAxis).normalized;
				float stayDist = this.closeupCamStayPos.magnitude;
				Vector3 leftPos = Vector3.Slerp(baseDir, leftDir, 0.62f) * stayDist;
				Vector3 rightPos = Vector3.Slerp(baseDir, rightDir, 0.62f) * stayDist;
				float leftDot = Vector3.Dot(-leftDir, cameraPose.forward);
				float rightDot = Vector3.Dot(-rightDir, cameraPose.forward);
				Vector3 chosenPos = leftPos;
				// rightDir is the negation of leftDir, so rightDot equals -leftDot and the right
				// spot is chosen exactly when leftDot is negative.
				if (rightDot > leftDot && leftDot < 0.2f)
				{
					chosenPos = rightPos;
				}
				Vector3 stayTarget = Vector3.Slerp(this.closeupCamStayPos, chosenPos, approachLerp);
				cameraPose.position = Vector3.Slerp(cameraPose.position, stayTarget, approachLerp);
				Vector3 lookDir = (this.closeupLPos - cameraPose.position).normalized;
				Quaternion lookRot = Quaternion.LookRotation(lookDir, cameraPose.up);
				Quaternion uprightRot = Quaternion.LookRotation(lookDir, baseDir);
				cameraPose.rotation = Quaternion.Lerp(cameraPose.rotation, lookRot, approachLerp);
				// Pulling toward an upright view is stronger the more the camera's up points away
				// from the base direction, and is zero once their dot product reaches 0.4.
				float tiltFactor = Mathf.Max(0f, -Vector3.Dot(baseDir, cameraPose.up) + 0.4f);
				cameraPose.rotation = Quaternion.Lerp(cameraPose.rotation, uprightRot, tiltLerp * tiltLerp * 0.6f * tiltFactor);
				// Field of view narrows from 55 to 11 degrees as the zoom completes.
				cameraPose.fov = 55f * (1f - zoomLerp) + 11f * zoomLerp;
				this.sailPoser.cameraPose = cameraPose;
			}
			this.forceLocalPlanet = true;
			// The exit also applies if ArriveA reaches 40 without a close-up; camera pose control
			// is handed back.
			if (this.arriveHorzSpeedWanted <= 40.0)
			{
				this.arriveHorzSpeedWanted = 40.0;
				this.arriveLandTime = 0f;
				this.stage = GuideMissionStandardMode.Stage.ArriveB;
				this.sailPoser.fov = 55f;
				this.sailPoser.disablePose = false;
			}
			this.spaceCapsule.animTime = 0f;
		}
		else if (this.stage == GuideMissionStandardMode.Stage.ArriveB)
		{
			GameCamera.instance.sailOverride = true;
			this.sailPoser.disableRot = true;
			this.sailPoser.disableDist = true;
			this.gameData.disableController = true;
			VectorLF3 toStar = this.localPlanet.star.uPosition - this.localPlanet.uPosition;
			// The approach heading is the horizontal direction from the landing point toward the
			// sub-star surface point, so the capsule arrives from the star's side.
			VectorLF3 sunwardOffset = this.localPlanet.uPosition + toStar.normalized * (double)this.localPlanet.realRadius - this.targetUPos;
			offset = this.targetUPos - this.localPlanet.uPosition;
			offset = Maths.HorzVector(in sunwardOffset, offset.normalized);
			VectorLF3 approachDir = offset.normalized;
			// The glide starts 300 units along that heading from the target, both ends projected
			// onto the planet surface.
			offset = this.targetUPos + approachDir * 300.0 - this.localPlanet.uPosition;
			Vector3 startPos = offset.normalized * this.localPlanet.realRadius;
			offset = this.targetUPos - this.localPlanet.uPosition;
			Vector3 endPos = offset.normalized * this.localPlanet.realRadius;
			// At this rate the touchdown takes about 857 ticks, roughly 14.3 s, and the clamp
			// below makes the exact comparison to 1.0 reachable.
			this.arriveLandTime += 0.0011666667f;
			if (this.arriveLandTime > 1f)
			{
				this.arriveLandTime = 1f;
			}
			float landLerp = Mathf.Clamp01(this.spaceCapsule.lerpOverArriveTime.Evaluate(this.arriveLandTime));
			// The 1.45 offset is the same height the Land stage pins the player to above the
			// capsule base.
			float height = this.spaceCapsule.heightOverArriveLerp.Evaluate(landLerp) + 1.45f;
			Vector3 capsulePos = Vector3.Slerp(startPos, endPos, landLerp);
			capsulePos = capsulePos.normalized * (this.localPlanet.realRadius + 0.2f + height);
			Vector3 upDir = capsulePos.normalized;
			this.arriveUPos = capsulePos + this.localPlanet.uPosition;
			Quaternion capsuleRot = Quaternion.LookRotation(Maths.HorzVector(endPos - startPos, upDir).normalized, upDir);
			this.arriveUVel = capsuleRot * (Vector3.forward * 30f);
			// At height 20 or more the capsule faces along its path; by height 5 it has fully
			// turned to the landing rotation.
			capsuleRot = Quaternion.Slerp(this.targetURot, capsuleRot, Mathf.Clamp01((height - 5f) / 15f));
			this.player.uPosition = this.arriveUPos;
			this.player.uRotation = capsuleRot;
			this.player.uVelocity = this.arriveUVel;
			this.lastURot = this.player.uRotation;
			// The first half runs a scripted orbiting sail camera; the second half switches to the
			// ground camera locked on the landing point.
			if ((double)this.arriveLandTime < 0.5)
			{
				this.arriveUPosMark = this.arriveUPos;
				this.arriveURotMark = capsuleRot;
				this.sailPoser.targetUPos = this.player.uPosition - Maths.QRotateLF(this.player.uRotation, new VectorLF3(0f, 0f, 70f - this.arriveLandTime * 140f)) + (this.localPlanet.uPosition - this.player.uPosition).normalized * 5.0;
				this.sailPoser.targetURot = (this.sailPoser.targetURotWanted = this.player.uRotation * Quaternion.Euler(20f - this.arriveLandTime * 40f, this.arriveLandTime * 120f, 25f - this.arriveLandTime * 50f));
				this.sailPoser.distCoef = (this.sailPoser.distCoefWanted = 0.3f);
				GameCamera.instance.rtsPoser.distCoefWanted = 1f;
				GameCamera.instance.rtsPoser.distCoef = 1f;
				GameCamera.instance.rtsPoser.pitchCoefWanted = 0.4f;
				GameCamera.instance.rtsPoser.pitchCoef = 0.4f;
				GameCamera.instance.rtsPoser.disableDist = true;
			}
			else
			{
				this.player.controller.memCameraTargetRot = this.targetRot;
				this.player.cameraTarget.position = this.targetPos;
				this.player.cameraTarget.rotation = this.targetRot;
				GameCamera.instance.rtsPoser.distCoefWanted = 0.9f - (this.arriveLandTime - 0.5f) * 0.5f;
				GameCamera.instance.rtsPoser.distCoef = 0.9f - (this.arriveLandTime - 0.5f) * 0.5f;
				GameCamera.instance.rtsPoser.disableDist = true;
				this.player.controller.cameraTargetLockExternal = true;
				this.player.controller.memCameraTargetPos = this.player.cameraTarget.position;
				this.player.controller.memCameraTargetRot = this.player.cameraTarget.rotation;
				GameCamera.instance.overrideGameMode = 0;
			}
			// The capsule animation stays at 0 until 0.6, then runs 10 times faster, reaching 4 at
			// 1.0, where Land continues from 4.
			this.spaceCapsule.animTime = Mathf.Max(0f, (this.arriveLandTime - 0.6f) / 0.1f);
			// The transforming sound is created once and kept until Start or a later run stops it.
			if ((double)this.arriveLandTime > 0.82 && this.land_sfx == null)
			{
				this.land_sfx = VFAudio.Create("prologue-transforming", this.player.transform, Vector3.zero, true, 0, -1, -1L);
				this.land_sfx.occupied = true;
			}
			this.forceLocalPlanet = true;
			if ((double)this.arriveLandTime == 1.0)
			{
				this.player.uVelocity = VectorLF3.zero;
				this.player.controller.velocityOnLanding = Vector3.zero;
				this.arriveLandTime = 0f;
				this.stage = GuideMissionStandardMode.Stage.Land;
			}
		}
		else if (this.stage == GuideMissionStandardMode.Stage.Land)
		{
			this.gameData.disableController = true;
			GameCamera.instance.sailOverride = true;
			this.sailPoser.disableRot = true;
			this.sailPoser.disableDist = true;
			this.arriveLandTime += 0.0166666675f;
			// The player is pinned 1.65 above the surface at the landing point, both in universe
			// and local coordinates, every tick.
			this.player.uPosition = (this.targetUPos - this.localPlanet.uPosition).normalized * (double)(this.localPlanet.realRadius + 0.2f + 1.45f) + this.localPlanet.uPosition;
			this.player.position = this.targetPos.normalized * (this.localPlanet.realRadius + 0.2f + 1.45f);
			this.player.uRotation = this.targetURot;
			this.player.uVelocity = VectorLF3.zero;
			this.player.controller.velocityOnLanding = Vector3.zero;
			this.player.transform.rotation = this.targetRot;
			this.player.controller.memCameraTargetRot = this.targetRot;
			this.player.cameraTarget.rotation = this.targetRot;
			this.spaceCapsule.animTime = 4f + this.arriveLandTime;
			this.gameData.hidePlayerModel = false;
			// After 1 s on the ground the player switches to walking while the capsule animation
			// keeps running.
			if (this.arriveLandTime > 1f)
			{
				this.player.movementState = EMovementState.Walk;
				this.player.animator.Refresh();
			}
			this.forceLocalPlanet = true;
			// After 5 s the guide ends and the scenario is notified of game start and begin.
			if (this.arriveLandTime >= 5f)
			{
				this.isLandReady = true;
				this.arriveLandTime = 5f;
				this.gameData.EndStandardModeGuide(true);
				if (GameMain.gameScenario != null)
				{
					GameMain.gameScenario.NotifyOnGameStart();
				}
				if (GameMain.gameScenario != null)
				{
					GameMain.gameScenario.NotifyOnGameBegin();
				}
			}
		}
		// Total mission time advances by the same fixed 1/60 s step used by every stage.
		this.elapseTime += 0.0166666675f;
	}

	/// <summary>
	/// Rebuilds the sail camera's pose in the current relative frame: behind the target by the
	/// curve distance and raised by 15% of it.
	/// </summary>
	private CameraPose CalcSailPosePose()
	{
		float dist = this.sailPoser.distCurve.Evaluate(this.sailPoser.distCoef);
		VectorLF3 relativePos = this.gameData.relativePos;
		Quaternion relativeRot = this.gameData.relativeRot;
		Vector3 localPos = relativeRot.QInvRotate(this.sailPoser.targetUPos - relativePos);
		Quaternion localRot = Quaternion.Inverse(relativeRot) * this.sailPoser.targetURot;
		Vector3 up = localRot * Vector3.up;
		Vector3 forward = localRot * Vector3.forward;
		return new CameraPose(localPos - forward * dist + up * dist * 0.15f, localRot, this.sailPoser.fov, this.sailPoser.near, this.sailPoser.far);
	}

	public void CalculateCurve()
	{
		// Centres the flight loop on the gas giant this planet orbits if one exists, otherwise on
		// a point at 0.95 of the planet's universe position.
		PlanetData localPlanet = this.gameData.localPlanet;
		StarData localStar = this.gameData.localStar;
		VectorLF3 planetPos = localPlanet.uPosition;
		VectorLF3 orbitCenter = localPlanet.uPosition * 0.95;
		VectorLF3 starPos = localStar.uPosition;
		PlanetData gasGiant = null;
		double moonOrbit = 0.0;
		for (int i = 0; i < localStar.planetCount; i++)
		{
			if (localStar.planets[i].type == EPlanetType.Gas && localStar.planets[i] == localPlanet.orbitAroundPlanet)
			{
				gasGiant = localStar.planets[i];
				orbitCenter = localStar.planets[i].uPosition;
				break;
			}
		}
		// The last non-gas planet whose orbitAroundPlanet equals gasGiant sets moonOrbit; when
		// gasGiant is null, planets with a null orbitAroundPlanet are matched.
		for (int j = 0; j < localStar.planetCount; j++)
		{
			if (localStar.planets[j].type != EPlanetType.Gas && localStar.planets[j].orbitAroundPlanet == gasGiant)
			{
				moonOrbit = localStar.planets[j].orbitRadius * 40000.0;
			}
		}
		// The loop clears that orbit by 2000 and is never tighter than 7000.
		double loopRadius = moonOrbit + 2000.0;
		if (loopRadius < 7000.0)
		{
			loopRadius = 7000.0;
		}
		Vector3 toCenter = (orbitCenter - planetPos).normalized;
		Vector3 centerToStar = (starPos - orbitCenter).normalized;
		Vector3 orbitUp = localPlanet.runtimeOrbitRotation * Vector3.up;
		// side is +1 or -1 depending on which side of the planet-to-center line the star lies,
		// mirroring the turns below.
		float side = (Vector3.Dot(centerToStar, Vector3.Cross(orbitUp, toCenter)) >= 0f) ? 1f : -1f;
		Quaternion tilt = Quaternion.AngleAxis(60f * side, toCenter);
		// The path ends between planet and center, raised 3000 along the orbit's up axis tilted 60
		// degrees; the end tangent points just past the planet and 70 units up.
		VectorLF3 endPoint = planetPos * 0.6 + orbitCenter * 0.4 + Maths.QRotateLF(tilt, (VectorLF3)(orbitUp * 3000f));
		Vector3 endTangent = planetPos * 1.05 - orbitCenter * 0.05 + new VectorLF3(0.0, 70.0, 0.0) - endPoint;
		VectorLF3 endOffset = endPoint - orbitCenter;
		float angle = Vector3.Angle(-toCenter, centerToStar);
		// With a 90 degree angle, turnAngle is 108, twistAngle 151.2, and at loopRadius 7000 the
		// tangent length is 108 * 0.01745 * 7000 * 0.35, about 4618.
		float turnAngle = (360f - angle) * 0.4f;
		float twistAngle = turnAngle + turnAngle * 0.4f;
		float tangentLength = turnAngle * 0.017453292f * (float)loopRadius * 0.35f;
		// The loop point is the end offset turned by turnAngle at loopRadius, lowered by up to
		// half loopRadius once turnAngle reaches 120.
		VectorLF3 loopPoint = Maths.QRotateLF(Quaternion.AngleAxis(turnAngle * side, orbitUp), endOffset).normalized * loopRadius + orbitCenter - (VectorLF3)orbitUp * loopRadius * 0.5 * (double)Mathf.Clamp01(turnAngle / 120f);
		Vector3 loopAxis = Vector3.Cross((Vector3)(endPoint - loopPoint), -endTangent).normalized;
		Vector3 loopForward = Quaternion.AngleAxis(twistAngle, loopAxis) * endTangent.normalized * tangentLength;
		Vector3 loopBack = -loopForward.normalized * 12000f;
		Vector3 endBack = -endTangent.normalized * (tangentLength * 0.7f);
		VectorLF3 startDir = Maths.QRotateLF(Quaternion.AngleAxis(40f, Vector3.down * side), starPos - loopPoint).normalized + new VectorLF3(0.0, 0.25, 0.0);
		// The path begins 80000 from the star, rotated 40 degrees off the star-to-loop direction
		// and lifted slightly.
		VectorLF3 startPoint = startDir.normalized * 80000.0 + starPos;
		VectorLF3 startToStar = (starPos - startPoint).normalized;
		// The star pass point bisects the start and loop directions at 0.8 of the star's physics
		// radius from its center.
		VectorLF3 starPoint = (startToStar + (starPos - loopPoint).normalized).normalized * (double)(localStar.physicsRadius * 0.8f) + starPos;
		Vector3 starToStart = (Vector3)(startPoint - starPoint).normalized;
		Vector3 loopToStar = (Vector3)(starPoint - (loopPoint + (VectorLF3)loopBack)).normalized;
		Vector3 starBack = (starToStart + loopToStar).normalized * 14000f;
		Vector3 starForward = -starBack;
		Vector3 startForward = (Vector3)((starPoint + (VectorLF3)starBack - startPoint).normalized * 24000.0);
		Vector3 startBack = -startForward * 0.15f;
		this.bezierObject = new GameObject("Bezier Path");
		this.bezierObject.transform.localPosition = Vector3.zero;
		this.bezierObject.transform.localRotation = Quaternion.identity;
		NGPT.BezierPath bezierPath = this.bezierObject.AddComponent<NGPT.BezierPath>();
		// Nodes are inserted until exactly four exist: start, star pass, loop and end.
		while (bezierPath.nodeCount < 4)
		{
			bezierPath.InsertNode(0);
		}
		float scale = 1f;
		bezierPath.localLengthError = 0.1f;
		bezierPath.SetMiddleControlPoint(0, startPoint * (double)scale, Space.World);
		bezierPath.SetBackTangent(0, startBack * scale, Space.World);
		bezierPath.SetForwardTangent(0, startForward * scale, Space.World);
		bezierPath.SetMiddleControlPoint(1, starPoint * (double)scale, Space.World);
		bezierPath.SetBackTangent(1, starBack * scale, Space.World);
		bezierPath.SetForwardTangent(1, starForward * scale, Space.World);
		bezierPath.SetMiddleControlPoint(2, loopPoint * (double)scale, Space.World);
		bezierPath.SetBackTangent(2, loopBack * scale, Space.World);
		bezierPath.SetForwardTangent(2, loopForward * scale, Space.World);
		bezierPath.SetMiddleControlPoint(3, endPoint * (double)scale, Space.World);
		bezierPath.SetBackTangent(3, endBack * scale, Space.World);
		bezierPath.SetForwardTangent(3, endTangent * scale, Space.World);
		// Samples are refreshed after the control points change, so length and lookups below use
		// the new shape.
		bezierPath.ValidateSamples();
		this.bezierPath = bezierPath;
		this.curveLength = bezierPath.length / 1f;
		this.curveDistance = 0f;
		this.curveSpeed = this.spaceCapsule.speedOverCurveTime.Evaluate(0f);
	}

	/// <summary>
	/// Stages run in declaration order, except that ArriveA goes to ArriveB directly when no
	/// close-up is triggered.
	/// </summary>
	public enum Stage
	{
		Curve,
		Drive,
		ArriveA,
		DFCloseup,
		ArriveB,
		Land
	}
}
