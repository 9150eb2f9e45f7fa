/*
 * Unity component holding per-prefab builder numbers: matter and energy bounds, step costs and
 * count, drain and generation rates.
 */
using UnityEngine;

public class EnemyBuilderDesc : MonoBehaviour
{
	public int minMatter;

	public int minEnergy;

	public int maxMatter;

	public int maxEnergy;

	public int spMatter;

	public int spEnergy;

	public int spMax;

	public int idleEnergy;

	public int workEnergy;

	public int genMatter;

	public int genEnergy;
}
