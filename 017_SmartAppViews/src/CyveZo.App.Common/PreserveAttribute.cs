using System;

namespace CyveZo.App.Common
{
    /// <summary>
    /// Tells the linker to keep what it marks (all its members with <see cref="AllMembers"/>).
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }
    }
}
