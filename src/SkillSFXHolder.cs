/*
 * Holds one skill sound's state and maps a distance to a volume and a nearness score using two
 * radii and a falloff exponent.
 */
using System;
using System.IO;
using UnityEngine;

[Serializable]
public struct SkillSFXHolder : IPoolElement
{
	public int id;

	public int protoId;

	public float priority;

	public float distRatio;

	public float volume;

	public float time;

	public float life;

	public float radius0;

	public float radius1;

	public float falloff;

	public int tag;

	public SkillTarget bind;

	public VectorLF3 pos;

	public int ID
	{
		get
		{
			return id;
		}
		set
		{
			id = value;
		}
	}

	public void Export(BinaryWriter w)
	{
	}

	public void Import(BinaryReader r)
	{
	}

	public void Reset()
	{
		this = default(SkillSFXHolder);
	}

	/// <summary>
	/// Equal radii switch volume on inside radius1; otherwise volume eases from full at the smaller
	/// radius to 0 at the larger, raised to falloff.
	/// </summary>
	public void SetVolumeByDist(float dist)
	{
		if (radius0 == radius1)
		{
			volume = ((dist < radius1) ? 1f : 0f);
			distRatio = dist / radius1;
			if (distRatio < 0f)
			{
				distRatio = 0f;
			}
		}
		else if (radius0 < radius1)
		{
			float ratio = (radius1 - dist) / (radius1 - radius0);
			if (ratio > 1f)
			{
				volume = 1f;
			}
			else if (ratio < 0f)
			{
				volume = 0f;
			}
			else
			{
				volume = Mathf.Pow(ratio, falloff);
			}
			distRatio = dist / radius1;
			if (distRatio < 0f)
			{
				distRatio = 0f;
			}
		}
		else
		{
			float ratio = (radius0 - dist) / (radius0 - radius1);
			// Inside radius1 volume drops again: 1 at radius1, 0 at about 0.71 of it.
			float innerRatio = dist / radius1 * 3.5f - 2.5f;
			if (innerRatio < 0f)
			{
				innerRatio = 0f;
			}
			if (ratio > 1f)
			{
				volume = Mathf.Pow(innerRatio, falloff);
			}
			else if (ratio < 0f)
			{
				volume = 0f;
			}
			else
			{
				volume = Mathf.Pow(ratio, falloff);
			}
			distRatio = dist / radius0;
			if (distRatio < 0f)
			{
				distRatio = 0f;
			}
		}
		// 1 at distance 0, 0.1 at half the radius, 0.01 at the radius.
		distRatio = Mathf.Pow(0.01f, distRatio);
	}
}
