/*
 * Unlocks when a single cannon turret on the loaded local planet shows at least parameters[0] more
 * kills in totalKillCount than in lastTotalKillCount. It checks every tick, and frees itself when
 * the game is not in combat mode.
 */
using UnityEngine;

public class ACH_CannonKillMultipleOnce : AchievementDeterminator
{
    private int killOnce;

    protected override bool OnInit()
    {
        if (!base.OnInit())
        {
            return false;
        }
        if (this.parameters != null && this.parameters.Length >= 1)
        {
            this.killOnce = (int)this.parameters[0];
            return true;
        }
        return false;
    }

    protected override void OnFree()
    {
        base.OnFree();
    }

    protected override void OnGameTick(long time)
    {
        if (!this.gameData.gameDesc.isCombatMode)
        {
            // Outside combat mode the determinator frees itself, so it stops checking.
            this.Free();
            return;
        }
        PlanetFactory planetFactory = (this.gameData.localPlanet != null && this.gameData.localPlanet.factoryLoaded) ? this.gameData.localPlanet.factory : null;
        if (planetFactory != null)
        {
            DataPool<TurretComponent> turrets = planetFactory.defenseSystem.turrets;
            int capacity = (int)turrets.capacity;
            int cursor = (int)turrets.cursor;
            // Slot 0 is skipped, and a slot counts only when its id matches its index and its type
            // is Cannon.
            for (int i = 1; i < cursor; i++)
            {
                ref TurretComponent ptr = ref turrets.buffer[i];
                if (ptr.id != 0 && (int)ptr.id == i && ptr.type == ETurretType.Cannon)
                {
                    int num = (int)ptr.totalKillCount;
                    int num2 = (int)ptr.lastTotalKillCount;
                    // The check num > num2 requires a positive gain, so even a killOnce of 0 needs
                    // at least one new kill.
                    if (num > num2 && num - num2 >= this.killOnce)
                    {
                        this.Unlock();
                        this.Free();
                        return;
                    }
                }
            }
        }
    }
}
