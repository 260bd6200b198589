// Stand-in for the XNA Framework 3.1 math types (Microsoft.Xna.Framework). XNA is not served
// and does not run here; these types do the real math, on System.Numerics where it fits.
using System;
using SN = System.Numerics;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Plain value types for game maths: MathHelper holds scalar helpers, and Point, Rectangle,
    /// Vector2, Vector3, Vector4 and Matrix are mutable structs with public fields. Vector2 does
    /// all of its own arithmetic, but Vector3, Vector4 and Matrix hand cross products, transforms,
    /// rotations, scales, projections, look-at, inversion and matrix products to System.Numerics.
    /// They do this by copying their fields one for one into the System.Numerics types through
    /// ToNumerics and reading the result back through From, so the row and column layout stays the
    /// same both ways. SmoothStep clamps the amount to [0, 1] and then eases it with t·t·(3 − 2t)
    /// before interpolating. Vector3.SmoothStep applies the same easing to each component. Equality
    /// compares fields exactly, with no tolerance.
    /// </summary>
    public enum PlayerIndex { One = 0, Two = 1, Three = 2, Four = 3 }

    public static class MathHelper
    {
        public const float Pi = (float)Math.PI;
        public const float TwoPi = (float)(Math.PI * 2);
        public const float PiOver2 = (float)(Math.PI / 2);
        public const float PiOver4 = (float)(Math.PI / 4);

        public static float ToRadians(float degrees) { return (float)(degrees * Math.PI / 180.0); }
        public static float ToDegrees(float radians) { return (float)(radians * 180.0 / Math.PI); }
        public static float Clamp(float value, float min, float max) { return value < min ? min : (value > max ? max : value); }
        public static float Lerp(float value1, float value2, float amount) { return value1 + (value2 - value1) * amount; }
        public static float Max(float value1, float value2) { return Math.Max(value1, value2); }
        public static float SmoothStep(float value1, float value2, float amount)
        {
            float t = Clamp(amount, 0, 1);
            return Lerp(value1, value2, t * t * (3 - 2 * t));
        }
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
        public static Rectangle Empty { get { return new Rectangle(); } }
        public static bool operator ==(Rectangle a, Rectangle b) { return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(Rectangle a, Rectangle b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Rectangle && this == (Rectangle)obj; }
        public override int GetHashCode() { return X ^ (Y << 8) ^ (Width << 16) ^ (Height << 24); }
        public override string ToString() { return "{X:" + X + " Y:" + Y + " Width:" + Width + " Height:" + Height + "}"; }
    }

    public struct Vector2
    {
        public float X, Y;
        public Vector2(float x, float y) { X = x; Y = y; }
        public static Vector2 Zero { get { return new Vector2(); } }
        public float Length() { return (float)Math.Sqrt(X * X + Y * Y); }
        public void Normalize() { float l = Length(); X /= l; Y /= l; }
        public static Vector2 Normalize(Vector2 v) { v.Normalize(); return v; }
        public static Vector2 Transform(Vector2 v, Matrix m)
        {
            return new Vector2(v.X * m.M11 + v.Y * m.M21 + m.M41, v.X * m.M12 + v.Y * m.M22 + m.M42);
        }
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static Vector2 operator *(Vector2 a, float s) { return new Vector2(a.X * s, a.Y * s); }
        public static Vector2 operator /(Vector2 a, float s) { return new Vector2(a.X / s, a.Y / s); }
        public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Vector2 && this == (Vector2)obj; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode(); }
        public override string ToString() { return "{X:" + X + " Y:" + Y + "}"; }
    }

    public struct Vector3
    {
        public float X, Y, Z;
        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
        public static Vector3 Zero { get { return new Vector3(); } }
        public static Vector3 One { get { return new Vector3(1, 1, 1); } }
        public static Vector3 Up { get { return new Vector3(0, 1, 0); } }

        internal SN.Vector3 ToNumerics() { return new SN.Vector3(X, Y, Z); }
        internal static Vector3 From(SN.Vector3 v) { return new Vector3(v.X, v.Y, v.Z); }

        public float Length() { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); }
        public void Normalize() { float l = Length(); X /= l; Y /= l; Z /= l; }
        public static Vector3 Normalize(Vector3 v) { v.Normalize(); return v; }
        public static Vector3 Cross(Vector3 a, Vector3 b) { return From(SN.Vector3.Cross(a.ToNumerics(), b.ToNumerics())); }
        public static Vector3 SmoothStep(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(MathHelper.SmoothStep(a.X, b.X, t), MathHelper.SmoothStep(a.Y, b.Y, t), MathHelper.SmoothStep(a.Z, b.Z, t));
        }
        public static Vector3 Transform(Vector3 v, Matrix m) { return From(SN.Vector3.Transform(v.ToNumerics(), m.ToNumerics())); }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static Vector3 operator *(Vector3 a, float s) { return new Vector3(a.X * s, a.Y * s, a.Z * s); }
        public static Vector3 operator /(Vector3 a, float s) { return new Vector3(a.X / s, a.Y / s, a.Z / s); }
        public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Vector3 && this == (Vector3)obj; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode(); }
        public override string ToString() { return "{X:" + X + " Y:" + Y + " Z:" + Z + "}"; }
    }

    public struct Vector4
    {
        public float X, Y, Z, W;
        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }
        public static Vector4 Transform(Vector4 v, Matrix m)
        {
            SN.Vector4 r = SN.Vector4.Transform(new SN.Vector4(v.X, v.Y, v.Z, v.W), m.ToNumerics());
            return new Vector4(r.X, r.Y, r.Z, r.W);
        }
    }

    /// <summary>Row-vector, right-handed matrix as in XNA.</summary>
    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
            float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
        {
            M11 = m11; M12 = m12; M13 = m13; M14 = m14; M21 = m21; M22 = m22; M23 = m23; M24 = m24;
            M31 = m31; M32 = m32; M33 = m33; M34 = m34; M41 = m41; M42 = m42; M43 = m43; M44 = m44;
        }

        internal SN.Matrix4x4 ToNumerics()
        {
            return new SN.Matrix4x4(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
        }

        internal static Matrix From(SN.Matrix4x4 m)
        {
            return new Matrix(m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24, m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44);
        }

        public static Matrix Identity { get { return From(SN.Matrix4x4.Identity); } }
        public Vector3 Translation
        {
            get { return new Vector3(M41, M42, M43); }
            set { M41 = value.X; M42 = value.Y; M43 = value.Z; }
        }

        public static Matrix CreateRotationX(float radians) { return From(SN.Matrix4x4.CreateRotationX(radians)); }
        public static Matrix CreateRotationY(float radians) { return From(SN.Matrix4x4.CreateRotationY(radians)); }
        public static Matrix CreateRotationZ(float radians) { return From(SN.Matrix4x4.CreateRotationZ(radians)); }
        public static Matrix CreateScale(float scale) { return From(SN.Matrix4x4.CreateScale(scale)); }
        public static Matrix CreateScale(float x, float y, float z) { return From(SN.Matrix4x4.CreateScale(x, y, z)); }
        public static Matrix CreateTranslation(float x, float y, float z) { return From(SN.Matrix4x4.CreateTranslation(x, y, z)); }
        public static Matrix CreateTranslation(Vector3 position) { return From(SN.Matrix4x4.CreateTranslation(position.ToNumerics())); }
        public static Matrix CreateLookAt(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            return From(SN.Matrix4x4.CreateLookAt(cameraPosition.ToNumerics(), cameraTarget.ToNumerics(), cameraUpVector.ToNumerics()));
        }
        public static Matrix CreatePerspectiveFieldOfView(float fieldOfView, float aspectRatio, float nearPlaneDistance, float farPlaneDistance)
        {
            return From(SN.Matrix4x4.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, nearPlaneDistance, farPlaneDistance));
        }
        public static Matrix CreatePerspective(float width, float height, float nearPlaneDistance, float farPlaneDistance)
        {
            return From(SN.Matrix4x4.CreatePerspective(width, height, nearPlaneDistance, farPlaneDistance));
        }
        public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane)
        {
            return From(SN.Matrix4x4.CreateOrthographicOffCenter(left, right, bottom, top, zNearPlane, zFarPlane));
        }
        public static Matrix Invert(Matrix matrix)
        {
            SN.Matrix4x4 r;
            SN.Matrix4x4.Invert(matrix.ToNumerics(), out r);
            return From(r);
        }
        public static Matrix operator *(Matrix a, Matrix b) { return From(a.ToNumerics() * b.ToNumerics()); }
        public static bool operator ==(Matrix a, Matrix b) { return a.ToNumerics() == b.ToNumerics(); }
        public static bool operator !=(Matrix a, Matrix b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Matrix && this == (Matrix)obj; }
        public override int GetHashCode() { return ToNumerics().GetHashCode(); }
    }
}
