// Stand-in for the Unity engine (UnityEngine): Time, the frame clock (a fixed 0.02 s step scaled by timeScale).
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static Stopwatch s_Clock = Stopwatch.StartNew();
		static float s_DeltaTime, s_Time;
		static int s_FrameCount;
		internal static bool s_InFixed;
		internal const float FrameStep = 0.02f;

		public static float deltaTime { get { return s_InFixed ? fixedDeltaTime : s_DeltaTime; } }
		public static float fixedDeltaTime { get; set; } = FrameStep;
		/// <summary>
		/// Unity returns fixedTime here when called from FixedUpdate; this stub always returns the
		/// frame's time.
		/// </summary>
		public static float time { get { return s_Time; } }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get { return s_FrameCount; } }
		public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }

		internal static void BeginFrame()
		{
			s_FrameCount++;
			s_DeltaTime = FrameStep * timeScale;
			s_Time += s_DeltaTime;
		}

		internal static void Reset()
		{
			s_DeltaTime = s_Time = 0f;
			s_FrameCount = 0;
			s_InFixed = false;
			fixedDeltaTime = FrameStep;
			timeScale = 1f;
		}
	}
}
