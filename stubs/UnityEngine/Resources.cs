// Stand-in for the Unity engine's Resources: prefabs the host registers, text and JSON files from the Resources folder, and blank placeholders for the art and sounds listed as <path>.placeholder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
	public static class Resources {
		public static string rootPath = Path.Combine(AppContext.BaseDirectory, "Resources");

		static Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
		static Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static void Register(string _path, GameObject _prefab) {
			Engine.MakePrefab(_prefab);
			prefabs[_path] = _prefab;
		}

		public static Object Load(string _path) { return Load(_path, typeof(Object)); }

		// Like Unity, the same path gives the same asset each time; an asset of another type gives null.
		public static Object Load(string _path, Type _type) {
			GameObject prefab;
			if (prefabs.TryGetValue(_path, out prefab) && prefab != null) {
				return _type.IsInstanceOfType(prefab) ? prefab : null;
			}
			Object asset;
			if (!loaded.TryGetValue(_path + ":" + _type.Name, out asset) || asset == null) {
				asset = Read(_path, _type);
				loaded[_path + ":" + _type.Name] = asset;
			}
			return asset;
		}

		static Object Read(string _path, Type _type) {
			string file = Path.Combine(rootPath, _path);
			foreach (string ext in new string[] { ".json", ".txt" }) {
				if (File.Exists(file + ext)) {
					TextAsset text = new TextAsset(File.ReadAllText(file + ext));
					text.name = Path.GetFileName(_path);
					return _type.IsInstanceOfType(text) ? text : null;
				}
			}
			if (!File.Exists(file + ".placeholder")) {
				return null;
			}
			// The placeholder file may name its engine type (e.g. "AudioClip", "GameObject"); else it is of the type asked for.
			string named = File.ReadAllText(file + ".placeholder").Trim();
			Type kind = named.Length > 0 ? typeof(Object).Assembly.GetType("UnityEngine." + named) ?? typeof(Object) : _type;
			if (!_type.IsAssignableFrom(kind) || kind.IsAbstract) {
				return null;
			}
			if (kind == typeof(GameObject)) {
				GameObject go = new GameObject(Path.GetFileName(_path));
				Engine.MakePrefab(go);
				return go;
			}
			Object blank = (Object)Activator.CreateInstance(kind, true);
			blank.name = Path.GetFileName(_path);
			return blank;
		}

		public static void UnloadUnusedAssets() { }
	}
}
