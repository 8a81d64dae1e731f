// Stand-in for what 017's views need of Xamarin.Forms beyond the rest of this stand-in: ListStringTypeConverter,
// which turns "iOS" or "iOS, Android" into the list of platforms an OnPlatform's <On Platform="..."> names.
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    public sealed class ListStringTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) =>
            value?.Split(',').Select(item => item.Trim()).ToList() ?? new List<string>();
    }
}
