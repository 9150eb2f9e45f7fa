using UnityEngine;

// A piece of wreckage drifting in space; it keeps its sector position and is shown relative to the
// current view. Its importance fades with its life.
public class SpaceWreckageFragmentRuntime
{
	public Transform trans;

	public int astroId;

	public VectorLF3 upos;

	public Quaternion urot;

	public Vector3 uvel;

	public float currentImportance;

	public float relativeSize;

	public int life;

	public int lifeMax;

	public bool FixedUpdate(long gameTick)
	{
		if (this.trans == null)
		{
			return false;
		}
		this.life--;
		if (this.life <= 0)
		{
			return false;
		}
		this.currentImportance = this.relativeSize * (float)this.life / (float)this.lifeMax;
		this.upos += (VectorLF3)(this.uvel * (1f / 60f));
		GameData data = GameMain.data;
		this.trans.localPosition = (Vector3)Maths.QInvRotateLF(data.relativeRot, this.upos - data.relativePos);
		this.trans.localRotation = Quaternion.Inverse(data.relativeRot) * this.urot;
		return true;
	}
}
