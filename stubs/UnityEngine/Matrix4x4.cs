// Stand-in for the Unity engine's Matrix4x4: column-major 4x4 transforms (TRS, inverse, projections).
using System;

namespace UnityEngine {
	[Serializable]
	public struct Matrix4x4 {
		public float m00, m10, m20, m30;
		public float m01, m11, m21, m31;
		public float m02, m12, m22, m32;
		public float m03, m13, m23, m33;

		public static Matrix4x4 zero { get { return new Matrix4x4(); } }
		public static Matrix4x4 identity { get { Matrix4x4 m = new Matrix4x4(); m.m00 = m.m11 = m.m22 = m.m33 = 1f; return m; } }

		public float this[int _row, int _col] {
			get { return this[_row + _col * 4]; }
			set { this[_row + _col * 4] = value; }
		}

		public float this[int _i] {
			get {
				switch (_i) {
				case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
				case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
				case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
				case 12: return m03; case 13: return m13; case 14: return m23; case 15: return m33;
				default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
			set {
				switch (_i) {
				case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
				case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
				case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
				case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
				default: throw new IndexOutOfRangeException("Invalid matrix index!");
				}
			}
		}

		public void SetColumn(int _i, Vector4 _v) { this[0, _i] = _v.x; this[1, _i] = _v.y; this[2, _i] = _v.z; this[3, _i] = _v.w; }

		public Vector3 MultiplyPoint(Vector3 _p) {
			float w = m30 * _p.x + m31 * _p.y + m32 * _p.z + m33;
			return MultiplyPoint3x4(_p) / w;
		}

		public Vector3 MultiplyPoint3x4(Vector3 _p) {
			return new Vector3(
				m00 * _p.x + m01 * _p.y + m02 * _p.z + m03,
				m10 * _p.x + m11 * _p.y + m12 * _p.z + m13,
				m20 * _p.x + m21 * _p.y + m22 * _p.z + m23);
		}

		public Vector3 MultiplyVector(Vector3 _v) {
			return new Vector3(
				m00 * _v.x + m01 * _v.y + m02 * _v.z,
				m10 * _v.x + m11 * _v.y + m12 * _v.z,
				m20 * _v.x + m21 * _v.y + m22 * _v.z);
		}

		public Matrix4x4 inverse {
			get {
				float[] m = new float[16], inv = new float[16];
				for (int i = 0; i < 16; i++) {
					m[i] = this[i];
				}
				inv[0] = m[5] * m[10] * m[15] - m[5] * m[11] * m[14] - m[9] * m[6] * m[15] + m[9] * m[7] * m[14] + m[13] * m[6] * m[11] - m[13] * m[7] * m[10];
				inv[4] = -m[4] * m[10] * m[15] + m[4] * m[11] * m[14] + m[8] * m[6] * m[15] - m[8] * m[7] * m[14] - m[12] * m[6] * m[11] + m[12] * m[7] * m[10];
				inv[8] = m[4] * m[9] * m[15] - m[4] * m[11] * m[13] - m[8] * m[5] * m[15] + m[8] * m[7] * m[13] + m[12] * m[5] * m[11] - m[12] * m[7] * m[9];
				inv[12] = -m[4] * m[9] * m[14] + m[4] * m[10] * m[13] + m[8] * m[5] * m[14] - m[8] * m[6] * m[13] - m[12] * m[5] * m[10] + m[12] * m[6] * m[9];
				inv[1] = -m[1] * m[10] * m[15] + m[1] * m[11] * m[14] + m[9] * m[2] * m[15] - m[9] * m[3] * m[14] - m[13] * m[2] * m[11] + m[13] * m[3] * m[10];
				inv[5] = m[0] * m[10] * m[15] - m[0] * m[11] * m[14] - m[8] * m[2] * m[15] + m[8] * m[3] * m[14] + m[12] * m[2] * m[11] - m[12] * m[3] * m[10];
				inv[9] = -m[0] * m[9] * m[15] + m[0] * m[11] * m[13] + m[8] * m[1] * m[15] - m[8] * m[3] * m[13] - m[12] * m[1] * m[11] + m[12] * m[3] * m[9];
				inv[13] = m[0] * m[9] * m[14] - m[0] * m[10] * m[13] - m[8] * m[1] * m[14] + m[8] * m[2] * m[13] + m[12] * m[1] * m[10] - m[12] * m[2] * m[9];
				inv[2] = m[1] * m[6] * m[15] - m[1] * m[7] * m[14] - m[5] * m[2] * m[15] + m[5] * m[3] * m[14] + m[13] * m[2] * m[7] - m[13] * m[3] * m[6];
				inv[6] = -m[0] * m[6] * m[15] + m[0] * m[7] * m[14] + m[4] * m[2] * m[15] - m[4] * m[3] * m[14] - m[12] * m[2] * m[7] + m[12] * m[3] * m[6];
				inv[10] = m[0] * m[5] * m[15] - m[0] * m[7] * m[13] - m[4] * m[1] * m[15] + m[4] * m[3] * m[13] + m[12] * m[1] * m[7] - m[12] * m[3] * m[5];
				inv[14] = -m[0] * m[5] * m[14] + m[0] * m[6] * m[13] + m[4] * m[1] * m[14] - m[4] * m[2] * m[13] - m[12] * m[1] * m[6] + m[12] * m[2] * m[5];
				inv[3] = -m[1] * m[6] * m[11] + m[1] * m[7] * m[10] + m[5] * m[2] * m[11] - m[5] * m[3] * m[10] - m[9] * m[2] * m[7] + m[9] * m[3] * m[6];
				inv[7] = m[0] * m[6] * m[11] - m[0] * m[7] * m[10] - m[4] * m[2] * m[11] + m[4] * m[3] * m[10] + m[8] * m[2] * m[7] - m[8] * m[3] * m[6];
				inv[11] = -m[0] * m[5] * m[11] + m[0] * m[7] * m[9] + m[4] * m[1] * m[11] - m[4] * m[3] * m[9] - m[8] * m[1] * m[7] + m[8] * m[3] * m[5];
				inv[15] = m[0] * m[5] * m[10] - m[0] * m[6] * m[9] - m[4] * m[1] * m[10] + m[4] * m[2] * m[9] + m[8] * m[1] * m[6] - m[8] * m[2] * m[5];
				float det = m[0] * inv[0] + m[1] * inv[4] + m[2] * inv[8] + m[3] * inv[12];
				if (det == 0f) {
					return zero;
				}
				Matrix4x4 r = new Matrix4x4();
				for (int i = 0; i < 16; i++) {
					r[i] = inv[i] / det;
				}
				return r;
			}
		}

		public static Matrix4x4 TRS(Vector3 _pos, Quaternion _q, Vector3 _s) {
			Vector3 xa = _q * new Vector3(_s.x, 0f, 0f), ya = _q * new Vector3(0f, _s.y, 0f), za = _q * new Vector3(0f, 0f, _s.z);
			Matrix4x4 m = identity;
			m.SetColumn(0, new Vector4(xa.x, xa.y, xa.z, 0f));
			m.SetColumn(1, new Vector4(ya.x, ya.y, ya.z, 0f));
			m.SetColumn(2, new Vector4(za.x, za.y, za.z, 0f));
			m.SetColumn(3, new Vector4(_pos.x, _pos.y, _pos.z, 1f));
			return m;
		}

		public static Matrix4x4 Scale(Vector3 _s) {
			Matrix4x4 m = identity;
			m.m00 = _s.x; m.m11 = _s.y; m.m22 = _s.z;
			return m;
		}

		public static Matrix4x4 Perspective(float _fov, float _aspect, float _near, float _far) {
			float f = 1f / (float)Math.Tan(_fov * Mathf.Deg2Rad * 0.5f);
			Matrix4x4 m = new Matrix4x4();
			m.m00 = f / _aspect;
			m.m11 = f;
			m.m22 = -(_far + _near) / (_far - _near);
			m.m23 = -2f * _far * _near / (_far - _near);
			m.m32 = -1f;
			return m;
		}

		public static Matrix4x4 Ortho(float _left, float _right, float _bottom, float _top, float _near, float _far) {
			Matrix4x4 m = identity;
			m.m00 = 2f / (_right - _left);
			m.m11 = 2f / (_top - _bottom);
			m.m22 = -2f / (_far - _near);
			m.m03 = -(_right + _left) / (_right - _left);
			m.m13 = -(_top + _bottom) / (_top - _bottom);
			m.m23 = -(_far + _near) / (_far - _near);
			return m;
		}

		public static Matrix4x4 operator *(Matrix4x4 _a, Matrix4x4 _b) {
			Matrix4x4 r = new Matrix4x4();
			for (int row = 0; row < 4; row++) {
				for (int col = 0; col < 4; col++) {
					r[row, col] = _a[row, 0] * _b[0, col] + _a[row, 1] * _b[1, col] + _a[row, 2] * _b[2, col] + _a[row, 3] * _b[3, col];
				}
			}
			return r;
		}

		public static Vector4 operator *(Matrix4x4 _m, Vector4 _v) {
			return new Vector4(
				_m.m00 * _v.x + _m.m01 * _v.y + _m.m02 * _v.z + _m.m03 * _v.w,
				_m.m10 * _v.x + _m.m11 * _v.y + _m.m12 * _v.z + _m.m13 * _v.w,
				_m.m20 * _v.x + _m.m21 * _v.y + _m.m22 * _v.z + _m.m23 * _v.w,
				_m.m30 * _v.x + _m.m31 * _v.y + _m.m32 * _v.z + _m.m33 * _v.w);
		}
	}
}
