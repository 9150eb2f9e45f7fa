/*
 * Holds per-craft settings: a rough radius and a collider complexity override.
 */
using UnityEngine;

public class CraftDesc : MonoBehaviour
{
	public float roughRadius = 0.7f;

	public int colliderComplexityOverride = -1;
}
