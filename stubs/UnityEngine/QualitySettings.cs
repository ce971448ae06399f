// Stand-in for the Unity engine's QualitySettings: the quality level (0, the lowest, unless set).
namespace UnityEngine {
	public static class QualitySettings {
		static int level;

		public static int GetQualityLevel() { return level; }

		public static void SetQualityLevel(int _index) { level = _index; }

		public static void SetQualityLevel(int _index, bool _applyExpensiveChanges) { level = _index; }
	}
}
