using UnityEngine;

// Draws the rockets of one Dyson sphere: Update works out where each live rocket is relative to
// the current view, Draw draws them.
public class DysonRocketRenderer
{
	// A player setting: draw only the rockets' trails, not their bodies.
	public static bool hideRocketBody;

	public DysonSphere dysonSphere;

	public Matrix4x4[] instances = new Matrix4x4[64];

	public int instanceCount;

	public Mesh mesh;

	public Material material;

	public DysonRocketRenderer(DysonSphere _dysonSphere)
	{
		this.dysonSphere = _dysonSphere;
	}

	public void Update(ERenderPlace place)
	{
		// Reset on every Update, so rockets gone since the last one are not drawn. The instances
		// array only ever grows, by doubling.
		this.instanceCount = 0;
		DysonRocket[] pool = this.dysonSphere.rocketPool;
		if (pool == null)
		{
			return;
		}
		GameData gameData = this.dysonSphere.gameData;
		for (int i = 1; i < this.dysonSphere.rocketCursor; i++)
		{
			if (pool[i].id != i)
			{
				continue;
			}
			Vector3 pos;
			Quaternion rot;
			if (place == ERenderPlace.Starmap)
			{
				// Map views scale offsets by 0.00025: a rocket 40000 units from the view centre is
				// drawn 10 units away.
				pos = (Vector3)((pool[i].uPos - UIStarmap.viewTargetStatic) * 0.00025);
				rot = pool[i].uRot;
			}
			else if (place == ERenderPlace.Dysonmap || place == ERenderPlace.DysonEditor)
			{
				pos = (Vector3)((pool[i].uPos - this.dysonSphere.starData.uPosition) * 0.00025);
				rot = pool[i].uRot;
			}
			else
			{
				// Elsewhere, positions are made relative to the current view frame in double
				// before they become floats.
				pos = (Vector3)Maths.QInvRotateLF(gameData.relativeRot, pool[i].uPos - gameData.relativePos);
				rot = Quaternion.Inverse(gameData.relativeRot) * pool[i].uRot;
			}
			if (this.instanceCount == this.instances.Length)
			{
				System.Array.Resize(ref this.instances, this.instances.Length * 2);
			}
			this.instances[this.instanceCount++] = Matrix4x4.TRS(pos, rot, Vector3.one);
		}
	}

	public void Draw(ERenderPlace place)
	{
		// Update still fills the instances while bodies are hidden; only the drawing is skipped.
		if (DysonRocketRenderer.hideRocketBody || this.instanceCount == 0 || this.mesh == null || this.material == null)
		{
			return;
		}
		for (int i = 0; i < this.instanceCount; i++)
		{
			Graphics.DrawMesh(this.mesh, this.instances[i], this.material, 0);
		}
	}

	public void Destroy()
	{
		this.instances = null;
		this.instanceCount = 0;
		this.mesh = null;
		this.material = null;
		this.dysonSphere = null;
	}
}
