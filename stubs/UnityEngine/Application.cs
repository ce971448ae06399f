// Stand-in for the Unity engine's Application: data folders, the loaded level's name (LoadLevel hands the scene change to the host through Engine.onLoadLevel) and Quit (a flag the host reads).
using System;
using System.IO;

namespace UnityEngine {
	public static class Application {
		public static string loadedLevelName = "";

		static string m_persistentDataPath;

		// As in a Unity player: the "Data" folder beside the program.
		public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "Data"); } }

		// Default: env TRN2_DATA, else ~/.trn2; the folder is made on demand.
		public static string persistentDataPath {
			get {
				if (m_persistentDataPath == null) {
					string env = Environment.GetEnvironmentVariable("TRN2_DATA");
					m_persistentDataPath = !string.IsNullOrEmpty(env) ? env : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".trn2");
				}
				Directory.CreateDirectory(m_persistentDataPath);
				return m_persistentDataPath;
			}
			set { m_persistentDataPath = value; }
		}

		public static void LoadLevel(string _name) {
			loadedLevelName = _name;
			if (Engine.onLoadLevel != null) {
				Engine.onLoadLevel(_name);
			}
		}

		public static void Quit() { Engine.quitRequested = true; }
	}
}
