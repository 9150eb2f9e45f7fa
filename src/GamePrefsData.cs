/*
 * Keeps one save's player preferences and moves them between the running game and a binary stream.
 * Collect and CollectComplete copy values out of the player's build tools, the camera, the UI and
 * static renderer flags into these fields. EarlyRestore, Restore and LateRestore push them back.
 * Export writes a version number (11) and then the fields. Import reads that number and reads each
 * later field only when the stored version includes it, setting a default otherwise. Collect,
 * CollectComplete and the three restore methods do nothing in menu demo mode, and they all go
 * through gameData, so Init must run before them.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class GamePrefsData
{
	/// <summary>
	/// Set by Init and cleared by Free.
	/// </summary>
	public GameData gameData;

	/// <summary>
	/// Camera position in the universe frame, computed in Collect: the camera's local position is
	/// rotated by gameData.relativeRot and then relativePos is added. It is saved as three doubles.
	/// </summary>
	public VectorLF3 cameraUPos;

	/// <summary>
	/// Camera rotation in the universe frame (relativeRot * local rotation). It is saved as four
	/// floats, in the order x, y, z, w.
	/// </summary>
	public Quaternion cameraURot;

	public int reformBrushSize;

	public int reformBrushType;

	public int reformBrushDecalType;

	public int reformBrushColor;

	public Dictionary<int, int> replicatorMultipliers;

	public HashSet<int> tutorialShowing;

	/// <summary>
	/// One dictionary holds both stars and planets. A key that is a multiple of 100 is read as a
	/// star whose id is key / 100, and any other key is read as a planet id. For example, key 300
	/// restores StarById(3), and key 305 restores PlanetById(305).
	/// </summary>
	public Dictionary<int, string> astroNameOverride;

	public Dictionary<int, int> pickFilters;

	public HashSet<int> enemyDropBans;

	/// <summary>
	/// Packed cluster keys. A hive is stored as hiveAstroId - 1000000, and Restore treats any value
	/// below 65536 as a hive. A ground base is stored as (base id &amp; 0xFFFF) | ((factory index +
	/// 1) &lt;&lt; 16), which for any factory index of 0 or more is at least 65536.
	/// </summary>
	public HashSet<int> trackedEnemyClusters;

	/// <summary>
	/// The detail flags mirror static renderer and UI toggles. CollectComplete reads them and
	/// Restore writes them back.
	/// </summary>
	public bool detailPower;

	public bool detailVein;

	public bool detailSpaceGuide;

	public bool detailDefense;

	public bool detailSign;

	public bool detailIcon;

	public bool detailLight;

	/// <summary>
	/// Collect sets this to 0 instead of reading the tool, and LateRestore sets the tool's cursor
	/// type to 0 whatever this holds. Only Export and Import carry the stored value.
	/// </summary>
	public int upgradeCursorType;

	public int dismantleCursorType;

	public bool dysonSphereHideFarSideInEditor;

	public bool dysonSphereHideRocketBodies;

	public int fastBuildBatchSize;

	/// <summary>
	/// Collect writes 1 here, and LateRestore sets the upgrade tool's level to 1 regardless of this
	/// field.
	/// </summary>
	public int upgradeLevel = 1;

	/// <summary>
	/// Import clamps the loaded cursor sizes to the range 1 to 11.
	/// </summary>
	public int upgradeCursorSize = 3;

	public bool upgradeFilterFacility = true;

	public bool upgradeFilterBelt = true;

	public bool upgradeFilterInserter = true;

	public int dismantleCursorSize = 3;

	public bool dismantleFilterFacility = true;

	public bool dismantleFilterBelt = true;

	public bool dismantleFilterInserter = true;

	public bool techTreeShowProperty = true;

	public int turretBurstMode = 1;

	/// <summary>
	/// All six collections are created here, so Free, SetForNewGame and the Load methods can call
	/// Clear on them without null checks.
	/// </summary>
	public GamePrefsData()
	{
		replicatorMultipliers = new Dictionary<int, int>();
		tutorialShowing = new HashSet<int>();
		astroNameOverride = new Dictionary<int, string>();
		pickFilters = new Dictionary<int, int>();
		enemyDropBans = new HashSet<int>();
		trackedEnemyClusters = new HashSet<int>();
	}

	public void Init(GameData _gameData)
	{
		gameData = _gameData;
	}

	/// <summary>
	/// Drops the game reference and empties every collection. Scalar fields keep their values.
	/// </summary>
	public void Free()
	{
		gameData = null;
		replicatorMultipliers.Clear();
		tutorialShowing.Clear();
		astroNameOverride.Clear();
		pickFilters.Clear();
		enemyDropBans.Clear();
		trackedEnemyClusters.Clear();
	}

	/// <summary>
	/// Resets the preferences to their new-game defaults. The camera pose is left as it is. The
	/// decal type copies the brush type, so both start at 1.
	/// </summary>
	public void SetForNewGame()
	{
		reformBrushSize = 3;
		reformBrushType = 1;
		reformBrushDecalType = reformBrushType;
		reformBrushColor = 0;
		replicatorMultipliers.Clear();
		tutorialShowing.Clear();
		astroNameOverride.Clear();
		pickFilters.Clear();
		enemyDropBans.Clear();
		trackedEnemyClusters.Clear();
		detailPower = false;
		detailVein = false;
		detailSpaceGuide = true;
		detailDefense = false;
		detailSign = true;
		detailIcon = true;
		detailLight = true;
		upgradeLevel = 1;
		upgradeCursorType = 0;
		upgradeCursorSize = 3;
		upgradeFilterFacility = true;
		upgradeFilterBelt = true;
		upgradeFilterInserter = true;
		dismantleCursorType = 0;
		dismantleCursorSize = 3;
		dismantleFilterFacility = true;
		dismantleFilterBelt = true;
		dismantleFilterInserter = true;
		dysonSphereHideFarSideInEditor = false;
		dysonSphereHideRocketBodies = false;
		techTreeShowProperty = true;
		turretBurstMode = 1;
	}

	/// <summary>
	/// Takes a light snapshot of the camera pose and the reform, upgrade and dismantle tool
	/// settings. CollectComplete calls this first and then adds everything else.
	/// </summary>
	public void Collect()
	{
		if (!GameMain.instance.isMenuDemo)
		{
			PlayerAction_Build actionBuild = gameData.mainPlayer.controller.actionBuild;
			BuildTool_Reform reformTool = actionBuild.reformTool;
			BuildTool_Dismantle dismantleTool = actionBuild.dismantleTool;
			BuildTool_Upgrade upgradeTool = actionBuild.upgradeTool;
			Transform transform = GameCamera.main.transform;
			VectorLF3 localPosition = (VectorLF3)transform.localPosition;
			Quaternion localRotation = transform.localRotation;
			// Converts the camera's local pose into the universe frame so that it can be stored
			// independently of gameData's relative origin.
			cameraUPos = Maths.QRotateLF(gameData.relativeRot, localPosition) + gameData.relativePos;
			cameraURot = gameData.relativeRot * localRotation;
			reformBrushSize = reformTool.brushSize;
			reformBrushType = reformTool.brushType;
			reformBrushDecalType = reformTool.brushDecalType;
			reformBrushColor = reformTool.brushColor;
			upgradeLevel = 1;
			upgradeCursorType = 0;
			upgradeCursorSize = upgradeTool.cursorSize;
			upgradeFilterFacility = upgradeTool.filterFacility;
			upgradeFilterBelt = upgradeTool.filterBelt;
			upgradeFilterInserter = upgradeTool.filterInserter;
			dismantleCursorType = 0;
			dismantleCursorSize = dismantleTool.cursorSize;
			dismantleFilterFacility = dismantleTool.filterFacility;
			dismantleFilterBelt = dismantleTool.filterBelt;
			dismantleFilterInserter = dismantleTool.filterInserter;
		}
	}

	/// <summary>
	/// Takes the full snapshot: Collect, then each collection, then the static flags. Each
	/// collection is cleared before it is refilled, so nothing stale from an earlier snapshot
	/// survives. If the replicator has no multiplier dictionary, the previous copy is kept
	/// unchanged.
	/// </summary>
	public void CollectComplete()
	{
		if (!GameMain.instance.isMenuDemo)
		{
			Collect();
			UIGame uiGame = UIRoot.instance.uiGame;
			Dictionary<int, int> multipliers = uiGame.replicator.multipliers;
			if (multipliers != null)
			{
				replicatorMultipliers.Clear();
				foreach (KeyValuePair<int, int> item in multipliers)
				{
					replicatorMultipliers[item.Key] = item.Value;
				}
			}
			tutorialShowing.Clear();
			// Only tip entries whose tutorialId equals their functionId are recorded. Restore
			// replays them with both ids set to that value.
			foreach (UITutorialTipEntry item2 in uiGame.tutorialTip.entryShowed)
			{
				if (item2.tutorialId == item2.functionId)
				{
					tutorialShowing.Add(item2.tutorialId);
				}
			}
			astroNameOverride.Clear();
			foreach (StarData star in gameData.galaxy.stars)
			{
				// Stars are stored under astroId and planets under id. Empty or null names are
				// skipped, so only real overrides are saved.
				if (!string.IsNullOrEmpty(star.overrideName))
				{
					astroNameOverride[star.astroId] = star.overrideName;
				}
				PlanetData[] planets = star.planets;
				foreach (PlanetData planetData in planets)
				{
					if (!string.IsNullOrEmpty(planetData.overrideName))
					{
						astroNameOverride[planetData.id] = planetData.overrideName;
					}
				}
			}
			pickFilters.Clear();
			foreach (KeyValuePair<int, int> pickFilter in gameData.mainPlayer.controller.actionPick.pickFilters)
			{
				pickFilters[pickFilter.Key] = pickFilter.Value;
			}
			enemyDropBans.Clear();
			foreach (int item3 in gameData.trashSystem.enemyDropBans)
			{
				enemyDropBans.Add(item3);
			}
			trackedEnemyClusters.Clear();
			foreach (EnemyDFHiveSystem trackingHive in uiGame.dfMonitor.trackingHives)
			{
				// Hives that are null or no longer alive are left out of the snapshot.
				if (trackingHive != null && trackingHive.isAlive)
				{
					trackedEnemyClusters.Add(trackingHive.hiveAstroId - 1000000);
				}
			}
			foreach (DFGBaseComponent trackingBase in uiGame.dfMonitor.trackingBases)
			{
				if (trackingBase != null && trackingBase.id > 0)
				{
					// Example: base id 7 in factory index 2 gives 7 | (3 << 16) = 196615. Restore
					// then recovers factory (196615 >> 16) - 1 = 2 and base 196615 & 0xFFFF = 7.
					trackedEnemyClusters.Add((trackingBase.id & 0xFFFF) | (trackingBase.groundSystem.factory.index + 1 << 16));
				}
			}
			detailPower = PowerSystemRenderer.powerGraphOn;
			detailVein = uiGame.dfVeinOn;
			detailSpaceGuide = uiGame.dfSpaceGuideOn;
			detailDefense = DefenseSystemRenderer.turretGraphOn;
			detailSign = EntitySignRenderer.showSign;
			detailIcon = EntitySignRenderer.showIcon;
			dysonSphereHideFarSideInEditor = UIDysonEditor.hideFarSide;
			dysonSphereHideRocketBodies = DysonRocketRenderer.hideRocketBody;
			techTreeShowProperty = UITechTree.showProperty;
			turretBurstMode = UITurretWindow.burstModeIndex;
		}
	}

	/// <summary>
	/// Applies only the star and planet name overrides. Restore applies them again together with
	/// everything else. A key whose star or planet is not found is skipped.
	/// </summary>
	public void EarlyRestore()
	{
		if (GameMain.instance.isMenuDemo)
		{
			return;
		}
		foreach (KeyValuePair<int, string> item in astroNameOverride)
		{
			int key = item.Key;
			if (key % 100 == 0)
			{
				int astroId = key / 100;
				StarData starData = gameData.galaxy.StarById(astroId);
				if (starData != null)
				{
					starData.overrideName = item.Value;
				}
			}
			else
			{
				PlanetData planetData = gameData.galaxy.PlanetById(key);
				if (planetData != null)
				{
					planetData.overrideName = item.Value;
				}
			}
		}
	}

	/// <summary>
	/// Pushes the saved collections and static flags back into the game. Replicator multipliers,
	/// pick filters and drop bans replace the game's current contents. Tracked hives and bases are
	/// only added, and a Contains check keeps any entries already being tracked from being added
	/// twice.
	/// </summary>
	public void Restore()
	{
		if (GameMain.instance.isMenuDemo)
		{
			return;
		}
		UIGame uiGame = UIRoot.instance.uiGame;
		Dictionary<int, int> multipliers = uiGame.replicator.multipliers;
		if (multipliers != null)
		{
			multipliers.Clear();
			foreach (KeyValuePair<int, int> replicatorMultiplier in replicatorMultipliers)
			{
				multipliers[replicatorMultiplier.Key] = replicatorMultiplier.Value;
			}
		}
		// The same text variable is passed by ref to every PopupTutorialTip call in the loop.
		string text = null;
		foreach (int item in tutorialShowing)
		{
			uiGame.tutorialTip.PopupTutorialTip(item, item, 0, ref text, false);
		}
		foreach (KeyValuePair<int, string> item2 in astroNameOverride)
		{
			int key = item2.Key;
			if (key % 100 == 0)
			{
				int astroId = key / 100;
				StarData starData = gameData.galaxy.StarById(astroId);
				if (starData != null)
				{
					starData.overrideName = item2.Value;
				}
			}
			else
			{
				PlanetData planetData = gameData.galaxy.PlanetById(key);
				if (planetData != null)
				{
					planetData.overrideName = item2.Value;
				}
			}
		}
		// This local shadows the field, so the saved copy is reached through this.pickFilters.
		Dictionary<int, int> pickFilters = gameData.mainPlayer.controller.actionPick.pickFilters;
		pickFilters.Clear();
		foreach (KeyValuePair<int, int> pickFilter in this.pickFilters)
		{
			pickFilters[pickFilter.Key] = pickFilter.Value;
		}
		HashSet<int> enemyDropBans = gameData.trashSystem.enemyDropBans;
		enemyDropBans.Clear();
		foreach (int enemyDropBan in this.enemyDropBans)
		{
			enemyDropBans.Add(enemyDropBan);
		}
		foreach (int trackedEnemyCluster in trackedEnemyClusters)
		{
			if (trackedEnemyCluster < 65536)
			{
				// Adding 1000000 reverses the offset applied in CollectComplete. A hive that is
				// missing or dead is not tracked.
				EnemyDFHiveSystem hiveByAstroId = gameData.spaceSector.GetHiveByAstroId(trackedEnemyCluster + 1000000);
				if (hiveByAstroId != null && hiveByAstroId.isAlive && !uiGame.dfMonitor.trackingHives.Contains(hiveByAstroId))
				{
					uiGame.dfMonitor.trackingHives.Add(hiveByAstroId);
				}
				continue;
			}
			// Unpacks the key: the high bits hold factory index + 1 and the low 16 bits hold the
			// base index.
			int num = (trackedEnemyCluster >> 16) - 1;
			int num2 = trackedEnemyCluster & 0xFFFF;
			// Skips keys that point past the loaded factories.
			if (num >= gameData.factoryCount)
			{
				continue;
			}
			EnemyDFGroundSystem enemySystem = gameData.factories[num].enemySystem;
			// Skips base indices at or past the pool cursor. A base whose id is 0 counts as an
			// empty slot.
			if (num2 < enemySystem.bases.cursor)
			{
				DFGBaseComponent dFGBaseComponent = enemySystem.bases[num2];
				if (dFGBaseComponent != null && dFGBaseComponent.id != 0 && !uiGame.dfMonitor.trackingBases.Contains(dFGBaseComponent))
				{
					uiGame.dfMonitor.trackingBases.Add(dFGBaseComponent);
				}
			}
		}
		PowerSystemRenderer.powerGraphOn = detailPower;
		uiGame.dfVeinOn = detailVein;
		uiGame.dfSpaceGuideOn = detailSpaceGuide;
		DefenseSystemRenderer.turretGraphOn = detailDefense;
		EntitySignRenderer.showSign = detailSign;
		EntitySignRenderer.showIcon = detailIcon;
		UIDysonEditor.hideFarSide = dysonSphereHideFarSideInEditor;
		DysonRocketRenderer.hideRocketBody = dysonSphereHideRocketBodies;
		UITechTree.showProperty = techTreeShowProperty;
		UITurretWindow.burstModeIndex = turretBurstMode;
	}

	/// <summary>
	/// Pushes the saved brush and cursor settings back into the build tools. The upgrade level is
	/// forced to 1 and both cursor types are forced to 0. The camera pose is not restored here.
	/// </summary>
	public void LateRestore()
	{
		if (!GameMain.instance.isMenuDemo)
		{
			PlayerAction_Build actionBuild = gameData.mainPlayer.controller.actionBuild;
			BuildTool_Reform reformTool = actionBuild.reformTool;
			BuildTool_Dismantle dismantleTool = actionBuild.dismantleTool;
			BuildTool_Upgrade upgradeTool = actionBuild.upgradeTool;
			reformTool.brushSize = reformBrushSize;
			reformTool.brushType = reformBrushType;
			reformTool.brushDecalType = reformBrushDecalType;
			reformTool.brushColor = reformBrushColor;
			upgradeTool.upgradeLevel = 1;
			upgradeTool.cursorType = 0;
			upgradeTool.cursorSize = upgradeCursorSize;
			upgradeTool.filterFacility = upgradeFilterFacility;
			upgradeTool.filterBelt = upgradeFilterBelt;
			upgradeTool.filterInserter = upgradeFilterInserter;
			dismantleTool.cursorType = 0;
			dismantleTool.cursorSize = dismantleCursorSize;
			dismantleTool.filterFacility = dismantleFilterFacility;
			dismantleTool.filterBelt = dismantleFilterBelt;
			dismantleTool.filterInserter = dismantleFilterInserter;
		}
	}

	/// <summary>
	/// The write order must match Import exactly. The version 11 comes first, cursor types and
	/// sizes are written as Int16, and each collection is written as a count followed by its
	/// entries.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write(11);
		w.Write(cameraUPos.x);
		w.Write(cameraUPos.y);
		w.Write(cameraUPos.z);
		w.Write(cameraURot.x);
		w.Write(cameraURot.y);
		w.Write(cameraURot.z);
		w.Write(cameraURot.w);
		w.Write(reformBrushSize);
		w.Write(reformBrushType);
		w.Write(reformBrushDecalType);
		w.Write(reformBrushColor);
		SaveReplicatorMultipliers(w);
		w.Write(detailPower);
		w.Write(detailVein);
		w.Write(detailSpaceGuide);
		w.Write(detailDefense);
		w.Write(detailSign);
		w.Write(detailIcon);
		SaveTutorialShowing(w);
		SaveAstroNames(w);
		SavePickFilters(w);
		SaveEnemyDropBans(w);
		SaveTrackedEnemyClusters(w);
		w.Write(upgradeLevel);
		w.Write((short)upgradeCursorType);
		w.Write((short)upgradeCursorSize);
		w.Write(upgradeFilterFacility);
		w.Write(upgradeFilterBelt);
		w.Write(upgradeFilterInserter);
		w.Write((short)dismantleCursorType);
		w.Write((short)dismantleCursorSize);
		w.Write(dismantleFilterFacility);
		w.Write(dismantleFilterBelt);
		w.Write(dismantleFilterInserter);
		w.Write(dysonSphereHideFarSideInEditor);
		w.Write(dysonSphereHideRocketBodies);
		w.Write(techTreeShowProperty);
		w.Write(turretBurstMode);
	}

	/// <summary>
	/// Reads the version first, and every block after the camera pose is gated by it. Example: a
	/// version 3 stream reads the brush size and defaults the brush type, decal and color. It then
	/// reads the multipliers and the detail flags, with detailDefense set to false. It loads the
	/// tutorial list and clears the names, filters, drop bans and tracked clusters. The tool
	/// settings, Dyson, tech tree and turret values all take their defaults.
	/// </summary>
	public void Import(BinaryReader r)
	{
		int num = r.ReadInt32();
		cameraUPos.x = r.ReadDouble();
		cameraUPos.y = r.ReadDouble();
		cameraUPos.z = r.ReadDouble();
		cameraURot.x = r.ReadSingle();
		cameraURot.y = r.ReadSingle();
		cameraURot.z = r.ReadSingle();
		cameraURot.w = r.ReadSingle();
		if (num >= 1)
		{
			reformBrushSize = r.ReadInt32();
			if (num >= 4)
			{
				reformBrushType = r.ReadInt32();
				// Streams older than version 7 have no decal field, so the decal type is derived
				// from the brush type: type 7 becomes 1, and any other type is copied. From
				// version 7 on, the stored decal value overwrites this.
				reformBrushDecalType = ((reformBrushType == 7) ? 1 : reformBrushType);
				if (num >= 7)
				{
					reformBrushDecalType = r.ReadInt32();
				}
				reformBrushColor = r.ReadInt32();
			}
			else
			{
				reformBrushType = 1;
				reformBrushDecalType = ((reformBrushType == 7) ? 1 : reformBrushType);
				reformBrushColor = 0;
			}
			LoadReplicatorMultipliers(r);
			detailPower = r.ReadBoolean();
			detailVein = r.ReadBoolean();
			detailSpaceGuide = r.ReadBoolean();
			if (num >= 10)
			{
				detailDefense = r.ReadBoolean();
			}
			else
			{
				detailDefense = false;
			}
			detailSign = r.ReadBoolean();
			detailIcon = r.ReadBoolean();
		}
		else
		{
			reformBrushSize = 3;
			reformBrushType = 1;
			reformBrushDecalType = ((reformBrushType == 7) ? 1 : reformBrushType);
			reformBrushColor = 0;
			replicatorMultipliers.Clear();
			detailPower = false;
			detailVein = false;
			detailSpaceGuide = true;
			detailDefense = false;
			detailSign = true;
			detailIcon = true;
		}
		if (num >= 2)
		{
			LoadTutorialShowing(r);
		}
		else
		{
			tutorialShowing.Clear();
		}
		if (num >= 5)
		{
			LoadAstroNames(r);
		}
		else
		{
			astroNameOverride.Clear();
		}
		if (num >= 10)
		{
			LoadPickFilters(r);
			LoadEnemyDropBans(r);
		}
		else
		{
			pickFilters.Clear();
			enemyDropBans.Clear();
		}
		if (num >= 11)
		{
			LoadTrackedEnemyClusters(r);
		}
		else
		{
			trackedEnemyClusters.Clear();
		}
		if (num >= 4)
		{
			upgradeLevel = r.ReadInt32();
			upgradeCursorType = r.ReadInt16();
			upgradeCursorSize = r.ReadInt16();
			upgradeFilterFacility = r.ReadBoolean();
			upgradeFilterBelt = r.ReadBoolean();
			upgradeFilterInserter = r.ReadBoolean();
			dismantleCursorType = r.ReadInt16();
			dismantleCursorSize = r.ReadInt16();
			dismantleFilterFacility = r.ReadBoolean();
			dismantleFilterBelt = r.ReadBoolean();
			dismantleFilterInserter = r.ReadBoolean();
			// Keeps the cursor sizes within 1 to 11. For example, a stored 0 becomes 1 and a
			// stored 15 becomes 11.
			if (upgradeCursorSize < 1)
			{
				upgradeCursorSize = 1;
			}
			if (dismantleCursorSize < 1)
			{
				dismantleCursorSize = 1;
			}
			if (upgradeCursorSize > 11)
			{
				upgradeCursorSize = 11;
			}
			if (dismantleCursorSize > 11)
			{
				dismantleCursorSize = 11;
			}
		}
		else
		{
			upgradeLevel = 1;
			upgradeCursorType = 0;
			upgradeCursorSize = 3;
			upgradeFilterFacility = true;
			upgradeFilterBelt = true;
			upgradeFilterInserter = true;
			dismantleCursorType = 0;
			dismantleCursorSize = 3;
			dismantleFilterFacility = true;
			dismantleFilterBelt = true;
			dismantleFilterInserter = true;
		}
		if (num >= 6)
		{
			dysonSphereHideFarSideInEditor = r.ReadBoolean();
		}
		else
		{
			dysonSphereHideFarSideInEditor = false;
		}
		if (num >= 8)
		{
			dysonSphereHideRocketBodies = r.ReadBoolean();
		}
		else
		{
			dysonSphereHideRocketBodies = false;
		}
		if (num >= 9)
		{
			techTreeShowProperty = r.ReadBoolean();
		}
		else
		{
			techTreeShowProperty = true;
		}
		if (num >= 10)
		{
			turretBurstMode = r.ReadInt32();
		}
		else
		{
			turretBurstMode = 1;
		}
	}

	/// <summary>
	/// Writes the count as Int32 and then each key and value pair as two Int32 values. The other
	/// Save methods use the same count-then-entries layout.
	/// </summary>
	public void SaveReplicatorMultipliers(BinaryWriter w)
	{
		w.Write(replicatorMultipliers.Count);
		foreach (KeyValuePair<int, int> replicatorMultiplier in replicatorMultipliers)
		{
			w.Write(replicatorMultiplier.Key);
			w.Write(replicatorMultiplier.Value);
		}
	}

	/// <summary>
	/// Clears the dictionary, then reads the count and that many pairs. If a key repeats, the last
	/// value wins. A count of zero or less reads nothing.
	/// </summary>
	public void LoadReplicatorMultipliers(BinaryReader r)
	{
		replicatorMultipliers.Clear();
		int num = r.ReadInt32();
		for (int i = 0; i < num; i++)
		{
			int key = r.ReadInt32();
			int value = r.ReadInt32();
			replicatorMultipliers[key] = value;
		}
	}

	public void SaveTutorialShowing(BinaryWriter w)
	{
		w.Write(tutorialShowing.Count);
		foreach (int item in tutorialShowing)
		{
			w.Write(item);
		}
	}

	/// <summary>
	/// A set ignores ids that repeat, so the loaded count can be smaller than the stored count.
	/// </summary>
	public void LoadTutorialShowing(BinaryReader r)
	{
		tutorialShowing.Clear();
		int num = r.ReadInt32();
		for (int i = 0; i < num; i++)
		{
			int item = r.ReadInt32();
			tutorialShowing.Add(item);
		}
	}

	public void SaveAstroNames(BinaryWriter w)
	{
		w.Write(astroNameOverride.Count);
		foreach (KeyValuePair<int, string> item in astroNameOverride)
		{
			w.Write(item.Key);
			// BinaryWriter writes the string with a length prefix, and LoadAstroNames reads it
			// back with ReadString.
			w.Write(item.Value);
		}
	}

	public void LoadAstroNames(BinaryReader r)
	{
		astroNameOverride.Clear();
		int num = r.ReadInt32();
		for (int i = 0; i < num; i++)
		{
			int key = r.ReadInt32();
			string value = r.ReadString();
			astroNameOverride[key] = value;
		}
	}

	public void SavePickFilters(BinaryWriter w)
	{
		w.Write(pickFilters.Count);
		foreach (KeyValuePair<int, int> pickFilter in pickFilters)
		{
			w.Write(pickFilter.Key);
			w.Write(pickFilter.Value);
		}
	}

	public void LoadPickFilters(BinaryReader r)
	{
		pickFilters.Clear();
		int num = r.ReadInt32();
		for (int i = 0; i < num; i++)
		{
			int key = r.ReadInt32();
			int value = r.ReadInt32();
			pickFilters[key] = value;
		}
	}

	public void SaveEnemyDropBans(BinaryWriter w)
	{
		w.Write(enemyDropBans.Count);
		foreach (int enemyDropBan in enemyDropBans)
		{
			w.Write(enemyDropBan);
		}
	}

	public void LoadEnemyDropBans(BinaryReader r)
	{
		enemyDropBans.Clear();
		int num = r.ReadInt32();
		for (int i = 0; i < num; i++)
		{
			int item = r.ReadInt32();
			enemyDropBans.Add(item);
		}
	}

	public void SaveTrackedEnemyClusters(BinaryWriter w)
	{
		w.Write(trackedEnemyClusters.Count);
		foreach (int trackedEnemyCluster in trackedEnemyClusters)
		{
			w.Write(trackedEnemyCluster);
		}
	}

	public void LoadTrackedEnemyClusters(BinaryReader r)
	{
		trackedEnemyClusters.Clear();
		int num = r.ReadInt32();
		for (int i = 0; i < num; i++)
		{
			int item = r.ReadInt32();
			trackedEnemyClusters.Add(item);
		}
	}
}
