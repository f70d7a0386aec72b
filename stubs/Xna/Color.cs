// Stand-in for XNA's Color (Microsoft.Xna.Framework.Graphics in XNA 1.0/2.0): four bytes, R G B A.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public struct Color : IEquatable<Color>
    {
        /// <summary>
        /// These are plain fields with no PackedValue, unlike XNA, whose Color packs the four bytes
        /// into a uint behind its R, G, B, A and PackedValue properties.
        /// </summary>
        public byte R, G, B, A;

        public Color(int r, int g, int b) : this(r, g, b, 255) { }

        public Color(int r, int g, int b, int a)
        {
            R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a);
        }

        public Color(Vector4 v) : this(ToByte(v.X), ToByte(v.Y), ToByte(v.Z), ToByte(v.W)) { }

        static byte Clamp(int v) { return (byte)Math.Max(0, Math.Min(255, v)); }
        static int ToByte(float v) { return (int)Math.Round(v * 255); }

        public Vector4 ToVector4() { return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f); }

        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Gray { get { return new Color(128, 128, 128); } }
        public static Color CornflowerBlue { get { return new Color(100, 149, 237); } }

        public bool Equals(Color o) { return R == o.R && G == o.G && B == o.B && A == o.A; }
        public override bool Equals(object obj) { return obj is Color && Equals((Color)obj); }
        public override int GetHashCode() { return R | G << 8 | B << 16 | A << 24; }
        public override string ToString() { return string.Format("{{R:{0} G:{1} B:{2} A:{3}}}", R, G, B, A); }
    }
}
