/*
 * Read-only recipient identity: given name, family name, account type and id, all assigned once in
 * the constructor.
 */
using SmartApp.Core.Enumerations;

namespace SmartApp.Core.Services.Registration
{
    public class RecipientInfo
    {
        public RecipientInfo(string givenName, string lastName, AccountType accountType, string callanoId)
        {
            GivenName = givenName;
            // The lastName parameter is stored as FamilyName.
            FamilyName = lastName;
            AccountType = accountType;
            CallanoId = callanoId;
        }

        public string GivenName { get; private set; }
        public string FamilyName { get; private set; }
        public AccountType AccountType { get; private set; }
        public string CallanoId { get; private set; }
    }
}
