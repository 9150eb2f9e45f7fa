/// <summary>
/// Unlocks the achievement when a turret on the loaded local planet is found in supernova-burst
/// state after the supernova UI event. The event opens a check window by setting startCheck and
/// checkAllAcc = 60. Each tick where time % 60 == 0 scans the turrets once and counts down, so the
/// window lasts 60 scans (3600 ticks) before startCheck turns off.
/// </summary>
public class ACH_SupernovaEnable : AchievementDeterminator
{
	protected override bool OnInit()
	{
		if (!base.OnInit())
		{
			return false;
		}
		if (this.parameters == null || this.parameters.Length < 0)
		{
			return false;
		}
		return true;
	}

	protected override void OnGameTick(long time)
	{
		if (this.startCheck && time % 60L == 0L && this.checkAllAcc > 0)
		{
			PlanetFactory planetFactory = (this.gameData.localPlanet != null && this.gameData.localPlanet.factoryLoaded) ? this.gameData.localPlanet.factory : null;
			if (planetFactory != null)
			{
				DefenseSystem defenseSystem = planetFactory.defenseSystem;
				if (defenseSystem == null)
				{
					return;
				}
				TurretComponent[] buffer = defenseSystem.turrets.buffer;
				// Slot 0 is skipped, and a slot counts only when its id equals its index, which
				// passes over freed entries.
				for (int i = 1; i < defenseSystem.turrets.cursor; i++)
				{
					TurretComponent turretComponent = buffer[i];
					if (turretComponent.id != 0 && turretComponent.id == i && turretComponent.supernovaBursting)
					{
						this.Unlock();
						this.Free();
						return;
					}
				}
			}
			// The countdown also runs on scans where no factory is loaded, so time spent
			// off-planet still uses up the window.
			this.checkAllAcc--;
			if (this.checkAllAcc == 0)
			{
				this.startCheck = false;
			}
		}
	}

	protected override void OnRegEvent()
	{
		this.achievementLogic.onSupernovaUITriggered += this.OnSupernovaUITriggered;
	}

	protected override void OnUnregEvent()
	{
		this.achievementLogic.onSupernovaUITriggered -= this.OnSupernovaUITriggered;
	}

	private void OnSupernovaUITriggered()
	{
		this.startCheck = true;
		this.checkAllAcc = 60;
	}

	private bool startCheck;

	private int checkAllAcc;
}
