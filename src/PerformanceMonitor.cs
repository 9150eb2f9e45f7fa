using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

/// <summary>
/// Measures where time goes in each frame (CPU samples by ECpuWorkEntry), what gets drawn (GPU
/// instance and vertex counts by EGpuWorkEntry) and how many bytes each save section takes
/// (ESaveDataEntry). The *Showing arrays hold the last completed frame for the UI.
/// </summary>
public static class PerformanceMonitor
{
	/// <summary>
	/// One slot past the last CPU entry that the web report reads (entries 2 to 42).
	/// </summary>
	private const int CPU_SLOTS = 43;

	/// <summary>
	/// Array length for GPU entries; an enum value at or above it has no slot.
	/// </summary>
	private const int GPU_SLOTS = 32;

	private const int DATA_SLOTS = 39;

	public static readonly string[] cpuWorkNames = PerformanceMonitor.Names<ECpuWorkEntry>(CPU_SLOTS);

	public static readonly ECpuWorkEntry[] cpuWorkParents = PerformanceMonitor.CpuParents();

	public static readonly int[] cpuWorkLevels = PerformanceMonitor.Levels(PerformanceMonitor.cpuWorkParents);

	public static readonly string[] gpuWorkNames = PerformanceMonitor.Names<EGpuWorkEntry>(GPU_SLOTS);

	public static readonly EGpuWorkEntry[] gpuWorkParents = PerformanceMonitor.GpuParents();

	public static readonly int[] gpuWorkLevels = PerformanceMonitor.Levels(PerformanceMonitor.gpuWorkParents);

	public static readonly string[] dataLenNames = PerformanceMonitor.Names<ESaveDataEntry>(DATA_SLOTS);

	public static readonly ESaveDataEntry[] dataLenParents = PerformanceMonitor.DataParents();

	public static readonly int[] dataLenLevels = PerformanceMonitor.Levels(PerformanceMonitor.dataLenParents);

	public static readonly double[] timeCostsShowing = new double[CPU_SLOTS];

	public static readonly int[] objectCountsShowing = new int[GPU_SLOTS];

	public static readonly int[] vertexCountsShowing = new int[GPU_SLOTS];

	public static readonly long[] dataLengths = new long[DATA_SLOTS];

	public static double saveTimeCost;

	public static double loadTimeCost;

	private static readonly Dictionary<int, long> objectCountsByModel = new Dictionary<int, long>();

	private static readonly Dictionary<int, long> vertexCountsByModel = new Dictionary<int, long>();

	private static readonly double[] timeCosts = new double[CPU_SLOTS];

	private static readonly long[] sampleBegins = new long[CPU_SLOTS];

	private static readonly int[] objectCounts = new int[GPU_SLOTS];

	private static readonly int[] vertexCounts = new int[GPU_SLOTS];

	private static readonly long[] dataBegins = new long[DATA_SLOTS];

	private static Stream dataStream;

	private static bool gpuProfilerActive;

	private static bool gpuProfilerOneFrame;

	private static long logicFrameBegin;

	public static bool GpuProfilerOn
	{
		get
		{
			return PerformanceMonitor.gpuProfilerActive || PerformanceMonitor.gpuProfilerOneFrame;
		}
	}

	private static string[] Names<T>(int slots) where T : struct, Enum
	{
		string[] names = new string[slots];
		for (int i = 0; i < slots; i++)
		{
			// Indices with no enum member get an empty name.
			names[i] = Enum.IsDefined(typeof(T), i) ? Enum.GetName(typeof(T), i) : "";
		}
		return names;
	}

	private static int[] Levels<T>(T[] parents) where T : struct, Enum
	{
		int[] levels = new int[parents.Length];
		// Slot 0 is marked -1. An entry whose parent is 0 sits at level 0, and each nonzero
		// ancestor adds one.
		levels[0] = -1;
		for (int i = 1; i < parents.Length; i++)
		{
			int level = 0;
			int p = Convert.ToInt32(parents[i]);
			// The level bound stops a cycle of parents from looping forever.
			while (p > 0 && level < parents.Length)
			{
				level++;
				p = Convert.ToInt32(parents[p]);
			}
			levels[i] = level;
		}
		return levels;
	}

	/// <summary>
	/// Total holds the game logic, rendering, draw calls and UI; every other entry is a part of
	/// the game logic.
	/// </summary>
	private static ECpuWorkEntry[] CpuParents()
	{
		ECpuWorkEntry[] parents = new ECpuWorkEntry[CPU_SLOTS];
		// Slots 0 and 1 keep the default parent 0 unless set below.
		for (int i = 2; i < CPU_SLOTS; i++)
		{
			parents[i] = ECpuWorkEntry.GameLogic;
		}
		// These assignments must come after the loop, which wrote every slot from 2 up.
		parents[(int)ECpuWorkEntry.Total] = ECpuWorkEntry.Null;
		parents[(int)ECpuWorkEntry.GameLogic] = ECpuWorkEntry.Total;
		parents[(int)ECpuWorkEntry.Renderer] = ECpuWorkEntry.Total;
		parents[(int)ECpuWorkEntry.DrawCall] = ECpuWorkEntry.Total;
		parents[(int)ECpuWorkEntry.UI] = ECpuWorkEntry.Total;
		// Entries after UI go back under Total, so only entries between the fixed ones and UI stay
		// under GameLogic.
		for (int n = (int)ECpuWorkEntry.UI + 1; n < CPU_SLOTS; n++)
		{
			parents[n] = ECpuWorkEntry.Total;
		}
		return parents;
	}

	private static EGpuWorkEntry[] GpuParents()
	{
		EGpuWorkEntry[] parents = new EGpuWorkEntry[GPU_SLOTS];
		for (int i = 2; i < GPU_SLOTS; i++)
		{
			parents[i] = EGpuWorkEntry.Total;
		}
		parents[(int)EGpuWorkEntry.Total] = EGpuWorkEntry.None;
		return parents;
	}

	private static ESaveDataEntry[] DataParents()
	{
		ESaveDataEntry[] parents = new ESaveDataEntry[DATA_SLOTS];
		for (int i = 2; i < DATA_SLOTS; i++)
		{
			parents[i] = ESaveDataEntry.Total;
		}
		parents[(int)ESaveDataEntry.Total] = ESaveDataEntry.Null;
		// The ranges rely on enum order: a member added between Entity and Platform becomes a part
		// of Factory.
		for (int j = (int)ESaveDataEntry.Entity; j <= (int)ESaveDataEntry.Platform; j++)
		{
			parents[j] = ESaveDataEntry.Factory;
		}
		for (int k = (int)ESaveDataEntry.Miner; k <= (int)ESaveDataEntry.Lab; k++)
		{
			parents[k] = ESaveDataEntry.Facility;
		}
		for (int l = (int)ESaveDataEntry.DysonSwarm; l <= (int)ESaveDataEntry.DysonRocket; l++)
		{
			parents[l] = ESaveDataEntry.DysonSphere;
		}
		for (int m = (int)ESaveDataEntry.Defense; m <= (int)ESaveDataEntry.DFRelay; m++)
		{
			parents[m] = ESaveDataEntry.Combat;
		}
		return parents;
	}

	public static void BeginSample(ECpuWorkEntry entry)
	{
		// A repeated begin for the same entry overwrites the earlier start.
		PerformanceMonitor.sampleBegins[(int)entry] = Stopwatch.GetTimestamp();
	}

	public static void EndSample(ECpuWorkEntry entry)
	{
		long begin = PerformanceMonitor.sampleBegins[(int)entry];
		// 0 marks no open sample, so an end without a begin adds nothing. Several samples of one
		// entry add up within a frame.
		if (begin != 0L)
		{
			// Ticks become seconds: 3,000,000 ticks at a frequency of 10,000,000 add 0.3.
			PerformanceMonitor.timeCosts[(int)entry] += (double)(Stopwatch.GetTimestamp() - begin) / (double)Stopwatch.Frequency;
			PerformanceMonitor.sampleBegins[(int)entry] = 0L;
		}
	}

	/// <summary>
	/// Closes the previous logic frame: its sampled times become the shown ones and the sums start
	/// again; Total covers the whole span between two calls.
	/// </summary>
	public static void BeginLogicFrame()
	{
		long now = Stopwatch.GetTimestamp();
		// On the first call there is no earlier frame, so Total keeps whatever was sampled for it.
		if (PerformanceMonitor.logicFrameBegin != 0L)
		{
			PerformanceMonitor.timeCosts[(int)ECpuWorkEntry.Total] = (double)(now - PerformanceMonitor.logicFrameBegin) / (double)Stopwatch.Frequency;
		}
		PerformanceMonitor.logicFrameBegin = now;
		// Total is written before the copy so the shown frame includes it. Open sample starts are
		// kept, so a sample spanning this call is added to the new frame.
		Array.Copy(PerformanceMonitor.timeCosts, PerformanceMonitor.timeCostsShowing, CPU_SLOTS);
		Array.Clear(PerformanceMonitor.timeCosts, 0, CPU_SLOTS);
	}

	public static void BeginRenderingFrame()
	{
		Array.Clear(PerformanceMonitor.objectCounts, 0, GPU_SLOTS);
		Array.Clear(PerformanceMonitor.vertexCounts, 0, GPU_SLOTS);
	}

	/// <summary>
	/// Publishes the counts recorded while the GPU profiler was on; a one-frame profile ends here.
	/// </summary>
	public static void EndRenderingFrame()
	{
		// With the profiler off, the shown counts keep the last profiled frame.
		if (PerformanceMonitor.GpuProfilerOn)
		{
			int objects = 0;
			int vertices = 0;
			// Slots 0 and 1 are left out, and counts recorded directly on Total are replaced by
			// this sum.
			for (int i = 2; i < GPU_SLOTS; i++)
			{
				objects += PerformanceMonitor.objectCounts[i];
				vertices += PerformanceMonitor.vertexCounts[i];
			}
			PerformanceMonitor.objectCounts[(int)EGpuWorkEntry.Total] = objects;
			PerformanceMonitor.vertexCounts[(int)EGpuWorkEntry.Total] = vertices;
			Array.Copy(PerformanceMonitor.objectCounts, PerformanceMonitor.objectCountsShowing, GPU_SLOTS);
			Array.Copy(PerformanceMonitor.vertexCounts, PerformanceMonitor.vertexCountsShowing, GPU_SLOTS);
		}
		// This is cleared even while the profiler stays active, so a one-frame request ends at
		// this call.
		PerformanceMonitor.gpuProfilerOneFrame = false;
	}

	public static void SetGpuProfilerActive(bool active)
	{
		PerformanceMonitor.gpuProfilerActive = active;
	}

	public static void SetGpuProfilerForOneFrame()
	{
		PerformanceMonitor.gpuProfilerOneFrame = true;
	}

	public static void RecordGpuWork(EGpuWorkEntry entry, int objectCount, int vertexCount)
	{
		PerformanceMonitor.objectCounts[(int)entry] += objectCount;
		PerformanceMonitor.vertexCounts[(int)entry] += vertexCount;
	}

	public static void RecordGpuWorkByModel(int modelId, int objectCount, int vertexCount)
	{
		long objects;
		// A missing model leaves 0 here. These totals are not cleared per frame, only by
		// ResetStatistics.
		PerformanceMonitor.objectCountsByModel.TryGetValue(modelId, out objects);
		PerformanceMonitor.objectCountsByModel[modelId] = objects + (long)objectCount;
		long vertices;
		PerformanceMonitor.vertexCountsByModel.TryGetValue(modelId, out vertices);
		PerformanceMonitor.vertexCountsByModel[modelId] = vertices + (long)vertexCount;
	}

	public static void ResetStatistics()
	{
		// Shown values and per-frame GPU counts stay as they are.
		Array.Clear(PerformanceMonitor.timeCosts, 0, CPU_SLOTS);
		Array.Clear(PerformanceMonitor.sampleBegins, 0, CPU_SLOTS);
		PerformanceMonitor.objectCountsByModel.Clear();
		PerformanceMonitor.vertexCountsByModel.Clear();
	}

	public static void ResetForSaving()
	{
		PerformanceMonitor.ResetDataStats();
		PerformanceMonitor.saveTimeCost = 0.0;
	}

	public static void ResetForLoading()
	{
		PerformanceMonitor.ResetDataStats();
		PerformanceMonitor.loadTimeCost = 0.0;
	}

	public static void ResetDataStats()
	{
		Array.Clear(PerformanceMonitor.dataLengths, 0, DATA_SLOTS);
		for (int i = 0; i < DATA_SLOTS; i++)
		{
			// -1 marks no open section, since 0 is a valid stream position.
			PerformanceMonitor.dataBegins[i] = -1L;
		}
		// Until BeginStream, BeginData and EndData record nothing.
		PerformanceMonitor.dataStream = null;
	}

	public static void BeginStream(Stream s)
	{
		PerformanceMonitor.dataStream = s;
	}

	public static void EndStream()
	{
		PerformanceMonitor.dataStream = null;
	}

	public static void BeginData(ESaveDataEntry entry)
	{
		if (PerformanceMonitor.dataStream != null)
		{
			// Reading and writing both move Position, so the same calls measure loads and saves.
			PerformanceMonitor.dataBegins[(int)entry] = PerformanceMonitor.dataStream.Position;
		}
	}

	/// <summary>
	/// Adds the bytes written or read since BeginData of the same entry; an end without a begin
	/// counts nothing.
	/// </summary>
	public static void EndData(ESaveDataEntry entry)
	{
		long begin = PerformanceMonitor.dataBegins[(int)entry];
		if (PerformanceMonitor.dataStream != null && begin >= 0L)
		{
			// A begin at 100 with Position at 1,124 adds 1,024 bytes; repeated sections of one
			// entry add up.
			PerformanceMonitor.dataLengths[(int)entry] += PerformanceMonitor.dataStream.Position - begin;
			PerformanceMonitor.dataBegins[(int)entry] = -1L;
		}
	}
}
