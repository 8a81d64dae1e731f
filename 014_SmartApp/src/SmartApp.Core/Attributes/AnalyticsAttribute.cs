using System;

namespace SmartApp.Core.Attributes
{
    /// <summary>
    /// Attribute, for the purpose of naming a value when it is sent to analytics.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class AnalyticsAttribute : Attribute
    {
        /// <summary>
        /// Instantiates a new instance of <see cref="AnalyticsAttribute"/>.
        /// </summary>
        /// <param name="name">The name the value is sent under.</param>
        public AnalyticsAttribute(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Gets the name the value is sent under.
        /// </summary>
        public string Name { get; }
    }
}
