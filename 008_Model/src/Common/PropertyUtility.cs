using System;
using System.Linq.Expressions;

namespace Common
{
    public static class PropertyUtility
    {
        /// <summary>
        /// The name of the property in <c>() => Property</c>.
        /// </summary>
        public static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            return ((MemberExpression)body).Member.Name;
        }
    }
}
