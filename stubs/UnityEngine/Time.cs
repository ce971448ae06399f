// Stand-in for the Unity engine's Time: frame and game time as the Engine steps it (scaled by timeScale; "real" time is the sum of the unscaled steps).
namespace UnityEngine {
	public static class Time {
		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;

		internal static float m_deltaTime, m_unscaledDeltaTime, m_time, m_realtime;

		public static float deltaTime { get { return m_deltaTime; } }
		public static float unscaledDeltaTime { get { return m_unscaledDeltaTime; } }
		public static float time { get { return m_time; } }
		public static float realtimeSinceStartup { get { return m_realtime; } }

		internal static void BeginFrame(float _deltaTime) {
			m_unscaledDeltaTime = _deltaTime;
			m_realtime += _deltaTime;
			m_deltaTime = _deltaTime * timeScale;
			m_time += m_deltaTime;
		}

		internal static void Reset() {
			m_deltaTime = m_unscaledDeltaTime = m_time = m_realtime = 0f;
			timeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}
}
