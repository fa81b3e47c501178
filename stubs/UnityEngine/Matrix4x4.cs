// Part of the Unity stand-in: UnityEngine.Matrix4x4, a 4x4 float matrix (mRC = row R, column C; column vectors).
using System;
using System.Globalization;
using System.Text;

namespace UnityEngine
{
    [Serializable]
    public struct Matrix4x4
    {
        public float m00, m10, m20, m30;
        public float m01, m11, m21, m31;
        public float m02, m12, m22, m32;
        public float m03, m13, m23, m33;

        public float this[int row, int column]
        {
            get { return this[row + column * 4]; }
            set { this[row + column * 4] = value; }
        }

        // Column-major index: 0..3 is column 0.
        public float this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0: return m00; case 1: return m10; case 2: return m20; case 3: return m30;
                    case 4: return m01; case 5: return m11; case 6: return m21; case 7: return m31;
                    case 8: return m02; case 9: return m12; case 10: return m22; case 11: return m32;
                    case 12: return m03; case 13: return m13; case 14: return m23; case 15: return m33;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
            set
            {
                switch (index)
                {
                    case 0: m00 = value; break; case 1: m10 = value; break; case 2: m20 = value; break; case 3: m30 = value; break;
                    case 4: m01 = value; break; case 5: m11 = value; break; case 6: m21 = value; break; case 7: m31 = value; break;
                    case 8: m02 = value; break; case 9: m12 = value; break; case 10: m22 = value; break; case 11: m32 = value; break;
                    case 12: m03 = value; break; case 13: m13 = value; break; case 14: m23 = value; break; case 15: m33 = value; break;
                    default: throw new IndexOutOfRangeException("Invalid matrix index!");
                }
            }
        }

        public static Matrix4x4 zero => new Matrix4x4();
        public static Matrix4x4 identity => Scale(Vector3.one);

        public Vector4 GetColumn(int i) => new Vector4(this[0, i], this[1, i], this[2, i], this[3, i]);
        public Vector4 GetRow(int i) => new Vector4(this[i, 0], this[i, 1], this[i, 2], this[i, 3]);
        public void SetColumn(int i, Vector4 v) { this[0, i] = v.x; this[1, i] = v.y; this[2, i] = v.z; this[3, i] = v.w; }
        public void SetRow(int i, Vector4 v) { this[i, 0] = v.x; this[i, 1] = v.y; this[i, 2] = v.z; this[i, 3] = v.w; }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            Matrix4x4 r = new Matrix4x4();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    r[i, j] = a[i, 0] * b[0, j] + a[i, 1] * b[1, j] + a[i, 2] * b[2, j] + a[i, 3] * b[3, j];
            return r;
        }

        public static Vector4 operator *(Matrix4x4 m, Vector4 v) =>
            new Vector4(Vector4.Dot(m.GetRow(0), v), Vector4.Dot(m.GetRow(1), v), Vector4.Dot(m.GetRow(2), v), Vector4.Dot(m.GetRow(3), v));

        /// <summary>
        /// Compares all sixteen entries exactly, whereas Unity's == compares the four columns with
        /// Vector4's ==, which allows a small tolerance, so matrices that differ only by rounding
        /// are unequal here but equal in Unity.
        /// </summary>
        public static bool operator ==(Matrix4x4 a, Matrix4x4 b)
        {
            for (int i = 0; i < 16; i++) if (a[i] != b[i]) return false;
            return true;
        }

        public static bool operator !=(Matrix4x4 a, Matrix4x4 b) => !(a == b);

        // Full transform of a point, with the perspective divide.
        public Vector3 MultiplyPoint(Vector3 p)
        {
            Vector4 r = this * new Vector4(p.x, p.y, p.z, 1f);
            // A resulting w of zero is treated as 1 here, so the point comes back undivided,
            // whereas Unity divides by w unconditionally and gives infinite or NaN components.
            float w = r.w == 0f ? 1f : 1f / r.w;
            return new Vector3(r.x * w, r.y * w, r.z * w);
        }

        public Vector3 MultiplyPoint3x4(Vector3 p) => MultiplyVector(p) + new Vector3(m03, m13, m23);

        public Vector3 MultiplyVector(Vector3 v) => new Vector3(
            m00 * v.x + m01 * v.y + m02 * v.z,
            m10 * v.x + m11 * v.y + m12 * v.z,
            m20 * v.x + m21 * v.y + m22 * v.z);

        public Matrix4x4 transpose
        {
            get
            {
                Matrix4x4 r = new Matrix4x4();
                for (int i = 0; i < 4; i++) r.SetRow(i, GetColumn(i));
                return r;
            }
        }

        // A singular matrix gives the zero matrix.
        public Matrix4x4 inverse
        {
            get
            {
                double[] inv = new double[16];
                if (Invert(inv) == 0.0) return zero;
                Matrix4x4 m = new Matrix4x4();
                for (int r = 0; r < 4; r++)
                    for (int c = 0; c < 4; c++)
                        m[r, c] = (float)inv[r * 4 + c];
                return m;
            }
        }

        public float determinant => (float)Invert(null);

        // Gauss-Jordan elimination with partial pivoting in double precision (row-major working copies).
        // Returns the determinant; fills inv (if given) with the inverse when the matrix is not singular.
        private double Invert(double[] inv)
        {
            double[] a = new double[16], b = new double[16];
            for (int r = 0; r < 4; r++)
                for (int c = 0; c < 4; c++) { a[r * 4 + c] = this[r, c]; b[r * 4 + c] = r == c ? 1.0 : 0.0; }
            double det = 1.0;
            for (int col = 0; col < 4; col++)
            {
                int p = col;
                for (int r = col + 1; r < 4; r++) if (Math.Abs(a[r * 4 + col]) > Math.Abs(a[p * 4 + col])) p = r;
                double pv = a[p * 4 + col];
                if (pv == 0.0) return 0.0;
                if (p != col)
                {
                    det = -det;
                    for (int c = 0; c < 4; c++)
                    {
                        (a[p * 4 + c], a[col * 4 + c]) = (a[col * 4 + c], a[p * 4 + c]);
                        (b[p * 4 + c], b[col * 4 + c]) = (b[col * 4 + c], b[p * 4 + c]);
                    }
                }
                det *= pv;
                for (int c = 0; c < 4; c++) { a[col * 4 + c] /= pv; b[col * 4 + c] /= pv; }
                for (int r = 0; r < 4; r++)
                {
                    double f = a[r * 4 + col];
                    if (r == col || f == 0.0) continue;
                    for (int c = 0; c < 4; c++) { a[r * 4 + c] -= f * a[col * 4 + c]; b[r * 4 + c] -= f * b[col * 4 + c]; }
                }
            }
            if (inv != null) Array.Copy(b, inv, 16);
            return det;
        }

        public static Matrix4x4 Translate(Vector3 v) => TRS(v, Quaternion.identity, Vector3.one);

        public static Matrix4x4 Scale(Vector3 v)
        {
            Matrix4x4 m = new Matrix4x4();
            m.m00 = v.x; m.m11 = v.y; m.m22 = v.z; m.m33 = 1f;
            return m;
        }

        // Translation * Rotation * Scale: columns are the rotated axes times the scale, column 3 the position.
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Matrix4x4 m = new Matrix4x4();
            m.SetColumn(0, q * new Vector3(s.x, 0f, 0f));
            m.SetColumn(1, q * new Vector3(0f, s.y, 0f));
            m.SetColumn(2, q * new Vector3(0f, 0f, s.z));
            m.SetColumn(3, new Vector4(pos.x, pos.y, pos.z, 1f));
            return m;
        }

        public override bool Equals(object other) => other is Matrix4x4 m && this == m;
        public override int GetHashCode() => HashCode.Combine(GetColumn(0), GetColumn(1), GetColumn(2), GetColumn(3));

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < 16; i++)
                sb.Append(this[i / 4, i % 4].ToString("F5", CultureInfo.InvariantCulture)).Append(i % 4 < 3 ? '\t' : '\n');
            return sb.ToString();
        }
    }
}
