/*
 * Draws a small three-axis cross of debug lines at a point, through one shared instance made on
 * first use.
 */
using UnityEngine;

// Marks points in the scene view with a small cross of debug lines.
public class DebugDrawer : MonoBehaviour
{
	static DebugDrawer instance;

	public float size = 0.5f;

	public static DebugDrawer Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("DebugDrawer");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<DebugDrawer>();
			}
			return instance;
		}
	}

	public void DrawPoint(Vector3 _point, Color _color)
	{
		// Each line runs size to both sides of the point, so the default 0.5 gives a cross 1 unit
		// across.
		Debug.DrawLine(_point - Vector3.right * size, _point + Vector3.right * size, _color);
		Debug.DrawLine(_point - Vector3.up * size, _point + Vector3.up * size, _color);
		Debug.DrawLine(_point - Vector3.forward * size, _point + Vector3.forward * size, _color);
	}
}
