/*
 * Built only through the two factories, so a deletion always has a null Value. A change carries
 * whatever value was passed.
 */
using System;

namespace CyveZo.App.Persistence
{
    /// <summary>
    /// A user setting was set to a new value or deleted.
    /// </summary>
    public class UserSettingsChangedEventArgs : EventArgs
    {
        private UserSettingsChangedEventArgs(string key, object value, bool deleted)
        {
            Key = key;
            Value = value;
            IsDeleted = deleted;
        }

        public string Key { get; }
        public object Value { get; }
        public bool IsDeleted { get; }

        public static UserSettingsChangedEventArgs Changed(string key, object value) => new UserSettingsChangedEventArgs(key, value, false);

        public static UserSettingsChangedEventArgs Deleted(string key) => new UserSettingsChangedEventArgs(key, null, true);
    }
}
