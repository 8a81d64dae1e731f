// Stand-in for Xamarin.Forms' Color: red, green, blue and alpha from 0 to 1, compared by value; Default (no colour
// given: every part -1); the named colours the app and its XAML use, with their web-colour values; written in XAML
// as a name or "#RGB", "#ARGB", "#RRGGBB", "#AARRGGBB".
using System;
using System.Globalization;
using System.Reflection;

namespace Xamarin.Forms
{
    [TypeConverter(typeof(ColorTypeConverter))]
    public readonly struct Color : IEquatable<Color>
    {
        public Color(double r, double g, double b) : this(r, g, b, 1)
        {
        }

        /// <summary>
        /// Each part is kept as given, even outside 0 to 1, whereas Xamarin.Forms clamps each part
        /// to that range.
        /// </summary>
        public Color(double r, double g, double b, double a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public double R { get; }

        public double G { get; }

        public double B { get; }

        public double A { get; }

        public bool IsDefault => R < 0 && G < 0 && B < 0 && A < 0;

        public static Color Default { get; } = new Color(-1, -1, -1, -1);

        public static Color Transparent { get; } = new Color(1, 1, 1, 0);

        public static Color Black { get; } = FromRgb(0x00, 0x00, 0x00);

        public static Color White { get; } = FromRgb(0xFF, 0xFF, 0xFF);

        public static Color Gray { get; } = FromRgb(0x80, 0x80, 0x80);

        public static Color LightGray { get; } = FromRgb(0xD3, 0xD3, 0xD3);

        public static Color DarkGray { get; } = FromRgb(0xA9, 0xA9, 0xA9);

        public static Color Beige { get; } = FromRgb(0xF5, 0xF5, 0xDC);

        public static Color Red { get; } = FromRgb(0xFF, 0x00, 0x00);

        public static Color DarkRed { get; } = FromRgb(0x8B, 0x00, 0x00);

        public static Color Green { get; } = FromRgb(0x00, 0x80, 0x00);

        public static Color DarkGreen { get; } = FromRgb(0x00, 0x64, 0x00);

        public static Color Blue { get; } = FromRgb(0x00, 0x00, 0xFF);

        public static Color Yellow { get; } = FromRgb(0xFF, 0xFF, 0x00);

        public static Color Orange { get; } = FromRgb(0xFF, 0xA5, 0x00);

        /// <summary>A colour written "#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB".</summary>
        public static Color FromHex(string hex)
        {
            var digits = hex.Trim().TrimStart('#');
            if (digits.Length == 3 || digits.Length == 4)
            {
                digits = string.Concat(Array.ConvertAll(digits.ToCharArray(), c => new string(c, 2)));
            }
            // A digit that is not hex throws here, and a length other than 3, 4, 6 or 8 is still
            // read as one number, so "#12345" gives an opaque colour; Xamarin.Forms reads a
            // non-hex digit as 0 and returns Color.Default for other lengths.
            var value = Convert.ToUInt32(digits, 16);
            var alpha = digits.Length == 8 ? (value >> 24) / 255.0 : 1;
            return new Color(((value >> 16) & 0xFF) / 255.0, ((value >> 8) & 0xFF) / 255.0, (value & 0xFF) / 255.0, alpha);
        }

        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);

        public static Color FromRgb(double r, double g, double b) => new Color(r, g, b, 1);

        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

        public static Color FromRgba(double r, double g, double b, double a) => new Color(r, g, b, a);

        public Color MultiplyAlpha(double alpha) => new Color(R, G, B, A * alpha);

        public string ToHex()
        {
            string Part(double part) => ((int)Math.Round(part * 255)).ToString("X2", CultureInfo.InvariantCulture);
            return "#" + Part(A) + Part(R) + Part(G) + Part(B);
        }

        /// <summary>The named colour ("White"), or null when there is none of that name.</summary>
        internal static Color? Named(string name)
        {
            var property = typeof(Color).GetProperty(name.Trim(), BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            return property?.PropertyType == typeof(Color) ? (Color)property.GetValue(null) : (Color?)null;
        }

        public bool Equals(Color other) => R == other.R && G == other.G && B == other.B && A == other.A;

        public override bool Equals(object obj) => obj is Color other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(R, G, B, A);

        public static bool operator ==(Color left, Color right) => left.Equals(right);

        public static bool operator !=(Color left, Color right) => !left.Equals(right);

        public override string ToString() => $"[Color: A={A}, R={R}, G={G}, B={B}]";
    }

    public sealed class ColorTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var text = value?.Trim() ?? throw new InvalidOperationException("Cannot convert null into a Color");
            if (text.StartsWith("#"))
            {
                return Color.FromHex(text);
            }
            return Color.Named(text.StartsWith("Color.") ? text.Substring(6) : text)
                ?? throw new InvalidOperationException($"Cannot convert \"{value}\" into a Color");
        }
    }
}
