/// <summary>
/// Every 30 ticks, sums swarm and layer generation over all Dyson spheres and unlocks once the
/// total reaches parameters[0].
/// </summary>
public class ACH_TotalDysonPower : AchievementDeterminator
{
	protected override bool OnInit()
	{
		if (!base.OnInit())
		{
			return false;
		}
		if (this.parameters != null && this.parameters.Length >= 1)
		{
			this.power = this.parameters[0];
			return true;
		}
		return false;
	}

	protected override void OnGameTick(long time)
	{
		// The protoId % 30 offset gives each determinator its own tick in the cycle; for example,
		// protoId 47 checks when time % 30 is 17.
		if (time % 30L != (long)this.protoId % 30L)
		{
			return;
		}
		long num = 0L;
		foreach (DysonSphere dysonSphere in this.gameData.dysonSpheres)
		{
			if (dysonSphere != null)
			{
				// Per-tick generation is multiplied by 60 before it is compared with the
				// threshold.
				num += (dysonSphere.energyGenCurrentTick_Swarm + dysonSphere.energyGenCurrentTick_Layers) * 60L;
			}
		}
		if (num >= this.power)
		{
			this.Unlock();
			this.Free();
		}
	}

	private long power;
}
