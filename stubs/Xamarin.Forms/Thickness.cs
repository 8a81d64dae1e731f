// Stand-in for Xamarin.Forms' Thickness, GridLength, Point and Rectangle: plain values compared by value, written in
// XAML as "10", "20,0" or "l,t,r,b" (Thickness), "Auto", "*", "2*", "100" (GridLength), "x,y" (Point).
using System;
using System.Globalization;
using System.Linq;

namespace Xamarin.Forms
{
    [TypeConverter(typeof(ThicknessTypeConverter))]
    public readonly struct Thickness : IEquatable<Thickness>
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize)
        {
        }

        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; }

        public double Top { get; }

        public double Right { get; }

        public double Bottom { get; }

        public double HorizontalThickness => Left + Right;

        public double VerticalThickness => Top + Bottom;

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);

        public bool Equals(Thickness other) => Left == other.Left && Top == other.Top && Right == other.Right && Bottom == other.Bottom;

        public override bool Equals(object obj) => obj is Thickness other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);

        public static bool operator ==(Thickness left, Thickness right) => left.Equals(right);

        public static bool operator !=(Thickness left, Thickness right) => !left.Equals(right);

        public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
    }

    public sealed class ThicknessTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var parts = Numbers.Parse(value);
            switch (parts.Length)
            {
                case 1: return new Thickness(parts[0]);
                case 2: return new Thickness(parts[0], parts[1]);
                case 4: return new Thickness(parts[0], parts[1], parts[2], parts[3]);
                default: throw new InvalidOperationException($"Cannot convert \"{value}\" into Thickness");
            }
        }
    }

    public enum GridUnitType
    {
        Absolute,
        Star,
        Auto,
    }

    [TypeConverter(typeof(GridLengthTypeConverter))]
    public readonly struct GridLength : IEquatable<GridLength>
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute)
        {
        }

        /// <summary>
        /// This stub does not check the value, unlike Xamarin.Forms, which throws ArgumentException
        /// for a negative or NaN value.
        /// </summary>
        public GridLength(double value, GridUnitType type)
        {
            Value = value;
            GridUnitType = type;
        }

        public static GridLength Auto { get; } = new GridLength(1, GridUnitType.Auto);

        public static GridLength Star { get; } = new GridLength(1, GridUnitType.Star);

        public double Value { get; }

        public GridUnitType GridUnitType { get; }

        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;

        public bool IsAuto => GridUnitType == GridUnitType.Auto;

        public bool IsStar => GridUnitType == GridUnitType.Star;

        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);

        public bool Equals(GridLength other) => Value == other.Value && GridUnitType == other.GridUnitType;

        public override bool Equals(object obj) => obj is GridLength other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Value, GridUnitType);

        public override string ToString() => IsAuto ? "Auto" : IsStar ? Value.ToString(CultureInfo.InvariantCulture) + "*" : Value.ToString(CultureInfo.InvariantCulture);
    }

    public sealed class GridLengthTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var text = value?.Trim() ?? string.Empty;
            if (text.Equals("Auto", StringComparison.OrdinalIgnoreCase))
            {
                return GridLength.Auto;
            }
            if (text.EndsWith("*"))
            {
                var factor = text.TrimEnd('*');
                return new GridLength(factor.Length == 0 ? 1 : double.Parse(factor, CultureInfo.InvariantCulture), GridUnitType.Star);
            }
            return new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
        }
    }

    [TypeConverter(typeof(PointTypeConverter))]
    public readonly struct Point : IEquatable<Point>
    {
        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public static Point Zero { get; } = new Point(0, 0);

        public double X { get; }

        public double Y { get; }

        public bool Equals(Point other) => X == other.X && Y == other.Y;

        public override bool Equals(object obj) => obj is Point other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(X, Y);

        public override string ToString() => $"{X},{Y}";
    }

    public sealed class PointTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var parts = Numbers.Parse(value);
            return parts.Length == 2 ? new Point(parts[0], parts[1]) : throw new InvalidOperationException($"Cannot convert \"{value}\" into Point");
        }
    }

    public readonly struct Rectangle
    {
        public Rectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; }

        public double Y { get; }

        public double Width { get; }

        public double Height { get; }
    }

    internal static class Numbers
    {
        public static double[] Parse(string text)
            => (text ?? string.Empty).Split(',').Select(p => double.Parse(p.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture)).ToArray();
    }
}
