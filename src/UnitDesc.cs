using UnityEngine;

/// <summary>
/// Unity serializes these public fields, so renaming one loses the values already set on prefabs
/// and scenes.
/// </summary>
public class UnitDesc : MonoBehaviour
{
    public ECraftSize craftSize;             // 航行体大小

    public int initializeSpeed;              //初始速度，和量纲一样

    public float maxMovementSpeed;           //最大速度
    public float maxMovementAcceleration;    //最大移动加速度
    public float maxRotateAcceleration;      //最大旋转加速度

    /// <summary>
    /// Fields ending in 0 and 1 come in pairs, one value per slot.
    /// </summary>
    public float attackRange0;               //攻击有效距离
    public float attackRange1;               //攻击有效距离
    public float sensorRange;                //单位感应距离

    public int ROF0;                         //单位最大攻速 每秒N次
    public int ROF1;                         //单位最大攻速 每秒N次

    /// <summary>
    /// Intervals are in centiseconds, while ROF is per second: 100 here is one second.
    /// </summary>
    public int roundInterval0;               //发射间隔，厘秒
    public int roundInterval1;               //发射间隔，厘秒

    public int muzzleInterval0;              //齐射间隔 厘秒
    public int muzzleInterval1;              //齐射间隔 厘秒

    public int muzzleCount0;                 //连续齐射数量
    public int muzzleCount1;                 //连续齐射数量

    public int attackDamage0;                // 攻击伤害
    public int attackDamage1;                // 攻击伤害

    /// <summary>
    /// A tick is one centisecond, so 5 per tick costs 500 per second.
    /// </summary>
    public int energyPerTick;                //被激活后单位1厘秒消耗多少电力

    public int fireEnergy0;                  //武器发射时消耗的能源
    public int fireEnergy1;                  //武器发射时消耗的能源

    public int repairEnergyPerHP;            //每点血会消耗多少能源
    public int repairHPPerTick;              //每厘秒会修复多少血

    public int addEnemyExppBase;          //造成伤害的资源之涟漪 经验资源基础值 
    public int addEnemyThreatBase;        //造成伤害的资源之涟漪 威胁度资源基础值 
    public int addEnemyHatredBase;         //造成伤害的资源之涟漪 敌对度资源基础值 

    public float addEnemyExppCoef;         //造成伤害的资源之涟漪 经验资源系数 
    public float addEnemyThreatCoef;       //造成伤害的资源之涟漪 威胁度资源系数 
    public float addEnemyHatredCoef;       //造成伤害的资源之涟漪 敌对度资源系数 
}
