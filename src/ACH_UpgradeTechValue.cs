/// <summary>
/// Every 60 ticks, reads one mecha, player or history value chosen by parameters[0] and compares it
/// with parameters[2] using the comparison in parameters[1]; a true result unlocks. The switch maps
/// each valueType to one field and turns bool flags into 1.0 or 0.0 so they compare numerically.
/// Types 3 and 20 divide the target by 100 first, so their stored targets are in hundredths. A
/// valueType with no case compares 0 with the target.
/// </summary>
public class ACH_UpgradeTechValue : AchievementDeterminator
{
	protected override bool OnInit()
	{
		if (!base.OnInit())
		{
			return false;
		}
		if (this.parameters != null && this.parameters.Length != 0)
		{
			this.valueType = (int)this.parameters[0];
			// The numeric parameter is cast straight to ValueCompare.ECompare, so its value
			// selects the comparison that ValueCompare.Compare applies.
			this.c = (ValueCompare.ECompare)this.parameters[1];
			this.value = this.parameters[2];
			return true;
		}
		return false;
	}

	protected override void OnGameTick(long time)
	{
		// Runs on ticks where time % 60 equals protoId % 60; for example, protoId 125 checks at
		// ticks 5, 65, 125 and so on.
		if (time % 60L == (long)this.protoId % 60L)
		{
			double num = 0.0;
			// num2 is a local copy of the target, so the per-type scaling below never changes the
			// stored value from one check to the next.
			double num2 = this.value;
			Player mainPlayer = this.gameData.mainPlayer;
			Mecha mecha = mainPlayer.mecha;
			GameHistoryData history = this.gameData.history;
			switch (this.valueType)
			{
			case 1:
				num = (double)mecha.constructionModule.droneCount;
				break;
			case 2:
				num = (double)mecha.reactorPowerGen;
				break;
			case 3:
				num = (double)mecha.walkSpeed;
				// For example, a target of 150 becomes 1.5 before it is compared with walkSpeed.
				num2 /= 100.0;
				break;
			case 4:
				num = (double)mecha.thrusterLevel;
				break;
			case 5:
				num = (double)mainPlayer.package.size;
				break;
			case 6:
				num = (double)mecha.coreEnergyCap;
				break;
			case 7:
				num = (double)mecha.replicateSpeed;
				break;
			case 8:
				// A flag becomes 1.0 when set and 0.0 otherwise, so a target of 1 can test whether
				// the flag is on.
				num = (history.useIonLayer ? 1.0 : 0.0);
				break;
			case 9:
				num = (double)history.constructionDroneMovement;
				break;
			case 10:
				num = (double)history.constructionDroneSpeed;
				break;
			case 11:
				num = (double)mecha.maxSailSpeed;
				break;
			case 12:
				num = history.solarSailLife;
				break;
			case 13:
				num = history.solarEnergyLossRate;
				break;
			case 14:
				num = (double)history.inserterStackCount;
				break;
			case 15:
				num = (double)history.logisticDroneSpeedScale;
				break;
			case 16:
				num = (double)history.logisticShipSpeedScale;
				break;
			case 17:
				num = (history.logisticShipWarpDrive ? 1.0 : 0.0);
				break;
			case 18:
				num = (double)history.logisticDroneCarries;
				break;
			case 19:
				num = (double)history.logisticShipCarries;
				break;
			case 20:
				num = history.miningCostRate;
				// This uses the same hundredths scaling as walkSpeed: a target of 80 compares
				// miningCostRate with 0.8.
				num2 /= 100.0;
				break;
			case 21:
				num = (double)history.miningSpeedScale;
				break;
			case 22:
				num = history.techSpeed;
				break;
			case 23:
				num = (double)history.universeObserveLevel;
				break;
			case 24:
				num = (double)history.storageLevel;
				break;
			case 25:
				num = (double)history.labLevel;
				break;
			case 26:
				num = history.dysonNodeLatitude;
				break;
			case 27:
				num = (double)mecha.maxWarpSpeed;
				break;
			case 28:
				num = (double)history.blueprintLimit;
				break;
			case 29:
				num = (double)history.stationPilerLevel;
				break;
			case 30:
				num = (double)history.localStationExtraStorage;
				break;
			case 31:
				num = (double)history.remoteStationExtraStorage;
				break;
			case 32:
				num = (double)mainPlayer.deliveryPackage.colCount;
				break;
			case 33:
				num = (double)mainPlayer.deliveryPackage.stackSizeMultiplier;
				break;
			case 34:
				num = (double)history.logisticCourierSpeedScale;
				break;
			case 35:
				num = (double)history.logisticCourierCarries;
				break;
			case 36:
				num = history.dispenserDeliveryMaxAngle;
				break;
			// Case values jump from 36 to 61; types 37 to 60, like any other unlisted type, fall
			// through with num still 0.
			case 61:
				num = history.kineticDamageScale;
				break;
			case 62:
				num = history.energyDamageScale;
				break;
			case 63:
				num = history.blastDamageScale;
				break;
			case 64:
				num = history.magneticDamageScale;
				break;
			case 65:
				num = (double)mecha.energyShieldRadius;
				break;
			case 66:
				num = (double)mecha.energyShieldCapacity;
				break;
			case 67:
				num = history.combatDroneDamageRatio;
				break;
			case 68:
				num = history.combatDroneROFRatio;
				break;
			case 69:
				num = history.combatDroneDurabilityRatio;
				break;
			case 70:
				num = history.combatDroneSpeedRatio;
				break;
			case 71:
				num = history.combatShipDamageRatio;
				break;
			case 72:
				num = history.combatShipROFRatio;
				break;
			case 73:
				num = history.combatShipDurabilityRatio;
				break;
			case 74:
				num = history.planetaryATFieldEnergyRate;
				break;
			case 75:
				// The test is written inverted, but it matches the other flags: an unlocked shield
				// gives 1.0.
				num = ((!mecha.energyShieldUnlocked) ? 0.0 : 1.0);
				break;
			case 76:
				num = history.autoReconstructSpeed;
				break;
			case 77:
				num = (double)mecha.groundCombatModule.fleetCount;
				break;
			case 78:
				num = (double)history.groundFleetPortCount;
				break;
			case 79:
				num = (double)mecha.spaceCombatModule.fleetCount;
				break;
			case 80:
				num = (double)history.spaceFleetPortCount;
				break;
			case 81:
				num = (double)mecha.hpMaxApplied;
				break;
			case 82:
				num = (double)mecha.laserLocalAttackRange;
				break;
			case 83:
				num = (double)mecha.laserLocalDamage;
				break;
			case 99:
				num = (history.missionAccomplished ? 1.0 : 0.0);
				break;
			}
			// Compare receives the read value first and the scaled target second.
			if (ValueCompare.Compare(num, num2, this.c))
			{
				this.Unlock();
				this.Free();
			}
		}
	}

	private int valueType;

	private ValueCompare.ECompare c;

	private double value;
}
