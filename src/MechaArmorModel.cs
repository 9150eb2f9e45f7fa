/*
 * Drives the armor visuals of one player mecha, either the main one or the editor's DIY copy, as
 * chosen by isMain. Each lifecycle stage (create, init, open, update, late update, close, free,
 * destroy) is forwarded to every non-null bone and part sub-model. The part materials are cloned
 * per instance, and the shader values on those clones and on the bone materials are refreshed
 * every frame. Editing calls create, destroy or copy bone armor through the MechaArmor data and
 * then notify it. Kill, Respawn and the wreckage methods handle death and rebirth, and they share
 * one static wreckage list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MechaArmorModel : ManualBehaviour
{
	/// <summary>
	/// Null entries are skipped in every loop, but the event handlers and copy-paste methods index
	/// this array directly by boneId, so any id they get must be in range.
	/// </summary>
	public BoneArmorModel[] boneModels;

	public Player player;

	public Mecha mecha;

	/// <summary>
	/// Selects mecha.appearance when true and mecha.diyAppearance when false. _OnInit overwrites it
	/// to match whether player.mechaArmorModel is this instance.
	/// </summary>
	public bool isMain;

	/// <summary>
	/// Every skinned renderer under this object, inactive ones included, collected in _OnInit and
	/// read only by GpuAnalysis.
	/// </summary>
	private SkinnedMeshRenderer[] part_renderers;

	public PartArmorModel[] partModels;

	/// <summary>
	/// Shared source materials. Renderers that use one of them are repointed in _OnInit to the
	/// clone with the same index in part_mats_inst.
	/// </summary>
	public Material[] part_mats;

	/// <summary>
	/// Base emission color that pulses on the skin emission material when the main mecha's core
	/// energy falls below 20% of capacity.
	/// </summary>
	public Color lack_energy_emcolor;

	[NonSerialized]
	public Material[] part_mats_inst;

	[NonSerialized]
	public Material[] bone_mats_inst;

	public GameObject wreckageGroup;

	/// <summary>
	/// Static, so every instance sees the same list. ClearWreckages on any instance destroys all
	/// entries and sets the list to null.
	/// </summary>
	public static List<ArmorWreckage> all_wreckages;

	private ParticleSystem explosion_effect;

	private ParticleSystem respawn_effect;

	/// <summary>
	/// Mean uPos of the non-null wreckages, or player.uPosition when the list is null. It stays
	/// zero if the list exists but holds no live entries.
	/// </summary>
	public VectorLF3 wreckagesCenterUPos;

	public float timeScaleDamp = 0.01f;

	public MechaAppearance mechaAppearance
	{
		get
		{
			if (mecha == null)
			{
				return null;
			}
			if (!isMain)
			{
				return mecha.diyAppearance;
			}
			return mecha.appearance;
		}
	}

	/// <summary>
	/// Uses the same main/DIY choice as mechaAppearance and returns null only when mecha is unset.
	/// </summary>
	public MechaArmor mechaArmor
	{
		get
		{
			if (mecha == null)
			{
				return null;
			}
			if (!isMain)
			{
				return mecha.diyAppearance.customArmor;
			}
			return mecha.appearance.customArmor;
		}
	}

	/// <summary>
	/// These four accessors require part_mats to have at least four entries, and they work only
	/// between _OnInit and _OnFree.
	/// </summary>
	public Material inst_part_ar_mat => part_mats_inst[0];

	public Material inst_part_sk_mat => part_mats_inst[1];

	public Material inst_part_ar_em_mat => part_mats_inst[2];

	public Material inst_part_sk_em_mat => part_mats_inst[3];

	protected override void _OnCreate()
	{
		BoneArmorModel[] array = boneModels;
		foreach (BoneArmorModel boneArmorModel in array)
		{
			if (boneArmorModel != null)
			{
				boneArmorModel.unsafeGameObjectState = true;
				boneArmorModel._Create();
			}
		}
		PartArmorModel[] array2 = partModels;
		foreach (PartArmorModel partArmorModel in array2)
		{
			if (partArmorModel != null)
			{
				partArmorModel.unsafeGameObjectState = true;
				partArmorModel._Create();
			}
		}
	}

	protected override void _OnDestroy()
	{
		BoneArmorModel[] array = boneModels;
		foreach (BoneArmorModel boneArmorModel in array)
		{
			if (boneArmorModel != null)
			{
				boneArmorModel._Destroy();
			}
		}
		PartArmorModel[] array2 = partModels;
		foreach (PartArmorModel partArmorModel in array2)
		{
			if (partArmorModel != null)
			{
				partArmorModel._Destroy();
			}
		}
	}

	protected override bool _OnInit()
	{
		player = (data as Player);
		mecha = player.mecha;
		// The assert reports a serialized isMain that disagrees with actual ownership. The flag is
		// then corrected so that appearance and armor lookups follow the player.
		bool flag = player.mechaArmorModel == this;
		if (isMain != flag)
		{
			Assert.True(isMain == flag);
			isMain = flag;
		}
		// The count is fixed at eight, so mechaArmor.materials must hold at least eight entries.
		bone_mats_inst = new Material[8];
		for (int i = 0; i < bone_mats_inst.Length; i++)
		{
			bone_mats_inst[i] = mechaArmor.materials[i].material;
		}
		BoneArmorModel[] array = boneModels;
		foreach (BoneArmorModel target in array)
		{
			if (target != null)
			{
				target._Init(player);
			}
		}
		PartArmorModel[] array2 = partModels;
		foreach (PartArmorModel partArmorModel in array2)
		{
			if (partArmorModel != null)
			{
				partArmorModel._Init(player);
			}
		}
		part_mats_inst = new Material[part_mats.Length];
		for (int k = 0; k < part_mats.Length; k++)
		{
			part_mats_inst[k] = UnityEngine.Object.Instantiate(part_mats[k]);
		}
		// Each renderer whose shared material is one of the source materials gets that material's
		// clone. Renderers that use any other material are left unchanged.
		Renderer[] componentsInChildren = GetComponentsInChildren<Renderer>(includeInactive: true);
		part_renderers = GetComponentsInChildren<SkinnedMeshRenderer>(includeInactive: true);
		Renderer[] array3 = componentsInChildren;
		foreach (Renderer renderer in array3)
		{
			for (int j = 0; j < part_mats.Length; j++)
			{
				if (renderer.sharedMaterial == part_mats[j])
				{
					renderer.sharedMaterial = part_mats_inst[j];
				}
			}
		}
		return player != null;
	}

	protected override void _OnFree()
	{
		// The clones are destroyed before the sub-models are freed. ClearWreckages also empties
		// the static list for every instance.
		for (int i = 0; i < part_mats_inst.Length; i++)
		{
			UnityEngine.Object.Destroy(part_mats_inst[i]);
			part_mats_inst[i] = null;
		}
		part_mats_inst = null;
		BoneArmorModel[] array = boneModels;
		foreach (BoneArmorModel boneArmorModel in array)
		{
			if (boneArmorModel != null)
			{
				boneArmorModel._Free();
			}
		}
		PartArmorModel[] array2 = partModels;
		foreach (PartArmorModel partArmorModel in array2)
		{
			if (partArmorModel != null)
			{
				partArmorModel._Free();
			}
		}
		ClearWreckages();
		player = null;
		mecha = null;
	}

	protected override void _OnRegEvent()
	{
		// _OnUnregEvent must resolve mechaArmor to the same object, so mecha and isMain must not
		// change between registering and unregistering.
		mechaArmor.onBoneArmorChange += OnBoneArmorChange;
		mechaArmor.onBoneMaterialChange += OnBoneMaterialChange;
		mechaArmor.onMaterialChange += OnMechaMaterialChange;
	}

	protected override void _OnUnregEvent()
	{
		mechaArmor.onBoneArmorChange -= OnBoneArmorChange;
		mechaArmor.onBoneMaterialChange -= OnBoneMaterialChange;
		mechaArmor.onMaterialChange -= OnMechaMaterialChange;
	}

	protected override void _OnOpen()
	{
		BoneArmorModel[] array = boneModels;
		foreach (BoneArmorModel boneArmorModel in array)
		{
			if (boneArmorModel != null)
			{
				boneArmorModel._Open();
			}
		}
		PartArmorModel[] array2 = partModels;
		foreach (PartArmorModel partArmorModel in array2)
		{
			if (partArmorModel != null)
			{
				partArmorModel._Open();
			}
		}
		// Pushes the current colors to the materials right after the sub-models open.
		RefreshAllPartObjects();
	}

	protected override void _OnClose()
	{
		BoneArmorModel[] array = boneModels;
		foreach (BoneArmorModel boneArmorModel in array)
		{
			if (boneArmorModel != null)
			{
				boneArmorModel._Close();
			}
		}
		PartArmorModel[] array2 = partModels;
		foreach (PartArmorModel partArmorModel in array2)
		{
			if (partArmorModel != null)
			{
				partArmorModel._Close();
			}
		}
	}

	protected override void _OnUpdate()
	{
		// Colors are normalized before the sub-models update and before the material parameters
		// are read, so this frame uses the normalized values.
		mechaAppearance.NormalizePartColors();
		BoneArmorModel[] array = boneModels;
		foreach (BoneArmorModel boneArmorModel in array)
		{
			if (boneArmorModel != null)
			{
				boneArmorModel._Update();
			}
		}
		PartArmorModel[] array2 = partModels;
		foreach (PartArmorModel partArmorModel in array2)
		{
			if (partArmorModel != null)
			{
				partArmorModel._Update();
			}
		}
		RefreshMaterialParametersDynamic();
		// Static colors are re-sent every frame only while the mecha editor or the color palette
		// is open. Otherwise they change only through the RefreshAll methods.
		if (UIMechaEditor.isOpened || UIColorPalettePanel.isOpened)
		{
			RefreshMaterialParametersStatic();
		}
		GpuAnalysis();
	}

	protected override void _OnLateUpdate()
	{
		BoneArmorModel[] array = boneModels;
		foreach (BoneArmorModel boneArmorModel in array)
		{
			if (boneArmorModel != null)
			{
				boneArmorModel._LateUpdate();
			}
		}
		PartArmorModel[] array2 = partModels;
		foreach (PartArmorModel partArmorModel in array2)
		{
			if (partArmorModel != null)
			{
				partArmorModel._LateUpdate();
			}
		}
	}

	public void RefreshAllPartObjects()
	{
		RefreshMaterialParametersStatic();
		RefreshMaterialParametersDynamic();
		for (int i = 0; i < partModels.Length; i++)
		{
			if (partModels[i] != null)
			{
				partModels[i].RefreshMaterialParametersStatic();
				partModels[i].RefreshMaterialParametersDynamic();
			}
		}
	}

	/// <summary>
	/// The bone material references are re-read before each armor object is rebuilt, so the rebuilt
	/// objects pick up the current materials.
	/// </summary>
	public void RefreshAllBoneObjects()
	{
		for (int i = 0; i < bone_mats_inst.Length; i++)
		{
			bone_mats_inst[i] = mechaArmor.materials[i].material;
		}
		for (int j = 0; j < boneModels.Length; j++)
		{
			if (boneModels[j] != null)
			{
				boneModels[j].RefreshArmorObject();
			}
		}
		RefreshMaterialParametersStatic();
		RefreshMaterialParametersDynamic();
	}

	public void BakePartColliders(bool convex = false)
	{
		HighStopwatch highStopwatch = new HighStopwatch();
		highStopwatch.Begin();
		PartArmorModel[] array = partModels;
		foreach (PartArmorModel partArmorModel in array)
		{
			if (partArmorModel != null)
			{
				partArmorModel.BakeMeshCollider(convex);
			}
		}
		// The stopwatch duration is multiplied by 1000 to log milliseconds, for example 0.0125
		// becomes "12.50 ms".
		double num = highStopwatch.duration * 1000.0;
		Debug.Log("Bake Meshes Collider time cost: " + num.ToString("0.00") + " ms");
	}

	public void BakePartMeshes()
	{
		HighStopwatch highStopwatch = new HighStopwatch();
		highStopwatch.Begin();
		PartArmorModel[] array = partModels;
		foreach (PartArmorModel partArmorModel in array)
		{
			if (partArmorModel != null)
			{
				partArmorModel.BakeMesh();
			}
		}
		double num = highStopwatch.duration * 1000.0;
		Debug.Log("Bake Meshes time cost: " + num.ToString("0.00") + " ms");
	}

	public void RemovePartColliders()
	{
		PartArmorModel[] array = partModels;
		foreach (PartArmorModel partArmorModel in array)
		{
			if (partArmorModel != null)
			{
				partArmorModel.RemoveMeshCollider();
			}
		}
	}

	/// <summary>
	/// The handler asserts that the model exists, then still guards the call, so a missing bone
	/// model does nothing in builds where assertions are not enforced.
	/// </summary>
	public void OnBoneArmorChange(int boneId)
	{
		Assert.NotNull(boneModels[boneId]);
		if (boneModels[boneId] != null)
		{
			boneModels[boneId].RefreshArmorObject();
		}
	}

	/// <summary>
	/// All eight bone material references are re-read, even though only the changed bone refreshes
	/// its materials.
	/// </summary>
	public void OnBoneMaterialChange(int boneId)
	{
		for (int i = 0; i < bone_mats_inst.Length; i++)
		{
			bone_mats_inst[i] = mechaArmor.materials[i].material;
		}
		Assert.NotNull(boneModels[boneId]);
		if (boneModels[boneId] != null)
		{
			boneModels[boneId].RefreshMaterials();
		}
	}

	public void OnMechaMaterialChange()
	{
		for (int i = 0; i < bone_mats_inst.Length; i++)
		{
			bone_mats_inst[i] = mechaArmor.materials[i].material;
		}
		for (int j = 0; j < boneModels.Length; j++)
		{
			if (boneModels[j] != null)
			{
				boneModels[j].RefreshMaterials();
			}
		}
	}

	/// <summary>
	/// Creates the data with the bone model's voxel size and default box. Nothing happens when that
	/// bone has no model.
	/// </summary>
	public void CreateBoneArmor(int boneId)
	{
		if (boneModels[boneId] != null)
		{
			mechaArmor.CreateBone(boneId, boneModels[boneId].voxelSize, boneModels[boneId].defBox);
		}
	}

	public void DestoryBoneArmor(int boneId)
	{
		mechaArmor.DestroyBone(boneId);
	}

	/// <summary>
	/// Any armor on the paste bone is destroyed first, so an empty source still leaves the target
	/// cleared. The copy is limited to the paste bone's maxBox, and if it fails the new armor is
	/// destroyed. When the source bone mirrors the target, the transform is reflected across the
	/// X=0 plane. Otherwise position and rotation are reset and only scale is kept.
	/// </summary>
	public void CopyPasteBoneArmor(int copyId, int pasteId)
	{
		if (copyId == pasteId || boneModels[pasteId] == null)
		{
			return;
		}
		BoneArmor boneArmor = mechaArmor.boneArmors[pasteId];
		if (boneArmor != null)
		{
			DestoryBoneArmor(pasteId);
			boneArmor = null;
		}
		if (boneModels[copyId] == null)
		{
			return;
		}
		BoneArmor boneArmor2 = mechaArmor.boneArmors[copyId];
		if (boneArmor2 == null)
		{
			return;
		}
		if (boneArmor == null)
		{
			CreateBoneArmor(pasteId);
			boneArmor = mechaArmor.boneArmors[pasteId];
		}
		Assert.NotNull(boneArmor);
		if (boneArmor != null)
		{
			if (boneArmor.CopyFromAnotherBone(boneArmor2, boneModels[pasteId].maxBox))
			{
				mechaArmor.ReattachBone(pasteId);
			}
			else
			{
				DestoryBoneArmor(pasteId);
				return;
			}
			if (boneModels[copyId].mirrorId == pasteId)
			{
				Vector3 position = boneArmor2.position;
				Quaternion rotation = boneArmor2.rotation;
				Vector3 scale = boneArmor2.scale;
				// Mirroring across X negates the position's x, the rotation axis's x and the
				// angle. For example, 90° about +Y becomes -90° about +Y, while a rotation about
				// +X is unchanged, as a reflection requires.
				position.x = 0f - position.x;
				rotation.ToAngleAxis(out var angle, out var axis);
				axis.x = 0f - axis.x;
				angle = 0f - angle;
				rotation = Quaternion.AngleAxis(angle, axis);
				boneArmor.position = position;
				boneArmor.rotation = rotation;
				boneArmor.scale = scale;
				boneModels[pasteId].ApplyTransformToModel();
			}
			else
			{
				boneArmor.position = Vector3.zero;
				boneArmor.rotation = Quaternion.identity;
				boneArmor.scale = boneArmor2.scale;
				boneModels[pasteId].ApplyTransformToModel();
			}
			mechaArmor.NotifyBoneArmorArrayChange();
		}
	}

	/// <summary>
	/// Pastes an existing BoneArmor object onto pasteId. Unlike the id overload, the mirror test
	/// checks the paste bone's mirrorId against the source's boneId. Pasting onto the same bone
	/// keeps the exact transform, and there is no early exit for that case.
	/// </summary>
	public void CopyPasteBoneArmor(BoneArmor copied, int pasteId)
	{
		if (boneModels[pasteId] == null)
		{
			return;
		}
		BoneArmor boneArmor = mechaArmor.boneArmors[pasteId];
		if (boneArmor != null)
		{
			DestoryBoneArmor(pasteId);
			boneArmor = null;
		}
		BoneArmor boneArmor2 = copied;
		if (boneArmor2 == null)
		{
			return;
		}
		if (boneArmor == null)
		{
			CreateBoneArmor(pasteId);
			boneArmor = mechaArmor.boneArmors[pasteId];
		}
		Assert.NotNull(boneArmor);
		if (boneArmor != null)
		{
			// Any earlier armor was destroyed above, so these are the position and rotation given
			// to the freshly created armor. They are used when pasting onto an unrelated bone.
			Vector3 position = boneArmor.position;
			Quaternion rotation = boneArmor.rotation;
			if (boneArmor.CopyFromAnotherBone(boneArmor2, boneModels[pasteId].maxBox))
			{
				mechaArmor.ReattachBone(pasteId);
			}
			else
			{
				DestoryBoneArmor(pasteId);
				return;
			}
			if (boneModels[pasteId].mirrorId == copied.boneId)
			{
				Vector3 position2 = boneArmor2.position;
				Quaternion rotation2 = boneArmor2.rotation;
				Vector3 scale = boneArmor2.scale;
				position2.x = 0f - position2.x;
				rotation2.ToAngleAxis(out var angle, out var axis);
				axis.x = 0f - axis.x;
				angle = 0f - angle;
				rotation2 = Quaternion.AngleAxis(angle, axis);
				boneArmor.position = position2;
				boneArmor.rotation = rotation2;
				boneArmor.scale = scale;
				boneModels[pasteId].ApplyTransformToModel();
			}
			else if (pasteId == copied.boneId)
			{
				boneArmor.position = boneArmor2.position;
				boneArmor.rotation = boneArmor2.rotation;
				boneArmor.scale = boneArmor2.scale;
				boneModels[pasteId].ApplyTransformToModel();
			}
			else
			{
				boneArmor.position = position;
				boneArmor.rotation = rotation;
				boneArmor.scale = boneArmor2.scale;
				boneModels[pasteId].ApplyTransformToModel();
			}
			mechaArmor.NotifyBoneArmorArrayChange();
		}
	}

	public void RefreshMaterialParametersDynamic()
	{
		// The main mecha passes its world position and the DIY copy passes Vector3.up. Color slots
		// that are missing become white with zero alpha.
		Vector3 initPositionSet = (isMain ? base.transform.position : Vector3.up);
		MechaArmor mechaArmor = this.mechaArmor;
		Color clear = new Color(1f, 1f, 1f, 0f);
		for (int i = 0; i < 8; i++)
		{
			bone_mats_inst[i].SetVector("_InitPositionSet", initPositionSet);
			Color32[] colors = mechaArmor.materials[i].colors;
			bone_mats_inst[i].SetColor("_CustomColor0", (colors.Length != 0) ? colors[0] : clear);
			bone_mats_inst[i].SetColor("_CustomColor1", (colors.Length > 1) ? colors[1] : clear);
			bone_mats_inst[i].SetColor("_CustomColor2", (colors.Length > 2) ? colors[2] : clear);
		}
		inst_part_ar_mat.SetVector("_InitPositionSet", initPositionSet);
		// Warp state scales albedo exponentially. At 0 the multipliers are 4 and 8; at 1 they are
		// 400 and 400; at 0.5 they are 40 and about 56.6.
		inst_part_ar_mat.SetFloat("_AlbedoMultiplier", 4f * Mathf.Pow(100f, player.warpState));
		inst_part_sk_mat.SetVector("_InitPositionSet", initPositionSet);
		inst_part_sk_mat.SetFloat("_AlbedoMultiplier", 8f * Mathf.Pow(50f, player.warpState));
		Color color = mechaAppearance.mainColors[4];
		double num = 1.0;
		// Only the main mecha computes an energy ratio. The DIY copy keeps 1, so only the
		// energy-below-1 test can change its color.
		if (isMain)
		{
			num = mecha.coreEnergy / mecha.coreEnergyCap;
		}
		if (mecha.coreEnergy < 1.0)
		{
			color = Color.clear;
		}
		else if (num < 0.2)
		{
			// Sin*0.5+0.6 ranges from 0.1 to 1.1, so the warning color dims and slightly
			// overshoots. For example, energy 150 with cap 1000 gives a ratio of 0.15, which
			// pulses.
			color = lack_energy_emcolor * (float)(Math.Sin(GlobalObject.timeSinceStart * 5.0) * 0.5 + 0.6);
		}
		inst_part_sk_em_mat.SetColor("_EmissionMask", color);
		// A global shader value, so it affects every material that reads it, not only this
		// model's.
		Shader.SetGlobalInt("_Global_Player_Invicible", player.invincible ? 1 : 0);
	}

	/// <summary>
	/// Main color slots 0-2 are the base colors, 5 and 6 are specular, and 3 is armor emission.
	/// Slot 4 is applied per frame as skin emission in the dynamic refresh.
	/// </summary>
	public void RefreshMaterialParametersStatic()
	{
		MechaAppearance mechaAppearance = this.mechaAppearance;
		inst_part_ar_mat.SetColor("_Color", mechaAppearance.mainColors[0]);
		inst_part_ar_mat.SetColor("_Color2", mechaAppearance.mainColors[1]);
		inst_part_ar_mat.SetColor("_Color3", mechaAppearance.mainColors[2]);
		inst_part_ar_mat.SetColor("_SpecularColor", mechaAppearance.mainColors[5]);
		inst_part_ar_mat.SetColor("_SpecularColor3", mechaAppearance.mainColors[6]);
		inst_part_sk_mat.SetColor("_Color", mechaAppearance.mainColors[0]);
		inst_part_sk_mat.SetColor("_Color2", mechaAppearance.mainColors[1]);
		inst_part_sk_mat.SetColor("_Color3", mechaAppearance.mainColors[2]);
		inst_part_sk_mat.SetColor("_SpecularColor", mechaAppearance.mainColors[5]);
		inst_part_sk_mat.SetColor("_SpecularColor3", mechaAppearance.mainColors[6]);
		inst_part_ar_em_mat.SetColor("_EmissionMask", mechaAppearance.mainColors[3]);
		inst_part_sk_em_mat.SetColor("_Color", mechaAppearance.mainColors[0]);
		inst_part_sk_em_mat.SetColor("_Color2", mechaAppearance.mainColors[1]);
		inst_part_sk_em_mat.SetColor("_Color3", mechaAppearance.mainColors[2]);
	}

	/// <summary>
	/// Each visible part renderer records vertex count times material count, for example 2000
	/// vertices × 3 materials = 6000. Bone armor records the vertex count of its instance mesh.
	/// </summary>
	public void GpuAnalysis()
	{
		if (!PerformanceMonitor.GpuProfilerOn)
		{
			return;
		}
		SkinnedMeshRenderer[] array = part_renderers;
		foreach (SkinnedMeshRenderer skinnedMeshRenderer in array)
		{
			if (skinnedMeshRenderer != null && skinnedMeshRenderer.enabled && skinnedMeshRenderer.gameObject.activeInHierarchy)
			{
				PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Player, 1, skinnedMeshRenderer.sharedMesh.vertexCount * skinnedMeshRenderer.sharedMaterials.Length);
			}
		}
		BoneArmorModel[] array2 = boneModels;
		foreach (BoneArmorModel boneArmorModel in array2)
		{
			if (boneArmorModel != null && boneArmorModel.hasArmorObject && boneArmorModel.armorObject.activeInHierarchy && boneArmorModel.meshInst != null)
			{
				PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Player, 1, boneArmorModel.meshInst.vertexCount);
			}
		}
	}

	public void SetDead()
	{
		_Close();
		player.effect.enabled = false;
	}

	public void SetAlive()
	{
		_Open();
		player.effect.enabled = true;
	}

	/// <summary>
	/// The model is closed and its meshes are baked before the parts explode. Every sub-model
	/// explodes with the player's velocity from a point 0.5 units farther from the origin than the
	/// player.
	/// </summary>
	public void Kill()
	{
		SetDead();
		BakePartMeshes();
		if (wreckageGroup == null)
		{
			wreckageGroup = new GameObject("Wreckage (Player)");
			wreckageGroup.transform.SetIdentity();
		}
		PartArmorModel[] array = partModels;
		foreach (PartArmorModel partArmorModel in array)
		{
			if (partArmorModel != null)
			{
				partArmorModel.Explode(player.controller.velocity, player.position + player.position.normalized * 0.5f);
			}
		}
		BoneArmorModel[] array2 = boneModels;
		foreach (BoneArmorModel boneArmorModel in array2)
		{
			if (boneArmorModel != null)
			{
				boneArmorModel.Explode(player.controller.velocity, player.position + player.position.normalized * 0.5f);
			}
		}
		// When the list is null, the wreckage center falls back to the player's universe position.
		if (all_wreckages != null)
		{
			wreckagesCenterUPos = VectorLF3.zero;
			int num = 0;
			foreach (ArmorWreckage all_wreckage in all_wreckages)
			{
				if (all_wreckage != null)
				{
					wreckagesCenterUPos += all_wreckage.uPos;
					num++;
				}
			}
			if (num > 0)
			{
				wreckagesCenterUPos /= (double)num;
			}
		}
		else
		{
			wreckagesCenterUPos = player.uPosition;
		}
		// The explosion effect is parented to the player and raised 2.2 units locally.
		explosion_effect = UnityEngine.Object.Instantiate(Configs.combat.vfxMechaExplosionPrefab, player.transform);
		explosion_effect.transform.localPosition = new Vector3(0f, 2.2f, 0f);
	}

	public void Respawn()
	{
		SetAlive();
		PartArmorModel[] array = partModels;
		foreach (PartArmorModel partArmorModel in array)
		{
			if (partArmorModel != null)
			{
				partArmorModel.Respawn();
			}
		}
		BoneArmorModel[] array2 = boneModels;
		foreach (BoneArmorModel boneArmorModel in array2)
		{
			if (boneArmorModel != null)
			{
				boneArmorModel.Respawn();
			}
		}
	}

	/// <summary>
	/// Ticks every live wreckage and recomputes their center. For example, uPos values (0,0,10) and
	/// (0,0,20) give (0,0,15).
	/// </summary>
	public void GameTickWreckages()
	{
		wreckagesCenterUPos = VectorLF3.zero;
		if (all_wreckages != null)
		{
			int num = 0;
			foreach (ArmorWreckage all_wreckage in all_wreckages)
			{
				if (all_wreckage != null)
				{
					all_wreckage.GameTick();
					wreckagesCenterUPos += all_wreckage.uPos;
					num++;
				}
			}
			if (num > 0)
			{
				wreckagesCenterUPos /= (double)num;
			}
		}
		else
		{
			wreckagesCenterUPos = player.uPosition;
		}
	}

	public void SyncWreckagesTrans()
	{
		if (all_wreckages != null)
		{
			foreach (ArmorWreckage all_wreckage in all_wreckages)
			{
				if (all_wreckage != null)
				{
					all_wreckage.SyncTrans();
				}
			}
		}
	}

	public void PrepareRespawn()
	{
		if (all_wreckages != null)
		{
			foreach (ArmorWreckage all_wreckage in all_wreckages)
			{
				if (!(all_wreckage == null))
				{
					all_wreckage.PrepareRespawn();
				}
			}
		}
		respawn_effect = UnityEngine.Object.Instantiate(Configs.combat.vfxMechaRespawnPrefab, player.transform);
		PlanetData planetData = player.planetData;
		if (planetData != null)
		{
			float realRadius = planetData.realRadius;
			// The effect is lifted 1.4 units when within 2 units of the planet radius; positions
			// below 90% of the radius count as near. With R=200, magnitudes of 201 or 150 lift the
			// effect, and 205 does not.
			if (Mathf.Max(player.position.magnitude, realRadius * 0.9f) - realRadius < 2f)
			{
				respawn_effect.transform.localPosition = new Vector3(0f, 1.4f, 0f);
			}
			else
			{
				respawn_effect.transform.localPosition = Vector3.zero;
			}
		}
		else
		{
			// Away from a planet, the effect stays at the player origin, is stretched 2×2×1 and is
			// aligned with this model's rotation.
			respawn_effect.transform.localPosition = Vector3.zero;
			respawn_effect.transform.localScale = new Vector3(2f, 2f, 1f);
			respawn_effect.transform.rotation = base.transform.rotation;
		}
	}

	public void WreckagesRespawnLogic(int tick)
	{
		if (all_wreckages != null)
		{
			foreach (ArmorWreckage all_wreckage in all_wreckages)
			{
				if (all_wreckage != null)
				{
					all_wreckage.RespawnLogic(tick);
				}
			}
		}
	}

	/// <summary>
	/// Destroys every wreckage object, then empties and nulls the static list so that no instance
	/// sees stale entries. The wreckage group is destroyed as well.
	/// </summary>
	public void ClearWreckages()
	{
		if (all_wreckages != null)
		{
			foreach (ArmorWreckage all_wreckage in all_wreckages)
			{
				if (all_wreckage != null)
				{
					UnityEngine.Object.Destroy(all_wreckage.gameObject);
				}
			}
			all_wreckages.Clear();
			all_wreckages = null;
		}
		if (wreckageGroup != null)
		{
			UnityEngine.Object.Destroy(wreckageGroup);
			wreckageGroup = null;
		}
	}
}
