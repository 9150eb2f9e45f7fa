/*
 * Holds one bone's armor piece on the mecha model. It builds and owns an armorObject → meshObject
 * hierarchy whose meshes come from the BoneArmor stored at mechaArmor.boneArmors[boneId]. The
 * ManualBehaviour hooks drive it: init builds the object, free destroys it, and open and late
 * update re-sync it when this is not the main model. ApplyTransformToModel copies the stored
 * position, rotation and scale onto armorObject, and ApplyTransformToData clamps them and copies
 * them back. Explode spawns an ArmorWreckage copy, Respawn clears the rim light that wreckage set,
 * and SetSelectState draws highlight overlays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoneArmorModel : ManualBehaviour
{
    public int boneId;
    public int mirrorId;
    public EChirality chirality;
    public string boneName;
    public int subIdx;
    public MechaArmorModel mechaArmorModel;

    /// <summary>
    /// Used only by ClampTransform to size the allowed position box.
    /// </summary>
    public int voxelSize = 30;
    public float durability = 1f;
    /// <summary>
    /// Voxel extents used to place a freshly created mesh object before SetArmorObject repositions
    /// it from the BoneArmor size.
    /// </summary>
    public Vector3Int defBox = new Vector3Int(1, 1, 1);
    /// <summary>
    /// Scales the position limits in ClampTransform.
    /// </summary>
    public Vector3Int maxBox = new Vector3Int(1, 1, 1);

    [Header("Save / Load")]
    public string fileName = "0";
    
    public string saveFileFormat = "default-{0}-{1:ddHHmmss}.armor";
    public string loadFileFormat = "default-{0}.armor";

    [Header("Realtime")]
    public GameObject armorObject;
    public GameObject meshObject;
    public MeshRenderer meshRenderer;
    public MeshFilter meshFilter;
    public MeshCollider meshCollider;
    public Mesh meshInst;
    public Mesh mclInst;
    /// <summary>
    /// Filled by ComputeMesh; for each submesh it gives the slot in boneArmor.matIds whose material
    /// that submesh uses. It holds 8 entries.
    /// </summary>
    private int[] submeshMaterialIndex;
	
    private Material[] matarr1 = new Material[1];
    private Material[] matarr2 = new Material[2];
    /// <summary>
    /// One material per submesh, reused until the submesh count changes.
    /// </summary>
    private Material[] armorMats;
    /// <summary>
    /// Both are lazily instantiated copies of the selection material, kept separate so the ghost's
    /// depth settings do not leak into the selection highlight.
    /// </summary>
    private Material selmat;
    private Material ghost;

    public bool isMain
    {
        get
        {
            return mechaArmorModel.isMain;
        }
    }

    public MechaArmor mechaArmor
    {
        get
        {
            return mechaArmorModel.mechaArmor;
        }
    }

    public BoneArmor boneArmor
    {
        get
        {
            if (mechaArmor != null)
                return mechaArmor.boneArmors[boneId];
            return null;
        }
    }

    /// <summary>
    /// Fallback chain: the colour of the material on submesh 0, then the first armor material, then
    /// the appearance's main colour, then white.
    /// </summary>
    public Color32 thumbColor
    {
        get
        {
            if(hasArmorObject)
            {
                return mechaArmor.materials[boneArmor.matIds[submeshMaterialIndex[0]]].colors[0];
            }
            else if(mechaArmorModel.mechaArmor != null)
            {
                return mechaArmorModel.mechaArmor.materials[0].colors[0];
            }
            else if(mechaArmorModel.mechaAppearance != null)
            {
                return mechaArmorModel.mechaAppearance.mainColors[0];
            }
            return Color.white;
        }
    }

    protected override void _OnCreate()
    {
        fileName = boneId.ToString();
    }

    protected override void _OnDestroy()
    {
    }

    protected override bool _OnInit()
    {
        RefreshArmorObject();
        return true;
    }

    protected override void _OnFree()
    {
        DestroyArmorObject();
    }

    protected override void _OnOpen()
    {
        if (!isMain)
        {
            RefreshArmorObject();
        }
    }

    protected override void _OnClose()
    {
        
    }

    protected override void _OnUpdate()
    {
        
        // Keeps the collider in step with the renderer, so pieces hidden by data or by select
        // state 2 cannot be hit.
        if (hasArmorObject && meshCollider != null)
        {
            meshCollider.enabled = meshRenderer.enabled;
        }
        
    }

    protected override void _OnLateUpdate()
    {
        if (!isMain)
        {
            ApplyTransformToModel();
        }
    }
    


    // Public Functions


    // -------- ARMOR --------

    public bool hasArmorObject
    {
        get
        {
            return armorObject != null;
        }
    }

    public void Explode(Vector3 velocity, Vector3 center)
    {
        // Hidden or missing pieces leave no wreck.
        if (meshRenderer == null || !meshRenderer.enabled)
        {
            return;
        }
        bool isfoot = boneId >= 22 && boneId <= 26;
        // Skips small pieces unless they are foot bones 22 to 26. Scaled extents of 0.2 on each
        // axis give 0.12 and are kept; 0.15 on each axis gives 0.0675 and is dropped.
        if (Vector3.Scale(meshInst.bounds.extents, meshObject.transform.lossyScale).sqrMagnitude < 0.1f && !isfoot)
        {
            return;
        }
        GameObject wreckObject = new GameObject("wreck");
        GameObject meshChild = new GameObject("mesh");
        meshChild.transform.SetParent(wreckObject.transform);
        wreckObject.transform.position = transform.position;
        wreckObject.transform.rotation = transform.rotation;
        wreckObject.transform.SetParent(mechaArmorModel.wreckageGroup.transform);
        meshChild.transform.localScale = meshObject.transform.lossyScale;
        // Each wreck gets its own mesh copy, which ArmorWreckage destroys; the materials stay
        // shared with this renderer.
        meshChild.AddComponent<MeshFilter>().sharedMesh = UnityEngine.Object.Instantiate(meshFilter.sharedMesh);
        MeshRenderer wreckRenderer = meshChild.AddComponent<MeshRenderer>();
        wreckRenderer.sharedMaterials = meshRenderer.sharedMaterials;
        ArmorWreckage wreckage = wreckObject.AddComponent<ArmorWreckage>();
        // initVel is used only when a planet is local; uVel is used only in space (see
        // ArmorWreckage.Start).
        wreckage.initVel = velocity * 0.75f;
        wreckage.initPos = center;
        wreckage.uVel = GameMain.mainPlayer.uVelocity;
        wreckage.nearStar = GameMain.localStar;
        wreckage.armorId = boneId;
        wreckage.mats = wreckRenderer.sharedMaterials;
        wreckage.isPart = false;
        // The static list is created on first use.
        if (MechaArmorModel.all_wreckages == null)
        {
            MechaArmorModel.all_wreckages = new List<ArmorWreckage>();
        }
        MechaArmorModel.all_wreckages.Add(wreckage);
    }

    public void Respawn()
    {
        if (meshRenderer != null && meshRenderer.sharedMaterials != null)
        {
            for (int i = 0; i < meshRenderer.sharedMaterials.Length; i++)
            {
                // These are the same material objects ArmorWreckage.PrepareRespawn lit, so this
                // turns the returned piece back to normal.
                meshRenderer.sharedMaterials[i].SetFloat("_RimLight", 0f); 
            }
        }
    }
    
    public void RefreshArmorObject()
    {
        SetArmorObject(boneArmor);
    }

    public void DestroyArmorObject()
    {
        SetArmorObject(null);
    }
	
    public void RefreshMaterials()
	{
		if(hasArmorObject)
		{
			BoneArmor boneArmor = this.boneArmor;
            // Reallocated only when the submesh count changes. Submesh s uses
            // bone_mats_inst[matIds[submeshMaterialIndex[s]]]; if submesh 1 maps to slot 3 and
            // matIds[3] is 5, it gets bone_mats_inst[5].
            if (armorMats == null || armorMats.Length != meshInst.subMeshCount)
            {
                armorMats = new Material[meshInst.subMeshCount];
            }
            for (int submeshId = 0; submeshId < armorMats.Length; submeshId++)
            {
                armorMats[submeshId] = mechaArmorModel.bone_mats_inst[boneArmor.matIds[submeshMaterialIndex[submeshId]]];
            }
            meshRenderer.sharedMaterials = armorMats;
		}
		else
		{
			armorMats = null;
		}
	}

    // -------- Modify Armor -------- 

    public void SetArmorObject(BoneArmor _boneArmor)
    {
        // A null argument tears the object down. Otherwise the hierarchy is created if missing,
        // then the mesh is rebuilt and repositioned every time.
        if (_boneArmor != null)
        {
            // Right-handed bones get a negative x scale, which mirrors the voxel mesh.
            var chiralityFactor = chirality == EChirality.RightHanded ? -1 : 1;
            var vsize = _boneArmor.voxel_size;
            if (!hasArmorObject)
            {
                armorObject = new GameObject("ARMOR-" + boneId);
                armorObject.layer = this.gameObject.layer;
                armorObject.transform.parent = transform;
                armorObject.transform.localPosition = Vector3.zero;
                armorObject.transform.localRotation = Quaternion.identity;
                armorObject.transform.localScale = new Vector3(1f, 1f, 1f);
                
                meshObject = new GameObject("MESH");
                meshObject.layer = armorObject.layer;
                meshObject.transform.parent = armorObject.transform;
                meshObject.transform.localPosition = new Vector3(defBox.x, defBox.y, defBox.z) * (-0.5f * vsize);
                meshObject.transform.localRotation = Quaternion.identity;
                meshObject.transform.localScale = new Vector3(vsize, vsize, vsize);

                meshInst = new Mesh();

                meshFilter = meshObject.AddComponent<MeshFilter>();
                meshFilter.sharedMesh = meshInst;

                // Only non-main models get a collider mesh.
                if(!isMain)
                {
                    mclInst = new Mesh();
                    meshCollider = meshObject.AddComponent<MeshCollider>();
                    meshCollider.sharedMesh = mclInst;
                }
                meshRenderer = meshObject.AddComponent<MeshRenderer>();
                submeshMaterialIndex = new int[8];
            }

            // Centres the voxel grid on armorObject: each axis is offset by -0.5 * size * vsize.
            // With size_x 10 and vsize 0.05 a left piece gets -0.25; a right piece gets +0.25 with
            // scale -0.05, covering the same span mirrored.
            meshObject.transform.localPosition = new Vector3(boneArmor.size_x * (-0.5f * vsize * chiralityFactor), boneArmor.size_y * (-0.5f * vsize), boneArmor.size_z * (-0.5f * vsize));
            meshObject.transform.localScale = new Vector3(chiralityFactor * vsize, vsize, vsize);
            ApplyTransformToModel();

            _boneArmor.ComputeMesh(meshInst, submeshMaterialIndex);
            if (mclInst != null)
            {
                _boneArmor.ComputeColliderMesh(mclInst);
            }
            meshRenderer.enabled = !_boneArmor.hide;
            meshFilter.sharedMesh = meshInst;
            if (meshCollider != null)
            {
                meshCollider.sharedMesh = mclInst;
                meshCollider.enabled = !_boneArmor.hide;
            }
        }
        else
        {
            if (hasArmorObject)
            {
                // Destroying the GameObject does not free the Mesh assets, so the meshes are
                // destroyed here separately.
                UnityEngine.Object.Destroy(armorObject);
                armorObject = null;
                meshObject = null;
                meshFilter = null;
                meshRenderer = null;
                if (meshInst != null)
                {
                    UnityEngine.Object.Destroy(meshInst);
                    meshInst = null;
                }
                if (mclInst != null)
                {
                    UnityEngine.Object.Destroy(mclInst);
                    mclInst = null;
                }
            }
            armorMats = null;
        }
        RefreshMaterials();
    }

	public Vector3 armorPosition
	{
		get
		{
            if (!hasArmorObject)
                return Vector3.zero;
            return armorObject.transform.localPosition;
		}
	}

	public Quaternion armorRotation
	{
		get
		{
            if (!hasArmorObject)
                return Quaternion.identity;
            return armorObject.transform.localRotation;
		}
	}
	public Vector3 armorScale
	{
		get
		{
			if (!hasArmorObject)
				return Vector3.one;
			return armorObject.transform.localScale;
		}
	}

	/// <summary>
	/// Data is written only when ClampTransform left the position unchanged. A clamped position is
	/// corrected on the object, but the data keeps its old values for that call.
	/// </summary>
	public void ApplyTransformToData()
	{
		if (boneArmor != null && hasArmorObject)
        {
			if(ClampTransform())
			{
				boneArmor.position = armorPosition;
            	boneArmor.rotation = armorRotation;
				boneArmor.scale = armorScale;
			}
        }
	}

	public void ApplyTransformToModel()
	{
        if (boneArmor != null && hasArmorObject)
        {
            armorObject.transform.localPosition = boneArmor.position;
            armorObject.transform.localRotation = boneArmor.rotation;
			armorObject.transform.localScale = boneArmor.scale;
        }
	}

	bool ClampTransform()
	{
		var pr = armorObject.transform.localPosition;
		var pc = pr;
		// The position limit is maxBox * voxelSize * 0.0005, widened by 1.25 on x and z, with y
		// set equal to the widened x. With maxBox 20 and voxelSize 30, x and z lie in [-0.375,
		// 0.375] and y in [-0.5625, 0.375], since y may go 1.5 times further down.
		Vector3 maxPos = (Vector3)maxBox * (voxelSize * 0.0005f);
		maxPos.x *= 1.25f;
		maxPos.y = maxPos.x;
		maxPos.z *= 1.25f;
		if (pc.x < -maxPos.x)
			pc.x = -maxPos.x;
		else if (pc.x > maxPos.x)
			pc.x = maxPos.x;
		if (pc.y < -maxPos.y*1.5f)
			pc.y = -maxPos.y*1.5f;
		else if (pc.y > maxPos.y)
			pc.y = maxPos.y;
		if (pc.z < -maxPos.z)
			pc.z = -maxPos.z;
		else if (pc.z > maxPos.z)
			pc.z = maxPos.z;
		armorObject.transform.localPosition = pc;

		// Each scale axis is clamped to [0.2, 2]; scale changes do not affect the return value.
		var sr = armorObject.transform.localScale;
		if (sr.x < 0.2f)
			sr.x = 0.2f;
		else if (sr.x > 2f)
			sr.x = 2f;
		if (sr.y < 0.2f)
			sr.y = 0.2f;
		else if (sr.y > 2f)
			sr.y = 2f;
		if (sr.z < 0.2f)
			sr.z = 0.2f;
		else if (sr.z > 2f)
			sr.z = 2f;
		armorObject.transform.localScale = sr;
		// Vector3 == is Unity's approximate comparison, so only a real clamp reports false.
		return pr == pc;
	}

    public void RevertSelectState()
    {
        if (hasArmorObject)
        {
            // Restores visibility after state 2 hid the real renderer.
            meshRenderer.enabled = !boneArmor.hide;
        }
    }

    public void SetSelectState(int state, bool colorPreserving)
    {
        if(hasArmorObject)
        {
            if(armorMats == null)
                RefreshMaterials();
            
            if(selmat == null)
                selmat = GameObject.Instantiate<Material>(Configs.builtin.mechaSelectedArmorMat);
            if(ghost == null)
                ghost = GameObject.Instantiate<Material>(Configs.builtin.mechaSelectedArmorMat);

            // Graphics.DrawMesh draws for the current frame only, so the overlays in states -1, 1
            // and 2 must be requested every frame. Any other state value changes nothing beyond
            // the material refresh above.
            if (state == 0) //不选中
            {
                meshRenderer.enabled = !boneArmor.hide;
            }
            else if (state == -1) //光标
            {
                meshRenderer.enabled = !boneArmor.hide;
                Color col = thumbColor;
                col = MechaDIY.SaturatedColor(col);
                col = Color.Lerp(col, Color.white, 0.5f);
                col.a = 0.07f;
                selmat.SetColor("_TintColor", col);
                selmat.SetFloat("_RimPower", 2f);
                selmat.SetFloat("_RimLevel", 0.35f);

                for (int i = 0; i < meshInst.subMeshCount; i++)
                    Graphics.DrawMesh(meshInst, meshObject.transform.localToWorldMatrix, selmat, meshObject.layer, null, i);
            }
            else if (state == 1) //选中
            {
                meshRenderer.enabled = !boneArmor.hide;
                Color col = thumbColor;
                col = MechaDIY.SaturatedColor(col);
                col = Color.Lerp(col, Color.white, 0.5f);
                // With colorPreserving, alpha and rim level are set to 0 and rim power to 5
                // instead of the usual 0.13, 0.35 and 2.
                col.a = colorPreserving?0f:0.13f;
				float rimPower = colorPreserving?5f:2f;
				float rimLevel = colorPreserving?0f:0.35f;
                selmat.SetColor("_TintColor", col);
                selmat.SetFloat("_RimPower", rimPower);
                selmat.SetFloat("_RimLevel", rimLevel);

                for (int i = 0; i < meshInst.subMeshCount; i++)
                    Graphics.DrawMesh(meshInst, meshObject.transform.localToWorldMatrix, selmat, meshObject.layer, null, i);
            }
            else if (state == 2) //复制预览
            {
                // The real renderer is hidden, so only the ghost overlay is drawn for this piece.
                meshRenderer.enabled = false;
                Color col = thumbColor;
                col = MechaDIY.SaturatedColor(col);
                col = Color.Lerp(col, Color.white, 0.3f);
                col.a = 0.02f;
                ghost.SetColor("_TintColor", col);
                ghost.SetFloat("_RimPower", 2.8f);
                ghost.SetFloat("_RimLevel", 0.15f);
                ghost.SetFloat("_ZMin", -0.001f);
                ghost.SetFloat("_ZMax", 0f);

                for (int i = 0; i < meshInst.subMeshCount; i++)
                    Graphics.DrawMesh(meshInst, meshObject.transform.localToWorldMatrix, ghost, meshObject.layer, null, i);
            }
        }
    }
}
