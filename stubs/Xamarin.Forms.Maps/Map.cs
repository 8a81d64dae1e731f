// Stand-in for Xamarin.Forms.Maps' Map, Pin, MapSpan and Distance: a map that draws nothing; it keeps its pins, the
// region it was moved to and its items source and template as bindable properties.
using System.Collections;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public class Map : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(Map));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(Map));

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan;
    }

    public enum PinType
    {
        Generic,
        Place
    }

    public class Pin : Element
    {
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));
        public static readonly BindableProperty LabelProperty = BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin));
        public static readonly BindableProperty AddressProperty = BindableProperty.Create(nameof(Address), typeof(string), typeof(Pin));

        public Position Position { get => (Position)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }

        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }

        public string Address { get => (string)GetValue(AddressProperty); set => SetValue(AddressProperty, value); }

        public PinType Type { get; set; }
    }

    public sealed class MapSpan
    {
        private MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius) => new MapSpan(center, radius);
    }

    public readonly struct Distance
    {
        private Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMiles(double miles) => new Distance(miles * 1609.344);

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * 1000);
    }
}
