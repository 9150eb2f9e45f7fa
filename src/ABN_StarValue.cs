/*
 * Periodically scans the star of every dyson sphere. For giant and main-sequence stars it reports
 * a mass above 60 and a luminosity above a limit derived from mass; other star types keep a limit
 * of 1. The scan ends at the first luminosity report.
 */
using UnityEngine;

public class ABN_StarValue : AbnormalityDeterminator
{
	public enum EStarValueAbnormality
	{
		MassAbnormal,
		LuminoAbnormal
	}

	protected override void OnGameTick(long time)
	{
		if (time % checkInterval != protoId % checkInterval)
		{
			return;
		}
		DysonSphere[] dysonSpheres = gameData.dysonSpheres;
		for (int i = 0; i < dysonSpheres.Length; i++)
		{
			if (dysonSpheres[i] == null)
			{
				continue;
			}
			StarData starData = dysonSpheres[i].starData;
			// Star types other than giant and main sequence are held to this fixed luminosity
			// limit.
			float luminosityLimit = 1f;
			if (starData.type == EStarType.GiantStar)
			{
				if (starData.mass > 60f)
				{
					abnormalData.TriggerAbnormality(protoId, 0, new long[]
					{
						0L,
						starData.id,
						(long)starData.type,
						(long)(starData.mass * 1000f),
						(long)(starData.luminosity * 1000f),
						0L
					});
				}
				// Giants get an extra 1.6 factor: for mass 1 the limit is 1.76, against 1.1 for a
				// main-sequence star.
				luminosityLimit = Mathf.Pow(starData.mass, 0.7f) * 1.6f * 1.1f;
			}
			else if (starData.type == EStarType.MainSeqStar)
			{
				if (starData.mass > 60f)
				{
					abnormalData.TriggerAbnormality(protoId, 0, new long[]
					{
						0L,
						starData.id,
						(long)starData.type,
						(long)(starData.mass * 1000f),
						(long)(starData.luminosity * 1000f),
						0L
					});
				}
				luminosityLimit = Mathf.Pow(starData.mass, 0.7f) * 1.1f;
			}
			// Mass and luminosity are stored ×1000 in the evidence, but the limit is truncated to
			// a whole number without scaling.
			if ((double)starData.luminosity > (double)luminosityLimit)
			{
				abnormalData.TriggerAbnormality(protoId, 0, new long[]
				{
					1L,
					starData.id,
					(long)starData.type,
					(long)(starData.mass * 1000f),
					(long)(starData.luminosity * 1000f),
					(long)luminosityLimit
				});
				// Only the first star over its luminosity limit is reported in a pass.
				break;
			}
		}
	}
}
