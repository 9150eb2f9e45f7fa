using UnityEngine;

/// <summary>
/// The rules of the standard game mode: what a new game starts with (items, recipes, techs), the
/// mecha's and drones' base values, logistics and Dyson sphere rates. Its values are the asset's
/// data (Resources/ModeConfig).
/// </summary>
public class ModeConfig : ScriptableObject
{
	public IDCNTINC[] items;

	public int[] recipes;

	public int[] techs;

	public int playerPackageSize;

	public int techSpeed;

	public int universeObserveLevel;

	public int blueprintLimit;

	public float miningCostRate;

	public float miningSpeedScale;

	public int inserterStackCount;

	public float dispenserDeliveryMaxAngle;

	public bool useIonLayer;

	public double mechaCoreEnergyCap;

	public float mechaWalkSpeed;

	public float mechaReplicateSpeed;

	public float mechaBuildArea;

	public int mechaDroneCount;

	public float mechaCommandGroundFleetRange;

	public double mechaBulletEnergyCost;

	public double mechaCannonEnergyCost;

	public double mechaMissileEnergyCost;

	public double mechaPlasmaEnergyCost;

	public double mechaLocalLaserEnergyCost;

	public double mechaSpaceLaserEnergyCost;

	public float droneSpeed;

	public int droneMovement;

	public double droneEjectEnergy;

	public double droneEnergyPerMeter;

	public int droneRepairHpPerTick;

	public double droneRepairEnergyCostPerHP;

	public float logisticDroneSpeed;

	public int logisticDroneCarries;

	public float logisticCourierSpeed;

	public int logisticCourierCarries;

	public float logisticShipSailSpeed;

	public float logisticShipWarpSpeed;

	public int logisticShipCarries;

	public bool logisticShipWarpDrive;

	public long solarSailEnergyPerTick;

	public long dysonNodeEnergyPerTick;

	public long dysonFrameEnergyPerTick;

	public long dysonShellEnergyPerTick;

	public float solarSailLife;

	public float solarEnergyLossRate;

	public long planetaryATFieldEnergyRate;
}
