/*
 * Reads and writes a public property by exact, case-sensitive name through reflection on the
 * object's runtime type.
 */
using System;
using System.Linq;

namespace SmartApp.Core.Extensions
{
    public static class ObjectExtensions
    {
        public static object GetPropertyValue(this object obj, string propertyName)
        {
            // Single throws if no property has that name or if more than one does.
            return obj.GetType().GetProperties().Single(pi => pi.Name == propertyName).GetValue(obj, null);
        }

        public static T GetPropertyValue<T>(this object obj, string propertyName)
        {
            // The unboxing cast needs the exact type, so reading an int property as long throws
            // InvalidCastException.
            return (T)obj.GetType().GetProperties().Single(pi => pi.Name == propertyName).GetValue(obj, null);
        }

        public static void SetPropertyValue(this object obj, string propertyName, object value)
        {
            obj.GetType().GetProperties().Single(pi => pi.Name == propertyName).SetValue(obj, value, null);
        }
    }
}
