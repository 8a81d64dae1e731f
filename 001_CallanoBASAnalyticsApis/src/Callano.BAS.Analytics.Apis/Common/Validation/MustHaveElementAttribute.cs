using System;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Callano.Bas.Analytics.Apis.Common.Validation
{
    /// <summary>
    /// Requires a collection property to hold at least the given number of elements.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MustHaveElementAttribute : ValidationAttribute
    {
        public MustHaveElementAttribute(int minimumElements)
        {
            MinimumElements = minimumElements;
        }

        public int MinimumElements { get; }

        public override bool IsValid(object value)
        {
            var count = (value as IEnumerable)?.Cast<object>().Count() ?? 0;
            return count >= MinimumElements;
        }
    }
}
