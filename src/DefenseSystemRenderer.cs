/*
 * Builds two procedural disk lists from a defense system's turrets, one for missile turrets and
 * one for every other turret type, and draws each list with its own material copy. RefreshTurrets
 * counts the live turrets, sizes each list to its count plus one with slot 0 left unused, fills in
 * positions and attack ranges from the entity pool and prefab data, and uploads both lists.
 * DrawDisks re-uploads both lists with the planet radius and draws the missile disks first.
 */
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// A struct held as class fields and called in place; a copy would not see later capacity or buffer
/// changes.
/// </summary>
public struct TurretDiskDataRenderer
{
    public TurretDiskRD[] turretArr;
    public ComputeBuffer turretBuffer;
    public int turretCapacity;
    private Material turretDiskMaterial;

    public void Init(Material material)
    {
        turretArr = null;
        turretCapacity = 0;
        turretDiskMaterial = GameObject.Instantiate(material);
    }

    public void Free()
    {
        if (turretBuffer != null) turretBuffer.Release(); 
        turretArr = null; 
        turretBuffer = null; 
        turretCapacity = 0; 
        turretDiskMaterial = null;
    }

    public void SetDataCapacity(int newCapacity)
    {
        // The new array starts zeroed and is not copied from the old one; the caller refills it.
        turretArr = new TurretDiskRD[newCapacity];
        if (turretBuffer != null) turretBuffer.Release();
        // The 24-byte stride has to match the TurretDiskRD layout and the shader.
        turretBuffer = new ComputeBuffer(newCapacity, 24, ComputeBufferType.Default);
        turretCapacity = newCapacity;
    }

    public void SetData(float planetRadius)
    {
        turretBuffer.SetData(turretArr);
        turretDiskMaterial.SetBuffer("_Buffer", turretBuffer);
        turretDiskMaterial.SetFloat("_PlanetRadius", planetRadius);
    }

    public void Draw()
    {
        // A capacity above 1 means at least one disk besides slot 0. Each entry gets 8 vertices,
        // so capacity 3 draws 24 vertices, slot 0 included.
        if (turretCapacity > 1)
        {
            turretDiskMaterial.SetPass(0);
            Graphics.DrawProcedural(MeshTopology.Quads, turretCapacity * 8, 1);
        }
    }
}

public class DefenseSystemRenderer
{
    public DefenseSystem defenseSystem;

    /// <summary>
    /// Static toggle that RevertStaticSettings returns to off.
    /// </summary>
    public static bool turretGraphOn = false;
    public static void RevertStaticSettings()
    {
        turretGraphOn = false;
    }

    public TurretDiskDataRenderer level0DiskRenderer;
    public TurretDiskDataRenderer level1DiskRenderer;
    
    public void Init()
    {
        level0DiskRenderer.Init(Configs.builtin.defenseSystemTurretMat0);
        level1DiskRenderer.Init(Configs.builtin.defenseSystemTurretMat1);
    }

    public void Free()
    {
        level0DiskRenderer.Free();
        level1DiskRenderer.Free();
    }

    public void RefreshTurrets()
    {
        var buffer = defenseSystem.turrets.buffer;
        var entity = defenseSystem.factory.entityPool;
        var cursor = defenseSystem.turrets.cursor;

        // Starting at 1 reserves slot 0 and keeps each buffer count above zero. For example, three
        // cannons and two missile turrets give 4 and 3.
        int level0DiskCapacity = 1;
        int level1DiskCapacity = 1;
        for (int i = 1; i < cursor; i++)
        {
            if (buffer[i].id == i)
            {
                if (buffer[i].type == ETurretType.Missile)
                    level1DiskCapacity++;
                else
                    level0DiskCapacity++;
            }
        }

        // Reallocates only when the count changes; otherwise the existing arrays are overwritten
        // in place.
        if (level0DiskRenderer.turretCapacity != level0DiskCapacity)
        {
            level0DiskRenderer.SetDataCapacity(level0DiskCapacity);
        }
        if (level1DiskRenderer.turretCapacity != level1DiskCapacity)
        {
            level1DiskRenderer.SetDataCapacity(level1DiskCapacity);
        }

        TurretDiskRD[] level0Disks = level0DiskRenderer.turretArr;
        TurretDiskRD[] level1Disks = level1DiskRenderer.turretArr;
        int level0CreateTurIndex = 1;
        int level1CreateTurIndex = 1;
        // The second pass must use the same id == i filter as the counting pass, or the write
        // indices could run past the arrays.
        for (int i = 1; i < cursor; i++)
        {
            if (buffer[i].id == i)
            {
                int entityId = buffer[i].entityId;
                // The prefab is looked up by the entity's model index, and it supplies the attack
                // ranges.
                PrefabDesc prefabDesc = PlanetFactory.PrefabDescByModelIndex[entity[entityId].modelIndex];
                if (buffer[i].type != ETurretType.Missile)
                {
                    level0Disks[level0CreateTurIndex].x = entity[entityId].pos.x;
                    level0Disks[level0CreateTurIndex].y = entity[entityId].pos.y;
                    level0Disks[level0CreateTurIndex].z = entity[entityId].pos.z;
                    level0Disks[level0CreateTurIndex].minr = prefabDesc.turretMinAttackRange;
                    level0Disks[level0CreateTurIndex].maxr = prefabDesc.turretMaxAttackRange;
                    level0Disks[level0CreateTurIndex].type = (byte)buffer[i].type;
                    level0CreateTurIndex++;
                }
                else
                {
                    level1Disks[level1CreateTurIndex].x = entity[entityId].pos.x;
                    level1Disks[level1CreateTurIndex].y = entity[entityId].pos.y;
                    level1Disks[level1CreateTurIndex].z = entity[entityId].pos.z;
                    level1Disks[level1CreateTurIndex].minr = prefabDesc.turretMinAttackRange;
                    level1Disks[level1CreateTurIndex].maxr = prefabDesc.turretMaxAttackRange;
                    level1Disks[level1CreateTurIndex].type = (byte)buffer[i].type;
                    level1CreateTurIndex++;
                }
            }
        }

        // Both lists get the planet's real radius along with their data.
        float radius = defenseSystem.factory.planet.realRadius;
        level0DiskRenderer.SetData(radius);
        level1DiskRenderer.SetData(radius);
    }

    public void DrawDisks()
    {
        // Uploads the turret arrays again on every draw, so edits made to them directly show
        // without calling RefreshTurrets.
        float radius = defenseSystem.factory.planet.realRadius;
        level0DiskRenderer.SetData(radius);
        level1DiskRenderer.SetData(radius);
        // Missile disks are drawn first, then the other turret disks.
        level1DiskRenderer.Draw();
        level0DiskRenderer.Draw();
    }
}
