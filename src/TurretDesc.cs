/*
 * Per-turret tuning data set in the Unity Inspector; the class has no methods, so these fields
 * matter only to code that reads them.
 */
using UnityEngine;

public class TurretDesc : MonoBehaviour {
    public ETurretType type;
    public EAmmoType ammoType;
    public VSLayerMask vsCaps;
    /// <summary>
    /// Both headers appear above ROF in the Inspector; with the first formula, ROF 1, muzzleCount
    /// 2, roundInterval 60 and muzzleInterval 10 give 1*60*2/(60+10*1) ≈ 1.71.
    /// </summary>
    [Header("射速 = ROF * 60 * muzzleCount / (roundInterval + muzzleInterval * (muzzleCount - 1))")]
    [Header("轮射间隔帧数 = muzzleInterval / ROF")]
    public int ROF;
    public int roundInterval;
    public int muzzleInterval;
    public byte muzzleCount;
    public float minAttackRange;
    public float maxAttackRange;
    public float spaceAttackRange;
    public float pitchUpMax;
    public float pitchDownMax;

    public float damageScale;
    public float muzzleY;
    /// <summary>
    /// Defaults to +Z, Unity's forward axis, unless changed in the Inspector.
    /// </summary>
    public Vector3 defaultDir = new Vector3(0f, 0f, 1f);
    public float aimSpeed;
    public float uniformAngleSpeed;
    public float angleAcc;

    public int addEnemyExppBase;
    public int addEnemyThreatBase;
    public int addEnemyHatredBase;

    public float addEnemyExppCoef;
    public float addEnemyThreatCoef;
    public float addEnemyHatredCoef;
}
