// Stand-in for UnityEngine.Matrix4x4 (affine transform matrix, column-vector convention).
namespace UnityEngine
{
    public struct Matrix4x4
    {
        public float m00, m01, m02, m03;
        public float m10, m11, m12, m13;
        public float m20, m21, m22, m23;
        public float m30, m31, m32, m33;

        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1f, m11 = 1f, m22 = 1f, m33 = 1f };

        // Translation * Rotation * Scale.
        public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
        {
            Vector3 c0 = q * new Vector3(s.x, 0f, 0f), c1 = q * new Vector3(0f, s.y, 0f), c2 = q * new Vector3(0f, 0f, s.z);
            return new Matrix4x4
            {
                m00 = c0.x, m10 = c0.y, m20 = c0.z,
                m01 = c1.x, m11 = c1.y, m21 = c1.z,
                m02 = c2.x, m12 = c2.y, m22 = c2.z,
                m03 = pos.x, m13 = pos.y, m23 = pos.z, m33 = 1f
            };
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
        {
            float[,] x = a.ToArray(), y = b.ToArray(), r = new float[4, 4];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++) r[i, j] += x[i, k] * y[k, j];
            return FromArray(r);
        }

        public Vector3 MultiplyPoint3x4(Vector3 p) => new Vector3(
            m00 * p.x + m01 * p.y + m02 * p.z + m03,
            m10 * p.x + m11 * p.y + m12 * p.z + m13,
            m20 * p.x + m21 * p.y + m22 * p.z + m23);

        float[,] ToArray() => new float[4, 4] { { m00, m01, m02, m03 }, { m10, m11, m12, m13 }, { m20, m21, m22, m23 }, { m30, m31, m32, m33 } };
        static Matrix4x4 FromArray(float[,] r) => new Matrix4x4
        {
            m00 = r[0, 0], m01 = r[0, 1], m02 = r[0, 2], m03 = r[0, 3],
            m10 = r[1, 0], m11 = r[1, 1], m12 = r[1, 2], m13 = r[1, 3],
            m20 = r[2, 0], m21 = r[2, 1], m22 = r[2, 2], m23 = r[2, 3],
            m30 = r[3, 0], m31 = r[3, 1], m32 = r[3, 2], m33 = r[3, 3]
        };
    }
}
