/*
 * Steers Unity's frame-rate cap, vSync and fixed timestep from measured rates. LateUpdate and
 * FixedUpdate time consecutive calls with HighStopwatch and publish smoothed render and
 * fixed-update rates as static properties. Update reads those rates back and picks a frame cap by
 * state: loading, DSPGame.milkyWayLogic running, UIMechaEditor open, vSync mode or free mode. It
 * then sets Time.fixedDeltaTime from a smoothed frame time. Public instance fields mirror the
 * statics for inspection, and the static setters reach the fields through the instance stored in
 * Awake.
 */
using System;
using UnityEngine;

public class FPSController : MonoBehaviour
{
	public static float targetFPS = 100f;

	public static bool vSync = false;

    private static FPSController instance;

	public static double currentFPS { get; private set; }

	public static double currentUPS { get; private set; }

	public static double averageFPS { get; private set; }

	public static double averageUPS { get; private set; }

	public double fpsShowing;

	public double upsShowing;

	public double aveFps;

	public double aveUps;

	public double targetFpsShowing;

    public double fixUPS;

	public double fixRatio = 0.5;

	public int vSyncNow = -1;

	private double aveDeltaTime = 1.0;

	private double lastSetVSyncTime;

    private void Awake()
    {
        instance = this;
    }

	private void Update()
	{
		this.vSyncNow = QualitySettings.vSyncCount;
		double num = (double)Time.deltaTime;
		double num2 = num - this.aveDeltaTime;
		if (num2 < 0.0)
		{
			num2 = -num2;
		}
		// A delta within 0.3 s of the average is blended 80/20 into it. A larger gap, such as a
		// long hitch, replaces the average outright.
		if (num2 < 0.3)
		{
			this.aveDeltaTime = this.aveDeltaTime * 0.8 + num * 0.2;
		}
		else
		{
			this.aveDeltaTime = num;
		}
		double num3 = this.aveDeltaTime;
		if (GameMain.isLoading)
		{
			// While loading, vSync is forced off and the cap is raised to 200. targetFpsShowing is
			// reset to the base target so that later modes restart from it.
			Application.targetFrameRate = 200;
			if (this.vSyncNow != 0)
			{
				QualitySettings.vSyncCount = 0;
				this.vSyncNow = 0;
			}
			this.targetFpsShowing = (double)FPSController.targetFPS;
		}
		else if (DSPGame.milkyWayLogic.running)
		{
			Application.targetFrameRate = 75;
		}
		else if (UIMechaEditor.isOpened)
		{
			Application.targetFrameRate = 60;
		}
		else if (FPSController.vSync)
		{
			double num4 = (double)Screen.currentResolution.refreshRate;
			// Refresh rates below 30 Hz, including a reported 0, are treated as 30.
			if (num4 < 30.0)
			{
				num4 = 30.0;
			}
			double num5 = FPSController.currentFPS - num4;
			// When measured FPS overshoots, the cap drops by half the excess per second and also
			// shrinks by up to 10% per frame. When measured FPS is below, the cap rises by half
			// the shortfall per second. Example: with refresh 60, currentFPS 80 and frame time
			// 0.01 s, 20×0.01×0.5 lowers the cap by 0.1, and then it is multiplied by 0.99.
			if (num5 > 0.0)
			{
				this.targetFpsShowing -= num5 * num3 * 0.5;
				this.targetFpsShowing *= 1.0 - Math.Min(0.1, num5 * 0.05 * num3);
			}
			else
			{
				this.targetFpsShowing -= num5 * num3 * 0.5;
			}
			this.targetFpsShowing = (double)Mathf.Clamp((float)this.targetFpsShowing, (float)num4, (float)num4 * 4f);
			// vSync is toggled at most once every 0.3 s. It is turned off when the cap sits more
			// than 3 above the refresh rate and turned on otherwise.
			if (GlobalObject.timeSinceStart - this.lastSetVSyncTime > 0.30000001192092896)
			{
				if (this.targetFpsShowing > num4 + 3.0)
				{
					if (this.vSyncNow != 0)
					{
						QualitySettings.vSyncCount = 0;
						this.vSyncNow = 0;
					}
				}
				else if (this.vSyncNow != 1)
				{
					QualitySettings.vSyncCount = 1;
					this.vSyncNow = 1;
				}
				this.lastSetVSyncTime = GlobalObject.timeSinceStart;
			}
			// Adding 0.49 before truncating rounds the cap to an integer.
			Application.targetFrameRate = (int)(this.targetFpsShowing + 0.49);
		}
		else
		{
			// In free mode vSync is off, and the same controller tracks targetFPS instead of the
			// refresh rate, clamped between targetFPS and four times it.
			if (this.vSyncNow != 0)
			{
				QualitySettings.vSyncCount = 0;
				this.vSyncNow = 0;
			}
			double num6 = FPSController.currentFPS - (double)FPSController.targetFPS;
			if (num6 > 0.0)
			{
				this.targetFpsShowing -= num6 * num3 * 0.5;
				this.targetFpsShowing *= 1.0 - Math.Min(0.1, num6 * 0.05 * num3);
			}
			else
			{
				this.targetFpsShowing -= num6 * num3 * 0.5;
			}
			this.targetFpsShowing = (double)Mathf.Clamp((float)this.targetFpsShowing, (float)FPSController.targetFPS, (float)FPSController.targetFPS * 4f);
			Application.targetFrameRate = (int)(this.targetFpsShowing + 0.49);
		}
		// The fixed step is the larger of two values. One is a floor of 1/60 s, or 1/fixUPS when
		// fixUPS exceeds 1. The other is the smoothed frame time times fixRatio, or times 0.1 when
		// fixUPS is used. Example: with no fixUPS, fixRatio 0.5 and a frame time of 0.05 s, the
		// step is 0.025 s, which is above the 0.0167 floor.
		double num7 = this.fixRatio;
		double num8 = 0.016666666666666666;
		if (this.fixUPS > 1.0)
		{
			num7 = 0.1;
			num8 = 1.0 / this.fixUPS;
		}
		double num9 = num3 * num7;
		Time.fixedDeltaTime = (float)((num8 > num9) ? num8 : num9);
		this.fpsShowing = FPSController.currentFPS;
		this.upsShowing = FPSController.currentUPS;
		this.aveFps = FPSController.averageFPS;
		this.aveUps = FPSController.averageUPS;
	}

	private void LateUpdate()
	{
		this.CalcFPS();
	}

	private void FixedUpdate()
	{
		this.CalcUPS();
	}

	private void CalcFPS()
	{
		// The first call only starts the clock and zeroes the statistics, since there is no
		// interval to measure yet.
		if (this.fps_clock == null)
		{
			this.fps_clock = new HighStopwatch();
			this.fps_clock.Begin();
			FPSController.currentFPS = 0.0;
			FPSController.averageFPS = 0.0;
			return;
		}
		double duration = this.fps_clock.duration;
		this.fps_clock.Begin();
		// The current rate moves toward the instant rate by a weight equal to the frame time in
		// seconds, capped at 1. The average moves by a fifth of that weight. At 100 FPS the
		// weights are 1% and 0.2% per frame.
		double num = 1.0 / duration;
		double num2 = duration;
		if (num2 > 1.0)
		{
			num2 = 1.0;
		}
		double num3 = duration / 5.0;
		if (num3 > 1.0)
		{
			num3 = 1.0;
		}
		// A value under 0.1 counts as unset, so the first sample, and the first after
		// ResetStatistics, seeds the value directly.
		if (FPSController.currentFPS < 0.1)
		{
			FPSController.currentFPS = num;
		}
		else
		{
			FPSController.currentFPS = FPSController.currentFPS * (1.0 - num2) + num * num2;
		}
		if (FPSController.averageFPS < 0.1)
		{
			FPSController.averageFPS = FPSController.currentFPS;
			return;
		}
		FPSController.averageFPS = FPSController.averageFPS * (1.0 - num3) + FPSController.currentFPS * num3;
	}

	private void CalcUPS()
	{
		// Same scheme as CalcFPS, timed across FixedUpdate calls.
		if (this.ups_clock == null)
		{
			this.ups_clock = new HighStopwatch();
			this.ups_clock.Begin();
			FPSController.currentUPS = 0.0;
			FPSController.averageUPS = 0.0;
			return;
		}
		double duration = this.ups_clock.duration;
		this.ups_clock.Begin();
		double num = 1.0 / duration;
		double num2 = duration;
		if (num2 > 1.0)
		{
			num2 = 1.0;
		}
		double num3 = duration / 5.0;
		if (num3 > 1.0)
		{
			num3 = 1.0;
		}
		if (FPSController.currentUPS < 0.1)
		{
			FPSController.currentUPS = num;
		}
		else
		{
			FPSController.currentUPS = FPSController.currentUPS * (1.0 - num2) + num * num2;
		}
		if (FPSController.averageUPS < 0.1)
		{
			FPSController.averageUPS = FPSController.currentUPS;
			return;
		}
		FPSController.averageUPS = FPSController.averageUPS * (1.0 - num3) + FPSController.currentUPS * num3;
	}

	/// <summary>
	/// Zeroing makes the next CalcFPS and CalcUPS samples reseed their values instead of blending
	/// into them.
	/// </summary>
	public static void ResetStatistics()
	{
		FPSController.currentFPS = 0.0;
		FPSController.averageFPS = 0.0;
		FPSController.currentUPS = 0.0;
		FPSController.averageUPS = 0.0;
	}

    /// <summary>
    /// These static accessors go through the instance stored in Awake, so they need a controller
    /// that has already awakened.
    /// </summary>
    public static void SetFixRatio(double _ratio)
    {
        FPSController.instance.fixRatio = _ratio;
    }

    public static double GetFixRatio()
    {
        return FPSController.instance.fixRatio;
    }

    public static void SetFixUPS(double _fixups)
    {
        FPSController.instance.fixUPS = _fixups;
    }

	private HighStopwatch fps_clock;

	private HighStopwatch ups_clock;
}
