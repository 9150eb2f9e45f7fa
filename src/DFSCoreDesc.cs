/*
 * MonoBehaviour holding relay and tinder builder descriptors plus the tinder trigger settings.
 */
using UnityEngine;

public class DFSCoreDesc : MonoBehaviour
{
	public EnemyBuilderDesc relayBuilderDesc;

	public EnemyBuilderDesc tinderBuilderDesc;

	public int tinderTriggerMinTick;

	public int tinderTriggerKeyTick;

	public float tinderTriggerProbability;
}
