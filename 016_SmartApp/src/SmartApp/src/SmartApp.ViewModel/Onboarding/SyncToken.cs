/*
 * Immutable holder for the cookie name, session id and user name that LoginTokenResponse reads
 * from the replication_token fields.
 */
namespace SmartApp.ViewModel.Onboarding
{
    public class SyncToken
    {
        public SyncToken(string cookieName, string sessionID, string userName)
        {
            CookieName = cookieName;
            SessionId = sessionID;
            UserName = userName;
        }

        public string CookieName { get; }
        public string SessionId { get; }
        public string UserName { get; }
    }
}
