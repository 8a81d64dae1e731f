// Stand-in for Xamarin.CommunityToolkit's XAML namespace: xmlns:xct="http://xamarin.com/schemas/2020/toolkit" names its effects.
using Xamarin.Forms.Xaml;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.Effects")]
