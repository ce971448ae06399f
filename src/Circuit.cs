/*
 * Models a closed loop of world-space points, built from a spline component, a raw array, or by
 * projecting one spline onto another. Set(Vector3[]) precomputes per-point directions, sideways
 * vectors, segment lengths and cumulative distances, and must run before any getter. Every getter
 * wraps its index, so negative or past-the-end indices walk around the loop. GetDistance turns any
 * index into a signed arc length, which SetTransformOnGoalPos uses to place grid slots behind
 * point 0.
 */
using UnityEngine;

public class Circuit {

    private Vector3[] points;
    private Vector3[] normals;
    private Vector3[] dirs;
    private Vector3[] cotgs;
    /// <summary>
    /// lengths[i] is the segment from point i to i+1; distances[i] is the arc length up to point i,
    /// except distances[0], which holds the whole loop length.
    /// </summary>
    private float[] lengths;
    private float[] distances;

    public float offset = 0f;

    public int divs = 4;

    public Circuit() {
    }

    public void Set(UniSplineComponent _uniSplineComponent) {
        var uniSpline = _uniSplineComponent.Spline;
        var _points = uniSpline.GenerateDrawPoints(divs);

        // The last generated point is dropped; the loop closes through index wrapping instead.
        points = new Vector3[_points.Length-1];
        for (int i = 0; i < _points.Length - 1; i++) {
            points[i] = _uniSplineComponent.transform.localToWorldMatrix.MultiplyPoint(_points[i]);
        }

        Set(points);
    }

    public void Set(Vector3[] _points) {
        points = _points;

        normals = new Vector3[_points.Length];
        cotgs = new Vector3[_points.Length];
        for (int i = 0; i < _points.Length; i++) {
            // Average of the incoming and outgoing segments, giving a smoothed direction of travel
            // rather than a sideways vector.
            normals[i] = (((GetPoint(i + 1) - _points[i]) + (_points[i] - GetPoint(i - 1))) / 2f).normalized;
            // Rotates that direction 90 degrees in the XZ plane, keeping Y, to get a sideways
            // vector.
            cotgs[i] = new Vector3(-normals[i].z, normals[i].y, normals[i].x);
        }

        dirs = new Vector3[_points.Length];
        lengths = new float[_points.Length];
        distances = new float[_points.Length];

        for (int i = 0; i < _points.Length; i++) {
            dirs[i] = GetPoint(i + 1) - GetPoint(i);
            lengths[i] = dirs[i].magnitude;
            dirs[i].Normalize();

            distances[i] = i == 0 ? 0f : distances[i - 1] + lengths[i - 1];
        }
        // Example with segment lengths 2, 3, 4: distances become 0, 2, 5, then distances[0] is
        // overwritten with the total 9.
        distances[0] = distances[_points.Length - 1] + lengths[_points.Length - 1];
    }

    public void SetFromProjection(UniSplineComponent _spline, UniSplineComponent _projection) {
        Circuit spline = new Circuit();
        spline.Set(_spline);

        Circuit projection = new Circuit();
        projection.Set(_projection);

        Vector3[] points = new Vector3[spline.GetNPoints()];

        int p = 0;
        for (int i = 0; i < spline.GetNPoints(); i++) {
            // p only ever advances, so spline points are matched to projection segments in loop
            // order; it moves on while point i lies past point p+1 along that point's direction.
            while (Vector3.Dot(-projection.GetNormal(p + 1), spline.GetPoint(i) - projection.GetPoint(p + 1)) < 0f) {
                p++;
            }

            // Places the result on the line through projection point p along its segment, at the
            // offset of point i measured along the smoothed direction.
            points[i] = projection.GetPoint(p) + projection.GetDir(p) * Vector3.Dot(projection.GetNormal(p), spline.GetPoint(i) - projection.GetPoint(p));
        }

        Set(points);
    }

    public int GetNPoints() {
        return points.Length;
    }

    public Vector3 GetPoint(int _idx) {
        return points[BravoMaths.Mod(_idx, points.Length)];
    }

    public Vector3 GetPoint(int _idx, float offset) {
        var point = points[BravoMaths.Mod(_idx, points.Length)];
        var dir = points[BravoMaths.Mod(_idx + 1, points.Length)] - point;
        var normal = new Vector3(dir.z, dir.y, -dir.x);
        normal = normal.normalized;
        return point + normal * offset;
    }

    public Vector3 GetNormal(int _idx) {
        return normals[BravoMaths.Mod(_idx, points.Length)];
    }

    public Vector3 GetDir(int _idx) {
        return dirs[BravoMaths.Mod(_idx, points.Length)];
    }

    public Vector3 GetCotg(int _idx) {
        return cotgs[BravoMaths.Mod(_idx, points.Length)];
    }

    public float GetLength(int _idx) {
        return lengths[BravoMaths.Mod(_idx, points.Length)];
    }

    public float GetDistance(int _idx) {
        // Whole laps by integer division times the loop length, plus the in-lap distance, using 0
        // for index 0 because distances[0] holds the total; with lengths 2, 3, 4, index 4 gives 9
        // + 2 = 11.
        if (_idx >= 0) {
            // El idx 0 esta desplazado
            return distances[0] * (_idx / distances.Length) + (BravoMaths.Mod(_idx, points.Length) == 0 ? 0f : distances[BravoMaths.Mod(_idx, points.Length)]);
        } else {
            // With lengths 2, 3, 4, index -1 gives nCycles 5 and returns -(0 + 9 - 5) = -4; index
            // -4 returns -13.
            float nCycles = distances[0] * ((-_idx - 1) / points.Length) + GetDistance(BravoMaths.Mod(_idx, points.Length));
            return -(distances[0] * Mathf.FloorToInt(nCycles / distances[0]) + (distances[0] - Mathf.Repeat(nCycles, distances[0])));
        }
    }

    public void SetTransformOnGoalPos(Transform _t, int _idx) {
        float goalDist = -1.5f * _idx;

        int idx = -1;
        // Slots are 1.5 units apart behind the start; walks back until point idx is at or behind
        // goalDist.
        while (GetDistance(idx) > goalDist) {
            idx--;
        }

        // Fraction from point idx+1 back toward point idx; slot 0 stops at idx -1 with coef 0,
        // landing on point 0.
        float coef = (goalDist - GetDistance(idx + 1)) / (GetDistance(idx) - GetDistance(idx + 1));

        _t.position = GetPoint(idx + 1) + (GetPoint(idx) - GetPoint(idx + 1)) * coef;
        _t.rotation = Quaternion.LookRotation(GetPoint(idx + 1) - GetPoint(idx));
        // Even slots shift 0.75 right and odd slots 0.75 left.
        _t.Translate(Vector3.right * .75f * (_idx % 2 == 0 ? 1f : -1f), Space.Self);

        var r = new Ray(_t.position, -Vector3.up);
        RaycastHit hit;
        // Snaps exactly onto water, or 0.1 above other ground; with no hit the transform stays
        // put.
        if (Physics.Raycast(r, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Default") | 1 << LayerMask.NameToLayer("Water"))) {
            if (hit.transform.gameObject.layer == LayerMask.NameToLayer("Water")) {
                _t.position = hit.point;
            } else {
                _t.position = hit.point + Vector3.up * .1f;
            }
        }
    }

    public void OnDrawGizmos() {
        OnDrawGizmos(0, points.Length);
    }

    public void OnDrawGizmos(int _start, int _end) {
        Gizmos.color = Color.red;
        for (int p = _start; p < _end; p++) {
            Gizmos.DrawLine(GetPoint(p, offset), GetPoint(p + 1, offset));
        }

        for (int p = _start; p < _end; p++) {
            Gizmos.color = Color.blue;
            // normals is indexed without wrapping, so _end must not exceed the point count.
            Gizmos.DrawLine(GetPoint(p, offset), GetPoint(p, offset) + normals[p]);

            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(GetPoint(p, 0f) - GetCotg(p) * 3f, GetPoint(p, 0f) + GetCotg(p) * 3f);
        }
    }
}
