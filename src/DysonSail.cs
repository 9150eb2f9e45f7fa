// A solar sail of a swarm as the GPU keeps it (32 bytes): position and velocity relative to the
// star, gs a size factor and st the sail's state (below 0.001 marks an empty slot).
public struct DysonSail
{
	public float px;

	public float py;

	public float pz;

	public float vx;

	public float vy;

	public float vz;

	public float gs;

	public float st;

	public void SetEmpty()
	{
		this.px = 0f;
		this.py = 0f;
		this.pz = 0f;
		this.vx = 0f;
		this.vy = 0f;
		this.vz = 0f;
		this.gs = 0f;
		this.st = 0f;
	}
}
