// Stand-in for Xamarin.Forms' type converters: how a value written as text in XAML (or read by a binding) becomes the
// value of a property's type: a TypeConverter named by the type's [TypeConverter] (Color, Thickness, GridLength,
// LayoutOptions, Point, ImageSource, Brush, Keyboard, the grid's definitions, the .NET ones too), implicit operators,
// enums by name, numbers and booleans (invariant, case-insensitive, quotes allowed), named font sizes as numbers.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public abstract class TypeConverter
    {
        public virtual bool CanConvertFrom(Type sourceType) => sourceType == typeof(string);

        public abstract object ConvertFromInvariantString(string value);
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property | AttributeTargets.Enum | AttributeTargets.Interface)]
    public sealed class TypeConverterAttribute : Attribute
    {
        public TypeConverterAttribute(Type type)
        {
            ConverterTypeName = type.AssemblyQualifiedName;
        }

        public TypeConverterAttribute(string typeName)
        {
            ConverterTypeName = typeName;
        }

        public string ConverterTypeName { get; }
    }

    public sealed class FontSizeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var text = value.Trim();
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var size))
            {
                return size;
            }
            // Named sizes map to fixed numbers in this stub, while Xamarin.Forms asks the running
            // platform through Device.GetNamedSize, so real sizes vary by device.
            switch (Enum.Parse(typeof(NamedSize), text.Replace("NamedSize.", string.Empty), true))
            {
                case NamedSize.Micro: return 10d;
                case NamedSize.Small: case NamedSize.Caption: return 12d;
                case NamedSize.Medium: return 17d;
                case NamedSize.Large: return 22d;
                case NamedSize.Title: return 24d;
                case NamedSize.Subtitle: return 16d;
                case NamedSize.Header: return 14d;
                default: return 14d;
            }
        }
    }

    internal static class TypeConversion
    {
        public static object Convert(object value, Type type)
            => TryConvert(value, type, out var converted) ? converted
                : throw new InvalidOperationException($"Cannot convert \"{value}\" ({value?.GetType().Name}) into {type.Name}");

        public static bool TryConvert(object value, Type type, out object converted)
        {
            converted = value;
            if (value == null)
            {
                converted = type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
                return true;
            }
            if (type.IsInstanceOfType(value))
            {
                return true;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            var implicitOperator = Implicit(value.GetType(), type);
            if (implicitOperator != null)
            {
                converted = implicitOperator.Invoke(null, new[] { value });
                return true;
            }
            try
            {
                if (value is string text)
                {
                    converted = FromText(text, type);
                    return converted != null || !type.IsValueType;
                }
                if (type == typeof(string))
                {
                    converted = value.ToString();
                    return true;
                }
                if (type.IsEnum && value is IConvertible)
                {
                    converted = Enum.ToObject(type, value);
                    return true;
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(type))
                {
                    converted = System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException || e is InvalidOperationException)
            {
            }
            converted = null;
            return false;
        }

        private static object FromText(string text, Type type)
        {
            var converter = type.GetCustomAttribute<TypeConverterAttribute>();
            if (converter != null)
            {
                return ((TypeConverter)Activator.CreateInstance(Type.GetType(converter.ConverterTypeName, true))).ConvertFromInvariantString(text);
            }
            var trimmed = text.Trim();
            if (trimmed.Length > 1 && trimmed[0] == '\'' && trimmed[trimmed.Length - 1] == '\'')
            {
                trimmed = trimmed.Substring(1, trimmed.Length - 2);
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, trimmed.Replace("|", ",").Replace(type.Name + ".", string.Empty), true);
            }
            if (type == typeof(bool))
            {
                return bool.Parse(trimmed);
            }
            if (type == typeof(double) && !double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
            {
                return new FontSizeConverter().ConvertFromInvariantString(trimmed);
            }
            if (type == typeof(Type))
            {
                return Type.GetType(trimmed, true);
            }
            if (type == typeof(Uri))
            {
                return new Uri(trimmed, UriKind.RelativeOrAbsolute);
            }
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.Parse(trimmed, CultureInfo.InvariantCulture);
            }
            if (type == typeof(object))
            {
                return text;
            }
            if (typeof(IConvertible).IsAssignableFrom(type))
            {
                return System.Convert.ChangeType(trimmed, type, CultureInfo.InvariantCulture);
            }
            var framework = TypeDescriptor.GetConverter(type);
            if (framework.CanConvertFrom(typeof(string)))
            {
                return framework.ConvertFromInvariantString(trimmed);
            }
            throw new InvalidOperationException($"Cannot convert \"{text}\" into {type.Name}");
        }

        private static MethodInfo Implicit(Type from, Type to)
            => to.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(from.GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == to && m.GetParameters()[0].ParameterType.IsAssignableFrom(from));
    }
}
