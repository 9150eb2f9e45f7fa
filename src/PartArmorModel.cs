/*
 * Drives one armor part of a mecha model: its visibility, its materials, its selection highlight
 * and its wreckage. Init makes this part its own copies of the parent model's part_mats, and
 * _OnFree destroys them. Each update refreshes the energy and warp parameters for a visible part.
 * While the mecha editor or the colour palette panel is open, it also rebuilds visibility and
 * material assignment. That static refresh records mainmat and affect_mainmat, which the selection
 * methods then use as the base materials. The baked mesh feeds the optional collider and the wreck
 * made by Explode.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PartArmorModel : ManualBehaviour
{
    public int partId;

    public int mirrorId;

    public EChirality chirality;

    public string partName;

    public MechaArmorModel mechaArmorModel;

    public int materialIndex;

    public SkinnedMeshRenderer[] affects;

    public int[] affectMaterialIndices;

    public int[] paletteUse;

    public SkinnedMeshRenderer part_renderer;

    /// <summary>
    /// Filled by _OnInit in the same order as the parent's part_mats. The four properties below
    /// read slots 0 to 3, so part_mats needs at least four entries.
    /// </summary>
    private Material[] part_mats_inst;

    public Mesh bakedMesh;

    public MeshCollider meshCollider;

    private Material mainmat;

    private Material[] affect_mainmat;

    /// <summary>
    /// Reusable one- and two-slot arrays for renderer material assignment, so selection changes
    /// need no new arrays.
    /// </summary>
    private Material[] matarr1 = new Material[1];

    private Material[] matarr2 = new Material[2];

    private Material selmat;

    private Material ghost;

    public bool isMain => mechaArmorModel.isMain;

    public Material inst_part_ar_mat => part_mats_inst[0];

    public Material inst_part_sk_mat => part_mats_inst[1];

    public Material inst_part_ar_em_mat => part_mats_inst[2];

    public Material inst_part_sk_em_mat => part_mats_inst[3];

    protected override void _OnCreate()
    {
        part_renderer = GetComponent<SkinnedMeshRenderer>();
    }

    protected override void _OnDestroy()
    {
        part_renderer = null;
        if (bakedMesh != null)
        {
            UnityEngine.Object.Destroy(bakedMesh);
            bakedMesh = null;
        }
    }

    protected override bool _OnInit()
    {
        part_mats_inst = new Material[mechaArmorModel.part_mats.Length];
        for (int i = 0; i < part_mats_inst.Length; i++)
        {
            part_mats_inst[i] = UnityEngine.Object.Instantiate(mechaArmorModel.part_mats[i]);
        }
        affect_mainmat = new Material[affects.Length];
        return true;
    }

    protected override void _OnFree()
    {
        for (int i = 0; i < part_mats_inst.Length; i++)
        {
            UnityEngine.Object.Destroy(part_mats_inst[i]);
            part_mats_inst[i] = null;
        }
        part_mats_inst = null;
    }

    protected override void _OnOpen()
    {
    }

    protected override void _OnClose()
    {
    }

    protected override void _OnUpdate()
    {
        // Bit partId of the 64-bit mask hides the part. For example, partId 3 tests 1UL << 3 = 8.
        // The ulong shift uses only the low six bits of the count, so partId 64 would test bit 0
        // again.
        if ((mechaArmorModel.mechaAppearance.partHideMask & (1UL << partId)) == 0L)
        {
            RefreshMaterialParametersDynamic();
        }
        if (UIMechaEditor.isOpened || UIColorPalettePanel.isOpened)
        {
            RefreshMaterialParametersStatic();
        }
    }

    protected override void _OnLateUpdate()
    {
    }

    public void Explode(Vector3 velocity, Vector3 center)
    {
        // The part is skipped when its renderer is off, or when its baked bounds have a
        // half-extent length under 0.5 (squared under 0.25), except part 22. bakedMesh has to be
        // baked beforehand.
        if ((bakedMesh.bounds.extents.sqrMagnitude < 0.25f && partId != 22) || !part_renderer.enabled)
        {
            return;
        }
        // Parts 2 to 19 go on with only about a 30% chance, since Random.value falls below 0.7 in
        // about 70% of calls.
        if (partId < 20 && partId > 1 && UnityEngine.Random.value < 0.7)
        {
            return;
        }
        GameObject gameObject = new GameObject("wreck")
        {
            transform = 
            {
                position = base.transform.position,
                rotation = base.transform.rotation
            }
        };
        gameObject.transform.SetParent(mechaArmorModel.wreckageGroup.transform);
        // The wreck gets the same bakedMesh object and material array reference, so later changes
        // to bakedMesh, such as Clear or Destroy, show up on the wreck.
        gameObject.AddComponent<MeshFilter>().sharedMesh = bakedMesh;
        MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
        meshRenderer.sharedMaterials = part_renderer.sharedMaterials;
        ArmorWreckage armorWreckage = gameObject.AddComponent<ArmorWreckage>();
        armorWreckage.initVel = velocity * 0.75f;
        armorWreckage.initPos = center;
        armorWreckage.uVel = GameMain.mainPlayer.uVelocity;
        armorWreckage.nearStar = GameMain.localStar;
        armorWreckage.armorId = partId;
        armorWreckage.mats = meshRenderer.sharedMaterials;
        armorWreckage.isPart = true;
        // The static list is made on the first explosion and is shared by all parts.
        if (MechaArmorModel.all_wreckages == null)
        {
            MechaArmorModel.all_wreckages = new List<ArmorWreckage>();
        }
        MechaArmorModel.all_wreckages.Add(armorWreckage);
    }

    public void Respawn()
    {
        // Clears _RimLight on the renderer's shared materials. Depending on the last refresh,
        // those can be the parent model's shared instances.
        for (int i = 0; i < part_renderer.sharedMaterials.Length; i++)
        {
            part_renderer.sharedMaterials[i].SetFloat("_RimLight", 0f);
        }
    }

    public void RefreshMaterialParametersDynamic()
    {
        Player player = mechaArmorModel.player;
        Mecha mecha = mechaArmorModel.mecha;
        MechaAppearance obj = mechaArmorModel.mechaAppearance;
        Material obj2 = inst_part_ar_mat;
        Material obj3 = inst_part_sk_mat;
        Material obj4 = inst_part_sk_em_mat;
        Color32[,] partColors = obj.partColors;
        // Only parts with their custom bit set are changed, and only in this part's own material
        // copies. Parts that use the parent's materials keep the values set there.
        if ((obj.partCustomMask & (1UL << partId)) != 0L)
        {
            Vector3 vector = (isMain ? player.position : Vector3.up);
            obj2.SetVector("_InitPositionSet", vector);
            // warpState is the exponent. At warpState 0 the armor multiplier is 4 and the skin
            // multiplier is 8. At warpState 1 both are 400 (4 × 100 and 8 × 50).
            obj2.SetFloat("_AlbedoMultiplier", 4f * Mathf.Pow(100f, player.warpState));
            obj3.SetVector("_InitPositionSet", vector);
            obj3.SetFloat("_AlbedoMultiplier", 8f * Mathf.Pow(50f, player.warpState));
            Color color = partColors[partId, 4];
            double num = 1.0;
            if (isMain)
            {
                // Only the main model uses the energy ratio; other models keep 1.0 and so never
                // pulse. Any model still goes clear when the mecha's coreEnergy drops below 1.
                num = mecha.coreEnergy / mecha.coreEnergyCap;
            }
            if (mecha.coreEnergy < 1.0)
            {
                color = Color.clear;
            }
            else if (num < 0.2)
            {
                // The factor sin(t × 5) × 0.5 + 0.6 swings between 0.1 and 1.1. Energy under 20%
                // of the cap therefore makes the emission pulse, for example 2000 out of 10000.
                color = mechaArmorModel.lack_energy_emcolor * (float)(Math.Sin(GlobalObject.timeSinceStart * 5.0) * 0.5 + 0.6);
            }
            obj4.SetColor("_EmissionMask", color);
        }
    }

    public void RefreshMaterialParametersStatic()
    {
        // The hidden bit turns off this part's renderer, its affect renderers and its collider
        // together.
        bool flag = (mechaArmorModel.mechaAppearance.partHideMask & (1UL << partId)) == 0;
        part_renderer.enabled = flag;
        SkinnedMeshRenderer[] array = affects;
        foreach (SkinnedMeshRenderer skinnedMeshRenderer in array)
        {
            skinnedMeshRenderer.enabled = flag;
        }
        if (meshCollider != null)
        {
            meshCollider.enabled = flag;
            // This restores a collider's mesh after RemoveMeshCollider, as long as a baked mesh is
            // still there.
            if (meshCollider.sharedMesh == null && bakedMesh != null)
            {
                meshCollider.sharedMesh = bakedMesh;
            }
        }
        // mainmat stays null while the part is hidden, and the selection methods use whatever
        // value it holds.
        mainmat = null;
        if (!flag)
        {
            return;
        }
        Mecha mecha = mechaArmorModel.mecha;
        MechaAppearance obj = mechaArmorModel.mechaAppearance;
        Color32[,] partColors = obj.partColors;
        bool flag2 = (obj.partCustomMask & (1UL << partId)) != 0;
        // A custom part uses its own copies; other parts share the parent's instances.
        // materialIndex and each affectMaterialIndices entry pick a slot from the same set.
        // affectMaterialIndices runs parallel to affects.
        Material[] array2 = (flag2 ? part_mats_inst : mechaArmorModel.part_mats_inst);
        part_renderer.sharedMaterial = array2[materialIndex];
        mainmat = array2[materialIndex];
        for (int j = 0; j < affects.Length; j++)
        {
            affects[j].sharedMaterial = array2[affectMaterialIndices[j]];
            affect_mainmat[j] = array2[affectMaterialIndices[j]];
        }
        // Colour slots 0 to 2 are base colours, 5 and 6 are speculars, and 3 is the armor
        // emission. Slot 4 is used in the dynamic refresh. partColors needs at least seven slots
        // per part.
        if (flag2)
        {
            inst_part_ar_mat.SetColor("_Color", partColors[partId, 0]);
            inst_part_ar_mat.SetColor("_Color2", partColors[partId, 1]);
            inst_part_ar_mat.SetColor("_Color3", partColors[partId, 2]);
            inst_part_ar_mat.SetColor("_SpecularColor", partColors[partId, 5]);
            inst_part_ar_mat.SetColor("_SpecularColor3", partColors[partId, 6]);
            inst_part_sk_mat.SetColor("_Color", partColors[partId, 0]);
            inst_part_sk_mat.SetColor("_Color2", partColors[partId, 1]);
            inst_part_sk_mat.SetColor("_Color3", partColors[partId, 2]);
            inst_part_sk_mat.SetColor("_SpecularColor", partColors[partId, 5]);
            inst_part_sk_mat.SetColor("_SpecularColor3", partColors[partId, 6]);
            inst_part_ar_em_mat.SetColor("_EmissionMask", partColors[partId, 3]);
            inst_part_sk_em_mat.SetColor("_Color", partColors[partId, 0]);
            inst_part_sk_em_mat.SetColor("_Color2", partColors[partId, 1]);
            inst_part_sk_em_mat.SetColor("_Color3", partColors[partId, 2]);
        }
    }

    /// <summary>
    /// Keeps the same Mesh object. The collider's mesh is set to null before the rebake and
    /// assigned again afterwards, so the collider picks up the new vertices instead of its earlier
    /// bake.
    /// </summary>
    public void BakeMeshCollider(bool convex = false)
    {
        if (meshCollider == null)
        {
            meshCollider = base.gameObject.AddComponent<MeshCollider>();
        }
        if (bakedMesh == null)
        {
            bakedMesh = new Mesh();
        }
        meshCollider.convex = convex;
        meshCollider.sharedMesh = null;
        bakedMesh.Clear();
        part_renderer.BakeMesh(bakedMesh);
        meshCollider.sharedMesh = bakedMesh;
    }

    public void BakeMesh()
    {
        // Always makes a new Mesh for bakedMesh instead of reusing the current one the way
        // BakeMeshCollider does.
        bakedMesh = new Mesh();
        part_renderer.BakeMesh(bakedMesh);
    }

    /// <summary>
    /// Detaches and empties the mesh but keeps both objects, so BakeMeshCollider or the static
    /// refresh can reuse them. Only _OnDestroy destroys bakedMesh.
    /// </summary>
    public void RemoveMeshCollider()
    {
        if (meshCollider != null)
        {
            meshCollider.sharedMesh = null;
        }
        if (bakedMesh != null)
        {
            bakedMesh.Clear();
        }
    }

    public void RevertSelectState()
    {
        // Gives back single-material arrays built from the base materials recorded by the last
        // static refresh.
        matarr1[0] = mainmat;
        part_renderer.sharedMaterials = matarr1;
        for (int i = 0; i < affects.Length; i++)
        {
            matarr1[0] = affect_mainmat[i];
            affects[i].sharedMaterials = matarr1;
        }
    }

    public void SetSelectState(int state, bool colorPreserving)
    {
        // selmat and ghost are made on first use from the same configured material. States -1 and
        // 1 share selmat, so each call overwrites the other's settings.
        if (selmat == null)
        {
            selmat = UnityEngine.Object.Instantiate(Configs.builtin.mechaSelectedArmorMat);
        }
        if (ghost == null)
        {
            ghost = UnityEngine.Object.Instantiate(Configs.builtin.mechaSelectedArmorMat);
        }
        MechaAppearance obj = mechaArmorModel.mechaAppearance;
        // State 0 restores the base materials and -1 and 1 add the selmat overlay. State 2 swaps
        // everything for ghost, and any other value only creates the materials.
        switch (state)
        {
            case 0:
            {
                matarr1[0] = mainmat;
                part_renderer.sharedMaterials = matarr1;
                for (int n = 0; n < affects.Length; n++)
                {
                    matarr1[0] = affect_mainmat[n];
                    affects[n].sharedMaterials = matarr1;
                }
                break;
            }
            case -1:
            {
                matarr2[0] = mainmat;
                matarr2[1] = selmat;
                part_renderer.sharedMaterials = matarr2;
                for (int num4 = 0; num4 < affects.Length; num4++)
                {
                    matarr2[0] = affect_mainmat[num4];
                    matarr2[1] = selmat;
                    affects[num4].sharedMaterials = matarr2;
                }
                // The tint takes palette slot paletteUse[0] from the part's colours if it is
                // custom, and from the main colours otherwise. Lerping 30% towards white maps each
                // channel c to c + 0.3(1 − c), so 0.2 becomes 0.44.
                Color inpColor3 = (((obj.partCustomMask & (1UL << partId)) == 0L) ? obj.mainColors[paletteUse[0]] : obj.partColors[partId, paletteUse[0]]);
                inpColor3 = MechaDIY.SaturatedColor(inpColor3);
                inpColor3 = Color.Lerp(inpColor3, Color.white, 0.3f);
                inpColor3.a = 0.055f;
                selmat.SetColor("_TintColor", inpColor3);
                selmat.SetFloat("_RimPower", 2.5f);
                selmat.SetFloat("_RimLevel", 0.2f);
                break;
            }
            case 1:
            {
                matarr2[0] = mainmat;
                matarr2[1] = selmat;
                part_renderer.sharedMaterials = matarr2;
                for (int num = 0; num < affects.Length; num++)
                {
                    matarr2[0] = affect_mainmat[num];
                    matarr2[1] = selmat;
                    affects[num].sharedMaterials = matarr2;
                }
                Color inpColor = (((obj.partCustomMask & (1UL << partId)) == 0L) ? obj.mainColors[paletteUse[0]] : obj.partColors[partId, paletteUse[0]]);
                inpColor = MechaDIY.SaturatedColor(inpColor);
                inpColor = Color.Lerp(inpColor, Color.white, 0.3f);
                // colorPreserving keeps the overlay faint, with alpha 0.02 and rim level 0 instead
                // of 0.1 and 0.22. It also narrows the rim with power 5 instead of 2.5.
                inpColor.a = (colorPreserving ? 0.02f : 0.1f);
                float value = (colorPreserving ? 5f : 2.5f);
                float value2 = (colorPreserving ? 0f : 0.22f);
                selmat.SetColor("_TintColor", inpColor);
                selmat.SetFloat("_RimPower", value);
                selmat.SetFloat("_RimLevel", value2);
                break;
            }
            case 2:
            {
                matarr1[0] = ghost;
                part_renderer.sharedMaterials = matarr1;
                for (int i = 0; i < affects.Length; i++)
                {
                    matarr1[0] = ghost;
                    affects[i].sharedMaterials = matarr1;
                }
                Color inpColor2 = (((obj.partCustomMask & (1UL << partId)) == 0L) ? obj.mainColors[paletteUse[0]] : obj.partColors[partId, paletteUse[0]]);
                inpColor2 = MechaDIY.SaturatedColor(inpColor2);
                inpColor2 = Color.Lerp(inpColor2, Color.white, 0.3f);
                inpColor2.a = 0.02f;
                ghost.SetColor("_TintColor", inpColor2);
                ghost.SetFloat("_RimPower", 2.8f);
                ghost.SetFloat("_RimLevel", 0.15f);
                ghost.SetFloat("_ZMin", -0.001f);
                ghost.SetFloat("_ZMax", 0f);
                break;
            }
        }
    }
}
