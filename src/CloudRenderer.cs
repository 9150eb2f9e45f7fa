/*
 * Draws a fixed set of cloud particles around a planet with an indirect instanced draw that a
 * compute shader fills. Init uses the planet seed to scatter kInstCount points in a thin shell,
 * uploads them, and sets up an append buffer for indices plus an indirect-argument buffer. Each
 * Render passes material settings to the compute shader, resets the append counter, dispatches the
 * kernel, copies the appended count into the draw arguments and issues one draw. Init must run
 * before Render, and Free releases the GPU buffers.
 */
using UnityEngine;

public class CloudRenderer
{
    /// <summary>
    /// This is the particle count, the instance buffer length and the number of threads dispatched.
    /// </summary>
    public const int kInstCount = 32768;

    private PlanetData planet;
    public Material material { get; private set; }
    public ComputeShader cs { get; private set; }

    private CloudParticle[] instArr;
    private ComputeBuffer instBuffer;
    private ComputeBuffer indexBuffer;
    private ComputeBuffer argBuffer;
    private uint[] args;

    private int csKernelId;
    private uint csThreads;

    public void Init(PlanetData _planet)
    {
        planet = _planet;

        // Seeding with the planet seed means a given planet always gets the same cloud layout.
        System.Random rand = new System.Random(planet.seed);

        // The shell radius is the surface radius plus 0.355 of the atmosphere height, the same
        // cloud height CloudSimulator uses for its nephogram.
        float scale = planet.atmosphereHeight * 0.355f + planet.realRadius;

        instArr = new CloudParticle[kInstCount];
        uint x, y;

        for (int i = 0; i < kInstCount; i++)
        {
            while (true)
            {
                double rx = (rand.NextDouble() * 2.0 - 1.0);
                double ry = (rand.NextDouble() * 2.0 - 1.0);
                double rz = (rand.NextDouble() * 2.0 - 1.0);

                double magnitude = rx * rx + ry * ry + rz * rz;
                // Rejection sampling. Points outside the unit ball or too close to its centre are
                // drawn again, so directions are even and the division below stays finite.
                if (magnitude > 1.0 || magnitude < 0.0001)
                {
                    continue;
                }

                // Dividing by the vector length normalises the direction, so each point lands at
                // scale ±3.5; a scale of 1000 puts the points between 996.5 and 1003.5.
                double shellHeight = (scale + rand.NextDouble() * 7.0 - 3.5) / System.Math.Sqrt(magnitude);

                instArr[i].pos.x = (float)(rx * shellHeight);
                instArr[i].pos.y = (float)(ry * shellHeight);
                instArr[i].pos.z = (float)(rz * shellHeight);
                break;
            }
        }

        // The arguments are 6 vertices per instance (two triangles), the instance count, then
        // start vertex and start instance. Render overwrites the instance count each frame.
        args = new uint[5] { 6, kInstCount, 0, 0, 0 };

        instBuffer = new ComputeBuffer(kInstCount, 16, ComputeBufferType.Default);
        indexBuffer = new ComputeBuffer(kInstCount * 4, 4, ComputeBufferType.Append);
        argBuffer = new ComputeBuffer(20, 4, ComputeBufferType.IndirectArguments);

        instBuffer.SetData(instArr, 0, 0, kInstCount);
        argBuffer.SetData(args, 0, 0, args.Length);

        material = planet.cloudMaterial;

        cs = Configs.GPGPU.CloudCullingShader;
        csKernelId = cs.FindKernel("AppendMain");
        cs.GetKernelThreadGroupSizes(csKernelId, out csThreads, out x, out y);
    }

    public void Free()
    {
        if (instBuffer != null)
        {
            instBuffer.Release();
            instBuffer = null;
        }
        if (indexBuffer != null)
        {
            indexBuffer.Release();
            indexBuffer = null;
        }
        if (argBuffer != null)
        {
            argBuffer.Release();
            argBuffer = null;
        }

        instArr = null;
        args = null;
        material = null;
    }

    public void Render(float time, float planetRadius, float cullingRadius)
    {
        instBuffer.SetData(instArr, 0, 0, kInstCount);

        cs.SetVector("_TileSettings", material.GetVector("_TileSettings"));
        cs.SetVector("_SpeedSettings", material.GetVector("_SpeedSettings"));
        cs.SetVector("_Coverage", material.GetVector("_Coverage"));
        cs.SetFloat("_Seed", (float)(planet.seed % 4096));
        cs.SetFloat("_CloudTime", time);
        cs.SetFloat("_PlanetRadius", planetRadius);
        cs.SetFloat("_CullingRadius", cullingRadius);

        cs.SetBuffer(csKernelId, "_InstBuffer", instBuffer);
        cs.SetBuffer(csKernelId, "_IndexBuffer", indexBuffer);

        material.SetFloat("_Seed", (float)(planet.seed % 4096));
        material.SetFloat("_CloudTime", time);

        material.SetBuffer("_InstBuffer", instBuffer);
        material.SetBuffer("_IndexBuffer", indexBuffer);

        indexBuffer.SetCounterValue(0);
        // Thread groups round up. With 64 threads per group, 32768/64 gives 512 groups, and at
        // least one group is always dispatched.
        cs.Dispatch(csKernelId, Mathf.Max(1, Mathf.CeilToInt((float)kInstCount / (float)csThreads)), 1, 1);
        // The append counter is written at byte offset 4, the instance-count slot, so the draw
        // covers only the indices appended by this dispatch.
        ComputeBuffer.CopyCount(indexBuffer, argBuffer, 4);
        // If SetPass fails, the draw is skipped.
        if (material.SetPass(0))
        {
            Graphics.DrawProceduralIndirect(MeshTopology.Triangles, argBuffer);
        }

        GpuAnalysis();
    }

    void GpuAnalysis()
    {
        if(PerformanceMonitor.GpuProfilerOn)
        {
            argBuffer.GetData(args);
            // The instance count is read back from the GPU and recorded with 6 vertices per
            // instance.
            PerformanceMonitor.RecordGpuWork(EGpuWorkEntry.Cloud, (int)args[1], (int)args[1] * 6);
        }
    }
}
