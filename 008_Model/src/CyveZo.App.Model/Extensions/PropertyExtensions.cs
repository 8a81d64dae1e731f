/*
 * Assigns a backing field and notifies listeners only when the value actually changes. It first
 * raises the object's PropertyChanged delegate, which it reads through reflection, then runs the
 * optional callback with the new value, then the optional plain event handler. The return value
 * reports whether a change happened.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace CyveZo.App.Model.Extensions
{
    internal static class PropertyExtensions
    {
        internal static bool SetProperty<T>(
            this object obj,
            ref T storage,
            T value, 
            Action<T> executeMethod = null,
            [CallerMemberName] string propertyName = null,
            EventHandler eventHandler = null)
        {
            // The change test uses object.Equals, so an equal value returns false and skips every
            // notification below.
            var result = SetProperty(ref storage, value);

            if (result)
            {
                // if implements INotifyPropertyChanged (has PropertyChanged field)
                if (obj is INotifyPropertyChanged)
                {
                    // Get the field info
                    var fieldInfo = GetField(obj, "PropertyChanged");

                    // Get the delegate stored in the field
                    var hooks = fieldInfo?.GetValue(obj) as PropertyChangedEventHandler;
                    if (hooks != null)
                        hooks(obj, new PropertyChangedEventArgs(propertyName));
                }

                // Perform the action
                executeMethod?.Invoke(storage);

                // Execute the eventHandler
                eventHandler?.Invoke(obj, EventArgs.Empty);
            }

            return result;
        }

        private static bool SetProperty<T>(ref T storage, T value)
        {
            if (Equals(storage, value))
            {
                return false;
            }

            storage = value;
            return true;
        }

        static FieldInfo GetField(this object obj, string name)
        {
            // Starts at the runtime type and climbs through BaseType, because GetDeclaredField
            // sees only fields declared on that exact type; returns null if no type in the chain
            // has the field.
            for (var i = obj?.GetType().GetTypeInfo(); i != null; i = i.BaseType?.GetTypeInfo())
            {
                var field = i.GetDeclaredField(name);

                if (field != null) return field;
            }
            return null;
        }
    }
}
