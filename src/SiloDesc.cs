using UnityEngine;

/// <summary>
/// Prefab settings for a silo.
/// </summary>
public class SiloDesc : MonoBehaviour // 描述
{
	public int bulletProtoId; // 弹药物品Id

	/// <summary>
	/// Frames needed at base speed. The silo multiplies progress by 10000 per tick, so the stored
	/// spend values must be on that same scale.
	/// </summary>
	public int chargeFrame = 240; // 发射所需帧数

	public int coldFrame = 240; // 装弹所需帧数
}
