/*
 * Reads the ProductInformationAttribute on a ProductModel member and returns its ProductModel or
 * ProductType string. Both methods throw the same way when the member lacks the attribute.
 */
using System;
using System.Linq;
using System.Reflection;
using SmartApp.Core.Attributes;
using SmartApp.Core.Enumerations;

namespace SmartApp.Core.Extensions
{
    public static class ProductModelExtensions
    {
        public static string ToProductModel(this ProductModel source)
        {
            // The member is looked up by its ToString name. For a value with no named member, the
            // array is empty and First throws InvalidOperationException before the null check.
            var annotation = source.GetType().GetMember(source.ToString()).First()?.GetCustomAttribute<ProductInformationAttribute>();
            if (annotation == null)
            {
                throw new ArgumentNullException(nameof(source), "Enumeration must be annotated with the ProductInformationAttribute.");
            }

            return annotation.ProductModel;
        }

        public static string ToProductType(this ProductModel source)
        {
            var annotation = source.GetType().GetMember(source.ToString()).First()?.GetCustomAttribute<ProductInformationAttribute>();
            if (annotation == null)
            {
                throw new ArgumentNullException(nameof(source), "Enumeration must be annotated with the ProductInformationAttribute.");
            }

            return annotation.ProductType;
        }
    }
}
