// Stand-in for the Unity engine's PlayerPrefs: small keyed values kept in playerprefs.json under Application.persistentDataPath (written at each change).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {
	public static class PlayerPrefs {
		class Store {
			public Dictionary<string, int> ints = new Dictionary<string, int>();
		}

		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };
		static Store store;
		static string storePath;

		// Read again whenever the data folder changes (a test may point it elsewhere).
		static Store Data {
			get {
				string path = Path.Combine(Application.persistentDataPath, "playerprefs.json");
				if (store == null || path != storePath) {
					storePath = path;
					store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path), options) : new Store();
				}
				return store;
			}
		}

		public static int GetInt(string _key, int _default = 0) {
			int v;
			return Data.ints.TryGetValue(_key, out v) ? v : _default;
		}

		public static void SetInt(string _key, int _value) {
			Data.ints[_key] = _value;
			Save();
		}

		public static void Save() { File.WriteAllText(Path.Combine(Application.persistentDataPath, "playerprefs.json"), JsonSerializer.Serialize(Data, options)); }
	}
}
