// Stand-in for Xamarin.Forms' XAML markup extensions ({Binding}, {StaticResource}, {DynamicResource}, {x:Reference},
// {x:Static}, {x:Type}, {x:Null}, {OnPlatform}, {OnIdiom}) and the services the loader hands them: the target being
// set, the types named in the file, the names given so far and the resources up the file's element tree.
using System;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms.Xaml
{
    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IMarkupExtension<out T> : IMarkupExtension
    {
        new T ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IProvideValueTarget
    {
        object TargetObject { get; }

        object TargetProperty { get; }
    }

    public interface IXamlTypeResolver
    {
        Type Resolve(string qualifiedTypeName);
    }

    public interface IRootObjectProvider
    {
        object RootObject { get; }
    }

    public interface IReferenceProvider
    {
        object FindByName(string name);
    }

    /// <summary>What the loader knows at one place of the file: names given, resources of the elements around it.</summary>
    internal interface IResourceProvider
    {
        bool TryFindResource(string key, out object value);
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
        {
            XamlCompilationOptions = xamlCompilationOptions;
        }

        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    [ContentProperty(nameof(Path))]
    public sealed class BindingExtension : IMarkupExtension<BindingBase>
    {
        public string Path { get; set; } = Binding.SelfPath;

        public BindingMode Mode { get; set; }

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        public string StringFormat { get; set; }

        public object Source { get; set; }

        public object FallbackValue { get; set; }

        public object TargetNullValue { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
            => new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, Source) { FallbackValue = FallbackValue, TargetNullValue = TargetNullValue };

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    [ContentProperty(nameof(Key))]
    public sealed class StaticResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var resources = (IResourceProvider)serviceProvider.GetService(typeof(IResourceProvider));
            if (resources != null && resources.TryFindResource(Key, out var value))
            {
                return value;
            }
            throw new XamlParseException($"StaticResource not found for key {Key}");
        }
    }

    [ContentProperty(nameof(Key))]
    public sealed class DynamicResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }

        /// <summary>The resource when it is there already; else a marker the loader keeps to look it up again.</summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var resources = (IResourceProvider)serviceProvider.GetService(typeof(IResourceProvider));
            return resources != null && resources.TryFindResource(Key, out var value) ? value : new DynamicResource(Key);
        }
    }

    [ContentProperty(nameof(Name))]
    public sealed class ReferenceExtension : IMarkupExtension
    {
        public string Name { get; set; }

        /// <summary>The element of that name; a forward reference (named later in the file) gives a marker set at the end.</summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var names = (IReferenceProvider)serviceProvider.GetService(typeof(IReferenceProvider));
            return names?.FindByName(Name) ?? new ForwardReference(Name);
        }
    }

    internal sealed class ForwardReference
    {
        public ForwardReference(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [ContentProperty(nameof(Member))]
    public sealed class StaticExtension : IMarkupExtension
    {
        public string Member { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var dot = Member.LastIndexOf('.');
            var types = (IXamlTypeResolver)serviceProvider.GetService(typeof(IXamlTypeResolver));
            var type = types.Resolve(Member.Substring(0, dot));
            var name = Member.Substring(dot + 1);
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            var property = type.GetProperty(name, flags);
            if (property != null)
            {
                return property.GetValue(null);
            }
            var field = type.GetField(name, flags) ?? throw new XamlParseException($"No static member found for {Member}");
            return field.GetValue(null);
        }
    }

    [ContentProperty(nameof(TypeName))]
    public sealed class TypeExtension : IMarkupExtension<Type>
    {
        public string TypeName { get; set; }

        public Type ProvideValue(IServiceProvider serviceProvider)
            => ((IXamlTypeResolver)serviceProvider.GetService(typeof(IXamlTypeResolver))).Resolve(TypeName);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    public sealed class NullExtension : IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider) => null;
    }

    /// <summary>{OnPlatform Android=…, iOS=…, Default=…}: the value for Device.RuntimePlatform, of the target's type.</summary>
    public sealed class OnPlatformExtension : IMarkupExtension
    {
        public object Default { get; set; }

        public object Android { get; set; }

        public object iOS { get; set; }

        public object UWP { get; set; }

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var value = Device.RuntimePlatform == Device.Android ? Android ?? Default : Device.RuntimePlatform == Device.iOS ? iOS ?? Default : Default;
            return Converter == null ? value : Converter.Convert(value, typeof(object), ConverterParameter, System.Globalization.CultureInfo.CurrentUICulture);
        }
    }

    /// <summary>{OnIdiom Phone=…, Tablet=…, Default=…}: the value for Device.Idiom.</summary>
    public sealed class OnIdiomExtension : IMarkupExtension
    {
        public object Default { get; set; }

        public object Phone { get; set; }

        public object Tablet { get; set; }

        public object Desktop { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
            => (Device.Idiom == TargetIdiom.Phone ? Phone : Device.Idiom == TargetIdiom.Tablet ? Tablet : Device.Idiom == TargetIdiom.Desktop ? Desktop : null) ?? Default;
    }
}

namespace Xamarin.Forms
{
    /// <summary>&lt;OnPlatform x:TypeArguments="Thickness"&gt; with &lt;On Platform="Android" Value="…"/&gt; children.</summary>
    [ContentProperty(nameof(Platforms))]
    public class OnPlatform<T>
    {
        public System.Collections.Generic.IList<On> Platforms { get; } = new System.Collections.Generic.List<On>();

        public T Default { get; set; }

        public T Android { get; set; }

        public T iOS { get; set; }

        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            var on = onPlatform.Platforms.FirstOrDefault(p => p.Platform.Contains(Device.RuntimePlatform));
            if (on != null)
            {
                return (T)TypeConversion.Convert(on.Value, typeof(T));
            }
            return Device.RuntimePlatform == Device.Android && !Equals(onPlatform.Android, default(T)) ? onPlatform.Android
                : Device.RuntimePlatform == Device.iOS && !Equals(onPlatform.iOS, default(T)) ? onPlatform.iOS : onPlatform.Default;
        }
    }

    [ContentProperty(nameof(Value))]
    public sealed class On
    {
        [TypeConverter(typeof(ListStringTypeConverter))]
        public System.Collections.Generic.IList<string> Platform { get; set; } = new System.Collections.Generic.List<string>();

        public object Value { get; set; }
    }

    /// <summary>"iOS, Android": the names, trimmed.</summary>
    public sealed class ListStringTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => value.Split(',').Select(p => p.Trim()).ToList();
    }

    public class OnIdiom<T>
    {
        public T Phone { get; set; }

        public T Tablet { get; set; }

        public T Desktop { get; set; }

        public T Default { get; set; }

        public static implicit operator T(OnIdiom<T> onIdiom)
            => Device.Idiom == TargetIdiom.Phone ? onIdiom.Phone : Device.Idiom == TargetIdiom.Tablet ? onIdiom.Tablet : onIdiom.Default;
    }
}

namespace Xamarin.Forms.Internals
{
    /// <summary>Tells the linker to keep members; nothing is linked here.</summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }

        public bool Conditional { get; set; }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    /// <summary>The platform a platform-specific setting is for.</summary>
    public sealed class iOS
    {
    }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    /// <summary>iOS' safe area setting of a page (kept, nothing is laid out).</summary>
    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.CreateAttached("UseSafeArea", typeof(bool), typeof(Page), false);

        public static bool GetUseSafeArea(BindableObject element) => (bool)element.GetValue(UseSafeAreaProperty);

        public static void SetUseSafeArea(BindableObject element, bool value) => element.SetValue(UseSafeAreaProperty, value);
    }
}
