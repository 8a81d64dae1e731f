// Stand-in for Xamarin.Forms' styles and triggers: a Style's setters give the elements it is applied to their values
// (below the values set on the element itself; BasedOn's first), a Setter's value may be a binding; a DataTrigger
// applies its setters while its binding reads its Value and puts the former values back when it no longer does.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms
{
    [ContentProperty(nameof(Value))]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }

        public object Value { get; set; }

        internal object ValueFor(BindableProperty property)
            => Value is BindingBase || Value is DynamicResource ? Value : TypeConversion.Convert(Value, property.ReturnType);
    }

    /// <summary>A {DynamicResource} kept in a setter: looked up when the setter is applied.</summary>
    internal sealed class DynamicResource
    {
        public DynamicResource(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }

    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        public Style(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; }

        public Style BasedOn { get; set; }

        public string BaseResourceKey { get; set; }

        public bool ApplyToDerivedTypes { get; set; }

        public bool CanCascade { get; set; }

        public IList<Setter> Setters { get; } = new List<Setter>();

        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();

        internal void Apply(VisualElement element)
        {
            BasedOn?.Apply(element);
            foreach (var setter in Setters)
            {
                var value = setter.ValueFor(setter.Property);
                if (value is DynamicResource dynamic)
                {
                    if (!element.TryFindResource(dynamic.Key, out value))
                    {
                        continue;
                    }
                    value = TypeConversion.Convert(value, setter.Property.ReturnType);
                }
                if (value is BindingBase binding)
                {
                    element.SetStyleBinding(setter.Property, binding);
                }
                else
                {
                    element.SetStyleValue(setter.Property, value);
                }
            }
            foreach (var trigger in Triggers)
            {
                element.Triggers.Add(trigger);
            }
        }

        internal void Unapply(VisualElement element)
        {
            foreach (var setter in Setters)
            {
                element.ClearStyleValue(setter.Property);
            }
            foreach (var trigger in Triggers)
            {
                element.Triggers.Remove(trigger);
            }
            BasedOn?.Unapply(element);
        }
    }

    [ContentProperty(nameof(Setters))]
    public abstract class TriggerBase
    {
        private readonly Dictionary<VisualElement, List<(BindableProperty Property, object Value)>> formerValues =
            new Dictionary<VisualElement, List<(BindableProperty, object)>>();

        protected TriggerBase(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; }

        public IList<Setter> Setters { get; } = new List<Setter>();

        internal abstract void AttachTo(VisualElement element);

        internal virtual void DetachFrom(VisualElement element)
        {
            Set(element, false);
        }

        /// <summary>Applies the setters on the element (keeping what they replace) or puts the former values back.</summary>
        internal void Set(VisualElement element, bool active)
        {
            if (active && !formerValues.ContainsKey(element))
            {
                var former = new List<(BindableProperty, object)>();
                foreach (var setter in Setters)
                {
                    former.Add((setter.Property, element.GetValue(setter.Property)));
                    var value = setter.ValueFor(setter.Property);
                    if (value is BindingBase binding)
                    {
                        element.SetBinding(setter.Property, binding);
                    }
                    else
                    {
                        element.SetValueCore(setter.Property, value);
                    }
                }
                formerValues[element] = former;
            }
            else if (!active && formerValues.TryGetValue(element, out var former))
            {
                formerValues.Remove(element);
                foreach (var (property, value) in former)
                {
                    element.SetValueCore(property, value);
                }
            }
        }
    }

    public sealed class DataTrigger : TriggerBase
    {
        public DataTrigger(Type targetType) : base(targetType)
        {
        }

        public BindingBase Binding { get; set; }

        public object Value { get; set; }

        internal override void AttachTo(VisualElement element)
        {
            element.AddWatcher(Binding, value => Set(element, Matches(value)));
        }

        private bool Matches(object value)
        {
            if (value == null || Value == null)
            {
                return value == null && Value == null;
            }
            return TypeConversion.TryConvert(Value, value.GetType(), out var expected) && Equals(expected, value);
        }
    }

    /// <summary>A trigger on a property of the element itself.</summary>
    public sealed class Trigger : TriggerBase
    {
        public Trigger(Type targetType) : base(targetType)
        {
        }

        public BindableProperty Property { get; set; }

        public object Value { get; set; }

        internal override void AttachTo(VisualElement element)
        {
            void Check() => Set(element, TypeConversion.TryConvert(Value, Property.ReturnType, out var expected) && Equals(expected, element.GetValue(Property)));
            element.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == Property.PropertyName)
                {
                    Check();
                }
            };
            Check();
        }
    }
}
