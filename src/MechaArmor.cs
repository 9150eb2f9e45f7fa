/*
 * Holds up to 256 bone armor slots, indexed by bone id, and 8 material channels. It forwards each
 * registered bone's data and material change events to its own events. A bone is subscribed when
 * it is created or imported and unsubscribed before it is reset or removed, so the handlers match
 * the slot contents. Export writes a version and the slot count, then for each slot from 1 upward
 * its index and data or a lone 0, then every material; Import reads the same layout.
 */
using System;
using System.IO;
using UnityEngine;

public class MechaArmor : BinaryData
{
	public BoneArmor[] boneArmors;

	public const int MAX_BONES = 256;

	public MechaMaterial[] materials;

	public const int MAX_MATS = 8;

	public event Action<int> onBoneArmorChange;

	public event Action onBoneArmorArrayChange;

	public event Action onMaterialChange;

	public event Action<int> onBoneMaterialChange;

	public void Init()
	{
		boneArmors = new BoneArmor[256];
		materials = new MechaMaterial[8];
		for (int i = 0; i < 8; i++)
		{
			materials[i] = new MechaMaterial();
			materials[i].SetProto(0);
		}
	}

	public void Free()
	{
		onBoneArmorChange = null;
		onBoneMaterialChange = null;
		onBoneArmorArrayChange = null;
		onMaterialChange = null;
		if (boneArmors != null)
		{
			for (int i = 0; i < boneArmors.Length; i++)
			{
				if (boneArmors[i] != null)
				{
					UnregisterBoneEvent(i);
					boneArmors[i].Reset();
					boneArmors[i] = null;
				}
			}
			boneArmors = null;
		}
		if (materials != null)
		{
			for (int i = 0; i < materials.Length; i++)
			{
				if (materials[i] != null)
				{
					materials[i].Free();
					materials[i] = null;
				}
			}
			materials = null;
		}
	}

	/// <summary>
	/// Unlike Free, this keeps the arrays when their lengths are right and keeps subscribers of
	/// this object's events. It refills every channel with proto 0.
	/// </summary>
	public void Reset()
	{
		if (boneArmors != null)
		{
			for (int i = 0; i < boneArmors.Length; i++)
			{
				if (boneArmors[i] != null)
				{
					UnregisterBoneEvent(i);
					boneArmors[i].Reset();
					boneArmors[i] = null;
				}
			}
		}
		if (boneArmors == null || boneArmors.Length != 256)
		{
			boneArmors = new BoneArmor[256];
		}
		if (materials != null)
		{
			for (int i = 0; i < materials.Length; i++)
			{
				if (materials[i] != null)
				{
					materials[i].Free();
					materials[i] = null;
				}
			}
		}
		if (materials == null || materials.Length != 8)
		{
			materials = new MechaMaterial[8];
		}
		for (int i = 0; i < materials.Length; i++)
		{
			materials[i] = new MechaMaterial();
			materials[i].SetProto(0);
		}
	}

	/// <summary>
	/// Does nothing if the slot is taken. Otherwise the new bone is sized and filled, the array and
	/// bone events fire, and only then is the bone subscribed.
	/// </summary>
	public void CreateBone(int boneId, int voxelsize, Vector3Int initbox)
	{
		if (boneArmors[boneId] == null)
		{
			boneArmors[boneId] = new BoneArmor(boneId);
			boneArmors[boneId].voxelSize = voxelsize;
			boneArmors[boneId].SetSize(initbox.x, initbox.y, initbox.z, voxelsize);
			boneArmors[boneId].Fill();
			if (this.onBoneArmorArrayChange != null)
			{
				this.onBoneArmorArrayChange();
			}
			if (this.onBoneArmorChange != null)
			{
				this.onBoneArmorChange(boneId);
			}
			RegisterBoneEvent(boneId);
		}
	}

	/// <summary>
	/// Re-subscribes a bone that is already in the array; its handlers are held at most once.
	/// </summary>
	public void ReattachBone(int boneId)
	{
		if (this.onBoneArmorArrayChange != null)
		{
			this.onBoneArmorArrayChange();
		}
		if (this.onBoneArmorChange != null)
		{
			this.onBoneArmorChange(boneId);
		}
		// Requires boneArmors[boneId] to be non-null, since both calls dereference it.
		UnregisterBoneEvent(boneId);
		RegisterBoneEvent(boneId);
	}

	public void DestroyBone(int boneId)
	{
		if (boneArmors[boneId] != null)
		{
			UnregisterBoneEvent(boneId);
			boneArmors[boneId].Reset();
			boneArmors[boneId] = null;
			if (this.onBoneArmorArrayChange != null)
			{
				this.onBoneArmorArrayChange();
			}
			if (this.onBoneArmorChange != null)
			{
				this.onBoneArmorChange(boneId);
			}
		}
	}

	private void RegisterBoneEvent(int boneId)
	{
		boneArmors[boneId].onDataChanged += OnBoneArmorDataChange;
		boneArmors[boneId].onMaterialChanged += OnBoneMaterialChange;
	}

	private void UnregisterBoneEvent(int boneId)
	{
		boneArmors[boneId].onDataChanged -= OnBoneArmorDataChange;
		boneArmors[boneId].onMaterialChanged -= OnBoneMaterialChange;
	}

	private void OnBoneArmorDataChange(int boneId)
	{
		if (boneId > 0 && this.onBoneArmorChange != null)
		{
			this.onBoneArmorChange(boneId);
		}
	}

	/// <summary>
	/// channel must be 0–7; matProtoId is normalized by SetProto.
	/// </summary>
	public void SetMaterial(int channel, int matProtoId)
	{
		materials[channel].SetProto(matProtoId);
		if (this.onMaterialChange != null)
		{
			this.onMaterialChange();
		}
	}

	private void OnBoneMaterialChange(int boneId)
	{
		if (boneId > 0 && this.onBoneMaterialChange != null)
		{
			this.onBoneMaterialChange(boneId);
		}
	}

	public void NotifyBoneArmorArrayChange()
	{
		if (this.onBoneArmorArrayChange != null)
		{
			this.onBoneArmorArrayChange();
		}
	}

	public override void Export(BinaryWriter w)
	{
		w.Write(1);
		w.Write(boneArmors.Length);
		// Slot 0 is never written; each later slot is preceded by its index, or by a 0 alone when
		// empty.
		for (int i = 1; i < boneArmors.Length; i++)
		{
			if (boneArmors[i] != null)
			{
				w.Write(i);
				boneArmors[i].Export(w);
			}
			else
			{
				w.Write(0);
			}
		}
		w.Write(materials.Length);
		for (int i = 0; i < materials.Length; i++)
		{
			materials[i].Export(w);
		}
	}

	public override void Import(BinaryReader r)
	{
		Reset();
		int num = r.ReadInt32();
		int num2 = r.ReadInt32();
		if (boneArmors == null || boneArmors.Length != 256)
		{
			boneArmors = new BoneArmor[256];
		}
		for (int i = 1; i < num2; i++)
		{
			// A bone is read whenever its marker is nonzero, so the stream stays aligned. It is
			// kept only if its index fits and it is larger than 1×1×1 or has content, and it takes
			// index i rather than the stored marker.
			if (r.ReadInt32() != 0)
			{
				BoneArmor boneArmor = new BoneArmor(i);
				boneArmor.Import(r);
				if (i < boneArmors.Length && (boneArmor.size_x > 1 || boneArmor.size_y > 1 || boneArmor.size_z > 1 || !boneArmor.isEmpty))
				{
					boneArmors[i] = boneArmor;
					RegisterBoneEvent(i);
				}
			}
		}
		if (num >= 1)
		{
			num2 = r.ReadInt32();
			for (int i = 0; i < num2; i++)
			{
				if (i < materials.Length)
				{
					materials[i].Import(r);
				}
				else
				{
					// Extra materials are read into a discarded object to keep the stream aligned.
					new MechaMaterial().Import(r);
				}
			}
		}
	}
}
