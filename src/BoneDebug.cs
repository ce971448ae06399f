/*
 * Each frame, including in edit mode, recursively draws everything below this object as debug
 * lines: a white link per parent-child pair and red, green, blue axis ticks per child.
 */
using UnityEngine;

[ExecuteInEditMode()]
public class BoneDebug : MonoBehaviour {
	void drawbone(Transform t) {
				foreach (Transform ch in t) {
						float fsize = 0.05f;
						Vector3 x = new Vector3(fsize, 0, 0);
						Vector3 y = new Vector3(0, fsize, 0);
						Vector3 z = new Vector3(0, 0, fsize);
						x = ch.rotation * x;
						y = ch.rotation * y;
						z = ch.rotation * z;
						// Spans only the middle 80% of the parent-to-child distance, leaving 10%
						// gaps at each end.
						Debug.DrawLine(t.position*0.1f+ch.position*0.9f, t.position*0.9f+ch.position*0.1f, Color.white);
						Debug.DrawLine(ch.position, ch.position + x, Color.red);
						Debug.DrawLine(ch.position, ch.position + y, Color.green);
						Debug.DrawLine(ch.position, ch.position + z, Color.blue);
						drawbone(ch);
				}
		}
		
	void Update () {
			drawbone(transform);
	}
}
