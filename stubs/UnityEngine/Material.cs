// Stand-in for the Unity engine's Material: a shader with its named colours and main texture, kept as state.
using System.Collections.Generic;

namespace UnityEngine {
	public class Material : Object {
		public Shader shader;
		public Texture mainTexture;

		Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public Material(Shader _shader) {
			shader = _shader;
			name = _shader != null ? _shader.name : "";
			colors["_Color"] = Color.white;
		}

		public Material(Material _source) {
			shader = _source.shader;
			mainTexture = _source.mainTexture;
			name = _source.name;
			colors = new Dictionary<string, Color>(_source.colors);
		}

		public Color GetColor(string _propertyName) {
			Color c;
			return colors.TryGetValue(_propertyName, out c) ? c : new Color(0f, 0f, 0f, 0f);
		}

		public void SetColor(string _propertyName, Color _color) { colors[_propertyName] = _color; }

		internal override Object CloneAsset() { return new Material(this); }
	}
}
