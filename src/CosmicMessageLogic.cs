/*
 * Moves one message along a circular orbit each tick. The phase fraction comes from elapsed time
 * and sweeps a point of radius orbitRadius around the center, tilted by orbitPhase and
 * orbitInclination. The object's rotation is that tilt applied to its birth rotation, and
 * subclasses override GameTick to change this.
 */
using System;
using UnityEngine;

public class CosmicMessageLogic
{
	public const double DBLPI = 6.283185307179586;

	public CosmicMessageData messageData;

	public void Init(CosmicMessageData data)
	{
		this.messageData = data;
	}

	public void Free()
	{
		this.messageData = null;
	}

	public virtual void GameTick(long time)
	{
		this.messageData.isShowMessage = true;
		// time / 60 over orbitalPeriod counts completed orbits: time 216000 with period 3600 and
		// phase 0 gives 1.0, which reduces to fraction 0.
		double value = (double)time * 0.016666666666666666 / this.messageData.orbitalPeriod + this.messageData.orbitPhase / 360.0;
		// Adding 0.1 before truncating keeps a non-negative fraction in [-0.1, 0.9): 0.95 becomes
		// -0.05, so runtimeOrbitPhase ranges from -36 to under 324 degrees.
		int num = (int)(value + 0.1);
		value -= (double)num;
		this.messageData.runtimeOrbitPhase = (float)value * 360f;
		value *= 6.283185307179586;
		Quaternion rotation = Quaternion.AngleAxis((float)this.messageData.orbitPhase, Vector3.up) * Quaternion.AngleAxis((float)this.messageData.orbitInclination, Vector3.forward);
		VectorLF3 vectorLF = Maths.QRotateLF(rotation, new VectorLF3(Math.Cos(value) * this.messageData.orbitRadius, 0.0, Math.Sin(value) * this.messageData.orbitRadius));
		this.messageData.uPosition.x = vectorLF.x + this.messageData.center.x;
		this.messageData.uPosition.y = vectorLF.y + this.messageData.center.y;
		this.messageData.uPosition.z = vectorLF.z + this.messageData.center.z;
		this.messageData.uRotation = rotation * this.messageData.birthRotation;
	}

	public virtual void RequestInteract()
	{
	}
}
