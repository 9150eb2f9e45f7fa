/*
 * Hub for achievement determinators. Init creates one determinator per achievement proto by
 * reflecting on its DeterminatorName, and GameTick forwards each tick to all of them. Game code
 * reports events through the Notify methods, which raise the matching events that determinators
 * subscribe to. Ticks and Notify calls do nothing unless active is true. The reset methods re-init
 * determinators that are not inited and whose achievement is still locked locally.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class AchievementLogic
{
    public AchievementLogic()
    {
    }

    public GameData gameData { get; private set; }

    /// <summary>
    /// True only when both the platform and the user ID of the local account match those stored in
    /// the game data.
    /// </summary>
    public bool isSelfFormalGame
    {
        get
        {
            return AccountData.me.platform == GameMain.data.account.platform && AccountData.me.userId == GameMain.data.account.userId;
        }
    }

    /// <summary>
    /// Achievements run only when they are enabled, no abnormality is recorded, the save belongs to
    /// this account, and sandbox mode is off. The non-short-circuit &amp; still calls
    /// NothingAbnormal when achievements are disabled.
    /// </summary>
    public bool active
    {
        get
        {
            return this.gameData.gameDesc.achievementEnable & this.gameData.abnormalData.NothingAbnormal() && this.isSelfFormalGame && !this.gameData.gameDesc.isSandboxMode;
        }
    }

	/// <summary>
	/// Handlers receive the planet ID, proto ID and entity ID passed to NotifyOnBuild.
	/// </summary>
	public event Action<int, int, int> onBuild;
	public event Action<int, int, int> beforeDismantleEntity;
	public event Action onGameBegin;
	public event Action<int, int> onAddTrash;
	public event Action onVeinExhausted;
	public event Action<int> onDoReformOpt;
	public event Action onPlanetNameChange;
	public event Action onUploadMilkyWay;
	public event Action onSaveOwnBluePrint;
	public event Action onPickTrash;
	public event Action<GameScenarioLogic.ECustomEvent, int> onCustomEventTriggered;
	public event Action<PlanetData> onLandPlanet;
	public event Action<PlanetData> onLaunchFromPlanet;
	public event Action onSupernovaUITriggered;
	/// <summary>
	/// The enemy is passed by ref, so handlers read the caller's struct instead of a copy.
	/// </summary>
	public event AchievementLogic.DEnemyRefFunc onEnemyKilled;
	public event Action onBuryPit;
	public event Action onPlayerKilled;
	public event Action<int> onUnlockTech;
	public event Action<StarData> onTravelToStar;
	public event Action<int> onVeinReformed;
	public event Action<int, int, int> onDismantleEntity;

    /// <summary>
    /// gameData must be assigned before InitAchievementDeterminators runs, because it is handed to
    /// each determinator's Init.
    /// </summary>
    public void Init(GameData _gameData)
    {
        this.gameData = _gameData;
        this.InitAchievementDeterminators();
    }

    /// <summary>
    /// Frees each determinator and drops the dictionary, then nulls the event fields assigned below
    /// and gameData.
    /// </summary>
    public void Free()
    {
        if (this.determinators != null)
        {
            foreach (KeyValuePair<int, AchievementDeterminator> keyValuePair in this.determinators)
            {
                keyValuePair.Value.Free();
            }
            this.determinators = null;
        }
        this.onBuild = null;
        this.beforeDismantleEntity = null;
        this.onGameBegin = null;
        this.onAddTrash = null;
        this.onDoReformOpt = null;
        this.onPlanetNameChange = null;
        this.onUploadMilkyWay = null;
        this.onSaveOwnBluePrint = null;
        this.onPickTrash = null;
        this.onCustomEventTriggered = null;
        this.onLandPlanet = null;
        this.onLaunchFromPlanet = null;
        this.onUnlockTech = null;
        this.onVeinReformed = null;
        this.onDismantleEntity = null;
        this.gameData = null;
    }

    /// <summary>
    /// Needs Init to have built the determinators first; null entries are skipped.
    /// </summary>
    public void GameTick(long time)
    {
        if (this.active)
        {
            foreach (KeyValuePair<int, AchievementDeterminator> keyValuePair in this.determinators)
            {
                if (keyValuePair.Value != null)
                {
                    keyValuePair.Value.GameTick(time);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the dictionary from scratch. A DeterminatorName that resolves to no type derived
    /// from AchievementDeterminator in that assembly is skipped.
    /// </summary>
    public void InitAchievementDeterminators()
    {
        this.determinators = new Dictionary<int, AchievementDeterminator>();
        Assembly assembly = Assembly.GetAssembly(typeof(AchievementDeterminator));
        AchievementProto[] dataArray = LDB.achievements.dataArray;
        for (int i = 0; i < dataArray.Length; i++)
        {
            if (!string.IsNullOrEmpty(dataArray[i].DeterminatorName))
            {
                AchievementDeterminator achievementDeterminator = assembly.CreateInstance(dataArray[i].DeterminatorName) as AchievementDeterminator;
                if (achievementDeterminator != null)
                {
                    // Dictionary.Add throws on a duplicate achievement ID.
                    this.determinators.Add(dataArray[i].ID, achievementDeterminator);
                    // Determinators for achievements that are already unlocked are stored but not
                    // initialized, so the reset methods can init them later.
                    if (!DSPGame.achievementSystem.IsLocalAchievementUnlocked(dataArray[i].ID))
                    {
                        achievementDeterminator.Init(this.gameData, dataArray[i].ID, dataArray[i].DeterminatorParams);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Like each Notify method, this returns early when inactive and raises its event only when it
    /// has subscribers.
    /// </summary>
    public void NotifyOnBuild(int planetId, int protoId, int entityId)
    {
        if (!this.active)
        {
            return;
        }
        if (this.onBuild != null)
        {
            this.onBuild(planetId, protoId, entityId);
        }
    }

    public void NotifyOnRemovePit()
    {
        if (!this.active)
        {
            return;
        }
        if (this.onBuryPit != null)
        {
            this.onBuryPit();
        }
    }

    public void NotifyBeforeDismantleEntity(int planetId, int protoId, int entityId)
    {
        if (!this.active)
        {
            return;
        }
        if (this.beforeDismantleEntity != null)
        {
            this.beforeDismantleEntity(planetId, protoId, entityId);
        }
    }

    public void NotifyOnGameBegin()
    {
        if (!this.active)
        {
            return;
        }
        if (this.onGameBegin != null)
        {
            this.onGameBegin();
        }
    }

    public void NotifyOnAddTrash(int itemId, int count)
    {
        if (!this.active)
        {
            return;
        }
        if (this.onAddTrash != null)
        {
            this.onAddTrash(itemId, count);
        }
    }

	public void NotifyOnVeinExhausted() {
		if (this.active == false) return;
		if (this.onVeinExhausted != null) {
			this.onVeinExhausted();
        }
	}

	public void NotifyOnDoReformOpt(int timing) {
		if (this.active == false) return;
		if (this.onDoReformOpt != null) {
			this.onDoReformOpt(timing);
        }
	}

    public void NotifyOnPlanetNameChange()
    {
        if (!this.active)
        {
            return;
        }
        if (this.onPlanetNameChange != null)
        {
            this.onPlanetNameChange();
        }
    }

    public void NotifyOnUploadMilkyWay()
    {
        if (!this.active)
        {
            return;
        }
        if (this.onUploadMilkyWay != null)
        {
            this.onUploadMilkyWay();
        }
    }

    public void NotifyOnSaveOwnBluePrint()
    {
        if (!this.active)
        {
            return;
        }
        if (this.onSaveOwnBluePrint != null)
        {
            this.onSaveOwnBluePrint();
        }
    }

    public void NotifyOnPickTrash()
    {
        if (!this.active)
        {
            return;
        }
        if (this.onPickTrash != null)
        {
            this.onPickTrash();
        }
    }

    public void NotifyOnCustomEventTriggered(GameScenarioLogic.ECustomEvent type, int param)
    {
        if (!this.active)
        {
            return;
        }
        if (this.onCustomEventTriggered != null)
        {
            this.onCustomEventTriggered(type, param);
        }
    }

    public void NotifyOnLandPlanet(PlanetData planet)
    {
        if (!this.active)
        {
            return;
        }
        if (this.onLandPlanet != null)
        {
            this.onLandPlanet(planet);
        }
    }

    public void NotifyOnlaunchFromPlanet(PlanetData planet)
    {
        if (!this.active)
        {
            return;
        }
        if (this.onLaunchFromPlanet != null)
        {
            this.onLaunchFromPlanet(planet);
        }
    }

    public void NotifyOnSupernovaUITriggered()
    {
        if (!this.active)
        {
            return;
        }
        if (this.onSupernovaUITriggered != null)
        {
            this.onSupernovaUITriggered();
        }
    }

    /// <summary>
    /// Forwards enemyData by ref, so any change a handler makes reaches the caller.
    /// </summary>
    public void NotifyOnEnemyKill(SkillTarget killer, ref EnemyData enemyData)
    {
        if (!this.active)
        {
            return;
        }
        if (this.onEnemyKilled != null)
        {
            this.onEnemyKilled(killer, ref enemyData);
        }
    }

    public void NotifyOnPlayerKilled()
    {
        if (!this.active)
        {
            return;
        }
        if (this.onPlayerKilled != null)
        {
            this.onPlayerKilled();
        }
    }

    public void NotifyOnUnlockTech(int techId)
    {
        if (!this.active)
        {
            return;
        }
        if (this.onUnlockTech != null)
        {
            this.onUnlockTech(techId);
        }
    }

    public void NotifyOnTravelToStar(StarData star)
    {
        if (!this.active)
        {
            return;
        }
        if (this.onTravelToStar != null)
        {
            this.onTravelToStar(star);
        }
    }

	public void NotifyOnVeinReformed(int type) {
		if (this.active == false) return;
		if (this.onVeinReformed != null) {
			this.onVeinReformed(type);
        }
	}

	public void NotifyOnDismantleEntity(int planetId, int protoId, int entityId) {
		if (this.active == false) return;
		if (this.onDismantleEntity != null) {
			this.onDismantleEntity(planetId, protoId, entityId);
        }
	}

	/// <summary>
	/// Re-inits each stored determinator that is not inited and whose achievement is still locked,
	/// using the proto's parameters; determinators that are already inited are left alone.
	/// </summary>
	public void NotifyResetAllAchievement() {
		foreach (KeyValuePair<int, AchievementDeterminator> keyValuePair in this.determinators) {
			if (keyValuePair.Value != null && keyValuePair.Value.inited == false) {
				if (!DSPGame.achievementSystem.IsLocalAchievementUnlocked(keyValuePair.Value.protoId)) {
					AchievementProto proto = LDB.achievements.Select(keyValuePair.Value.protoId);
					if (proto != null) {
						keyValuePair.Value.Init(this.gameData, proto.ID, proto.DeterminatorParams);
					}
				}
			}
		}
	}

	/// <summary>
	/// Same as NotifyResetAllAchievement for a single ID; an unknown ID or a null entry is ignored.
	/// </summary>
	public void NotifyResetAchievement(int id) {
		if (this.determinators.ContainsKey(id) && this.determinators[id] != null) {
			AchievementDeterminator determinator = this.determinators[id];
			if (determinator.inited == false) {
				if (!DSPGame.achievementSystem.IsLocalAchievementUnlocked(determinator.protoId)) {
					AchievementProto proto = LDB.achievements.Select(determinator.protoId);
					if (proto != null) {
						determinator.Init(this.gameData, proto.ID, proto.DeterminatorParams);
					}
				}
			}
		}
	}

	/// <summary>
	/// Maps each achievement proto ID to its determinator.
	/// </summary>
	public Dictionary<int, AchievementDeterminator> determinators;

	private Assembly runtimeAsm;

	private ACH_FractionatorSpeed fractionatorSpeedListener;

	public delegate void DEnemyRefFunc(SkillTarget killer, ref EnemyData enemy);
}
