using UnityEngine;

// The root of a wreckage prefab; its WreckageFragment children are the pieces a destroyed
// building or unit breaks into.
public class WreckageHandler : MonoBehaviour
{
	// How the pieces are posed before they fly apart: as modelled, turned toward a target
	// (data is the facing), laid out for a Dark Fog building, or raised for an orbital substation
	// (data.x / data.y is its build progress).
	public enum ETransformType
	{
		None,
		HasTarget,
		DFGBuilding,
		OrbitalSubstation
	}
}
