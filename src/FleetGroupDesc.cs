using System;
using UnityEngine;

// The slots of the mecha's fleets: one transform per fleet, giving its pose around the mecha.
[Serializable]
public class FleetGroupDesc
{
	public Transform[] fleetTrans;
}
