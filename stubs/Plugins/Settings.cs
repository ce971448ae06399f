// Stand-in for the build's per-platform configuration: keys read from Resources/settings.json, each overridable by the environment variable TRN2_<key>.
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class Settings {
	public static string Get(string _key) {
		string env = Environment.GetEnvironmentVariable("TRN2_" + _key);
		if (env != null)
			return env;
		TextAsset file = Resources.Load("settings") as TextAsset;
		if (file == null)
			return null;
		JToken value = JObject.Parse(file.text)[_key];
		return value == null || value.Type == JTokenType.Null ? null : value.ToString();
	}

	// The text of a file named by a setting: an absolute path, or a Resources path ("tweaks" -> Resources/tweaks.json); null when missing.
	public static string ReadText(string _path) {
		if (Path.IsPathRooted(_path))
			return File.Exists(_path) ? File.ReadAllText(_path) : null;
		TextAsset asset = Resources.Load(_path) as TextAsset;
		return asset == null ? null : asset.text;
	}
}
