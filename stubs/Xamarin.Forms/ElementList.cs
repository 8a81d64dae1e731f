// Stand-in for the collections of Xamarin.Forms' elements (a layout's Children, a view's GestureRecognizers, its
// Triggers, a shell's Items): a list that tells its owner what comes and goes, so elements put in it become the
// owner's children (parent, binding context) and leave them when taken out.
using System;
using System.Collections.ObjectModel;

namespace Xamarin.Forms
{
    public class ElementList<T> : Collection<T>
    {
        private readonly Action<T> added;
        private readonly Action<T> removed;

        internal ElementList(Element owner)
        {
            added = item => owner.AddLogicalChild(item as Element, IndexOf(item));
            removed = item => owner.RemoveLogicalChild(item as Element);
        }

        internal ElementList(Action<T> added, Action<T> removed)
        {
            this.added = added;
            this.removed = removed;
        }

        public event EventHandler Changed;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            added(item);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            removed(item);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            removed(old);
            added(item);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void ClearItems()
        {
            var items = new T[Count];
            CopyTo(items, 0);
            base.ClearItems();
            foreach (var item in items)
            {
                removed(item);
            }
            Changed?.Invoke(this, EventArgs.Empty);
        }

        internal void Move(T item, int index)
        {
            if (Remove(item))
            {
                Insert(Math.Min(index, Count), item);
            }
        }
    }
}
