using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Callano.Bas.Analytics.Apis.Common.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Returns the description of the value's [Display] attribute, or the value's name when it has none.
        /// </summary>
        public static string ToDisplayDescription(this Enum value)
        {
            var display = value.GetType().GetField(value.ToString())?.GetCustomAttribute<DisplayAttribute>();
            return display?.GetDescription() ?? value.ToString();
        }
    }
}
