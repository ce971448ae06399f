// Stand-in for the Unity engine's LayerMask: the fixed table of layer names the game uses, and the bit masks made of them.
using System;

namespace UnityEngine {
	/// <summary>
	/// Unlike Unity's LayerMask, this keeps no mask value.
	/// </summary>
	[Serializable]
	public struct LayerMask {
		static readonly string[] names = {
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Ghost", "HUD", "InfoPopUp", "LoadingPopUp", "Tutorial"
		};

		public static int NameToLayer(string _name) {
			return string.IsNullOrEmpty(_name) ? -1 : Array.IndexOf(names, _name);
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
