// Stand-in for Xamarin.Forms' BindableObject: an object whose bindable properties keep their values (or the property's
// default), tell when they change (PropertyChanging, PropertyChanged, the property's own callback) and can be bound
// (SetBinding). Its BindingContext is what its bindings read from when they name no source; an element hands its own
// down to its children unless a child's was set on the child.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(
            nameof(BindingContext), typeof(object), typeof(BindableObject), propertyChanged: (b, o, n) => b.BindingContextChangedCore());

        private readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        private readonly HashSet<BindableProperty> styled = new HashSet<BindableProperty>();
        private readonly Dictionary<BindableProperty, BindingExpression> bindings = new Dictionary<BindableProperty, BindingExpression>();
        private readonly List<BindingExpression> watchers = new List<BindingExpression>();
        private bool contextSetHere;
        private object inheritedContext;

        public event PropertyChangedEventHandler PropertyChanged;

        public event PropertyChangingEventHandler PropertyChanging;

        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        public IDispatcher Dispatcher => Forms.Dispatcher.Main;

        public object GetValue(BindableProperty property)
        {
            if (property == null)
            {
                throw new ArgumentNullException(nameof(property));
            }
            return values.TryGetValue(property, out var value) ? value : property.DefaultValueFor(this, values);
        }

        /// <summary>Sets a value here; a one-way binding of the property gives way to it, a two-way one passes it on.</summary>
        public void SetValue(BindableProperty property, object value)
        {
            if (property == BindingContextProperty)
            {
                contextSetHere = true;
            }
            if (bindings.TryGetValue(property, out var binding) && !binding.WritesBack)
            {
                RemoveBinding(property);
            }
            styled.Remove(property);
            SetValueCore(property, value);
        }

        public void ClearValue(BindableProperty property)
        {
            var old = GetValue(property);
            styled.Remove(property);
            if (property == BindingContextProperty)
            {
                contextSetHere = false;
                SetValueCore(property, inheritedContext);
                return;
            }
            if (values.ContainsKey(property))
            {
                OnPropertyChanging(property.PropertyName);
                values.Remove(property);
                Changed(property, old, GetValue(property));
            }
        }

        public bool IsSet(BindableProperty property) => values.ContainsKey(property);

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null || binding == null)
            {
                throw new ArgumentNullException(targetProperty == null ? nameof(targetProperty) : nameof(binding));
            }
            RemoveBinding(targetProperty);
            if (targetProperty == BindingContextProperty)
            {
                contextSetHere = true;
            }
            var expression = new BindingExpression(binding, targetProperty.ReturnType, binding.GetMode(targetProperty),
                value => SetValueCore(targetProperty, value), () => GetValue(targetProperty));
            bindings[targetProperty] = expression;
            expression.Apply(targetProperty == BindingContextProperty ? inheritedContext : BindingContext);
        }

        public void RemoveBinding(BindableProperty property)
        {
            if (bindings.TryGetValue(property, out var binding))
            {
                binding.Unapply();
                bindings.Remove(property);
            }
        }

        /// <summary>Gives the object the binding context of its parent (kept unless its own was set here).</summary>
        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            bindable.inheritedContext = value;
            if (bindable.bindings.TryGetValue(BindingContextProperty, out var contextBinding))
            {
                contextBinding.Apply(value);
            }
            else if (!bindable.contextSetHere)
            {
                bindable.SetValueCore(BindingContextProperty, value);
            }
        }

        protected virtual void OnBindingContextChanged()
        {
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }

        /// <summary>A style's value: kept only while the property has no value of its own.</summary>
        internal void SetStyleValue(BindableProperty property, object value)
        {
            if (values.ContainsKey(property) && !styled.Contains(property) || bindings.ContainsKey(property))
            {
                return;
            }
            styled.Add(property);
            SetValueCore(property, value);
        }

        internal void ClearStyleValue(BindableProperty property)
        {
            if (styled.Remove(property))
            {
                ClearValue(property);
            }
        }

        internal void SetStyleBinding(BindableProperty property, BindingBase binding)
        {
            if (!values.ContainsKey(property) || styled.Contains(property))
            {
                styled.Add(property);
                SetBinding(property, binding);
            }
        }

        /// <summary>Something that follows a binding of this object (a trigger's condition) with its binding context.</summary>
        internal void AddWatcher(BindingBase binding, Action<object> changed)
        {
            var watcher = new BindingExpression(binding, typeof(object), BindingMode.OneWay, changed, null);
            watchers.Add(watcher);
            watcher.Apply(BindingContext);
        }

        internal void SetValueCore(BindableProperty property, object value)
        {
            value = property.Coerce(this, value);
            var old = GetValue(property);
            if (Equals(old, value) && (values.ContainsKey(property) || property.ReturnType.IsValueType))
            {
                values[property] = value;
                return;
            }
            OnPropertyChanging(property.PropertyName);
            values[property] = value;
            Changed(property, old, value);
        }

        private void Changed(BindableProperty property, object old, object value)
        {
            OnPropertyChanged(property.PropertyName);
            property.PropertyChangedCallback?.Invoke(this, old, value);
            if (bindings.TryGetValue(property, out var binding) && property != BindingContextProperty)
            {
                binding.WriteBack(value);
            }
        }

        private void BindingContextChangedCore()
        {
            var context = BindingContext;
            foreach (var pair in new List<KeyValuePair<BindableProperty, BindingExpression>>(bindings))
            {
                if (pair.Key != BindingContextProperty)
                {
                    pair.Value.Apply(context);
                }
            }
            foreach (var watcher in watchers.ToArray())
            {
                watcher.Apply(context);
            }
            OnBindingContextChanged();
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path)
            => self.SetBinding(targetProperty, new Binding(path));
    }
}
