/*
 * Keeps one instantiated particle system per effect emitter proto, parented under the single scene
 * instance and reachable by ID or by name. Emit moves that system to a local position and
 * rotation, then plays it. Awake must set the instance before the static Init runs, because Init
 * parents every copy under it. Because one system is shared per effect, each Emit moves the same
 * object. Emit does nothing when there is no instance or the key is unknown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VFEffectEmitter : MonoBehaviour
{
	private static VFEffectEmitter instance;

	private static Dictionary<int, ParticleSystem> emittersById;

	private static Dictionary<string, ParticleSystem> emittersByName;

	public static void Init()
	{
		VFEffectEmitter.emittersById = new Dictionary<int, ParticleSystem>();
		VFEffectEmitter.emittersByName = new Dictionary<string, ParticleSystem>();
		EffectEmitterProto[] dataArray = LDB.effectEmitters.dataArray;
		for (int i = 0; i < dataArray.Length; i++)
		{
			ParticleSystem particleSystem = UnityEngine.Object.Instantiate<ParticleSystem>(dataArray[i].emitter, VFEffectEmitter.instance.transform);
			particleSystem.gameObject.name = dataArray[i].Name;
			// Indexer assignment means a duplicate ID or name keeps only the last copy in the map,
			// while earlier copies stay in the hierarchy.
			VFEffectEmitter.emittersById[dataArray[i].ID] = particleSystem;
			VFEffectEmitter.emittersByName[dataArray[i].Name] = particleSystem;
		}
	}

	private void Awake()
	{
		VFEffectEmitter.instance = this;
	}

	private void OnDestroy()
	{
		VFEffectEmitter.instance = null;
	}

	public static void Emit(int effId, Vector3 pos, Quaternion rot)
	{
		// ID 0 is ignored before any lookup.
		if (effId == 0)
		{
			return;
		}
		if (VFEffectEmitter.instance != null && VFEffectEmitter.emittersById.ContainsKey(effId))
		{
			Transform transform = VFEffectEmitter.emittersById[effId].transform;
			transform.localPosition = pos;
			transform.localRotation = rot;
			VFEffectEmitter.emittersById[effId].Play();
		}
	}

	public static void Emit(string effName, Vector3 pos, Quaternion rot)
	{
		// A null or empty name is ignored before any lookup.
		if (string.IsNullOrEmpty(effName))
		{
			return;
		}
		if (VFEffectEmitter.instance != null && VFEffectEmitter.emittersByName.ContainsKey(effName))
		{
			ParticleSystem particleSystem = VFEffectEmitter.emittersByName[effName];
			Transform transform = particleSystem.transform;
			transform.localPosition = pos;
			transform.localRotation = rot;
			particleSystem.Play();
		}
	}
}
