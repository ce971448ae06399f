// Stand-in for the Unity engine's SystemLanguage (Unity's values): the languages the game offers.
namespace UnityEngine {
	public enum SystemLanguage {
		English = 10,
		French = 14,
		German = 15,
		Italian = 21,
		Spanish = 34
	}
}
