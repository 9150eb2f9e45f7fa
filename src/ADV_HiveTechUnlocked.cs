/*
 * Drives tips about five special items dropped by enemies, evaluated every 180 ticks once the
 * player has been out of combat for a while. The first item, when unlocked as a drop and carried,
 * unlocks and finishes the tip. Each of the other four records its own tip use, at most once per
 * cooldown, while its feature key is absent. The determinator finishes when all four feature keys
 * are present and no cooldown is running; engageTimer and broadCastAcc carry state between checks.
 */
using System;
using UnityEngine;

public class ADV_HiveTechUnlocked : AdvisorCombatDeterminator
{
    public ADV_HiveTechUnlocked()
    {
    }

    protected override bool OnInit()
    {
        if (!base.OnInit())
        {
            return false;
        }
        // The parameters are five item ids, then the cooldown length counted in evaluation passes.
        if (this.parameters != null && 6 <= this.parameters.Length)
        {
            this.specialItemId_1 = (int)this.parameters[0];
            this.specialItemId_2 = (int)this.parameters[1];
            this.specialItemId_3 = (int)this.parameters[2];
            this.specialItemId_4 = (int)this.parameters[3];
            this.specialItemId_5 = (int)this.parameters[4];
            this.broadCastIntervalTotal = (int)this.parameters[5];
            return true;
        }
        return false;
    }

    protected override void OnGameTick(long time)
    {
        if (time % 180L == 0L)
        {
            GameHistoryData gameHistoryData = GameMain.data.history;
            if (gameHistoryData == null)
            {
                return;
            }
            // Combat sets engageTimer to 2 and skips the pass, and each later quiet pass lowers
            // it. Evaluation resumes on the second quiet pass after combat, or at once if the
            // player was never engaged.
            this.isEngage = this.CheckIsPlayerEngage();
            if (this.isEngage)
            {
                this.engageTimer = 2;
                return;
            }
            this.engageTimer -= 1;
            if (this.engageTimer < 0)
            {
                this.engageTimer = 0;
            }
            if (this.engageTimer == 0)
            {
                // Feature keys are looked up at 2001000 plus protoId plus the offsets 1901 to
                // 1904. Tip uses below are recorded at protoId plus the same offsets.
                int featureKeyBase = 2001000 + this.protoId;
                bool dropUnlocked1 = gameHistoryData.enemyDropItemUnlocked.Contains(this.specialItemId_1);
                bool dropUnlocked2 = gameHistoryData.enemyDropItemUnlocked.Contains(this.specialItemId_2);
                bool dropUnlocked3 = gameHistoryData.enemyDropItemUnlocked.Contains(this.specialItemId_3);
                bool dropUnlocked4 = gameHistoryData.enemyDropItemUnlocked.Contains(this.specialItemId_4);
                bool dropUnlocked5 = gameHistoryData.enemyDropItemUnlocked.Contains(this.specialItemId_5);
                bool featureKey = gameHistoryData.featureKeys.Contains(featureKeyBase + 1901);
                bool featureKey2 = gameHistoryData.featureKeys.Contains(featureKeyBase + 1902);
                bool featureKey3 = gameHistoryData.featureKeys.Contains(featureKeyBase + 1903);
                bool featureKey4 = gameHistoryData.featureKeys.Contains(featureKeyBase + 1904);
                bool hasItem1 = false;
                bool hasItem2 = false;
                bool hasItem3 = false;
                bool hasItem4 = false;
                bool hasItem5 = false;
                Player mainPlayer = this.gameData.mainPlayer;
                // Items are found by scanning every slot of the main player's package. A missing
                // player or package leaves all five flags false.
                if (mainPlayer != null && mainPlayer.package != null)
                {
                    StorageComponent.GRID[] grids = mainPlayer.package.grids;
                    for (int i = 0; i < grids.Length; i++)
                    {
                        if (grids[i].itemId != 0)
                        {
                            ItemProto itemProto = LDB.items.Select(grids[i].itemId);
                            if (itemProto != null && itemProto.ID == this.specialItemId_1)
                            {
                                hasItem1 = true;
                            }
                            if (itemProto != null && itemProto.ID == this.specialItemId_2)
                            {
                                hasItem2 = true;
                            }
                            if (itemProto != null && itemProto.ID == this.specialItemId_3)
                            {
                                hasItem3 = true;
                            }
                            if (itemProto != null && itemProto.ID == this.specialItemId_4)
                            {
                                hasItem4 = true;
                            }
                            if (itemProto != null && itemProto.ID == this.specialItemId_5)
                            {
                                hasItem5 = true;
                            }
                        }
                    }
                }
                // The first item alone both unlocks and finishes the tip, ending the determinator.
                if (dropUnlocked1 & hasItem1)
                {
                    base.UnlockTip();
                    this.advisorLogic.SetAdvisorTipFinished(this.protoId);
                    base.Free();
                    return;
                }
                // At most one of items 2 to 5 fires per pass, tried in that order. Each needs the
                // cooldown at 0, its drop unlocked, its feature key absent and the item carried.
                if ((dropUnlocked2 && this.broadCastAcc == 0 && !featureKey) & hasItem2)
                {
                    this.broadCastAcc = this.broadCastIntervalTotal;
                    this.advisorLogic.SetAdvisorTipUsed(this.protoId + 1901);
                    this.UnlockTip();
                }
                else if ((dropUnlocked3 && this.broadCastAcc == 0 && !featureKey2) & hasItem3)
                {
                    this.broadCastAcc = this.broadCastIntervalTotal;
                    this.advisorLogic.SetAdvisorTipUsed(this.protoId + 1902);
                    this.UnlockTip();
                }
                else if ((dropUnlocked4 && this.broadCastAcc == 0 && !featureKey3) & hasItem4)
                {
                    this.broadCastAcc = this.broadCastIntervalTotal;
                    this.advisorLogic.SetAdvisorTipUsed(this.protoId + 1903);
                    this.UnlockTip();
                }
                else if ((dropUnlocked5 && this.broadCastAcc == 0 && !featureKey4) & hasItem5)
                {
                    this.broadCastAcc = this.broadCastIntervalTotal;
                    this.advisorLogic.SetAdvisorTipUsed(this.protoId + 1904);
                    this.UnlockTip();
                }
                // Example: with broadCastIntervalTotal 5, a broadcast sets 5 and this line drops
                // it to 4 in the same pass. Four more passes bring it to 0, so the next broadcast
                // comes on the sixth pass at the earliest, 900 ticks later if no combat
                // intervenes.
                if (this.broadCastAcc > 0)
                {
                    this.broadCastAcc--;
                }
                // Finishing needs all four feature keys present and the cooldown back at 0.
                if (this.broadCastAcc == 0 & featureKey & featureKey2 & featureKey3 & featureKey4)
                {
                    this.advisorLogic.SetAdvisorTipFinished(this.protoId);
                    base.Free();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Returns true when any live, non-invincible enemy on the loaded local planet is within 43
    /// units of the player. With no player or no loaded factory it returns false.
    /// </summary>
    private bool CheckIsPlayerEngage()
    {
        Player mainPlayer = GameMain.mainPlayer;
        if (mainPlayer == null)
        {
            return false;
        }
        PlanetFactory planetFactory = ((this.gameData.localPlanet != null && this.gameData.localPlanet.factoryLoaded) ? this.gameData.localPlanet.factory : null);
        if (planetFactory != null)
        {
            ref EnemyData[] enemyPool = ref planetFactory.enemyPool;
            for (int i = 1; i < planetFactory.enemyCursor; i++)
            {
                EnemyData enemyData = enemyPool[i];
                if (enemyData.id != 0 && enemyData.id == i && !enemyData.isInvincible && (enemyData.pos - (VectorLF3)mainPlayer.position).magnitude < 43.0)
                {
                    return true;
                }
            }
        }
        return false;
    }

    private int specialItemId_1;

    private int specialItemId_2;

    private int specialItemId_3;

    private int specialItemId_4;

    private int specialItemId_5;

    private int broadCastIntervalTotal;

    private bool isEngage;

    /// <summary>
    /// Evaluation passes left before another item 2 to 5 broadcast may fire.
    /// </summary>
    private int broadCastAcc;

    /// <summary>
    /// Quiet passes still to wait after combat; 0 allows evaluation.
    /// </summary>
    private int engageTimer;

    private const float kLocalAttackRange = 43f;

    private const float kSpaceAttackRange = 4000f;

    /// <summary>
    /// These offsets equal the literals added in OnGameTick for items 2 to 5, in order.
    /// </summary>
    private const int kTechComputing = 1901;

    private const int kMatterCombiner = 1902;

    private const int kNegentropy = 1903;

    private const int kResonance = 1904;
}
