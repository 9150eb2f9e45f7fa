using System;
using UnityEngine;

// A circular orbit around a star, as enemy hives use: radius in units of 40000 (one AU), the
// plane's inclination and longitude in degrees, the period in seconds and the phase in degrees.
public class AstroOrbitData
{
	public float orbitRadius;

	public float orbitInclination;

	public float orbitLongitude;

	public double orbitalPeriod;

	public float orbitPhase;

	public float runtimeOrbitPhase;

	public Quaternion orbitRotation;

	public VectorLF3 orbitNormal;

	// Phase in degrees at the given time in seconds.
	private double PhaseAt(double time)
	{
		double phase = this.orbitPhase / 360.0 + time / this.orbitalPeriod;
		phase -= Math.Floor(phase);
		return phase * 360.0;
	}

	private VectorLF3 OffsetAt(double phaseDeg)
	{
		double a = phaseDeg * (Math.PI / 180.0);
		double r = this.orbitRadius * 40000.0;
		return Maths.QRotateLF(this.orbitRotation, new VectorLF3(Math.Cos(a) * r, 0.0, Math.Sin(a) * r));
	}

	// Fills the pose at gameTick and at the tick after it, and keeps runtimeOrbitPhase up to date.
	public void PredictPose(long gameTick, VectorLF3 starUPos, ref AstroData pose)
	{
		double time = gameTick / 60.0;
		double phase = this.PhaseAt(time);
		double phaseNext = this.PhaseAt(time + 1.0 / 60.0);
		this.runtimeOrbitPhase = (float)phase;
		pose.uPos = starUPos + this.OffsetAt(phase);
		pose.uPosNext = starUPos + this.OffsetAt(phaseNext);
		pose.uRot = this.orbitRotation * Quaternion.Euler(0f, -(float)phase, 0f);
		pose.uRotNext = this.orbitRotation * Quaternion.Euler(0f, -(float)phaseNext, 0f);
	}

	// Velocity per second of a point carried around the orbit's axis through center.
	public VectorLF3 GetVelocityAtPoint(VectorLF3 center, VectorLF3 point)
	{
		double w = Math.PI * 2.0 / this.orbitalPeriod;
		VectorLF3 d = point - center;
		VectorLF3 n = this.orbitNormal;
		return new VectorLF3((d.y * n.z - d.z * n.y) * w, (d.z * n.x - d.x * n.z) * w, (d.x * n.y - d.y * n.x) * w);
	}

	// How far the orbiting body falls off a straight line toward its star within t seconds.
	public float GetEstimatePointOffset(float t)
	{
		double angle = Math.PI * 2.0 * t / this.orbitalPeriod;
		return (float)(this.orbitRadius * 40000.0 * (1.0 - Math.Cos(angle)));
	}
}
