using System;

namespace SmartApp.Core.Attributes
{
    /// <summary>
    /// Attribute, for the purpose of setting/retrieving information
    /// about a ProductModel and ProductType.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ProductInformationAttribute : Attribute
    {
        /// <summary>
        /// Instantiates a new instance of <see cref="ProductInformationAttribute"/>.
        /// </summary>
        /// <param name="productModel">The product model.</param>
        /// <param name="productType">The product type.</param>
        public ProductInformationAttribute(string productModel, string productType)
        {
            ProductModel = productModel;
            ProductType = productType;
        }

        /// <summary>
        /// Prevent the usage to the constructor.
        /// </summary>
        private ProductInformationAttribute() { }

        /// <summary>
        /// Gets the product model.
        /// </summary>
        /// <value>The product model.</value>
        public string ProductModel { get; }

        /// <summary>
        /// Gets the product type.
        /// </summary>
        /// <value>The product type.</value>
        public string ProductType { get; }
    }
}
