// Stand-in for the Fusebox (Fuse Powered) remote game configuration: key/values and arrays read from the local JSON file that the setting "tweaksFile" names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class TweaksManager {
	private static Dictionary<string, string> values = new Dictionary<string, string>();
	private static Dictionary<string, ArrayList> arrays = new Dictionary<string, ArrayList>();

	// Answers on the next frame, as the remote service would.
	public static void Initialize(Action _onFinished, Action<string> _onError) {
		string error = Load(Settings.Get("tweaksFile"));
		ServiceRunner.NextFrame(() => {
			if (error == null)
				_onFinished();
			else
				_onError(error);
		});
	}

	private static string Load(string _file) {
		values.Clear();
		arrays.Clear();
		if (_file == null)
			return "no tweaks file is set";
		string text = Settings.ReadText(_file);
		if (text == null)
			return "tweaks file not found: " + _file;
		JObject root;
		try {
			root = JObject.Parse(text);
		} catch (JsonException e) {
			return "tweaks file " + _file + " is broken: " + e.Message;
		}
		foreach (JProperty p in root.Properties()) {
			if (p.Value is JArray) {
				ArrayList list = new ArrayList();
				foreach (JToken item in (JArray)p.Value)
					list.Add(AsString(item));
				arrays[p.Name] = list;
			} else {
				values[p.Name] = AsString(p.Value);
			}
		}
		return null;
	}

	// Fusebox hands every value over as text.
	private static string AsString(JToken _token) {
		if (_token.Type == JTokenType.Null)
			return null;
		if (_token.Type == JTokenType.Boolean)
			return (bool)_token ? "true" : "false";
		JValue v = _token as JValue;
		return v != null ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) : _token.ToString(Formatting.None);
	}

	public static string GetGameConfigurationValue(string _key) {
		string value;
		return values.TryGetValue(_key, out value) ? value : null;
	}

	public static ArrayList GetGameConfigurationArray(string _key) {
		ArrayList array;
		return arrays.TryGetValue(_key, out array) ? array : null;
	}
}
