/*
 * Classifies a user's account as Professional, Carer or Recipient from the roles in their domain
 * data, and turns specially formed GUID strings into numeric IDs. GetAccountType relies on
 * IsUserCarer, which reads the related entries and the user's own id. The ID helpers check two
 * fixed GUID slices before parsing the final group as hexadecimal.
 */
using Newtonsoft.Json;
using System.Linq;

namespace SmartApp.Core.Services.Onboarding
{
    public static class Helpers
    {
        private const string PROFESSIONAL_ACCOUNT_SCHEMA = "Person Role.Health Care Provider";
        private const string CARER_CHILD_ACCOUNT_SCHEMA = "Relationship Role.Child";
        private const string CARER_DEPENDENT_ACCOUNT_SCHEMA = "Relationship Role.Dependent";
        private const string CARER_SPOUSE_ACCOUNT_SCHEMA = "Relationship Role.Spouse";
        private const string CARER_RELATIVE_ACCOUNT_SCHEMA = "Relationship Role.Relative";

        private const string CALLANO_ID_VERSION_BYTE = "80";
        private const string CALLANO_ID_VARIANT_BYTE = "80";
        private const int CALLANO_ID_START_INDEX = 24;

        /// <summary>
        /// Needs a related entry with one of the four carer relationship roles and a related entry
        /// whose relationship targets the user's own id; different entries may satisfy the two
        /// conditions. A null related array throws at the Length check.
        /// </summary>
        public static bool IsUserCarer(GetUserDomainData userDomainData)
        {
            if (userDomainData.related.Length == 0)
            {
                return false;
            }

            var selfId = userDomainData.self?.actual?._id;
            var hasSelfAsTarget = selfId != null && userDomainData.related.Any(x => x.relationship?.ref_Target == selfId);

            return (userDomainData.related.Any(related => related.relationship != null && related.relationship.relationshipRoles.Any(role => role.schema._class == CARER_CHILD_ACCOUNT_SCHEMA
              || role.schema._class == CARER_SPOUSE_ACCOUNT_SCHEMA
              || role.schema._class == CARER_RELATIVE_ACCOUNT_SCHEMA
              || role.schema._class == CARER_DEPENDENT_ACCOUNT_SCHEMA)
            )
            && hasSelfAsTarget);
        }

        public static bool HasExactlyOneRelated(GetUserDomainData userDomainData)
        {
            return userDomainData.related.Length == 1;
        }

        public static bool IsUserNewCarer(GetUserDomainData userDomainData)
        {
            // True when self or its actual record is missing, or when either name is null or
            // empty.
            return string.IsNullOrEmpty(userDomainData.self?.actual?.familyName) || string.IsNullOrEmpty(userDomainData.self?.actual?.givenName);
        }

        public static string GetNullUID()
        {
            return "00000000-0000-0000-0000-000000000000";
        }

        public static Enumerations.AccountType GetAccountType(GetUserDomainData userDomainData)
        {
            if (userDomainData == null)
            {
                return Enumerations.AccountType.Unknown;
            }

            // Professional is checked first, so a user with the provider role is Professional even
            // if they would also qualify as a carer.
            if (userDomainData.self?.actual != null && userDomainData.self.actual.personRoles.Any(role => role.schema._class == PROFESSIONAL_ACCOUNT_SCHEMA))
            {
                return Enumerations.AccountType.Professional;
            }

            // Non-carers without a self record become Recipient; for the others, the role check
            // picks Professional or Recipient.
            if (!IsUserCarer(userDomainData))
            {
                if (userDomainData.self?.actual == null)
                {
                    return Enumerations.AccountType.Recipient;
                }

                return userDomainData.self.actual.personRoles.Any(role => role.schema._class == PROFESSIONAL_ACCOUNT_SCHEMA)
                        ? Enumerations.AccountType.Professional
                        : Enumerations.AccountType.Recipient;
            }

            return IsUserCarer(userDomainData)
                ? Enumerations.AccountType.Carer
                : Enumerations.AccountType.Unknown;
        }

        public static long UidToCallanoId(string guid)
        {
            if (IsValidCallanoIdGuid(guid))
            {
                // The last GUID group starts at index 24 of the 36-character form, and its 12 hex
                // digits fit in a long; for example, a tail of 00000000001f gives 31. A non-hex
                // tail makes long.Parse throw FormatException.
                return long.Parse(guid.Substring(CALLANO_ID_START_INDEX), System.Globalization.NumberStyles.HexNumber);
            }
            return -1;
        }

        public static bool IsValidCallanoIdGuid(string guid)
        {
            try
            {
                // Null or short input makes Substring throw, and the catch turns that into false;
                // positions 14 and 19 are the first two characters of the third and fourth GUID
                // groups.
                var version = guid.Substring(14, 2);
                var variant = guid.Substring(19, 2);

                return Equals(version, CALLANO_ID_VERSION_BYTE)
                    && Equals(variant, CALLANO_ID_VARIANT_BYTE);
            }
            catch
            {
                return false;
            }
        }
    }
}
