/// <summary>
/// Unlocks when a single factory has at least offensiveTotal enemy bases with positive waveTicks.
/// Outside combat mode it calls Free on the first tick. Factories are checked round-robin so that
/// each is visited once per 120 ticks, spreading the work. The locally loaded factory is also
/// checked every 10 ticks.
/// </summary>
public class ACH_GlobalOffensive : AchievementDeterminator
{
    int offensiveTotal;
    const int kCheckAllTickRate = 120;

    protected override bool OnInit()
    {
        if (!base.OnInit()) return false;
        if (parameters != null && parameters.Length >= 0)
        {
            offensiveTotal = (int)parameters[0];
            return true;
        }
        return false;
    }
    protected override void OnGameTick(long time)
    {
        if (!gameData.gameDesc.isCombatMode)
        {
            Free();
            return;
        }

        PlanetFactory[] factories = gameData.factories;
        int factoryCount = gameData.factoryCount;
        if (factories == null) return;
        if (factoryCount == 0) return;
        // Each tick covers the index range from (time−1)·n/120 to time·n/120. With 240 factories,
        // tick t checks indices 2t−2 and 2t−1 modulo 240. With 3 factories, only ticks where the
        // quotient steps check one factory.
        long iterStart = (time - 1) * factoryCount / kCheckAllTickRate;
        long iterEnd = time * factoryCount / kCheckAllTickRate;
        for (long i = iterStart; i < iterEnd; i++)
        {
            // The modulo wraps indices past factoryCount back to the start.
            int idx = (int)(i % factoryCount);
            PlanetFactory factory = factories[idx];
            DetermineAttackingBaseEnough(factory);

        }
        if (time % 10 == 0)
        {
            PlanetFactory factory = gameData.localLoadedPlanetFactory;
            if (factory != null)
            {
                DetermineAttackingBaseEnough(factory);

            }
        }
    }
    void DetermineAttackingBaseEnough(PlanetFactory factory)
    {
        if (factory != null)
        {
            int curCount = 0;
            DFGBaseComponent[] baseBuffer = factory.enemySystem.bases.buffer;
            int bases_cursor = factory.enemySystem.bases.cursor;
            // Slot 0 is skipped, and only live entries whose id matches the slot count.
            for (int j = 1; j < bases_cursor; j++)
            {
                DFGBaseComponent dFGBaseComponent = baseBuffer[j];
                if (dFGBaseComponent != null && dFGBaseComponent.id == j && dFGBaseComponent.evolve.waveTicks > 0)
                {
                    curCount++;
                }
            }
            // Bases are counted per factory, never summed across planets.
            if (curCount >= offensiveTotal)
            {
                Unlock();
                Free();
                return;
            }
        }
    }

}
