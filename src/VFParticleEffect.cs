/*
 * Pools particle effect objects per effect ID in a static dictionary. Create reuses the first
 * pooled object whose GameObject is inactive; otherwise it instantiates the prefab for that ID
 * under VFEffect.effectGroup. Create does not activate a reused object; Open does that. Close
 * deactivates the object, which makes it available to Create again. OnDisable resets it each time
 * it is disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VFParticleEffect : VFEffect
{
	public static VFParticleEffect Create(int effectId, Vector3 position, Quaternion rotation)
	{
		if (VFParticleEffect.pool == null)
		{
			VFParticleEffect.pool = new Dictionary<int, List<VFParticleEffect>>();
		}
		if (!VFParticleEffect.pool.ContainsKey(effectId))
		{
			VFParticleEffect.pool.Add(effectId, new List<VFParticleEffect>());
		}
		List<VFParticleEffect> list = VFParticleEffect.pool[effectId];
		for (int i = 0; i < list.Count; i++)
		{
			// Destroyed Unity objects compare equal to null. They are skipped here, and their
			// slots are refilled below.
			if (list[i] != null && !list[i].gameObject.activeSelf)
			{
				list[i].Reset();
				list[i].transform.position = position;
				list[i].transform.rotation = rotation;
				return list[i];
			}
		}
		// particleEffectPrefabs is indexed directly by effectId, so the ID must be a valid index
		// there.
		VFParticleEffect vfparticleEffect = UnityEngine.Object.Instantiate<VFParticleEffect>(Configs.builtin.particleEffectPrefabs[effectId], VFEffect.effectGroup);
		vfparticleEffect.Reset();
		vfparticleEffect.transform.position = position;
		vfparticleEffect.transform.rotation = rotation;
		// Filling the first destroyed slot before appending keeps the list from growing when
		// pooled objects get destroyed.
		for (int j = 0; j < list.Count; j++)
		{
			if (list[j] == null)
			{
				list[j] = vfparticleEffect;
				return vfparticleEffect;
			}
		}
		list.Add(vfparticleEffect);
		return vfparticleEffect;
	}

	public static void CloseAll(int effectId)
	{
		// Unknown IDs do nothing; destroyed entries are skipped.
		if (VFParticleEffect.pool != null && VFParticleEffect.pool.ContainsKey(effectId))
		{
			List<VFParticleEffect> list = VFParticleEffect.pool[effectId];
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i] != null)
				{
					list[i].Close();
				}
			}
		}
	}

	public override void Open()
	{
		base.gameObject.SetActive(true);
	}

	public override void Close()
	{
		base.gameObject.SetActive(false);
	}

	public override void Reset()
	{
		base.Reset();
	}

	private void OnDisable()
	{
		this.Reset();
	}

	private static Dictionary<int, List<VFParticleEffect>> pool;

	public ParticleSystem psys;
}
