// Part of the Syncfusion controls' stand-in: what the list view and the carousel share. They show one view per item of
// their ItemsSource, made from a template and bound to the item, as their children; a source that tells of changes
// (an ObservableCollection) has its views made anew on each change. Replace puts a view held in a property (an
// expander's header, a popup's view) among its owner's children.
using System;
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.XForms
{
    internal sealed class ItemViews
    {
        private readonly Layout<View> owner;
        private readonly Func<object, DataTemplate> templateFor;
        private IEnumerable items;

        public ItemViews(Layout<View> owner, Func<object, DataTemplate> templateFor)
        {
            this.owner = owner;
            this.templateFor = templateFor;
        }

        public void Show(IEnumerable source)
        {
            if (items is INotifyCollectionChanged old)
            {
                old.CollectionChanged -= HandleCollectionChanged;
            }
            items = source;
            if (items is INotifyCollectionChanged changing)
            {
                changing.CollectionChanged += HandleCollectionChanged;
            }
            Refill();
        }

        public void Refill()
        {
            owner.Children.Clear();
            foreach (var item in items ?? Array.Empty<object>())
            {
                if (templateFor(item)?.CreateContent() is View view)
                {
                    view.BindingContext = item;
                    owner.Children.Add(view);
                }
            }
        }

        public static void Replace(Layout<View> owner, View old, View value)
        {
            if (old != null)
            {
                owner.Children.Remove(old);
            }
            if (value != null)
            {
                owner.Children.Add(value);
            }
        }

        private void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Refill();
    }
}
