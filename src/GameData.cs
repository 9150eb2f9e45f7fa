/*
 * Holds the full state of one game and drives it. NewGame or Import builds the galaxy, player and
 * subsystems. GameTick advances them in a fixed order each logic tick, while Update, LateUpdate,
 * OnDraw and OnPostDraw do per-frame work. The local star and planet change only through
 * ArriveStar/ArrivePlanet and their Leave counterparts, and load callbacks finish an arrival once
 * the planet data and factory are ready. Factories fill a slot array in order, and Dyson spheres
 * sit in an array indexed by star. Export writes the state in the same order that Import reads it
 * back.
 */
using System;
using System.IO;
using UnityEngine;

public class GameData
{
	/// <summary>
	/// Star the player is currently at. Only ArriveStar sets it and LeaveStar clears it. Its index
	/// picks the Dyson sphere that OnDraw and OnPostDraw render.
	/// </summary>
	public StarData localStar { get; private set; }

	/// <summary>
	/// Planet the player is at. ArrivePlanet sets it before the planet data may have loaded, so
	/// code that needs its factory checks factoryLoaded first, as localLoadedPlanetFactory does.
	/// </summary>
	public PlanetData localPlanet { get; private set; }

	/// <summary>
	/// Builds a new game from the descriptor. Returns false when the star count is not positive or
	/// the player cannot be created. Each subsystem is constructed and then Init'ed with this
	/// object in a fixed order, and the player is created only after spaceSector, galacticTransport
	/// and both arrays exist.
	/// </summary>
	public bool NewGame(GameDesc _gameDesc)
	{
		if (_gameDesc.starCount <= 0)
		{
			return false;
		}
		// New games start at patch level 15, the same value as CURRENT_PATCH.
		this.patch = 15;
		this.account = AccountData.NULL;
		this.gameName = "";
		this.gameDesc = _gameDesc;
		this.galaxy = UniverseGen.CreateGalaxy(_gameDesc);
		this.preferences = new GamePrefsData();
		this.preferences.Init(this);
		this.history = new GameHistoryData();
		this.history.Init(this);
		this.hidePlayerModel = false;
		this.disableController = false;
		this.spaceSector = new SpaceSector();
		this.spaceSector.Init(this);
		this.galacticTransport = new GalacticTransport();
		this.galacticTransport.Init(this);
		// One Dyson sphere slot per star, indexed by star index. Slots stay null until
		// CreateDysonSphere fills them.
		this.dysonSpheres = new DysonSphere[this.galaxy.starCount];
		// Six factory slots per star, filled from index 0 upward by GetOrCreateFactory. Example:
		// 64 stars give 384 slots.
		this.factories = new PlanetFactory[_gameDesc.starCount * 6];
		this.factoryCount = 0;
		this.mainPlayer = Player.Create(this, _gameDesc.playerProto);
		// A null player stops setup before statistics and the later subsystems are created.
		// Destroy null-checks each field, so it can release this partial state.
		if (this.mainPlayer == null)
		{
			return false;
		}
		this.statistics = new GameStatData();
		this.statistics.Init(this);
		this.warningSystem = new WarningSystem();
		this.warningSystem.Init(this);
		this.abnormalData = new ABN.GameAbnormalityData_0925();
		this.abnormalData.Init(this);
		this.milestoneSystem = new MilestoneSystem();
		this.milestoneSystem.Init(this);
		this.trashSystem = new TrashSystem(this);
		this.gameAchievement = new GameAchievementData();
		this.gameAchievement.Init();
		// History events are registered before SetForNewGame moves the player to the birth planet.
		this.history.RegEvents();
		this.SetForNewGame();
		return true;
	}

	/// <summary>
	/// Frees each subsystem it holds and nulls the field, so a second call finds nothing left to
	/// free. Only the first factoryCount factory slots are visited, because slots are filled in
	/// order from 0.
	/// </summary>
	public void Destroy()
	{
		Debug.Log("GameData.Destroy()");
		if (this.gameAchievement != null)
		{
			this.gameAchievement.Free();
			this.gameAchievement = null;
		}
		if (this.abnormalData != null)
		{
			this.abnormalData.Free();
			this.abnormalData = null;
		}
		if (this.milestoneSystem != null)
		{
			this.milestoneSystem.Free();
			this.milestoneSystem = null;
		}
		if (this.galaxy != null)
		{
			this.galaxy.Free();
			this.galaxy = null;
		}
		if (this.history != null)
		{
			this.history.UnregEvents();
			this.history.Free();
			this.history = null;
		}
		this.hidePlayerModel = false;
		this.disableController = false;
		if (this.factories != null)
		{
			for (int i = 0; i < this.factoryCount; i++)
			{
				if (this.factories[i] != null)
				{
					this.factories[i].Free();
				}
			}
			this.factories = null;
			this.factoryCount = 0;
		}
		if (this.spaceSector != null)
		{
			this.spaceSector.Free();
			this.spaceSector = null;
		}
		if (this.galacticTransport != null)
		{
			this.galacticTransport.Free();
			this.galacticTransport = null;
		}
		if (this.trashSystem != null)
		{
			this.trashSystem.Free();
			this.trashSystem = null;
		}
		if (this.dysonSpheres != null)
		{
			for (int j = 0; j < this.dysonSpheres.Length; j++)
			{
				if (this.dysonSpheres[j] != null)
				{
					this.dysonSpheres[j].Free();
					this.dysonSpheres[j] = null;
				}
			}
			this.dysonSpheres = null;
		}
		if (this.mainPlayer != null)
		{
			this.mainPlayer.Free();
			this.mainPlayer = null;
		}
		if (this.statistics != null)
		{
			this.statistics.Free();
			this.statistics = null;
		}
		if (this.preferences != null)
		{
			this.preferences.Free();
			this.preferences = null;
		}
		if (this.warningSystem != null)
		{
			this.warningSystem.Free();
			this.warningSystem = null;
		}
		if (this.guideMission != null)
		{
			this.guideMission.Free();
			this.guideMission = null;
		}
		// The local planet is cleared directly. LeavePlanet is not called, so no planet unload or
		// handler removal happens here.
		this.localPlanet = null;
	}

	public bool hidePlayerModel { get; set; }

	public bool disableController { get; set; }

	/// <summary>
	/// Created by Player.Create in NewGame or Import. Most tick, frame and arrival methods use it
	/// without a null check, so it must exist before they run.
	/// </summary>
	public Player mainPlayer { get; private set; }

	/// <summary>
	/// Returns the local planet's factory only after it has finished loading. Returns null when
	/// there is no local planet or its factory is still loading. Combat ticking uses it to localize
	/// enemies.
	/// </summary>
	public PlanetFactory localLoadedPlanetFactory
	{
		get
		{
			if (this.localPlanet == null)
			{
				return null;
			}
			if (!this.localPlanet.factoryLoaded)
			{
				return null;
			}
			return this.localPlanet.factory;
		}
	}

	/// <summary>
	/// Non-null only between StartStandardModeGuide and EndStandardModeGuide. guideRunning and
	/// guideComplete are the two null tests on it, so they are always opposite.
	/// </summary>
	public CustomMission guideMission { get; private set; }

	public bool guideRunning
	{
		get
		{
			return this.guideMission != null;
		}
	}

	public bool guideComplete
	{
		get
		{
			return this.guideMission == null;
		}
	}

	/// <summary>
	/// False unless the guide is the standard-mode mission; in that case the mission's own flag is
	/// returned.
	/// </summary>
	public bool isLandReady
	{
		get
		{
			return this.guideMission is GuideMissionStandardMode && ((GuideMissionStandardMode)this.guideMission).isLandReady;
		}
	}

	/// <summary>
	/// Makes a planet local in steps. It leaves the old planet, switches star if the new planet
	/// belongs to another one, then finishes through OnActivePlanetLoaded, either now or when the
	/// planet raises onLoaded. Arriving at the current planet does nothing, and passing null only
	/// leaves the current planet.
	/// </summary>
	public void ArrivePlanet(PlanetData planet)
	{
		if (planet == this.localPlanet)
		{
			return;
		}
		if (this.localPlanet != null)
		{
			this.LeavePlanet();
		}
		if (planet != null)
		{
			if (this.localStar != planet.star)
			{
				this.ArriveStar(planet.star);
			}
			this.localPlanet = planet;
			// planetId is set here and set again in OnActivePlanetFactoryLoaded once the factory
			// is ready.
			this.mainPlayer.planetId = planet.id;
			if (this.localPlanet.loaded)
			{
				this.OnActivePlanetLoaded(this.localPlanet);
				return;
			}
			// The handler removes itself after it fires. LeavePlanet also removes it if the player
			// leaves before loading ends.
			this.localPlanet.onLoaded += this.OnActivePlanetLoaded;
		}
	}

	/// <summary>
	/// Unloads the local planet's factory and detaches both load handlers, so a late load event for
	/// the old planet cannot run arrival logic. mainPlayer.planetId becomes 0 even when there was
	/// no local planet.
	/// </summary>
	public void LeavePlanet()
	{
		if (this.localPlanet != null)
		{
			this.localPlanet.UnloadFactory();
			this.localPlanet.onLoaded -= this.OnActivePlanetLoaded;
			this.localPlanet.onFactoryLoaded -= this.OnActivePlanetFactoryLoaded;
			this.localPlanet = null;
		}
		this.mainPlayer.planetId = 0;
	}

	/// <summary>
	/// Switching star first runs LeaveStar, which also leaves the planet. The new star is loaded
	/// only while GameMain.isRunning. Until the star is loaded, DetermineLocalPlanet returns false
	/// without switching anything.
	/// </summary>
	public void ArriveStar(StarData star)
	{
		if (star == this.localStar)
		{
			return;
		}
		if (this.localStar != null)
		{
			this.LeaveStar();
		}
		if (star != null)
		{
			this.localStar = star;
			if (!star.loaded && GameMain.isRunning)
			{
				star.Load();
			}
		}
	}

	/// <summary>
	/// Leaves the planet before unloading the star, so the local planet never stays set after its
	/// star is gone.
	/// </summary>
	public void LeaveStar()
	{
		this.LeavePlanet();
		if (this.localStar != null)
		{
			this.localStar.Unload();
			this.localStar = null;
		}
	}

	/// <summary>
	/// Continues ArrivePlanet once the planet data has loaded. If the planet is still the local
	/// one, arrival finishes at once when its factory is already loaded; otherwise the factory load
	/// starts and the next handler is attached. The handler unsubscribes itself in every case, so a
	/// planet left before loading just drops it.
	/// </summary>
	public void OnActivePlanetLoaded(PlanetData planet)
	{
		if (this.localPlanet == planet)
		{
			if (planet.factoryLoaded)
			{
				this.OnActivePlanetFactoryLoaded(this.localPlanet);
			}
			else
			{
				planet.LoadFactory();
				this.localPlanet.onFactoryLoaded += this.OnActivePlanetFactoryLoaded;
			}
		}
		planet.onLoaded -= this.OnActivePlanetLoaded;
	}

	/// <summary>
	/// Last step of an arrival. At game tick 0 with the prologue skipped, the player is placed at
	/// the planet's birth point; otherwise the position is kept. The handler unsubscribes itself
	/// whether or not the planet is still local.
	/// </summary>
	public void OnActivePlanetFactoryLoaded(PlanetData planet)
	{
		if (this.localPlanet == planet)
		{
			if (GameMain.gameTick == 0L && DSPGame.SkipPrologue)
			{
				this.InitLandingPlace();
			}
			this.mainPlayer.planetId = this.localPlanet.id;
		}
		planet.onFactoryLoaded -= this.OnActivePlanetFactoryLoaded;
	}

	/// <summary>
	/// Returns the planet's existing factory, or appends a new one at slot factoryCount. The new
	/// slot is recorded on the planet and a matching production statistics entry is created.
	/// Example: with 2 factories, the new one gets index 2 and factoryCount becomes 3. Callers must
	/// stay within the starCount*6 slots.
	/// </summary>
	public PlanetFactory GetOrCreateFactory(PlanetData planet)
	{
		PlanetFactory result;
		if (planet.factory != null)
		{
			result = planet.factory;
		}
		else
		{
			result = new PlanetFactory();
			result.Init(this, planet, this.factoryCount);
			this.factories[this.factoryCount] = result;
			planet.factory = result;
			planet.factoryIndex = this.factoryCount;
			this.statistics.production.CreateFactoryStat(this.factoryCount);
			this.factoryCount++;
		}
		return result;
	}

	/// <summary>
	/// Resets each subsystem for a fresh game, then puts the player on the galaxy's birth planet
	/// and computes the relative frame from it. Only after that are player and history told the
	/// data is ready. ArrivePlanet writes mainPlayer.planetId, so this must run after the player
	/// exists.
	/// </summary>
	public void SetForNewGame()
	{
		this.account = AccountData.me;
		this.preferences.SetForNewGame();
		this.history.SetForNewGame();
		this.mainPlayer.SetForNewGame();
		this.spaceSector.SetForNewGame();
		this.galacticTransport.SetForNewGame();
		this.trashSystem.SetForNewGame();
		this.statistics.SetForNewGame();
		this.milestoneSystem.SetForNewGame();
		PlanetData planet = this.galaxy.PlanetById(this.galaxy.birthPlanetId);
		this.ArrivePlanet(planet);
		this.DetermineRelative();
		this.mainPlayer.SetAfterGameDataReady();
		this.history.SetAfterGameDataReady();
	}

	public void SetReady()
	{
		this.mainPlayer.SetReady();
	}

	/// <summary>
	/// Places the player at the local planet's birth point. The local transform is planet-relative,
	/// while uPosition and uRotation rotate the same point by the planet's runtime rotation and add
	/// the planet's universe position. Both velocities are zeroed so the player starts at rest.
	/// Needs a non-null localPlanet.
	/// </summary>
	public void InitLandingPlace()
	{
		Vector3 birthPoint = this.localPlanet.birthPoint;
		Quaternion rotation = Maths.SphericalRotation(birthPoint, 0f);
		this.mainPlayer.transform.localPosition = birthPoint;
		this.mainPlayer.transform.localRotation = rotation;
		this.mainPlayer.transform.localScale = Vector3.one;
		this.mainPlayer.uPosition = this.localPlanet.uPosition + this.localPlanet.runtimeRotation * birthPoint;
		this.mainPlayer.uRotation = this.localPlanet.runtimeRotation * rotation;
		this.mainPlayer.uVelocity = VectorLF3.zero;
		this.mainPlayer.controller.velocityOnLanding = Vector3.zero;
	}

	/// <summary>
	/// Creates the standard-mode guide, Inits it with this game and starts it. From then on
	/// guideRunning is true and GameTick ticks the mission each tick.
	/// </summary>
	public void StartStandardModeGuide()
	{
		this.guideMission = new GuideMissionStandardMode();
		this.guideMission.Init(this);
		this.guideMission.Start();
	}

	/// <summary>
	/// Applies the skip through a separate mission object. guideMission is not set.
	/// </summary>
	public void SkipStandardModeGuide()
	{
		new GuideMissionStandardMode().Skip(this);
	}

	/// <summary>
	/// Does nothing when no guide is running. With startGame true, the mission's BeforeStartGame
	/// runs before End. Free and the null assignment then make guideComplete true.
	/// </summary>
	public void EndStandardModeGuide(bool startGame = true)
	{
		if (this.guideMission != null)
		{
			if (startGame)
			{
				this.guideMission.BeforeStartGame();
			}
			this.guideMission.End();
			this.guideMission.Free();
			this.guideMission = null;
		}
	}

	/// <summary>
	/// Finds the closest star within a fixed radius of a universe position, then the closest planet
	/// of that star whose surface is within 900 units. Planet distance is centre distance minus
	/// realRadius, so a point below the surface gives a negative value and still counts. Both
	/// outputs stay null when nothing is in range.
	/// </summary>
	public void QueryNearestStarPlanet(VectorLF3 uPos, out StarData nearestStar, out PlanetData nearestPlanet)
	{
		double starRange = 3239999.9141693115;
		double planetRange = 900.0;
		nearestStar = null;
		nearestPlanet = null;
		double minDistance = starRange;
		for (int i = 0; i < (int)this.galaxy.starCount; i++)
		{
			double magnitude = (uPos - this.galaxy.stars[i].uPosition).magnitude;
			if (magnitude < minDistance)
			{
				nearestStar = this.galaxy.stars[i];
				minDistance = magnitude;
			}
		}
		minDistance = planetRange;
		// The loop condition ends at once when no star was found, so planets are never searched
		// without a star.
		for (int j = 0; nearestStar != null && j < nearestStar.planetCount; j++)
		{
			double magnitude2 = (uPos - nearestStar.planets[j].uPosition).magnitude - nearestStar.planets[j].realRadius;
			if (magnitude2 < minDistance)
			{
				nearestPlanet = nearestStar.planets[j];
				minDistance = magnitude2;
			}
		}
	}

	/// <summary>
	/// Refreshes the nearest star and planet for the player, keeping the ones passed in as long as
	/// they stay close enough. A kept star is dropped only beyond 1,800,000 units (half of
	/// 3,600,000). A kept planet is dropped when its surface is more than about 400 units away
	/// (1000 times 0.4). A fresh search then runs only for what was dropped or missing. With no
	/// player, both results are cleared.
	/// </summary>
	public void GetNearestStarPlanet(ref StarData nearestStar, ref PlanetData nearestPlanet)
	{
		if (this.mainPlayer == null)
		{
			nearestStar = null;
			nearestPlanet = null;
			return;
		}
		double starRange = 3239999.9141693115;
		double planetRange = 900.0;
		if (nearestStar != null)
		{
			double magnitude = (this.mainPlayer.uPosition - nearestStar.uPosition).magnitude;
			// Once a star was passed in, any replacement search uses this wider radius instead of
			// the default one.
			starRange = 3600000.0;
			if (magnitude > starRange * 0.5)
			{
				nearestStar = null;
			}
		}
		if (nearestPlanet != null)
		{
			double magnitude2 = (this.mainPlayer.uPosition - nearestPlanet.uPosition).magnitude - nearestPlanet.realRadius;
			// Likewise, after a planet was passed in, the search radius becomes 1000 instead of
			// 900. Example: a planet 350 units above its surface is kept with no search; at 450 it
			// is dropped and every planet of the star is checked within 1000.
			planetRange = 1000.0;
			if (magnitude2 > planetRange * 0.4000000059604645)
			{
				nearestPlanet = null;
			}
		}
		if (nearestStar == null)
		{
			double minDistance = starRange;
			for (int i = 0; i < (int)this.galaxy.starCount; i++)
			{
				double magnitude3 = (this.mainPlayer.uPosition - this.galaxy.stars[i].uPosition).magnitude;
				if (magnitude3 < minDistance)
				{
					nearestStar = this.galaxy.stars[i];
					minDistance = magnitude3;
				}
			}
		}
		// While warping, no planet is reported, although the star search above has already run.
		if (this.mainPlayer.warping)
		{
			nearestPlanet = null;
			return;
		}
		if (nearestPlanet == null)
		{
			double minDistance = planetRange;
			for (int j = 0; nearestStar != null && j < nearestStar.planetCount; j++)
			{
				double magnitude4 = (this.mainPlayer.uPosition - nearestStar.planets[j].uPosition).magnitude - nearestStar.planets[j].realRadius;
				if (magnitude4 < minDistance)
				{
					nearestPlanet = nearestStar.planets[j];
					minDistance = magnitude4;
				}
			}
		}
	}

	/// <summary>
	/// Compares the local star and planet with the nearest ones and moves the player between them.
	/// Returns true when anything changed. It returns false, changing nothing, while the local
	/// star, the local planet or its factory is still loading, so no switch happens mid-load.
	/// </summary>
	public bool DetermineLocalPlanet()
	{
		StarData starData = this.localStar;
		PlanetData planetData = this.localPlanet;
		StarData nearestStar = starData;
		PlanetData nearestPlanet = planetData;
		if (starData != null && !starData.loaded)
		{
			return false;
		}
		if (planetData != null)
		{
			if (!planetData.loaded || !planetData.factoryLoaded || planetData.loading)
			{
				return false;
			}
		}
		this.GetNearestStarPlanet(ref nearestStar, ref nearestPlanet);
		// A running guide that forces a local planet overrides the planet found, provided a star
		// was found.
		if (nearestStar != null && this.guideRunning && this.guideMission.forceLocalPlanet)
		{
			nearestPlanet = this.guideMission.localPlanet;
		}
		bool result = false;
		// At most one kind of step per call. With a local star, the planet is left or joined, and
		// the star is left if it changed. With no local star, only the star is joined. Example:
		// flying from space to a planet of a new star takes one call for ArriveStar and a later
		// call for ArrivePlanet.
		if (starData != null)
		{
			if (planetData != null)
			{
				// A changed planet is only left here. The new one is joined on a later call, once
				// the local planet is null.
				if (nearestPlanet != planetData)
				{
					this.LeavePlanet();
					result = true;
				}
			}
			else if (nearestPlanet != null)
			{
				this.ArrivePlanet(nearestPlanet);
				result = true;
			}
			if (nearestStar != starData)
			{
				this.LeaveStar();
				result = true;
			}
		}
		else if (nearestStar != null)
		{
			this.ArriveStar(nearestStar);
			result = true;
		}
		// The player is notified once per call, however many switches happened.
		if (result && this.mainPlayer != null)
		{
			this.mainPlayer.NotifyLocalAstroChange();
		}
		return result;
	}

	/// <summary>
	/// Sets the reference frame around the player. With a local planet it is the planet's universe
	/// position and runtime rotation. Without one it is the player's own universe position with an
	/// identity rotation. It runs after arrival setup and after each player tick in GameTick.
	/// </summary>
	public void DetermineRelative()
	{
		this.relativePos.x = (this.relativePos.y = (this.relativePos.z = 0.0));
		this.relativeRot.x = (this.relativeRot.y = (this.relativeRot.z = 0f));
		this.relativeRot.w = 1f;
		if (this.localPlanet != null)
		{
			this.relativePos.x = this.localPlanet.uPosition.x;
			this.relativePos.y = this.localPlanet.uPosition.y;
			this.relativePos.z = this.localPlanet.uPosition.z;
			this.relativeRot.x = this.localPlanet.runtimeRotation.x;
			this.relativeRot.y = this.localPlanet.runtimeRotation.y;
			this.relativeRot.z = this.localPlanet.runtimeRotation.z;
			this.relativeRot.w = this.localPlanet.runtimeRotation.w;
			return;
		}
		this.relativePos.x = this.mainPlayer.uPosition.x;
		this.relativePos.y = this.mainPlayer.uPosition.y;
		this.relativePos.z = this.mainPlayer.uPosition.z;
	}

	/// <summary>
	/// Returns -1 when no descriptor is set; otherwise the descriptor's 64-bit seed key.
	/// </summary>
	public long GetClusterSeedKey()
	{
		if (this.gameDesc == null)
		{
			return -1L;
		}
		return this.gameDesc.seedKey64;
	}

	/// <summary>
	/// Returns null for an index outside 0 to starCount-1. Otherwise it returns the existing
	/// sphere, or builds a new one for that star and resets it. Repeated calls for one star return
	/// the same object.
	/// </summary>
	public DysonSphere CreateDysonSphere(int starIndex)
	{
		if (starIndex < 0 || (long)starIndex >= this.galaxy.starCount)
		{
			return null;
		}
		if (this.dysonSpheres[starIndex] != null)
		{
			return this.dysonSpheres[starIndex];
		}
		this.dysonSpheres[starIndex] = new DysonSphere();
		this.dysonSpheres[starIndex].Init(this, this.galaxy.stars[starIndex]);
		this.dysonSpheres[starIndex].ResetNew();
		return this.dysonSpheres[starIndex];
	}

	/// <summary>
	/// Sums the current-tick generation of every existing sphere; 0 when there are none.
	/// </summary>
	public long GetDysonSphereTotalGen()
	{
		long total = 0L;
		foreach (DysonSphere dysonSphere in this.dysonSpheres)
		{
			if (dysonSphere != null)
			{
				total += dysonSphere.energyGenCurrentTick;
			}
		}
		return total;
	}

	/// <summary>
	/// Sets warperMaxCount on each live station in every factory. Station slots start at 1. Only
	/// slots below stationCursor whose component id equals the slot index are changed, which skips
	/// empty slots.
	/// </summary>
	public void SetAllStellarStationMaxWarperCount(int count)
	{
		for (int i = 0; i < this.factoryCount; i++)
		{
			PlanetTransport transport = this.factories[i].transport;
			if (transport != null)
			{
				StationComponent[] stationPool = transport.stationPool;
				int stationCursor = transport.stationCursor;
				for (int j = 1; j < stationCursor; j++)
				{
					if (stationPool[j] != null && stationPool[j].id == j)
					{
						stationPool[j].warperMaxCount = count;
					}
				}
			}
		}
	}

	/// <summary>
	/// Advances the whole game by one logic tick in a fixed order. The order is: statistics and
	/// inventory counts, skills, local and space physics, guide, player, relative frame, Dyson and
	/// factory pre-ticks, factory simulation, combat, craft and defense, trash, Dyson spheres,
	/// space sector, post-ticks, audio, and finally statistics, warnings, milestones and after-tick
	/// bookkeeping. Each Begin/EndSample pair only times the enclosed stage.
	/// </summary>
	public void GameTick(long time)
	{
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Statistics);
		if (!DSPGame.IsMenuDemo)
		{
			this.statistics.PrepareTick();
			this.history.PrepareTick();
		}
		// Inventory is counted before the player's tick and again after it.
		this.mainPlayer.packageUtility.Count();
		PerformanceMonitor.EndSample(ECpuWorkEntry.Statistics);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Skill);
		this.spaceSector.skillSystem.PrepareTick();
		PerformanceMonitor.EndSample(ECpuWorkEntry.Skill);
		this.spaceSector.skillSystem.CollectTempStates();
		// Belt states are cleared and local physics runs only when the local planet's factory is
		// loaded.
		if (this.localPlanet != null && this.localPlanet.factoryLoaded)
		{
			PerformanceMonitor.BeginSample(ECpuWorkEntry.LocalPhysics);
			this.localPlanet.factory.cargoTraffic.ClearStates();
			this.localPlanet.physics.GameTick();
			PerformanceMonitor.EndSample(ECpuWorkEntry.LocalPhysics);
		}
		if (this.spaceSector != null)
		{
			PerformanceMonitor.BeginSample(ECpuWorkEntry.LocalPhysics);
			if (!DSPGame.IsMenuDemo)
			{
				this.spaceSector.physics.GameTick();
			}
			PerformanceMonitor.EndSample(ECpuWorkEntry.LocalPhysics);
		}
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Scenario);
		if (this.guideMission != null)
		{
			this.guideMission.GameTick();
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Scenario);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Player);
		// In the menu demo, the player ticks only on the first GameTick, because demoTicked is set
		// at the end of that call.
		if (this.mainPlayer != null && !this.demoTicked)
		{
			this.mainPlayer.GameTick(time);
		}
		this.DetermineRelative();
		this.mainPlayer.packageUtility.Count();
		this.spaceSector.skillSystem.CollectPlayerStates();
		PerformanceMonitor.EndSample(ECpuWorkEntry.Player);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.DysonSphere);
		for (int i = 0; i < this.dysonSpheres.Length; i++)
		{
			if (this.dysonSpheres[i] != null)
			{
				this.dysonSpheres[i].BeforeGameTick(time);
			}
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.DysonSphere);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Factory);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.PowerSystem);
		// Pre-tick runs for every factory, loaded or not. The Assert flags a null slot below
		// factoryCount, and the null check still skips it.
		for (int j = 0; j < this.factoryCount; j++)
		{
			Assert.NotNull(this.factories[j]);
			if (this.factories[j] != null)
			{
				this.factories[j].BeforeGameTick(time);
			}
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.PowerSystem);
		if (time == 1L)
		{
			Debug.Log("check point before multithread");
		}
		// Multithreaded path. Each Prepare…Data call loads one stage's work for all factories,
		// Schedule starts it and Complete waits for it, so a stage has finished before the next
		// begins. Construction, labs, station belt input, storage, splitters, monitors, station
		// output and digital systems run on this thread between those stages.
		if (GameMain.multithreadSystem.multithreadSystemEnable)
		{
			PerformanceMonitor.BeginSample(ECpuWorkEntry.PowerSystem);
			GameMain.multithreadSystem.PrepareBeforePowerFactoryData(GameMain.localPlanet, this.factories, this.factoryCount, time);
			GameMain.multithreadSystem.Schedule();
			GameMain.multithreadSystem.Complete();
			PerformanceMonitor.EndSample(ECpuWorkEntry.PowerSystem);
			PerformanceMonitor.BeginSample(ECpuWorkEntry.PowerSystem);
			GameMain.multithreadSystem.PreparePowerSystemFactoryData(GameMain.localPlanet, this.factories, this.factoryCount, time, GameMain.mainPlayer);
			GameMain.multithreadSystem.Schedule();
			GameMain.multithreadSystem.Complete();
			PerformanceMonitor.EndSample(ECpuWorkEntry.PowerSystem);
			PerformanceMonitor.BeginSample(ECpuWorkEntry.Construction);
			for (int k = 0; k < this.factoryCount; k++)
			{
				// isActive tells each system whether its factory is on the planet that GameMain
				// reports as local.
				bool isActive = GameMain.localPlanet == this.factories[k].planet;
				if (this.factories[k].constructionSystem != null)
				{
					this.factories[k].constructionSystem.GameTick(time, isActive, false);
				}
			}
			PerformanceMonitor.EndSample(ECpuWorkEntry.Construction);
			for (int l = 0; l < this.factoryCount; l++)
			{
				if (this.factories[l].factorySystem != null)
				{
					this.factories[l].factorySystem.CheckBeforeGameTick();
				}
			}
			PerformanceMonitor.BeginSample(ECpuWorkEntry.Facility);
			GameMain.multithreadSystem.PrepareAssemblerFactoryData(GameMain.localPlanet, this.factories, this.factoryCount, time);
			GameMain.multithreadSystem.Schedule();
			GameMain.multithreadSystem.Complete();
			PerformanceMonitor.BeginSample(ECpuWorkEntry.Lab);
			for (int m = 0; m < this.factoryCount; m++)
			{
				bool isActive2 = GameMain.localPlanet == this.factories[m].planet;
				if (this.factories[m].factorySystem != null)
				{
					this.factories[m].factorySystem.GameTickLabResearchMode(time, isActive2);
				}
			}
			GameMain.multithreadSystem.PrepareLabOutput2NextData(GameMain.localPlanet, this.factories, this.factoryCount, time);
			GameMain.multithreadSystem.Schedule();
			GameMain.multithreadSystem.Complete();
			PerformanceMonitor.EndSample(ECpuWorkEntry.Lab);
			PerformanceMonitor.EndSample(ECpuWorkEntry.Facility);
			PerformanceMonitor.BeginSample(ECpuWorkEntry.Transport);
			GameMain.multithreadSystem.PrepareTransportData(GameMain.localPlanet, this.factories, this.factoryCount, time);
			GameMain.multithreadSystem.Schedule();
			GameMain.multithreadSystem.Complete();
			PerformanceMonitor.EndSample(ECpuWorkEntry.Transport);
			PerformanceMonitor.BeginSample(ECpuWorkEntry.Storage);
			for (int n = 0; n < this.factoryCount; n++)
			{
				if (this.factories[n].transport != null)
				{
					this.factories[n].transport.GameTick_InputFromBelt(time);
				}
			}
			PerformanceMonitor.EndSample(ECpuWorkEntry.Storage);
			PerformanceMonitor.BeginSample(ECpuWorkEntry.Inserter);
			GameMain.multithreadSystem.PrepareInserterData(GameMain.localPlanet, this.factories, this.factoryCount, time);
			GameMain.multithreadSystem.Schedule();
			GameMain.multithreadSystem.Complete();
			PerformanceMonitor.EndSample(ECpuWorkEntry.Inserter);
			PerformanceMonitor.BeginSample(ECpuWorkEntry.Storage);
			for (int i = 0; i < this.factoryCount; i++)
			{
				bool isActive3 = GameMain.localPlanet == this.factories[i].planet;
				if (this.factories[i].factoryStorage != null)
				{
					this.factories[i].factoryStorage.GameTick(time, isActive3);
				}
			}
			PerformanceMonitor.EndSample(ECpuWorkEntry.Storage);
			PerformanceMonitor.BeginSample(ECpuWorkEntry.Belt);
			GameMain.multithreadSystem.PrepareCargoPathsData(GameMain.localPlanet, this.factories, this.factoryCount, time);
			GameMain.multithreadSystem.Schedule();
			GameMain.multithreadSystem.Complete();
			PerformanceMonitor.EndSample(ECpuWorkEntry.Belt);
			PerformanceMonitor.BeginSample(ECpuWorkEntry.Splitter);
			for (int i = 0; i < this.factoryCount; i++)
			{
				if (this.factories[i].cargoTraffic != null)
				{
					this.factories[i].cargoTraffic.SplitterGameTick(time);
				}
			}
			PerformanceMonitor.EndSample(ECpuWorkEntry.Splitter);
			PerformanceMonitor.BeginSample(ECpuWorkEntry.Belt);
			for (int i = 0; i < this.factoryCount; i++)
			{
				if (this.factories[i].cargoTraffic != null)
				{
					this.factories[i].cargoTraffic.MonitorGameTick();
					this.factories[i].cargoTraffic.SpraycoaterGameTick();
					this.factories[i].cargoTraffic.PilerGameTick();
				}
			}
			PerformanceMonitor.EndSample(ECpuWorkEntry.Belt);
			PerformanceMonitor.BeginSample(ECpuWorkEntry.Storage);
			// The station piler level is read once from history and shared by all factories this
			// tick.
			int pilerLevel = GameMain.history.stationPilerLevel;
			for (int i = 0; i < this.factoryCount; i++)
			{
				if (this.factories[i].transport != null)
				{
					this.factories[i].transport.GameTick_OutputToBelt(pilerLevel, time);
					this.factories[i].transport.GameTick_SandboxMode();
				}
			}
			PerformanceMonitor.EndSample(ECpuWorkEntry.Storage);
			PerformanceMonitor.BeginSample(ECpuWorkEntry.LocalCargo);
			GameMain.multithreadSystem.PreparePresentCargoPathsData(GameMain.localPlanet, this.factories, this.factoryCount, time);
			GameMain.multithreadSystem.Schedule();
			GameMain.multithreadSystem.Complete();
			PerformanceMonitor.EndSample(ECpuWorkEntry.LocalCargo);
			PerformanceMonitor.BeginSample(ECpuWorkEntry.Digital);
			for (int i = 0; i < this.factoryCount; i++)
			{
				bool isActive4 = GameMain.localPlanet == this.factories[i].planet;
				if (this.factories[i].digitalSystem != null)
				{
					this.factories[i].digitalSystem.GameTick(isActive4);
				}
			}
			PerformanceMonitor.EndSample(ECpuWorkEntry.Digital);
		}
		else
		{
			// Without multithreading, each factory runs its whole simulation in its own GameTick.
			for (int i = 0; i < this.factoryCount; i++)
			{
				this.factories[i].GameTick(time);
			}
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Factory);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Combat);
		if (this.gameDesc.isCombatMode)
		{
			PlanetFactory planetFactory = this.localLoadedPlanetFactory;
			if (planetFactory != null)
			{
				planetFactory.LocalizeEnemies();
			}
			// Enemy logic runs only after tick 0.
			if (time > 0L)
			{
				PerformanceMonitor.BeginSample(ECpuWorkEntry.Enemy);
				for (int i = 0; i < this.factoryCount; i++)
				{
					this.factories[i].enemySystem.GameTickLogic(time);
					this.factories[i].enemySystem.ExecuteDeferredEnemyChange();
				}
				PerformanceMonitor.EndSample(ECpuWorkEntry.Enemy);
				// Spreads the per-factory key ticks over 60 ticks. Keys run from (time-1)*n/60 up
				// to time*n/60 and, taken modulo n, pick the factories. Example: with n = 3, time
				// 20 gives key 0, time 40 key 1 and time 60 key 2, so each factory gets one key
				// tick per 60 ticks. With n = 120, two factories run per tick. With n = 0 both
				// bounds are 0, so the modulo is never reached.
				long keyBegin = (time - 1L) * (long)this.factoryCount / 60L;
				long keyEnd = time * (long)this.factoryCount / 60L;
				for (long key = keyBegin; key < keyEnd; key += 1L)
				{
					int factoryIndex = (int)(key % (long)this.factoryCount);
					EnemyDFGroundSystem enemySystem = this.factories[factoryIndex].enemySystem;
					if (enemySystem != null)
					{
						enemySystem.DecisionAI();
						enemySystem.KeyTickLogic(time);
						enemySystem.ExecuteDeferredEnemyChange();
						enemySystem.ExecuteDeferredUnitFormation();
						enemySystem.PostKeyTick();
					}
				}
			}
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Combat);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Combat);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Craft);
		if (GameMain.multithreadSystem.multithreadSystemEnable)
		{
			// Ground combat and deferred craft changes run per factory on this thread in both
			// modes.
			for (int i = 0; i < this.factoryCount; i++)
			{
				bool isActive5 = GameMain.localPlanet == this.factories[i].planet;
				this.factories[i].combatGroundSystem.GameTick(time, isActive5);
				this.factories[i].ExecuteDeferredCraftChange();
			}
		}
		else
		{
			for (int i = 0; i < this.factoryCount; i++)
			{
				bool isActive6 = GameMain.localPlanet == this.factories[i].planet;
				this.factories[i].combatGroundSystem.GameTick(time, isActive6);
				this.factories[i].ExecuteDeferredCraftChange();
			}
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Craft);
		PerformanceMonitor.EndSample(ECpuWorkEntry.Combat);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Combat);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Defense);
		if (GameMain.multithreadSystem.multithreadSystemEnable)
		{
			// Defense systems and the planetary field tick per factory on this thread in both
			// modes.
			for (int i = 0; i < this.factoryCount; i++)
			{
				bool isActive7 = GameMain.localPlanet == this.factories[i].planet;
				this.factories[i].defenseSystem.GameTick(time, isActive7);
				this.factories[i].planetATField.GameTick(time, isActive7);
			}
		}
		else
		{
			for (int i = 0; i < this.factoryCount; i++)
			{
				bool isActive8 = GameMain.localPlanet == this.factories[i].planet;
				this.factories[i].defenseSystem.GameTick(time, isActive8);
				this.factories[i].planetATField.GameTick(time, isActive8);
			}
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Defense);
		PerformanceMonitor.EndSample(ECpuWorkEntry.Combat);
		if (time == 1L)
		{
			Debug.Log("check point after multithread");
		}
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Trash);
		this.trashSystem.GameTick(time);
		PerformanceMonitor.EndSample(ECpuWorkEntry.Trash);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.DysonSphere);
		// With multithreading, every sphere ticks first and then all rockets run as one scheduled
		// stage. Single-threaded, each sphere's rockets run right after that sphere's own tick.
		if (GameMain.multithreadSystem.multithreadSystemEnable)
		{
			for (int i = 0; i < this.dysonSpheres.Length; i++)
			{
				if (this.dysonSpheres[i] != null)
				{
					this.dysonSpheres[i].GameTick(time);
				}
			}
			PerformanceMonitor.BeginSample(ECpuWorkEntry.DysonRocket);
			GameMain.multithreadSystem.PrepareRocketFactoryData(this.dysonSpheres, this.dysonSpheres.Length);
			GameMain.multithreadSystem.Schedule();
			GameMain.multithreadSystem.Complete();
			PerformanceMonitor.EndSample(ECpuWorkEntry.DysonRocket);
		}
		else
		{
			for (int i = 0; i < this.dysonSpheres.Length; i++)
			{
				if (this.dysonSpheres[i] != null)
				{
					this.dysonSpheres[i].GameTick(time);
					PerformanceMonitor.BeginSample(ECpuWorkEntry.DysonRocket);
					this.dysonSpheres[i].RocketGameTick();
					PerformanceMonitor.EndSample(ECpuWorkEntry.DysonRocket);
				}
			}
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.DysonSphere);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Combat);
		// Like enemy logic, the space sector ticks only after tick 0.
		if (time > 0L)
		{
			this.spaceSector.GameTick(time);
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Combat);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Combat);
		// The post-tick phase follows the main phase's group order: enemies, ground craft,
		// defense, space craft, then the space model and physics.
		if (this.gameDesc.isCombatMode)
		{
			PerformanceMonitor.BeginSample(ECpuWorkEntry.Enemy);
			for (int i = 0; i < this.factoryCount; i++)
			{
				this.factories[i].enemySystem.PostGameTick();
			}
			PerformanceMonitor.EndSample(ECpuWorkEntry.Enemy);
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Combat);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Combat);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Craft);
		if (GameMain.multithreadSystem.multithreadSystemEnable)
		{
			for (int i = 0; i < this.factoryCount; i++)
			{
				this.factories[i].combatGroundSystem.PostGameTick(time);
			}
		}
		else
		{
			for (int i = 0; i < this.factoryCount; i++)
			{
				this.factories[i].combatGroundSystem.PostGameTick(time);
			}
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Craft);
		PerformanceMonitor.EndSample(ECpuWorkEntry.Combat);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Combat);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Defense);
		if (GameMain.multithreadSystem.multithreadSystemEnable)
		{
			for (int i = 0; i < this.factoryCount; i++)
			{
				this.factories[i].defenseSystem.PostGameTick(time);
			}
		}
		else
		{
			for (int i = 0; i < this.factoryCount; i++)
			{
				this.factories[i].defenseSystem.PostGameTick(time);
			}
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Defense);
		PerformanceMonitor.EndSample(ECpuWorkEntry.Combat);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Combat);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Craft);
		if (this.spaceSector != null)
		{
			this.spaceSector.combatSpaceSystem.PostGameTick(time);
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Craft);
		PerformanceMonitor.EndSample(ECpuWorkEntry.Combat);
		if (this.spaceSector != null)
		{
			PerformanceMonitor.BeginSample(ECpuWorkEntry.LocalPhysics);
			this.spaceSector.model.PostGameTick();
			if (!DSPGame.IsMenuDemo)
			{
				this.spaceSector.physics.PostGameTick();
			}
			PerformanceMonitor.EndSample(ECpuWorkEntry.LocalPhysics);
		}
		if (this.localPlanet != null && this.localPlanet.factoryLoaded)
		{
			PerformanceMonitor.BeginSample(ECpuWorkEntry.LocalAudio);
			this.localPlanet.audio.GameTick();
			PerformanceMonitor.EndSample(ECpuWorkEntry.LocalAudio);
		}
		if (this.spaceSector != null)
		{
			PerformanceMonitor.BeginSample(ECpuWorkEntry.LocalAudio);
			this.spaceSector.audio.GameTick();
			PerformanceMonitor.EndSample(ECpuWorkEntry.LocalAudio);
		}
		if (this.spaceSector != null)
		{
			PerformanceMonitor.BeginSample(ECpuWorkEntry.LocalAudio);
			this.spaceSector.audio.PostGameTick();
			PerformanceMonitor.EndSample(ECpuWorkEntry.LocalAudio);
		}
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Statistics);
		if (!DSPGame.IsMenuDemo)
		{
			this.statistics.GameTick(time);
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Statistics);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Digital);
		if (!DSPGame.IsMenuDemo)
		{
			this.warningSystem.GameTick(time);
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Digital);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Scenario);
		this.milestoneSystem.GameTick(time);
		PerformanceMonitor.EndSample(ECpuWorkEntry.Scenario);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Statistics);
		this.history.AfterTick();
		this.statistics.AfterTick();
		PerformanceMonitor.EndSample(ECpuWorkEntry.Statistics);
		this.preferences.Collect();
		// Marks the demo as ticked once, which stops further player ticks in the menu demo.
		if (DSPGame.IsMenuDemo)
		{
			this.demoTicked = true;
		}
	}

	/// <summary>
	/// Per-frame work outside the logic tick: an inventory count, local and space physics and
	/// audio, the ship renderer and the mecha armour model. Local planet systems run only with its
	/// factory loaded, and space physics is skipped in the menu demo.
	/// </summary>
	public void Update()
	{
		this.mainPlayer.packageUtility.Count();
		if (this.localPlanet != null && this.localPlanet.factoryLoaded)
		{
			PerformanceMonitor.BeginSample(ECpuWorkEntry.LocalPhysics);
			this.localPlanet.physics.Update();
			PerformanceMonitor.EndSample(ECpuWorkEntry.LocalPhysics);
			PerformanceMonitor.BeginSample(ECpuWorkEntry.LocalAudio);
			this.localPlanet.audio.Update();
			PerformanceMonitor.EndSample(ECpuWorkEntry.LocalAudio);
		}
		if (this.spaceSector != null)
		{
			PerformanceMonitor.BeginSample(ECpuWorkEntry.LocalPhysics);
			if (!DSPGame.IsMenuDemo)
			{
				this.spaceSector.physics.Update();
			}
			PerformanceMonitor.EndSample(ECpuWorkEntry.LocalPhysics);
			PerformanceMonitor.BeginSample(ECpuWorkEntry.LocalAudio);
			this.spaceSector.audio.Update();
			PerformanceMonitor.EndSample(ECpuWorkEntry.LocalAudio);
		}
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Renderer);
		if (this.galacticTransport != null)
		{
			this.galacticTransport.shipRenderer.Update();
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Renderer);
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Renderer);
		if (this.mainPlayer.mechaArmorModel != null)
		{
			this.mainPlayer.mechaArmorModel._Update();
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Renderer);
	}

	/// <summary>
	/// Late-frame counterpart of Update, with the same conditions for the local planet and the menu
	/// demo.
	/// </summary>
	public void LateUpdate()
	{
		if (this.localPlanet != null && this.localPlanet.factoryLoaded)
		{
			PerformanceMonitor.BeginSample(ECpuWorkEntry.LocalPhysics);
			this.localPlanet.physics.LateUpdate();
			PerformanceMonitor.EndSample(ECpuWorkEntry.LocalPhysics);
			PerformanceMonitor.BeginSample(ECpuWorkEntry.LocalAudio);
			this.localPlanet.audio.LateUpdate();
			PerformanceMonitor.EndSample(ECpuWorkEntry.LocalAudio);
		}
		if (this.spaceSector != null)
		{
			PerformanceMonitor.BeginSample(ECpuWorkEntry.LocalPhysics);
			if (!DSPGame.IsMenuDemo)
			{
				this.spaceSector.physics.LateUpdate();
			}
			PerformanceMonitor.EndSample(ECpuWorkEntry.LocalPhysics);
			PerformanceMonitor.BeginSample(ECpuWorkEntry.LocalAudio);
			this.spaceSector.audio.LateUpdate();
			PerformanceMonitor.EndSample(ECpuWorkEntry.LocalAudio);
		}
		PerformanceMonitor.BeginSample(ECpuWorkEntry.Renderer);
		if (this.mainPlayer.mechaArmorModel != null)
		{
			this.mainPlayer.mechaArmorModel._LateUpdate();
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.Renderer);
	}

	/// <summary>
	/// Issues draw calls for logistic ships and their UI, the local star's Dyson sphere and the
	/// trash container. The ship UI renderer is updated every frame; only its Draw is skipped when
	/// disableLogisticShip is set.
	/// </summary>
	public void OnDraw(int frame, bool disableLogisticShip, bool disableTrash)
	{
		PerformanceMonitor.BeginSample(ECpuWorkEntry.DrawCall);
		if (this.galacticTransport != null)
		{
			if (!disableLogisticShip)
			{
				this.galacticTransport.shipRenderer.Draw();
			}
			this.galacticTransport.shipUIRenderer.Update();
			if (!disableLogisticShip)
			{
				this.galacticTransport.shipUIRenderer.Draw();
			}
		}
		// Only the local star's sphere is drawn, and only when spheres render in the Dymanic
		// place. The star's index selects the array slot.
		if (this.localStar != null && DysonSphere.renderPlace == ERenderPlace.Dymanic)
		{
			int index = this.localStar.index;
			if (this.dysonSpheres[index] != null)
			{
				this.dysonSpheres[index].DrawModel();
			}
		}
		if (this.trashSystem != null && !disableTrash)
		{
			this.trashSystem.container.Draw();
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.DrawCall);
	}

	/// <summary>
	/// Post-draw pass for the local star's sphere under the same condition, followed by the warning
	/// system's focus detail.
	/// </summary>
	public void OnPostDraw()
	{
		PerformanceMonitor.BeginSample(ECpuWorkEntry.DrawCall);
		if (this.localStar != null && DysonSphere.renderPlace == ERenderPlace.Dymanic)
		{
			int index = this.localStar.index;
			if (this.dysonSpheres[index] != null)
			{
				this.dysonSpheres[index].DrawPost();
			}
		}
		if (this.warningSystem != null)
		{
			this.warningSystem.DrawFocusDetail();
		}
		PerformanceMonitor.EndSample(ECpuWorkEntry.DrawCall);
	}

	/// <summary>
	/// Writes the game in the exact field order Import reads. Any layout change must be made on
	/// both sides, and also in ImportGameDesc and ImportGamePropertyData, which read the leading
	/// part. The version written is PATCH_BATTLE_BASE_FLEET_PORT (10), so on load every version
	/// check up to 9 passes and the space sector block is read.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		Stream baseStream = w.BaseStream;
		w.Write(GameData.PATCH_BATTLE_BASE_FLEET_PORT);
		// The patch level is reset to 15 just before it is written.
		this.patch = 15;
		w.Write(this.patch);
		if (this.account == AccountData.me)
		{
			this.account = AccountData.me;
		}
		this.account.Export(w);
		w.Write(this.gameName);
		this.gameDesc.Export(w);
		w.Write(GameMain.gameTick);
		this.gameAchievement.Export(w);
		PerformanceMonitor.EndData(ESaveDataEntry.Header);
		PerformanceMonitor.BeginData(ESaveDataEntry.Preference);
		this.preferences.CollectComplete();
		this.preferences.Export(w);
		PerformanceMonitor.EndData(ESaveDataEntry.Preference);
		PerformanceMonitor.BeginData(ESaveDataEntry.History);
		this.history.Export(w);
		PerformanceMonitor.EndData(ESaveDataEntry.History);
		w.Write(this.hidePlayerModel);
		w.Write(this.disableController);
		PerformanceMonitor.BeginData(ESaveDataEntry.Statistics);
		this.statistics.Export(w);
		PerformanceMonitor.EndData(ESaveDataEntry.Statistics);
		PerformanceMonitor.BeginData(ESaveDataEntry.Player);
		// Only the local planet id is stored, or 0 for none. Import maps it back through
		// PlanetById.
		w.Write((this.localPlanet != null) ? this.localPlanet.id : 0);
		this.mainPlayer.Export(w);
		PerformanceMonitor.EndData(ESaveDataEntry.Player);
		// The count comes before the transport and trash data. The factory blocks that follow it
		// are read back by Import in the same slot order.
		w.Write(this.factoryCount);
		this.galacticTransport.Export(w);
		PerformanceMonitor.BeginData(ESaveDataEntry.Trash);
		this.trashSystem.Export(w);
		PerformanceMonitor.EndData(ESaveDataEntry.Trash);
		for (int i = 0; i < this.factoryCount; i++)
		{
			this.factories[i].Export(baseStream, w);
		}
		PerformanceMonitor.BeginData(ESaveDataEntry.DysonSphere);
		// Writes the array length, then for each slot either a 1 followed by the sphere or a 0 for
		// an empty slot.
		w.Write(this.dysonSpheres.Length);
		for (int j = 0; j < this.dysonSpheres.Length; j++)
		{
			if (this.dysonSpheres[j] != null)
			{
				w.Write(1);
				this.dysonSpheres[j].Export(w);
			}
			else
			{
				w.Write(0);
			}
		}
		PerformanceMonitor.EndData(ESaveDataEntry.DysonSphere);
		PerformanceMonitor.BeginData(ESaveDataEntry.Combat);
		// Writes the space sector's state between BeginSave and EndSave.
		this.spaceSector.BeginSave();
		this.spaceSector.Export(w);
		this.spaceSector.EndSave();
		PerformanceMonitor.EndData(ESaveDataEntry.Combat);
		PerformanceMonitor.BeginData(ESaveDataEntry.History);
		// Two zero ints fill a legacy block. When Import reads version 10, it takes the first as
		// legacy version 0, reads one more int and reads no count, which consumes exactly these
		// two.
		w.Write(0);
		w.Write(0);
		this.abnormalData.Export(w);
		this.milestoneSystem.Export(w);
		PerformanceMonitor.EndData(ESaveDataEntry.History);
		PerformanceMonitor.BeginData(ESaveDataEntry.Digital);
		this.warningSystem.Export(w);
		PerformanceMonitor.EndData(ESaveDataEntry.Digital);
	}

	/// <summary>
	/// Rebuilds the game from a save. Fields added later are read only when the leading version
	/// allows it; otherwise they get new-game defaults. This applies to preferences before version
	/// 1, the two player flags before 2, trash before 5, milestones before 7, warnings before 9 and
	/// the space sector before 10. Achievements and abnormality data are only Init'ed when absent.
	/// </summary>
	public void Import(BinaryReader r)
	{
		Stream baseStream = r.BaseStream;
		int version = r.ReadInt32();
		// Saves before version 4 carry no patch number and load as patch 0.
		this.patch = 0;
		if (version >= 4)
		{
			this.patch = r.ReadInt32();
		}
		this.account = AccountData.NULL;
		if (version >= 3)
		{
			this.account.Import(r);
		}
		// A save with no account, or one older than version 3, is assigned to the current account.
		if (this.account.isNull)
		{
			this.account = AccountData.me;
		}
		this.gameName = r.ReadString();
		this.gameDesc = new GameDesc();
		this.gameDesc.Import(r);
		// The descriptor is also published on DSPGame, and the load file name is cleared.
		DSPGame.GameDesc = this.gameDesc;
		DSPGame.LoadFile = "";
		GameMain.gameTick = r.ReadInt64();
		this.gameAchievement = new GameAchievementData();
		this.gameAchievement.Init();
		if (version >= 7)
		{
			this.gameAchievement.Import(r);
		}
		this.history = new GameHistoryData();
		// The galaxy is generated from the descriptor and then posed for the loaded game time.
		this.galaxy = UniverseGen.CreateGalaxy(this.gameDesc);
		this.galaxy.UpdatePoses(GameMain.gameTime);
		this.spaceSector = new SpaceSector();
		this.spaceSector.Init(this);
		this.factories = new PlanetFactory[this.gameDesc.starCount * 6];
		this.factoryCount = 0;
		PerformanceMonitor.EndData(ESaveDataEntry.Header);
		PerformanceMonitor.BeginData(ESaveDataEntry.Preference);
		this.preferences = new GamePrefsData();
		this.preferences.Init(this);
		if (version >= 1)
		{
			this.preferences.Import(r);
		}
		else
		{
			this.preferences.SetForNewGame();
		}
		// Preferences are restored early, and planet names are regenerated after that.
		this.preferences.EarlyRestore();
		this.galaxy.RegeneratePlanetNames();
		PerformanceMonitor.EndData(ESaveDataEntry.Preference);
		PerformanceMonitor.BeginData(ESaveDataEntry.History);
		// History was constructed above but is only Init'ed here, after the galaxy and preferences
		// exist.
		this.history.Init(this);
		this.history.Import(r);
		PerformanceMonitor.EndData(ESaveDataEntry.History);
		if (version >= 2)
		{
			this.hidePlayerModel = r.ReadBoolean();
			this.disableController = r.ReadBoolean();
		}
		else
		{
			this.hidePlayerModel = false;
			this.disableController = false;
		}
		PerformanceMonitor.BeginData(ESaveDataEntry.Statistics);
		this.statistics = new GameStatData();
		this.statistics.Init(this);
		this.statistics.Import(r);
		PerformanceMonitor.EndData(ESaveDataEntry.Statistics);
		PerformanceMonitor.BeginData(ESaveDataEntry.Player);
		// The saved planet id is resolved now, but arrival waits until every system has loaded at
		// the end.
		int planetId = r.ReadInt32();
		PlanetData planetData = this.galaxy.PlanetById(planetId);
		this.mainPlayer = Player.Create(this, this.gameDesc.playerProto);
		this.mainPlayer.Import(r);
		PerformanceMonitor.EndData(ESaveDataEntry.Player);
		this.factoryCount = r.ReadInt32();
		this.galacticTransport = new GalacticTransport();
		this.galacticTransport.Init(this);
		this.galacticTransport.Import(r);
		PerformanceMonitor.BeginData(ESaveDataEntry.Trash);
		this.trashSystem = new TrashSystem(this);
		if (version >= 5)
		{
			this.trashSystem.Import(r);
		}
		else
		{
			this.trashSystem.SetForNewGame();
		}
		PerformanceMonitor.EndData(ESaveDataEntry.Trash);
		// Each factory reads itself from the stream in slot order, and then its planet is notified
		// that it is calculated.
		for (int i = 0; i < this.factoryCount; i++)
		{
			this.factories[i] = new PlanetFactory();
			this.factories[i].Import(i, this, baseStream, r);
			this.factories[i].planet.NotifyCalculated();
		}
		// The transport network is arranged and its traffic refreshed only after all factories
		// exist.
		this.galacticTransport.Arragement();
		this.galacticTransport.RefreshTraffic(0);
		PerformanceMonitor.BeginData(ESaveDataEntry.DysonSphere);
		// The Assert expects one entry per star. The array gets at least one slot per star, and
		// slot j is bound to star j modulo the star count.
		int sphereCount = r.ReadInt32();
		Assert.True(sphereCount == (int)this.galaxy.starCount);
		if (sphereCount < (int)this.galaxy.starCount)
		{
			sphereCount = (int)this.galaxy.starCount;
		}
		this.dysonSpheres = new DysonSphere[sphereCount];
		for (int j = 0; j < sphereCount; j++)
		{
			int flag = r.ReadInt32();
			if (flag == 1)
			{
				this.dysonSpheres[j] = new DysonSphere();
				this.dysonSpheres[j].Init(this, this.galaxy.stars[j % (int)this.galaxy.starCount]);
				this.dysonSpheres[j].Import(r);
			}
			Assert.True(flag == 1 || flag == 0);
		}
		PerformanceMonitor.EndData(ESaveDataEntry.DysonSphere);
		if (version >= GameData.PATCH_BATTLE_BASE_FLEET_PORT)
		{
			PerformanceMonitor.BeginData(ESaveDataEntry.Combat);
			this.spaceSector.Import(r);
			PerformanceMonitor.EndData(ESaveDataEntry.Combat);
			this.mainPlayer.mecha.CheckCombatModuleDataIsValidPatch();
		}
		else
		{
			this.spaceSector.SetForNewGame();
		}
		PerformanceMonitor.BeginData(ESaveDataEntry.History);
		// Skips a legacy block whose layout depends on its own leading version: an extra int from
		// version 2, one int always, and from version 1 a count followed by that many longs.
		// Example: Export's 0, 0 reads as version 0 plus one int.
		if (version >= 6)
		{
			int legacyVersion = r.ReadInt32();
			if (legacyVersion >= 2)
			{
				r.ReadInt32();
			}
			r.ReadInt32();
			if (legacyVersion >= 1)
			{
				int legacyCount = r.ReadInt32();
				for (int k = 0; k < legacyCount; k++)
				{
					r.ReadInt64();
				}
			}
		}
		this.abnormalData = new ABN.GameAbnormalityData_0925();
		this.abnormalData.Init(this);
		if (version >= 8)
		{
			this.abnormalData.Import(r);
		}
		this.milestoneSystem = new MilestoneSystem();
		this.milestoneSystem.Init(this);
		if (version >= 7)
		{
			this.milestoneSystem.Import(r);
		}
		else
		{
			this.milestoneSystem.SetForNewGame();
		}
		PerformanceMonitor.EndData(ESaveDataEntry.History);
		PerformanceMonitor.BeginData(ESaveDataEntry.Digital);
		this.warningSystem = new WarningSystem();
		this.warningSystem.Init(this);
		if (version >= 9)
		{
			this.warningSystem.Import(r);
		}
		else
		{
			this.warningSystem.SetForNewGame();
		}
		PerformanceMonitor.EndData(ESaveDataEntry.Digital);
		// Arrival happens last, so factories and all systems exist first. With no stored planet,
		// DetermineLocalPlanet picks the nearest star instead.
		if (planetData != null)
		{
			this.ArrivePlanet(planetData);
		}
		else
		{
			this.DetermineLocalPlanet();
		}
		this.DetermineRelative();
		this.mainPlayer.SetAfterGameDataReady();
		this.history.SetAfterGameDataReady();
		this.history.RegEvents();
	}

	/// <summary>
	/// Reads only the save header up to the game descriptor, with the same version rules as Import
	/// and without touching game state.
	/// </summary>
	public static GameDesc ImportGameDesc(BinaryReader r)
	{
		int version = r.ReadInt32();
		if (version >= 4)
		{
			r.ReadInt32();
		}
		AccountData accountData = AccountData.NULL;
		if (version >= 3)
		{
			accountData.Import(r);
		}
		if (accountData.isNull)
		{
			accountData = AccountData.me;
		}
		r.ReadString();
		GameDesc gameDesc = new GameDesc();
		gameDesc.Import(r);
		return gameDesc;
	}

	/// <summary>
	/// Reads the save header, achievements, preferences and history into separate objects and
	/// returns the history's property data. The history is Init'ed with a fresh GameData that has
	/// no subsystems. The long skipped after the descriptor is the saved game tick.
	/// </summary>
	public static ClusterPropertyData ImportGamePropertyData(BinaryReader r)
	{
		int version = r.ReadInt32();
		if (version >= 4)
		{
			r.ReadInt32();
		}
		AccountData accountData = AccountData.NULL;
		if (version >= 3)
		{
			accountData.Import(r);
		}
		if (accountData.isNull)
		{
			accountData = AccountData.me;
		}
		r.ReadString();
		GameDesc gameDesc = new GameDesc();
		gameDesc.Import(r);
		r.ReadInt64();
		if (version >= 7)
		{
			GameAchievementData gameAchievementData = new GameAchievementData();
			gameAchievementData.Init();
			gameAchievementData.Import(r);
		}
		if (version >= 1)
		{
			GamePrefsData gamePrefsData = new GamePrefsData();
			gamePrefsData.Import(r);
		}
		GameHistoryData gameHistoryData = new GameHistoryData();
		gameHistoryData.Init(new GameData());
		gameHistoryData.Import(r);
		return gameHistoryData.propertyData;
	}

	/// <summary>
	/// Patch level of the current game: 15 for new games and after Export, 0 for saves before
	/// version 4. The constants below name levels 1 to 15.
	/// </summary>
	public int patch;

	public const int PATCH_UPGRADE_PC = 1;

	public const int PATCH_UPGRADE_ANIM = 2;

	public const int PATCH_UPGRADE_MONITOR = 3;

	public const int PATCH_LAB_INC_ERROR = 4;

	public const int PATCH_GAMMA_INC_ERROR = 5;

	public const int PATCH_ADVMINER_BUG = 6;

	public const int PATCH_UPGRADE_DISPENSER_AND_STATION = 7;

	public const int PATCH_CARRYING_CAPACITY_OF_COURIER = 8;

	public const int PATCH_STATION_WARPER_MAX_COUNT = 9;

	public const int PATCH_BATTLE_BASE_FLEET_PORT = 10;

	public const int PATCH_REMOVE_EMPTY_FLEETS = 11;

	public const int PATCH_REMOTE_REMOVE_BASEPIT = 12;

	public const int PATCH_REMOVE_UNOWNED_UNITS = 13;

	public const int PATCH_CLEAR_GLOBAL_TARGETS = 14;

	public const int PATCH_CHECK_ALL_CRAFT_IS_VALID = 15;

	/// <summary>
	/// Equals the patch level that NewGame and Export set.
	/// </summary>
	public const int CURRENT_PATCH = 15;

	public AccountData account;

	public string gameName;

	public GameDesc gameDesc;

	public GalaxyData galaxy;

	public GameHistoryData history;

	public GameStatData statistics;

	public GamePrefsData preferences;

	public PlanetFactory[] factories;

	public int factoryCount;

	public SpaceSector spaceSector;

	public GalacticTransport galacticTransport;

	public TrashSystem trashSystem;

	public DysonSphere[] dysonSpheres;

	public MilestoneSystem milestoneSystem;

	public GameAchievementData gameAchievement;

	public ABN.GameAbnormalityData_0925 abnormalData;

	/// <summary>
	/// Set by DetermineRelative to the local planet's or the player's universe position.
	/// </summary>
	public VectorLF3 relativePos = VectorLF3.zero;

	/// <summary>
	/// Set by DetermineRelative to the local planet's runtime rotation, or to identity when there
	/// is no planet.
	/// </summary>
	public Quaternion relativeRot = Quaternion.identity;

	public byte[] screenShot;

	public StarData starmapViewStar;

	public VectorLF3 starmapViewPos = VectorLF3.zero;

	public WarningSystem warningSystem;

	/// <summary>
	/// Set after the first menu-demo tick and checked before ticking the player.
	/// </summary>
	private bool demoTicked;
}
