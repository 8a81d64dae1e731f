// Stand-in for Android.Graphics (Mono.Android) as the app's views draw: colours, points, paints, paths, gradients and a
// canvas. Nothing renders: a path keeps the figure it was given, a paint its settings, and a canvas the paths drawn on
// it with their paints, so what a view drew can be read back.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Android.Graphics
{
    /// <summary>A colour as Android packs it: alpha, red, green, blue in one int.</summary>
    public readonly struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public byte A => (byte)(_argb >> 24);

        public byte R => (byte)(_argb >> 16);

        public byte G => (byte)(_argb >> 8);

        public byte B => (byte)_argb;

        public int ToArgb() => _argb;

        /// <summary>"#RRGGBB" (opaque) or "#AARRGGBB"; anything else is refused (IllegalArgumentException on Android).</summary>
        public static Color ParseColor(string colorString)
        {
            if (colorString != null && colorString.Length is 7 or 9 && colorString[0] == '#'
                && uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                return new Color(unchecked((int)(colorString.Length == 7 ? value | 0xFF000000 : value)));
            }
            throw new ArgumentException("Unknown color: " + colorString, nameof(colorString));
        }

        public static implicit operator int(Color color) => color._argb;

        public override string ToString() => $"#{unchecked((uint)_argb):X8}";
    }

    public class Point : Java.Lang.Object
    {
        public Point()
        {
        }

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }

        public int Y { get; set; }
    }

    public class Shader : Java.Lang.Object
    {
        public enum TileMode
        {
            Clamp,
            Repeat,
            Mirror
        }
    }

    public class LinearGradient : Shader
    {
        public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, TileMode tile)
            : this(x0, y0, x1, y1, new int[] { color0, color1 }, null, tile)
        {
        }

        public LinearGradient(float x0, float y0, float x1, float y1, int[] colors, float[] positions, TileMode tile)
        {
            Start = (x0, y0);
            End = (x1, y1);
            Colors = colors;
            Positions = positions;
            Tile = tile;
        }

        /// <summary>Stand-in only: the gradient as given.</summary>
        public (float X, float Y) Start { get; }

        public (float X, float Y) End { get; }

        public int[] Colors { get; }

        public float[] Positions { get; }

        public TileMode Tile { get; }
    }

    public class Paint : Java.Lang.Object
    {
        public enum Style
        {
            Fill,
            Stroke,
            FillAndStroke
        }

        private Style _style = Style.Fill;
        private Shader _shader;

        public float StrokeWidth { get; set; }

        public Color Color { get; set; } = new Color(unchecked((int)0xFF000000));

        public void SetStyle(Style style) => _style = style;

        public Style GetStyle() => _style;

        public Shader SetShader(Shader shader) => _shader = shader;

        public Shader Shader => _shader;
    }

    public class Path : Java.Lang.Object
    {
        private readonly List<(string Verb, float[] Points)> _figure = new List<(string, float[])>();

        public bool IsEmpty => _figure.Count == 0;

        /// <summary>Stand-in only: the figure as drawn, verb by verb ("M", "L", "C", "Z") with its coordinates.</summary>
        public IReadOnlyList<(string Verb, float[] Points)> Figure => _figure;

        public void MoveTo(float x, float y) => _figure.Add(("M", new[] { x, y }));

        public void LineTo(float x, float y) => _figure.Add(("L", new[] { x, y }));

        public void CubicTo(float x1, float y1, float x2, float y2, float x3, float y3) => _figure.Add(("C", new[] { x1, y1, x2, y2, x3, y3 }));

        public void Close() => _figure.Add(("Z", Array.Empty<float>()));
    }

    public class Canvas : Java.Lang.Object
    {
        private readonly List<(Path Path, Paint Paint)> _drawn = new List<(Path, Paint)>();

        public void DrawPath(Path path, Paint paint) => _drawn.Add((path, paint));

        /// <summary>Stand-in only: the paths drawn on the canvas, in order, with their paints.</summary>
        public IReadOnlyList<(Path Path, Paint Paint)> Drawn => _drawn;
    }
}
