// Stand-in for XNA's math types (Microsoft.Xna.Framework): the members this project calls,
// computed for real. Row vectors, right-handed, as XNA: v' = v * M.
using System;

namespace Microsoft.Xna.Framework
{
    public static class MathHelper
    {
        public const float PiOver2 = (float)(Math.PI / 2);
        public const float PiOver4 = (float)(Math.PI / 4);
    }

    public struct Point
    {
        public int X, Y;
        public Point(int x, int y) { X = x; Y = y; }
    }

    public struct Rectangle
    {
        public int X, Y, Width, Height;
        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
        public int Left { get { return X; } }
        public int Right { get { return X + Width; } }
        public int Top { get { return Y; } }
        public int Bottom { get { return Y + Height; } }
        public bool Contains(Point p) { return p.X >= X && p.X < Right && p.Y >= Y && p.Y < Bottom; }
    }

    public struct Vector2
    {
        public float X, Y;
        public Vector2(float x, float y) { X = x; Y = y; }
        public static Vector2 Zero { get { return new Vector2(); } }
    }

    public struct Vector3 : IEquatable<Vector3>
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 Zero { get { return new Vector3(); } }
        public static Vector3 Up { get { return new Vector3(0, 1, 0); } }
        public static Vector3 Right { get { return new Vector3(1, 0, 0); } }
        public static Vector3 Backward { get { return new Vector3(0, 0, 1); } }

        public float Length() { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); }
        public void Normalize() { this = Normalize(this); }
        /// <summary>
        /// A zero vector comes back unchanged here, whereas XNA divides by the zero length and
        /// gives NaN components.
        /// </summary>
        public static Vector3 Normalize(Vector3 v) { float l = v.Length(); return l == 0 ? v : v * (1 / l); }
        public static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }
        public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X); }
        public static float Distance(Vector3 a, Vector3 b) { return (a - b).Length(); }
        public static void Multiply(ref Vector3 v, float s, out Vector3 result) { result = v * s; }

        public static Vector3 Transform(Vector3 v, Matrix m)
        {
            return new Vector3(
                v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41,
                v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42,
                v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43);
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator -(Vector3 v) { return new Vector3(-v.X, -v.Y, -v.Z); }
        public static Vector3 operator *(Vector3 v, float s) { return new Vector3(v.X * s, v.Y * s, v.Z * s); }
        public bool Equals(Vector3 o) { return X == o.X && Y == o.Y && Z == o.Z; }
        public override bool Equals(object obj) { return obj is Vector3 && Equals((Vector3)obj); }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() * 7 ^ Z.GetHashCode() * 13; }
    }

    public struct Vector4 : IEquatable<Vector4>
    {
        public float X, Y, Z, W;
        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        public bool Equals(Vector4 o) { return X == o.X && Y == o.Y && Z == o.Z && W == o.W; }
        public override bool Equals(object obj) { return obj is Vector4 && Equals((Vector4)obj); }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() * 7 ^ Z.GetHashCode() * 13 ^ W.GetHashCode() * 17; }
    }

    public struct Matrix : IEquatable<Matrix>
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
            float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14;
            M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34;
            M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        public static Matrix Identity { get { return new Matrix(1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1); } }

        public static Matrix CreateTranslation(Vector3 p)
        {
            Matrix m = Identity;
            m.M41 = p.X; m.M42 = p.Y; m.M43 = p.Z;
            return m;
        }

        public static Matrix CreateRotationX(float a)
        {
            float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
            return new Matrix(1, 0, 0, 0, 0, c, s, 0, 0, -s, c, 0, 0, 0, 0, 1);
        }

        public static Matrix CreateRotationY(float a)
        {
            float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
            return new Matrix(c, 0, -s, 0, 0, 1, 0, 0, s, 0, c, 0, 0, 0, 0, 1);
        }

        public static Matrix CreateRotationZ(float a)
        {
            float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
            return new Matrix(c, s, 0, 0, -s, c, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
        }

        /// <summary>
        /// The camera looks down its -Z axis, from position towards target.
        /// </summary>
        public static Matrix CreateLookAt(Vector3 position, Vector3 target, Vector3 up)
        {
            Vector3 z = Vector3.Normalize(position - target);
            Vector3 x = Vector3.Normalize(Vector3.Cross(up, z));
            Vector3 y = Vector3.Cross(z, x);
            return new Matrix(x.X, y.X, z.X, 0, x.Y, y.Y, z.Y, 0, x.Z, y.Z, z.Z, 0,
                -Vector3.Dot(x, position), -Vector3.Dot(y, position), -Vector3.Dot(z, position), 1);
        }

        /// <summary>
        /// Width and height are those of the view volume at the near plane; depth maps to 0..1.
        /// </summary>
        public static Matrix CreatePerspective(float width, float height, float near, float far)
        {
            return new Matrix(2 * near / width, 0, 0, 0, 0, 2 * near / height, 0, 0,
                0, 0, far / (near - far), -1, 0, 0, near * far / (near - far), 0);
        }

        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float near, float far)
        {
            float height = 2 * near * (float)Math.Tan(fieldOfView / 2);
            return CreatePerspective(height * aspectRatio, height, near, far);
        }

        public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float near, float far)
        {
            return new Matrix(2 / (right - left), 0, 0, 0, 0, 2 / (top - bottom), 0, 0, 0, 0, 1 / (near - far), 0,
                (left + right) / (left - right), (top + bottom) / (bottom - top), near / (near - far), 1);
        }

        public static Matrix Invert(Matrix m)
        {
            float[] a = m.ToArray(), inv = new float[16];
            // Cofactor expansion: each entry of the adjugate, divided by the determinant.
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    float[] minor = new float[9];
                    int k = 0;
                    for (int r = 0; r < 4; r++)
                        for (int c = 0; c < 4; c++)
                            if (r != i && c != j) minor[k++] = a[r * 4 + c];
                    float det3 = minor[0] * (minor[4] * minor[8] - minor[5] * minor[7])
                        - minor[1] * (minor[3] * minor[8] - minor[5] * minor[6])
                        + minor[2] * (minor[3] * minor[7] - minor[4] * minor[6]);
                    inv[j * 4 + i] = ((i + j) % 2 == 0 ? 1 : -1) * det3;
                }
            float det = a[0] * inv[0] + a[1] * inv[4] + a[2] * inv[8] + a[3] * inv[12];
            for (int i = 0; i < 16; i++) inv[i] /= det;
            return FromArray(inv);
        }

        public static Matrix operator *(Matrix x, Matrix y)
        {
            float[] a = x.ToArray(), b = y.ToArray(), r = new float[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += a[i * 4 + k] * b[k * 4 + j];
            return FromArray(r);
        }

        float[] ToArray()
        {
            return new float[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
        }

        static Matrix FromArray(float[] r)
        {
            return new Matrix(r[0], r[1], r[2], r[3], r[4], r[5], r[6], r[7], r[8], r[9], r[10], r[11], r[12], r[13], r[14], r[15]);
        }

        public bool Equals(Matrix o)
        {
            float[] a = ToArray(), b = o.ToArray();
            for (int i = 0; i < 16; i++) if (a[i] != b[i]) return false;
            return true;
        }
        public override bool Equals(object obj) { return obj is Matrix && Equals((Matrix)obj); }
        public override int GetHashCode() { return M11.GetHashCode() ^ M22.GetHashCode() * 7 ^ M33.GetHashCode() * 13 ^ M41.GetHashCode() * 17; }
    }

    public struct BoundingSphere
    {
        public Vector3 Center;
        public float Radius;
        public BoundingSphere(Vector3 center, float radius) { Center = center; Radius = radius; }

        public static BoundingSphere CreateFromBoundingBox(BoundingBox box)
        {
            Vector3 center = (box.Min + box.Max) * 0.5f;
            return new BoundingSphere(center, Vector3.Distance(center, box.Max));
        }
    }

    public struct BoundingBox
    {
        public Vector3 Min, Max;
        public BoundingBox(Vector3 min, Vector3 max) { Min = min; Max = max; }

        public static BoundingBox CreateFromSphere(BoundingSphere s)
        {
            Vector3 r = new Vector3(s.Radius, s.Radius, s.Radius);
            return new BoundingBox(s.Center - r, s.Center + r);
        }
    }

    /// <summary>
    /// The view volume of a view-projection matrix; nothing here tests against it, so it holds the
    /// matrix only.
    /// </summary>
    public class BoundingFrustum
    {
        public BoundingFrustum(Matrix value) { Matrix = value; }
        public Matrix Matrix { get; set; }
    }
}
