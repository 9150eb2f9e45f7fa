/*
 * Unity component holding per-prefab movement and combat tuning for an enemy unit. It covers
 * speeds, arrival and sensor ranges, three attack slots numbered 0 to 2 (each with range,
 * interval, heat, damage and damage increment), and two cold-speed values.
 */
using UnityEngine;

public class EnemyUnitDesc : MonoBehaviour
{
	public float maxMovementSpeed;

	public float maxMovementAcceleration;

	public float marchMovementSpeed;

	public float assaultArriveRange;

	public float engageArriveRange;

	public float sensorRange;

	public float attackRange0;

	public int attackInterval0;

	public int attackHeat0;

	public int attackDamage0;

	public int attackDamageInc0;

	public float attackRange1;

	public int attackInterval1;

	public int attackHeat1;

	public int attackDamage1;

	public int attackDamageInc1;

	public float attackRange2;

	public int attackInterval2;

	public int attackHeat2;

	public int attackDamage2;

	public int attackDamageInc2;

	public int coldSpeed;

	public int coldSpeedInc;
}
