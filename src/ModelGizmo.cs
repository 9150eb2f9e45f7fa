/*
 * Places a preview model at a position and rotation taken from a ModelPreview and renders the
 * first LOD mesh of that model's prefab, with instances pooled and reused. A new instance fills
 * one material array with a single copy of the preview material, one slot per submesh. A reused
 * instance keeps its existing materials and only creates a copy when its first material is
 * missing. RefreshAllMaterials replaces every slot with a given material after destroying the old
 * ones, and DestoryAllMaterials only destroys them.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

public class ModelGizmo : GizmoBase
{
    /// <summary>
    /// Shared by every ModelGizmo; inactive entries are handed out again, and null entries from
    /// destroyed gizmos are refilled.
    /// </summary>
    private static List<ModelGizmo> pool;

    public int modelIdx;
    public MeshRenderer mr;
    public MeshFilter mf;

    /// <summary>
    /// There is one preallocated array per submesh count from 1 to 16. SetMaterialArray refills and
    /// reuses the array for that count on each call.
    /// </summary>
    public Material[] matarr1 = new Material[1];
    public Material[] matarr2 = new Material[2];
    public Material[] matarr3 = new Material[3];
    public Material[] matarr4 = new Material[4];
    public Material[] matarr5 = new Material[5];
    public Material[] matarr6 = new Material[6];
    public Material[] matarr7 = new Material[7];
    public Material[] matarr8 = new Material[8];
    public Material[] matarr9 = new Material[9];
    public Material[] matarr10 = new Material[10];
    public Material[] matarr11 = new Material[11];
    public Material[] matarr12 = new Material[12];
    public Material[] matarr13 = new Material[13];
    public Material[] matarr14 = new Material[14];
    public Material[] matarr15 = new Material[15];
    public Material[] matarr16 = new Material[16];

    public static ModelGizmo Create(ModelPreview preview)
    {
        if (pool == null)
        {
            pool = new List<ModelGizmo>(20);
        }
        // The prefab lookup happens before the pool scan, and both the reuse path and the
        // new-instance path show lodMeshes[0].
        PrefabDesc pdesc = LDB.models.Select(preview.modelIndex).prefabDesc;
        
        for (int i = 0; i < pool.Count; i++)
        {
            if (pool[i] != null && !pool[i].gameObject.activeSelf)
            {
                pool[i].transform.position = preview.pos;
                pool[i].transform.rotation = preview.rot;
                pool[i].modelIdx = preview.modelIndex;
                pool[i].mf.sharedMesh = pdesc.lodMeshes[0];
                // The reuse path does not resize the material array to the new mesh's submesh
                // count. It only makes sure a first material exists.
                Material material = pool[i].mr.sharedMaterial;
                if(material == null)
                {
                    material = Instantiate(Configs.builtin.previewGizmoMat);
                }
                pool[i].mr.sharedMaterial = material;
                return pool[i];
            }
        }
        ModelGizmo item = Instantiate(Configs.builtin.modelGizmoPrefab, GameGizmo.gizmoGroup);
        item.Reset();
        item.transform.position = preview.pos;
        item.transform.rotation = preview.rot;
        item.modelIdx = preview.modelIndex;
        item.mf.sharedMesh = pdesc.lodMeshes[0];
        // A new instance rebuilds its materials only when the current array length differs from
        // the mesh's submesh count. Every slot then shares one new material copy.
        int mcount = pdesc.lodMeshes[0].subMeshCount;
        if (item.mr.sharedMaterials == null || item.mr.sharedMaterials.Length != mcount)
        {
            item.SetMaterialArray(Instantiate(Configs.builtin.previewGizmoMat), mcount);
        }
        for (int i = 0; i < pool.Count; i++)
        {
            if (pool[i] == null)
            {
                pool[i] = item;
                return item;
            }
        }
        pool.Add(item);
        return item;
    }

    public void SetGizmo(ModelPreview preview)
    {
        PrefabDesc pdesc = LDB.models.Select(preview.modelIndex).prefabDesc;
        // Reset runs before the pose is written, and the materials are left as they were.
        Reset();
        transform.position = preview.pos;
        transform.rotation = preview.rot;
        modelIdx = preview.modelIndex;
        mf.sharedMesh = pdesc.lodMeshes[0];
    }

    public void SetMaterialArray(Material mat, int cnt)
    {
        Material[] array;
        switch (cnt)
        {
            case 1: array = matarr1; break;
            case 2: array = matarr2; break;
            case 3: array = matarr3; break;
            case 4: array = matarr4; break;
            case 5: array = matarr5; break;
            case 6: array = matarr6; break;
            case 7: array = matarr7; break;
            case 8: array = matarr8; break;
            case 9: array = matarr9; break;
            case 10: array = matarr10; break;
            case 11: array = matarr11; break;
            case 12: array = matarr12; break;
            case 13: array = matarr13; break;
            case 14: array = matarr14; break;
            case 15: array = matarr15; break;
            case 16: array = matarr16; break;
            // Counts outside 1 to 16 fall back to a one-slot array. For example, a mesh with 20
            // submeshes ends up with a single material.
            default: array = matarr1; break;
        }
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = mat;
        }
        mr.sharedMaterials = array;
    }

    public void RefreshAllMaterials(Material mat)
    {
        if (mr.sharedMaterials != null)
        {
            // Each non-null slot's material is destroyed, and that slot is then pointed at mat
            // before the array is assigned back to the renderer.
            Material[] newMats = mr.sharedMaterials;
            for (int i = 0; i < mr.sharedMaterials.Length; i++)
            {
                if (mr.sharedMaterials[i] != null)
                {
                    Destroy(mr.sharedMaterials[i]);
                }
                newMats[i] = mat;
                newMats[i].name = mat.name;
            }
            mr.sharedMaterials = newMats;
        }
    }

    /// <summary>
    /// Destroys the materials but leaves the renderer's slots still referencing them.
    /// </summary>
    public void DestoryAllMaterials()
    {
        if (mr.sharedMaterials != null)
        {
            for (int i = 0; i < mr.sharedMaterials.Length; i++)
            {
                if (mr.sharedMaterials[i] != null)
                {
                    Destroy(mr.sharedMaterials[i]);
                }
            }
        }
    }
}
