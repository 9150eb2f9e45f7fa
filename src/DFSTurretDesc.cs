/*
 * Holds turret settings on a Unity component: type, ranges, energy, interval, heat, damage,
 * cooling and muzzle height, plus increments.
 */
using UnityEngine;

public class DFSTurretDesc : MonoBehaviour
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
