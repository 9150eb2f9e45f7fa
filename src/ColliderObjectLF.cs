/*
 * Wraps a pooled collider with the local pose and astro ID it should take, filled from
 * ColliderDataLF on creation and on UpdateLive.
 */
using UnityEngine;

public class ColliderObjectLF
{
	public int id;

	public bool live;

	public int mIdx;

	public int astroId;

	public VectorLF3 lpos;
	
	public Quaternion lrot;

	public Collider collider;
	
	public Transform colliderTrans;

	public ColliderObjectLF(int _id, int _mIdx, ColliderDataLF _cdata)
	{
		this.id = _id;
		this.live = true;
		this.mIdx = _mIdx;
		this.astroId = _cdata.astroId;
		this.lpos = _cdata.pos;
		this.collider = ColliderPoolLF.TakeCollider(_cdata);
		this.colliderTrans = this.collider.transform;
		// The initial rotation comes from the pooled transform, not from the data's q.
		this.lrot = colliderTrans.localRotation;
	}

	public void UpdateLive(ColliderDataLF _cdata)
	{
		this.live = true;
		this.astroId = _cdata.astroId;
		this.lpos = _cdata.pos;
		this.lrot = _cdata.q;
		if (_cdata.shape == EColliderShape.Capsule)
		{
			float magnitude = _cdata.ext.magnitude;
			if (magnitude > 0f)
			{
				// Capsules point their up axis along ext, and lrot is then read back from the
				// transform; a zero ext keeps q.
				colliderTrans.up = _cdata.ext / magnitude;
				this.lrot = colliderTrans.localRotation;
			}
		}
	}

	public void SetMCLAndLocalPose(VectorLF3 _lpos, Quaternion _lrot)
	{
		this.lpos = _lpos;
		this.lrot = _lrot;
		MeshCollider meshCollider = this.collider as MeshCollider;
		Mesh mesh = SpaceColliderLogic.PCLs[this.mIdx];
		// The mesh indexed by mIdx is swapped only when it differs: the collider is cleared and
		// disabled before the mesh is assigned, then re-enabled.
		if (meshCollider != null && meshCollider.sharedMesh != mesh)
		{
			meshCollider.sharedMesh = null;
			meshCollider.enabled = false;
			meshCollider.sharedMesh = SpaceColliderLogic.PCLs[this.mIdx];
			meshCollider.enabled = true;
		}
	}
}
