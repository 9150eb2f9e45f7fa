/*
 * Gives a miner prefab its miner type and a period defaulting to 1.
 */
using UnityEngine;

public class MinerDesc : MonoBehaviour
{
	public EMinerType minerType;

	public float periodf = 1f;
}
