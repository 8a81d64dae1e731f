// Stand-in for Xamarin.Forms' Element: a node of the element tree. It knows its parent and children (LogicalChildren),
// hands its binding context down to them, looks names up in the nearest name scope (one per XAML root or template
// item, which falls back to the scope it was made in) and resources up the tree, then in Application.Current.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    public abstract class Element : BindableObject
    {
        private readonly List<Element> children = new List<Element>();
        private Element parent;

        public Element Parent
        {
            get => parent;
            set
            {
                if (parent == value)
                {
                    return;
                }
                OnPropertyChanging();
                parent = value;
                if (parent != null)
                {
                    SetInheritedBindingContext(this, parent.BindingContext);
                }
                OnParentSet();
                OnPropertyChanged();
            }
        }

        public string StyleId { get; set; }

        public string AutomationId { get; set; }

        public string ClassId { get; set; }

        /// <summary>The elements under this one, in order.</summary>
        public IReadOnlyList<Element> LogicalChildren => children;

        internal NameScope NameScope { get; set; }

        internal virtual ResourceDictionary ResourcesOrNull => null;

        public object FindByName(string name)
        {
            for (Element element = this; element != null; element = element.Parent)
            {
                if (element.NameScope != null)
                {
                    return element.NameScope.Find(name);
                }
            }
            return null;
        }

        /// <summary>Adds a child under this element (parent, binding context); the layouts and pages call it.</summary>
        internal void AddLogicalChild(Element child, int index = -1)
        {
            if (child == null || children.Contains(child))
            {
                return;
            }
            if (index < 0 || index > children.Count)
            {
                children.Add(child);
            }
            else
            {
                children.Insert(index, child);
            }
            child.Parent = this;
            OnChildAdded(child);
        }

        internal void RemoveLogicalChild(Element child)
        {
            if (child != null && children.Remove(child))
            {
                if (child.Parent == this)
                {
                    child.Parent = null;
                }
                OnChildRemoved(child);
            }
        }

        internal void ReplaceChild(Element old, Element replacement)
        {
            RemoveLogicalChild(old);
            AddLogicalChild(replacement);
        }

        internal void MoveLogicalChild(Element child, int index)
        {
            if (children.Remove(child))
            {
                children.Insert(Math.Min(index, children.Count), child);
            }
        }

        /// <summary>A resource by key: here, then up the tree, then the application's.</summary>
        internal bool TryFindResource(string key, out object value)
        {
            for (Element element = this; element != null; element = element.Parent)
            {
                if (element.ResourcesOrNull != null && element.ResourcesOrNull.TryGetValue(key, out value))
                {
                    return true;
                }
            }
            value = null;
            return Application.Current != null && Application.Current != this && Application.Current.Resources.TryGetValue(key, out value);
        }

        protected virtual void OnParentSet()
        {
        }

        protected virtual void OnChildAdded(Element child)
        {
        }

        protected virtual void OnChildRemoved(Element child)
        {
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in children.ToArray())
            {
                SetInheritedBindingContext(child, BindingContext);
            }
            base.OnBindingContextChanged();
        }

        internal IEnumerable<Element> Descendants() => children.SelectMany(c => new[] { c }.Concat(c.Descendants()));
    }

    /// <summary>The names given in one XAML file or one template item.</summary>
    internal sealed class NameScope
    {
        private readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public NameScope(NameScope outer = null)
        {
            Outer = outer;
        }

        public NameScope Outer { get; }

        public void Register(string name, object value)
        {
            if (names.ContainsKey(name))
            {
                throw new ArgumentException($"An element with the name \"{name}\" already exists in this name scope");
            }
            names[name] = value;
        }

        public object Find(string name) => names.TryGetValue(name, out var value) ? value : Outer?.Find(name);
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
    }

    /// <summary>Tells the XAML loader which property an element's children go to.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
