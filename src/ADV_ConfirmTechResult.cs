/*
 * Sets willUnlock when the advisor logic reports a tech result for one of the configured techs,
 * optionally only while the player is on the birth planet.
 */
using UnityEngine;


public class ADV_ConfirmTechResult : AdvisorWaitDeterminator
{
    private int[] tarTechIds;

    private bool mustOnBirthPlanet;

    protected override bool OnInit()
    {
        if (!base.OnInit())
        {
            return false;
        }
        // The parameters are waitTick, a birth-planet flag (1 means required) and one or more tech
        // ids. For example, five parameters give three entries in tarTechIds.
        if (this.parameters != null && 3 <= this.parameters.Length)
        {
            this.waitTick = (int)this.parameters[0];
            this.mustOnBirthPlanet = this.parameters[1] == 1L;
            this.tarTechIds = new int[this.parameters.Length - 2];
            for (int i = 0; i < this.tarTechIds.Length; i++)
            {
                this.tarTechIds[i] = (int)this.parameters[i + 2];
            }
            return true;
        }
        return false;
    }

    protected override void OnRegEvent()
    {
        base.advisorLogic.onTechResult += this.OnTechNotify;
    }

    protected override void OnUnregEvent()
    {
        base.advisorLogic.onTechResult -= this.OnTechNotify;
    }

    private void OnTechNotify(int techId)
    {
        // Results reported while the player is elsewhere, or with no local planet, are dropped
        // rather than kept for later.
        if (this.mustOnBirthPlanet)
        {
            if (this.gameData.localPlanet == null || this.gameData.localPlanet.id != this.gameData.galaxy.birthPlanetId)
            {
                return;
            }
        }
        for (int i = 0; i < this.tarTechIds.Length; i++)
        {
            if (this.tarTechIds[i] == techId)
            {
                this.willUnlock = true;
                return;
            }
        }
    }
}
