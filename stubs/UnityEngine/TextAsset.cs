// Stand-in for the Unity engine's TextAsset: a text file loaded through Resources.
namespace UnityEngine {
	public class TextAsset : Object {
		string m_text = "";

		public TextAsset(string _text) { m_text = _text; }

		public string text { get { return m_text; } }

		public override string ToString() { return m_text; }
	}
}
