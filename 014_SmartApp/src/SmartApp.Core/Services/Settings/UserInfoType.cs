/*
 * Keys for account, registration and recipient values. Each key carries a Description string, and
 * for the first twelve members that string is the member's own name.
 */
using System.ComponentModel;

namespace SmartApp.Core.Services.Settings
{
    public enum UserInfoType
    {
        [Description("CimUserGivenName")]
        CimUserGivenName,

        [Description("CimUserFamilyName")]
        CimUserFamilyName,

        [Description("CimUserEmail")]
        CimUserEmail,

        [Description("CimUserCallanoId")]
        CimUserCallanoId,

        [Description("RegistrationRightDeviceCountry")]
        RegistrationRightDeviceCountry,

        [Description("RegistrationLeftDeviceCountry")]
        RegistrationLeftDeviceCountry,

        [Description("RegistrationRightDeviceClinicId")]
        RegistrationRightDeviceClinicId,

        [Description("RegistrationLeftDeviceClinicId")]
        RegistrationLeftDeviceClinicId,

        [Description("RecipientGivenName")]
        RecipientGivenName,

        [Description("RecipientFamilyName")]
        RecipientFamilyName,

        [Description("RecipientCallanoId")]
        RecipientCallanoId,

        [Description("RemoteAlertMobileNumber")]
        RemoteAlertMobileNumber,

        /// <summary>
        /// GivenName, FamilyName and RecipientId are aliases. They share the numeric values and
        /// Description text of RecipientGivenName, RecipientFamilyName and RecipientCallanoId, so
        /// at run time they cannot be told apart. For example, GivenName == RecipientGivenName is
        /// true and both equal 8. ToString may return either name.
        /// </summary>
        [Description("RecipientGivenName")]
        GivenName = RecipientGivenName,

        [Description("RecipientFamilyName")]
        FamilyName = RecipientFamilyName,

        [Description("RecipientCallanoId")]
        RecipientId = RecipientCallanoId
    }
}
