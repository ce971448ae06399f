/*
 * Keeps one shared table of texts, created on the first getInstance call and loaded with English.
 * LoadLanguage rebuilds that table by reading English first and then overwriting it with the
 * chosen language's entries, so a key that language lacks keeps its English text. GetText only
 * looks keys up in the table.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

// Texts by key from Resources/strings_<Language>.json; keys a language lacks show in English, unknown keys show as themselves.
public class LocalizationManager {
	// The priority that RaceState gives its boss pop-ups.
	public static class DefaultTag {
		public const int General = 0;
	}

	static LocalizationManager instance;

	Dictionary<string, string> texts = new Dictionary<string, string>();

	/// <summary>
	/// Callers that want another language call LoadLanguage on the instance this returns.
	/// </summary>
	public static LocalizationManager getInstance() {
		if (instance == null) {
			instance = new LocalizationManager();
			instance.LoadLanguage(SystemLanguage.English);
		}
		return instance;
	}

	public void LoadLanguage(SystemLanguage _language) {
		// The table is rebuilt rather than merged into, so no entry from an earlier language can
		// linger.
		texts = ReadStrings(SystemLanguage.English);
		if (_language != SystemLanguage.English) {
			foreach (KeyValuePair<string, string> text in ReadStrings(_language)) {
				texts[text.Key] = text.Value;
			}
		}
	}

	static Dictionary<string, string> ReadStrings(SystemLanguage _language) {
		TextAsset asset = Resources.Load("strings_" + _language) as TextAsset;
		if (asset == null) {
			return new Dictionary<string, string>();
		}
		return JsonConvert.DeserializeObject<Dictionary<string, string>>(asset.text);
	}

	public string GetText(string _key) {
		string text;
		// A null key is returned as null.
		if (_key != null && texts.TryGetValue(_key, out text)) {
			return text;
		}
		return _key;
	}
}
