using UnityEngine;

// The pose of one astro (star, planet or enemy hive) in universe space at this tick and the next.
// Ids below 1000000 index GalaxyData.astrosData (star id * 100, plus planet index + 1 for its
// planets); ids from 1000000 index SpaceSector.astros.
public struct AstroData
{
	public int id;

	public EAstroType type;

	public int parentId;

	public float uRadius;

	public VectorLF3 uPos;

	public Quaternion uRot;

	public VectorLF3 uPosNext;

	public Quaternion uRotNext;

	public static string IdString(int astroId)
	{
		if (astroId <= 0)
		{
			return "none";
		}
		if (astroId >= 1000000)
		{
			return "hive " + (astroId - 1000000).ToString();
		}
		if (astroId % 100 == 0)
		{
			return "star " + (astroId / 100).ToString();
		}
		return "planet " + (astroId / 100).ToString() + "-" + (astroId % 100).ToString();
	}

	// Universe position of a point given in this astro's local frame.
	public void PositionU(ref VectorLF3 lpos, out VectorLF3 upos)
	{
		upos = this.uPos + Maths.QRotateLF(this.uRot, lpos);
	}

	public void PositionU(ref Vector3 lpos, out VectorLF3 upos)
	{
		upos = this.uPos + Maths.QRotateLF(this.uRot, lpos);
	}

	// Universe velocity of a point fixed in this astro's local frame: its move from this tick's
	// pose to the next, per second (60 ticks).
	public void VelocityU(ref Vector3 lpos, out Vector3 uvel)
	{
		VectorLF3 l = (VectorLF3)lpos;
		this.VelocityU(ref l, out uvel);
	}

	public void VelocityU(ref VectorLF3 l, out Vector3 uvel)
	{
		VectorLF3 now = this.uPos + Maths.QRotateLF(this.uRot, l);
		VectorLF3 next = this.uPosNext + Maths.QRotateLF(this.uRotNext, l);
		uvel = (Vector3)((next - now) * 60.0);
	}

	// Universe velocity of a point at lpos moving with lvel in this astro's local frame.
	public void VelocityL2U(ref Vector3 lpos, ref Vector3 lvel, out Vector3 uvel)
	{
		this.VelocityU(ref lpos, out uvel);
		uvel += this.uRot * lvel;
	}

	public void VelocityL2U(ref VectorLF3 lpos, ref Vector3 lvel, out Vector3 uvel)
	{
		this.VelocityU(ref lpos, out uvel);
		uvel += this.uRot * lvel;
	}
}
