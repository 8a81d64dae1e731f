// Stand-in for Xamarin.Forms.Maps' Map and Pin: a map view that shows nothing; it keeps its pins (those added, and one
// made from ItemTemplate for each item of ItemsSource, whose binding context is the item) and the region it was
// last moved to (VisibleRegion).
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Xamarin.Forms.Maps
{
    public class Map : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(Map),
            propertyChanged: (b, o, n) => ((Map)b).MakePins());
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(Map),
            propertyChanged: (b, o, n) => ((Map)b).MakePins());

        private readonly List<Pin> templatedPins = new List<Pin>();
        private INotifyCollectionChanged followed;

        public Map()
        {
            var pins = new ObservableCollection<Pin>();
            // A pin takes the map's binding context only at the moment it is added; the real Map
            // also passes each later change of its binding context on to every pin, which this
            // stub does not.
            pins.CollectionChanged += (s, e) =>
            {
                foreach (Pin pin in e.NewItems ?? new Pin[0])
                {
                    BindableObject.SetInheritedBindingContext(pin, pin.BindingContext ?? BindingContext);
                }
            };
            Pins = pins;
        }

        public IList<Pin> Pins { get; }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        /// <summary>
        /// These four are plain properties here, though in Xamarin.Forms.Maps they are bindable
        /// properties, so a binding to them fails against this stub.
        /// </summary>
        public MapType MapType { get; set; }

        public bool IsShowingUser { get; set; }

        public bool HasZoomEnabled { get; set; } = true;

        public bool HasScrollEnabled { get; set; } = true;

        public MapSpan VisibleRegion { get; private set; }

        /// <summary>
        /// Sets VisibleRegion at once and accepts null; the real Map throws on null and lets
        /// VisibleRegion change only when the native map reports its move.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan;

        private void MakePins()
        {
            if (followed != null)
            {
                followed.CollectionChanged -= ItemsChanged;
            }
            followed = ItemsSource as INotifyCollectionChanged;
            if (followed != null)
            {
                followed.CollectionChanged += ItemsChanged;
            }
            foreach (var pin in templatedPins)
            {
                Pins.Remove(pin);
            }
            templatedPins.Clear();
            if (ItemTemplate == null)
            {
                return;
            }
            foreach (var item in ItemsSource?.Cast<object>() ?? Enumerable.Empty<object>())
            {
                var pin = (Pin)ItemTemplate.CreateContent();
                pin.BindingContext = item;
                templatedPins.Add(pin);
                Pins.Add(pin);
            }
        }

        private void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => MakePins();
    }

    public enum MapType { Street, Satellite, Hybrid }

    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public class Pin : Element
    {
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), default(string));
        public static readonly BindableProperty AddressProperty = BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin), default(string));
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));
        public static readonly BindableProperty TypeProperty = BindableProperty.Create(nameof(Type), typeof(PinType), typeof(Pin), PinType.Generic);

        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }

        public string Address { get => (string)GetValue(AddressProperty); set => SetValue(AddressProperty, value); }

        public Position Position { get => (Position)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }

        public PinType Type { get => (PinType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }
    }

    /// <summary>A region of the map: its centre and how far it reaches in latitude and longitude.</summary>
    public sealed class MapSpan
    {
        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        public Distance Radius => Distance.FromKilometers(LatitudeDegrees * 111.32 / 2);

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = 2 * radius.Kilometers / 111.32;
            var longitudeDegrees = latitudeDegrees / System.Math.Max(0.0001, System.Math.Cos(center.Latitude * System.Math.PI / 180));
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }
    }

    /// <summary>A distance on the map, kept in metres.</summary>
    public readonly struct Distance
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public double Kilometers => Meters / 1000;

        public double Miles => Meters / 1609.344;

        public static Distance FromMeters(double meters) => new Distance(meters);

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);

        public static Distance FromMiles(double miles) => new Distance(miles * 1609.344);
    }
}
