/*
 * Unity component holding per-prefab enemy display, selection and collider tuning values, with
 * inspector defaults.
 */
using UnityEngine;

public class EnemyDesc : MonoBehaviour
{
	public float selectCircleRadius;

	public int sandCount;

	public float overrideBarWidth;

	public float overrideBarHeight;

	public float roughRadius = 0.7f;

	public int colliderComplexityOverride = -1;
}
