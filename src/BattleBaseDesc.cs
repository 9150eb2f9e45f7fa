/*
 * Component that stores a long energy accumulation cap and a float pick range.
 */
using UnityEngine;

public class BattleBaseDesc : MonoBehaviour
{
	public long maxEnergyAcc;

	public float pickRange;
}
