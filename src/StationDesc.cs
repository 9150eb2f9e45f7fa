using UnityEngine;

/// <summary>
/// Marks a logistic station prefab: whether it trades between planets (stellar) or only gathers
/// (collector, vein collector), how much each of its slots holds, and how many drones and
/// vessels it keeps; a collector's collectSpeed is its gathering rate.
/// </summary>
public class StationDesc : MonoBehaviour
{
	public bool isStellar;

	public bool isCollector;

	public bool isVeinCollector;

	public int maxItemCount;

	public int maxDroneCount;

	public int maxShipCount;

	public double collectSpeed;
}
