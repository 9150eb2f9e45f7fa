/*
 * Each frame rewinds psys and re-simulates it from zero up to the time field with a fixed seed of
 * 1.
 */
using UnityEngine;

public class TestParticleSystem : MonoBehaviour
{
	public ParticleSystem psys;

	public float time;

	private void Start()
	{
	}

	private void Update()
	{
		this.psys.time = 0f;
		this.psys.randomSeed = 1u;
		this.psys.useAutoRandomSeed = false;
		if (this.time < this.psys.main.duration)
		{
			this.psys.Simulate(this.time, true, true, true);
			return;
		}
		// Past one duration it simulates a full cycle, then the rest with restart off, so the
		// simulation continues instead of starting over.
		this.psys.Simulate(this.psys.main.duration, true, true, true);
		this.psys.Simulate(this.time - this.psys.main.duration, true, false, true);
	}
}
