using UnityEngine;

// A signal tower's part of its prefab: how far its signal reaches.
public class BeaconDesc : MonoBehaviour
{
	public float signalRadius;
}
