using UnityEngine;

// One piece of a wreckage prefab: its pose in the prefab, its size relative to the whole, the part
// of the model it belongs to and how it inherits motion.
public class WreckageFragment : MonoBehaviour
{
	public Vector3 localPosition;

	public Quaternion localRotation = Quaternion.identity;

	public float relativeSize = 1f;

	public int part;

	public float velocityInherit = 1f;

	public float inertiaMass = 1f;

	// Sets a spawned piece flying away from the wreck's centre at up to burstSpeed on a planet of
	// the given radius.
	public WreckageFragmentRuntime Kickstart(ref Vector3 wpos, ref Quaternion wrot, int seed, float burstSpeed, float planetRadius)
	{
		System.Random random = new System.Random(seed);
		WreckageFragmentRuntime runtime = new WreckageFragmentRuntime();
		runtime.trans = base.transform;
		runtime.mr = base.GetComponent<MeshRenderer>();
		runtime.rigid = base.GetComponent<Rigidbody>();
		if (runtime.rigid == null)
		{
			runtime.rigid = base.gameObject.AddComponent<Rigidbody>();
		}
		Vector3 away = runtime.trans.position - wpos;
		Vector3 jitter = new Vector3((float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f, (float)random.NextDouble() - 0.5f);
		Vector3 dir = (away.normalized + wpos.normalized + jitter).normalized;
		float speed = burstSpeed * (0.05f + 0.15f * (float)random.NextDouble()) / (this.inertiaMass + 1f);
		runtime.rigid.velocity = dir * speed;
		runtime.planetRadius = planetRadius;
		runtime.lifeMax = 300 + random.Next(300);
		runtime.life = runtime.lifeMax;
		runtime.relativeSize = this.relativeSize;
		runtime.currentImportance = this.relativeSize;
		return runtime;
	}

	// Sets a spawned piece drifting in space from a wreck at upos with velocity uvel.
	public SpaceWreckageFragmentRuntime Kickstart(int astroId, ref VectorLF3 upos, ref Quaternion urot, ref Vector3 uvel)
	{
		SpaceWreckageFragmentRuntime runtime = new SpaceWreckageFragmentRuntime();
		runtime.trans = base.transform;
		runtime.astroId = astroId;
		runtime.upos = upos + (VectorLF3)(urot * this.localPosition);
		runtime.urot = urot * this.localRotation;
		runtime.uvel = uvel * this.velocityInherit + (urot * this.localPosition).normalized * (5f / (this.inertiaMass + 1f));
		runtime.lifeMax = 600;
		runtime.life = runtime.lifeMax;
		runtime.relativeSize = this.relativeSize;
		runtime.currentImportance = this.relativeSize;
		return runtime;
	}
}
