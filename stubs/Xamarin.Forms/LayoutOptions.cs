// Stand-in for Xamarin.Forms' LayoutOptions: where a view sits in the space its layout gives it (start, centre, end,
// or filling it) and whether it asks for more space (…AndExpand), compared by value; written in XAML by name.
using System;
using System.Reflection;

namespace Xamarin.Forms
{
    public enum LayoutAlignment
    {
        Start,
        Center,
        End,
        Fill,
    }

    [TypeConverter(typeof(LayoutOptionsConverter))]
    public readonly struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }

        /// <summary>
        /// Read-only here; in Forms both Alignment and Expands have public setters, so a copy can
        /// be changed.
        /// </summary>
        public LayoutAlignment Alignment { get; }

        public bool Expands { get; }

        public static LayoutOptions Start { get; } = new LayoutOptions(LayoutAlignment.Start, false);

        public static LayoutOptions Center { get; } = new LayoutOptions(LayoutAlignment.Center, false);

        public static LayoutOptions End { get; } = new LayoutOptions(LayoutAlignment.End, false);

        public static LayoutOptions Fill { get; } = new LayoutOptions(LayoutAlignment.Fill, false);

        public static LayoutOptions StartAndExpand { get; } = new LayoutOptions(LayoutAlignment.Start, true);

        public static LayoutOptions CenterAndExpand { get; } = new LayoutOptions(LayoutAlignment.Center, true);

        public static LayoutOptions EndAndExpand { get; } = new LayoutOptions(LayoutAlignment.End, true);

        public static LayoutOptions FillAndExpand { get; } = new LayoutOptions(LayoutAlignment.Fill, true);

        public override string ToString() => Alignment + (Expands ? "AndExpand" : string.Empty);
    }

    public sealed class LayoutOptionsConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var name = value?.Trim() ?? string.Empty;
            name = name.StartsWith("LayoutOptions.") ? name.Substring(14) : name;
            var property = typeof(LayoutOptions).GetProperty(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            return property != null ? property.GetValue(null) : throw new InvalidOperationException($"Cannot convert \"{value}\" into LayoutOptions");
        }
    }
}
