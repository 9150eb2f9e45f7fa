using UnityEngine;

/// <summary>
/// Prefab projectile settings for an ammo item.
/// </summary>
public class AmmoDesc : MonoBehaviour // BulletItem属性
{
	/// <summary>
	/// Blast damage range, inner to outer, with falloff across it.
	/// </summary>
	public float blastRadius0; // BulletItem爆炸半径内部

	public float blastRadius1; // BulletItem爆炸半径外部

	public float blastFalloff; // BulletItem衰减

	public float moveAcc; // BulletItem移动加速度

	public float turnAcc; // BulletItem转弯加速度

	public int hitIndex; // BulletItem命中特效
}
