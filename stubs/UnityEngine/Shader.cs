// Stand-in for the Unity engine's Shader: only its name; Find gives the one shader of that name.
using System.Collections.Generic;

namespace UnityEngine {
	public class Shader : Object {
		static Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		public static Shader Find(string _name) {
			Shader s;
			if (!shaders.TryGetValue(_name, out s)) {
				shaders[_name] = s = new Shader();
				s.name = _name;
			}
			return s;
		}
	}
}
