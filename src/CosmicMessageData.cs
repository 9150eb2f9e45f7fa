/*
 * Holds one message's generated placement, a birth pose and an orbit around a center, plus the
 * per-tick pose and visibility that the logic writes and the simulators read.
 */
using UnityEngine;

public class CosmicMessageData
{
	public int protoId;

	public int doodadProtoId;

	public VectorLF3 birthPosition;

	public Quaternion birthRotation;

	public int seed;

	public StarData nearStar;

	public VectorLF3 center;

	public double orbitRadius = 100.0;

	public double orbitInclination;

	public double orbitalPeriod = 3600.0;

	public double orbitPhase;

	public VectorLF3 uPosition;

	public Quaternion uRotation;

	public double runtimeOrbitPhase;

	public bool isShowMessage;
}
