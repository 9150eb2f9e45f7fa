using UnityEngine;

// A piece of wreckage flying and falling on a planet. Its importance fades with its life, so the
// least important pieces give way first when the pool is full.
public class WreckageFragmentRuntime
{
	public Transform trans;

	public MeshRenderer mr;

	public Rigidbody rigid;

	public float currentImportance;

	public float relativeSize;

	public float planetRadius;

	public int life;

	public int lifeMax;

	// False once the piece is done: its life is over or it sank below the ground.
	public bool FixedUpdate()
	{
		if (this.trans == null)
		{
			return false;
		}
		this.life--;
		this.currentImportance = this.relativeSize * (float)this.life / (float)this.lifeMax;
		Vector3 position = this.trans.position;
		if (this.life <= 0 || position.sqrMagnitude < (this.planetRadius - 5f) * (this.planetRadius - 5f))
		{
			return false;
		}
		// Gravity toward the planet's centre.
		this.rigid.velocity -= position.normalized * (9.8f / 60f);
		return true;
	}
}
