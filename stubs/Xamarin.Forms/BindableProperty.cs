// Stand-in for Xamarin.Forms' BindableProperty: a property of bindable objects by name and type, with its default value
// (or a default made per object), the mode its bindings take when they name none, and the callbacks run when a value
// is checked, changes or is coerced. Attached properties are the same, set on objects of other types.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    public enum BindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneWayToSource,
        OneTime,
    }

    public sealed class BindableProperty
    {
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);

        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);

        public delegate object CoerceValueDelegate(BindableObject bindable, object value);

        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        private readonly ValidateValueDelegate validateValue;
        private readonly CoerceValueDelegate coerceValue;
        private readonly CreateDefaultValueDelegate defaultValueCreator;

        private BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, CoerceValueDelegate coerceValue,
            CreateDefaultValueDelegate defaultValueCreator, bool attached)
        {
            // The default value is not checked against returnType here, whereas Xamarin.Forms
            // throws an ArgumentException when a non-null default cannot be converted to that
            // type.
            PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
            ReturnType = returnType ?? throw new ArgumentNullException(nameof(returnType));
            DeclaringType = declaringType;
            DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null);
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            PropertyChangedCallback = propertyChanged;
            IsAttached = attached;
            this.validateValue = validateValue;
            this.coerceValue = coerceValue;
            this.defaultValueCreator = defaultValueCreator;
        }

        public string PropertyName { get; }

        public Type ReturnType { get; }

        public Type DeclaringType { get; }

        public object DefaultValue { get; }

        public BindingMode DefaultBindingMode { get; }

        internal bool IsAttached { get; }

        internal BindingPropertyChangedDelegate PropertyChangedCallback { get; }

        /// <summary>
        /// propertyChanging is taken but never stored or called in this stub, and the same holds
        /// for CreateAttached; Xamarin.Forms calls it before the value changes.
        /// </summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged,
                coerceValue, defaultValueCreator, false);

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue, propertyChanged,
                coerceValue, defaultValueCreator, true);

        internal object DefaultValueFor(BindableObject bindable, Dictionary<BindableProperty, object> values)
        {
            if (defaultValueCreator == null)
            {
                return DefaultValue;
            }
            var value = defaultValueCreator(bindable);
            values[this] = value;
            return value;
        }

        /// <summary>The value as the property takes it: of its type (converted where it can be), checked and coerced.</summary>
        internal object Coerce(BindableObject bindable, object value)
        {
            if (value != null && !ReturnType.IsInstanceOfType(value))
            {
                value = TypeConversion.Convert(value, ReturnType);
            }
            // A null for a non-nullable value type becomes the default value here, so null for an
            // int property whose default is 0 gives 0; Xamarin.Forms instead refuses the
            // conversion and leaves the value unchanged.
            if (value == null && ReturnType.IsValueType && Nullable.GetUnderlyingType(ReturnType) == null)
            {
                value = DefaultValue;
            }
            if (validateValue != null && !validateValue(bindable, value))
            {
                throw new ArgumentException($"Value is an invalid value for {PropertyName}", nameof(value));
            }
            return coerceValue == null ? value : coerceValue(bindable, value);
        }

        public override string ToString() => PropertyName;
    }
}
