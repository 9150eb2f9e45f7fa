/*
 * Sets willUnlock when enemies are not passive and a ground enemy unit on the loaded local planet
 * has an assault target within alarmRange of itself. Every 30 ticks it checks live units in pool
 * order up to a cap, measuring the distance along the planet surface combined with the height
 * difference. base.OnGameTick runs on every tick.
 */
using UnityEngine;

public class ADV_FirstAssault : AdvisorCombatWaitDeterminator
{
    private int checkLen;

    private int alarmRange;

    public ADV_FirstAssault()
    {
    }

    protected override bool OnInit()
    {
        base.OnInit();
        if (this.parameters != null && 3 <= this.parameters.Length)
        {
            this.waitTick = (int)this.parameters[0];
            this.checkLen = (int)this.parameters[1];
            this.alarmRange = (int)this.parameters[2];
            return true;
        }
        return false;
    }

    protected override void OnGameTick(long time)
    {
        PlanetFactory planetFactory = ((this.gameData.localPlanet != null && this.gameData.localPlanet.factoryLoaded) ? this.gameData.localPlanet.factory : null);
        if (planetFactory == null)
        {
            return;
        }
        if (time % 30L == 0L)
        {
            if (this.gameData.history.combatSettings.isEnemyPassive)
            {
                return;
            }
            ref DataPool<EnemyUnitComponent> units = ref planetFactory.enemySystem.units;
            int count = units.count;
            // The cap is the smaller of the live unit count and checkLen. The loop stops when the
            // number of live units seen reaches it, before testing the unit that reached it.
            int checkCount = ((count < this.checkLen) ? count : this.checkLen);
            int checkedCount = 0;
            for (int i = 1; i < units.cursor; i++)
            {
                EnemyUnitComponent enemyUnitComponent = units.buffer[i];
                if (enemyUnitComponent.id != 0 && enemyUnitComponent.id == i)
                {
                    checkedCount++;
                    if (checkedCount >= checkCount)
                    {
                        break;
                    }
                    if (enemyUnitComponent.assaults.count > 0)
                    {
                        ref Vector3 target = ref enemyUnitComponent.assaults.target;
                        ref VectorLF3 pos = ref planetFactory.enemyPool[enemyUnitComponent.enemyId].pos;
                        // The target is rotated into universe space and back with the same
                        // rotation, which gives the target in the planet frame again.
                        VectorLF3 targetUPos = planetFactory.planet.uPosition + Maths.QRotateLF(planetFactory.planet.runtimeRotation, (VectorLF3)target);
                        Vector3 targetLocal = (Vector3)Maths.QInvRotateLF(planetFactory.planet.runtimeRotation, targetUPos - planetFactory.planet.uPosition);
                        float unitRadius = (float)pos.magnitude;
                        float targetRadius = targetLocal.magnitude;
                        // The target is moved onto the unit's sphere and the chord between them
                        // turned into an arc, 2r·asin(c/2r); Clamp01 keeps the asin argument in
                        // range. Example: r 200 and chord 100 give an arc of about 101, and with a
                        // height difference of 10 the distance is about 101.6.
                        targetLocal = targetLocal.normalized * unitRadius;
                        float arcLength = (Mathf.Asin(Mathf.Clamp01((targetLocal - (Vector3)pos).magnitude / 2f / unitRadius)) * 2f * unitRadius);
                        float heightDiff = targetRadius - unitRadius;
                        if (Mathf.Sqrt(arcLength * arcLength + heightDiff * heightDiff) < (float)this.alarmRange)
                        {
                            this.willUnlock = true;
                        }
                    }
                }
            }
        }
        base.OnGameTick(time);
    }
}
