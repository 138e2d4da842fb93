// Stand-in for the Unity engine (UnityEngine.Time): the clock the Host advances each frame.
namespace UnityEngine
{
	public class Time
	{
		internal static float s_deltaTime, s_unscaledDeltaTime, s_time, s_unscaledTime;
		internal static int s_frameCount;

		public static float deltaTime { get { return s_deltaTime; } }
		public static float unscaledDeltaTime { get { return s_unscaledDeltaTime; } }
		public static float time { get { return s_time; } }
		public static float unscaledTime { get { return s_unscaledTime; } }
		/// <summary>
		/// Follows the host's frame clock here, while Unity reads the real time elapsed since
		/// startup.
		/// </summary>
		public static float realtimeSinceStartup { get { return s_unscaledTime; } }
		public static int frameCount { get { return s_frameCount; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;

		internal static void Reset()
		{
			s_deltaTime = s_unscaledDeltaTime = s_time = s_unscaledTime = 0f;
			s_frameCount = 0;
			fixedDeltaTime = 0.02f;
			timeScale = 1f;
		}
	}
}
