/*
 * Milestone check driven by the build event rather than by ticks. It unlocks when an entity whose
 * proto id matches parameters[0] is built on the local planet. parameters[1] selects the journal
 * value: 1 stores the planet id, and 2 stores the latitude of the built entity in whole degrees.
 */
using System;
using UnityEngine;

public class MST_OnBuild : MilestoneDeterminator
{
    int tarItemId;
    int journalParamType; // 0: no param, 1: planet id, 2: star id

    protected override bool OnInit()
    {
        if (!base.OnInit())
        {
            return false;
        }

        if (parameters != null && parameters.Length >= 2 && gameData != null)
        {
            tarItemId = (int)parameters[0];
            journalParamType = (int)parameters[1];
            return true;
        }

        // 如果param没有设置也返回true,防止潜在bug
        return true;
    }

    protected override void OnFree()
    {
        gameData = null;
    }

    protected override void OnRegEvent()
    {
        milestoneLogic.onBuild += OnBuild;
    }

    protected override void OnUnregEvent()
    {
        milestoneLogic.onBuild -= OnBuild;
    }

    public void OnBuild(int planetId, int itemId, int entityId)
    {
        // Builds on other planets are ignored; entityId indexes the entity pool of the local
        // factory.
        if (gameData.localPlanet != null && gameData.localPlanet.id == planetId)
        {
            if (gameData.localPlanet.factory.entityPool[entityId].protoId == tarItemId)
            {
                if (journalParamType == 1)
                {
                    journalData.Set(0, GameMain.localPlanet.id);
                }
                else if (journalParamType == 2)
                {
                    // Derives latitude from the y component of the entity's unit position: asin
                    // gives radians, which are scaled to degrees and rounded. For example, y = 0.5
                    // gives 30.
                    long latitude = (long)Math.Round(Mathf.Asin(gameData.localPlanet.factory.entityPool[entityId].pos.normalized.y) / Mathf.PI * 180.0f);
                    journalData.Set(0, latitude);
                }

                Unlock(GameMain.gameTick);
                Free();
            }
        }
    }
}
