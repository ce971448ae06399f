// Stand-in for the Unity engine's LayerMask: a bit mask of layers and the fixed table of layer names the game uses.
using System;

namespace UnityEngine {
	[Serializable]
	public struct LayerMask {
		static readonly string[] names = {
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Ghost", "HUD", "InfoPopUp", "LoadingPopUp", "Tutorial"
		};

		public int value;

		public static implicit operator int(LayerMask _mask) { return _mask.value; }
		public static implicit operator LayerMask(int _value) { LayerMask m; m.value = _value; return m; }

		public static int NameToLayer(string _name) {
			return string.IsNullOrEmpty(_name) ? -1 : Array.IndexOf(names, _name);
		}

		public static string LayerToName(int _layer) {
			return _layer >= 0 && _layer < names.Length ? names[_layer] : "";
		}

		public static int GetMask(params string[] _names) {
			int mask = 0;
			foreach (string n in _names) {
				int layer = NameToLayer(n);
				if (layer != -1) {
					mask |= 1 << layer;
				}
			}
			return mask;
		}
	}
}
