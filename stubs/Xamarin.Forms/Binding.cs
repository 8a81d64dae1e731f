// Stand-in for Xamarin.Forms' bindings: a Binding reads a path ("A.B", "." for the source itself) from its Source or
// else the target's binding context, follows every object on the path that tells of its changes, converts
// (Converter with its parameter, StringFormat) and sets the target; TwoWay and OneWayToSource also write the target's
// changes back. A MultiBinding joins several bindings through its StringFormat or converter.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public interface IMultiValueConverter
    {
        object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);

        object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase
    {
        public BindingMode Mode { get; set; }

        public string StringFormat { get; set; }

        public object FallbackValue { get; set; }

        public object TargetNullValue { get; set; }

        internal BindingMode GetMode(BindableProperty property) => Mode == BindingMode.Default ? property.DefaultBindingMode : Mode;

        internal object Format(object value)
            => StringFormat == null || value == null ? value ?? TargetNullValue : string.Format(CultureInfo.CurrentCulture, StringFormat, value);
    }

    [ContentProperty(nameof(Path))]
    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";

        public Binding()
        {
        }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; }

        public object Source { get; set; }

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }
    }

    [ContentProperty(nameof(Bindings))]
    public sealed class MultiBinding : BindingBase
    {
        public IList<BindingBase> Bindings { get; set; } = new List<BindingBase>();

        public IMultiValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }
    }

    /// <summary>One binding at work: what it reads, follows and writes.</summary>
    internal sealed class BindingExpression
    {
        private readonly BindingBase binding;
        private readonly Type targetType;
        private readonly BindingMode mode;
        private readonly Action<object> setTarget;
        private readonly Func<object> readTarget;
        private readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> followed = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        private readonly List<BindingExpression> parts = new List<BindingExpression>();
        private object context;
        private bool applying;

        public BindingExpression(BindingBase binding, Type targetType, BindingMode mode, Action<object> setTarget, Func<object> readTarget)
        {
            this.binding = binding;
            this.targetType = targetType;
            this.mode = mode;
            this.setTarget = setTarget;
            this.readTarget = readTarget;
        }

        public bool WritesBack => mode == BindingMode.TwoWay || mode == BindingMode.OneWayToSource;

        public void Apply(object bindingContext)
        {
            Unapply();
            context = bindingContext;
            if (binding is MultiBinding multi)
            {
                foreach (var part in multi.Bindings)
                {
                    var expression = new BindingExpression(part, typeof(object), BindingMode.OneWay, _ => Update(), null);
                    parts.Add(expression);
                    expression.Apply(bindingContext);
                }
            }
            if (mode == BindingMode.OneWayToSource)
            {
                WriteBack(readTarget());
            }
            else
            {
                Update();
            }
        }

        public void Unapply()
        {
            Unfollow();
            foreach (var part in parts)
            {
                part.Unapply();
            }
            parts.Clear();
        }

        /// <summary>The target's new value, written to the end of the path (TwoWay, OneWayToSource).</summary>
        public void WriteBack(object value)
        {
            if (!WritesBack || applying || !(binding is Binding single))
            {
                return;
            }
            var names = Steps(single.Path);
            if (names.Length == 0)
            {
                return;
            }
            var owner = Walk(single.Source ?? context, names.Take(names.Length - 1), false);
            var property = owner?.GetType().GetProperty(names[names.Length - 1], BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !property.CanWrite)
            {
                return;
            }
            if (single.Converter != null)
            {
                value = single.Converter.ConvertBack(value, property.PropertyType, single.ConverterParameter, CultureInfo.CurrentUICulture);
            }
            if (TypeConversion.TryConvert(value, property.PropertyType, out var converted))
            {
                property.SetValue(owner, converted);
            }
        }

        private void Update()
        {
            if (mode == BindingMode.OneWayToSource)
            {
                return;
            }
            object value;
            if (binding is MultiBinding multi)
            {
                var values = parts.Select(p => p.Current()).ToArray();
                value = multi.Converter != null
                    ? multi.Converter.Convert(values, targetType, multi.ConverterParameter, CultureInfo.CurrentUICulture)
                    : multi.StringFormat != null ? string.Format(CultureInfo.CurrentCulture, multi.StringFormat, values) : null;
            }
            else
            {
                var single = (Binding)binding;
                Unfollow();
                var found = Resolve(single, true, out value);
                if (!found)
                {
                    value = binding.FallbackValue;
                }
                else
                {
                    if (single.Converter != null)
                    {
                        value = single.Converter.Convert(value, targetType, single.ConverterParameter, CultureInfo.CurrentUICulture);
                    }
                    value = binding.Format(value);
                }
            }
            if (value != null && !TypeConversion.TryConvert(value, targetType, out value))
            {
                return;
            }
            applying = true;
            try
            {
                setTarget(value);
            }
            finally
            {
                applying = false;
            }
        }

        private object Current()
        {
            var single = (Binding)binding;
            if (!Resolve(single, false, out var value))
            {
                return binding.FallbackValue;
            }
            if (single.Converter != null)
            {
                value = single.Converter.Convert(value, targetType, single.ConverterParameter, CultureInfo.CurrentUICulture);
            }
            return binding.Format(value);
        }

        private bool Resolve(Binding single, bool follow, out object value)
        {
            var source = single.Source ?? context;
            var names = Steps(single.Path);
            value = Walk(source, names, follow);
            return source != null && (value != null || names.Length == 0 || Reachable(source, names));
        }

        private bool Reachable(object source, string[] names)
        {
            var owner = Walk(source, names.Take(names.Length - 1), false);
            return owner != null && Property(owner, names[names.Length - 1]) != null;
        }

        /// <summary>Reads the path from the source; when following, also listens to each object on the way.</summary>
        private object Walk(object source, IEnumerable<string> names, bool follow)
        {
            var current = source;
            foreach (var name in names)
            {
                if (current == null)
                {
                    return null;
                }
                if (follow && current is INotifyPropertyChanged notifying)
                {
                    var step = name;
                    PropertyChangedEventHandler handler = (s, e) =>
                    {
                        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == step || e.PropertyName.StartsWith(step + "["))
                        {
                            Update();
                        }
                    };
                    notifying.PropertyChanged += handler;
                    followed.Add((notifying, handler));
                }
                current = Read(current, name);
            }
            return current;
        }

        private void Unfollow()
        {
            foreach (var (source, handler) in followed)
            {
                source.PropertyChanged -= handler;
            }
            followed.Clear();
        }

        private static object Read(object owner, string name)
        {
            var index = name.IndexOf('[');
            if (index >= 0)
            {
                var collection = index == 0 ? owner : Read(owner, name.Substring(0, index));
                var key = name.Substring(index + 1).TrimEnd(']');
                if (collection is System.Collections.IList list && int.TryParse(key, out var position))
                {
                    return position < list.Count ? list[position] : null;
                }
                var indexer = collection?.GetType().GetProperty("Item");
                return indexer?.GetValue(collection, new object[] { TypeConversion.Convert(key, indexer.GetIndexParameters()[0].ParameterType) });
            }
            return Property(owner, name)?.GetValue(owner);
        }

        private static PropertyInfo Property(object owner, string name)
        {
            var properties = owner.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.Name == name && p.GetIndexParameters().Length == 0);
            return properties.FirstOrDefault(p => p.DeclaringType == owner.GetType()) ?? properties.FirstOrDefault();
        }

        private static string[] Steps(string path)
            => string.IsNullOrWhiteSpace(path) || path.Trim() == Binding.SelfPath
                ? new string[0]
                : path.Trim().Split('.').Select(s => s.Trim()).Where(s => s.Length > 0).ToArray();
    }
}
