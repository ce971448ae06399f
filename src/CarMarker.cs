/*
 * Keeps a HUD marker over a target seen by another camera: each LateUpdate projects the target to
 * screen space through the 3D camera, then casts back out through the HUD camera onto a fixed
 * plane.
 */
using UnityEngine;

public class CarMarker : MonoBehaviour {

    public Camera camHUD;
    public Camera cam3d;
    public Transform target;
    public float offset;

    public BravoText text;

	void Start () {
	
	}
    
    private void LateUpdate() {
        if (target != null && cam3d != null && camHUD != null) {
            // The offset is applied along the 3D camera's up vector, so the marker sits above the
            // target; if the ray misses the plane the marker keeps its last position.
            var ray = camHUD.ScreenPointToRay(cam3d.WorldToScreenPoint(target.position + cam3d.transform.up * offset));
            var plane = new Plane(-camHUD.transform.forward, camHUD.transform.forward * 250f);
            float distance;
            if (plane.Raycast(ray, out distance)) {
                var worldPosition = ray.GetPoint(distance);
                transform.position = worldPosition;
            }
        }
    }

    public void Set(Camera _camHUD, Camera _cam3d, Transform _target, float _offset) {
        camHUD = _camHUD;
        cam3d = _cam3d;
        target = _target;
        offset = _offset;
    }

    public void SetText(string _txt) {
        text.SetText(_txt);
    }

    public void SetColor(Color _topColor, Color _bottomColor) {
        var easyFontTextmesh = text.GetComponent<EasyFontTextMesh>();
        easyFontTextmesh.FontColorTop = _topColor;
        easyFontTextmesh.FontColorBottom = _bottomColor;
    }
}
