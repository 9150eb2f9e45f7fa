/// <summary>
/// A copy of the combat upgrades researched so far, taken from the game history for weapons and
/// fleets to read.
/// </summary>
public struct CombatUpgradeData
{
	public float kineticDamageScale;

	public float energyDamageScale;

	public float blastDamageScale;

	public float magneticDamageScale;

	public int groundFleetPortCount;

	public int spaceFleetPortCount;

	public float combatDroneDamageRatio;

	public float combatDroneROFRatio;

	public float combatDroneDurabilityRatio;

	public float combatDroneSpeedRatio;

	public float combatShipDamageRatio;

	public float combatShipROFRatio;

	public float combatShipDurabilityRatio;

	public float combatShipSpeedRatio;
}
