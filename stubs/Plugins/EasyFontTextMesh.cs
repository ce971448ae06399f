// Stand-in for EasyFont's EasyFontTextMesh (Asset Store text mesh): keeps its colours, draws nothing.
using UnityEngine;

public class EasyFontTextMesh : MonoBehaviour {
	public Color FontColorTop = Color.white;
	public Color FontColorBottom = Color.white;
	public Color OutlineColor = Color.black;
}
