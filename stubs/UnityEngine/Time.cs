// Stand-in for the Unity engine: Time, advanced by the frame loop (Engine.Step).
namespace UnityEngine
{
	public static class Time
	{
		internal static double m_Time;
		internal static double m_UnscaledTime;
		internal static double m_FixedTime;
		internal static double m_LevelLoadTime;
		internal static float m_DeltaTime;
		internal static float m_UnscaledDeltaTime;
		internal static float m_TimeScale = 1f;
		internal static float m_FixedDeltaTime = 0.02f;
		internal static int m_FrameCount;
		internal static bool inFixedStep;

		public static float time { get { return (float)(inFixedStep ? m_FixedTime : m_Time); } }
		public static float deltaTime { get { return inFixedStep ? m_FixedDeltaTime : m_DeltaTime; } }
		public static float unscaledTime { get { return (float)m_UnscaledTime; } }
		public static float unscaledDeltaTime { get { return m_UnscaledDeltaTime; } }
		/// <summary>
		/// This stub reads the same frame-advanced clock as unscaledTime, whereas Unity's
		/// realtimeSinceStartup follows real elapsed time.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)m_UnscaledTime; } }
		public static float fixedTime { get { return (float)m_FixedTime; } }
		public static float timeSinceLevelLoad { get { return (float)(m_Time - m_LevelLoadTime); } }
		public static int frameCount { get { return m_FrameCount; } }

		public static float timeScale
		{
			get { return m_TimeScale; }
			set { m_TimeScale = value < 0f ? 0f : value; }
		}

		public static float fixedDeltaTime
		{
			get { return m_FixedDeltaTime; }
			set { m_FixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
		}
	}
}
