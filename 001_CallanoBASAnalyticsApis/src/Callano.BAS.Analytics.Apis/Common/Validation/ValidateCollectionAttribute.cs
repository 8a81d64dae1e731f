using System;

namespace Callano.Bas.Analytics.Apis.Common.Validation
{
    /// <summary>
    /// Validates the attributes of each element of a collection property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ValidateCollectionAttribute : ValidateCompositeObjectAttribute
    {
    }
}
