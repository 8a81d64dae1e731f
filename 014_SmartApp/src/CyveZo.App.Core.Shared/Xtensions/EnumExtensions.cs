using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace SmartApp.Core.Extensions
{
    public static class EnumExtensions
    {
        public static string ToDescription(this Enum source)
        {
            return source.GetType().GetMember(source.ToString()).First()?.GetCustomAttribute<DescriptionAttribute>()?.Description;
        }

        /// <summary>
        /// Returns true if any of the flags in <paramref name="matchTo"/>
        /// are set in the backing value of <paramref name="source"/>.
        /// </summary>
        public static bool HasAnyFlags(this Enum source, Enum matchTo)
        {
            if (source == null)
            {
                return false;
            }

            return !((Convert.ToUInt32(source) & Convert.ToUInt32(matchTo)) == 0);
        }
    }
}
