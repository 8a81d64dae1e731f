/*
 * Flag set of chat entry kinds. None is bit 1, and only Unknown is 0.
 */
using System;

namespace SmartApp.Core.Enumerations
{
    [Flags]
    public enum ChatType
    {
        Unknown = 0,
        None = 1,
        Text = 2,
        Image = 4,
        DatePicker = 8,
        System = 16,
    }
}
