/*
 * Holds one recipient's onboarding details, fixed at construction except the three cared-for
 * fields, which stay writable afterwards. The constructor splits a ProductModel value into model
 * and type strings, and Uuid combines those with ImplantId.
 */
using SmartApp.Core.Enumerations;
using SmartApp.Core.Extensions;

namespace SmartApp.Core.Services.Onboarding
{
    public class RecipientDetails
    {
        public string CallanoId { get; }

        public string FirstName { get; }

        public string LastName { get; }

        public int? YearOfBirth { get; }

        public string Country { get; }

        public GenderType Gender { get; }

        public string ImplantId { get; }

        public int? CaredForSelectionNumber { get; set; }

        public string CaredForGivenName { get; set; }

        public string CaredForFamilyName { get; set; }

        public string ProductModel { get; }

        public string ProductType { get; }

        public string SerialNumber { get; }

        public string AccountType { get; }

        /// <summary>
        /// Rebuilt on every read. For example, model "1234", type "00" and implant "12345678" give
        /// "00000000-1234-8000-8500-000012345678".
        /// </summary>
        public string Uuid => $"00000000-{ProductModel}-80{ProductType}-8500-0000{ImplantId}";

        public RecipientDetails(
            string callanoId,
            string firstName,
            string lastName,
            int? yearOfBirth,
            string country,
            GenderType genderType,
            ProductModel productModel,
            string implantId,
            string serialNumber,
            string accountType)
        {
            this.CallanoId = callanoId;
            this.FirstName = firstName;
            this.LastName = lastName;
            this.YearOfBirth = yearOfBirth;
            this.Country = country;
            this.Gender = genderType;
            // Both strings come from the same enum value, so model and type always match.
            this.ProductModel = productModel.ToProductModel();
            this.ProductType = productModel.ToProductType();
            this.ImplantId = implantId;
            this.SerialNumber = serialNumber;
            this.AccountType = accountType;
        }

        /// <summary>
        /// Leaves every property at its default, null or zero, and is callable only inside this
        /// class.
        /// </summary>
        private RecipientDetails()
        {
        }
    }
}
