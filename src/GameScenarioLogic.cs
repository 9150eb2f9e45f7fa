using UnityEngine;

// Token: 0x02000A28 RID: 2600
public class GameScenarioLogic
{
	// Token: 0x170007C6 RID: 1990
	// (get) Token: 0x06007992 RID: 31122 RVA: 0x0037266A File Offset: 0x0037086A
	// (set) Token: 0x06007993 RID: 31123 RVA: 0x00372672 File Offset: 0x00370872
	public GameData gameData { get; private set; }

	// Token: 0x06007994 RID: 31124 RVA: 0x0037267B File Offset: 0x0037087B
	public GameScenarioLogic(GameData _gameData)
	{
		// Subsystems are not created here; Init must be called before any tick or notification, or
		// those calls hit null fields.
		this.gameData = _gameData;
	}

	// Token: 0x06007995 RID: 31125 RVA: 0x00372690 File Offset: 0x00370890
	public void Init()
	{
		this.advisorLogic = new AdvisorLogic();
		this.advisorLogic.Init(this.gameData);
		this.tutorialLogic = new TutorialLogic();
		this.tutorialLogic.Init(this.gameData);
		this.abnormalityLogic = new AbnormalityLogic();
		this.abnormalityLogic.Init(this.gameData);
		this.achievementLogic = new AchievementLogic();
		this.achievementLogic.Init(this.gameData);
		this.milestoneLogic = new MilestoneLogic();
		this.milestoneLogic.Init(this.gameData);
		this.propertyLogic = new PropertyLogic();
		this.propertyLogic.Init(this.gameData);
		this.cosmicMessageManager = new CosmicMessageManager();
		this.cosmicMessageManager.Init(this.gameData);
		// Up to 64 switches fit in this bit mask; a switch index must be in 0-63, as C# masks the
		// shift count of a long to its low six bits.
		this.switchFlags = 0L;
		this.clearAllAbnormality = false;
	}

	// Token: 0x06007996 RID: 31126 RVA: 0x0037275E File Offset: 0x0037095E
	public void Free()
	{
		if (this.advisorLogic != null)
		{
			this.advisorLogic.Free();
			this.advisorLogic = null;
		}
		if (this.tutorialLogic != null)
		{
			this.tutorialLogic.Free();
			this.tutorialLogic = null;
		}
		if (this.abnormalityLogic != null)
		{
			this.abnormalityLogic.Free();
			this.abnormalityLogic = null;
		}
		if (this.achievementLogic != null)
		{
			this.achievementLogic.Free();
			this.achievementLogic = null;
		}
		if (this.milestoneLogic != null)
		{
			this.milestoneLogic.Free();
			this.milestoneLogic = null;
		}
		if (this.propertyLogic != null)
		{
			this.propertyLogic.Free();
			this.propertyLogic = null;
		}
		if (this.cosmicMessageManager != null)
		{
			this.cosmicMessageManager.Free();
			this.cosmicMessageManager = null;
		}
		this.switchFlags = 0L;
	}

	// Token: 0x06007997 RID: 31127 RVA: 0x0037279C File Offset: 0x0037099C
	public void GameTick(long time)
	{
		// Capsule recycle progress is refreshed every tick, even before the guide is complete.
		this.CollectSpaceCapsuleRecycleProgress();
		if (this.gameData.guideComplete)
		{
			this.advisorLogic.GameTick(time);
			// Tutorials are held back while the player is in combat or dead.
			if (!this.gameData.mainPlayer.combatState && this.gameData.mainPlayer.isAlive)
			{
				this.tutorialLogic.GameTick(time);
			}
			// Sandbox mode skips abnormality, achievement and property checks.
			if (!this.gameData.gameDesc.isSandboxMode)
			{
				this.abnormalityLogic.GameTick(time);
				this.achievementLogic.GameTick(time);
				this.propertyLogic.GameTick(time);
			}
			else if (!this.clearAllAbnormality)
			{
				// In sandbox mode recorded abnormalities are cleared once per load, guarded by the
				// flag so this is not repeated every tick.
				this.clearAllAbnormality = true;
				this.gameData.abnormalData.ClearAbnormality(0);
			}
			// Milestones are still checked in sandbox mode.
			this.milestoneLogic.GameTick(time);
		}
		this.cosmicMessageManager.GameTick(time);
	}

	// Token: 0x06007998 RID: 31128 RVA: 0x0037288E File Offset: 0x00370A8E
	public void LateUpdate()
	{
		this.cosmicMessageManager.LateUpdate();
	}

	// Token: 0x06007999 RID: 31129 RVA: 0x0037289C File Offset: 0x00370A9C
	public void OpenSwitch(int switchIndex)
	{
		// Switch index selects one bit; for example index 3 sets bit value 8.
		this.switchFlags |= 1L << switchIndex;
	}

	// Token: 0x0600799A RID: 31130 RVA: 0x003728B4 File Offset: 0x00370AB4
	public void CloseSwitch(int switchIndex)
	{
		this.switchFlags &= ~(1L << switchIndex);
	}

	// Token: 0x0600799B RID: 31131 RVA: 0x003728CE File Offset: 0x00370ACE
	public bool IsSwitchOn(int switchIndex)
	{
		return (this.switchFlags & 1L << switchIndex) != 0L;
	}

	// Token: 0x0600799C RID: 31132 RVA: 0x003728E8 File Offset: 0x00370AE8
	public void NotifyOnBuild(int planetId, int itemId, int entityId)
	{
		// During batch building only milestones are notified, so advisors, tutorials and
		// achievements do not react to each building placed in a batch.
		if (!PlanetFactory.batchBuild)
		{
			this.advisorLogic.NotifyOnBuild(planetId, itemId, entityId);
			this.tutorialLogic.NotifyOnBuild(planetId, itemId, entityId);
			this.achievementLogic.NotifyOnBuild(planetId, itemId, entityId);
		}
		this.milestoneLogic.NotifyOnBuild(planetId, itemId, entityId);
	}

	// Token: 0x0600799D RID: 31133 RVA: 0x0037293C File Offset: 0x00370B3C
	public void NotifyOnRemovePit()
	{
		this.achievementLogic.NotifyOnRemovePit();
		VFAudio.Create("wipeout-dfbase", null, Vector3.zero, true, 0, -1, -1L);
	}

	// Token: 0x0600799E RID: 31134 RVA: 0x0037295D File Offset: 0x00370B5D
	public void NotifyOnGameStart()
	{
		this.advisorLogic.NotifyOnGameStart();
	}

	// Token: 0x0600799F RID: 31135 RVA: 0x0037296A File Offset: 0x00370B6A
	public void NotifyOnVegetableMined(int protoId)
	{
		// Mining the space capsule vegetable records the feature key, which from then on pins
		// recycle progress at 1.
		if (protoId == 9999)
		{
			this.gameData.history.RegFeatureKey(1000103);
			this.spaceCapsuleRecycleProgress = 1f;
		}
		this.advisorLogic.NotifyOnVegetableMined(protoId);
	}

	// Token: 0x060079A0 RID: 31136 RVA: 0x0037299F File Offset: 0x00370B9F
	public void NotifyOnVegetableRemoved(int protoId)
	{
		// Removing the capsule another way records a different feature key; the next tick's
		// progress collection checks only the mining key, so progress may fall back.
		if (protoId == 9999)
		{
			this.gameData.history.RegFeatureKey(1000111);
			this.spaceCapsuleRecycleProgress = 1f;
		}
	}

	// Token: 0x060079A1 RID: 31137 RVA: 0x003729CA File Offset: 0x00370BCA
	public void NotifyOnRandomTip(int tipId)
	{
		this.advisorLogic.NotifyOnRandomTip(tipId);
	}

	// Token: 0x060079A2 RID: 31138 RVA: 0x003729D8 File Offset: 0x00370BD8
	public void NotifyOnWarningTip(int tipId)
	{
		this.advisorLogic.NotifyOnWarningTip(tipId);
	}

	// Token: 0x060079A3 RID: 31139 RVA: 0x003729E6 File Offset: 0x00370BE6
	public void NotifyTechResult(int techId)
	{
		this.advisorLogic.NotifyTechResult(techId);
	}

	// Token: 0x060079A4 RID: 31140 RVA: 0x003729F4 File Offset: 0x00370BF4
	public void NotifyOnUnlockTech(int techId)
	{
		this.advisorLogic.NotifyOnUnlockTech(techId);
		this.abnormalityLogic.NotifyOnUnlockTech(techId);
		this.achievementLogic.NotifyOnUnlockTech(techId);
	}

	// Token: 0x060079A5 RID: 31141 RVA: 0x00372A1A File Offset: 0x00370C1A
	public void NotifyOnSpecialItemUnlocked(int itemId)
	{
		this.advisorLogic.NotifyUnlockSpecialItem(itemId);
	}

	// Token: 0x060079A6 RID: 31142 RVA: 0x00372A28 File Offset: 0x00370C28
	public void NotifyOnUnlockRecipe(int recipeId)
	{
		this.advisorLogic.NotifyUnlockRecipe(recipeId);
	}

	// Token: 0x060079A7 RID: 31143 RVA: 0x00372A36 File Offset: 0x00370C36
	public void NotifyOnPlanDysonShell()
	{
		this.advisorLogic.NotifyOnPlanDysonShell();
	}

	// Token: 0x060079A8 RID: 31144 RVA: 0x00372A43 File Offset: 0x00370C43
	public void NotifyOnDeleteDysonNode()
	{
		this.advisorLogic.NotifyOnDeleteDysonNode();
	}

	// Token: 0x060079A9 RID: 31145 RVA: 0x00372A50 File Offset: 0x00370C50
	public void NotifyOnDeleteDysonFrame()
	{
		this.advisorLogic.NotifyOnDeleteDysonFrame();
	}

	// Token: 0x060079AA RID: 31146 RVA: 0x00372A5D File Offset: 0x00370C5D
	public void NotifyOnDeleteDysonShell()
	{
		this.advisorLogic.NotifyOnDeleteDysonShell();
	}

	// Token: 0x060079AB RID: 31147 RVA: 0x00372A6A File Offset: 0x00370C6A
	public void NotifyOnSailModeEnter()
	{
		this.advisorLogic.NotifyOnSailModeEnter();
	}

	// Token: 0x060079AC RID: 31148 RVA: 0x00372A77 File Offset: 0x00370C77
	public void NotifyOnPlayerKilled()
	{
		this.advisorLogic.NotifyOnPlayerKilled();
		this.achievementLogic.NotifyOnPlayerKilled();
	}

	// Token: 0x060079AD RID: 31149 RVA: 0x00372A8F File Offset: 0x00370C8F
	public void NotifyOnAddTrash(int itemId, int count)
	{
		this.achievementLogic.NotifyOnAddTrash(itemId, count);
	}

	// Token: 0x060079AE RID: 31150 RVA: 0x00372A9E File Offset: 0x00370C9E
	public void NotifyOnPlanetNameChange()
	{
		this.achievementLogic.NotifyOnPlanetNameChange();
	}

	// Token: 0x060079AF RID: 31151 RVA: 0x00372AAB File Offset: 0x00370CAB
	public void NotifyOnTravelToStar(StarData star)
	{
		this.achievementLogic.NotifyOnTravelToStar(star);
	}

	// Token: 0x060079B0 RID: 31152 RVA: 0x00372AB9 File Offset: 0x00370CB9
	public void NotifyOnGameBegin()
	{
		this.abnormalityLogic.NotifyOnGameBegin();
		this.achievementLogic.NotifyOnGameBegin();
	}

	// Token: 0x060079B1 RID: 31153 RVA: 0x00372AD1 File Offset: 0x00370CD1
	public void NotifyOnDismantleEntity(int planetId, int protoId, int entityId)
	{
		this.achievementLogic.NotifyOnDismantleEntity(planetId, protoId, entityId);
	}

	// Token: 0x060079B2 RID: 31154 RVA: 0x00372AE2 File Offset: 0x00370CE2
	public void NotifyOnVeinReformed(int type)
	{
		this.achievementLogic.NotifyOnVeinReformed(type);
	}

	// Token: 0x060079B3 RID: 31155 RVA: 0x00372AF0 File Offset: 0x00370CF0
	public void NotifyOnDoReformOpt(int timing)
	{
		this.achievementLogic.NotifyOnDoReformOpt(timing);
	}

	// Token: 0x060079B4 RID: 31156 RVA: 0x00372AFE File Offset: 0x00370CFE
	public void NotifyOnCustomEventTriggered(GameScenarioLogic.ECustomEvent type, int param)
	{
		this.achievementLogic.NotifyOnCustomEventTriggered(type, param);
	}

	// Token: 0x060079B5 RID: 31157 RVA: 0x00372B0D File Offset: 0x00370D0D
	public void NotifyOnDroneDelivery(PlanetFactory factory, StationComponent srcStation, StationComponent dstStation, int item, int count)
	{
		this.milestoneLogic.NotifyOnDroneDelivery(factory, srcStation, dstStation, item, count);
	}

	// Token: 0x060079B6 RID: 31158 RVA: 0x00372B20 File Offset: 0x00370D20
	public void NotifyOnShipDelivery(int srcPlanet, StationComponent srcStation, int dstPlanet, StationComponent dstStation, int item, int count)
	{
		this.milestoneLogic.NotifyOnShipDelivery(srcPlanet, srcStation, dstPlanet, dstStation, item, count);
	}

	// Token: 0x060079B7 RID: 31159 RVA: 0x00372B37 File Offset: 0x00370D37
	public void NotifyOnVeinExhausted()
	{
		this.achievementLogic.NotifyOnVeinExhausted();
	}

	// Token: 0x060079B8 RID: 31160 RVA: 0x00372B44 File Offset: 0x00370D44
	public void NotifyOnMechaForgeTaskComplete(int recipeId, int[] items, int[] itemCounts, int[] products, int[] productCounts)
	{
		this.abnormalityLogic.NotifyOnMechaForgeTaskComplete(recipeId, items, itemCounts, products, productCounts);
	}

	// Token: 0x060079B9 RID: 31161 RVA: 0x00372B5A File Offset: 0x00370D5A
	public void NotifyOnAssemblerRecipePick(int factoryId, int assemblerId, int recipeId, int[] items, int[] itemCounts, int[] products, int[] productCounts)
	{
		this.abnormalityLogic.NotifyOnAssemblerRecipePick(factoryId, assemblerId, recipeId, items, itemCounts, products, productCounts);
	}

	// Token: 0x060079BA RID: 31162 RVA: 0x00372B75 File Offset: 0x00370D75
	public void NotifyOnUploadMilkyWay()
	{
		this.achievementLogic.NotifyOnUploadMilkyWay();
	}

	// Token: 0x060079BB RID: 31163 RVA: 0x00372B82 File Offset: 0x00370D82
	public void NotifyOnSaveOwnBluePrint()
	{
		this.achievementLogic.NotifyOnSaveOwnBluePrint();
	}

	// Token: 0x060079BC RID: 31164 RVA: 0x00372B8F File Offset: 0x00370D8F
	public void NotifyOnTrashPicking()
	{
		this.achievementLogic.NotifyOnPickTrash();
	}

	// Token: 0x060079BD RID: 31165 RVA: 0x00372B9C File Offset: 0x00370D9C
	public void NotifyBlueprintUsed(BlueprintData data)
	{
		this.milestoneLogic.NotifyOnUseBluePrint(data);
	}

	// Token: 0x060079BE RID: 31166 RVA: 0x00372BAA File Offset: 0x00370DAA
	public void NotifyBeforeGameSave()
	{
		this.abnormalityLogic.NotifyBeforeGameSave();
	}

	// Token: 0x060079BF RID: 31167 RVA: 0x00372BB7 File Offset: 0x00370DB7
	public void NotifyOnUseConsole(int val1 = -1, int val2 = -1, int val3 = -1, int val4 = -1, int val5 = -1)
	{
		this.abnormalityLogic.NotifyOnUseConsole(val1, val2, val3, val4, val5);
	}

	// Token: 0x060079C0 RID: 31168 RVA: 0x00372BC8 File Offset: 0x00370DC8
	public void NotifyOnLandPlanet(PlanetData planet)
	{
		this.achievementLogic.NotifyOnLandPlanet(planet);
	}

	// Token: 0x060079C1 RID: 31169 RVA: 0x00372BD6 File Offset: 0x00370DD6
	public void NotifyOnLaunchFromPlanet(PlanetData planet)
	{
		this.achievementLogic.NotifyOnlaunchFromPlanet(planet);
	}

	// Token: 0x060079C2 RID: 31170 RVA: 0x00372BE4 File Offset: 0x00370DE4
	public void NotifyOnSupernovaUITriggered()
	{
		this.achievementLogic.NotifyOnSupernovaUITriggered();
	}

	// Token: 0x060079C3 RID: 31171 RVA: 0x00372BF1 File Offset: 0x00370DF1
	public void NotifyOnEnemyKill(SkillTarget killer, ref EnemyData enemyData)
	{
		this.achievementLogic.NotifyOnEnemyKill(killer, ref enemyData);
	}

	// Token: 0x060079C4 RID: 31172 RVA: 0x00372C00 File Offset: 0x00370E00
	private void CollectSpaceCapsuleRecycleProgress()
	{
		// Once the capsule has been mined, progress stays full without checking the player's
		// current action.
		if (this.gameData.history.HasFeatureKey(1000103))
		{
			this.spaceCapsuleRecycleProgress = 1f;
			return;
		}
		PlayerAction_Mine actionMine = this.gameData.mainPlayer.controller.actionMine;
		// Partial progress is shown only while the player is actively mining the capsule;
		// otherwise it drops to 0.
		if (actionMine.miningProtoId == 9999 && actionMine.miningType == EObjectType.Vegetable)
		{
			this.spaceCapsuleRecycleProgress = actionMine.percent;
			return;
		}
		this.spaceCapsuleRecycleProgress = 0f;
	}

	// Token: 0x040088BB RID: 35003
	public AdvisorLogic advisorLogic;

	// Token: 0x040088BC RID: 35004
	public TutorialLogic tutorialLogic;

	// Token: 0x040088BD RID: 35005
	public AbnormalityLogic abnormalityLogic;

	// Token: 0x040088BE RID: 35006
	public AchievementLogic achievementLogic;

	// Token: 0x040088BF RID: 35007
	public MilestoneLogic milestoneLogic;

	// Token: 0x040088C0 RID: 35008
	public PropertyLogic propertyLogic;

	// Token: 0x040088C1 RID: 35009
	public CosmicMessageManager cosmicMessageManager;

	// Token: 0x040088C2 RID: 35010
	public long switchFlags;

	// Token: 0x040088C3 RID: 35011
	private bool clearAllAbnormality;

	// Token: 0x040088C4 RID: 35012
	public const int SPACE_CAPSULE_VEGE_ID = 9999;

	// Token: 0x040088C5 RID: 35013
	public float spaceCapsuleRecycleProgress;

	// Token: 0x02000A29 RID: 2601
	public enum ECustomEvent
	{
		// Token: 0x040088C7 RID: 35015
		All = -1,
		// Token: 0x040088C8 RID: 35016
		AchievementEnable = 1,
		// Token: 0x040088C9 RID: 35017
		AchievementRefresh
	}
}
