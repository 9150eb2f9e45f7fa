/*
 * Each tick, measures how far the player moved in universe coordinates since the previous tick
 * after subtracting the movement of the local planet, and pushes that distance into a ten-entry
 * history. Once the history is full and the player is alive, a single ground-state step over 5000
 * is reported unless the previous tick was sailing. While warping, the per-tick distance times 60
 * is compared with twice the sum of the visual sail speed and the maximum warp speed. The planet,
 * its position and its rotation are saved at the end of every tick for the next one.
 */
using System;
using UnityEngine;

public class ABN_MechaPosition : AbnormalityDeterminator
{
	public enum EMechaPosAbnormality
	{
		UnderSailAbnormal,
		SailAbnormal,
		WarpAbnormal
	}

	/// <summary>
	/// Most recent distance is at index 0; older entries move up one slot each tick.
	/// </summary>
	private double[] displacementVecs;

	/// <summary>
	/// Counts samples up to the buffer length; reports wait until it is full, so no report can come
	/// in the first ten ticks after init.
	/// </summary>
	private int disCursor;

	private VectorLF3 preUPos;

	private VectorLF3 preLocalPos;

	private VectorLF3 preAstroUPos;

	private Quaternion preAstroURot;

	private PlanetData prePlanet;

	private bool fromSailState;

	private VectorLF3 astroFixedVec;

	protected override bool OnInit()
	{
		if (!base.OnInit())
		{
			return false;
		}
		displacementVecs = new double[10];
		preUPos = VectorLF3.zero;
		preAstroUPos = VectorLF3.zero;
		preLocalPos = VectorLF3.zero;
		astroFixedVec = VectorLF3.zero;
		preAstroURot = default(Quaternion);
		prePlanet = null;
		fromSailState = false;
		disCursor = 0;
		return true;
	}

	protected override void OnFree()
	{
		displacementVecs = null;
		prePlanet = null;
		disCursor = 0;
	}

	protected override void OnGameTick(long time)
	{
		Player mainPlayer = gameData.mainPlayer;
		if (mainPlayer == null)
		{
			return;
		}
		PlanetData localPlanet = gameData.localPlanet;
		// On the same planet both ticks, the correction is the planet's translation minus the
		// change its rotation makes to the player position. When leaving a planet, the previous
		// planet's current state is used. On arriving at a different planet, astroFixedVec keeps
		// its previous value.
		if (prePlanet != null)
		{
			if (localPlanet != null)
			{
				if (localPlanet.index == prePlanet.index)
				{
					VectorLF3 rotationOffset = localPlanet.runtimeRotation * mainPlayer.position - preAstroURot * mainPlayer.position;
					astroFixedVec = localPlanet.uPosition - preAstroUPos - rotationOffset;
				}
			}
			else
			{
				VectorLF3 prevRotationOffset = prePlanet.runtimeRotation * mainPlayer.position - preAstroURot * mainPlayer.position;
				astroFixedVec = prePlanet.uPosition - preAstroUPos - prevRotationOffset;
			}
		}
		else
		{
			astroFixedVec.x = 0.0;
			astroFixedVec.y = 0.0;
			astroFixedVec.z = 0.0;
		}
		// Shifts every entry up one slot, dropping the oldest, to make room at index 0.
		Array.Copy(displacementVecs, 0, displacementVecs, 1, displacementVecs.Length - 1);
		displacementVecs[0] = (mainPlayer.uPosition - preUPos - astroFixedVec).magnitude;
		preUPos = mainPlayer.uPosition;
		if (disCursor < displacementVecs.Length)
		{
			disCursor++;
		}
		if (disCursor >= displacementVecs.Length && mainPlayer.isAlive)
		{
			if ((int)mainPlayer.movementState < 3)
			{
				// The first ground tick after sailing clears the flag instead of checking, so the
				// jump on the tick of landing is not reported.
				if (!fromSailState)
				{
					if (displacementVecs[0] > 5000.0)
					{
						abnormalData.TriggerAbnormality(protoId, 0, new long[]
						{
							0L,
							(long)(displacementVecs[0] * 1000.0),
							5000L
						});
					}
				}
				else
				{
					fromSailState = false;
				}
			}
			else
			{
				fromSailState = true;
				if (mainPlayer.warping)
				{
					double warpSpeedLimit = mainPlayer.controller.actionSail.visual_uvel.magnitude + mainPlayer.mecha.maxWarpSpeed;
					// With a limit of 1000, a per-tick distance above 2000 / 60 ≈ 33.3 reports.
					if (displacementVecs[0] * 60.0 > warpSpeedLimit * 2.0)
					{
						abnormalData.TriggerAbnormality(protoId, 0, new long[]
						{
							2L,
							(long)(displacementVecs[0] * 1000.0),
							(long)(warpSpeedLimit * 1000.0)
						});
					}
				}
				else
				{
					double averageDisplacement = 0.0;
					for (int i = 0; i < displacementVecs.Length; i++)
					{
						averageDisplacement += displacementVecs[i];
					}
					averageDisplacement /= (double)displacementVecs.Length;
				}
			}
		}
		// When there is no local planet, only prePlanet is cleared; the saved planet position and
		// rotation keep the last planet's values.
		prePlanet = localPlanet;
		if (localPlanet != null)
		{
			preLocalPos = gameData.mainPlayer.position;
			preAstroUPos = localPlanet.uPosition;
			preAstroURot = localPlanet.runtimeRotation;
		}
	}
}
