/*
 * Settable user record with identity fields and roles. It has string arrays for Manages,
 * ManagedBy, Services and ServicedBy, plus country, country name, CIM username and language
 * strings; the code checks none of them.
 */
namespace SmartApp.Core.Services.Onboarding
{
    public class GetUserData
    {
        public string Id { get; set; }

        public string UserName { get; set; }

        public string CallanoId { get; set; }

        public string[] Roles { get; set; }

        public string DisplayName { get; set; }

        public string[] Manages { get; set; }

        public string[] ManagedBy { get; set; }

        public string[] Services { get; set; }

        public string[] ServicedBy { get; set; }

        public string Country { get; set; }

        public string CountryName { get; set; }

        public string CimUsername { get; set; }

        public string Language { get; set; }
    }
}
