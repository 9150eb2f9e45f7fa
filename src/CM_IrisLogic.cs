/*
 * Uses the same orbital placement as the Echo logic each tick. The difference is that the look
 * rotation gets no up vector, so the object's roll is not tied to the tilted orbit plane.
 */
using System;
using UnityEngine;

public class CM_IrisLogic : CosmicMessageLogic
{
	public override void GameTick(long time)
	{
		base.messageData.isShowMessage = true;
		double value = (double)time * 0.016666666666666666 / base.messageData.orbitalPeriod + base.messageData.orbitPhase / 360.0;
		int num = (int)(value + 0.1);
		value -= (double)num;
		base.messageData.runtimeOrbitPhase = (float)value * 360f;
		value *= 6.283185307179586;
		Quaternion rotation = Quaternion.AngleAxis((float)base.messageData.orbitPhase, Vector3.up) * Quaternion.AngleAxis((float)base.messageData.orbitInclination, Vector3.forward);
		VectorLF3 vectorLF = Maths.QRotateLF(rotation, new VectorLF3(Math.Cos(value) * base.messageData.orbitRadius, 0.0, Math.Sin(value) * base.messageData.orbitRadius));
		base.messageData.uPosition.x = vectorLF.x + base.messageData.center.x;
		base.messageData.uPosition.y = vectorLF.y + base.messageData.center.y;
		base.messageData.uPosition.z = vectorLF.z + base.messageData.center.z;
		Vector3 normalized = (base.messageData.uPosition - base.messageData.center).normalized;
		Vector3 normalized2 = (rotation * Vector3.up).normalized;
		// With no up argument, roll follows world up, so only the forward direction tracks the
		// orbit.
		base.messageData.uRotation.SetLookRotation(Vector3.Cross(normalized, normalized2));
	}
}
