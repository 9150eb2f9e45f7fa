/*
 * Copies the skill system's combat-stat pool into a GPU buffer and draws it procedurally, one quad
 * of four vertices per pool slot. Init caches the pool and makes a material copy. Update must run
 * before Render so the buffer matches the pool capacity and holds current data. Render binds the
 * stat and astro buffers and a screen-size vector, then issues one procedural draw for each
 * material pass that SetPass accepts.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

public class CombatStatRenderer
{
    public GameData gameData;
    public SpaceSector sector;
    public SkillSystem skillSystem;

    public int capacity => combatStats.capacity;
    public int count => combatStats.count;
    public int cursor => combatStats.cursor;

    private ComputeBuffer instBuffer;
    public Material instMat;

    private ComputeShader procedureShader;
    private int procedureKernelId;
    private uint procedureThreads;

    private DataPool<CombatStat> combatStats;

    public void Init(GameData _gameData)
    {
        gameData = _gameData;
        sector = gameData.spaceSector;
        skillSystem = sector.skillSystem;
        combatStats = skillSystem.combatStats;
        instMat = GameObject.Instantiate(Configs.builtin.combatStatMat);
        procedureShader = Configs.GPGPU.CombatStatProcedureShader;
        procedureKernelId = procedureShader.FindKernel("CombatStatProcedure");
        procedureShader.GetKernelThreadGroupSizes(procedureKernelId, out procedureThreads, out _, out _);
    }

    public void Free()
    {
        combatStats = null;
        skillSystem = null;
        sector = null;
        gameData = null;
        if (instBuffer != null)
        {
            instBuffer.Release();
            instBuffer = null;
        }
        if (instMat != null)
        {
            UnityEngine.Object.Destroy(instMat);
            instMat = null;
        }
    }

    /// <summary>
    /// Recreates the buffer whenever its count differs from the pool capacity, whether the pool
    /// grew or shrank. The stride is 4 * 26 = 104 bytes per stat, and a capacity of 0 leaves the
    /// buffer null.
    /// </summary>
    protected void ValidateComputeBuffer()
    {
        int sz = instBuffer == null ? 0 : instBuffer.count;
        int cc = combatStats.capacity;
        if (sz != cc)
        {
            if (instBuffer != null)
            {
                instBuffer.Release();
                instBuffer = null;
            }
            if (capacity > 0)
            {
                instBuffer = new ComputeBuffer(capacity, 4 * 26, ComputeBufferType.Default);
            }
        }
    }

    public void Update()
    {
        ValidateComputeBuffer();
        if (count > 0)
        {
            // Uploads the whole backing array, so its length is expected to equal the capacity
            // just matched.
            instBuffer.SetData(combatStats.buffer);
        }
    }

    public void Render()
    {
        if (count <= 0) return;
        instMat.SetBuffer("_CombatStatBuffer", instBuffer);
        instMat.SetBuffer("_AstroBuffer", sector.model.astroBuffer);
        instMat.SetBuffer("_Global_GalaxyAstroBuffer", sector.model.galaxyAstroBuffer);
        var aspect = (float)UnityEngine.Screen.width / UnityEngine.Screen.height;
        var vfactor = Mathf.Tan(GameCamera.main.fieldOfView * Mathf.Deg2Rad * 0.5f);
        // z and w hold the full view width and height at unit distance: fov 60 gives tan 30° ≈
        // 0.577, so w ≈ 1.155, and z ≈ 2.05 at a 16:9 aspect.
        instMat.SetVector("_ScreenSize", new Vector4(UnityEngine.Screen.width, UnityEngine.Screen.height, vfactor * aspect * 2, vfactor * 2));
        
        for (int i = 0; i < instMat.passCount; i++)
        {
            if (instMat.SetPass(i))
            {
                // Four vertices per slot up to cursor, so empty slots below the cursor are drawn
                // too.
                Graphics.DrawProcedural(MeshTopology.Quads, 4 * cursor, 1);
            }
        }
    }
}
