// Stand-in for Xamarin.Forms' Color: red, green, blue and alpha from 0 to 1, compared by value; the named colours the
// app uses, with their web-colour values.
namespace Xamarin.Forms
{
    public readonly struct Color
    {
        private Color(double r, double g, double b, double a)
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

        public static Color Orange { get; } = FromRgb(0xFF, 0xA5, 0x00);

        public static Color Green { get; } = FromRgb(0x00, 0x80, 0x00);

        public static Color DarkRed { get; } = FromRgb(0x8B, 0x00, 0x00);

        /// <summary>A colour written "#RRGGBB" or "#AARRGGBB".</summary>
        public static Color FromHex(string hex)
        {
            var value = System.Convert.ToUInt32(hex.TrimStart('#'), 16);
            var alpha = hex.TrimStart('#').Length == 8 ? (value >> 24) / 255.0 : 1;
            return new Color(((value >> 16) & 0xFF) / 255.0, ((value >> 8) & 0xFF) / 255.0, (value & 0xFF) / 255.0, alpha);
        }

        private static Color FromRgb(int r, int g, int b) => new Color(r / 255.0, g / 255.0, b / 255.0, 1);

        public override string ToString() => $"[Color: A={A}, R={R}, G={G}, B={B}]";
    }
}
