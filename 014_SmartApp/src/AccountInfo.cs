/*
 * Pairs a user's domain data with their user record. The constructor and CloneFrom both store the
 * two references as given, so CloneFrom swaps both at once without copying their contents.
 */
namespace SmartApp.Core.Services.Onboarding
{
    public class AccountInfo
    {
        public AccountInfo(GetUserDomainData accountDomainData, GetUserData userData)
        {
            this.AccountDomainData = accountDomainData;
            this.AccountUserInfo = userData;
        }

        public GetUserDomainData AccountDomainData { get; set; }

        public GetUserData AccountUserInfo { get; set; }

        public void CloneFrom(GetUserDomainData accountDomainData, GetUserData userData)
        {
            this.AccountDomainData = accountDomainData;
            this.AccountUserInfo = userData;
        }
    }
}
