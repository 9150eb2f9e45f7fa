/*
 * Measures elapsed seconds between Begin and reading duration. The first construction queries the
 * Windows performance-counter frequency once. If that query fails or reports 1000, the class falls
 * back to Environment.TickCount with a frequency of 1000. duration divides the tick difference by
 * the shared frequency.
 */
using System;
using System.Runtime.InteropServices;

public class HighStopwatch
{
	[DllImport("kernel32.dll")]
	private static extern int QueryPerformanceCounter(ref long count);

	[DllImport("kernel32.dll")]
	private static extern int QueryPerformanceFrequency(ref long frequency);

	public static bool IsSupported { get; private set; }

	public static long frequency
	{
		get
		{
			return HighStopwatch._frequency;
		}
	}

	public HighStopwatch()
	{
		if (HighStopwatch._frequency == 0L)
		{
			HighStopwatch.QueryFrequency();
		}
	}

	public static void QueryFrequency()
	{
		if (HighStopwatch.QueryPerformanceFrequency(ref HighStopwatch._frequency) != 0 && HighStopwatch._frequency != 1000L)
		{
			HighStopwatch.IsSupported = true;
			return;
		}
		HighStopwatch._frequency = 1000L;
	}

	public long current
	{
		get
		{
			if (HighStopwatch.IsSupported)
			{
				long result = 0L;
				HighStopwatch.QueryPerformanceCounter(ref result);
				return result;
			}
			// Environment.TickCount counts milliseconds, which matches the fallback frequency of
			// 1000.
			return (long)Environment.TickCount;
		}
	}

	public void Begin()
	{
		this.begin = this.current;
	}

	public double duration
	{
		get
		{
			return (double)(this.current - this.begin) / (double)HighStopwatch._frequency;
		}
	}

	private const string lib = "kernel32.dll";

	private static long _frequency;

	private long begin;
}
