// Stands in for Unity's Time: the frame clock that the frame loop (Engine) advances.
namespace UnityEngine
{
	public static class Time
	{
		static float frameDelta;
		static float fixedDelta = 0.02f;
		internal static bool inFixedStep;
		internal const float maximumDeltaTime = 0.3333333f;

		public static float deltaTime
		{
			get { return Time.inFixedStep ? Time.fixedDelta : Time.frameDelta; }
		}

		public static float unscaledDeltaTime
		{
			get { return Time.frameDelta; }
		}

		public static float fixedDeltaTime
		{
			get { return Time.fixedDelta; }
			set { Time.fixedDelta = value; }
		}

		/// <summary>
		/// Unity gives fixedTime inside a fixed step; this never does.
		/// </summary>
		public static float time { get; private set; }

		public static int frameCount { get; private set; }

		public static float realtimeSinceStartup
		{
			get { return Engine.realtimeSinceStartup; }
		}

		internal static void BeginFrame(float dt)
		{
			Time.frameCount++;
			Time.frameDelta = dt;
			Time.time += dt;
		}

		internal static void Reset()
		{
			Time.frameCount = 0;
			Time.frameDelta = 0f;
			Time.time = 0f;
			Time.fixedDelta = 0.02f;
		}
	}
}
