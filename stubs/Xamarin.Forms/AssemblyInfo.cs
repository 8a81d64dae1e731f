// Stand-in for Xamarin.Forms' XAML namespace: "http://xamarin.com/schemas/2014/forms" names the types of Xamarin.Forms
// (and its markup extensions, Xamarin.Forms.Xaml).
using Xamarin.Forms.Xaml;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2014/forms", "Xamarin.Forms")]
[assembly: XmlnsDefinition("http://xamarin.com/schemas/2014/forms", "Xamarin.Forms.Xaml")]
