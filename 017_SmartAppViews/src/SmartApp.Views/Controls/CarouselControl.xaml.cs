/*
 * Wraps an SfCarousel of CarouselItem entries and keeps each item's Selected and Enabled flags in
 * step with the carousel's SelectedIndex and the bindable ItemsSelectable flag. Callers load items
 * with SetDataSource or empty them with ClearItemsFromDataSource. Taps on a CarouselImage go
 * through HandleItemTapped, which marks that item selected and raises ItemSelected. Long presses
 * are passed on as LongPressDetected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SmartApp.ViewModel.InApp.ProgramSelection;
using SmartApp.Views.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SmartApp.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CarouselControl : ContentView
    {
        public event EventHandler<ProgramItem> ItemSelected;
        public event EventHandler LongPressDetected;

        /// <summary>
        /// Two-way and false by default; values set through bindings reach the setter by way of
        /// ItemsSelectableChanged.
        /// </summary>
        public static readonly BindableProperty ItemsSelectableBindableProperty =
            BindableProperty.Create(
                propertyName: nameof(ItemsSelectable),
                returnType: typeof(bool),
                declaringType: typeof(CarouselControl),
                defaultValue: false,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: ItemsSelectableChanged);

        /// <summary>
        /// Sends binding-driven changes into the setter so each item's Enabled flag follows. The
        /// setter's SetValue then stores an equal value, so this callback does not run again.
        /// </summary>
        private static void ItemsSelectableChanged(
            BindableObject bindable,
            object oldValue,
            object newValue)
        {
            var control = (CarouselControl)bindable;
            control.ItemsSelectable = (bool)newValue;
        }

        public CarouselControl()
        {
            InitializeComponent();

            // Starts with an empty list so the ItemsSelectable setter and the selection methods
            // can loop before any data source is set.
            Items = new List<CarouselItem>() { };
        }

        public IList<CarouselItem> Items { get; set; }
        public bool ItemsSelectable
        {
            get { return (bool)GetValue(ItemsSelectableBindableProperty); }
            set
            {
                // Only the items held now are updated; a list set later through SetDataSource
                // keeps its own Enabled values.
                foreach (CarouselItem item in Items)
                {
                    item.Enabled = value;
                }

                SetValue(ItemsSelectableBindableProperty, value);
            }
        }

        public void SetDataSource(IList<CarouselItem> items)
        {
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                // Android will get the wrong item selected without this fix
                // Probably due to some 'animation' issue
                SfCarousel.SelectedIndex = 0;
            }

            // The carousel shows the same list instance the caller passed in.
            Items = items;
            SfCarousel.ItemsSource = Items;
        }

        public void ClearItemsFromDataSource()
        {
            SfCarousel.SelectedIndex = 0;
            // Empties the list last handed to SetDataSource, which is the caller's own instance,
            // before a fresh empty list takes its place.
            Items.Clear();
            Items = new List<CarouselItem>() { };
            SfCarousel.ItemsSource = Items;
            OnPropertyChanged("Items");
        }

        public void SelectItem(string itemId)
        {
            // Only an enabled item that is not already selected changes the selection; an unknown
            // id or a disabled item leaves everything as it is. With items A, B and C and B
            // enabled, SelectItem("B") clears every flag, marks B, and sets SelectedIndex to 1.
            CarouselItem item = Items.FirstOrDefault(item => item.Id == itemId);
            if (item != null && !item.Selected && item.Enabled)
            {
                foreach (CarouselItem i in Items)
                {
                    i.Selected = false;
                }

                item.Selected = true;
                SfCarousel.SelectedIndex = Items.IndexOf(item);
            }
        }

        public void ClearSelection()
        {
            foreach (var i in Items)
            {
                i.Selected = false;
            }
        }

        void HandleItemTapped(object sender, EventArgs e)
        {
            var selectedItem = (CarouselImage)sender;
            foreach (CarouselItem item in Items)
            {
                item.Selected = false;
            }

            // ItemSelected is raised with the tapped item's model object, whether or not that item
            // is enabled.
            selectedItem.ModelObject.Selected = true;
            SelectItem(selectedItem.ModelObject.Id);
            ItemSelected?.Invoke(this, selectedItem.ModelObject);
        }

        private void CarouselImage_LongPressHandler(object sender, EventArgs e)
        {
            // Passes on the original sender, the CarouselImage, rather than this control.
            LongPressDetected?.Invoke(sender, e);
        }
    }
}
