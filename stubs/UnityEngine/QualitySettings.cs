// Stand-in for the Unity engine's QualitySettings: the quality level (0, the lowest).
namespace UnityEngine {
	public static class QualitySettings {
		static int level;

		public static int GetQualityLevel() { return level; }
	}
}
