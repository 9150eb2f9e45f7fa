/*
 * Holds a turret's tuning on a Unity component: type, attack and sensor ranges, energy, interval,
 * heat, damage, cooling and muzzle height.
 */
using UnityEngine;

public class DFGTurretDesc : MonoBehaviour
{
	public EDFTurretType type;

	public float attackRange;

	public float sensorRange;

	public float rangeInc;

	public int attackEnergy;

	public int attackInterval;

	public int attackHeat;

	public int attackDamage;

	public int attackDamageInc;

	public int coldSpeed;

	public int coldSpeedInc;

	public float muzzleY;
}
