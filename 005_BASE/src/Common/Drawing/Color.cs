/*
 * Holds an immutable ARGB colour that can only be built through FromArgb, which checks that each
 * component lies in 0 to 255 before narrowing it to a byte. Equality, hashing and the packed int
 * all come from ToArgb, so two instances with the same four components are equal and hash alike.
 */
using System;
using System.Globalization;

namespace Daldevel.Drawing
{
    // An ARGB colour (a class: callers use null for "no colour").
    public sealed class Color : IEquatable<Color>
    {
        private Color(byte a, byte r, byte g, byte b)
        {
            this.A = a;
            this.R = r;
            this.G = g;
            this.B = b;
        }

        public byte A { get; }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        public static Color FromArgb(int red, int green, int blue)
        {
            // Opaque by default: alpha is 255.
            return FromArgb(255, red, green, blue);
        }

        public static Color FromArgb(int alpha, int red, int green, int blue)
        {
            return new Color(Check(alpha, nameof(alpha)), Check(red, nameof(red)), Check(green, nameof(green)), Check(blue, nameof(blue)));
        }

        public int ToArgb()
        {
            // Packs as 0xAARRGGBB. An alpha of 128 or more sets the sign bit, so opaque black
            // (255, 0, 0, 0) gives -16777216.
            return (this.A << 24) | (this.R << 16) | (this.G << 8) | this.B;
        }

        public bool Equals(Color other)
        {
            // The packing keeps all 32 bits, so equal packed values mean equal components.
            return other != null && this.ToArgb() == other.ToArgb();
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as Color);
        }

        public override int GetHashCode()
        {
            return this.ToArgb();
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "Color [A={0}, R={1}, G={2}, B={3}]", this.A, this.R, this.G, this.B);
        }

        private static byte Check(int value, string name)
        {
            if (value < 0 || value > 255)
            {
                throw new ArgumentOutOfRangeException(name, value, "A colour component is between 0 and 255.");
            }

            return (byte)value;
        }
    }
}
