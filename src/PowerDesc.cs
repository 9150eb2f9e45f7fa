/*
 * Inspector-set description of a building's power roles: the bool flags under each header say
 * which roles apply, and the numbers beside them hold that role's rates, capacities and item ids.
 */
using UnityEngine;

public class PowerDesc : MonoBehaviour
{
	[Header("Power Node")]
	public bool node;

	public float connectDistance;

	public float coverRadius;

	[Header("Power Generator")]
	public bool generator;

	public bool photovoltaic;

	public bool wind;

	public bool gamma;

	public bool geothermal;

	public long genEnergyPerTick;

	public long useFuelPerTick;

	public int fuelMask;

	public int catalystId;

	public int productId;

	public long productHeat;

	[Header("Power Accumulator")]
	public bool accumulator;

	public long inputEnergyPerTick;

	public long outputEnergyPerTick;

	public long maxAcuEnergy;

	[Header("Power Exchanger")]
	public bool exchanger;

	public long exchangeEnergyPerTick;

	public int emptyId;

	public int fullId;

	[Header("Power Consumer")]
	public bool consumer;

	public bool charger;

	public long workEnergyPerTick;

	public long idleEnergyPerTick;

	/// <summary>
	/// Stays at the origin unless set in the inspector.
	/// </summary>
	public Vector3 powerPoint = Vector3.zero;
}
