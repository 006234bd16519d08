// Stand-in for Corale.Colore (Razer Chroma SDK wrapper): Corale.Colore.Core.Color and the Corale.Colore.Annotations namespace.
using System;

namespace Corale.Colore.Core
{
    /// <summary>A 24-bit RGB colour, stored as 0x00BBGGRR like the Chroma SDK.</summary>
    public struct Color : IEquatable<Color>
    {
        public static readonly Color Black = new Color((byte)0, (byte)0, (byte)0);
        public static readonly Color White = new Color((byte)255, (byte)255, (byte)255);
        public static readonly Color Red = new Color((byte)255, (byte)0, (byte)0);
        public static readonly Color Green = new Color((byte)0, (byte)255, (byte)0);
        public static readonly Color Blue = new Color((byte)0, (byte)0, (byte)255);
        public static readonly Color Yellow = new Color((byte)255, (byte)255, (byte)0);
        public static readonly Color Orange = new Color((byte)255, (byte)165, (byte)0);
        public static readonly Color Purple = new Color((byte)128, (byte)0, (byte)128);

        readonly uint value;

        public Color(byte red, byte green, byte blue) { value = red | ((uint)green << 8) | ((uint)blue << 16); }
        /// <summary>Channels from 0 to 1.</summary>
        public Color(float red, float green, float blue) : this(ToByte(red), ToByte(green), ToByte(blue)) { }
        public Color(double red, double green, double blue) : this(ToByte(red), ToByte(green), ToByte(blue)) { }

        static byte ToByte(double v) { return (byte)Math.Round(Math.Max(0.0, Math.Min(1.0, v)) * 255.0); }

        public byte R { get { return (byte)(value & 0xFF); } }
        public byte G { get { return (byte)((value >> 8) & 0xFF); } }
        public byte B { get { return (byte)((value >> 16) & 0xFF); } }

        public bool Equals(Color other) { return value == other.value; }
        public override bool Equals(object obj) { return obj is Color && Equals((Color)obj); }
        public override int GetHashCode() { return (int)value; }
        public static bool operator ==(Color a, Color b) { return a.value == b.value; }
        public static bool operator !=(Color a, Color b) { return a.value != b.value; }
        public override string ToString() { return string.Format("Color(R={0}, G={1}, B={2})", R, G, B); }
    }
}

namespace Corale.Colore.Annotations
{
    // The game only imports this namespace (code-annotation attributes); none of its types are used.
    internal static class AnnotationsNamespace { }
}
