using UnityEngine;
using System;
using System.IO;
using Newtonsoft.Json;

// The game's files in the data folder, as JSON.
public static class DataStore {
	public static string persistentDataPath {
		get { return Application.persistentDataPath; }
	}

	public static void Save<T>(T _obj, string _path) {
		File.WriteAllText(_path, JsonConvert.SerializeObject(_obj, Formatting.Indented));
	}

	// default(T) when the file is missing or cannot be read.
	public static T Load<T>(string _path) {
		if (!File.Exists(_path)) {
			return default(T);
		}
		try {
			return JsonConvert.DeserializeObject<T>(File.ReadAllText(_path));
		} catch (Exception e) {
			Debug.LogError("Cannot read " + _path + ": " + e.Message);
			return default(T);
		}
	}
}
