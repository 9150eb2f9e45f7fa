/*
 * Unity component holding per-prefab field generator energy capacity and the two energy
 * thresholds.
 */
using UnityEngine;

public class FieldGeneratorDesc : MonoBehaviour
{
	public long energyCapacity;

	public long energyRequire0;

	public long energyRequire1;
}
