/*
 * Turns a null sequence into an empty one so callers can enumerate without null checks.
 */
using System.Collections.Generic;
using System.Linq;

namespace SmartApp.Core.Extensions
{
    public static class IEnumerableExtensions
    {
        public static IEnumerable<T> AsNotNull<T>(this IEnumerable<T> source)
        {
            return source ?? Enumerable.Empty<T>();
        }
    }
}
